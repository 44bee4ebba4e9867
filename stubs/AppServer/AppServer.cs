// Stand-in for the application server, not the server: it hosts IServiceChannelContract on
// net.tcp, prints every call it receives and answers by restating what arrived.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusComBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IServiceChannelContract, IDisposable
    {
        /// <summary>
        /// Provider names given on the command line.
        /// </summary>
        private static string[] Providers = new string[0];

        private string user;

        public static void Main(string[] args)
        {
            Host(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:port/ serving the given providers.
        /// </summary>
        public static ServiceHost Host(int port, params string[] providers)
        {
            Providers = providers;
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IServiceChannelContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        private static string Show(object value)
        {
            if (value is object[] items)
                return "[" + string.Join(",", items.Select(Show)) + "]";
            if (value is string text)
                return "\"" + text + "\"";
            return value == null ? "null" : value.ToString();
        }

        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null)
                throw new FaultException("La sesion no esta iniciada");
        }

        private string Provider(string operation, string name, params object[] args)
        {
            Call(operation, new object[] { name }.Concat(args).ToArray());
            if (!Providers.Contains(name))
                throw new FaultException("El proveedor " + name + " no existe");
            return name;
        }

        public void Dispose()
        {
            Console.WriteLine("Session ended: " + Show(user));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Show(pDataIN) + ")");
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string answer = ProviderName + " " + Show(CommandText) + " " + Show(Params);
            RecsOut = Params.Length;
            Params = new object[] { answer };
            return answer;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Provider("AS_DataRequest", ProviderName, (object)Data) + " " + Show(Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(";", Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Provider("AS_GetParams", ProviderName, OwnerData) + " params";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Provider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData) + " " + Show(Row) + " " + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = "executed " + CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)string.Join(" ", program, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
