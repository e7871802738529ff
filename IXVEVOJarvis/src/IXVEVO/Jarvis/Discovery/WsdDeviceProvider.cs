/*
 * Subscribes to the server's matches for the length of one search and reports each one as a
 * DiscoveredDevice through OnDeviceFound.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery.Wsd;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Finds devices by WS-Discovery.
    /// </summary>
    public class WsdDeviceProvider : DeviceProviderBase
    {
        private readonly IWsdDiscoveryServer _server;

        public WsdDeviceProvider(IWsdDiscoveryServer server, ILogHelper logHelper) : base(DeviceProviderId.Wsd, logHelper)
        {
            _server = server;
        }

        protected override async Task SearchAsync(CancellationToken token)
        {
            // The handler is kept in a local so that finally can remove this same delegate.
            // Otherwise each search would leave a handler behind, and later matches would be
            // reported once for every past search.
            EventHandler<WsdProbeMatchEventArgs> received = (s, e) => OnDeviceFound(e.Match.ToDiscoveredDevice());
            _server.ProbeMatchReceived += received;
            try
            {
                await _server.SearchAsync(token);
            }
            finally
            {
                _server.ProbeMatchReceived -= received;
            }
        }
    }
}
