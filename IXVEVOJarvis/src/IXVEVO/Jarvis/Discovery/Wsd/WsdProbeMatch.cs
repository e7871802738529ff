/*
 * Writes WS-Discovery Probe messages and reads ProbeMatches replies with LINQ to XML, then maps
 * one match onto a DiscoveredDevice. CreateProbe and Parse are linked by the message id: Parse
 * keeps a reply only when its RelatesTo is absent or equals the id the probe carried.
 * ToDiscoveredDevice takes the address from the vendor extension first, then from the first XAddr
 * when its host is a literal address, then from where the reply came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace IXVEVO.Jarvis.Discovery.Wsd
{
    /// <summary>
    /// One WS-Discovery (2005/04) ProbeMatch, with the vendor extension a printer adds to it: an
    /// element in any namespace whose children IPv4Address, Hostname, DeviceId
    /// ("MFG:…;MDL:…;") and Services (names separated by spaces) are read.
    /// </summary>
    public class WsdProbeMatch
    {
        /// <summary>
        /// Parse looks up elements only in these exact namespaces, so a reply in other SOAP,
        /// addressing or discovery versions gives no matches.
        /// </summary>
        public const string SoapNamespace = "http://www.w3.org/2003/05/soap-envelope";
        public const string AddressingNamespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        public const string DiscoveryNamespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        public const string DevicesProfileNamespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof";
        public const string ProbeAction = DiscoveryNamespace + "/Probe";
        public const string ProbeMatchesAction = DiscoveryNamespace + "/ProbeMatches";
        public const string DiscoveryTo = "urn:schemas-xmlsoap-org:ws:2005:04:discovery";

        public string EndpointAddress { get; set; }

        public string Types { get; set; }

        public string XAddrs { get; set; }

        public string IPv4Address { get; set; }

        public string Hostname { get; set; }

        public string DeviceId { get; set; }

        public string Services { get; set; }

        /// <summary>
        /// The address the answer came from.
        /// </summary>
        public IPAddress Source { get; set; }

        /// <summary>
        /// A Probe for devices of the given types (e.g. "wsdp:Device").
        /// </summary>
        public static string CreateProbe(string messageId, string types)
        {
            // The wsdp prefix is declared on the envelope so that the prefix inside the Types
            // text, e.g. "wsdp:Device", resolves to the devices profile namespace.
            XNamespace soap = SoapNamespace, wsa = AddressingNamespace, wsd = DiscoveryNamespace, wsdp = DevicesProfileNamespace;
            var envelope = new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", SoapNamespace),
                new XAttribute(XNamespace.Xmlns + "wsa", AddressingNamespace),
                new XAttribute(XNamespace.Xmlns + "wsd", DiscoveryNamespace),
                new XAttribute(XNamespace.Xmlns + "wsdp", DevicesProfileNamespace),
                new XElement(soap + "Header",
                    new XElement(wsa + "To", DiscoveryTo),
                    new XElement(wsa + "Action", ProbeAction),
                    new XElement(wsa + "MessageID", messageId)),
                new XElement(soap + "Body",
                    new XElement(wsd + "Probe",
                        new XElement(wsd + "Types", types))));
            // The declaration is added by hand because XElement.ToString leaves it out. Formatting
            // is disabled so the datagram carries no indentation.
            return new XDeclaration("1.0", "utf-8", null) + envelope.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The matches of a ProbeMatches message that answers the probe <paramref name="messageId"/>;
        /// none for any other message, or for one that relates to another probe.
        /// </summary>
        public static List<WsdProbeMatch> Parse(string xml, string messageId, IPAddress source)
        {
            XNamespace soap = SoapNamespace, wsa = AddressingNamespace, wsd = DiscoveryNamespace;
            var matches = new List<WsdProbeMatch>();
            XDocument document;
            try
            {
                document = XDocument.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                // Malformed XML gives an empty list rather than an exception.
                return matches;
            }
            var header = document.Root?.Element(soap + "Header");
            // A missing Header or Action also fails this test, so header is non-null from here on.
            if (header?.Element(wsa + "Action")?.Value.Trim() != ProbeMatchesAction)
            {
                return matches;
            }
            var relatesTo = header.Element(wsa + "RelatesTo")?.Value.Trim();
            // Only a RelatesTo that is present and different rejects the reply. A missing
            // RelatesTo, or a null messageId, lets it through.
            if (relatesTo != null && messageId != null && relatesTo != messageId)
            {
                return matches;
            }
            var probeMatches = document.Root.Element(soap + "Body")?.Element(wsd + "ProbeMatches");
            foreach (var match in probeMatches?.Elements(wsd + "ProbeMatch") ?? Enumerable.Empty<XElement>())
            {
                // The vendor extension is the first child outside the discovery and addressing
                // namespaces. When there is none, Child returns null for all four of its fields.
                var vendor = match.Elements().FirstOrDefault(e => e.Name.Namespace != wsd && e.Name.Namespace != wsa);
                // Types and XAddrs default to empty rather than null, and ToDiscoveredDevice
                // splits them without a null check.
                matches.Add(new WsdProbeMatch
                {
                    EndpointAddress = match.Element(wsa + "EndpointReference")?.Element(wsa + "Address")?.Value.Trim(),
                    Types = match.Element(wsd + "Types")?.Value.Trim() ?? string.Empty,
                    XAddrs = match.Element(wsd + "XAddrs")?.Value.Trim() ?? string.Empty,
                    IPv4Address = Child(vendor, "IPv4Address"),
                    Hostname = Child(vendor, "Hostname"),
                    DeviceId = Child(vendor, "DeviceId"),
                    Services = Child(vendor, "Services"),
                    Source = source,
                });
            }
            return matches;
        }

        private static string Child(XElement parent, string localName)
        {
            // Matches by local name in any namespace and takes the first hit. An empty or blank
            // value becomes null.
            var value = parent?.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value.Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public DiscoveredDevice ToDiscoveredDevice()
        {
            // For example, "MFG:Maker;MDL:M1;" gives MFG=Maker and MDL=M1. The empty last piece,
            // and any piece with no colon or with several colons, is dropped. Keys are trimmed and
            // upper-cased, and a repeated key keeps its last value.
            var deviceId = (DeviceId ?? string.Empty).Split(';')
                .Select(p => p.Split(':'))
                .Where(p => p.Length == 2)
                .GroupBy(p => p[0].Trim().ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.Last()[1].Trim());
            deviceId.TryGetValue("MFG", out var manufacturer);
            deviceId.TryGetValue("MDL", out var model);

            // Only the first space-separated XAddr is used. With none, xaddr is null and TryCreate
            // leaves uri null.
            var xaddr = XAddrs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            Uri.TryCreate(xaddr, UriKind.Absolute, out var uri);
            // The vendor extension's IPv4Address may carry the web server's port ("host:port").
            var vendorAddress = IPv4Address?.Split(':');
            var ipAddress = vendorAddress?[0]
                            ?? (uri != null && uri.HostNameType != UriHostNameType.Dns ? uri.Host.Trim('[', ']') : null)
                            ?? (Source?.IsIPv4MappedToIPv6 == true ? Source.MapToIPv4() : Source)?.ToString();
            // An IPv6 literal is bracketed so that a port can follow it.
            var host = ipAddress != null && ipAddress.Contains(":") ? "[" + ipAddress + "]" : ipAddress;

            var device = new DiscoveredDevice
            {
                Uuid = EndpointAddress?.Replace("urn:uuid:", string.Empty),
                Manufacturer = manufacturer,
                ModelName = model,
                IpDiscoveryProductId = model,
                DisplayName = model == null ? Hostname : Hostname == null ? model : $"{model} ({Hostname})",
            };
            device.Network.IpAddress = ipAddress;
            device.Network.Address = vendorAddress?.Length == 2 ? IPv4Address : uri == null || uri.IsDefaultPort ? host : $"{host}:{uri.Port}";
            device.Network.DnsHostName = Hostname;
            device.Network.IsOnline = true;
            device.WsdServiceTypes = Types.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => $"{t}={xaddr}").ToList();
            device.WsdExtServiceTypes = (Services ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return device;
        }
    }
}
