namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public partial class JobSourceInfo {
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public JobUuid JobUuid;
        
        public string UserName;
        
        public string UserDomain;
        
        public string AuthenticationToken;
        
        public string MachineName;
        
        public string Application;
        
        public string AppFileName;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public KeyValuePair1[] KeyValuePairs;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="KeyValuePair", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public partial class KeyValuePair1 {
        
        public string Key;
        
        public string Value;
    }
}
