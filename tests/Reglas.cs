using System;
using System.Runtime.InteropServices;
using AppServer;
using KNmInhexBD;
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
            KNmInhex registros = Conectar(), sql = Conectar(), fecha = Conectar(), generic = Conectar(), ejecutar = Conectar();
            Reiniciar();
            int enviados;
            object datos, parametros = DBNull.Value;
            Assert.Equal(2, Servidor.Tabla(registros.AS_GetRecords("PROGRAMAS", -1, out enviados, 0, null, ref parametros, ref duenio)).Rows.Count);
            registros.GenerarRMT(new object[] { "A" });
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
        public void UnErrorDelServidorLlegaComoCOMExceptionConSuTexto()
        {
            Assert.Contains("no such table: NOEXISTE", Assert.Throws<COMException>(() => Conectar().AS_GetParams("NOEXISTE", ref duenio)).Message);
        }
    }
}
