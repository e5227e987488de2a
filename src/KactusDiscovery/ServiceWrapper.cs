using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server's service T over net.tcp, at
    /// net.tcp://{server}:{port}/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Channel to the service, connected when the wrapper is built.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name)));
            Channel = factory.CreateChannel();
        }
    }
}
