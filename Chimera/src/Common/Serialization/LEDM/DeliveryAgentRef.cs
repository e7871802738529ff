namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/imaging/con/destinations/2011/07/20")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/imaging/con/destinations/2011/07/20", IsNullable=false)]
    public partial class DeliveryAgentRef {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string Application;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string NotificationURI;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string href;
    }
}
