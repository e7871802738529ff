namespace Chimera.Common.Serialization.LEDM {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public partial class FloatCounter {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PEID;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public float Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public partial class AutoOnTimeAndDaySetting {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="time")]
        public System.DateTime AutoOnTimeValue;
        
        [System.Xml.Serialization.XmlElementAttribute("DaysOfWeek")]
        public DaysOfWeek[] DaysOfWeek;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public partial class ScheduledOn {
        
        public EnableDisable AutoOnTimeSetting;
        
        [System.Xml.Serialization.XmlElementAttribute("AutoOnTimeAndDaySetting")]
        public AutoOnTimeAndDaySetting[] AutoOnTimeAndDaySetting;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public partial class AutoOffTimeAndDaySetting {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="time")]
        public System.DateTime AutoOffTimeValue;
        
        [System.Xml.Serialization.XmlElementAttribute("DaysOfWeek")]
        public DaysOfWeek[] DaysOfWeek;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public partial class ScheduledOff {
        
        public EnableDisable AutoOffTimeSetting;
        
        [System.Xml.Serialization.XmlElementAttribute("AutoOffTimeAndDaySetting")]
        public AutoOffTimeAndDaySetting[] AutoOffTimeAndDaySetting;
        
        public bool Deferred;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeferredSpecified;
    }
}
