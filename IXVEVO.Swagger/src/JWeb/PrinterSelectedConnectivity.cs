namespace IXVEVO.JWeb
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum PrinterSelectedConnectivity
    {
        [System.Runtime.Serialization.EnumMember(Value = @"network")]
        Network = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"remote")]
        Remote = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"usb")]
        Usb = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        Unknown = 3,
    }
}
