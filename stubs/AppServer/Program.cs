// A plain stand-in for the application server, not a rebuild of it: it serves the contract in
// src/ServiceReference/IAppServerService.cs and computes each answer from the call's input,
// keeping rows and parameters in memory, so that AppServerClient can be run and tested here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using DataAccess.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        static readonly Dictionary<string, List<object>> rows = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        static int logins;
        object company;

        static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
        }

        static string Show(object value)
        {
            var array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates " + ProviderName + " " + Show(Delta));
            lock (rows)
            {
                if (!rows.ContainsKey(ProviderName))
                    rows[ProviderName] = new List<object>();
                rows[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords " + ProviderName + " " + Count + " \"" + CommandText + "\" " + Show(Params));
            object[] records;
            lock (rows)
            {
                if (!rows.ContainsKey(ProviderName))
                    throw new FaultException("El proveedor " + ProviderName + " no tiene registros");
                records = rows[ProviderName].Take(Count == -1 ? int.MaxValue : Count).ToArray();
            }
            RecsOut = records.Length;
            OwnerData = new object[] { CommandText, Params };
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest " + ProviderName + " " + Show(Data));
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (rows)
                return string.Join(",", rows.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams " + ProviderName);
            object kept;
            lock (parameters)
                parameters.TryGetValue(ProviderName, out kept);
            return kept;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest " + ProviderName + " " + Show(Row));
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute " + ProviderName + " \"" + CommandText + "\" " + Show(Params));
            lock (parameters)
                parameters[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Log("ProgramLogin " + user);
            pDataOUT = null;
            pStError = "";
            if (user == "")
            {
                pStError = "Falta el usuario";
                return 1;
            }
            pDataOUT = new object[] { user, Interlocked.Increment(ref logins) };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic " + Show(pDataIN));
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo " + Show(pArrPrograma) + " " + pStParams + " " + pStTipUsua + " " + pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)("/" + pStCodUsua + "/" + programa + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT " + Show(pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa " + Show(pDataIN));
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = Convert.ToString(pDataIN[0]);
            Log("EjecutarSQL " + statement);
            pDataOUT = null;
            pStError = "";
            if (statement == "")
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { statement, company };
            return 0;
        }
    }

    public static class Program
    {
        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmRcpauWCF");
            KnownTypesSerializerBehavior.Apply(endpoint);
            // Mono serves only 10 sessions at once by default; .NET Framework 4.x allows 100 per processor.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 100 });
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Start(port);
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/KNmRcpauWCF; enter a line to stop.");
            Console.ReadLine();
            host.Close();
        }
    }
}
