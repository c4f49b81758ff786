// Stand-in: a plain replacement of the application server that KNmMahpe calls through the
// contract IKNmMahpeWCF. The real server is not part of this project and can't be had here;
// this one answers every operation from its own input, and keeps providers in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmMahpeBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicaciones : IKNmMahpeWCF
    {
        // Proveedores por nombre, compartidos por todas las sesiones.
        private static readonly Dictionary<string, object> proveedores = new Dictionary<string, object>();

        private string usuario;
        private string empresa;

        /// <summary>
        /// Abre el servidor en net.tcp://localhost:{puerto}/KNmMahpeWCF y lo devuelve.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicaciones));
            host.AddServiceEndpoint(typeof(IKNmMahpeWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmMahpeWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Verificar()
        {
            if (usuario == null) throw new FaultException("Sesión no iniciada");
        }

        private static void Guardar(string nombre, object valor)
        {
            lock (proveedores) proveedores[nombre] = valor;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(nombre))
            {
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Console.WriteLine("Salida de " + usuario + " del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            empresa = Convert.ToString(pDataIN[0]);
            Console.WriteLine("Empresa de " + usuario + ": " + empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            Guardar(ProviderName, Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            RecsOut = Params.Length;
            object datos;
            lock (proveedores) proveedores.TryGetValue(ProviderName, out datos);
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            lock (proveedores) return string.Join(",", proveedores.Keys.OrderBy(nombre => nombre, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            Guardar(ProviderName, CommandText);
        }
    }
}
