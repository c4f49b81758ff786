/*
 * Exposes a COM object that passes each call on to a WCF service channel held in com, turning the
 * COM variant arguments into the contract's typed arrays and most failures into COMException.
 * Set_Appserver has to run first, because com starts out null. ProgramLogin saves its input so
 * that InicializaServer can rebuild the channel from the saved server and port and log in again
 * with the same data. Some methods handle a lost connection by calling InicializaServer and
 * sending the call once more. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ComponentModel.Design;

using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;



namespace KNmMahpeBD
{
    /// <summary>
    /// COM contract for the business methods. The class exposes the Midas AS_ methods through
    /// IAppServer on top of this.
    /// </summary>
    [ComVisible(true)]
    [Guid("27C957DF-0D6A-4B67-AA3D-791C196C71EB")]
    public interface IKNmMahpe
    {
        /// <summary>
        /// Must run before any other member, since every member calls through the channel this
        /// creates.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// Returns 0 with the exception text in p_txtError when the connection is lost or times
        /// out. InicializaServer treats a result of 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Accepts DBNull as well as an object array for pDataIN.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// pStError comes from the server. On a lost connection the call is sent once more after a
        /// reconnect.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }


    // Implementación de la interfaz IKNmMahpe
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("043E71D1-E2F9-4074-8E69-89821D9F52AC"), ProgId("KNmMahpeBD.KNmMahpe")]
    public class KNmMahpe : IKNmMahpe, IAppServer, IDisposable
    {
        /// <summary>
        /// Added to the exception type name for timeout and connection errors. The AS_ methods add
        /// it with no separator, so the text runs straight on from the type name, while the
        /// business methods put two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. It is replaced on every reconnect, and all methods share
        /// it.
        /// </summary>
        private ServiceReference.IKNmMahpeWCF com = null;

        /// <summary>
        /// Login payload saved by ProgramLogin and sent again by InicializaServer, so a reconnect
        /// logs in with the same data as the last explicit login.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a repeated login. Nothing in the shown code reads it afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the repeated login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port saved by Set_Appserver, so InicializaServer can build a new channel to
        /// the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        #region Metodos IAppServer de Midas

        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object applyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a Null variant
                // rather than an empty one.
                return applyUpdates == null ? DBNull.Value : applyUpdates;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A service fault's text is passed on without the exception type name. Every
                // method in the class uses this same pattern.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only connection loss leads to one retry, after a reconnect. The retry
                // sits outside any try, so a second failure reaches the COM caller as a raw .NET
                // exception rather than a COMException built here.
                InicializaServer();
                object applyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return applyUpdates == null ? DBNull.Value : applyUpdates;
            }
            catch (TimeoutException tEx)
            {
                // Like a lost connection, a timeout here reconnects. The server may already have
                // applied the delta, so it is not sent again: the timeout is reported as an
                // inactivity error.
                InicializaServer();
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";

            // A DBNull Params is first made an empty string and then wrapped below. The server
            // therefore always gets an array: DBNull becomes [""], a single value 5 becomes [5],
            // and an object[] is passed through unchanged.
            if (Params is DBNull) Params = "";

            object[] arrayParams;
            if (Params is object[])
            {
                arrayParams = (object[])Params;
            }
            else
            {
                arrayParams = new object[1];
                arrayParams[0] = Params;
            }

            try
            {
                object recs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrayParams, ref OwnerData);
                // The caller's Params comes back as an empty string. Any changes the server makes
                // to arrayParams are not copied back to it.
                Params = "";
                return recs;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // A second failure here is not caught by this method's handlers.
                object recs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrayParams, ref OwnerData);
                Params = "";
                return recs;
            }
            catch (TimeoutException)
            {
                // Only here is the call retried once after a timeout, on a new connection. The
                // other calls report a timeout as an inactivity error without retrying.
                InicializaServer();
                object recs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrayParams, ref OwnerData);
                Params = "";
                return recs;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public Object AS_DataRequest(string ProviderName, object Data)
        {

            object[] dataParams;
            // Any value other than DBNull must be an object[]. The cast sits outside the try, so
            // an InvalidCastException reaches the caller without being wrapped. DBNull becomes
            // [""].
            if (!(Data is DBNull))
            {
                dataParams = (object[])Data;
            }
            else
            {
                dataParams = new object[1];
                dataParams[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName, dataParams);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Sent once more on the rebuilt channel, and a second failure is not wrapped.
                return com.AS_DataRequest(ProviderName, dataParams);
            }
            catch (TimeoutException tEx)
            {
                // No reconnect happens here, so the next call still uses the same channel.
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single retry after a reconnect as the other read calls.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData passes through by reference both times.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retried once on a new channel. Row is sent as it stands.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                // Unlike the other AS_ methods, a lost connection is neither reconnected nor
                // retried. Only the exception text is passed on.
                throw new COMException(cEx.Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so a later reconnect repeats this payload
                // even if this login fails.
                this.g_data_in = p_data_in;
                // A non-array input throws inside the try. The general handler turns it into a
                // COMException with just the message.
                object[] param = (object[])p_data_in;

                object[] result;
                int resul = com.ProgramLogin(param, out result, out p_txtError);
                p_data_out = result;

                return resul;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                // A lost connection and a timeout do not throw. The caller gets 0, p_data_out set
                // to 0, and the exception text.
                p_data_out = 0;
                p_txtError = cEx.Message;
                return 0;
            }
            catch (TimeoutException tEx)
            {
                p_data_out = 0;
                p_txtError = tEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] dataIN;

            if (pDataIN is DBNull)
            {
                // DBNull is sent as the one-element array [""], the same as in AS_DataRequest.
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                // This cast is outside the try, so a non-array input reaches the caller as an
                // InvalidCastException.
                dataIN = (object[])pDataIN;
            }

            try
            {
                object[] result;
                int resul = com.Generic(dataIN, out result);
                pDataOUT = result;
                return resul;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                // There is no reconnect here, so a lost connection stays lost until a method that
                // calls InicializaServer runs.
                throw new COMException(cEx.GetType().FullName + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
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
            catch (CommunicationException cEx)
            {
                // Here and in the methods below, two spaces separate the type name from the
                // message.
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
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

                // pStCodProg is passed through as given.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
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
                // The cast sits inside the try, so a non-array input becomes a COMException
                // through the general handler.
                object[] p_pArrPrograma = (object[])pArrPrograma;
                object[] arreglo;
                com.BuscarPathProgramaArreglo(p_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arreglo);
                pDataOUT = arreglo;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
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
                // Returns the server's integer result unchanged.
                object[] dataIN = (object[])pDataIN;
                return com.GenerarRMT(dataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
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
                // Nothing is returned, so success shows only as the absence of an exception.
                object[] dataIN = (object[])pDataIN;
                com.AsignaEmpresa(dataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tEx)
            {
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;

                int resultado = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                InicializaServer();
                // The input is cast again because the variables from the try block are out of
                // scope here. A second failure reaches the caller unwrapped.
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int resultado = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (TimeoutException tEx)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(tEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        private void InicializaServer() {
            // Builds a new channel to the saved endpoint and aborts the old one before logging in
            // again.
            this.Set_Appserver(g_servidor, g_puerto);
            // Goes through the public ProgramLogin, which stores g_data_in again unchanged. If
            // that login hits a lost connection or a timeout it returns 0 and does not throw, so
            // the caller's retry runs and fails on its own. Only a result of 1 raises an error
            // here.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        public void Dispose() {
            if (com != null)
            {
                // A faulted WCF channel cannot be closed cleanly, so it is aborted and the method
                // returns before Close.
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                    return;
                }
                ((System.ServiceModel.IClientChannel)this.com).Close();
            }
        }

        /// <summary>
        /// The address pair is saved so InicializaServer can rebuild the channel. Each call
        /// aborts the previous channel once the new one is made, as it may be lost already.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto) {
            g_servidor = servidor;
            g_puerto = puerto;
            ServiceReference.IKNmMahpeWCF anterior = this.com;
            // Built from the pair just saved. The old channel stays in anterior until the new one
            // exists.
            this.com = new ServiceWrapper<ServiceReference.IKNmMahpeWCF>(servidor, puerto).Channel;
            if (anterior != null)
            {
                ((System.ServiceModel.IClientChannel)anterior).Abort();
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e) { 
            
        }
    }
}
