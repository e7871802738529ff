namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProductConfigDyn", Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16")]
    [System.Xml.Serialization.XmlRootAttribute("ProductConfigDyn", Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16", IsNullable=false)]
    public class ProductConfigDyn1 {
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public Version Version;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05")]
        public ProductInformation ProductInformation;

        public ProductSettings1 ProductSettings;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05")]
        public Memory Memory;

        [System.Xml.Serialization.XmlArrayAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05")]
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Address[] EmailAlerts;
    }
}
