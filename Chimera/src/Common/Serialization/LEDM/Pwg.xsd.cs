namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    [System.Xml.Serialization.XmlRootAttribute("State", Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
    public enum ObjectStateWKV {
        
        Other,
        
        Unknown,
        
        Idle,
        
        Processing,
        
        Stopped,
        
        Testing,
        
        Down,
    }
}
