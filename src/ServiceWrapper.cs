using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a client channel of T to the application server. valueA is the server's host with its
    /// port (host:port) and valueB the service's name; the channel is opened at
    /// net.tcp://{valueA}/{valueB} without security, since the contract requires a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
