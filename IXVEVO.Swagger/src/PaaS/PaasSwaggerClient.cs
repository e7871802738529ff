namespace IXVEVO.PaaS
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.Http;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Client of the printer-as-a-service orders: the signed-in user's orders and where each stands.
    /// </summary>
    public class PaasSwaggerClient : SwaggerClientBase
    {
        public PaasSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// GET v1/paas
        /// </summary>
        public Task<SwaggerResponse<ICollection<PaaSObject>>> GetPaaSAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<ICollection<PaaSObject>>("GET", "v1/paas", cancellationToken: cancellationToken);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PaaSObject
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("product_number")]
        public string Product_number { get; set; }

        [JsonProperty("model_name")]
        public string Model_name { get; set; }

        [JsonProperty("stage")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PaaSObjectStage Stage { get; set; }

        [JsonProperty("stage_icon_url")]
        public ICollection<string> Stage_icon_url { get; set; }

        [JsonProperty("date_of_purchase")]
        public string Date_of_purchase { get; set; }

        [JsonProperty("shipping_date")]
        public string Shipping_date { get; set; }

        [JsonProperty("hw_type", ItemConverterType = typeof(StringEnumConverter))]
        public ICollection<Hw_type> Hw_type { get; set; }

        [JsonProperty("image")]
        public ICollection<string> Image { get; set; }

        [JsonProperty("link_names")]
        public ICollection<Link_names> Link_names { get; set; } = new List<Link_names>();
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Link_names
    {
        [JsonProperty("href")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Link_namesHref Link_namesHref { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Link_namesType Type { get; set; }

        [JsonProperty("action_url")]
        public string Action_url { get; set; }
    }
}
