namespace IXVEVO.Roam
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum JobSides
    {
        [System.Runtime.Serialization.EnumMember(Value = @"one-sided")]
        OneSided = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"two-sided-long-edge")]
        TwoSidedLongEdge = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"two-sided-short-edge")]
        TwoSidedShortEdge = 2,
    }
}

namespace IXVEVO.Roam
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum JobStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"PREPARING")]
        PREPARING = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"READY")]
        READY = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"PRINTING")]
        PRINTING = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"PRINTINGSTOPPED")]
        PRINTINGSTOPPED = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"COMPLETE")]
        COMPLETE = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"ERROR")]
        ERROR = 5,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CANCELED")]
        CANCELED = 6,
    }
}

namespace IXVEVO.Roam
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Schema3Sides
    {
        [System.Runtime.Serialization.EnumMember(Value = @"one-sided")]
        OneSided = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"two-sided-long-edge")]
        TwoSidedLongEdge = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"two-sided-short-edge")]
        TwoSidedShortEdge = 2,
    }
}

namespace IXVEVO.Roam
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Schema3Status
    {
        [System.Runtime.Serialization.EnumMember(Value = @"PREPARING")]
        PREPARING = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"READY")]
        READY = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"PRINTING")]
        PRINTING = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"PRINTINGSTOPPED")]
        PRINTINGSTOPPED = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"COMPLETE")]
        COMPLETE = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"ERROR")]
        ERROR = 5,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CANCELED")]
        CANCELED = 6,
    }
}
