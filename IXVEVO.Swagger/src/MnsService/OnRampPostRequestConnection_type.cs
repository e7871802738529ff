namespace IXVEVO.MnsService
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum OnRampPostRequestConnection_type
    {
        [System.Runtime.Serialization.EnumMember(Value = @"no_printer")]
        No_printer = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"offline_printer")]
        Offline_printer = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"remote_printer")]
        Remote_printer = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"usb_printer")]
        Usb_printer = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"local_network_printer")]
        Local_network_printer = 4,
    }
}
