namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public partial class eSCLConfigCap {
        
        [System.Xml.Serialization.XmlArrayItemAttribute("State", IsNullable=false)]
        public StateType[] StateSupport;
    }
}
