/*
 * Exposes a remote WCF service to COM clients by forwarding each Midas.IAppServer and
 * IServerBridge call through the session channel held in com. Set_Appserver creates the channel
 * and records host and port, and ProgramLogin records the login input; InicializaServer replays
 * both to rebuild a session after a failure. Most forwarding methods turn service faults,
 * communication failures, timeouts and other exceptions into COMException messages, and some
 * reconnect and resend once after a communication failure. Dispose closes the channel, or aborts
 * it when closing is not possible.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace KPnPcidiBD
{
    /// <summary>
    /// Registered under this ProgId and GUID; AutoDual also publishes a generated class interface
    /// with every public member, so late-bound COM clients can call any public method, Dispose
    /// included, by name.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KPnPcidiBD.KPnPcidi")]
    [Guid("88FA6076-7896-49CC-8F56-3F2787C4C9D1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KPnPcidi : KPnPcidiBD.IServerBridge, IDisposable, Midas.IAppServer
    {
        #region "Members"
        /// <summary>
        /// Proxy to the service, null until Set_Appserver runs and replaced on every reconnect. A
        /// call made before Set_Appserver throws NullReferenceException inside the try, which most
        /// methods report as a COMException whose text starts with "System.NullReferenceException".
        /// </summary>
        private KPnPcidiBD.ServiceReference.IKPnPcidiWCF com;
        /// <summary>
        /// Appended to an exception type name when a timeout, and in several methods a
        /// communication failure, is reported; the AS_ methods and Generic join the two directly,
        /// while the database methods put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in is the login input saved by ProgramLogin and sent again by InicializaServer;
        /// g_data_out only receives the reply of that repeated login.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text of the last login repeated by InicializaServer, used as the COMException
        /// message when that login fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// g_servidor and g_puerto keep the arguments of the last Set_Appserver call so
        /// InicializaServer can rebuild the channel without the caller.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        #endregion

        /// <summary>
        /// Creates no channel; COM activation requires this public parameterless constructor.
        /// </summary>
        public KPnPcidi()
        {
        }

        /// <summary>
        /// Reconnects and logs in again with the stored connection details and login data. The
        /// order matters: the channel must be replaced before ProgramLogin runs, because
        /// ProgramLogin calls through com. A login result of 1, also given when the login is lost in
        /// transport, becomes a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // A FaultException or other error during this login makes ProgramLogin throw its own
            // COMException, which then leaves the calling catch block in place of the original
            // error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        #region "Public Methods"
        /// <summary>
        /// Must be called first. It records the server's host (valueA) and port (valueB) for later
        /// reconnects, aborts the current channel and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        { 
            g_servidor = valueA;
            g_puerto = valueB;
            // Abort drops the old channel at once, whatever its state, so a channel faulted by the
            // failure that led InicializaServer here does not block the replacement.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Creating the channel does not log in; only InicializaServer follows it with
            // ProgramLogin, so a direct call leaves logging in to the caller.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKPnPcidiWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Communication failures cause one reconnect, one login and one retry. The retry runs
        /// inside the catch block, so a failure during the retry leaves this method without going
        /// through these handlers. A timeout reconnects and logs in again but is reported with the
        /// inactivity message and not retried, because the server may already have applied Delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data;
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull, which COM receives as a null variant instead of an
                // empty one.
                if (data == null)
                    data = System.DBNull.Value;
                return data;
            }
            catch (FaultException ex)
            {
                // FaultException is caught first because it derives from CommunicationException;
                // its message is the service's fault text, passed on without a type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                object data;
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    data = System.DBNull.Value;
                return data;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                // Reconnecting before the throw leaves a new, logged-in channel for the caller's
                // next request.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // The text joins the full type name and the message with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Normalizes Params into the object[] the contract needs, then forwards. Unlike
        /// AS_ApplyUpdates, both a communication failure and a timeout reconnect, log in again and
        /// resend the request once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull, a null variant from COM, becomes an empty string and is then wrapped below.
            if (Params is System.DBNull)
                Params = "";
            object[] p;
            // An array is sent as is and any other value is wrapped in a one-element array; for
            // example Params = 5 sends {5} and DBNull sends {""}. A null Params is not an array,
            // so it is sent as {null}.
            if (Params is object[])
                p = (object[])Params;
            else
                p = new object[] { Params };

            try
            {
                object data;
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Every successful path hands Params back as an empty string; values the service
                // returns in p are not copied into it.
                Params = "";
                return data;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                object data;
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return data;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                // The resend runs inside this catch, so if it fails too, its exception leaves the
                // method without being converted by the handlers below.
                InicializaServer();
                object data;
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Like the three methods after it, this one resends once after reconnecting on a
        /// communication failure but only reports a timeout, without reconnecting.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] d;
            // Anything but DBNull is cast to object[] before the try, so a scalar variant throws
            // an InvalidCastException that these handlers do not convert; null passes through as a
            // null array.
            if (!(Data is System.DBNull))
                d = (object[])Data;
            else
                d = new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, d);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, d);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                // Unlike AS_ApplyUpdates, a timeout here leaves the channel unchanged until a
                // later call reconnects.
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                // With no arguments, the resend repeats the first request exactly.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes by reference, so whatever the service returns in it reaches the
                // COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded without the DBNull or array handling of the other AS_ methods,
                // as the contract types it as object.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// The only AS_ method with no reconnect: a communication failure becomes a COMException
        /// with its plain message, and the channel stays as it is until a reconnecting method or
        /// Set_Appserver replaces it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call so InicializaServer can repeat this login, even when this
                // attempt fails.
                g_data_in = p_data_in;
                object[] d_out;
                // p_data_in must be an object[] or null; any other variant throws
                // InvalidCastException here, which the last catch reports.
                var rc = com.ProgramLogin((object[])p_data_in, out d_out, out p_txtError);
                p_data_out = d_out;
                return rc;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                // A communication failure or timeout returns 1 with the error text instead of
                // throwing, so InicializaServer stops the reconnect with that text.
                p_data_out = 0;
                p_txtError = CommEx.Message;
                return 1;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                p_data_out = 0;
                p_txtError = TimeoutEx.Message;
                return 1;
            }
            catch (Exception e)
            {
                // Unlike most methods, only the message is kept here, without the exception type
                // name.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Forwards a request with no reconnect; a communication failure or timeout is reported
        /// with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] d_in;
            // DBNull becomes the one-element array {""}; any other non-array value throws
            // InvalidCastException before the try and is not converted by the handlers.
            if (pDataIN is System.DBNull)
                d_in = new object[] { "" };
            else
                d_in = (object[])pDataIN;
            try
            {
                object[] d_out;
                var rc = com.Generic(d_in, out d_out);
                pDataOUT = d_out;
                return rc;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region "Bases de Datos"

        /// <summary>
        /// This method and the four after it never reconnect; each joins type name and text with
        /// two spaces, e.g. "System.TimeoutException", two spaces, then the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] d_out;
                // pArrPrograma is cast inside the try, so a non-array variant is reported as a
                // COMException starting with "System.InvalidCastException"; null is sent as a null
                // array.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out d_out);
                // pDataOUT is assigned only after the call returns; every failure path throws
                // instead.
                pDataOUT = d_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer unchanged; pDataIN needs the same object[] shape
                // as in BuscarPathProgramaArreglo.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, this method reconnects and logs in again after a communication
        /// failure or timeout, and sends the SQL request a second time only after a communication
        /// failure: after a timeout the server may already have run it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] d_out;
            int retorno;
            try
            {
                // pStError is filled by the service, so its text reaches the caller alongside the
                // return code.
                retorno = com.EjecutarSQL((object[])pDataIN, out d_out, out pStError);
                pDataOUT = d_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                InicializaServer();
                // The resend casts pDataIN again and replaces pDataOUT and pStError with the
                // second reply; a failure here escapes these handlers.
                retorno = com.EjecutarSQL((object[])pDataIN, out d_out, out pStError);
                pDataOUT = d_out;
                return retorno;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region "IDisposable Support"
        /// <summary>
        /// A faulted channel only allows Abort, because Close would throw on it. Any other state is
        /// closed normally, and aborted when Close fails or times out.
        /// </summary>
        public void Dispose()
        {
            // Does nothing if Set_Appserver never ran; com is not cleared afterwards, so later
            // calls reach the closed channel.
            if (com != null)
            {
                // The generated proxy channel also implements IClientChannel.
                switch (((IClientChannel)com).State)
                {
                    case CommunicationState.Faulted:
                        ((IClientChannel)com).Abort();
                        break;
                    default:
                        // Close ends the session gracefully; a lost or slow connection makes it
                        // throw, and Abort then releases the channel anyway.
                        try
                        {
                            ((IClientChannel)com).Close();
                        }
                        catch (CommunicationException)
                        {
                            ((IClientChannel)com).Abort();
                        }
                        catch (System.TimeoutException)
                        {
                            ((IClientChannel)com).Abort();
                        }
                        break;
                }
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

    }
}
