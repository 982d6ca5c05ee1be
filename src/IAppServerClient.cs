/*
 * Declares the COM-visible interface for AppServerClient's non-Midas operations: setting the
 * server address, logging in, and the program-specific calls. Each takes object or string
 * parameters that the client converts into the arrays the WCF contract uses.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
    [ComVisible(true)]
    [Guid("B2ED160D-905D-4C5A-BA9D-3FA6D863D966")]
    public interface IAppServerClient
    {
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
