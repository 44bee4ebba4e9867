/*
 * Declares the COM-visible interface for the proxy's non-provider operations: endpoint setup,
 * login and application calls, with arrays passed as plain object values that COM clients can
 * supply as variants.
 */
using System;
using System.Runtime.InteropServices;
using Midas;



namespace KactusComBridge
{
    [Guid("4621D942-D88A-4616-8760-3FE4762DEA38")]
    [ComVisible(true)]
    public interface IComServiceProxy
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
