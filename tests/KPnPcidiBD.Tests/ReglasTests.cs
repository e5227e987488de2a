/*
 * Runs KPnPcidi against AppServer.Servidor to check three things: which calls reconnect after the
 * server has expired an idle session and which only report the expiry, how server faults and casts
 * reach the caller, and that a write whose answer came too late is not sent again. Each test class
 * gets its own server through its fixture; ReconexionTests uses one whose sessions expire after
 * one idle second.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KPnPcidiBD.Tests
{
    /// <summary>
    /// Reconnects after the server expires the session.
    /// </summary>
    public class ReconexionTests : IClassFixture<ServidorInactividadCorta>
    {
        private readonly ServidorInactividadCorta servidor;

        public ReconexionTests(ServidorInactividadCorta servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ReconectaSoloDondeElCodigoLoDice()
        {
            var k = servidor.Conectar();
            object propietario = null, parametros = DBNull.Value, datos;
            int errores, registros;
            string error;
            // 2.1 seconds passes the one-second idle limit, so the server aborts the session on
            // the next call; AS_ApplyUpdates is expected to report that as COMException with the
            // idle-timeout text.
            Thread.Sleep(2100);
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(
                () => k.AS_ApplyUpdates("Reconexion", new byte[] { 7 }, 0, out errores, ref propietario)).Message);
            // The same call is then expected to succeed, and the server refuses this operation
            // without a login, so KPnPcidi must have joined a new, logged-in session after the
            // failure.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("Reconexion", new byte[] { 7 }, 0, out errores, ref propietario));
            Thread.Sleep(2100);
            // After another expiry, AS_GetRecords is expected to succeed at once and read the byte
            // written before; the records live on the Servidor, not in the session, so they
            // outlive it.
            Assert.Equal(new byte[] { 7 }, k.AS_GetRecords("Reconexion", -1, out registros, 0, null, ref parametros, ref propietario));
            Thread.Sleep(2100);
            // EjecutarSQL, like AS_ApplyUpdates, reports the expiry first and works on the next
            // call.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(
                () => k.EjecutarSQL(new object[] { "SELECT ?", "z" }, out datos, out error)).Message);
            Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT ?", "z" }, out datos, out error));
            Assert.Equal(new object[] { "z" }, datos);
            Thread.Sleep(2100);
            // BuscarFechaServidor is expected to report the expiry as well.
            var ex = Assert.Throws<COMException>(() => k.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }
    }

    /// <summary>
    /// Server faults, timeouts and casts as the caller sees them.
    /// </summary>
    public class ErroresTests : IClassFixture<ServidorNormal>
    {
        private readonly ServidorNormal servidor;

        public ErroresTests(ServidorNormal servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The server's fault texts are expected unchanged as the COMException message, and a
        /// session that never called ProgramLogin is refused even for Generic.
        /// </summary>
        [Fact]
        public void FaultDelServidorLlegaComoCOMExceptionConSuTexto()
        {
            var k = servidor.Conectar();
            object propietario = null, parametros = DBNull.Value, salida;
            int registros;
            Assert.Equal("Proveedor no existe: Nadie", Assert.Throws<COMException>(
                () => k.AS_GetRecords("Nadie", -1, out registros, 0, null, ref parametros, ref propietario)).Message);
            Assert.Equal("Comando no soportado: TRUNCATE", Assert.Throws<COMException>(
                () => k.AS_Execute("Nadie", "TRUNCATE", ref parametros, ref propietario)).Message);
            var sinLogin = new KPnPcidi();
            sinLogin.Set_Appserver("localhost", servidor.Puerto.ToString());
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => sinLogin.Generic(DBNull.Value, out salida)).Message);
        }

        /// <summary>
        /// A string where an array is wanted: for BuscarPathProgramaArreglo the message is expected
        /// to name System.InvalidCastException, while AS_DataRequest lets InvalidCastException
        /// through unwrapped.
        /// </summary>
        [Fact]
        public void ConversionesDeArreglos()
        {
            var k = servidor.Conectar();
            object salida;
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(
                () => k.BuscarPathProgramaArreglo("P1", "", "", "", out salida)).Message);
            Assert.Throws<InvalidCastException>(() => k.AS_DataRequest("Nadie", "a"));
        }

        [Fact]
        public void RespuestaTardiaNoReenviaLaEscritura()
        {
            var k = servidor.Conectar();
            object propietario = null, datos;
            string error;
            int errores;
            // The table must exist before the delayed INSERT, so it is created outside Ocupado.
            k.EjecutarSQL(new object[] { "CREATE TABLE reenvio (a)" }, out datos, out error);
            // Each write times out at the client while the server still holds the request; the
            // server runs it once the lock is freed.
            Ocupado(k, () => k.AS_ApplyUpdates("Reenvio", new byte[] { 1 }, 0, out errores, ref propietario));
            Ocupado(k, () => k.EjecutarSQL(new object[] { "INSERT INTO reenvio VALUES (1)" }, out datos, out error));
            Thread.Sleep(200); // the requests the server took late run now
            // Exactly one delta and one row mean neither timed-out write was sent a second time; a
            // resend would give 2.
            Assert.Equal(1, k.AS_GetParams("Reenvio", ref propietario));
            k.EjecutarSQL(new object[] { "SELECT count(*) FROM reenvio" }, out datos, out error);
            Assert.Equal(new object[] { 1L }, datos);
        }

        /// <summary>
        /// Makes the call while the server is busy: it takes the request, but answers after the client has stopped waiting.
        /// </summary>
        private void Ocupado(KPnPcidi k, Action llamada)
        {
            var tomado = new ManualResetEvent(false);
            // Holding the Servidor lock for 1.5 s stalls every server operation that locks it,
            // which both writes here do, while the request itself is still accepted.
            var ocupado = new Thread(() => { lock (servidor.Servidor) { tomado.Set(); Thread.Sleep(1500); } });
            ocupado.Start();
            // The call must not start before the lock is held, or it could finish in time.
            tomado.WaitOne();
            // Reaches the WCF channel through the private field com, so renaming that field breaks
            // this test; 300 ms is shorter than the 1.5 s hold, so the call times out.
            var canal = typeof(KPnPcidi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(k);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromMilliseconds(300);
            Assert.Throws<COMException>(llamada);
            // Waits until the lock is released, so the next step starts with the server free.
            ocupado.Join();
        }
    }
}
