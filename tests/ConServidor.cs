using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using AppServer;
using KNmInhexBD;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the stand-in server on a free local port with a fresh database file for each test,
    /// and connects KNmInhex to it as the COM client does.
    /// </summary>
    public abstract class ConServidor : IDisposable
    {
        private readonly int puerto;
        protected readonly string baseDatos = Path.GetTempFileName();
        private ServiceHost servidor;

        protected ConServidor()
        {
            // Binding to port 0 lets the system pick a free port, which is stopped again so the
            // server can take it.
            var libre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((System.Net.IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // GetTempFileName creates an empty file, and deleting it makes Iniciar see it missing
            // and build the schema.
            File.Delete(baseDatos);
            servidor = Servidor.Iniciar(puerto, baseDatos);
        }

        protected KNmInhex Conectar()
        {
            var cliente = new KNmInhex();
            cliente.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            // The login result is not checked, so a failed login shows only in the test's later
            // assertions.
            cliente.ProgramLogin(new object[] { "ADMIN", "admin123" }, out datos, out error);
            return cliente;
        }

        protected void Reiniciar()
        {
            // Same port and file after the restart, so stored rows survive while open sessions and
            // their user and company are dropped.
            servidor.Abort();
            servidor = Servidor.Iniciar(puerto, baseDatos);
        }

        protected static DataTable Filas(KNmInhex cliente, string sql)
        {
            object datos;
            string error;
            cliente.EjecutarSQL(new object[] { sql }, out datos, out error);
            return Servidor.Tabla(((object[])datos)[0]);
        }

        public void Dispose()
        {
            servidor.Abort();
            File.Delete(baseDatos);
        }
    }
}
