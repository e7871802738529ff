namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
    public partial class InputSourceEscl {
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool MustHonor;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MustHonorSpecified;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
}
