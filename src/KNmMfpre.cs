/*
 * Adapts loosely typed COM calls to a sessionful WCF contract: each member converts incoming
 * Variants to the object[] shapes the contract expects, calls the channel held in com, and copies
 * out-parameters back as plain objects. Set_Appserver and ProgramLogin record the endpoint values
 * and login data in the g_ fields, and InicializaServer replays both to rebuild a session after a
 * lost connection. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and retry once on
 * communication failures and timeouts. AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest retry only on communication failures, and the other members do not retry. Dispose
 * closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmMfpreBD.ServiceReference;

namespace KNmMfpreBD
{
    /// <summary>
    /// COM-visible bridge that forwards each call to the WCF channel in com. Set_Appserver must run
    /// before any other member, since com is only assigned there. Every failure reaches the caller
    /// as a COMException, except the communication and timeout branches of ProgramLogin, which
    /// return 1 with the error text.
    /// </summary>
    [ComVisible (true)]
    [ProgId("KNmMfpreBD.KNmMfpre")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4E69E525-DCA4-4074-A40B-F7219AA87515")]

    public class KNmMfpre : IKNmMfpre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy, null until Set_Appserver. It is cast to IClientChannel for Abort and
        /// Close, so it must be a WCF channel object and not just any IKNmMfpreWCF implementation.
        /// </summary>
        private IKNmMfpreWCF com;

        /// <summary>
        /// Fixed text appended to the exception type name when a timeout, or in some methods a
        /// communication failure, is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input, kept so InicializaServer can replay ProgramLogin with the same data
        /// after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the replayed login. Only g_Txterror is read, as the
        /// exception text when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver, passed again unchanged when
        /// InicializaServer rebuilds the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Creates no channel. Calls made before Set_Appserver find com null and fail inside their
        /// try blocks, reaching the caller through the general Exception branch.
        /// </summary>
        public KNmMfpre ()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and repeats the last login. It
        /// requires a prior Set_Appserver and ProgramLogin. If the login returns 1, including on a
        /// communication error, its error text is raised as a COMException. A return of 0 lets the
        /// retry go ahead.
        /// </summary>
        private void InicializaServer()
        {
            // A new channel starts a new session, which the contract's SessionMode.Required
            // demands, so the login has to be replayed before the caller retries.
            this.Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin stores the same g_data_in again. A COMException it throws passes
            // straight out through the caller's catch block.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region IAppServer members
        /// <summary>
        /// Forwards provider updates. The catch order matters: FaultException derives from
        /// CommunicationException, so moving it lower would turn server faults into a reconnect and
        /// retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object rdata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value so the COM caller receives a null
                // Variant instead of an empty one.
                if (rdata == null)
                    return System.DBNull.Value;
                else
                    return rdata;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and retries exactly once. The retry runs inside this catch block, so
                // an exception it raises is not handled by the later catch clauses of this try.
                InicializaServer();
                object rdata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rdata == null)
                    return System.DBNull.Value;
                else
                    return rdata;
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts get the same single reconnect and retry here, unlike AS_DataRequest and
                // the other read members, which report them.
                InicializaServer();
                object rdata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rdata == null)
                    return System.DBNull.Value;
                else
                    return rdata;
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator here, while the Kactus
                // methods below insert two spaces.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Adapts COM arguments to the contract, which takes Params as object[] by reference. A
        /// null CommandText becomes empty, DBNull becomes an empty string, and any non-array value
        /// is wrapped. For example, Params = 5 gives arr = {5}, and Params = DBNull gives arr =
        /// {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] arr;
            if (Params is object[] && !(Params is System.DBNull))
            {
                arr = (object[])(Params);
            }
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }

            try
            {
                object rdata = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // The array the service sends back in arr is not copied to the caller. On success
                // Params is always reset to an empty string.
                Params = "";
                return rdata;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // Single retry after reconnecting, with the same arr and OwnerData. Params is
                // reset as on the first path.
                object rdata = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return rdata;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object rdata = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return rdata;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any non-DBNull Data must already be an object[]. The cast runs before the try, so
        /// another type raises InvalidCastException directly instead of a COMException. DBNull
        /// becomes {""}, and a null Data passes as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;
            if (!(Data is System.DBNull))
            {
                arr = (object[])(Data);
            }
            else
            {
                arr = new object[1];
                arr[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Only communication failures reconnect and retry. Timeouts are reported with the
                // inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                // No retry on timeout. The caller sees the exception type name followed directly
                // by the fixed inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference straight through to the service, so the value the
        /// service returns reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without conversion. The contract lists object[] as a known type, so
        /// arrays can pass as well as single values.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer members, no failure triggers a reconnect. Communication
        /// errors are raised with their own message, and timeouts with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion IAppServer members

        #region Metodos Publicos para Clases Kactus

        /// <summary>
        /// Can be called again at any time. Each call yields a new channel and therefore a new
        /// session, which is why InicializaServer follows it with ProgramLogin.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Aborts the previous channel, which may be faulted, and replaces it. Stored values
            // are used by InicializaServer.
            if (com != null)
                ((IClientChannel)com).Abort();
            // ServiceWrapper builds the channel from the two values. This method has no try, so
            // its failures reach the COM caller as they are thrown.
            com = new ServiceWrapper<IKNmMfpreWCF>(valueA, valueB).Channel;
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so a later reconnect can replay it. A non-array input
                // fails the cast and is raised through the general Exception branch with its
                // message only.
                g_data_in = p_data_in;
                object[] ObjIN = (object[])p_data_in;
                object[] ObjOUT;
                // p_txtError is set by the service call itself. The return code is passed through,
                // and InicializaServer treats 1 as failure.
                int retorno = com.ProgramLogin(ObjIN, out ObjOUT, out p_txtError);
                p_data_out = ObjOUT;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts are returned as 1 with the error text, not
                // thrown, so InicializaServer raises them instead of retrying.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike most members, the general branch here omits the exception type name.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objIN;
            // DBNull input becomes {""} so the service receives an array. Any other non-array
            // value fails the cast, which runs before the try, and is not wrapped.
            if (pDataIN is System.DBNull)
            {
                objIN = new object[1];
                objIN[0] = "";
            }
            else
            {
                objIN = (object[])pDataIN;
            }

            try
            {
                object[] objOUT;
                int retorno = com.Generic(objIN, out objOUT);
                pDataOUT = objOUT;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Neither communication failures nor timeouts are retried. Both report the fixed
                // inactivity text after the type name.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on, messages put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The cast is inside the try, so a non-array pArrPrograma becomes a COMException
                // through the general branch. The returned array is exposed as object for COM.
                object[] ObjIN = (object[])pArrPrograma;
                object[] ObjOUT;
                com.BuscarPathProgramaArreglo(ObjIN, pStParams, pStTipUsua, pStCodUsua, out ObjOUT);
                pDataOUT = ObjOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                object[] ObjIN = (object[])pDataIN;
                // Returns the service's integer as is, with no retry on any failure.
                return com.GenerarRMT(ObjIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                object[] ObjIN = (object[])pDataIN;
                // There is no return value, so success is signalled only by the absence of an
                // exception.
                com.AsignaEmpresa(ObjIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] ObjIN;
            object[] ObjOUT;
            int retorno;

            try
            {
                ObjIN = (object[])pDataIN;
                retorno = com.EjecutarSQL(ObjIN, out ObjOUT, out pStError);
                pDataOUT = ObjOUT;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and retries once for both communication failures and timeouts.
                // pDataIN is cast again because ObjIN is not definitely assigned inside a catch
                // block.
                InicializaServer();

                ObjIN = (object[])pDataIN;
                retorno = com.EjecutarSQL(ObjIN, out ObjOUT, out pStError);
                pDataOUT = ObjOUT;
                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();

                ObjIN = (object[])pDataIN;
                retorno = com.EjecutarSQL(ObjIN, out ObjOUT, out pStError);
                pDataOUT = ObjOUT;
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion Metodos Publicos para Clases Kactus

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel is aborted because Close on a faulted WCF channel throws.
                // Channels in other states are closed gracefully.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
