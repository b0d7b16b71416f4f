/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmRctrl implements beside
 * Midas.IAppServer and forwards to the WCF service.
 */
using System.Runtime.InteropServices;

namespace KNmRctrlBD
{
    [ComVisible(true)]
    [Guid("C108E425-FEF0-480C-A4A8-4FD8F86A959E")]
    public interface IKactusComClient
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// A result of 1 means the login failed; during reconnects KNmRctrl then raises a
        /// COMException carrying p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out,
            out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
                            string pStTipUsua, string pStCodUsua,
                            out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
