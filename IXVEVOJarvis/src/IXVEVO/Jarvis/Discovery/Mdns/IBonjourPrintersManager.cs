using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Mdns
{
    /// <summary>
    /// Asks the network by mDNS for the instances of some service types and reports each host
    /// that answers. DeviceFound is raised again when a host adds a service; DiscoveryCompleted
    /// once when the search time is over or the search is stopped.
    /// </summary>
    public interface IBonjourPrintersManager : IDisposable
    {
        event EventHandler<DeviceFoundEventArgs> DeviceFound;

        event EventHandler DiscoveryCompleted;

        /// <summary>
        /// Where queries go: the mDNS group, or an address that stands in for it.
        /// </summary>
        IPEndPoint MulticastEndPoint { get; set; }

        Task StartSearch(TimeSpan discoveryTime, List<string> serviceTypes);

        Task StopSearch();
    }
}
