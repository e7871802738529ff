/*
 * Sends one GET request to the consents service and reads the answer into ConsentsUrls. The query
 * values, the Authorization header and the cancellation token go to SwaggerClientBase.SendAsync,
 * and the JSON keys map onto the properties by their JsonProperty names. Platform is written in
 * JSON as its EnumMember strings.
 */
namespace IXVEVO.SwaggerServices
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.Http;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Client of the consents service: the addresses of the consent pages that an app instance
    /// shows, and whether to show them.
    /// </summary>
    public class ConsentsSwaggerClient : SwaggerClientBase
    {
        /// <summary>
        /// Unlike clients built from the provider alone, this one is given its base address by the
        /// caller, and the relative path "v1/consents/urls" is sent against it.
        /// </summary>
        public ConsentsSwaggerClient(string baseUrl, IHttpProvider httpProvider) : base(httpProvider)
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// GET v1/consents/urls; authorization is the whole Authorization header value.
        /// </summary>
        public Task<SwaggerResponse<ConsentsUrls>> GetConsentsUrlsAsync(string authorization, string appInstanceId, Platform platform, bool freshInstall,
            string language, string country, bool useCountry, CancellationToken cancellationToken = default)
        {
            // The country is sent only when useCountry is true; with useCountry false, any country
            // passed in becomes null. A null or empty authorization is put in the header map as
            // null, not as an empty string.
            return SendAsync<ConsentsUrls>("GET", "v1/consents/urls",
                new Dictionary<string, object>
                {
                    ["appInstanceId"] = appInstanceId,
                    ["platform"] = platform,
                    ["freshInstall"] = freshInstall,
                    ["language"] = language,
                    ["country"] = useCountry ? country : null
                },
                null,
                new Dictionary<string, string> { ["Authorization"] = string.IsNullOrEmpty(authorization) ? null : authorization },
                cancellationToken);
        }
    }

    /// <summary>
    /// With StringEnumConverter, the EnumMember values are written and read, so App is "app" and
    /// IOs is "ios" in JSON rather than 0 or 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Platform
    {
        [System.Runtime.Serialization.EnumMember(Value = @"app")]
        App = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"ios")]
        IOs = 1,
    }

    public class ConsentsUrls
    {
        /// <summary>
        /// This is nullable, so an answer without "showConsents" leaves it null, which is not the
        /// same as false.
        /// </summary>
        [JsonProperty("showConsents")]
        public bool? ShowConsents { get; set; }

        [JsonProperty("userConsentUrl")]
        public string UserConsentUrl { get; set; }

        [JsonProperty("userConsentUpdateUrl")]
        public string UserConsentUpdateUrl { get; set; }

        [JsonProperty("printerConsentUrl")]
        public string PrinterConsentUrl { get; set; }

        [JsonProperty("printerConsentUpdateUrl")]
        public string PrinterConsentUpdateUrl { get; set; }
    }
}
