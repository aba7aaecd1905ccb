/*
 * Exposes a WCF session service to COM clients, forwarding each call to a
 * ServiceReference.IKNmInhexWCF channel after converting variant arguments, mostly into object
 * arrays, and mostly rethrowing faults, lost connections, timeouts and other exceptions as
 * COMException. Set_Appserver must run first, since it creates the channel every call uses, and
 * ProgramLogin then logs in; both save their arguments in fields. When a call hits a
 * CommunicationException, several members use those fields through InicializaServer to reopen the
 * channel, log in again and resend once, while others only report the failure. Dispose closes or
 * aborts the channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmInhexBD
{
    /// <summary>
    /// Registered for COM under a fixed class GUID and ProgId. AutoDual gives clients a dual class
    /// interface over all public members, so the Midas.IAppServer calls, the IKNmInhex calls and
    /// Dispose are reachable both early- and late-bound.
    /// </summary>
    [ComVisible(true)]
    [Guid("0F95200F-F302-4455-A1CC-3DD67BCDEA49")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmInhexBD.KNmInhex")]

    public class KNmInhex : IKNmInhex, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Channel every forwarding method calls through; it stays null until Set_Appserver runs,
        /// so any other call before that fails. Set_Appserver replaces it, including during a
        /// reconnect, and Dispose closes or aborts it.
        /// </summary>
        private ServiceReference.IKNmInhexWCF com;
        /// <summary>
        /// Login payload from the last ProgramLogin call, resent by InicializaServer after a
        /// reconnect; it is null until ProgramLogin has run.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receives the output of the logins InicializaServer makes; the caller of the interrupted
        /// operation never sees it.
        /// </summary>
        private object g_data_out = null;
        /// <summary>
        /// Error text from the reconnect login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror = null;
        /// <summary>
        /// Server and port saved by Set_Appserver so InicializaServer can open a new channel to the
        /// same endpoint.
        /// </summary>
        private string g_servidor = null;
        private string g_puerto = null;
        /// <summary>
        /// User-facing text saying the inactivity time was exceeded and asking the user to log in
        /// again. Timeout handlers, and in some members lost-connection handlers, append it to the
        /// exception's full type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves the channel null; the COM client must call Set_Appserver before any other member.
        /// </summary>
        public KNmInhex()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and logs in again with the saved
        /// payload. Needs Set_Appserver and ProgramLogin to have run once, or the server, port and
        /// payload are still null. A return code of 1 is treated as a failed login and raised with
        /// its error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // Output and error text go into the fields, not to the caller. ProgramLogin also
            // stores g_data_in again, with the same payload.
            int iretorno = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (iretorno == 1)
            {
                // The interrupted call is not resent after this; the client receives the login's
                // error text.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        #region IKNmInhex Members

        /// <summary>
        /// Stores the server and port for later reconnects before opening the channel, so
        /// InicializaServer can rebuild it with the same arguments.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Abort drops the previous channel without a close handshake and works in any state,
            // so a channel faulted by a lost connection can be replaced without throwing here.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // The contract requires a session, so the new channel starts a new session;
            // InicializaServer follows this call with ProgramLogin.
            com =
            new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmInhexWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// A lost connection triggers one reconnect and one retry; a second failure in the retry is
        /// not caught here and reaches the client as thrown. A timeout reconnects without sending
        /// the delta again, as the server may already have applied it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object varRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // Null becomes DBNull.Value, which COM interop passes as a null variant rather
                // than an empty one.
                if (varRetorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return varRetorno;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                // Service faults reach the client with the server's message unchanged.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the reconnect login fails, its COMException propagates and the delta is not
                // resent.
                InicializaServer();
                object varRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (varRetorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return varRetorno;
                }
            }
            catch (System.TimeoutException e)
            {
                // The client is told the session timed out; the type name and Message are joined
                // with no separator.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                // Other errors give the full type name joined directly to the exception message,
                // with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Changes COM arguments into the shape the contract expects: a null command becomes an
        /// empty string and a DBNull or scalar Params is wrapped in a one-element array. Unlike the
        /// other calls, both lost connections and timeouts reconnect and resend once. Params is set
        /// to an empty string after each successful call, so nothing the service writes back
        /// reaches the COM caller through it.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // DBNull becomes an empty string, which the next check wraps, so a missing Params
                // is sent as an array holding one empty string.
                Params = "";
            }

            object[] Params_Arr;
            // Any non-array value, for example the int 5, is sent as new object[] { 5 }; an object
            // array passes through as is.
            if (!(Params is object[]) || Params is DBNull)
            {
                Params_Arr = new object[1] { Params };
            }
            else
            {
                Params_Arr = (object[])Params;
            }

            try
            {
                object varRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Arr, ref OwnerData);
                Params = "";
                return varRetorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object varRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Arr, ref OwnerData);
                Params = "";
                return varRetorno;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and sends the request again,
                // since reading records again changes nothing on the server.
                InicializaServer();
                object varRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Arr, ref OwnerData);
                Params = "";
                return varRetorno;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The Data cast runs before the try block, so a value that is neither DBNull nor an object
        /// array throws InvalidCastException without being wrapped in a COMException. A null Data
        /// passes the cast and is sent as null.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_Arr;
            if (!(Data is DBNull))
            {
                Data_Arr = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                Data_Arr = new object[1] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Data_Arr);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection reconnects and resends once; a timeout below is only reported,
                // without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_Arr);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and resend on a lost connection, and a
        /// timeout reported with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by reference; a lost connection reconnects and resends it
        /// once.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is passed through as received, with no array conversion; errors are handled as in
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The only IAppServer member here with no reconnect: a lost connection is raised with its
        /// own message and the channel is left as it is. Params is passed by reference without the
        /// array wrapping AS_GetRecords applies.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Returns the service's login code. On a lost connection or timeout it returns 1 with the
        /// exception text and p_data_out set to 0 instead of throwing, so InicializaServer raises it
        /// as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so a login that fails or throws still replaces the
                // payload InicializaServer will resend.
                g_data_in = p_data_in;
                object[] p_data_out_aux;
                // The payload must be an object array; DBNull or a scalar throws
                // InvalidCastException, which the last handler turns into a COMException with only
                // its message.
                object[] pData = (object[])p_data_in;
                int p_return_code1 = com.ProgramLogin(pData, out p_data_out_aux, out p_txtError);
                p_data_out = p_data_out_aux;
                return p_return_code1;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string. The cast runs
        /// outside the try, so a non-array input throws InvalidCastException without wrapping. Lost
        /// connections and timeouts are not retried; both report the type name followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_Arr = null;
            if (pDataIN is DBNull)
            {
                pDataIN_Arr = new object[1] { "" };
            }
            else
            {
                pDataIN_Arr = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUT_aux;
                int iRes = com.Generic(pDataIN_Arr, out pDataOUT_aux);
                pDataOUT = pDataOUT_aux;
                return iRes;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IKNmInhex Members


        /// <summary>
        /// This member and the next four never reconnect. From here on, messages join the type name
        /// and text with two spaces, so a timeout reads System.TimeoutException, two spaces, then
        /// Message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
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
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array must be an object array; the cast is inside the try, so a wrong type
        /// reaches the client as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrPrograma1 = (object[])pArrPrograma;
                object[] pDataOUT1;
                com.BuscarPathProgramaArreglo(pArrPrograma1, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                // The service's array is handed back as a single object so COM receives it as a
                // variant.
                pDataOUT = pDataOUT1;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Returns the service's integer result unchanged; as above, a non-array input becomes a
        /// COMException naming InvalidCastException.
        /// </summary>
        public int GenerarRMT(System.Object pDataIN)
        {
            try
            {
                object[] pDataIN1 = (object[])pDataIN;
                return com.GenerarRMT(pDataIN1);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same cast and error handling as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                object[] pDataIN1 = (object[])pDataIN;
                com.AsignaEmpresa(pDataIN1);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Retried once after a reconnect on a lost connection, like AS_ApplyUpdates; the input is
        /// cast again inside the handler because the try block's local is out of scope there. A
        /// timeout reconnects without running the statement again.
        /// </summary>
        public int EjecutarSQL(System.Object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataIN1 = (object[])pDataIN;
                object[] pDataOUT1;
                int i = com.EjecutarSQL(pDataIN1, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return i;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] pDataIN1 = (object[])pDataIN;
                object[] pDataOUT1;
                int i = com.EjecutarSQL(pDataIN1, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return i;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Close ends the session cleanly when the channel is usable. A faulted channel is aborted
        /// instead, because Close on a faulted channel throws. Nothing happens if Set_Appserver
        /// never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Channels created through a WCF ChannelFactory implement IClientChannel, so the
                // cast gives access to State, Close and Abort.
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion
    }
}
