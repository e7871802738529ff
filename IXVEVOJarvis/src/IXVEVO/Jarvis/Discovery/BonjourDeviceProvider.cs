/*
 * Turns mDNS answers for the printer service types into discovered devices and feeds them into the
 * search cycle every provider shares. SearchAsync subscribes to the manager's DeviceFound and
 * DiscoveryCompleted events and starts a timed search. It then waits until the manager reports
 * completion, and a fired token asks the manager to stop. Each DnsDevice is converted by
 * ToDiscoveredDevice, which takes the web port from the IPP service. Both handlers are removed in
 * finally, so a later search does not report through stale handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Finds printers by mDNS (Bonjour).
    /// </summary>
    public class BonjourDeviceProvider : DeviceProviderBase
    {
        /// <summary>
        /// These types are passed to the manager's StartSearch on every search.
        /// </summary>
        public static readonly List<string> PrinterServiceTypes = new List<string>
        {
            "_ipp._tcp.local",
            "_ipps._tcp.local",
            "_uscan._tcp.local",
        };

        private readonly IBonjourPrintersManager _manager;

        public BonjourDeviceProvider(IBonjourPrintersManager manager, ILogHelper logHelper) : base(DeviceProviderId.Bonjour, logHelper)
        {
            _manager = manager;
        }

        protected override async Task SearchAsync(CancellationToken token)
        {
            // Continuations run asynchronously, so the manager's event thread does not run the
            // rest of SearchAsync inline.
            var completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<DeviceFoundEventArgs> found = (s, e) => OnDeviceFound(ToDiscoveredDevice(e.BonjourDevice));
            EventHandler done = (s, e) => completed.TrySetResult(true);
            _manager.DeviceFound += found;
            _manager.DiscoveryCompleted += done;
            try
            {
                // The returned task is discarded; the end of the search is known only from
                // DiscoveryCompleted.
                _ = _manager.StartSearch(SearchDuration, PrinterServiceTypes);
                // The token fires on StopSearch or when the base class's SearchDuration timer
                // expires; disposing the registration after completion stops a late cancel from
                // calling StopSearch.
                using (token.Register(() => _manager.StopSearch()))
                {
                    // The token does not end this wait; only the manager's DiscoveryCompleted
                    // does.
                    await completed.Task;
                }
            }
            finally
            {
                _manager.DeviceFound -= found;
                _manager.DiscoveryCompleted -= done;
            }
        }

        /// <summary>
        /// The device's web server is taken to listen on the port of its IPP service, else on the
        /// port of its first service.
        /// </summary>
        internal static DiscoveredDevice ToDiscoveredDevice(DnsDevice dnsDevice)
        {
            var services = dnsDevice.DnsPtrRecords.Values.ToList();
            // The "_ipp." prefix matches "_ipp._tcp.local" but not "_ipps._tcp.local", because the
            // dot must follow "ipp" directly.
            var web = services.FirstOrDefault(s => s.ServiceType.StartsWith("_ipp.", StringComparison.OrdinalIgnoreCase)) ?? services.First();
            // IPv6 literals get brackets so a port can be appended, e.g. "fe80::1" becomes
            // "[fe80::1]" and then "[fe80::1]:631".
            var host = dnsDevice.IpAddress.Contains(":") ? "[" + dnsDevice.IpAddress + "]" : dnsDevice.IpAddress;
            // When the key is missing, manufacturer stays null.
            dnsDevice.Properties.TryGetValue("usb_MFG", out var manufacturer);

            var device = new DiscoveredDevice
            {
                Uuid = dnsDevice.Uuid,
                DisplayName = dnsDevice.Identifier,
                ModelName = dnsDevice.ModelName,
                Manufacturer = manufacturer,
                IpDiscoveryProductId = dnsDevice.ModelName,
                MdnsServiceTypes = services.Select(s => $"{s.InstanceName}/{s.SrvRecord.Port}").ToList(),
                MdnsIppProperties = dnsDevice.Properties.Select(p => $"{p.Key}={p.Value}").ToList(),
            };
            device.Network.IpAddress = dnsDevice.IpAddress;
            device.Network.Address = web.SrvRecord.Port == 80 ? host : $"{host}:{web.SrvRecord.Port}";
            device.Network.DnsHostName = dnsDevice.Hostname;
            device.Network.DnsServiceName = web.InstanceName;
            device.Network.IsOnline = true;
            return device;
        }
    }
}
