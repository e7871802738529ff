namespace Chimera.Common.Serialization.LEDM {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    [System.Xml.Serialization.XmlRootAttribute("SubunitReference", Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
    public class SubunitReferenceType {
        
        [System.Xml.Serialization.XmlElementAttribute("ConsoleId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("CoverId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("InputChannelId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("InputTrayId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("InterfaceId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("InterpreterId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("MarkerId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("MediaPathId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("OutputTrayId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("ScannerId", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("SubunitId", typeof(int))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public int Item;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType3 ItemElementName;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
    }
}
