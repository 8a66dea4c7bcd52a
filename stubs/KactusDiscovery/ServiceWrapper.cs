// Stand-in for KactusDiscovery.dll: builds the WCF channel to the app server at
// net.tcp://{host}:{port}/KNmPmplaWCF.
// NetTcpBinding, because the contract requires sessions.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmPmplaWCF"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
