/*
 * COM-visible interface with a fixed GUID listing the login, generic call, server date, SQL and
 * other operations KNmInhex exposes. Most arguments are typed object so variants can pass; the
 * implementation casts them to object arrays.
 */
using System.Runtime.InteropServices;

namespace KNmInhexBD
{
    [ComVisible(true)]
    [Guid("CE0670F2-C446-4C19-A4C9-E1024DF885CE")]
    public interface IKNmInhex
    {
        void Set_Appserver(string servidor, string puerto);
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
