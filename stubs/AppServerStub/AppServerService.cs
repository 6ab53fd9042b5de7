// Stand-in for the application server: answers every call from its inputs and the session, in memory.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    /// <summary>
    /// Answers each call in memory, with one instance per WCF session. ProgramLogin, AsignaEmpresa
    /// and ActualizarSalidas set the session's user, company and program, which Session() reports
    /// as "user|empresa|programa" in OwnerData or in the output arrays. Providers is static, so a
    /// Delta stored by AS_ApplyUpdates in one session is what AS_GetRecords returns in any session,
    /// and a provider name not yet applied faults. Most other calls echo their inputs back as text.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        // What AS_ApplyUpdates received, by provider name, for all sessions.
        static readonly ConcurrentDictionary<string, object> Providers = new ConcurrentDictionary<string, object>();
        string user, empresa, programa;

        static string Text(object value)
        {
            return value == null ? "null" : value.ToString();
        }

        /// <summary>The count of the values, then the values: {"a", 5} gives "2:a,5".</summary>
        static string Join(object[] values)
        {
            return values.Length + ":" + string.Join(",", values.Select(Text));
        }

        string Session()
        {
            return Text(user) + "|" + Text(empresa) + "|" + Text(programa);
        }

        int Echo(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Join(pDataIN), Session() };
            return pDataIN.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no valido";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object data;
            if (!Providers.TryGetValue(ProviderName, out data))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            Array records = data as Array;
            RecsOut = records == null ? 1 : records.Length;
            OwnerData = Text(user) + "|" + Text(CommandText) + "|" + Join(Params);
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ProviderName + "|" + Join(Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Providers.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            OwnerData = Session();
            return ProviderName + "|" + Providers.ContainsKey(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            OwnerData = Session();
            return ProviderName + "|" + Text(Row) + "|" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = ProviderName + "|" + Text(CommandText) + "|" + Text(Params);
            OwnerData = Session();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            return Echo(pDataIN, out pDataOUT);
        }

        public int GenericMethod(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pStError = "";
            return Echo(pDataIn, out pDataOut);
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            programa = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Join(pArrPrograma), Text(pStParams) + "|" + Text(pStTipUsua) + "|" + Text(pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Text(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return Echo(pDataIN, out pDataOUT);
        }
    }
}
