/*
 * Exposes a remote WCF application service to COM clients: each method forwards its arguments over
 * one shared channel and turns WCF failures into COMException so the caller sees a COM error.
 * Set_Appserver must run first to open the channel, then ProgramLogin, whose input is kept in
 * g_data_in. The service contract requires a session, so a new channel is a new session; that is
 * why InicializaServer rebuilds the channel from the stored host and port and then sends the login
 * again. Some methods reconnect and retry on a communication failure, some reconnect and only
 * report it, and the rest only report it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;
using ClientGateway.ServiceReference;

namespace ClientGateway
{
    /// <summary>
    /// AutoDual publishes a dual COM interface built from the class's public members, and COM
    /// clients create the object through the ProgId or Guid.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8A8477C5-FA8D-4DF2-AA0D-E7DC59CCAC87")]
    [ProgId("KNmHgproBD.KNmHgpro")]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Current channel to the service, replaced by Set_Appserver and closed or aborted by
        /// Dispose. It is null until Set_Appserver runs, so a service call made before that fails
        /// with a NullReferenceException, which the catch-all blocks wrap as a COMException.
        /// </summary>
        private IRemoteAppService com;
        /// <summary>
        /// Login input saved by ProgramLogin and sent again by InicializaServer after each
        /// reconnect.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Output of the replayed login; it is written but not read anywhere in this class.
        /// </summary>
        private object g_data_out = null;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when the replay
        /// returns 1.
        /// </summary>
        private String g_Txterror = null;
        /// <summary>
        /// Endpoint values saved by Set_Appserver so a reconnect reaches the same service.
        /// </summary>
        private String g_host = null;
        private String g_port = null;
        /// <summary>
        /// Spanish text shown on timeouts and some communication errors; it tells the user the idle
        /// time was exceeded and asks them to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public AppServerProxy()
        {
        }

        /// <summary>
        /// Rebuilds the session by opening a new channel from the saved host and port and then
        /// replaying the saved login. It relies on Set_Appserver and ProgramLogin having run
        /// earlier. Only a replayed login that returns 1 raises a COMException; any other return,
        /// including the 0 that ProgramLogin gives on a communication error or timeout, is
        /// accepted.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The values are kept so InicializaServer can build a fresh channel to the same endpoint.
        /// The old channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // Abort is used rather than Close because Close on a faulted channel throws.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IRemoteAppService>(valueA, valueB).Channel;
        }

        #region IAppServer Members
        /// <summary>
        /// On a communication or timeout failure this reconnects but does not send the delta again,
        /// since the server may have applied it before the reply was lost: the failure is raised
        /// as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop marshals as a Null Variant
                // instead of an Empty one.
                if (result == null)
                    return System.DBNull.Value;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A FaultException carries an error raised by the service itself, so the channel
                // is still usable and only the message is passed on, with no reconnect.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The reconnect runs before the COMException is built; if InicializaServer throws,
                // its exception reaches the caller instead of this one.
                InicializaServer();
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                // The type name and Message are joined with no separator, so the text reads
                // "System.TimeoutException" followed directly by the Spanish sentence.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Converts COM arguments into the shapes the service expects: a non-null command text and
        /// an object[] of parameters. For example, a DBNull Params becomes {""}, a scalar 5 becomes
        /// {5}, and an object[] is passed unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                // Replacing DBNull here makes the next branch wrap it as the one-element array
                // {""}.
                Params = "";
            }
            object[] parametros;
            if (Params is object[] && !(Params is System.DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            try
            {
                Object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's Params is set to "" after every successful call, so nothing the
                // service writes back into parametros is returned to COM.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Unlike AS_ApplyUpdates, the request is sent once more after reconnecting. An
                // exception from that second call is not caught here and leaves the method as the
                // raw WCF exception.
                InicializaServer();
                Object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                // A timeout is handled exactly like a communication failure: reconnect and send
                // once more.
                InicializaServer();
                Object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. Only DBNull is replaced, by {""}; the cast sits
        /// before the try, so any other type throws InvalidCastException without being wrapped as a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            if (!(Data is System.DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A communication failure reconnects and sends the request once more, but a
                // timeout below is only reported and does not reconnect.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same pattern as AS_DataRequest: one reconnect and one unguarded second call on
                // communication failure.
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and sends again once, with the same OwnerData reference passed a
                // second time.
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and sends the row request once more; a failure on that second call is
                // not wrapped.
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Never reconnects. A communication error passes on only the exception's own message,
        /// without the type-name prefix the other branches add.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        #region IAppServerProxy
        /// <summary>
        /// g_data_in is stored before the call, so the input of even a failed login is what
        /// InicializaServer later replays. p_data_in must be an object[]; any other type fails the
        /// cast inside the try and comes back as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] Parametros = ((object[])p_data_in);
                object[] pDataOUT;
                int retorno = com.ProgramLogin(Parametros, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)            {
                // A communication failure or timeout does not throw here. The method returns 0,
                // sets the output to 0 and puts the exception text in p_txtError; because
                // InicializaServer throws only on 1, these failures do not make it throw.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes {""}; any other input must be an object[], and that cast runs
        /// before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)        {
            object[] Parametros;
            if (pDataIN is System.DBNull)  {
                Parametros = new object[1];
                Parametros[0] = "";
            }
            else {   Parametros = ((object[])pDataIN); }

            try{
                object[] opDataOUT;
                int retorno = com.Generic(Parametros, out opDataOUT);
                pDataOUT = opDataOUT;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)   {
                // Neither failure reconnects; both report the type name followed directly by
                // Message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException ex)  {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)    {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From this method through AsignaEmpresa, failures are only reported, with two
                // spaces between the type name and the text. Of the methods below, only
                // EjecutarSQL reconnects.
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so an argument that is not an array is reported as a
                // COMException through the catch-all.
                object[] opArrPrograma = ((object[])pArrPrograma);
                object[] opDataOUT;
                com.BuscarPathProgramaArreglo(opArrPrograma, pStParams, pStTipUsua, pStCodUsua, out opDataOUT);
                pDataOUT = opDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array input fails this cast and is reported through the catch-all as a
                // COMException.
                object[] Parametros = ((object[])pDataIN);
                return com.GenerarRMT(Parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same as GenerarRMT: the input is cast inside the try, and nothing is returned.
                object[] Parametros = ((object[])pDataIN);
                com.AsignaEmpresa(Parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects after a communication failure or a timeout but, as with AS_ApplyUpdates, does
        /// not run the statement again, since it may have executed before the reply was lost.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            try
            {
                object[] Parametros = ((object[])pDataIN);
                object[] opDataOUT;
                int retorno = com.EjecutarSQL(Parametros, out opDataOUT, out pStError);
                pDataOUT = opDataOUT;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // If InicializaServer throws while reconnecting, that exception replaces the
                // COMException built below.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// A faulted channel is aborted because Close on it throws; otherwise Close shuts the
        /// channel down in an orderly way and ends its session.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }
}
