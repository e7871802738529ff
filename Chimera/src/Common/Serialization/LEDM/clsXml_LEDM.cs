namespace Chimera.Common.Serialization.LEDM {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/faxconfigdyn/2009/03/03")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/faxconfigdyn/2009/03/03", IsNullable=false)]
    public class ReceiveSettings {
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public ReceiveAnswerMode ReceiveAnswerMode;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveAnswerModeSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public ReceiveFaxTelRingTime ReceiveFaxTelRingTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveFaxTelRingTimeSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", DataType="nonNegativeInteger")]
        public string FaxRingsToAnswer;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public ReceiveDistinctiveRing ReceiveDistinctiveRing;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveDistinctiveRingSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public string FaxForwardingNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public Plex FaxOutputPlex;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FaxOutputPlexSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public EnableDisable ReceiveAllowReprint;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveAllowReprintSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public EnableDisable ReceiveBlockJunkFaxes;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveBlockJunkFaxesSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public EnableDisable DetectDialTone;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DetectDialToneSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public EnableDisable FitToPage;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FitToPageSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public EnableDisable ReceivePrivateReceive;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceivePrivateReceiveSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public EnableDisable StampReceivedFax;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StampReceivedFaxSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public EnableDisable ReceivePrintCheckMedia;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceivePrintCheckMediaSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public ReceiveMediaSize ReceiveMediaSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveMediaSizeSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public string FaxPrintMode;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public ReceiveForward ReceiveForward;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveForwardSpecified;
        
        public ForwardScheduleSettings ForwardScheduleSettings;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public EnableDisable ReceiveColorFaxes;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReceiveColorFaxesSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
        public InputBin DefaultTray;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultTraySpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27", IsNullable=false)]
    public class ResourceNode {
        
        public ResourceLink ResourceLink;
        
        public System.Xml.XmlElement ResourceType;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Method[] Methods;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("IanaType", DataType="token", IsNullable=false)]
        public string[] IanaTypes;
        
        public XmlElement XmlElement;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/2007/09/21", IsNullable=false)]
        public Privacy[] PrivacySupported;
        
        public ResourceMap ResourceMap;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/jobs/2009/04/30")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/jobs/2009/04/30", IsNullable=true)]
    public class Job {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string JobUrl;
        
        public JobJobCategory JobCategory;
        
        public JobJobState JobState;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="NMTOKEN")]
        public string JobStateUpdate;
        
        public decimal JobPercentageComplete;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobPercentageCompleteSpecified;
        
        public JobSources JobSource;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobSourceSpecified;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
    }
}
