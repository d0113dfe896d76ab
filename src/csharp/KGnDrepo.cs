/*
 * Exposes a WCF service to COM clients. Each method turns its variant arguments into object arrays
 * and calls the same-named operation on the channel held in com, then returns the result or
 * rethrows the failure as a COMException. Set_Appserver must run first, because it builds the
 * channel and records the server and port. ProgramLogin stores its input so that InicializaServer
 * can later rebuild the channel and log in again. Some methods reconnect and repeat the call once
 * when the connection is lost or times out. The others report those failures with the inactivity
 * Message. Dispose closes the channel, or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KGnDrepoBD.ServiceReference;

namespace KGnDrepoBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients reach every public member by early
    /// or late binding, including the Midas.IAppServer ones.
    /// </summary>
    [Guid("F78FD644-A31B-43E2-A9B9-6EB276E3C7C2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KGnDrepoBD.KGnDrepo")]
    [ComVisible(true)]
    public class KGnDrepo : IKGnDrepo, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name when a lost connection or a timeout is reported
        /// instead of retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Both CommunicationException and TimeoutException trigger one reconnect through
        /// InicializaServer and then one repeat of the call. The repeat runs inside the catch
        /// block, so an exception from it propagates without being converted to a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Data;
            try
            {
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result reaches the COM caller as DBNull.Value.
                if (Data == null)
                    return DBNull.Value;
                else
                    return Data;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first. A fault raised by the service is reported to the caller instead of being
                // treated as a lost connection.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // InicializaServer rebuilds the channel with the saved server and port and logs in
                // again with the last login input. If that login returns 1 it throws, and the
                // repeat below never runs.
                InicializaServer();
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Data == null)
                    return DBNull.Value;
                else
                    return Data;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if(Data == null)
                    return DBNull.Value;
                else
                    return Data;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Before the call, a null CommandText becomes empty and Params is forced into an array.
        /// DBNull gives {""}, a scalar 7 gives {7}, and an existing object[] is passed on
        /// unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if(CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] ParametrosEnvio;
            if (Params is object[])
                ParametrosEnvio = (object[])Params;
            else
            { ParametrosEnvio = new object[1]; ParametrosEnvio[0] = Params; }
            object Data;

            try
            {
                Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParametrosEnvio, ref OwnerData);
                // The caller gets an empty string back in Params, so any values the service wrote
                // into ParametrosEnvio are not returned.
                Params = "";
                return Data;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParametrosEnvio, ref OwnerData);
                Params = "";
                return Data;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParametrosEnvio, ref OwnerData);
                Params = "";
                return Data;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, which becomes {""}, or an object[]. The cast runs before the try
        /// block, so any other type raises InvalidCastException directly instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parametros;
            if (!(Data is DBNull))
                Parametros = (object[])Data;
            else
            { Parametros = new object[1]; Parametros[0] = ""; }
            try
            {
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // Only a lost connection is reconnected and repeated here; a timeout is reported
                // with the inactivity Message.
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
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
            catch (CommunicationException ex)
            {
                // Uses the same single reconnect-and-repeat as AS_DataRequest, and timeouts are
                // not retried.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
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
                // OwnerData travels by reference, so a value the service assigns to it reaches the
                // COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded untouched, under the same retry rules as
                // AS_GetParams.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// There is no reconnect here. A lost connection surfaces with the exception's own message,
        /// and a timeout surfaces with the inactivity Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region Variables de conexión

        /// <summary>
        /// Service channel created by Set_Appserver. It is null until then, so every forwarding
        /// method fails if it is called before Set_Appserver has run.
        /// </summary>
        IKGnDrepoWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin, so that InicializaServer can repeat the login with the
        /// same data.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login that InicializaServer repeats.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when reconnecting.
        /// </summary>
        string g_Servidor;
        string g_Puerto;

        #endregion
        
        /// <summary>
        /// The order matters: the channel must be rebuilt before ProgramLogin runs, because
        /// ProgramLogin calls through com.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            // A return code of 1 counts as a failed login. ProgramLogin reports lost connections
            // and timeouts as 0, with the text in g_Txterror, so those do not stop the caller from
            // repeating its call.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;
            // Replaces com, so every later call, retries included, goes to this server and port
            // through the wrapper's Channel.
            com = new ServiceWrapper<IKGnDrepoWCF>(pStServidor, pStPuerto).Channel;
        }
        
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast, so the value is kept even when it is not an object[] and
                // the cast then fails.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                // Lost connections and timeouts do not throw here. The method returns 0, sets
                // p_data_out to 0 and puts the exception message in p_txtError.
                int Resp = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return Resp;
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (TimeoutException ex)
            { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        
        /// <summary>
        /// DBNull input becomes {""}, and anything else must be an object[]. There is no retry:
        /// lost connections and timeouts become a COMException carrying the inactivity Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Parametros;
            if (pDataIN is DBNull)
            { Parametros = new object[1]; Parametros[0] = ""; }
            else
                Parametros = (object[])pDataIN;
            try
            {
                object[] Data;
                int Resp = com.Generic(Parametros, out Data);
                pDataOUT = Data;
                return Resp;
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// No retry is attempted. The COMException text joins the exception type name and the
        /// message with two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {

                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code unchanged, under the same no-retry rules as
                // BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast runs inside the try block, so input that is not an object[] surfaces
                // as a COMException naming InvalidCastException.
                object[] p_ArrPrograma = (object[])pArrPrograma;
                object[] pDataOUTArreglo;
                com.BuscarPathProgramaArreglo(p_ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTArreglo);
                pDataOUT = pDataOUTArreglo;
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Parametros = (object[])pDataIN;
                // Returns the service's int result as it stands, and failures are never retried.
                return com.GenerarRMT(Parametros);
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast-inside-try rule as BuscarPathProgramaArreglo, and the operation has no
                // result to return.
                object[] Parametros = (object[])pDataIN;
                com.AsignaEmpresa(Parametros);
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Unlike the methods just above it, a lost connection or timeout here triggers
        /// InicializaServer and one repeat of the call. The catch clauses redo the cast because
        /// Parametros is scoped to the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Parametros = (object[])pDataIN;
                object[] Data;
                int Resp = com.EjecutarSQL(Parametros, out Data, out pStError);
                pDataOUT = Data;
                return Resp;
            }
            catch (FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { InicializaServer(); object[] Parametros = (object[])pDataIN; object[] Data; int Resp = com.EjecutarSQL(Parametros, out Data, out pStError); pDataOUT = Data; return Resp; }
            catch (TimeoutException ex)
            { InicializaServer(); object[] Parametros = (object[])pDataIN; object[] Data; int Resp = com.EjecutarSQL(Parametros, out Data, out pStError); pDataOUT = Data; return Resp; }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #region Destructor
        /// <summary>
        /// A faulted WCF channel is aborted, because Close on a faulted channel throws, while a
        /// healthy channel is closed gracefully. The IClientChannel cast relies on com being the
        /// channel proxy that Set_Appserver created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion

        void OnChannelFaulted(object sender, EventArgs e)
        { }
    }
}
