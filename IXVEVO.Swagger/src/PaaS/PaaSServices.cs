namespace IXVEVO.PaaS
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Link_namesType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"portal")]
        Portal = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"browser")]
        Browser = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"web_view")]
        Web_view = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"native_add_printer")]
        Native_add_printer = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"web")]
        _Web = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"app")]
        App = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"uri")]
        _Uri = 6,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Hw_type
    {
        [System.Runtime.Serialization.EnumMember(Value = @"printer")]
        PRINTER = 0,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum PaaSObjectStage
    {
        [System.Runtime.Serialization.EnumMember(Value = @"in_fraud_check")]
        In_fraud_check = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"subscription")]
        Subscription = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"received")]
        Received = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"processing")]
        Processing = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"shipped")]
        Shipped = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"delivered")]
        Delivered = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"failed")]
        Failed = 6,
        
        [System.Runtime.Serialization.EnumMember(Value = @"claimed")]
        Claimed = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"order_placed")]
        OrderPlaced = 8,

        [System.Runtime.Serialization.EnumMember(Value = @"order_processing")]
        OrderProcessing = 9,

        [System.Runtime.Serialization.EnumMember(Value = @"order_shipped")]
        OrderShipped = 10,

        [System.Runtime.Serialization.EnumMember(Value = @"order_delivered")]
        OrderDelivered = 11,

        [System.Runtime.Serialization.EnumMember(Value = @"hp_waiting")]
        HP_Waiting = 12,

        [System.Runtime.Serialization.EnumMember(Value = @"cancelled")]
        Cancelled = 13,

        [System.Runtime.Serialization.EnumMember(Value = @"returned")]
        Returned = 14,

        // The names that the usage data of the orders gives the same stages.
        ORDER_PLACED = OrderPlaced,

        DELIVERED = Delivered,
    }
}
