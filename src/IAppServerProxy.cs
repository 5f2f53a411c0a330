/*
 * COM-visible contract for the login, setup and application calls that AppServerProxy adds to
 * IAppServer; Set_Appserver must be called before the others.
 */
using System;
using System.Runtime.InteropServices;

namespace ClientGateway
{
    [ComVisible(true), Guid("0B4B2A67-1DE1-46D3-A57A-A568A5B45EC2")]
    public interface IAppServerProxy
    {
        void Set_Appserver(String valueA, String valueB);
        /// <summary>
        /// The implementation keeps this input and replays it whenever it reconnects.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
