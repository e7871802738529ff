/*
 * Checks how scan devices are built from three kinds of discovery answers: a WS-Discovery
 * ProbeMatches envelope, merged Bonjour records from the Jarvis discovery layer, and an mDNS
 * DnsDevice passed to DiscoveredDeviceFactory. Private builders make each input with a fixed
 * identity and address and vary only the part under test, so each assert shows which field an
 * output value comes from.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Chimera.Discovery;
using Chimera.Discovery.DataModel;
using Chimera.Discovery.WSDiscovery;
using IXVEVO.Jarvis.Discovery.Mdns;
using Xunit;

namespace Tests.Chimera
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Builds an envelope with one probe match; types fills wsd:Types, and null leaves that
        /// element out. The vendor extension is always there, with IPv4 address, host name, device
        /// ID and a services list. A fresh stream is returned each call, since the device
        /// constructor reads it.
        /// </summary>
        private static Stream ProbeMatches(string types)
        {
            string xml =
                "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:wsa=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"" +
                " xmlns:wsd=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:hpd=\"http://www.hp.com/schemas/imaging/con/discovery/2006/09/19\">" +
                "<soap:Header><wsa:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</wsa:Action></soap:Header>" +
                "<soap:Body><wsd:ProbeMatches><wsd:ProbeMatch>" +
                "<wsa:EndpointReference><wsa:Address>urn:uuid:1e2d3c4b-0000-1111-2222-333344445555</wsa:Address></wsa:EndpointReference>" +
                (types != null ? "<wsd:Types>" + types + "</wsd:Types>" : "") +
                "<wsd:XAddrs>http://192.0.2.7:3911/1e2d3c4b</wsd:XAddrs>" +
                "<wsd:MetadataVersion>1</wsd:MetadataVersion>" +
                "<hpd:VendorExtension><hpd:IPv4Address>192.0.2.7</hpd:IPv4Address><hpd:Hostname>npi7</hpd:Hostname>" +
                "<hpd:DeviceId>MFG:IXVEVO;MDL:OfficeJet 8000;CLS:PRINTER;</hpd:DeviceId><hpd:Services>eSCL RESTScan</hpd:Services></hpd:VendorExtension>" +
                "</wsd:ProbeMatch></wsd:ProbeMatches></soap:Body></soap:Envelope>";
            return new MemoryStream(Encoding.UTF8.GetBytes(xml));
        }

        [Fact]
        public void ProbeMatch_BecomesADiscoveredScanner()
        {
            var device = new WSDiscoveredDevice(ProbeMatches("wsdp:Device sca:ScanDeviceType"));

            Assert.Equal("urn:uuid:1e2d3c4b-0000-1111-2222-333344445555", device.ID);
            Assert.Equal("http://192.0.2.7:3911/1e2d3c4b", device.Xaddrs);
            Assert.Equal("192.0.2.7", device.Address);
            Assert.Equal("IXVEVO OfficeJet 8000", device.DeviceModelName);
            Assert.Equal("OfficeJet 8000 (npi7)", device.Name);
            // The model name puts the device ID's MFG value before its MDL value, the name adds
            // the host name in parentheses, and the types come out RESTScan then eSCL, the reverse
            // of the services list's order.
            Assert.Equal(new[] { DiscoveredDevice.DeviceType.RESTScan, DiscoveredDevice.DeviceType.eSCL }, device.DeviceTypes);
        }

        [Fact]
        public void ProbeMatch_FromAComputerIsInvalid_AndWsScanOnlyIgnoresVendorServices()
        {
            // A pub:Computer type puts Invalid among the device's types.
            var computer = new WSDiscoveredDevice(ProbeMatches("wsdp:Device pub:Computer"));
            Assert.Contains(DiscoveredDevice.DeviceType.Invalid, computer.DeviceTypes);

            // With the second argument true, the vendor services are not turned into types, so a
            // plain scan device type leaves the list empty.
            var wsScanOnly = new WSDiscoveredDevice(ProbeMatches("wsdp:Device sca:ScanDeviceType"), true);
            Assert.Empty(wsScanOnly.DeviceTypes);
        }

        [Fact]
        public void ProbeMatch_WithoutTypes_StillReadsTheVendorExtension()
        {
            // With no Types element, address, name and types still come from the vendor extension.
            var device = new WSDiscoveredDevice(ProbeMatches(null));

            Assert.Equal("192.0.2.7", device.Address);
            Assert.Equal("OfficeJet 8000 (npi7)", device.Name);
            Assert.Equal(new[] { DiscoveredDevice.DeviceType.RESTScan, DiscoveredDevice.DeviceType.eSCL }, device.DeviceTypes);
        }

        /// <summary>
        /// A Jarvis device with one uscan service type and the given IPP TXT properties; IpAddress
        /// and Address get the same value.
        /// </summary>
        private static IXVEVO.Jarvis.Discovery.DiscoveredDevice Found(params string[] ippProperties)
        {
            var found = new IXVEVO.Jarvis.Discovery.DiscoveredDevice { DisplayName = "OfficeJet 8000", Uuid = "u1" };
            found.Network.IpAddress = found.Network.Address = "192.0.2.7";
            found.MdnsServiceTypes.Add("_uscan._tcp.local");
            found.MdnsIppProperties.AddRange(ippProperties);
            return found;
        }

        [Fact]
        public async Task MergedBonjourRecords_StillMakeADevice()
        {
            // The printer answered twice, once before its feeder was loaded.
            var found = Found("is=platen", "duplex=T");
            // The second answer is merged into the first; its is value lists adf as well as
            // platen.
            found.InitializeFrom(Found("is=platen,adf", "duplex=T"));

            // CreateDevice takes the device through a DeviceDataContract and builds it
            // asynchronously.
            var device = await DiscoveredDevice.CreateDevice(new IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract(found));

            Assert.NotNull(device);
            Assert.Equal(new[] { DiscoveredDevice.DeviceType.eSCL }, device.DeviceTypes);
            // Flatbed follows from platen and duplex from duplex=T.
            Assert.True(device.HasFlatbed && device.HasDuplex);
        }

        /// <summary>
        /// A DnsDevice with a single PTR record, keyed by its service type, whose SRV record holds
        /// the port.
        /// </summary>
        private static DnsDevice Bonjour(string serviceType, int port, string model)
        {
            var dns = new DnsDevice { Hostname = "npi7.local", Identifier = "Scanner", IpAddress = "192.0.2.7", ModelName = model, Uuid = "u1" };
            dns.DnsPtrRecords[serviceType] = new DnsPtrRecord { ServiceType = serviceType, SrvRecord = new DnsSrvRecord { Port = port } };
            return dns;
        }

        [Fact]
        public void BonjourRecord_PicksTheScanProtocol()
        {
            // On _scanner._tcp the port 8289 gives LJSoapScan; the bracketed part of the model
            // name is dropped, and flatbed and feeder are both reported.
            var soap = DiscoveredDeviceFactory.CreateDevice(Bonjour("_scanner._tcp.local", 8289, "OfficeJet 8000 [A1B2C3]"));
            Assert.Equal(new[] { DiscoveredDevice.DeviceType.LJSoapScan }, soap.DeviceTypes);
            Assert.Equal("IXVEVO OfficeJet 8000", soap.DeviceModelName);
            Assert.True(soap.HasFlatbed && soap.HasADF);

            // The same service type on port 80 gives RESTScan, so the port picks the protocol.
            var rest = DiscoveredDeviceFactory.CreateDevice(Bonjour("_scanner._tcp.local", 80, "OfficeJet 8000"));
            Assert.Equal(new[] { DiscoveredDevice.DeviceType.RESTScan }, rest.DeviceTypes);

            var secure = DiscoveredDeviceFactory.CreateDevice(Bonjour("_uscans._tcp.local", 443, "OfficeJet 8000"));
            Assert.Equal(new[] { DiscoveredDevice.DeviceType.eSCLSecure }, secure.DeviceTypes);

            // An IPP-only record gives no device at all.
            Assert.Null(DiscoveredDeviceFactory.CreateDevice(Bonjour("_ipp._tcp.local", 631, "OfficeJet 8000")));
        }
    }
}
