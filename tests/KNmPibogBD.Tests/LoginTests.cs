using AppServer;
using KNmPibogBD;
using Xunit;

namespace KNmPibogBD.Tests
{
    public class LoginTests
    {
        [Fact]
        public void ProgramLogin_GivesTheUserBack_AndRefusesAnEmptyPassword()
        {
            Servidor servidor = new Servidor(0);
            servidor.Start();
            KNmPibog kactus = new KNmPibog();
            kactus.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());

            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);

            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Empty((object[])datos);
            Assert.Equal("Falta el usuario o la contraseña", error);
            kactus.Dispose();
            servidor.Stop();
        }
    }
}
