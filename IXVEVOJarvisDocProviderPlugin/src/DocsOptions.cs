/*
 * Adds a docIds list to the doc-set payload; validation rejects a null or empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class DocsOptions : DocSetOptions
    {
        [JsonProperty("docIds")]
        public List<string> DocIds { get; set; }
    }
}
