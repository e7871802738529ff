/*
 * Creates the two kinds of discovery server: a WS-Discovery DiscoveryServer, or an mDNS server
 * limited to the given scan service types.
 */
using Chimera.APIHelper;
using Chimera.Discovery.WSDiscovery;
using Chimera.Discovery.Bonjour;

namespace Chimera.Discovery {
    public class DiscoveryServerFactory : IDiscoveryServerFactory
    {
        public IDiscoveryServer CreateWSDiscoveryServer(bool isWSScanOnly) {
            return new DiscoveryServer(isWSScanOnly);
        }

        public IDiscoveryServer CreateBonjourServer(string[] scanServiceTypes) { 
            return new MdnsDiscoveryServer(scanServiceTypes);
        }
    }
}
