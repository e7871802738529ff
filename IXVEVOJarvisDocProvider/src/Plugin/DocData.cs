using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    /// <summary>
    /// Plugin model for a doc with its content, addressed within a doc set.
    /// </summary>
    public class DocData : DocSetOptions
    {
        /// <summary>
        /// Id of the doc in the current DocSet.
        /// </summary>
        [JsonProperty("docId")]
        public string DocId { get; set; }

        /// <summary>
        /// Base64 encoded doc data
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
