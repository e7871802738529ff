namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("MediaType", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=false)]
    public enum MediaTypeType {
        
        White,
        
        Photo,
        
        Blueprint,
        
        OldRecycled,
        
        Translucent,
        
        [System.Xml.Serialization.XmlEnumAttribute("Object-3D")]
        Object3D,
    }
}
