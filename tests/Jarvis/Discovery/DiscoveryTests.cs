using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Discovery.Wsd;
using Xunit;

namespace Tests.Jarvis.Discovery
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Sets the server's multicast endpoint to the given one, so the tests can aim its probes
        /// at a responder's loopback port.
        /// </summary>
        private static WsdDiscoveryServer WsdServer(IPEndPoint endPoint) =>
            new WsdDiscoveryServer(new UdpMulticastClient(), new UdpUnicastClient(), null, null) { MulticastEndPoint = endPoint };

        /// <summary>
        /// Runs one search and returns its events once DiscoveryComplete has come.
        /// </summary>
        private static async Task<List<DeviceDiscoveryServicesEventArgs>> Search(DeviceDiscoveryService service)
        {
            // The handler locks the list because events may be raised from other threads than the
            // test's own.
            var events = new List<DeviceDiscoveryServicesEventArgs>();
            // TrySetResult is used so that a second DiscoveryComplete does not throw inside the
            // handler.
            var complete = new TaskCompletionSource<bool>();
            // The handler is attached before StartSearch so that no early event is missed.
            service.DiscoveryEvent += (s, e) =>
            {
                lock (events) events.Add(e);
                if (e.Kind == DeviceDiscoveryServicesEventKind.DiscoveryComplete) complete.TrySetResult(true);
            };
            // ToDictionary throws on a repeated ProviderGuid, so each provider in a service built
            // by a test must have its own id.
            service.SetProviderDurations(service.DeviceProviders.ToDictionary(p => p.ProviderGuid, p => TimeSpan.FromSeconds(1)));
            Assert.True(service.StartSearch());
            // If the ten-second delay finishes first, the assertion fails with the given message
            // instead of hanging the test.
            Assert.True(await Task.WhenAny(complete.Task, Task.Delay(10000)) == complete.Task, "search did not complete");
            return events;
        }

        [Fact]
        public async Task WsdProbeAnsweredOnLoopbackGivesDiscoveredDevice()
        {
            // The device id string carries the model after MDL, and the xaddr carries the host and
            // port that the asserts below expect.
            using (var printer = Responder.Wsd("1111-2222", "http://127.0.0.1:8631/1111-2222", "MFG:IXVEVO;MDL:OfficeJet 9000;"))
            {
                var service = new DeviceDiscoveryService(new IDeviceProvider[] { new WsdDeviceProvider(WsdServer(printer.EndPoint), null) }, null, null);

                var events = await Search(service);

                // Single fails on zero or on more than one UniqueDevice event, so this also checks
                // that the answer was reported once.
                var device = events.Single(e => e.Kind == DeviceDiscoveryServicesEventKind.UniqueDevice).Device;
                Assert.Equal("1111-2222", device.Uuid);
                Assert.Equal("OfficeJet 9000", device.ModelName);
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal("127.0.0.1:8631", device.Address);
                Assert.Equal(DeviceProviderId.Wsd, device.ProviderGuid);
                Assert.True(device.IsOnline);
            }
        }

        [Fact]
        public async Task MdnsAnswerGivesDiscoveredDevice()
        {
            // The TXT strings give the model (ty), the uuid (UUID) and the maker (usb_MFG) that
            // the asserts below read back.
            using (var printer = Responder.Mdns("Office printer", "printer.local", 8631, "ty=IXVEVO OfficeJet 9000", "UUID=3333-4444", "usb_MFG=IXVEVO"))
            {
                var manager = new BonjourPrintersManager(new UdpMulticastClient(), null, null) { MulticastEndPoint = printer.EndPoint };
                var service = new DeviceDiscoveryService(new IDeviceProvider[] { new BonjourDeviceProvider(manager, null) }, null, null);

                var events = await Search(service);

                var device = events.Single(e => e.Kind == DeviceDiscoveryServicesEventKind.UniqueDevice).Device;
                Assert.Equal("3333-4444", device.Uuid);
                Assert.Equal("Office printer", device.DisplayName);
                Assert.Equal("IXVEVO OfficeJet 9000", device.ModelName);
                // The host comes from the responder's A record, which maps printer.local to
                // loopback, and the port comes from its SRV record.
                Assert.Equal("127.0.0.1:8631", device.Address);
                Assert.Equal("printer.local", device.Network.DnsHostName);
                // The service type entry joins the instance name, the _ipp._tcp.local type and the
                // SRV port.
                Assert.Contains("Office printer._ipp._tcp.local/8631", device.MdnsServiceTypes);
            }
        }

        [Fact]
        public async Task ManualProviderFindsDeviceOnlyWhereAnAddressAnswers()
        {
            using (var printer = Responder.Wsd("5555-6666", "http://127.0.0.1:8631/wsd", "MFG:IXVEVO;MDL:LaserJet 100;"))
            {
                var service = new DeviceDiscoveryService(new IDeviceProvider[] { new ManualDeviceProvider(WsdServer(printer.EndPoint), null) }, null, null);

                // SearchByAddress yields a device or null, and the asserts check both results from
                // the same service.
                var found = await service.SearchByAddress("127.0.0.1");
                var none = await service.SearchByAddress("127.0.0.2");

                Assert.Equal("5555-6666", found?.Uuid);
                Assert.Equal(DeviceProviderId.Manual, found.ProviderGuid);
                Assert.Null(none);
            }
        }

        [Fact]
        public void ProbeMatchesOfAnotherProbeAreIgnored()
        {
            // RelatesTo names urn:uuid:other, so only a probe with that message id should accept
            // this reply.
            var xml = "<s:Envelope xmlns:s='http://www.w3.org/2003/05/soap-envelope' xmlns:a='http://schemas.xmlsoap.org/ws/2004/08/addressing' xmlns:d='http://schemas.xmlsoap.org/ws/2005/04/discovery'>" +
                      "<s:Header><a:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</a:Action><a:RelatesTo>urn:uuid:other</a:RelatesTo></s:Header>" +
                      "<s:Body><d:ProbeMatches><d:ProbeMatch><a:EndpointReference><a:Address>urn:uuid:x</a:Address></a:EndpointReference></d:ProbeMatch></d:ProbeMatches></s:Body></s:Envelope>";

            // A match counts only when RelatesTo equals the message id passed in: urn:uuid:mine
            // gives no match, urn:uuid:other gives one.
            Assert.Empty(WsdProbeMatch.Parse(xml, "urn:uuid:mine", IPAddress.Loopback));
            Assert.Single(WsdProbeMatch.Parse(xml, "urn:uuid:other", IPAddress.Loopback));
        }

        /// <summary>
        /// Test helper: a provider that reports the given devices.
        /// </summary>
        private class ListProvider : DeviceProviderBase
        {
            private readonly DiscoveredDevice[] _devices;

            public ListProvider(Guid id, params DiscoveredDevice[] devices) : base(id, null)
            {
                _devices = devices;
            }

            /// <summary>
            /// Each device is reported synchronously through OnDeviceFound, and the returned task
            /// is already complete.
            /// </summary>
            protected override Task SearchAsync(CancellationToken token)
            {
                foreach (var device in _devices) OnDeviceFound(device);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The IP and the address are the same string, and the device starts online.
        /// </summary>
        private static DiscoveredDevice Device(string uuid, string model, string ip)
        {
            var device = new DiscoveredDevice { Uuid = uuid, ModelName = model };
            device.Network.IpAddress = ip;
            device.Network.Address = ip;
            device.Network.IsOnline = true;
            return device;
        }

        [Fact]
        public async Task OneDeviceFoundByTwoProvidersIsMergedAndFilteredByMaker()
        {
            // Bonjour reports A over IPv6 and B with another maker; Wsd reports a over IPv4. The
            // test expects two DeviceFound, one UniqueDevice for the merged A/a, and a
            // DeviceChanged on that same object.
            var service = new DeviceDiscoveryService(new IDeviceProvider[]
            {
                new ListProvider(DeviceProviderId.Bonjour, Device("A", "IXVEVO Envy", "fe80::1"), Device("B", "Other Printer", "192.0.2.9")),
                new ListProvider(DeviceProviderId.Wsd, Device("a", "IXVEVO Envy", "192.0.2.1")),
            }, null, null) { PreferIpV4 = true };
            service.SetMfgFilters(new List<string> { "IXVEVO" });

            var events = await Search(service);

            Assert.Equal(2, events.Count(e => e.Kind == DeviceDiscoveryServicesEventKind.DeviceFound));
            var unique = events.Single(e => e.Kind == DeviceDiscoveryServicesEventKind.UniqueDevice).Device;
            Assert.Same(unique, events.Single(e => e.Kind == DeviceDiscoveryServicesEventKind.DeviceChanged).Device);
            // The merged device keeps the IPv4 address because PreferIpV4 is set, even though A
            // came with fe80::1.
            Assert.Equal("192.0.2.1", unique.IpAddress);
            Assert.Equal(1, events.Count(e => e.Kind == DeviceDiscoveryServicesEventKind.DiscoveryComplete));
            // SearchActive must be false once DiscoveryComplete has been raised.
            Assert.False(service.SearchActive);
        }

        [Fact]
        public async Task RemoteConnectionUsesThePortInTheAddress()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var helper = new ConnectionHelper(new TcpStreamClient(), null);

            // Passing 80 as the last argument shows that the port written in the address string
            // wins; after Stop, the same address must fail.
            Assert.True(await helper.VerifyRemoteConnection($"127.0.0.1:{port}", false, 80));
            listener.Stop();
            Assert.False(await helper.VerifyRemoteConnection($"127.0.0.1:{port}", false, 80));
            Assert.True(helper.IsValidIpAddress("192.0.2.1"));
            // A bare number such as 1 must not be accepted as an address.
            Assert.False(helper.IsValidIpAddress("1"));
            Assert.False(helper.IsValidIpAddress("OfficeJet 9000"));
        }
    }
}
