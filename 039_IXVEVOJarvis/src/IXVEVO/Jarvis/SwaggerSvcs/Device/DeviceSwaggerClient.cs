using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.SwaggerSvcs.Device
{
    /// <summary>
    /// Client of the device service: help pages for printers that set-up found.
    /// </summary>
    public class DeviceSwaggerClient : SwaggerClientBase
    {
        public DeviceSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// POST v2/devicehelp/lookup: the help links for the printers.
        /// </summary>
        public Task<SwaggerResponse<Devicehelpres>> DeviceHelpLookupV2Async(string x_api_key, string user_Agent, IEnumerable<Deviceinforeq_inner> body, CancellationToken cancellationToken = default)
        {
            return SendAsync<Devicehelpres>("POST", "v2/devicehelp/lookup", null, body,
                new Dictionary<string, string> { ["x-api-key"] = x_api_key, ["User-Agent"] = user_Agent }, cancellationToken);
        }
    }

    public class Deviceinforeq_inner
    {
        [JsonProperty("deviceUuid")]
        public string DeviceUuid { get; set; }

        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("ssid")]
        public string Ssid { get; set; }
    }

    public class Devicehelpres
    {
        [JsonProperty("links")]
        public ICollection<Devicehelpres_links> Links { get; set; } = new List<Devicehelpres_links>();
    }

    public class Devicehelpres_links
    {
        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
