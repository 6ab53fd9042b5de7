/*
 * Exposes a session-based WCF service to COM clients: each public method forwards its arguments on
 * one shared channel and turns failures into a COMException. Callers must call Set_Appserver
 * first, which opens the channel, and then ProgramLogin. Both keep their inputs in fields so that
 * InicializaServer can rebuild the channel and replay the login. Several data methods use that to
 * retry once after a CommunicationException, while the others report it at once. COM values arrive
 * as object, so DBNull and single values are wrapped into object[] and arrays are cast before
 * sending.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerBridge.ServiceReference;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// The ProgId and Guid fix the COM registration identity. AutoDual makes every public method
    /// callable through the generated class interface by both early and late binding, including
    /// GenericMethod, which IAppServerGateway does not declare.
    /// </summary>
    [ProgId("KNmCerbpBD.KNmCerbp"),Guid("32C55B17-399B-4682-A077-2CD311E30474")]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]

    public class AppServerProxy : IAppServerGateway, Midas.IAppServer, IDisposable
    {   // Cliente del WCF
        /// <summary>
        /// WCF channel to the service. It stays null until Set_Appserver runs, so any call before
        /// then throws NullReferenceException, which the final catch of each wrapper turns into a
        /// COMException. It is replaced whenever InicializaServer reconnects.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// g_data_in holds the last ProgramLogin input so a reconnect can replay it. g_data_out and
        /// g_Txterror only receive the output of that replayed login, and g_Txterror becomes the
        /// COMException text when the replay returns 1.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// g_host and g_port keep the Set_Appserver arguments so InicializaServer can rebuild
        /// the channel after a failure.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended directly after the exception type name for timeouts and some communication
        /// failures. For example, a timeout in AS_DataRequest produces the type name
        /// System.TimeoutException followed at once by this text, while the server methods further
        /// down put two spaces between the parts.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation creates the object through this parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public AppServerProxy() { }

        /// <summary>
        /// Reopens the channel with the stored host and port and replays the stored login, because
        /// the contract requires a session and a new channel starts a new one. It relies on
        /// Set_Appserver and ProgramLogin having run before. Only a return of 1 counts as failure:
        /// ProgramLogin returns 0 when its own call hits a communication or timeout error, so in
        /// that case the caller goes on to its retry.
        /// </summary>
        void InicializaServer() {
            Set_Appserver(g_host, g_port );
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }

        #region "Header ODL"
        /// <summary>
        /// Each call aborts the previous channel and replaces it. A new session needs a new
        /// ProgramLogin.
        /// </summary>
        public void Set_Appserver(string host, string port ) {
            // Abort is used rather than Close because Close on a faulted WCF channel throws; the
            // cast assumes the channel object implements IClientChannel.
            if (com != null) ((IClientChannel)com).Abort();
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }        

        void OnChannelFaulted(object sender, EventArgs e)
        {  }
        #endregion

        #region Midas.IAppServer Members
        /// <summary>
        /// Retries once after a communication failure. A timeout is not retried, because the server
        /// may already have applied the delta. If the retry fails, its exception is thrown from
        /// inside the catch block, so the sibling catches do not wrap it and it reaches the caller
        /// unconverted.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vRetorno;
            try
            {
                vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the client
                // as a Null variant instead of Empty.
                if (vRetorno == null)
                    return DBNull.Value;
                else
                    return vRetorno;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // first; otherwise server faults would trigger a reconnect instead of being
                // reported with the server's message.
                throw new COMException(e.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vRetorno == null)
                    return DBNull.Value;
                else
                    return vRetorno;
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] uParams;
            object vRetorno;

            // Normalizes COM inputs: a null CommandText becomes an empty string, and a DBNull
            // Params becomes an empty string that the next step wraps, giving {""}.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            // An array passes through unchanged; any other value is wrapped in a one-element array
            // because the contract takes object[], so Params = 5 is sent as {5}.
            if (Params is object[] && !(Params is DBNull))
                uParams = (object[])Params;
            else
            {
                uParams = new object[1];
                uParams[0] = Params;
            }

            try
            {
                vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref uParams, ref OwnerData);
                // The parameter array the service returns by ref is not copied back; after a
                // successful call the caller's Params is always reset to an empty string.
                Params = "";
                return vRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref uParams, ref OwnerData);
                Params = "";
                return vRetorno;
            }
            catch (TimeoutException )
            {
                // Unlike the other AS_ wrappers, this method also retries a timeout after
                // reconnecting, just as it does a communication failure; an exception from that
                // retry reaches the caller unconverted.
                InicializaServer();
                vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref uParams, ref OwnerData);
                Params = "";
                return vRetorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] uData;

            // The cast runs before the try block, so a Data value that is neither DBNull nor an
            // object[] reaches the caller as InvalidCastException rather than COMException. DBNull
            // is sent as {""}.
            if (!(Data is DBNull))
                uData = (object[])Data;
            else
            {
                uData = new object[1];
                uData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, uData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, uData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Nothing here reconnects: a communication failure is reported with its own
                // message, and a timeout with the inactivity message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region Server Methods

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer replays this same input after a
                // reconnect even when this call fails.
                g_data_in = p_data_in;
                object[] pDataOut;
                // The cast is inside the try, so a non-array input ends in the final catch as a
                // COMException carrying the cast error text.
                int vRetorno = com.ProgramLogin((object[])p_data_in, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return vRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures do not throw: they return 0, set p_data_out
                // to 0 and pass the exception text back in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lDatos;

            // DBNull is sent as {""}; any other value is cast to object[] outside the try, so a
            // wrong type surfaces as InvalidCastException.
            if (pDataIN is DBNull)
            {
                lDatos = new object[1];
                lDatos[0] = "";
            }
            else
            {
                lDatos = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int vRetorno = com.Generic(lDatos, out pDataOut);
                pDataOUT = pDataOut;
                return vRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure is not retried here and is reported with the same
                // inactivity message as a timeout.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on the wrappers put two spaces between the exception type name and the
                // text, and none of them reconnect.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] aPDataOUT;
                // The cast is inside the try, here as in GenerarRMT and AsignaEmpresa, so a
                // non-array argument reaches the caller as a COMException that starts with
                // System.InvalidCastException.
                object[] uDataIN = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(uDataIN, pStParams, pStTipUsua, pStCodUsua, out aPDataOUT);
                pDataOUT = aPDataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] uDataIN = (object[])pDataIN;
                return com.GenerarRMT(uDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] uDataIN = (object[])pDataIN;
                com.AsignaEmpresa(uDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Retries once after a communication failure. A timeout is not retried, because the server
        /// may already have run the statement. The input is cast again on each attempt.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] lDataIN, lDataOUT;
            int pResultado;

            try
            {
                lDataIN = (object[])pDataIN;
                pResultado = com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;
                return pResultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The reconnect replaces com, so the retry runs on the new session; if the
                // replayed login throws, its COMException leaves this catch unchanged.
                InicializaServer();
                lDataIN = (object[])pDataIN;
                pResultado = com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;
                return pResultado;
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenericMethod(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataOUTTmp;
                // COM clients reach this method through the AutoDual class interface. A
                // communication failure is reported with the inactivity message and is not
                // retried.
                int pResultado = com.GenericMethod((object[])pDataIn, out pDataOUTTmp, out pStError);
                pDataOut = pDataOUTTmp;
                return pResultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion        
        
        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Faulted channels are aborted because Close would throw on them; a channel in any
                // other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
        	    else
        	    {
                    ((IClientChannel)com).Close();
        	    }
            }
        }
        #endregion
    }
}
