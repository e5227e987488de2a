using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Mono's configuration reader is not safe when two hosts open at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KPnPcidiBD.Tests
{
    /// <summary>
    /// Starts the stand-in application server on a free loopback port for one test class.
    /// </summary>
    public abstract class ServidorFixture : IDisposable
    {
        public readonly int Puerto;
        public readonly AppServer.Servidor Servidor;

        protected ServidorFixture(int inactividad)
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Servidor = AppServer.Servidor.Iniciar(Puerto, inactividad);
        }

        /// <summary>
        /// A KPnPcidi joined to the server as the COM client does it: Set_Appserver, then ProgramLogin.
        /// </summary>
        public KPnPcidi Conectar()
        {
            var k = new KPnPcidi();
            k.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return k;
        }

        public void Dispose()
        {
            Servidor.Close();
        }
    }

    public class ServidorNormal : ServidorFixture
    {
        public ServidorNormal() : base(600) { }
    }

    public class ServidorInactividadCorta : ServidorFixture
    {
        public ServidorInactividadCorta() : base(1) { }
    }
}
