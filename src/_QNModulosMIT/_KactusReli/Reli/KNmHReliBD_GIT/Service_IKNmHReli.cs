/*
 * Declares the COM-visible contract, with a fixed interface GUID, through which COM clients reach
 * a remote service. It covers choosing the server and service names, logging a program in, and
 * forwarding generic requests, server-date lookups, SQL execution and related operations.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace KNmHReliBD
{
    // Interface IKNmHReli
    [ComVisible(true)]
    [Guid("A6DFBD94-4283-4280-B65E-D14F6DD0389A")]
    public interface IKNmHReli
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
