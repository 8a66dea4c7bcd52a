// Stand-in for KactusDiscovery.dll: builds the WCF channel to the app server at
// net.tcp://{valueA}:{valueB}/KNmPmplaWCF, valueA being the app server's host and valueB its port.
// NetTcpBinding, because the contract requires sessions.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmPmplaWCF"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
