/*
 * Two REST clients built on SwaggerClientBase: DeviceSwaggerClient posts a list of printers to
 * look up their help links, and PlsSwaggerClient fetches one model's product details. Each call
 * goes through the base SendAsync and rewraps the status, headers and result in this namespace's
 * SwaggerResponse. Each client also overrides CreateException to build this namespace's
 * ApiException. The remaining classes are the JSON shapes, bound to the service's camel-case names
 * by JsonProperty.
 */
using System;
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
        public async Task<SwaggerResponse<Devicehelpres>> DeviceHelpLookupV2Async(string x_api_key, string user_Agent, IEnumerable<Deviceinforeq_inner> body, CancellationToken cancellationToken = default)
        {
            // The API key and user agent come from the caller and are sent as headers on this
            // request only, next to the printer list passed as the body.
            var response = await SendAsync<Devicehelpres>("POST", "v2/devicehelp/lookup", null, body,
                new Dictionary<string, string> { ["x-api-key"] = x_api_key, ["User-Agent"] = user_Agent }, cancellationToken);
            return new SwaggerResponse<Devicehelpres>(response.StatusCode, response.Headers, response.Result);
        }

        protected override IXVEVO.ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }
    }

    /// <summary>
    /// Client of the product line service: a printer model's product details.
    /// </summary>
    public class PlsSwaggerClient : SwaggerClientBase
    {
        public PlsSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// GET v1/productdetails/{modelNumber}
        /// </summary>
        public async Task<SwaggerResponse<ProductDetails>> GetPrinterModelAsync(string modelNumber, CancellationToken cancellationToken = default)
        {
            // The model number is escaped so that it stays one path segment: "AB 12/3" becomes
            // "v1/productdetails/AB%2012%2F3". A null model gives the bare path
            // "v1/productdetails/".
            var response = await SendAsync<ProductDetails>("GET", "v1/productdetails/" + Uri.EscapeDataString(modelNumber ?? string.Empty), cancellationToken: cancellationToken);
            return new SwaggerResponse<ProductDetails>(response.StatusCode, response.Headers, response.Result);
        }

        protected override IXVEVO.ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }
    }

    /// <summary>
    /// This type is distinct from the Authz ApiException of the same name, so a catch on it selects
    /// only the exceptions that these two clients' CreateException builds.
    /// </summary>
    public class ApiException : IXVEVO.ApiException
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
        }
    }

    /// <summary>
    /// Headers map to sequences because an HTTP header may carry several values.
    /// </summary>
    public class SwaggerResponse<TResult> : IXVEVO.SwaggerResponse<TResult>
    {
        public SwaggerResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result)
            : base(statusCode, headers, result)
        {
        }
    }

    public class ProductDetails
    {
        [JsonProperty("productNumber")]
        public string ProductNumber { get; set; }

        [JsonProperty("platformIdentifier")]
        public string PlatformIdentifier { get; set; }
    }

    /// <summary>
    /// One printer entry in the help lookup body.
    /// </summary>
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

    /// <summary>
    /// With the initializer, a response that has no "links" member still gives an empty list rather
    /// than null.
    /// </summary>
    public class Devicehelpres
    {
        [JsonProperty("links")]
        public ICollection<Devicehelpres_links> Links { get; set; } = new List<Devicehelpres_links>();
    }

    /// <summary>
    /// A relation name paired with the address of the help page it names.
    /// </summary>
    public class Devicehelpres_links
    {
        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
