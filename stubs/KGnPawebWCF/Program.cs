// Stand-in for the application server behind IKGnPawebWCF, which can't be had here: a plain WCF
// service that lets the library run. It logs a session in, keeps the data packets applied to each
// provider in one store shared by all sessions, and answers the other calls from their inputs.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KGnPawebBD.ServiceReference;

namespace KGnPawebWCF
{
    // Mono's WCF sends a FaultException's own text only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnPawebWCF : IKGnPawebWCF
    {
        private static readonly Dictionary<string, object> Providers = new Dictionary<string, object>();
        private string user;

        private void CheckLogin()
        {
            if (user == null)
                throw new FaultException("La sesion no ha iniciado: ingrese con ProgramLogin");
        }

        private static object Packet(string ProviderName)
        {
            lock (Providers)
            {
                object packet;
                if (!Providers.TryGetValue(ProviderName, out packet))
                    throw new FaultException("No existe el proveedor " + ProviderName);
                return packet;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length == 2 ? pDataIN[0] as string : null;
            string password = name != null ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Providers)
                Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object packet = Packet(ProviderName);
            RecsOut = Count;
            OwnerData = CommandText;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Packet(ProviderName);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = pStTipUsua + "/" + pStCodUsua + "/" + pArrPrograma[i] + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }

    public static class Program
    {
        /// <summary>Opens the stand-in at net.tcp://localhost:port/KGnPawebWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KGnPawebWCF));
            host.AddServiceEndpoint(typeof(IKGnPawebWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KGnPawebWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Open(port);
            Console.WriteLine("KGnPawebWCF listening at net.tcp://localhost:" + port + "/KGnPawebWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
