using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery.Wsd;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Finds a device at an address the user typed, by a WS-Discovery Probe sent to that address
    /// alone. Addresses that answered once are probed again in each later search.
    /// </summary>
    public class ManualDeviceProvider : DeviceProviderBase
    {
        public static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(3);

        private readonly IWsdDiscoveryServer _server;
        private readonly SemaphoreSlim _probeLock = new SemaphoreSlim(1, 1);
        private readonly List<string> _addresses = new List<string>();

        public ManualDeviceProvider(IWsdDiscoveryServer server, ILogHelper logHelper) : base(DeviceProviderId.Manual, logHelper)
        {
            _server = server;
        }

        /// <summary>
        /// The device at <paramref name="address"/>, or null when nothing there answers.
        /// </summary>
        public async Task<DiscoveredDevice> SearchByAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return null;
            }
            address = address.Trim();
            WsdProbeMatch match;
            await _probeLock.WaitAsync();
            try
            {
                match = await _server.ProbeAsync(address, ProbeTimeout);
            }
            finally
            {
                _probeLock.Release();
            }
            Logger?.LogInfo(() => $"ManualDeviceProvider probe of {address}: {(match == null ? "no answer" : match.EndpointAddress)}");
            if (match == null)
            {
                return null;
            }
            lock (_addresses)
            {
                if (!_addresses.Contains(address, StringComparer.OrdinalIgnoreCase))
                {
                    _addresses.Add(address);
                }
            }
            var device = match.ToDiscoveredDevice();
            device.ProviderGuid = ProviderGuid;
            device.DiscoveryProviderDescText = GetType().Name;
            return device;
        }

        protected override async Task SearchAsync(CancellationToken token)
        {
            List<string> addresses;
            lock (_addresses)
            {
                addresses = _addresses.ToList();
            }
            foreach (var address in addresses)
            {
                token.ThrowIfCancellationRequested();
                var device = await SearchByAddress(address);
                if (device != null)
                {
                    OnDeviceFound(device);
                }
            }
        }
    }
}
