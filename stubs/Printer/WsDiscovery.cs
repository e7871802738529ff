// Stand-in for a device's WS-Discovery answers (not a real device), written from what
// Chimera.Discovery.WSDiscovery.DiscoveryServer, WSDiscoveredDevice and WSTransferDevice send and
// parse: a Probe or Resolve by UDP to port 3702 (multicast group 239.255.255.250, or unicast to
// 127.0.0.1 or the device's own address) gets ProbeMatches/ResolveMatches back to the sender; a
// directed Probe POSTed over HTTP gets ProbeMatches; a WS-Transfer Get POSTed to the XAddrs gets the
// device's metadata.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Stubs.Printer
{
    /// <summary>
    /// Builds WS-Discovery and WS-Transfer replies for one device. Answer parses a SOAP envelope
    /// and gives ProbeMatches when every requested type ends in a device, scan or print type name,
    /// ResolveMatches when the Resolve names this device's urn:uuid endpoint, a metadata
    /// GetResponse for a transfer Get action, and null otherwise. Handle serves that answer over
    /// HTTP for SOAP POSTs. StartUdp binds port 3702, joins the multicast group and sends each
    /// device's answer back to the datagram's sender until the returned Stopper is disposed.
    /// Replies reuse SoapScan.Envelope, and each device keeps one message counter for AppSequence.
    /// </summary>
    internal sealed class WsDiscovery
    {
        public static readonly XNamespace Wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        public static readonly XNamespace Wsd = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        public static readonly XNamespace Wsdp = "http://schemas.xmlsoap.org/ws/2006/02/devprof";
        public static readonly XNamespace Mex = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        public static readonly XNamespace Sca = "http://schemas.microsoft.com/windows/2006/08/wdp/scan";
        public static readonly XNamespace Hpd = "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19";
        public static readonly XNamespace Wprt = "http://schemas.microsoft.com/windows/2006/08/wdp/print";
        public const int Port = 3702;
        public static readonly IPAddress Group = IPAddress.Parse("239.255.255.250");

        private readonly PrinterStandIn _device;
        private int _messageNumber;

        public WsDiscovery(PrinterStandIn device)
        {
            _device = device;
        }

        private string EndpointAddress => "urn:uuid:" + _device.Uuid;

        /// <summary>Directed probes and WS-Transfer Get arrive as SOAP POSTs to the HTTP port.</summary>
        public bool Handle(Request req)
        {
            if (req.Method != "POST" || !req.ContentType.Contains("soap+xml"))
            {
                return false;
            }
            var answer = Answer(req.BodyText);
            if (answer == null)
            {
                return false;
            }
            req.SendText(200, answer, SoapScan.SoapContentType);
            return true;
        }

        /// <summary>The answer to a Probe, Resolve or Get envelope, or null when it is none of them or not for this device.</summary>
        public string Answer(string request)
        {
            XElement root;
            try
            {
                root = XElement.Parse(request);
            }
            catch (Exception)
            {
                return null;
            }
            var body = root.Element(SoapScan.Soap + "Body");
            var header = root.Element(SoapScan.Soap + "Header");
            var messageId = header?.Element(Wsa + "MessageID")?.Value;
            var action = header?.Element(Wsa + "Action")?.Value ?? "";
            if (body?.Element(Wsd + "Probe") is XElement probe)
            {
                // Scopes in the Probe are not checked in this stub, whereas WS-Discovery requires
                // a match on them as well as on Types. Types are also matched only by their
                // local-name suffix, whatever prefix or namespace they carry.
                var types = probe.Element(Wsd + "Types")?.Value;
                if (!string.IsNullOrWhiteSpace(types) && !types.Split(' ').All(t => t.EndsWith(":ScanDeviceType") || t.EndsWith(":PrintDeviceType") || t.EndsWith(":Device")))
                {
                    return null;
                }
                return Message(Wsd + "ProbeMatches", "ProbeMatches", messageId, new XElement(Wsd + "ProbeMatch", Match()));
            }
            if (body?.Element(Wsd + "Resolve") is XElement resolve)
            {
                if (resolve.Descendants(Wsa + "Address").FirstOrDefault()?.Value != EndpointAddress)
                {
                    return null;
                }
                return Message(Wsd + "ResolveMatches", "ResolveMatches", messageId, new XElement(Wsd + "ResolveMatch", Match()));
            }
            if (action.EndsWith("/transfer/Get"))
            {
                return SoapScan.Envelope(Metadata(), Headers("http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse", messageId), Prefixes());
            }
            return null;
        }

        private string Message(XName element, string action, string relatesTo, XElement match)
        {
            // InstanceId is fixed at 1 in this stub, while WS-Discovery has a device raise it each
            // time the device restarts.
            var headers = Headers("http://schemas.xmlsoap.org/ws/2005/04/discovery/" + action, relatesTo)
                .Append(new XElement(Wsd + "AppSequence", new XAttribute("InstanceId", 1), new XAttribute("MessageNumber", Interlocked.Increment(ref _messageNumber))))
                .ToArray();
            return SoapScan.Envelope(new XElement(element, match), headers, Prefixes());
        }

        private static XElement[] Headers(string action, string relatesTo) => new[]
        {
            new XElement(Wsa + "To", "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous"),
            new XElement(Wsa + "Action", action),
            new XElement(Wsa + "MessageID", "urn:uuid:" + Guid.NewGuid()),
            relatesTo != null ? new XElement(Wsa + "RelatesTo", relatesTo) : null,
        }.Where(e => e != null).ToArray();

        private static XAttribute[] Prefixes() => new[]
        {
            new XAttribute(XNamespace.Xmlns + "wsa", Wsa), new XAttribute(XNamespace.Xmlns + "wsd", Wsd),
            new XAttribute(XNamespace.Xmlns + "wsdp", Wsdp), new XAttribute(XNamespace.Xmlns + "mex", Mex),
            new XAttribute(XNamespace.Xmlns + "sca", Sca), new XAttribute(XNamespace.Xmlns + "hpd", Hpd),
            new XAttribute(XNamespace.Xmlns + "wprt", Wprt),
        };

        /// <summary>The address the device gives for itself: its plain IP address when it listens on port 80, else with its port.</summary>
        private string DeviceAddress => _device.Ports.Contains(80) ? _device.IpAddress : _device.Address;

        private object[] Match() => new object[]
        {
            new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", EndpointAddress)),
            new XElement(Wsd + "Types", "wsdp:Device sca:ScanDeviceType wprt:PrintDeviceType"),
            new XElement(Wsd + "XAddrs", _device.BaseUri + "/" + _device.Uuid),
            new XElement(Wsd + "MetadataVersion", 1),
            new XElement(Hpd + "VendorExtension",
                new XElement(Hpd + "IPv4Address", DeviceAddress),
                new XElement(Hpd + "Hostname", _device.DeviceHostName),
                new XElement(Hpd + "DeviceId", "MFG:IXVEVO;MDL:" + PrinterStandIn.ModelName + ";CLS:PRINTER;SN:" + _device.DeviceSerialNumber + ";"),
                new XElement(Hpd + "Services", "eSCL RESTScan")),
        };

        private XElement Metadata()
        {
            return new XElement(Mex + "Metadata",
                new XElement(Mex + "MetadataSection", new XAttribute("Dialect", "http://schemas.xmlsoap.org/ws/2006/02/devprof/ThisModel"),
                    new XElement(Wsdp + "ThisModel",
                        new XElement(Wsdp + "Manufacturer", "IXVEVO"),
                        new XElement(Wsdp + "ModelName", PrinterStandIn.ModelName))),
                new XElement(Mex + "MetadataSection", new XAttribute("Dialect", "http://schemas.xmlsoap.org/ws/2006/02/devprof/ThisDevice"),
                    new XElement(Wsdp + "ThisDevice",
                        new XElement(Wsdp + "FriendlyName", PrinterStandIn.MakeAndModel + " (" + _device.DeviceHostName + ")"),
                        new XElement(Wsdp + "FirmwareVersion", "STANDIN_1.0"),
                        new XElement(Wsdp + "SerialNumber", _device.DeviceSerialNumber))),
                new XElement(Mex + "MetadataSection", new XAttribute("Dialect", "http://schemas.xmlsoap.org/ws/2006/02/devprof/Relationship"),
                    new XElement(Wsdp + "Relationship", new XAttribute("Type", "http://schemas.xmlsoap.org/ws/2006/02/devprof/host"),
                        new XElement(Wsdp + "Host",
                            new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", EndpointAddress)),
                            new XElement(Wsdp + "Types", "wsdp:Device sca:ScanDeviceType")),
                        new XElement(Wsdp + "Hosted",
                            new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", _device.BaseUri + "/WSDScanner")),
                            new XElement(Wsdp + "Types", "sca:ScannerServiceType"),
                            new XElement(Wsdp + "ServiceId", "uri:" + _device.Uuid + "/ScannerService")))));
        }

        /// <summary>
        /// Listens on UDP port 3702 for probes: unicast to 127.0.0.1 (where the shipped settings point
        /// discovery) and the multicast group on loopback and on each local interface the program
        /// probes from, which every device answers, and unicast to a named device's own address,
        /// which that device answers. Answers go to the sender.
        /// </summary>
        public IDisposable StartUdp()
        {
            var udp = new UdpClient(AddressFamily.InterNetwork);
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
            JoinGroup(udp, Group);
            var cts = new CancellationTokenSource();
            var buffer = new byte[65536];
            _ = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    SocketReceiveMessageFromResult received;
                    try
                    {
                        received = await udp.Client.ReceiveMessageFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), cts.Token);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var probe = Encoding.UTF8.GetString(buffer, 0, received.ReceivedBytes);
                    // a probe to a named device's own address is for it alone
                    var to = received.PacketInformation.Address?.ToString();
                    bool all = to == null || !to.StartsWith("127.") || to == PrinterStandIn.Host;
                    // Answers go out at once in this stub, whereas WS-Discovery has a device wait
                    // a random delay before it replies to a multicast Probe.
                    foreach (var answer in PrinterStandIn.AnswersOfAll(d => all || d.IpAddress == to ? d.WsDiscovery.Answer(probe) : null))
                    {
                        var bytes = Encoding.UTF8.GetBytes(answer);
                        try
                        {
                            await udp.SendAsync(bytes, bytes.Length, (IPEndPoint)received.RemoteEndPoint);
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
            });
            return new Stopper(() =>
            {
                cts.Cancel();
                udp.Dispose();
            });
        }

        /// <summary>Joins a multicast group on loopback and on every local IPv4 interface that is up.</summary>
        internal static void JoinGroup(UdpClient udp, IPAddress group)
        {
            var locals = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .Prepend(IPAddress.Loopback)
                .Distinct();
            foreach (var local in locals)
            {
                try
                {
                    udp.JoinMulticastGroup(group, local);
                }
                catch (SocketException)
                {
                }
            }
        }
    }

    internal sealed class Stopper : IDisposable
    {
        private readonly Action _stop;

        public Stopper(Action stop)
        {
            _stop = stop;
        }

        public void Dispose() => _stop();
    }
}
