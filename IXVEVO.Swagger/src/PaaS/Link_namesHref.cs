namespace IXVEVO.PaaS
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Link_namesHref
    {
        [System.Runtime.Serialization.EnumMember(Value = @"order_details")]
        Order_details = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"early_setup")]
        Early_setup = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"complete_setup")]
        Complete_setup = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"track_order")]
        Track_order = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"order_status")]
        Order_status = 4,
    }
}
