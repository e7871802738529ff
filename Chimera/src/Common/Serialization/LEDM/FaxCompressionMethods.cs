namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    [System.Xml.Serialization.XmlRootAttribute("FaxCompressionMethod", Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13", IsNullable=false)]
    public enum FaxCompressionMethods {
        
        /// <remarks/>
        jbig,
        
        /// <remarks/>
        mh,
        
        /// <remarks/>
        mmr,
        
        /// <remarks/>
        mr,
        
        /// <remarks/>
        none,

        /// <remarks/>
        zip,
    }
}
