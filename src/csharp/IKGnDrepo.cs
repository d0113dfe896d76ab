/*
 * Declares the COM-visible contract, under a fixed GUID, that KGnDrepo implements. Most members
 * take and return variants, which the implementation casts to object arrays before calling the
 * service.
 */
using System;
using System.Runtime.InteropServices;

namespace KGnDrepoBD
{
    [ComVisible(true)]
    [Guid("9CAEE150-268D-4A1E-BF25-6F22CDCD54DB")]
    public interface IKGnDrepo
    {
        /// <summary>
        /// Call this first: the implementation builds its service channel here, and every other
        /// member uses that channel.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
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
