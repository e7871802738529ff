namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("ScannerStatus", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=true)]
    public partial class ScannerStatusType {
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string Version;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public ObjectStateWKV State;
        
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        [System.Xml.Serialization.XmlArrayItemAttribute("StateReason", IsNullable=false)]
        public string[] StateReasons;
        
        public string AdfState;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("JobInfo", IsNullable=false)]
        public ScanJobInfoType[] Jobs;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public partial class ScanJobInfoType {
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm", DataType="anyURI")]
        public string JobUri;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public JobUuid JobUuid;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Age;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public int ImagesCompleted;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public ImagesToTransfer ImagesToTransfer;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string TransferRetryCount;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string TotalRetryCount;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public JobState JobState;
        
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        [System.Xml.Serialization.XmlArrayItemAttribute("JobStateReason", IsNullable=false)]
        public string[] JobStateReasons;
    }
}
