// Stand-in for the application server, which cannot be had here: one session of IKNmPibogWCF,
// with its login, over the shared in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using KNmPibogBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Sesion : IKNmPibogWCF
    {
        const string Ns = "http://kactus";
        readonly SqliteConnection db;
        string usuario;
        string empresa;
        string programa;

        public Sesion(SqliteConnection db)
        {
            this.db = db;
        }

        /// <summary>
        /// Reads the operation and its in and ref parameters from the request, runs it and answers
        /// with its result and ref and out parameters, or with a fault carrying the error's text.
        /// </summary>
        public Message Responder(Message peticion)
        {
            string accion = peticion.Headers.Action;
            string operacion = accion.Substring(accion.LastIndexOf('/') + 1);
            Message respuesta;
            try
            {
                MethodInfo metodo = typeof(IKNmPibogWCF).GetMethod(operacion);
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] args = new object[parametros.Length];
                XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
                lector.ReadStartElement(operacion, Ns);
                ParameterInfo[] entrada = parametros.Where(p => !p.IsOut).ToArray();
                foreach (ParameterInfo p in entrada)
                    args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
                Console.WriteLine("[" + string.Join(" ", new[] { usuario, empresa, programa }.Where(s => s != null)) + "] " + operacion + "("
                    + string.Join(", ", entrada.Select(p => Texto(args[p.Position]))) + ")");

                if (usuario == null && operacion != "ProgramLogin")
                    throw new FaultException("La sesión no ha iniciado: falta ProgramLogin");
                object resultado = metodo.Invoke(this, args);
                respuesta = Message.CreateMessage(peticion.Version, accion + "Response", new Cuerpo(metodo, resultado, args));
            }
            catch (Exception ex)
            {
                string texto = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), texto, accion + "Response");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        /// <summary>
        /// The reply's body: the result, when there is one, then each ref and out parameter.
        /// </summary>
        class Cuerpo : BodyWriter
        {
            readonly MethodInfo metodo;
            readonly object resultado;
            readonly object[] args;

            public Cuerpo(MethodInfo metodo, object resultado, object[] args) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                foreach (ParameterInfo p in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializador(p.ParameterType, p.Name).WriteObject(escritor, args[p.Position]);
                escritor.WriteEndElement();
            }
        }

        /// <summary>
        /// Runs a statement with the items of parametros bound as @p1, @p2, ... and gives at most
        /// maximo rows (all when it is negative); a database NULL comes back as null.
        /// </summary>
        object[] Ejecutar(string sql, object[] parametros, int maximo = -1)
        {
            lock (db)
            {
                using (SqliteCommand comando = db.CreateCommand())
                {
                    comando.CommandText = sql;
                    for (int i = 0; parametros != null && i < parametros.Length; i++)
                        comando.Parameters.AddWithValue("@p" + (i + 1), parametros[i] ?? DBNull.Value);
                    List<object> filas = new List<object>();
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while (filas.Count != maximo && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return filas.ToArray();
                }
            }
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string valores = string.Join(", ", fila.Select((v, i) => "@p" + (i + 1)));
                    Ejecutar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + valores + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = CommandText == ""
                ? Ejecutar("SELECT * FROM " + Tabla(ProviderName), null, Count)
                : Ejecutar(CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table'", null).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Ejecutar("SELECT name FROM pragma_table_info(@p1)", new object[] { ProviderName }).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params as object[]);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN?.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string claveIN = pDataIN?.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (usuarioIN == "" || claveIN == "")
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario o la contraseña";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            programa = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
