namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class VaultDataReadableCollection 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("__items", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<VaultDataReadable> __items { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__links", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<VaultLink> __links { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__partial", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> __partial { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("__version", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string __version { get; set; }
    }
}
