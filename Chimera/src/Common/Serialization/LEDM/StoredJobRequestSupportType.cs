namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public partial class StoredJobRequestSupportType {
        
        public int MaxStoredJobRequests;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxStoredJobRequestsSpecified;
        
        public int TimeoutInSeconds;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeoutInSecondsSpecified;
    }
}
