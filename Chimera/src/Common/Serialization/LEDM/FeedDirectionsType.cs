namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("FeedDirection", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=false)]
    public enum FeedDirectionsType {
        
        /// <remarks/>
        LongEdgeFeed,
        
        /// <remarks/>
        ShortEdgeFeed,
    }
}
