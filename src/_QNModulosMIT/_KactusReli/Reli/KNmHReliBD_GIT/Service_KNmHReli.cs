/*
 * Relays calls from COM clients to a remote WCF service, serving both the IKNmHReli contract and
 * the AS_ members of Midas.IAppServer. Set_Appserver must run first: it opens the channel kept in
 * com and records the server and service names, and ProgramLogin records the login input. The AS_
 * methods and the other interface methods forward their arguments to the same-named operation on
 * com, turning COM values such as DBNull or single values into the object arrays the contract
 * expects where needed. Service faults and other errors reach the caller as COMException. On
 * several methods a CommunicationException or TimeoutException first triggers InicializaServer,
 * which reopens the channel and replays the saved login, and the call is then repeated once.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using System.Runtime.InteropServices;

namespace KNmHReliBD
{
    //Clase KNmHReli
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [Guid("AF10C92E-1F2A-44B9-A75C-A556DDCC0A63")]
    [ProgId("KNmHReliBD.KNmHReli")]
    public class KNmHReli : IKNmHReli, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Channel to the remote service, replaced by every Set_Appserver call; it stays null until
        /// then, so any remote call made earlier fails with a NullReferenceException that the
        /// catch-all blocks wrap in a COMException.
        /// </summary>
        ServiceReference.IReliServiceWcf com;
        /// <summary>
        /// g_data_in keeps the input of the latest ProgramLogin call so InicializaServer can log in
        /// again with it; g_data_out only receives the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror holds the error text of a replayed login; g_Servidor and g_Servicio keep the
        /// endpoint passed to Set_Appserver so the channel can be rebuilt.
        /// </summary>
        string g_Txterror, g_Servidor, g_Servicio;
        /// <summary>
        /// User-facing text saying the inactivity time was exceeded and asking to log in again; it
        /// follows the exception type name in most timeout reports and in the communication-error
        /// reports of Generic, BuscarFechaServidor, ActualizarSalidas, BuscarPathProgramaArreglo,
        /// GenerarRMT and AsignaEmpresa.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates an unconnected proxy: Set_Appserver must be called before any remote call, and
        /// ProgramLogin before a retry can replay a login.
        /// </summary>
        public KNmHReli()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the last login; a login result
        /// of 1, which ProgramLogin also returns when the connection fails or times out, becomes a
        /// COMException carrying the error text, so the caller's repeated call never runs.
        /// </summary>
        private void InicializaServer()
        {
            // A fresh channel is taken because the one that raised the exception may be faulted;
            // Set_Appserver stores it in com.
            this.Set_Appserver(this.g_Servidor, this.g_Servicio);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
        }

        /// <summary>
        /// Records the endpoint names so InicializaServer can reconnect later, then replaces com
        /// with the channel of a new ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            this.g_Servidor = pStServidor;
            this.g_Servicio = pStServicio;
            ServiceWrapper<ServiceReference.IReliServiceWcf> service = new ServiceWrapper<ServiceReference.IReliServiceWcf>(pStServidor, pStServicio);
            com = service.Channel;
        }

        #region "Metodos en Appserver"
        /// <summary>
        /// Applies a client's delta through the service. A CommunicationException or
        /// TimeoutException leads to one reconnect-and-login and a single repeat of the call; an
        /// exception from that repeat is not caught here and reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lDataOut = null;

            try
            {
                lDataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (lDataOut == null)
                    return System.DBNull.Value;
                else
                    return lDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch has to stay
                // ahead of the CommunicationException one in every method for service faults to be
                // reported rather than retried.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                lDataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (lDataOut == null)
                    return System.DBNull.Value;
                else
                    return lDataOut;
            }
            catch (System.TimeoutException)
            {
                // Timeouts get the same single reconnect and repeat as communication errors.
                this.InicializaServer();
                lDataOut = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (lDataOut == null)
                    return System.DBNull.Value;
                else
                    return lDataOut;
            }
            catch (System.Exception e)
            {
                // Any other exception, including one caused by a null com, is reported as its full
                // type name directly followed by its message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records through the service after normalising COM arguments: a null CommandText
        /// becomes an empty string and Params is always sent as an object array. For example, a
        /// DBNull Params is sent as a one-element array holding an empty string, a single value 7
        /// as a one-element array holding 7, and an object array of two items unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object lDataOut = null;

            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] lParams;

            if (Params is object[] && !(Params is System.DBNull))
            {
                lParams = (object[])Params;
            }
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }
            try
            {
                lDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                // Params always comes back to the caller as an empty string; anything the service
                // returns through lParams is dropped.
                Params = "";

                return lDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors and timeouts each get one reconnect and one repeat, which
                // sends the already normalised lParams again.
                this.InicializaServer();
                lDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";

                return lDataOut;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
                lDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";

                return lDataOut;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Sends a data request; a DBNull Data is replaced by a one-element array holding an empty
        /// string because the contract takes an object array. Any other Data is cast to object[]
        /// before the try, so a value of another type raises InvalidCastException to the caller
        /// without COMException wrapping.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lData;

            if (!(Data is System.DBNull))
                lData = (object[])Data;
            else {
                lData = new object[1];
                lData[0] = "";//Dummy required param
            }
            try
            {
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors get the reconnect and repeat in this method.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is not retried; the caller sees the exception type name followed by
                // the inactivity message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error handling as AS_DataRequest, as do AS_GetParams and AS_RowRequest:
        /// one reconnect and repeat on a communication error, and the inactivity message on a
        /// timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Runs a provider command, with Params and OwnerData coming back by reference. Unlike the
        /// other AS_ methods it never retries, and it reports a communication error with only that
        /// exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion


        #region "Metodos no Appserver"

        /// <summary>
        /// Logs the program in and returns the service's result code, which InicializaServer treats
        /// as a failure when it is 1. Connection errors and timeouts are not thrown: they return 1,
        /// with the exception message in p_txtError and a boxed 0 in p_data_out.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even a failed login leaves this input for
                // later replays.
                this.g_data_in = p_data_in;
                object[] lDataIn = ((object[])(p_data_in));
                object[] lDataOut = new object[0];
                int lReturn = this.com.ProgramLogin(lDataIn, out lDataOut, out p_txtError);
                p_data_out = lDataOut;
                return lReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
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
            catch (System.Exception e)
            {
                // Other errors, including a p_data_in that is not an object array, become a
                // COMException carrying only the message, without the type name used elsewhere.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }

        }

        /// <summary>
        /// Forwards a generic request; a DBNull input is sent as a one-element array holding an
        /// empty string. This method and the ones after it, except EjecutarSQL, never retry:
        /// communication errors and timeouts both become a COMException with the inactivity
        /// message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lDataIN;
            if (pDataIN is System.DBNull) {
                lDataIN = new object[1];
                lDataIN[0] = "";
            }
            else
                lDataIN = (object[])pDataIN;

            try
            {
                object[] lDataOUT;

                int lRet = this.com.Generic(lDataIN, out lDataOUT);

                pDataOUT = lDataOUT;

                return lRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Returns the server's date and time; from this method on, error texts put two spaces
        /// between the exception type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes a program code to the service's ActualizarSalidas operation and returns nothing.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Looks up program paths: pArrPrograma must be an object array, otherwise the cast inside
        /// the try produces a COMException naming InvalidCastException; the service's output array
        /// is handed back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lArrProg = ((object[])(pArrPrograma));
                object[] lDataOUT;

                this.com.BuscarPathProgramaArreglo(lArrProg, pStParams, pStTipUsua, pStCodUsua, out lDataOUT);
                pDataOUT = lDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the given input array; a non-array input fails
        /// the same way as in BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lDataIN = ((object[])(pDataIN));
                return this.com.GenerarRMT(lDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends an input array to the service's AsignaEmpresa operation, with the same error
        /// handling as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lDataIN = ((object[])(pDataIN));
                this.com.AsignaEmpresa(lDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Runs a request through the service's EjecutarSQL operation and returns its code, output
        /// array and error text. Unlike the methods just above, a communication error or timeout
        /// leads to one reconnect, a login replay and a repeat; the repeat is outside any try, so
        /// its exceptions reach the caller unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lDataIN = ((object[])(pDataIN));
                object[] lDataOUT;

                int lRet = this.com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;
                return lRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The input is cast again because the variables declared in the try block are out
                // of scope in this catch.
                object[] lDataIN = ((object[])(pDataIN));
                object[] lDataOUT;

                int lRet = this.com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;
                return lRet;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
                object[] lDataIN = ((object[])(pDataIN));
                object[] lDataOUT;

                int lRet = this.com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;
                return lRet;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the channel if one was created, and aborts it instead when it is faulted, because
        /// Close on a faulted WCF channel throws. The cast expects the channel from ServiceWrapper
        /// to implement IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if ((this.com != null))
            {
                if ((((System.ServiceModel.IClientChannel)(this.com)).State == System.ServiceModel.CommunicationState.Faulted))
                {
                    ((System.ServiceModel.IClientChannel)(this.com)).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)(this.com)).Close();
                }
            }
        }
    }
}
