// Does the legacy COM client's part: dotnet run --project example -- <host> <port> <user> <password>
using System;
using KNmPibogBD;

// The host and port come from the first two arguments, and the user and password from the next
// two.
KNmPibog kactus = new KNmPibog();
kactus.Set_Appserver(args[0], args[1]);
// A result of 0 means the server accepted the login; the run stops on any other result.
int login = kactus.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
Console.WriteLine("Login: " + login + " " + error);
if (login != 0)
    return;
Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());

kactus.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo INTEGER, nombre TEXT)" }, out datos, out error);
// The items after the SQL text are bound in order to @p1, @p2 and so on.
kactus.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (@p1, @p2)", 1, "Ana" }, out datos, out error);
kactus.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (@p1, @p2)", 2, "Luis" }, out datos, out error);

object parametros = DBNull.Value;
object propietario = null;
// A null command text reads the whole table named by the provider, and a count of -1 asks for
// every row.
object filas = kactus.AS_GetRecords("clientes", -1, out int cantidad, 0, null, ref parametros, ref propietario);
Console.WriteLine(cantidad + " filas:");
// Each row arrives as an object array, with INTEGER columns as long values.
foreach (object[] fila in (object[])filas)
    Console.WriteLine("  " + string.Join(" | ", fila));
Console.WriteLine("Proveedores: " + kactus.AS_GetProviderNames());
// Dispose closes the channel, and later calls on this object throw.
kactus.Dispose();
