/*
 * Exposes a COM class that forwards the Midas.IAppServer and IKactusComClient calls to a WCF
 * service channel held in com. Set_Appserver must run first to create that channel. ProgramLogin
 * records its input so that InicializaServer can rebuild the channel and log in again with the
 * same values. The forwarding methods reshape COM variants (DBNull, single values) into the object
 * arrays the contract expects, and turn service faults and other exceptions into COMExceptions. On
 * a dropped connection some methods reconnect and repeat the call once, while others only report
 * the failure; Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRctrlBD.ServiceReference;
using KactusDiscovery;

namespace KNmRctrlBD
{
    // <summary>
    // defines the COM API for Nmanager Control Bases de Datos
    // </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0DEA07DF-ECD2-4710-9B10-CE16F31535CB")]
    [ProgId("KNmRctrlBD.KNmRctrl")]
    public class KNmRctrl : IKactusComClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity text appended to the full exception type name when a dropped connection or
        /// timeout is reported to the COM caller.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current service channel; it is replaced by every Set_Appserver call and read by every
        /// forwarding method.
        /// </summary>
        IKNmRctrlWCF com;

        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer after a
        /// reconnect; g_data_out and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        object g_data_in = null;
        object g_data_out = null;
        string g_Txterror = null;

        /// <summary>
        /// Last values given to Set_Appserver, kept so InicializaServer can rebuild a channel to
        /// the same place.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Leaves com unset; a forwarding call made before Set_Appserver meets a null channel and
        /// its NullReferenceException is reported as a COMException.
        /// </summary>
        public KNmRctrl()
        {
        }

        /// <summary>
        /// Only a login result of 1 raises here. ProgramLogin turns a dropped connection or timeout
        /// into a result of 0, so such failures do not stop the caller's repeat, which then runs on
        /// the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        #region Implementación de Midas.IAppServer

        /// <summary>
        /// Apply client changes on the server. A dropped connection leads to one reconnect and one
        /// repeat of the call; a timeout leads to a reconnect only.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta,
        int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta,
            MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop hands over as a
                // Null variant rather than an empty one.
                if (resultado == null)
                    return System.DBNull.Value;
                return resultado;
            }
            catch (FaultException ex)
            {
                // Service faults keep only their own message, while the last handler prefixes the
                // full exception type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The repeat runs inside this catch block, so an exception it throws is not
                // handled by the sibling handlers and reaches the COM caller as it is.
                InicializaServer();
                object Rpta = com.AS_ApplyUpdates(ProviderName, Delta,
                MaxErrors, out ErrorCount, ref OwnerData);

                if (Rpta == null)
                    return System.DBNull.Value;
                return Rpta;
            }
            catch (TimeoutException timeoutEx)
            {
                // The server may have applied the delta before the reply timed out, so the call is
                // not repeated: the channel is rebuilt and the caller gets the inactivity message.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception, for example a failed cast, becomes a COMException whose
                // text is the full type name joined directly to the original message, with no
                // separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reads records from a provider. A dropped connection or a timeout each lead to one
        /// reconnect and one repeat of the read, using the same normalised command text and
        /// parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count,
        out int RecsOut, int Options,
        string CommandText, ref object Params, ref object OwnerData)
        {
            // COM callers may send no command text or a DBNull parameter; both become empty
            // strings before the wrapping below.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            object[] ParamsTemp;
            // The contract needs an object[], so a single value is wrapped. For example, Params =
            // 5 gives ParamsTemp = {5}, and a DBNull Params, already turned into "", gives {""}.
            if ((Params is System.Object[]) & !(Params is System.DBNull))
                ParamsTemp = (object[])Params;
            else
            {
                ParamsTemp = new object[1];
                ParamsTemp[0] = Params;
            }
            
            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count,
                out RecsOut, Options,
                CommandText, ref ParamsTemp, ref OwnerData);

                // On success the caller's Params is reset to an empty string, and whatever the
                // service writes back into ParamsTemp is not passed on; RecsOut and OwnerData are
                // passed on.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object Rpta = com.AS_GetRecords(ProviderName, Count,
                out RecsOut, Options,
                CommandText, ref ParamsTemp, ref OwnerData);

                Params = "";
                return Rpta;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also repeats the call after the
                // reconnect, because this method only reads.
                InicializaServer();
                object Rpta = com.AS_GetRecords(ProviderName, Count,
                out RecsOut, Options,
                CommandText, ref ParamsTemp, ref OwnerData);

                Params = "";
                return Rpta;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataTemp;


            // Data must be DBNull or an object[]. DBNull becomes a one-element array holding an
            // empty string. The cast runs before the try, so a value of another type leaves as an
            // InvalidCastException instead of passing through the handlers below.
            if (!(Data is System.DBNull))
                DataTemp = (object[])Data;
            else
            {
                DataTemp = new object[1];
                DataTemp[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, DataTemp);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A dropped connection leads to one reconnect and one repeat. A timeout, by
                // contrast, is reported with the inactivity message without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataTemp);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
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
            catch (CommunicationException)
            {
                // The call has no arguments, so the repeat after reconnecting is identical to the
                // first attempt.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through unchanged, unlike Data in AS_DataRequest, which is reshaped into
        /// an array.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row,
        int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row,
       RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row,
       RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a dropped connection is reported as a COMException with the
        /// communication error's own message, and the command is not repeated.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
        ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText,
        ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        #endregion

        /// <summary>
        /// Each call builds a new channel and replaces the current one, which is aborted. The values
        /// are stored for later reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;

            // Abort ends the old channel at once even in the Faulted state, where Close would
            // throw.
            if (com != null)
                ((IClientChannel)com).Abort();

            com = new ServiceWrapper<IKNmRctrlWCF>(valueA, valueB).Channel;
            ((ICommunicationObject)com).Faulted += OnChannelFaulted;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        //Libera el componente
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close would throw on it; any other state
                // gets an orderly Close. The field stays set afterwards.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #region controles

        // ahora se devuelven los valores de salida (p_data_out) como un array en lugar de
        // un solo valor para permitir la compatibilidad de tipos definida en las tablas de 
        // control de errores
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a failed login supplies the input
                // that InicializaServer replays on later reconnects.
                g_data_in = p_data_in;
                object[] pDataOut;
                // p_data_in must be an object[] or null. Any other type throws an
                // InvalidCastException, which the last handler turns into a COMException.
                int Rps = com.ProgramLogin((object[])p_data_in, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return Rps;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException commEx)
            {
                // A dropped connection or timeout is not thrown. The method returns 0, with
                // p_data_out set to the boxed integer 0 and the error text in p_txtError.
                p_data_out = 0;
                p_txtError = commEx.Message;
                return 0;
            }
            catch (TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] temp;

            // DBNull is replaced by a one-element array holding an empty string. Any other value
            // is cast to object[] outside the try block.
            if (pDataIN is System.DBNull)
            {
                temp = new object[1];
                temp[0] = "";
            }
            else
                temp = (object[])pDataIN;
            try
            {
                object[] DataOUT;
                int Rpta = com.Generic(temp, out DataOUT);
                pDataOUT = DataOUT;
                return Rpta;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException commEx)
            {
                // Generic never reconnects. A dropped connection and a timeout both yield the type
                // name followed directly by the inactivity text.
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// No reconnect is attempted here; communication failures and timeouts are reported with
        /// the inactivity text.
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
            catch (CommunicationException commEx)
            {
                // From here on, the type name and the text are separated by two spaces, for
                // example "System.ServiceModel.CommunicationException" then two spaces and the
                // inactivity message.
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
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
            catch (CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOut;
                // pArrPrograma must be an object[] or null; the array the service returns is
                // handed back unchanged through pDataOUT.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a value that is not an object[] ends as a COMException
        /// whose text names System.InvalidCastException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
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
            catch (CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Among the IKactusComClient methods, only this one reconnects on a dropped connection;
        /// ProgramLogin instead reports such a failure through its return value.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataOUT;
                int Rpta = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Rpta;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The call is repeated once with the same input.
                object[] DataOUT;
                int Rpta = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Rpta;
            }
            catch (TimeoutException timeoutEx)
            {
                // The server may have run the statement before the reply timed out, so it is not
                // run again: the channel is rebuilt and the caller gets the inactivity message.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
    }
}
