/*
 * Checks KPnPcidi failures that arise before any server is reached: a call made before
 * Set_Appserver gives COMException, and Generic given an int gives InvalidCastException rather
 * than COMException.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KPnPcidiBD.Tests
{
    /// <summary>
    /// Error paths that need no server.
    /// </summary>
    public class ErroresSinServidorTests
    {
        [Fact]
        public void LlamadaAntesDeSetAppserverEsCOMException()
        {
            var k = new KPnPcidi();
            Assert.Throws<COMException>(() => k.BuscarFechaServidor());
        }

        [Fact]
        public void GenericConValorQueNoEsArregloLanzaInvalidCast()
        {
            var k = new KPnPcidi();
            object salida;
            Assert.Throws<InvalidCastException>(() => k.Generic(5, out salida));
        }
    }
}
