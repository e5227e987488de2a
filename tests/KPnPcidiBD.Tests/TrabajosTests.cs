/*
 * Exercises each KPnPcidi job against the server from ServidorNormal and checks the values it
 * hands back, including conversions: null answers arrive as DBNull.Value and SQLite integers as
 * long. Every test but the first joins through Conectar. All tests of this class share one server,
 * whose providers, tables and counters are shared by all sessions, so each test uses names of its
 * own; reusing one would change the counts asserted.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace KPnPcidiBD.Tests
{
    /// <summary>
    /// One test per job, through KPnPcidi against the stand-in server.
    /// </summary>
    public class TrabajosTests : IClassFixture<ServidorNormal>
    {
        private readonly ServidorNormal servidor;
        private object propietario;

        public TrabajosTests(ServidorNormal servidor)
        {
            this.servidor = servidor;
        }

        private static byte[] B(string texto)
        {
            return Encoding.UTF8.GetBytes(texto);
        }

        [Fact]
        public void ConectarEIniciarSesion()
        {
            var k = new KPnPcidi();
            k.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;
            // An empty password is refused with 1 and the server's text; the same object then logs
            // in with 0, so a refusal leaves it usable.
            Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
        }

        [Fact]
        public void AplicarYLeerRegistros()
        {
            var k = servidor.Conectar();
            int errores, registros;
            // The server returns null here, which is expected as DBNull.Value.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("Registros", B("uno"), 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            k.AS_ApplyUpdates("Registros", B("dos"), 0, out errores, ref propietario);
            object parametros = DBNull.Value;
            // Count -1 takes every record, so both deltas come back as one byte array, uno then
            // dos, and registros counts deltas, 2, not bytes.
            Assert.Equal(B("unodos"), k.AS_GetRecords("Registros", -1, out registros, 0, null, ref parametros, ref propietario));
            Assert.Equal(2, registros);
            // parametros is expected as an empty string afterwards, whether DBNull.Value or an
            // array was passed in.
            Assert.Equal("", parametros);
            parametros = new object[] { "filtro" };
            // Count 1 stops after the first delta, so only uno is read.
            Assert.Equal(B("uno"), k.AS_GetRecords("Registros", 1, out registros, 0, "", ref parametros, ref propietario));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void PreguntasAlProveedor()
        {
            var k = servidor.Conectar();
            int errores;
            k.AS_ApplyUpdates("Preguntas", B("uno"), 0, out errores, ref propietario);
            k.AS_ApplyUpdates("Preguntas", B("dos"), 0, out errores, ref propietario);
            // Split and searched, since other providers may already exist on the server.
            Assert.Contains("Preguntas", ((string)k.AS_GetProviderNames()).Split(','));
            // Expected to give the number of deltas stored, 2.
            Assert.Equal(2, k.AS_GetParams("Preguntas", ref propietario));
            // Gives the zero-based index of the equal delta; dos is second, so 1.
            Assert.Equal(1, k.AS_RowRequest("Preguntas", B("dos"), 0, ref propietario));
            // Elements are joined with a bar; DBNull.Value is expected to give an empty string.
            Assert.Equal("a|b", k.AS_DataRequest("Preguntas", new object[] { "a", "b" }));
            Assert.Equal("", k.AS_DataRequest("Preguntas", DBNull.Value));
            object parametros = null;
            // DELETE empties the provider and hands back in parametros how many deltas it removed.
            k.AS_Execute("Preguntas", "DELETE", ref parametros, ref propietario);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void Generic()
        {
            var k = servidor.Conectar();
            object salida;
            // Generic is expected to return the element count and the elements in reverse order.
            Assert.Equal(3, k.Generic(new object[] { "a", "b", "c" }, out salida));
            Assert.Equal(new object[] { "c", "b", "a" }, salida);
            Assert.Equal(1, k.Generic(DBNull.Value, out salida));
            // DBNull.Value is expected to act as one element, an empty string.
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void FechaDelServidor()
        {
            var k = servidor.Conectar();
            // Allows a minute either way for clock and call time.
            Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL()
        {
            var k = servidor.Conectar();
            object datos;
            string error;
            Assert.Equal(0, k.EjecutarSQL(new object[] { "CREATE TABLE sql_prueba (a, b)" }, out datos, out error));
            // Values after the SQL text bind in order to the ? marks; null is read back as null.
            k.EjecutarSQL(new object[] { "INSERT INTO sql_prueba VALUES (?, ?), (?, ?)", "x", 1, "y", null }, out datos, out error);
            Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT a, b FROM sql_prueba" }, out datos, out error));
            // SQLite gives whole numbers as long, so 1 is expected as 1L.
            Assert.Equal(new object[] { "x", 1L, "y", null }, datos);
            Assert.Equal("", error);
            // A failing statement gives return 1 and SQLite's message in error, not an exception.
            Assert.Equal(1, k.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ServiciosDeProgramas()
        {
            var k = servidor.Conectar();
            k.AsignaEmpresa(new object[] { "EMP" });
            object rutas;
            // Each program code becomes company/code.exe followed by the parameters; user type and
            // code do not appear.
            k.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out rutas);
            Assert.Equal(new object[] { "EMP/P1.exe -x", "EMP/P2.exe -x" }, rutas);
            k.ActualizarSalidas("RMT");
            k.ActualizarSalidas("RMT");
            // Two ActualizarSalidas calls for RMT make GenerarRMT give 2.
            Assert.Equal(2, k.GenerarRMT(new object[] { "RMT" }));
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            var k = servidor.Conectar();
            // After Dispose any call is expected to fail with COMException instead of
            // reconnecting.
            k.Dispose();
            object salida;
            Assert.Throws<COMException>(() => k.Generic(new object[] { "a" }, out salida));
        }
    }
}
