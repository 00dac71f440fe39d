/*
 * Declares the COM interface, with a fixed interface identifier, for the bridge to the remote
 * service. Parameters arrive as object so COM clients can pass Variants, and the implementation
 * converts them to the array types the service contract uses.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMfpreBD
{
    [ComVisible(true)]
    [Guid("9E19DE82-3052-4FB2-9AD5-9A68CA478024")]
    public interface IKNmMfpre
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
