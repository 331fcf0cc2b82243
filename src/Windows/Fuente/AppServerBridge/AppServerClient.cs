/*
 * Exposes a COM-visible client that forwards each call from a COM caller to a WCF service contract
 * over a channel built from a host and a port. Set_Appserver must run before any other call, since
 * it creates the channel and records the host and port that reconnection reuses. ProgramLogin
 * keeps its input so that InicializaServer can rebuild the channel and replay the login. Most
 * methods cast COM variants to object arrays, call the channel, and rethrow WCF failures as
 * COMException. Some of them reconnect once and retry on communication or timeout failures, while
 * others report the inactivity text instead. Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// COM Interface for AppServerClient
    /// </summary>

    [ComVisible(true)]
    [Guid("8C611ECD-CEED-49CE-9E23-50543173934D")]
    public interface IAppServerClient
    {
        /// <summary>
        /// Must be called first, because it is the only member that assigns the channel every other
        /// member dereferences.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code, with 1 treated as failure by the reconnect logic; the
        /// implementation also remembers the input for later replays.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);        
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// Registered for COM under the ProgId shown with an AutoDual class interface, so late-bound
    /// and early-bound COM callers see the same members.
    /// </summary>
    [ComVisible(true)]
    [Guid("763F9C8A-559D-4D33-B609-4A32E0F2D279"), ProgId("KNmCrSevBD.KNmCrSev")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerClient : IAppServerClient, IDisposable, Midas.IAppServer
    {
        /// <summary>
        /// Remains null until Set_Appserver runs, and is replaced on every call to it.
        /// </summary>
        ServiceReference.IAppServerService com;
        /// <summary>
        /// Text reported for several communication and timeout failures in place of the exception's
        /// own message, usually prefixed with the exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input captured by ProgramLogin and replayed by InicializaServer after a broken
        /// connection.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port saved by Set_Appserver so InicializaServer can rebuild the same channel
        /// without the caller supplying them again.
        /// </summary>
        private string g_host;
        private string g_port;

        public AppServerClient()
        {
        }


        # region "Metodos Midas.dll"

        /// <summary>
        /// Recovers a session by building a fresh channel from the saved host and port and
        /// repeating the last login.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            int rResultado;
            // A communication or timeout failure inside ProgramLogin returns 0 rather than 1, so
            // such a failure does not throw here.
            rResultado = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (rResultado == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Returns DBNull.Value instead of null so COM receives a null variant. On a communication
        /// or timeout failure it reconnects once and repeats the call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object xRes;
            try
            {
                xRes = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (xRes == null)
                    return DBNull.Value;
                else
                    return xRes;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // This retry runs outside the try block, so any exception it raises reaches the
                // caller without COMException wrapping.
                xRes = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (xRes == null)
                    return DBNull.Value;
                else
                    return xRes;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                xRes = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (xRes == null)
                    return DBNull.Value;
                else
                    return xRes;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM input before calling the service. A null CommandText becomes an empty
        /// string, and Params is always sent as an array. For example, a DBNull Params becomes ""
        /// and then the one-element array [""], while an object[] is passed through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] r2;
            object xRes;

            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            if (Params is System.Object[] & !(Params is System.DBNull))
            {
                r2 = (object[])Params;
            }
            else
            {
                r2 = new object[1];
                r2[0] = Params;
            }
            try
            {

                // Params is reset to "" afterwards, so the caller never receives the array the
                // service writes back through r2.
                xRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref r2, ref OwnerData);
                Params = "";
                return xRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once; the retried call is not inside a try.
                InicializaServer();
                xRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref r2, ref OwnerData);
                Params = "";
                return xRes;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                xRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref r2, ref OwnerData);
                Params = "";
                return xRes;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A DBNull Data is sent as [""]. Any other value is cast to object[], and because this
        /// cast sits before the try, a non-array value raises an InvalidCastException that is not
        /// turned into a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] r2;

            if (!(Data is DBNull))
                r2 = (object[])Data;
            else
            {
                r2 = new object[1];
                r2[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, r2);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures reconnect and retry here; timeouts fall through to
                // the inactivity message.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, r2);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one reconnect and retry on a communication
        /// failure, and the inactivity message on a timeout.
        /// </summary>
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
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so the service's updated value returns to the COM
        /// caller, including after a reconnect retry.
        /// </summary>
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
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row goes to the service as received, with no array conversion.
        /// </summary>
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
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication failure is reported with the exception's own message,
        /// and a timeout with the inactivity text.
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
                throw  new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region "Metdos Específicos"

        /// <summary>
        /// Stores the input before casting, so a later reconnect replays whatever was last passed
        /// here, even if this login failed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] r, r2;
            int nRetorno;
            try
            {
                g_data_in = p_data_in;
                // This cast is inside the try, so a non-array input becomes a COMException through
                // the final catch.
                r = (object[])(p_data_in);
                nRetorno = this.com.ProgramLogin(r, out r2, out p_txtError);
                p_data_out = r2;
                return nRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures return 0 with the error text in p_txtError
                // rather than throwing. The output data is the boxed integer 0, not an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, a DBNull input is sent as [""] and any other input must be an
        /// object[]. Every failure surfaces as a COMException, and none reconnects.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] r, r3;
            if (pDataIN is System.DBNull)
            {
                r = new object[1];
                r[0] = "";
            }
            else
                r = (object[])pDataIN;
            int nRetorno;
            try
            {
                nRetorno = this.com.Generic(r, out r3);
                pDataOUT = r3;
                return nRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures are reported as inactivity here, with no reconnect
                // attempt.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Reports every failure as a COMException. Communication and timeout failures carry the
        /// type name, two spaces and the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same error mapping as BuscarFechaServidor, and there is nothing to return on
        /// success.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array pArrPrograma surfaces as a COMException
        /// whose text includes InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] r, r3;
            try
            {
                r = (object[])(pArrPrograma);
                this.com.BuscarPathProgramaArreglo(r, pStParams, pStTipUsua, pStCodUsua, out r3);
                pDataOUT = r3;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. Failures are mapped to COMException as
        /// in the methods above.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            object[] r;
            int xRes;
            try
            {
                r = (object[])(pDataIN);
                xRes = this.com.GenerarRMT(r);
                return xRes;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the array to the service, which returns nothing. Any failure, including a bad
        /// cast, becomes a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            object[] r;

            try
            {
                r = (object[])(pDataIN);
                this.com.AsignaEmpresa(r);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }

        /// <summary>
        /// Like AS_ApplyUpdates, it reconnects and retries once on both communication and timeout
        /// failures. pStError carries the service's error text on a normal return.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] r, r2;
            int nRetorno;

            try
            {
                r = (object[])(pDataIN);
                nRetorno = this.com.EjecutarSQL(r, out r2, out pStError);
                pDataOUT = r2;
                return nRetorno;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Recasting is harmless here because the first cast already succeeded before the
                // failing service call.
                r = (object[])(pDataIN);
                nRetorno = this.com.EjecutarSQL(r, out r2, out pStError);
                pDataOUT = r2;
                return nRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                r = (object[])(pDataIN);
                nRetorno = this.com.EjecutarSQL(r, out r2, out pStError);
                pDataOUT = r2;
                return nRetorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Records host and port before building the channel, so InicializaServer can rebuild it
        /// later. The channel comes from ServiceWrapper's Channel property for the service
        /// contract.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            this.com = new ServiceWrapper<ServiceReference.IAppServerService>(host, port).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted WCF channel must be aborted, because Close on a faulted channel throws. A
        /// channel in any other state is closed normally, and nothing happens if Set_Appserver was
        /// never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)this.com).Close();
            }

        }

    }

}
