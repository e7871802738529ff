namespace IXVEVO.MosaicService
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum PrinterFeatureItemFeatureName
    {
        [System.Runtime.Serialization.EnumMember(Value = @"SmartTasks")]
        SmartTasks = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"OCR")]
        Ocr = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"SoftFax")]
        SoftFax = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"DigitalCopy")]
        DigitalCopy = 3,
    }
}
