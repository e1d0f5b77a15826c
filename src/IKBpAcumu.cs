/*
 * Declares the COM-visible contract, under a fixed GUID, that KBpAcumu implements. Inputs and
 * outputs are typed as object so COM clients can pass variants; the implementation casts most of
 * them to object arrays before forwarding.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KBpAcumuBD
    {
    [Guid("0127F9A0-0C56-40D3-A48F-27F357F1F00F"), ComVisible(true)]
     public interface IKBpAcumu
     {
        void Set_Appserver(string valueA, string valueB);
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
