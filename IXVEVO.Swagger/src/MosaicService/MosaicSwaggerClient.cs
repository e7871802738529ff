/*
 * Client of the feature service on SwaggerClientBase, with the JSON models of its replies. Both
 * calls are GETs whose arguments go as query values; the service name enum is turned into its wire
 * string before it becomes a path segment. Feature names in replies are parsed as enums by
 * StringEnumConverter, while ServiceFeature keeps any unmapped JSON members so nothing is lost on
 * a round trip.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace IXVEVO.MosaicService
{
    /// <summary>
    /// Client of the feature service: which features a service offers, and which ones printer
    /// models support.
    /// </summary>
    public class MosaicSwaggerClient : SwaggerClientBase
    {
        public MosaicSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// GET v1/services/{serviceName}/features
        /// </summary>
        public Task<SwaggerResponse<ICollection<ServiceFeature>>> ServiceFeaturesAsync(ServiceName serviceName, string locale, string clientId, CancellationToken cancellationToken = default)
        {
            // With StringEnumConverter an enum serializes to a JSON string of its EnumMember
            // value, "\"SmartTasks\""; Trim('"') drops the quotes so the path reads
            // v1/services/SmartTasks/features. Without the converter the number 0 would be
            // written.
            var name = JsonConvert.SerializeObject(serviceName, new StringEnumConverter()).Trim('"');
            return SendAsync<ICollection<ServiceFeature>>("GET", $"v1/services/{System.Uri.EscapeDataString(name)}/features",
                new Dictionary<string, object> { ["locale"] = locale, ["clientId"] = clientId }, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// GET v1/printers/features?models=a,b
        /// </summary>
        public Task<SwaggerResponse<ICollection<PrinterFeature>>> PrinterFeaturesAsync(IEnumerable<string> models, string locale, string clientId, CancellationToken cancellationToken = default)
        {
            // models goes as one query value holding the whole sequence; the a,b form depends on
            // how SendAsync writes a sequence.
            return SendAsync<ICollection<PrinterFeature>>("GET", "v1/printers/features",
                new Dictionary<string, object> { ["models"] = models, ["locale"] = locale, ["clientId"] = clientId }, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Failures from this client surface as IXVEVO.MosaicService.ApiException.
        /// </summary>
        protected override IXVEVO.ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }
    }

    public class ApiException : IXVEVO.ApiException
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
        }
    }

    /// <summary>
    /// Reads and writes the enum as the string "SmartTasks" rather than 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServiceName
    {
        [System.Runtime.Serialization.EnumMember(Value = @"SmartTasks")]
        SmartTasks = 0,
    }

    public class ServiceFeature
    {
        [JsonProperty("featureName")]
        public string FeatureName { get; set; }

        /// <summary>
        /// Every member other than featureName lands here, so writing the object back keeps them.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalProperties { get; set; }
    }

    public class PrinterFeature
    {
        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// Starts as an empty list, so a reply without a features member leaves an empty collection
        /// rather than null.
        /// </summary>
        [JsonProperty("features")]
        public ICollection<PrinterFeatureItem> Features { get; set; } = new List<PrinterFeatureItem>();
    }

    public class PrinterFeatureItem
    {
        /// <summary>
        /// Parsed from its string name; a name that PrinterFeatureItemFeatureName lacks makes
        /// deserialization throw.
        /// </summary>
        [JsonProperty("featureName")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PrinterFeatureItemFeatureName FeatureName { get; set; }
    }
}
