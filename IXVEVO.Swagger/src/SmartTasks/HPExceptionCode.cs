namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum HPExceptionCode
    {
        [System.Runtime.Serialization.EnumMember(Value = @"MALFORMED")]
        MALFORMED = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"CLASS_APP_MISMATCH")]
        CLASS_APP_MISMATCH = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"SCHEMA_MISMATCH")]
        SCHEMA_MISMATCH = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"UNAUTHORIZED")]
        UNAUTHORIZED = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"BAD_SCOPE")]
        BAD_SCOPE = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"INSUFFICIENT_SCOPE")]
        INSUFFICIENT_SCOPE = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"NOT_FOUND")]
        NOT_FOUND = 6,

        [System.Runtime.Serialization.EnumMember(Value = @"KEY_NOT_FOUND")]
        KEY_NOT_FOUND = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"GENERIC_ERROR")]
        GENERIC_ERROR = 8,
    }
}
