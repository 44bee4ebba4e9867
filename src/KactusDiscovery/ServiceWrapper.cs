using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session-bound net.tcp channel of contract T to the application server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel to the application server; net.tcp connects when it is created.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Connects to the application server's host name and TCP port.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
