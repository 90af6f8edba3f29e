/*
 * Declares the COM-visible interface, under a fixed GUID, that KNmMhopr implements. Each method
 * except Set_Appserver mirrors an operation of the WCF contract, and the object inputs carry COM
 * variants that the implementation casts to object arrays.
 */
using System;

namespace KNmMhoprBD
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("EC58A4E6-DC51-4D9D-9D08-A457C93FA1BA")]
    public interface IKNmMhopr
    {
        void Set_Appserver(string pStServidor, string pStServicio);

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
