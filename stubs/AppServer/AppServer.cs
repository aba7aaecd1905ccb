// Stand-in for the remote application server that KNmInhex reaches over
// ServiceReference.IKNmInhexWCF (the real one can't be had): a WCF service on
// net.tcp://localhost:<port>/, one instance per session, keeping its data in an SQLite file made
// from schema.sql. A result set travels as a packet: a System.Data.DataTable written as XML with
// its schema, in a byte[]. A provider is a table.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmInhexBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmInhexWCF
    {
        private static string archivo;
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args[1]);
            Console.WriteLine("AppServer escucha en net.tcp://localhost:" + args[0] + "/");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Creates the database file from schema.sql when it is missing and opens the service on
        /// the port; the caller stops it with Close or Abort.
        /// </summary>
        public static ServiceHost Iniciar(int puerto, string baseDatos)
        {
            archivo = baseDatos;
            if (!File.Exists(baseDatos))
            {
                using (var esquema = new StreamReader(typeof(Servidor).Assembly.GetManifestResourceStream("schema.sql")))
                {
                    Ejecutar(esquema.ReadToEnd());
                }
            }
            var host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmInhexWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        public static byte[] Paquete(DataTable tabla)
        {
            var flujo = new MemoryStream();
            tabla.WriteXml(flujo, XmlWriteMode.WriteSchema);
            return flujo.ToArray();
        }

        public static DataTable Tabla(object paquete)
        {
            var tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])paquete));
            return tabla;
        }

        private static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        private static SqliteConnection Abrir()
        {
            var conexion = new SqliteConnection("Data Source=" + archivo + ";Enlist=False");
            conexion.Open();
            return conexion;
        }

        private static SqliteCommand Comando(SqliteConnection conexion, string sql, object[] valores)
        {
            var comando = new SqliteCommand(sql, conexion);
            foreach (object valor in valores ?? new object[0])
            {
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return comando;
        }

        private static object Ejecutar(string sql, params object[] valores)
        {
            using (var conexion = Abrir())
            {
                return Comando(conexion, sql, valores).ExecuteScalar();
            }
        }

        private static DataTable Consultar(string sql, params object[] valores)
        {
            using (var conexion = Abrir())
            using (var lector = Comando(conexion, sql, valores).ExecuteReader())
            {
                var tabla = new DataTable("DATOS");
                tabla.Load(lector);
                return tabla;
            }
        }

        /// <summary>
        /// The provider's rows whose first column equals one of the values.
        /// </summary>
        private static byte[] Buscar(string tabla, object[] valores)
        {
            DataTable filas = Consultar("SELECT * FROM " + Nombre(tabla));
            foreach (DataRow fila in filas.Select())
            {
                if (!valores.Any(v => Convert.ToString(v) == Convert.ToString(fila[0])))
                {
                    filas.Rows.Remove(fila);
                }
            }
            return Paquete(filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable delta = Tabla(Delta);
            IEnumerable<DataColumn> columnas = delta.Columns.Cast<DataColumn>();
            string sql = "INSERT OR REPLACE INTO " + Nombre(ProviderName)
                + " (" + string.Join(", ", columnas.Select(c => Nombre(c.ColumnName)))
                + ") VALUES (" + string.Join(", ", columnas.Select(c => "?")) + ")";
            var errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Ejecutar(sql, fila.ItemArray);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable filas = Consultar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Nombre(ProviderName) : CommandText, Params);
            while (Count >= 0 && filas.Rows.Count > Count)
            {
                filas.Rows.RemoveAt(Count);
            }
            RecsOut = filas.Rows.Count;
            return Paquete(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Buscar(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Paquete(Consultar("SELECT name AS PROVEEDOR FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            var parametros = new DataTable("PARAMETROS");
            parametros.Columns.Add("NOMBRE");
            parametros.Columns.Add("TIPO");
            foreach (DataColumn columna in Consultar("SELECT * FROM " + Nombre(ProviderName) + " LIMIT 0").Columns)
            {
                parametros.Rows.Add(columna.ColumnName, columna.DataType.Name);
            }
            return Paquete(parametros);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Buscar(ProviderName, new object[] { Row });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (Convert.ToInt64(Ejecutar("SELECT COUNT(*) FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1])) == 0)
            {
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS (PROGRAMA, USUARIO, EMPRESA, FECHA) VALUES (?, ?, ?, ?)", pStCodProg, usuario, empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)Convert.ToString(Ejecutar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", p))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Ejecutar("INSERT INTO RMT (DATOS, USUARIO, FECHA) VALUES (?, ?, ?); SELECT last_insert_rowid()", string.Join("|", pDataIN), usuario, DateTime.Now));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            try
            {
                pDataOUT = new object[] { Paquete(Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray())) };
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
