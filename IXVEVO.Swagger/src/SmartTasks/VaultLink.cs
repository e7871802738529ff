namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class VaultLink 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("rel", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VaultLinkRel Rel { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("uri", Required = Newtonsoft.Json.Required.Always)]
        public string Uri { get; set; }
    }
}
