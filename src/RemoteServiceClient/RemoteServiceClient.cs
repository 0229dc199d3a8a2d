/*
 * Exposes a remote application server to COM clients by forwarding every call to a session-based
 * WCF service through the channel held in com. Set_Appserver must run first to build that channel,
 * and ProgramLogin records its login payload so that InicializaServer can rebuild the channel and
 * log in again with the same endpoint and data. Most methods turn COM variants into object arrays,
 * call the service, and map exceptions to COMException. Several of them reconnect and retry once
 * after a CommunicationException. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;
using RemoteServiceClient.ServiceReference;

namespace RemoteServiceClient
{
    /// <summary>
    /// The COM contract for the non-provider operations. The AS_* provider methods reach COM
    /// through Midas.IAppServer, which the class also implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("440EDA70-A1CA-4594-A1FF-018D79A7207E")]
    public interface IRemoteService
    {
        /// <summary>
        /// Must be called before any other member, because com stays null until it runs. Calling it
        /// again replaces the channel for the whole object.
        /// </summary>
        void Set_Appserver(String host, String port);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    [ComVisible(true)]
    [Guid("D08965D7-6FE9-4645-9C8E-9905BECB80DE"), ProgId("KNmCTPInBD.KNmCTPIn")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class RemoteServiceProxy : IRemoteService, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The live WCF channel, replaced by Set_Appserver and by each automatic reconnect in
        /// InicializaServer.
        /// </summary>
        private IRemoteServiceWcf com;
        /// <summary>
        /// Holds the payload of the most recent ProgramLogin call so that InicializaServer can
        /// replay the login after a reconnect.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the outputs of the automatic re-login. Only g_Txterror
        /// is read, as the message when that login fails.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to reach the
        /// same endpoint.
        /// </summary>
        private String g_host;
        private String g_port;

        /// <summary>
        /// Tells the user that the inactivity time was exceeded and asks them to log in again. It
        /// is appended to the exception type name for timeouts and for some communication errors:
        /// directly in the AS_* methods, and after two spaces in the others.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public RemoteServiceProxy()
        {
        }

        /// <summary>
        /// Rebuilds the channel and replays the last login. ProgramLogin turns connection errors
        /// and timeouts into a return value of 1, and this method turns that 1 into a COMException
        /// carrying the error text. The method therefore expects ProgramLogin to have run at least
        /// once before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            int lvalor = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (lvalor == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(String host, String port)
        {
            g_host = host;
            g_port = port;

            // The channel from a new ServiceWrapper for this host and port replaces the current
            // value of com.
            com = new ServiceWrapper<IRemoteServiceWcf>(host, port).Channel;
        }

        /// <summary>
        /// The service's null result is returned as DBNull.Value, so the COM caller gets a null
        /// variant rather than a null reference. The same mapping applies to the retry result.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Object lArr;
            try
            {
                lArr = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lArr == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lArr;
                }
            }
            catch (FaultException exc)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one. Server-side faults are reported with their own message
                // and are never retried.
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once. An exception thrown inside this catch block, from
                // the re-login or the second call, is not caught by the sibling clauses and
                // reaches the caller unconverted.
                InicializaServer();
                Object lArr2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lArr2 == null)
                {
                    return DBNull.Value;
                }

                return lArr2;
            }
            catch (TimeoutException exc)
            {
                // Here a timeout is reported rather than retried, unlike in AS_GetRecords.
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params is first replaced by "", and the next step wraps that in a
            // one-element array. DBNull therefore travels as {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            Object[] lParams;
            // An existing array is passed through as is. Any other value, for example the integer
            // 5, is sent as the one-element array {5}.
            if (Params is Object[] && !(Params is DBNull))
                lParams = (Object[])(Params);
            else
            {
                lParams = new Object[1];
                lParams[0] = Params;
            }

            Object lArr;
            try
            {
                lArr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                // Params is reset to "" after the call, so any values the service returns through
                // lParams never reach the COM caller.
                Params = "";
                return lArr;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object lArr2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return lArr2;
            }
            catch (TimeoutException)
            {
                // This method also treats a timeout as a lost session: it reconnects and retries
                // once, the same as for a CommunicationException.
                InicializaServer();
                Object lArr2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return lArr2;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Any Data value other than DBNull is cast to an object array outside the try block. A
        /// non-array value therefore raises InvalidCastException to the caller without conversion
        /// to COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] lParams;

            if (!(Data is DBNull))
                lParams = (Object[])Data;
            else
            {
                // DBNull is sent as the one-element array {""}.
                lParams = new Object[1];
                lParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lParams);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lParams);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Uses the same mapping as AS_DataRequest: faults keep their message, a lost connection
        /// triggers one reconnect and retry, and timeouts and other errors become COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_* methods, this one never reconnects. A communication error is
        /// reported with its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is stored before the cast and before the call, so even a login that
                // fails becomes the payload that InicializaServer replays later.
                g_data_in = p_data_in;
                Object[] lArrDataIN = (Object[])p_data_in;

                Object[] lArrDataOUT;

                // The service signals success or failure through the returned integer.
                // InicializaServer treats 1 as failure.
                Int32 ret = com.ProgramLogin(lArrDataIN, out lArrDataOUT, out p_txtError);
                p_data_out = lArrDataOUT;

                return ret;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // A connection error or timeout is returned as 1, with the exception message in
                // p_txtError and p_data_out set to 0, instead of being thrown. InicializaServer
                // depends on this.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 1;
            }
            catch (TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 1;
            }
            catch (Exception exc)
            {
                // This also catches the InvalidCastException raised when p_data_in is not an
                // object array.
                throw new COMException(exc.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] pdataIN;

            // DBNull input is sent as {""}. The cast for other values sits outside the try block,
            // so a non-array argument raises InvalidCastException directly.
            if (pDataIN is DBNull)
            {
                pdataIN = new Object[1];
                pdataIN[0] = "";
            }
            else
            {
                pdataIN = (Object[])pDataIN;
            }

            try
            {
                Object[] RetOUT;

                Int32 RetSP = com.Generic(pdataIN, out RetOUT);

                pDataOUT = RetOUT;

                return RetSP;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // There is no reconnect here. A lost connection is reported with the re-login
                // message.
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// This method and the methods below it, except EjecutarSQL, never reconnect. They separate
        /// the type name from the message text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array argument surfaces as a
                // COMException through the last catch clause.
                Object[] pArrProgramaIN = (Object[])pArrPrograma;
                Object[] RetOUT;

                com.BuscarPathProgramaArreglo(pArrProgramaIN, pStParams, pStTipUsua, pStCodUsua, out RetOUT);

                pDataOUT = RetOUT;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // A non-array argument is turned into a COMException by the last catch clause.
                Object[] pdataIN = (Object[])pDataIN;

                return com.GenerarRMT(pdataIN);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // The argument must be an object array; any other value becomes a COMException
                // through the last catch clause.
                Object[] pdataIN = (Object[])pDataIN;

                com.AsignaEmpresa(pdataIN);

            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                // Returns the service's status code and passes its error text back unchanged
                // through pStError.
                Object[] pdataIN = (Object[])pDataIN;
                Object[] RetOUT;

                Int32 RetSP = com.EjecutarSQL(pdataIN, out RetOUT, out pStError);
                pDataOUT = RetOUT;

                return RetSP;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The cast and the locals are repeated because variables declared in the try block
                // are out of scope here. A failure in this retry propagates unconverted.
                Object[] pdataIN = (Object[])pDataIN;
                Object[] RetOUT;

                Int32 RetSP = com.EjecutarSQL(pdataIN, out RetOUT, out pStError);
                pDataOUT = RetOUT;

                return RetSP;
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed cleanly, so it is aborted instead. The cast
        /// relies on WCF channel proxies implementing IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
