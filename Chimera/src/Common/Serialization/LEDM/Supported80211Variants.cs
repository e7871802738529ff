namespace Chimera.Common.Serialization.LEDM {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("Supported802.11Variants", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    [System.Xml.Serialization.XmlRootAttribute("EssProtocol", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26", IsNullable=false)]
    public class Supported80211Variants {
        
        [System.Xml.Serialization.XmlElementAttribute("IEEE802.11Variant")]
        public IEEE80211Variants[] IEEE80211Variant;
    }
}
