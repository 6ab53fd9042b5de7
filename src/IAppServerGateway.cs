/*
 * COM-visible contract for opening the channel, logging in and the utility calls, each forwarded
 * by AppServerProxy to the service. The AS_ data methods and GenericMethod are not declared here.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [GuidAttribute("03962C31-CFD5-4776-BDCD-4C1EEB9512EF"), ComVisible(true)]
    public interface IAppServerGateway
    {   // Property Server
        void Set_Appserver(string host, string port);
        // Metodos
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
