using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    /// <summary>
    /// Plugin model that identifies one existing doc within a doc set.
    /// </summary>
    public class DocInDocSetOptions : DocSetOptions
    {
        /// <summary>
        /// DocId in the existing DocSet
        /// </summary>
        [JsonProperty("docId")]
        public string DocId { get; set; }
    }
}
