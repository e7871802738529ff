using System;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Http;
using Chimera.Discovery;

namespace Chimera.APIHelper
{
    /// <summary>
    /// The platform clients Chimera uses when the host sets no other helper.
    /// </summary>
    public class DefaultAPIHelper : IAPIHelper
    {
        public IHttpProvider CreateHttpClient(string address, int port, TimeSpan timeout)
        {
            throw new NotImplementedException("TODO: Jarvis HTTP provider");
        }

        public IUdpClient CreateUdpClient()
        {
            return new UdpClientAdapter();
        }

        public IBonjourPrintersManager CreateMdnsResolver()
        {
            throw new NotImplementedException("TODO: Jarvis mDNS resolver");
        }

        public IDiscoveryServerFactory DiscoveryServerFactory()
        {
            return new DiscoveryServerFactory();
        }
    }
}
