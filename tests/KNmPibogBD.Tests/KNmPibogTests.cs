/*
 * Starts a fresh server on a free port for each test, points a KNmPibog at it, and checks, call by
 * call, the results, out and ref values and errors that come back. The server is built in the
 * constructor and stopped in Dispose. xUnit creates a new instance for every test, so every test
 * gets its own in-memory database and can create table t again. Every test but the refused-login
 * check logs in first, because the session answers any other call with a fault until ProgramLogin
 * has set its user. The last tests stop and restart the server to exercise reconnecting and
 * disposal.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KNmPibogBD.Tests
{
    /// <summary>
    /// Each test drives a KNmPibog, as the COM client would, against its own in-process stand-in
    /// application server on a free port.
    /// </summary>
    public class KNmPibogTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets Start take a free port and record it in Puerto.
        /// </summary>
        readonly Servidor servidor = new Servidor(0);
        readonly KNmPibog kactus = new KNmPibog();
        object datos;
        string error;

        public KNmPibogTests()
        {
            servidor.Start();
            // This must follow Start, because Puerto is still 0 until the listener has taken its
            // port.
            kactus.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
        }

        public void Dispose()
        {
            // Closing every connection also ends the session, and with it the login.
            servidor.Stop();
        }

        void Login()
        {
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        [Fact]
        public void ProgramLogin_GivesTheUserBack_AndRefusesAnEmptyPassword()
        {
            Login();
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);

            // An empty password gives 1, an empty array and the message, and the session keeps no
            // user.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Empty((object[])datos);
            Assert.Equal("Falta el usuario o la contraseña", error);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersDate()
        {
            Login();
            // The server runs on the same machine, so a one-minute window around the local clock
            // is enough.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyString_AndAnArrayAsItIs()
        {
            Login();
            // DBNull arrives as a one-item array holding "". The server echoes that array back and
            // returns its length, 1.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
            Assert.Equal(2, kactus.Generic(new object[] { 7, "a" }, out datos));
            Assert.Equal(new object[] { 7, "a" }, (object[])datos);
        }

        [Fact]
        public void EjecutarSQL_AddsRowsWithParameters_AndReportsARefusedStatement()
        {
            Login();
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "CREATE TABLE t (codigo INTEGER, nombre TEXT)" }, out datos, out error));
            // The quote in O'Neil goes through because the value is bound as a parameter rather
            // than written into the SQL text.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "INSERT INTO t VALUES (@p1, @p2)", 1, "O'Neil" }, out datos, out error));
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT nombre, codigo FROM t WHERE codigo = @p1", 1 }, out datos, out error));
            // The columns follow the SELECT's order, and SQLite's INTEGER comes back as a long,
            // hence 1L.
            Assert.Equal(new object[] { new object[] { "O'Neil", 1L } }, (object[])datos);
            Assert.Equal("", error);

            // A statement that SQLite refuses gives 1, with SQLite's message in error, rather than
            // an exception.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out datos, out error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void AppServerCalls_ReachTheProviders()
        {
            Login();
            object propietario = null;
            object parametros = null;
            kactus.AS_Execute("t", "CREATE TABLE t (codigo INTEGER, nombre TEXT)", ref parametros, ref propietario);
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The server returns null when no row fails, and the call hands back DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("t", filas, -1, out int errores, ref propietario));
            Assert.Equal(0, errores);
            // A row of one value cannot fill a two-column table, so the error is counted and its
            // message is returned in the array.
            object fallo = kactus.AS_ApplyUpdates("t", new object[] { new object[] { 3 } }, -1, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Contains("has 2 columns but 1 values were supplied", (string)((object[])fallo)[0]);

            parametros = DBNull.Value;
            object todas = kactus.AS_GetRecords("t", -1, out int cantidad, 0, null, ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, (object[])todas);
            Assert.Equal(2, cantidad);
            // The ref parameters come back as "" after both reads.
            Assert.Equal("", parametros);
            // The single value 2 is bound as @p1.
            parametros = 2;
            object una = kactus.AS_GetRecords("t", -1, out cantidad, 0, "SELECT nombre FROM t WHERE codigo = @p1", ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { "Luis" } }, (object[])una);
            Assert.Equal("", parametros);
            // Unlike EjecutarSQL, a missing table here surfaces as a COMException.
            Assert.Throws<COMException>(() => kactus.AS_GetRecords("nada", -1, out cantidad, 0, null, ref parametros, ref propietario));

            // The names are the table names joined by commas, and the fresh database holds only t.
            Assert.Equal("t", kactus.AS_GetProviderNames());
            // The parameters are the table's column names, in column order.
            Assert.Equal(new object[] { "codigo", "nombre" }, (object[])kactus.AS_GetParams("t", ref propietario));
            Assert.Equal(new object[] { "" }, (object[])kactus.AS_DataRequest("t", DBNull.Value));
            Assert.Equal(new object[] { 1, "Ana" }, (object[])kactus.AS_RowRequest("t", new object[] { 1, "Ana" }, 0, ref propietario));
        }

        [Fact]
        public void ProgramCalls_ReachTheServer()
        {
            Login();
            TextWriter consola = Console.Out;
            StringWriter lineas = new StringWriter();
            // The server runs in this process and logs each call to Console.Out, so redirecting
            // the console captures its line. The finally block restores the console even when an
            // assertion fails.
            Console.SetOut(lineas);
            try
            {
                kactus.ActualizarSalidas("P001");
                kactus.AsignaEmpresa(new object[] { "EMP01" });
                Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));
            }
            finally
            {
                Console.SetOut(consola);
            }
            // The log's prefix lists the user, the company and the program, in that order.
            Assert.Contains("[ana EMP01 P001] GenerarRMT({1, 2, 3})", lineas.ToString());

            kactus.BuscarPathProgramaArreglo(new object[] { "NMNOMINA", "NMLIQUI" }, "", "A", "ana", out datos);
            // Each program name is prefixed with the user type and the user code.
            Assert.Equal(new object[] { "A/ana/NMNOMINA", "A/ana/NMLIQUI" }, (object[])datos);
        }

        [Fact]
        public void Errors_ComeBackAsCOMExceptions()
        {
            // The session's fault text reaches the caller unchanged as the exception's message.
            COMException sinLogin = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Equal("La sesión no ha iniciado: falta ProgramLogin", sinLogin.Message);

            Login();
            COMException conversion = Assert.Throws<COMException>(() => kactus.BuscarPathProgramaArreglo("NMNOMINA", "", "A", "ana", out datos));
            // The text starts with the exception type's name.
            Assert.StartsWith("System.InvalidCastException", conversion.Message);
        }

        [Fact]
        public void AfterARestart_RetryingCallsLogInAgain_AndTheOthersAskForANewLogin()
        {
            Login();
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "CREATE TABLE t (codigo INTEGER)" }, out datos, out error));

            servidor.Stop();
            servidor.Start();
            object parametros = DBNull.Value;
            object propietario = null;
            kactus.AS_GetRecords("t", -1, out int cantidad, 0, null, ref parametros, ref propietario);
            // The restart dropped the session, yet the call succeeds. Table t survives because the
            // database belongs to the Servidor object, not to the listener.
            Assert.Equal(0, cantidad);

            servidor.Stop();
            servidor.Start();
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "INSERT INTO t VALUES (@p1)", 5 }, out datos, out error));

            servidor.Stop();
            servidor.Start();
            // Generic does not recover after a restart, and its message asks the user to log in
            // again.
            COMException generic = Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", generic.Message);

            servidor.Stop();
            kactus.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // With the server down, ProgramLogin still returns 0, but datos is 0 and error is not
            // empty.
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
            servidor.Start();
        }

        [Fact]
        public void Dispose_ClosesTheChannel_AndAbortsAFaultedOne()
        {
            Login();
            kactus.Dispose();
            COMException cerrado = Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos));
            Assert.Contains("Disposed", cerrado.Message);

            // Set_Appserver builds a new channel, so the disposed object can be used again.
            kactus.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
            Login();
            servidor.Stop();
            Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos));
            // Stopping the server faulted the channel; Dispose is expected to get rid of it
            // without throwing.
            kactus.Dispose();
            servidor.Start();
        }
    }
}
