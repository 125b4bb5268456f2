/*
 * Exposes a WCF session service to COM clients: each public method forwards its arguments to the
 * channel held in com and returns the reply. Set_Appserver must run first to open the channel, and
 * ProgramLogin next, because together they store the host, port and login data that
 * InicializaServer later replays to rebuild the session. Variant-style inputs are reshaped into
 * the object[] arrays the contract expects, with DBNull turned into a one-element array holding an
 * empty string. Service faults and most transport errors are rethrown as COMException, while
 * several methods instead reconnect and retry the call once when the channel fails or times out.
 */
using System;
using KNmPibogBD.ServiceReference;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Xml.Serialization;

using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.IO.Pipes;

using Microsoft.VisualBasic;
using System.Runtime.CompilerServices;

using KactusDiscovery;

namespace KNmPibogBD //NmPibog
{

    #region Interface
    /// <summary>
    /// COM-facing contract with a fixed GUID. Array and output data are typed object so COM callers
    /// can pass them as variants, and the class converts them to object[] before calling the
    /// service.
    /// </summary>
    [ComVisible(true)]
    [Guid("0937B72F-9766-40BC-9E10-338043A3838D")]
    public interface IKNmPibog
    {
    
    #region function

       void Set_Appserver(string host, string port);
       int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
       int Generic(object pDataIN, out object pDataOUT);
       DateTime BuscarFechaServidor();
       void ActualizarSalidas(string pStCodProg);
       void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
       int GenerarRMT(object pDataIN);
       void AsignaEmpresa(object pDataIN);
       int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    
    #endregion
       
    }
    #endregion
     
    #region Class
    //////////////////////////////////////////////////
    // Clase
    //////////////////////////////////////////////////
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5675EF6A-DA16-460B-80D0-0A22D6546608")]
    [ProgId("KNmPibogBD.KNmPibog")]
    public class KNmPibog :  IKNmPibog, Midas.IAppServer , IDisposable 
    {
        /// <summary>
        /// Channel to the service, null until Set_Appserver runs. Any call made before that throws
        /// a NullReferenceException inside its try block, and the general catch wraps it in a
        /// COMException.
        /// </summary>
        IKNmPibogWCF com;
        /// <summary>
        /// Fixed user-facing text saying the idle time ran out and the user should sign in again.
        /// Some methods report it instead of the underlying exception's message on timeouts, and
        /// some also on transport errors.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and sent again by InicializaServer when a session is
        /// rebuilt. g_data_out and g_Txterror only receive that replayed login's results.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint stored by Set_Appserver so InicializaServer can reopen the same address.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Leaves the channel unopened, so COM callers must call Set_Appserver and then
        /// ProgramLogin before any other member.
        /// </summary>
        public KNmPibog()
        {

        }

        /// <summary>
        /// Rebuilds the session after a failed call by opening a fresh channel to the stored
        /// endpoint and repeating the last login. Only a login result of 1 counts as failure. A
        /// transport error during login makes ProgramLogin return 0, so the caller's retry still
        /// goes ahead on the new channel and fails there if the service is still unreachable.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string host, string port)
        {   g_host = host;
            g_port = port;

            // Each call opens a new channel; the previous one is aborted so its session does not
            // stay open. Abort does not throw on a faulted or already closed channel.
            if (com != null)
                (com as IClientChannel).Abort();
            // Only the proxy's Channel is kept, not the wrapper object that builds it from host
            // and port.
            com = new ServiceWrapper<IKNmPibogWCF>(host, port).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// Sends a change set to the named provider. A FaultException carries the service's own
        /// error text and is passed on as is, while CommunicationException and TimeoutException
        /// trigger one reconnect and retry. The retry runs inside the catch block, so if it fails
        /// too, its exception leaves the method unwrapped instead of as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop hands to the caller as a
                // null variant instead of an empty one.
                if(result == null)
                    return DBNull.Value;
                
                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;

                return result;
            }
            catch (Exception ex)
            {
                // Other failures report the exception's full type name followed directly by its
                // message, with no separator between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params is normalized into the object[] the contract requires. DBNull becomes a
        /// one-element array holding an empty string, and an existing object[] is sent as is. Any
        /// other value, including null or a single number such as 5, is wrapped in a one-element
        /// array, giving [5] in that example.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent to the service as an empty string.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] pData;
            if (Params is object[] &&
                !(Params is DBNull))
            {
                pData = (object[])Params;
            }
            else
            {
                pData = new object[1];
                pData[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pData, ref OwnerData);
                // Whatever the service returns through pData is discarded, so after a successful
                // call the caller's Params always comes back as an empty string.
                Params = "";
                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates, reusing the already normalized
                // pData.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pData, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pData, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Only DBNull is replaced, by a one-element array holding an empty string. Any other Data
        /// is cast straight to object[]. That cast runs before the try block, so a non-array value
        /// raises InvalidCastException without COMException wrapping.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;
            if (!(Data is DBNull))
            {
                pData = (object[])Data;
            }
            else
            {

                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Transport errors reconnect and retry once. Timeouts, however, are not retried
                // and are reported with the fixed inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same policy as AS_DataRequest: reconnect and retry on transport errors, and the
        /// inactivity text on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Error handling matches AS_GetProviderNames. OwnerData is passed by reference, so the
        /// service's returned value replaces the caller's.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Error handling matches AS_GetProviderNames. Row goes to the service unconverted, unlike
        /// the array inputs of the other calls.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, no error here triggers a reconnect. Transport errors
        /// surface with their own message, and timeouts with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion
        
        #region IKNmPibog Members
        /// <summary>
        /// Logs in through the current channel. g_data_in is saved before the cast so
        /// InicializaServer can replay it later. Transport errors and timeouts do not throw: they
        /// return 0, set the error text from the exception and put a boxed 0 in p_data_out. Service
        /// faults and other errors become COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            int result;
            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[]) p_data_in;
                object[] pDataOUT;
                result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                p_data_out = 0;
                p_txtError = cex.Message;
                result = 0;
            }
            catch (TimeoutException ez)
            {
                p_data_out = 0;
                p_txtError = ez.Message;
                result = 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string, and anything else
        /// must be an object[]. Transport errors and timeouts are both reported with the inactivity
        /// text, and no reconnect is attempted.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (object[])pDataIN;
            }

            try
            {
                object[] pOut;
                int iRes = com.Generic(pData, out pOut);
                pDataOUT = pOut;
                return iRes;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. Error texts here and in the methods that follow put
        /// two spaces between the exception type name and the message, so a timeout reads
        /// System.TimeoutException, two spaces, then the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program list must be an object[]. Because the cast sits inside try, any other type
        /// comes back as a COMException whose text names System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pData_IN = (object[])pArrPrograma;
                object[] pData_OUT;
                com.BuscarPathProgramaArreglo(pData_IN, pStParams, pStTipUsua, pStCodUsua, out pData_OUT);
                pDataOUT = pData_OUT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged and never reconnects on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pData = (object[]) pDataIN;
                return com.GenerarRMT(pData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the array to the service with the same two-space error reporting, and no
        /// reconnect is attempted.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                com.AsignaEmpresa(pData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ez)
            {
                throw new COMException(ez.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Among the IKNmPibog members, only this method reconnects and retries on transport errors
        /// and timeouts, mirroring AS_ApplyUpdates. The retry casts pDataIN again because the try
        /// block's locals are out of scope in the catch.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                object[] pOut;
                int iRes = com.EjecutarSQL(pData, out pOut, out pStError);
                pDataOUT = pOut;
                return iRes;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] pOut;
                int iRes = com.EjecutarSQL(pData, out pOut, out pStError);
                pDataOUT = pOut;
                return iRes;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] pOut;
                int iRes = com.EjecutarSQL(pData, out pOut, out pStError);
                pDataOUT = pOut;
                return iRes;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion


        #region Fault and dispose
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Closes the channel gracefully when it is usable. A faulted channel is aborted instead,
        /// since Close on a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as IClientChannel).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }
        }
        #endregion
    }
}
