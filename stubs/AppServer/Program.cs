// Stand-in for the application server, which cannot be had here. Started with
// dotnet run --project stubs/AppServer -- <port>; it serves until it is stopped.
using System.Threading;
using AppServer;

new Servidor(int.Parse(args[0])).Start();
Thread.Sleep(Timeout.Infinite);
