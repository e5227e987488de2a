/*
 * Declares the COM interface, under a fixed GUID, through which KPnPcidi exposes connection setup,
 * login and the remaining service calls. Object parameters let COM clients pass variants, which
 * the implementation casts to object[] where the service needs arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KPnPcidiBD
{
    [ComVisible(true)]
    [Guid("FC84DB22-4919-48B8-8AF6-45AD1D7A254B")]
    public interface IServerBridge
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
