using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using AppServer;
using KNmInhexBD;
using Xunit;

namespace Tests
{
    /// <summary>One test a job of KNmInhex, through the channel to the stand-in server.</summary>
    public class Trabajos : ConServidor
    {
        private readonly KNmInhex cliente;
        private object duenio = null;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own server, file and
        /// logged-in client.
        /// </summary>
        public Trabajos()
        {
            cliente = Conectar();
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "admin123" }, out datos, out error));
            Assert.Equal(new object[] { "ADMIN" }, (object[])datos);
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            var nombres = Servidor.Tabla(cliente.AS_GetProviderNames()).Rows.Cast<DataRow>().Select(f => f[0]);
            // The stub lists the table names from sqlite_master sorted by name.
            Assert.Equal(new object[] { "PROGRAMAS", "RMT", "SALIDAS", "USUARIOS" }, nombres);
        }

        [Fact]
        public void AS_GetRecords_LimitaLasFilas()
        {
            int enviados;
            object parametros = DBNull.Value;
            // With two rows and Count 1, the stub's loop removes the row at index 1 once, leaving
            // one row, so RecsOut is 1.
            DataTable filas = Servidor.Tabla(cliente.AS_GetRecords("PROGRAMAS", 1, out enviados, 0, null, ref parametros, ref duenio));
            Assert.Equal(1, enviados);
            Assert.Equal("NMINHEX", Assert.Single(filas.Rows.Cast<DataRow>())["CODIGO"]);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            var delta = new DataTable("PROGRAMAS");
            delta.Columns.Add("CODIGO");
            delta.Columns.Add("RUTA");
            delta.Rows.Add("NMNUEVO", "C:\\Nuevo.exe");
            int errores;
            // The stub returns null when no row failed, and the client is expected to hand that
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("PROGRAMAS", Servidor.Paquete(delta), -1, out errores, ref duenio));
            Assert.Equal(0, errores);
            // INSERT OR REPLACE uses the delta's column names, so the new row is stored under
            // CODIGO and RUTA.
            Assert.Equal("C:\\Nuevo.exe", Filas(cliente, "SELECT RUTA FROM PROGRAMAS WHERE CODIGO = 'NMNUEVO'").Rows[0][0]);
        }

        [Fact]
        public void AS_GetParams()
        {
            var columnas = Servidor.Tabla(cliente.AS_GetParams("PROGRAMAS", ref duenio)).Rows.Cast<DataRow>().Select(f => f["NOMBRE"]);
            // The stub runs a LIMIT 0 query, so the column list comes back even for an empty
            // table.
            Assert.Equal(new object[] { "CODIGO", "RUTA" }, columnas);
        }

        [Fact]
        public void AS_RowRequest()
        {
            // The stub wraps the Row value in an array and keeps rows whose first column, as a
            // string, equals it.
            DataTable filas = Servidor.Tabla(cliente.AS_RowRequest("PROGRAMAS", "NMRMT", 0, ref duenio));
            Assert.Equal("C:\\Programas\\NmRmt.exe", Assert.Single(filas.Rows.Cast<DataRow>())["RUTA"]);
        }

        [Fact]
        public void AS_DataRequest_AceptaDBNull()
        {
            // Since Generic shows DBNull being sent as one empty string, it is expected to match
            // no CODIGO here.
            Assert.Empty(Servidor.Tabla(cliente.AS_DataRequest("PROGRAMAS", DBNull.Value)).Rows);
            Assert.Equal(2, Servidor.Tabla(cliente.AS_DataRequest("PROGRAMAS", new object[] { "NMRMT", "NMINHEX" })).Rows.Count);
        }

        [Fact]
        public void AS_Execute()
        {
            // A single value that is not an array is wrapped into a one-item array by the stub to
            // fill the one placeholder.
            object parametros = "NMRMT";
            cliente.AS_Execute("PROGRAMAS", "DELETE FROM PROGRAMAS WHERE CODIGO = ?", ref parametros, ref duenio);
            Assert.Equal(1, Filas(cliente, "SELECT * FROM PROGRAMAS").Rows.Count);
        }

        [Fact]
        public void Generic_EnviaDBNullComoCadenaVacia()
        {
            object datos;
            // The stub echoes the array and returns its length, so 1 and a single empty string
            // show how DBNull is sent.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // Client and server run on the same machine, so a one-minute window is enough.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GuardaUsuarioYEmpresa()
        {
            // The company is stored in the server session, and ActualizarSalidas reads it together
            // with the logged-in user, so both calls must reach the same session in this order.
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            cliente.ActualizarSalidas("NMINHEX");
            DataRow salida = Filas(cliente, "SELECT * FROM SALIDAS").Rows[0];
            // Only PROGRAMA, USUARIO and EMPRESA are compared, since FECHA depends on when the
            // test runs.
            Assert.Equal(new object[] { "NMINHEX", "ADMIN", "EMP01" }, salida.ItemArray.Take(3));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object rutas;
            // For NINGUNO the query finds no row, so ExecuteScalar gives null and Convert.ToString
            // turns it into an empty string.
            cliente.BuscarPathProgramaArreglo(new object[] { "NMRMT", "NINGUNO" }, "", "", "", out rutas);
            Assert.Equal(new object[] { "C:\\Programas\\NmRmt.exe", "" }, (object[])rutas);
        }

        [Fact]
        public void GenerarRMT()
        {
            // On a fresh database the insert gets rowid 1, and "A" and "B" are joined as "A|B".
            Assert.Equal(1, cliente.GenerarRMT(new object[] { "A", "B" }));
            Assert.Equal(new object[] { "A|B", "ADMIN" }, Filas(cliente, "SELECT DATOS, USUARIO FROM RMT").Rows[0].ItemArray);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            Assert.Equal("ADMIN", Filas(cliente, "SELECT USUARIO FROM USUARIOS").Rows[0][0]);
            object datos;
            string error;
            // The misspelt keyword makes SQLite raise a syntax error, which the stub turns into
            // code 1 and error text rather than a fault.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // After Dispose the channel is closed, so any later call is expected to throw a
            // COMException.
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
