/*
 * Builds new platform clients on every call and keeps nothing between calls, so no two callers
 * share one client.
 */
using System;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.DevSettings;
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
            var http = new HPHttpProvider { Timeout = timeout };
            http.InitializeProtocolCapability(new Uri((port == 443 ? "https://" : "http://") + address + ":" + port));
            return http;
        }

        public IUdpClient CreateUdpClient()
        {
            return new UdpClientAdapter();
        }

        public IBonjourPrintersManager CreateMdnsResolver()
        {
            return new BonjourPrintersManager(new UdpMulticastClient(), DeveloperSettings.Default, null);
        }

        public IDiscoveryServerFactory DiscoveryServerFactory()
        {
            return new DiscoveryServerFactory();
        }
    }
}
