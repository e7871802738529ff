namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum CaptureConfigContent
    {
        [System.Runtime.Serialization.EnumMember(Value = @"mixed")]
        Mixed = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"text")]
        Text = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"photo")]
        Photo = 2,
 
        [System.Runtime.Serialization.EnumMember(Value = @"glossy")]
        Glossy = 3,
    }
}
