namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/imaging/con/destinations/2011/07/20")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/imaging/con/destinations/2011/07/20", IsNullable=true)]
    public partial class Destination {
        
        public string DisplayName;
        
        public string Description;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string Application;
        
        public Context Context;
        
        public bool EveryoneCanSee;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EveryoneCanSeeSpecified;
    }
}
