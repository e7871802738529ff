namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum HintsMethod
    {
        [System.Runtime.Serialization.EnumMember(Value = @"get")]
        Get = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"put")]
        Put = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"patch")]
        Patch = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"post")]
        Post = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"delete")]
        Delete = 4,
    }
}
