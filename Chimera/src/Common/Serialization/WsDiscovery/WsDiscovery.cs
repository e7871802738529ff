namespace Chimera.Common.Serialization.WsDiscovery {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [System.Xml.Serialization.XmlRootAttribute("ThisModel", Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable=false)]
    public class ThisModelType {
        
        [System.Xml.Serialization.XmlElementAttribute("Manufacturer")]
        public LocalizedStringType[] Manufacturer;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string ManufacturerUrl;
        
        [System.Xml.Serialization.XmlElementAttribute("ModelName")]
        public LocalizedStringType[] ModelName;
        
        public string ModelNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string ModelUrl;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string PresentationUrl;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [System.Xml.Serialization.XmlRootAttribute("ThisDevice", Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable=false)]
    public class ThisDeviceType {
        
        [System.Xml.Serialization.XmlElementAttribute("FriendlyName")]
        public LocalizedStringType[] FriendlyName;
        
        public string FirmwareVersion;
        
        public string SerialNumber;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [System.Xml.Serialization.XmlRootAttribute("Hosted", Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable=false)]
    public class HostServiceType {
        
        [System.Xml.Serialization.XmlElementAttribute("EndpointReference", Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType[] EndpointReference;
        
        public string Types;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string ServiceId;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [System.Xml.Serialization.XmlRootAttribute("Profile", Namespace="http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable=false)]
    public class AssertionType {
    }
}

namespace Chimera.Common.Serialization.WsDiscovery {
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.XmlRootAttribute(ElementName="Body", Namespace="http://www.w3.org/2003/05/soap-envelope", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class Body {
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Fault", Namespace="http://www.w3.org/2003/05/soap-envelope", IsNullable=false)]
        public SoapFault SoapFault;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.CreateScanJobRequest CreateScanJobRequest;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.CreateScanJobResponseType CreateScanJobResponseType;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.CancelJobRequest CancelJobRequest;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.CancelRequestResponseType CancelRequestResponseType;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.GetScannerElements GetScannerElements;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.ScanElements ScanElements;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
        public Chimera.Common.Serialization.SoapScan.RetrieveImageRequest RetrieveImageRequest;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="GetScannerElementsRequest", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.GetScannerElementsRequestType WSGetScannerElementsRequestType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="GetScannerElementsResponse", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.GetScannerElementsResponseType WSGetScannerElementsResponseType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ValidateScanTicketRequest", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.ValidateScanTicketRequestType WSValidateScanTicketRequestType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ValidateScanTicketResponse", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.ValidateScanTicketResponseType WSValidateScanTicketResponseType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CreateScanJobRequest", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.CreateScanJobRequestType WSCreateScanJobRequestType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CreateScanJobResponse", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.CreateScanJobResponseType WSCreateScanJobResponseType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CancelJobRequest", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.CancelJobRequestType WSCancelJobRequestType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CancelJobResponse", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.CancelJobResponseType WSCancelJobResponseType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="RetrieveImageRequest", Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan", IsNullable=false)]
        public Chimera.Common.Serialization.WdpScan.RetrieveImageRequestType WSRetrieveImageRequestType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Probe", Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery", IsNullable=false)]
        public ProbeType ProbeType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProbeMatches", Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery", IsNullable=false)]
        public ProbeMatchesType ProbeMatchesType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Resolve", Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery", IsNullable=false)]
        public ResolveType ResolveType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ResolveMatches", Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery", IsNullable=false)]
        public ResolveMatchesType ResolveMatchesType;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Metadata", Namespace="http://schemas.xmlsoap.org/ws/2004/09/mex", IsNullable=false)]
        public Metadata MetadataType;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] any;
    }
}
