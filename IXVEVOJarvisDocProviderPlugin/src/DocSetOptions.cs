/*
 * Holds the docSetId key read from a plugin call's payload.
 */
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class DocSetOptions
    {
        [JsonProperty("docSetId")]
        public string DocSetId { get; set; }
    }
}
