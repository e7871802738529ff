namespace IXVEVO.Roam
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Action
    {
        [System.Runtime.Serialization.EnumMember(Value = @"RELEASE")]
        RELEASE = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"RECOVER")]
        RECOVER = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"UPLOADING_COMPLETE")]
        UPLOADING_COMPLETE = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"CANCEL")]
        CANCEL = 3,
    }
}
