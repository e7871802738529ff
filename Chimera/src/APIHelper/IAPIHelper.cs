using System;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Http;

namespace Chimera.APIHelper
{
    /// <summary>
    /// Creates the platform clients that Chimera's scan and discovery code talks through: HTTP to
    /// one device, UDP for WS-Discovery, the mDNS resolver and the discovery servers.
    /// </summary>
    public interface IAPIHelper
    {
        IHttpProvider CreateHttpClient(string address, int port, TimeSpan timeout);

        IUdpClient CreateUdpClient();

        IBonjourPrintersManager CreateMdnsResolver();

        IDiscoveryServerFactory DiscoveryServerFactory();
    }

    /// <summary>
    /// The helper every SoapBase, LEDMHelper and discovery server starts with; a host may set
    /// another before it creates them.
    /// </summary>
    public static class APIHelperInstance
    {
        public static IAPIHelper Instance { get; set; } = new DefaultAPIHelper();
    }
}
