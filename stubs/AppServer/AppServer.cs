// Plain stand-in for the app server, which cannot be had here: hosts IAppServerContract at
// net.tcp://localhost:{port}/KNmPmplaWCF, one instance a session, and answers from the input it
// gets, with no database. `mono AppServer.exe PORT` runs it until stopped; Open serves tests.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPmplaBD.ServiceReference;

namespace AppServer
{
    // Mono sends a thrown FaultException as an internal error unless exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerContract
    {
        static readonly string[] Providers = { "dspEmpleados", "dspNomina" };

        object[] empresa;

        public static void Main(string[] args)
        {
            using (Open(int.Parse(args[0])))
            {
                Console.WriteLine("AppServer on net.tcp://localhost:" + args[0] + "/KNmPmplaWCF");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmPmplaWCF");
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            var array = value as object[];
            return array == null ? value.ToString() : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        static void Log(string call, params object[] values)
        {
            Console.WriteLine(call + " " + string.Join(" ", values.Select(Show)));
        }

        static void CheckProvider(string ProviderName)
        {
            if (!Providers.Contains(ProviderName))
                throw new FaultException("Provider not found: " + ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)("Programas\\" + p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN != null && pDataIN.Length > 0 ? 0 : 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN;
            Log("AsignaEmpresa", empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN, empresa);
            var sql = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "SQL vacio";
                return 1;
            }
            pDataOUT = new object[] { sql };
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", Providers);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            CheckProvider(ProviderName);
            RecsOut = Count;
            return ProviderName + " " + Show(CommandText) + " " + Show(Params);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            CheckProvider(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            CheckProvider(ProviderName);
            return Data.Length;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            CheckProvider(ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            CheckProvider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            CheckProvider(ProviderName);
            OwnerData = CommandText;
        }
    }
}
