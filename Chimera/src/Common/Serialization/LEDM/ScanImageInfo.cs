namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=true)]
    public partial class ScanImageInfo {
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm", DataType="anyURI")]
        public string JobUri;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public JobUuid JobUuid;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string ActualWidth;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string ActualHeight;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string ActualBytesPerLine;
        
        public bool AutoCropApplied;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoCropAppliedSpecified;
        
        public bool AutoExposureApplied;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoExposureAppliedSpecified;
        
        public bool BlankPageDetected;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankPageDetectedSpecified;
        
        public bool ColorDetected;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorDetectedSpecified;
    }
}
