using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class DocInDocSetOptions : DocSetOptions
    {
        [JsonProperty("docId")]
        public string DocId { get; set; }
    }
}
