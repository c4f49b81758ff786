/*
 * xUnit tests that drive a real KNmMahpe over net.tcp against an in-process ServidorAplicaciones.
 * Each test class derives from ConServidor. Its constructor opens the server on a free loopback
 * port and points the client at it, and Dispose tears both down after each test. The tests check
 * three things: server faults arrive as COMException carrying the server's text, DBNull and null
 * values are translated on the way, and after a server restart the client reconnects and repeats
 * the login, except for Generic. The server's provider dictionary is static, so providers outlive
 * a single test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmMahpeBD;
using Xunit;

// Mono lee la configuración de WCF sin bloqueo: dos ServiceHost abiertos a la vez pueden fallar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmMahpeBD.Tests
{
    /// <summary>
    /// Opens the stand-in server on a free loopback port and a KNmMahpe pointed at it, as a client does.
    /// </summary>
    public abstract class ConServidor : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port is chosen before the
        /// host opens on it.
        /// </summary>
        protected readonly int puerto = PuertoLibre();
        protected ServiceHost host;
        protected readonly KNmMahpe cliente = new KNmMahpe();

        protected ConServidor()
        {
            // The host must be listening on the port before the client is pointed at it.
            host = ServidorAplicaciones.Abrir(puerto);
            cliente.Set_Appserver("localhost", puerto.ToString());
        }

        /// <summary>
        /// Shared by the tests that need a session; it fails the test unless the server answers 0.
        /// </summary>
        protected void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "USR" }, out datos, out error));
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port. The listener is stopped so
        /// the server can take that port.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int libre = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return libre;
        }

        /// <summary>
        /// The client is disposed first, then the host is aborted, which closes it at once without
        /// waiting for open sessions.
        /// </summary>
        public void Dispose()
        {
            cliente.Dispose();
            host.Abort();
        }
    }

    public class LlamadasTests : ConServidor
    {
        [Fact]
        public void ProgramLogin_DevuelveDatosOErrorDelServidor()
        {
            object datos;
            string error;
            // An empty name is refused with code 1, and the server's error text comes back through
            // the out parameter.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Usuario requerido", error);

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "USR" }, out datos, out error));
            Assert.Equal(new object[] { "USR" }, (object[])datos);
        }

        [Fact]
        public void SinLogin_ElFalloLlegaComoCOMExceptionConSuMensaje()
        {
            object datos;
            // Without a login the server raises a FaultException. The client is expected to
            // surface it as a COMException whose Message is exactly the fault text.
            COMException ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultadoYDatos()
        {
            Login();
            object datos;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1", 2 }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1", 2 }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void Generic_DBNullLlegaComoUnTextoVacio()
        {
            Login();
            object datos;
            // DBNull.Value becomes a one-element array holding an empty string, so Generic returns
            // 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
            Assert.Equal(2, cliente.Generic(new object[] { "a", "b" }, out datos));
            Assert.Equal(new object[] { "a", "b" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Login();
            // Client and server share the machine clock, so a one-minute window on either side is
            // enough.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LlamadasDePrograma_LleganAlServidor()
        {
            object datos;
            object[] programas = { "NM001", "NM002" };
            // Each program call is refused before login; the same calls succeed once Login runs
            // below.
            Assert.Throws<COMException>(() => cliente.AsignaEmpresa(new object[] { "01" }));
            Assert.Throws<COMException>(() => cliente.ActualizarSalidas("NM001"));
            Assert.Throws<COMException>(() => cliente.BuscarPathProgramaArreglo(programas, "", "U", "USR", out datos));
            Assert.Throws<COMException>(() => cliente.GenerarRMT(programas));

            Login();
            cliente.AsignaEmpresa(new object[] { "01" });
            cliente.ActualizarSalidas("NM001");
            cliente.BuscarPathProgramaArreglo(programas, "", "U", "USR", out datos);
            Assert.Equal(new object[] { "NM001.exe", "NM002.exe" }, (object[])datos);
            Assert.Equal(2, cliente.GenerarRMT(programas));
        }

        [Fact]
        public void LlamadasMidas_GuardanYDevuelvenProveedores()
        {
            Login();
            object owner = "dueño";
            int errores, registros;
            // The server returns null, which the client is expected to hand back as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("midasA", new byte[] { 1, 2 }, 0, out errores, ref owner));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            Assert.Equal(new byte[] { 1, 2 }, cliente.AS_GetRecords("midasA", -1, out registros, 0, null, ref parametros, ref owner));
            // The DBNull parameters reach the server as a one-element array, giving RecsOut 1.
            // They come back through ref as an empty string.
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);

            object sinParametros = null;
            cliente.AS_Execute("midasB", "SELECT * FROM T", ref sinParametros, ref owner);
            // AS_Execute stored its command text as the data of "midasB", so GetRecords returns
            // that text.
            Assert.Equal("SELECT * FROM T", cliente.AS_GetRecords("midasB", -1, out registros, 0, "", ref parametros, ref owner));
            // Contains rather than Equal, because the static dictionary may still hold providers
            // added by other tests.
            Assert.Contains("midasA,midasB", (string)cliente.AS_GetProviderNames());

            // DBNull data joins to an empty string, and an array joins with commas.
            Assert.Equal("", cliente.AS_DataRequest("midasA", DBNull.Value));
            Assert.Equal("a,b", cliente.AS_DataRequest("midasA", new object[] { "a", "b" }));
            Assert.Equal("fila", cliente.AS_RowRequest("midasA", "fila", 0, ref owner));
            // AS_GetParams returns the owner data it was given.
            Assert.Equal("dueño", cliente.AS_GetParams("midasA", ref owner));
        }
    }

    public class ReconexionTests : ConServidor
    {
        /// <summary>
        /// The new host listens on the same port, so the client's address stays valid while its
        /// open connection is lost.
        /// </summary>
        private void Reiniciar()
        {
            host.Abort();
            host = ServidorAplicaciones.Abrir(puerto);
        }

        [Fact]
        public void ConexionPerdida_ReconectaConElLoginSalvoGeneric()
        {
            Login();
            object datos;
            string error;
            int registros;
            Reiniciar();
            // Mono informa la conexión perdida como tiempo agotado: la sentencia no se reenvía,
            // pero la siguiente llamada va por la nueva conexión con el login repetido.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "DELETE FROM T" }, out datos, out error));
            // The second call goes through, and the echoed data shows the session was restored by
            // the repeated login.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);

            Reiniciar();
            object parametros = DBNull.Value, owner = null;
            // Unlike EjecutarSQL, this first call after a restart is expected to succeed.
            // "sinDatos" was never stored, so the result is null.
            Assert.Null(cliente.AS_GetRecords("sinDatos", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(1, registros);

            Reiniciar();
            // Generic is expected not to reconnect; it fails with the inactivity message.
            COMException ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void TiempoAgotado_NoReenviaElDelta()
        {
            Login();
            // The private field "com" is read by reflection so that the channel's operation
            // timeout can be cut to 500 ms.
            IContextChannel canal = (IContextChannel)typeof(KNmMahpe).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
            // Reads the server's static dictionary so the test can hold its lock.
            object proveedores = typeof(ServidorAplicaciones).GetField("proveedores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object owner = null;
            int errores;
            // El servidor ya recibió el delta y espera a los proveedores cuando vence el plazo.
            lock (proveedores)
            {
                // While the test holds the lock, the server's Guardar blocks. The call therefore
                // runs past the 500 ms timeout and must fail with the inactivity message rather
                // than being sent again.
                COMException ex = Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("midasT", new byte[] { 1 }, 0, out errores, ref owner));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
        }
    }
}
