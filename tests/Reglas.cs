/*
 * Tests of KNmInhex when the server session is lost or the server fails. After Reiniciar some
 * calls are expected to log in again and go through, while others throw a COMException with a
 * timeout text. A call whose answer comes late must not be sent twice, and a service fault reaches
 * the client as a COMException carrying the SQLite message.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using AppServer;
using KNmInhexBD;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    /// <summary>Reconnecting after a lost connection, and service errors reaching the client.</summary>
    public class Reglas : ConServidor
    {
        private object duenio = null;

        [Fact]
        public void TrasReiniciar_LasLlamadasQueReintentanVuelvenAEntrar_YLasDemasFallan()
        {
            // Separate clients so each operation is the first call on its own dropped session
            // after the restart.
            KNmInhex registros = Conectar(), sql = Conectar(), fecha = Conectar(), generic = Conectar(), ejecutar = Conectar();
            Reiniciar();
            int enviados;
            object datos, parametros = DBNull.Value;
            // A Count of -1 keeps every row in the stub, so both PROGRAMAS rows are expected once
            // the call has been retried.
            Assert.Equal(2, Servidor.Tabla(registros.AS_GetRecords("PROGRAMAS", -1, out enviados, 0, null, ref parametros, ref duenio)).Rows.Count);
            registros.GenerarRMT(new object[] { "A" });
            // This first call after the restart is expected to fail, yet the next call on the same
            // client succeeds.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => Filas(sql, "SELECT 1")).Message);
            // USUARIO is ADMIN only if the session that ran GenerarRMT had ProgramLogin called on
            // it, because the stub takes it from the session field, so the retry logged in again.
            Assert.Equal("ADMIN", Filas(sql, "SELECT USUARIO FROM RMT").Rows[0][0]);

            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out datos)).Message);
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => ejecutar.AS_Execute("RMT", "DELETE FROM RMT", ref parametros, ref duenio)).Message);
        }

        [Fact]
        public void TrasReiniciar_UnLoginFallidoLlegaComoCOMException()
        {
            KNmInhex cliente = Conectar();
            Filas(cliente, "UPDATE USUARIOS SET CLAVE = 'nueva'");
            Reiniciar();
            object datos;
            string error;
            var e = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", e.Message);
        }

        [Fact]
        public void UnaRespuestaQueTarda_NoSeVuelveAEnviar()
        {
            KNmInhex actualiza = Conectar(), ejecuta = Conectar();
            var delta = new DataTable("RMT");
            delta.Columns.Add("DATOS");
            delta.Rows.Add("A");
            int errores;
            object datos;
            string error;
            using (var bloqueo = new SqliteConnection("Data Source=" + baseDatos + ";Enlist=False"))
            {
                bloqueo.Open();
                // BEGIN IMMEDIATE holds the write lock on the file, so the server's inserts wait
                // until this connection closes.
                new SqliteCommand("BEGIN IMMEDIATE", bloqueo).ExecuteNonQuery();
                foreach (KNmInhex cliente in new[] { actualiza, ejecuta })
                {
                    // Reads KNmInhex's private field com by name and cuts its timeout to 2
                    // seconds, so both blocked calls fail fast; renaming that field breaks this
                    // test.
                    var canal = (System.ServiceModel.IContextChannel)typeof(KNmInhex).GetField("com", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(cliente);
                    canal.OperationTimeout = TimeSpan.FromSeconds(2);
                }
                Assert.Throws<COMException>(() => actualiza.AS_ApplyUpdates("RMT", Servidor.Paquete(delta), -1, out errores, ref duenio));
                Assert.Throws<COMException>(() => ejecuta.EjecutarSQL(new object[] { "INSERT INTO RMT (DATOS) VALUES ('B')" }, out datos, out error));
            }
            // Leaving the using block closes the lock connection, and the pause lets the waiting
            // inserts finish.
            System.Threading.Thread.Sleep(1000);
            // Two rows, one from each call, mean each write ran once; a re-sent call would be
            // expected to add another.
            Assert.Equal(2, Filas(actualiza, "SELECT * FROM RMT").Rows.Count);
        }

        [Fact]
        public void UnErrorDelServidorLlegaComoCOMExceptionConSuTexto()
        {
            // The missing table makes the stub's query throw, and the fault detail is expected in
            // the client's exception text.
            Assert.Contains("no such table: NOEXISTE", Assert.Throws<COMException>(() => Conectar().AS_GetParams("NOEXISTE", ref duenio)).Message);
        }
    }
}
