using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String host, String port)
        {
            // The host's endpoint must match both the missing security and the path KNmCTPInWCF,
            // or calls fail.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmCTPInWCF");

            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
