namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    [System.Xml.Serialization.XmlRootAttribute("DocumentState", Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
    public enum DocumentStateWKV {
        
        /// <remarks/>
        Aborted,
        
        /// <remarks/>
        Canceled,
        
        /// <remarks/>
        Completed,
        
        /// <remarks/>
        Pending,
        
        /// <remarks/>
        Processing,
    }
}
