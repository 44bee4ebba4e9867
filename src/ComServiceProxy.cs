/*
 * Exposes a WCF service channel to COM clients: each service method forwards its arguments to the
 * same-named channel operation and turns failures into COMException. Set_Appserver must run first;
 * it saves host and port and creates the channel, which stays null until then. ProgramLogin saves
 * its input so that InicializaServer, after a communication error or timeout, can abort the
 * channel, reconnect to the saved endpoint and log in again. Depending on the method, a reconnect
 * is followed by one retry of the call, by an error, or does not happen at all. Dispose closes or
 * aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using KactusDiscovery;
using KactusComBridge.ServiceReference;

namespace KactusComBridge
{
    /// <summary>
    /// Registered for COM under the ProgID and GUID below; AutoDual generates a class interface
    /// that gives both late-bound and vtable access to the public members.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("85F8BF77-C60E-4C16-908D-38E40EC5F806")]
    [ProgId("KNmHCaadBD.KNmHCaad")]
    public class ComServiceProxy : IComServiceProxy, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Channel created by Set_Appserver and replaced on each reconnect. Before Set_Appserver it
        /// is null, so a service call made earlier raises a NullReferenceException, which the
        /// general catch turns into a COMException.
        /// </summary>
        private IServiceChannelContract com = null;

        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer on reconnect; g_data_out
        /// and g_Txterror receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint saved by Set_Appserver so that a reconnect reaches the same server.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended directly after the exception's full type name in several error messages: with
        /// no separator in the AS_ methods and Generic, and with two spaces in the later methods.
        /// </summary>
        readonly string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A public parameterless constructor is required for COM activation; it does not connect,
        /// so the client must call Set_Appserver before anything else.
        /// </summary>
        public ComServiceProxy()
        {
        }

        /// <summary>
        /// Called only from catch blocks after a CommunicationException or TimeoutException. A
        /// login result of 1 throws COMException with the server's error text, while ProgramLogin's
        /// own communication failures return 0 and pass silently, leaving the new channel in place.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the failed channel and builds a fresh one from the saved endpoint values.
            ((IClientChannel)com).Abort();
            Set_Appserver(g_host, g_port);
            
            // If ProgramLogin was never called, g_data_in is null and the login is sent with a
            // null array.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror)== 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores host and port before creating the channel so InicializaServer can rebuild it
        /// later; the channel comes from ServiceWrapper's Channel property.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = (new ServiceWrapper<IServiceChannelContract>(host, port)).Channel;
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close throws on a faulted WCF channel, so a faulted channel is aborted;
                // otherwise Close lets the session end normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }


        #region IAppServer Members

        /// <summary>
        /// Provider update call. Connection failures reconnect but always end in a COMException and
        /// never retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant.
                if (Result == null)
                    return DBNull.Value;
                else
                    return Result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so catching it first keeps
                // server-side faults from triggering a reconnect; its message is passed on
                // unchanged.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Reconnect, but do not send the delta again: the server may already have applied
                // it before the connection failed.
                InicializaServer();
                // The message is the exception type name joined directly to InactivityMessage with
                // no space between them.
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                // TimeoutException is not a CommunicationException, so it needs its own handler
                // with the same reconnect.
                InicializaServer();
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the parameters to an object array, calls the service and, after a
        /// communication failure or timeout, reconnects and repeats the call once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {

            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes an empty string, which the else branch then wraps, so the
            // service receives [""].
            if (Params is DBNull) Params = "";
            object[] Parametros;
            //Si me pasa los parámetros en varios campos
            if ((Params is object[]) && !(Params is DBNull))
            {
                Parametros = (object[])Params;
            }
            else
            {//Si me pasa los parámetros en un solo campo
                // Any single value is wrapped in a one-element array; for example, Params = 5
                // becomes [5].
                Parametros = new object[1];
                Parametros[0] = Params;
            }



            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                // After the call the caller's Params is always set to an empty string; the array
                // the service returned by ref stays in the local Parametros.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry is outside any try, so a second failure reaches the COM caller as the
                // raw exception rather than a COMException; this call also assigns RecsOut, which
                // the out parameter requires before returning.
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Only a CommunicationException triggers a reconnect and one retry; a timeout is reported
        /// without reconnecting.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Parametros;
            // Non-DBNull Data is cast to object[] before the try, so a non-array value raises
            // InvalidCastException without conversion; DBNull becomes [""].
            if (!(Data is DBNull))
                _Parametros = (object[])Data;
            else
            {
                _Parametros = new object[1];
                _Parametros[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, _Parametros);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // A failure on this retry propagates without conversion to COMException.
                return com.AS_DataRequest(ProviderName, _Parametros);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same failure handling as AS_DataRequest: one retry after a reconnect on a communication
        /// failure, and a COMException on timeout.
        /// </summary>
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same failure handling as AS_GetProviderNames; OwnerData passes through to the service by
        /// ref.
        /// </summary>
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
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same failure handling as AS_GetProviderNames; Row is forwarded unchanged.
        /// </summary>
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
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects; a CommunicationException is reported with its own message instead of
        /// InactivityMessage.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
                
            try
            {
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
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion IAppServer Members

        /// <summary>
        /// Communication failures and timeouts do not throw: they return 0, set p_data_out to the
        /// boxed integer 0 and set p_txtError to the exception message. Other errors throw
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so even a login that fails is the one InicializaServer
                // later replays.
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input becomes a COMException through
                // the general catch.
                int resultado = com.ProgramLogin((object[])p_data_in, out object[] pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }

        }

        /// <summary>
        /// A DBNull input becomes [""]; any other input is cast before the try. Never reconnects
        /// after a failure.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _Parametros;
            if (pDataIN is DBNull)
            {
                _Parametros = new object[1];
                _Parametros[0] = "";
            }
            else
                _Parametros = (object[])pDataIN;

            try
            {
                int resultado = com.Generic(_Parametros, out object[] datosSalida);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// From here on, error messages put two spaces between the type name and the text, and only
        /// EjecutarSQL reconnects.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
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
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }


        }

        /// <summary>
        /// pDataOUT is assigned only on success; every failure path throws, so the out rule still
        /// holds.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] datosSalida);
                pDataOUT = datosSalida;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }


        }


        /// <summary>
        /// The input is cast to object[] inside the try, so a wrong type surfaces as a
        /// COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same casting and failure handling as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code and error text unchanged; exceptions end in a
        /// COMException, preceded by a reconnect for communication failures and timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                int resultado = com.EjecutarSQL((object[])pDataIN, out object[] pOutget, out pStError);
                pDataOUT = pOutget;
                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                // Reconnect, but do not send the statement again: the server may already have run
                // it before the connection failed.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

    }
}
