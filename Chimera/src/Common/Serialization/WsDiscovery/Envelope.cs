/*
 * Data classes that XmlSerializer maps to and from SOAP 1.2 messages: the envelope with its
 * WS-Addressing header, the WS-Discovery probe and resolve bodies with their matches, the vendor
 * discovery extension, and the SOAP fault. Types nest by field, so Envelope reaches Header and
 * Body, and a match reaches its endpoint reference, whose Address is an AttributedURI with the URI
 * as text. Elements that no field names are kept as raw XmlElement arrays on the header and on
 * each match, to be read separately.
 */
namespace Chimera.Common.Serialization.WsDiscovery {
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP 1.2 envelope shared by the WS-Discovery, WS-Transfer and scan requests; the header
    /// carries the WS-Addressing fields and the body one request or response.
    /// </summary>
    [XmlRoot(ElementName="Envelope", Namespace="http://www.w3.org/2003/05/soap-envelope", IsNullable=false)]
    [XmlType(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class Envelope {

        /// <summary>
        /// Element names are set explicitly because the fields are lower case; without them
        /// XmlSerializer would look for header and body elements and miss the SOAP ones.
        /// </summary>
        [XmlElement(ElementName="Header")]
        public Header header;

        [XmlElement(ElementName="Body")]
        public Body body;
    }

    [XmlType(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class Header {

        /// <summary>
        /// To, Action and MessageID are plain text in the WS-Addressing namespace, although
        /// Header's own type sits in the SOAP namespace.
        /// </summary>
        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string To;

        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string Action;

        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string MessageID;

        /// <summary>
        /// From and ReplyTo each hold a single Address string, unlike EndpointReferenceType, whose
        /// Address is an AttributedURI.
        /// </summary>
        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public From From;

        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public ReplyTo ReplyTo;

        /// <summary>
        /// Collects every header child that no field above matches, so extra headers are kept as
        /// raw XML rather than dropped on deserialization.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement[] Any;
    }

    [XmlType(AnonymousType=true, Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class From {
        public string Address;
    }

    [XmlType(AnonymousType=true, Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class ReplyTo {
        public string Address;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class EndpointReferenceType {
        /// <summary>
        /// An AttributedURI rather than a string, so the address is typed anyURI and read from the
        /// element's text.
        /// </summary>
        public AttributedURI Address;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class AttributedURI {
        [XmlText(DataType="anyURI")]
        public string Value;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ProbeType {
        /// <summary>
        /// The type names stay one unsplit string; a caller must split them itself.
        /// </summary>
        public string Types;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ProbeMatchesType {
        /// <summary>
        /// Each match is a repeated ProbeMatch element directly under ProbeMatches with no wrapper,
        /// so a reply from several devices fills several entries.
        /// </summary>
        [XmlElement("ProbeMatch")]
        public ProbeMatchType[] ProbeMatch;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ProbeMatchType {
        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType EndpointReference;

        public string Types;

        public string Scopes;

        public string XAddrs;

        /// <summary>
        /// When the element is absent the field keeps its default of 0.
        /// </summary>
        public uint MetadataVersion;

        /// <summary>
        /// Holds the elements after the standard ones, which is where VendorExtension arrives; it
        /// stays raw XML until deserialized on its own.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement[] Any;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ResolveType {
        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType EndpointReference;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ResolveMatchesType {
        /// <summary>
        /// A single match, not an array as in ProbeMatchesType.
        /// </summary>
        public ResolveMatchType ResolveMatch;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ResolveMatchType {
        [XmlElement(Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType EndpointReference;

        public string Types;

        public string Scopes;

        public string XAddrs;

        public uint MetadataVersion;

        [XmlAnyElement()]
        public System.Xml.XmlElement[] Any;
    }

    /// <summary>
    /// The vendor element that follows a probe or resolve match: the device's addresses, its
    /// IEEE 1284 device id, host name and the names of the scan services it offers.
    /// </summary>
    [XmlRoot(Namespace="http://www.hp.com/schemas/imaging/con/discovery/2006/09/19", IsNullable=false)]
    [XmlType(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/discovery/2006/09/19")]
    public class VendorExtension {
        public string IPv4Address;

        /// <summary>
        /// IPv6Addresses is a wrapper element whose IPv6Address children each carry one address as
        /// text.
        /// </summary>
        [XmlArrayItem("IPv6Address", IsNullable=false)]
        public IPv6AddressType[] IPv6Addresses;

        public string DeviceId;

        public string Hostname;

        public string Services;
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/discovery/2006/09/19")]
    public class IPv6AddressType {
        [XmlText()]
        public string Value;
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2004/09/mex")]
    public class Metadata {
    }

    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    public class LocalizedStringType {
        [XmlText()]
        public string Value;
    }

    /// <summary>
    /// SOAP 1.2 fault: the first subcode's value names the scan service's error.
    /// </summary>
    [XmlType(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class SoapFault {
        /// <summary>
        /// Code is repeated as sibling elements; Subcode reuses FaultCode, so codes can nest to any
        /// depth.
        /// </summary>
        [XmlElement("Code")]
        public FaultCode[] Code;
    }

    [XmlType(Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class FaultCode {
        public string Value;

        [XmlElement("Subcode")]
        public FaultCode[] Subcode;
    }
}
