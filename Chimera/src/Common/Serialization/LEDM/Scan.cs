namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ColorSpace", Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute("ColorSpace", Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum ColorSpace1 {
        
        /// <remarks/>
        K,
        
        /// <remarks/>
        Gray,
        
        /// <remarks/>
        Color,
        
        /// <remarks/>
        Cyborg,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum ColorType {
        
        /// <remarks/>
        K1,
        
        /// <remarks/>
        Gray8,
        
        /// <remarks/>
        Gray16,
        
        /// <remarks/>
        Color8,
        
        /// <remarks/>
        Color16,
        
        /// <remarks/>
        Cyborg8,
        
        /// <remarks/>
        Cyborg16,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum ContentType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute(Name="")]
        Unknown,
        
        /// <remarks/>
        Photo,
        
        /// <remarks/>
        Document,
    }
}
