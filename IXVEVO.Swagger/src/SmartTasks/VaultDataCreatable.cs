namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class VaultDataCreatable 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("__appdomain", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string __appdomain { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__audience", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> __audience { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__class", Required = Newtonsoft.Json.Required.Always)]
        public string __class { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__item", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object __item { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__tags", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> __tags { get; set; }
    }
}
