using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class DocData : DocSetOptions
    {
        [JsonProperty("docId")]
        public string DocId { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
