using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Canal WCF net.tcp hacia el servidor de aplicaciones Kactus (host, puerto)
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            // There is no transport security, so the server end must also use SecurityMode.None.
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
