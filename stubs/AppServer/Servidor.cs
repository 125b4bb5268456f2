// Stand-in for the application server, which cannot be had here. It listens on 127.0.0.1 and
// speaks the net.tcp message framing and binary message encoding of the WCF client (SecurityMode
// None): one connection is one session, served by a Sesion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor
    {
        /// <summary>
        /// The port to listen on; 0 takes a free one, and Start then sets the one taken.
        /// </summary>
        public int Puerto { get; private set; }
        /// <summary>
        /// One in-memory database for the server's lifetime, shared by all sessions; lock it to use it.
        /// </summary>
        public SqliteConnection Base { get; } = new SqliteConnection("Data Source=:memory:");
        TcpListener escucha;
        readonly List<TcpClient> clientes = new List<TcpClient>();
        readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

        public Servidor(int puerto)
        {
            Puerto = puerto;
            Base.Open();
        }

        public void Start()
        {
            TcpListener nuevo = new TcpListener(IPAddress.Loopback, Puerto);
            nuevo.Start();
            escucha = nuevo;
            Puerto = ((IPEndPoint)nuevo.LocalEndpoint).Port;
            Console.WriteLine("Servidor de aplicaciones escuchando en 127.0.0.1:" + Puerto);
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = nuevo.AcceptTcpClient();
                        lock (clientes)
                        {
                            clientes.Add(cliente);
                        }
                        Task.Run(() => Atender(cliente));
                    }
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                }
            });
        }

        /// <summary>
        /// Stops listening and closes the open connections.
        /// </summary>
        public void Stop()
        {
            escucha.Stop();
            lock (clientes)
            {
                foreach (TcpClient cliente in clientes)
                {
                    cliente.Client.LingerState = new LingerOption(true, 0);
                    cliente.Close();
                }
                clientes.Clear();
            }
        }

        void Atender(TcpClient cliente)
        {
            try
            {
                Stream red = cliente.GetStream();
                // Preamble records: version, mode, via, known encoding, then the preamble end.
                int registro;
                while ((registro = red.ReadByte()) != 0x0C)
                {
                    if (registro == 0x00)
                        Leer(red, 2);
                    else if (registro == 0x01 || registro == 0x03)
                        Leer(red, 1);
                    else if (registro == 0x02)
                        Leer(red, LeerLongitud(red));
                    else
                        return;
                }
                red.WriteByte(0x0B);

                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                Sesion sesion = new Sesion(Base);
                // Sized envelopes until the end record.
                while (red.ReadByte() == 0x06)
                {
                    Message peticion = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerLongitud(red))), buffers);
                    ArraySegment<byte> salida = codificador.WriteMessage(sesion.Responder(peticion), int.MaxValue, buffers);
                    red.WriteByte(0x06);
                    for (uint resto = (uint)salida.Count; ; resto >>= 7)
                    {
                        red.WriteByte((byte)(resto < 0x80 ? resto : (resto & 0x7F) | 0x80));
                        if (resto < 0x80)
                            break;
                    }
                    red.Write(salida.Array, salida.Offset, salida.Count);
                    buffers.ReturnBuffer(salida.Array);
                }
                red.WriteByte(0x07);
            }
            catch (Exception)
            {
                // The client went away, or Stop closed the connection.
            }
            finally
            {
                cliente.Close();
                lock (clientes)
                {
                    clientes.Remove(cliente);
                }
            }
        }

        static int LeerLongitud(Stream red)
        {
            int longitud = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int octeto = red.ReadByte();
                if (octeto < 0)
                    throw new EndOfStreamException();
                longitud |= (octeto & 0x7F) << desplazamiento;
                if (octeto < 0x80)
                    return longitud;
            }
        }

        static byte[] Leer(Stream red, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            red.ReadExactly(datos, 0, cantidad);
            return datos;
        }
    }
}
