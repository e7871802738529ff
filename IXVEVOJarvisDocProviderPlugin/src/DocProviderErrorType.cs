/*
 * Lists the error kinds sent to the JS side, each tagged with the lower-camel string used on the
 * wire.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public enum DocProviderErrorType
    {
        [Description("docNotFound")]
        [JsonProperty("docNotFound")]
        DocNotFound,
        [Description("docSetNotFound")]
        [JsonProperty("docSetNotFound")]
        DocSetNotFound
    }
}
