/*
 * Defines the JSON messages exchanged with the DeviceHttpProxy plugin: a request with optional
 * body, headers, timeout and cache policy, the printer's response, and an error record. Every
 * property has an explicit JsonProperty name, and the enums use StringEnumConverter, so they
 * travel as member names such as "POST" or "DeviceOffline", not as numbers. Nullable request
 * fields keep an omitted value as null instead of a default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXVEVO.JWeb
{
    /// <summary>
    /// What a page asks the DeviceHttpProxy plugin to send to the selected printer, and what comes
    /// back; the page writes and reads them as JSON with camel-case names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MethodType
    {
        /// <summary>
        /// Members are matched by name in JSON, so renaming one breaks pages that send the old
        /// name.
        /// </summary>
        GET,
        POST,
        PUT,
        DELETE,
        PATCH
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CacheStrategyType
    {
        DoNotCache,
        CacheData
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceHttpProxyPluginErrorType
    {
        Unknown,
        InvalidArgument,
        DeviceOffline,
        Timeout,
        Cancelled,
        ServerResponse
    }

    public class HttpRequestBody
    {
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// Nullable, so an omitted flag reads as null rather than false.
        /// </summary>
        [JsonProperty("isBase64Encoded")]
        public bool? IsBase64Encoded { get; set; }
    }

    public class HttpRequest
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// Nullable here so a missing method reads as null; HttpResponse.Method is not nullable and
        /// reads as GET, the zero member, when absent.
        /// </summary>
        [JsonProperty("method")]
        public MethodType? Method { get; set; }

        /// <summary>The address on the printer, relative to it.</summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("headers")]
        public IDictionary<string, string> Headers { get; set; }

        [JsonProperty("body")]
        public HttpRequestBody Body { get; set; }

        /// <summary>Seconds.</summary>
        [JsonProperty("timeout")]
        public int? Timeout { get; set; }

        [JsonProperty("allowUserInteraction")]
        public bool? AllowUserInteraction { get; set; }
    }

    /// <summary>Names the device a call is for, by its session id.</summary>
    public class HttpDevice
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
    }

    public class HttpRequestWithCacheStrategy
    {
        [JsonProperty("request")]
        public HttpRequest Request { get; set; }

        [JsonProperty("cacheStrategy")]
        public CacheStrategyType? CacheStrategy { get; set; }

        /// <summary>
        /// Null when omitted; CacheStrategy is likewise null when not sent.
        /// </summary>
        [JsonProperty("maxAgeInSeconds")]
        public int? MaxAgeInSeconds { get; set; }
    }

    public class HttpResponseBody
    {
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }

    public class HttpResponse
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("method")]
        public MethodType Method { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Reads as 0 when the field is absent.
        /// </summary>
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("headers")]
        public IDictionary<string, string> Headers { get; set; }

        [JsonProperty("body")]
        public HttpResponseBody Body { get; set; }

        /// <summary>Further values of the answer, written beside the others.</summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; }
    }

    public class DeviceHttpProxyPluginError
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// Not nullable: an absent errorType reads as Unknown, the zero member, and a name outside
        /// the enum makes StringEnumConverter fail the read.
        /// </summary>
        [JsonProperty("errorType")]
        public DeviceHttpProxyPluginErrorType ErrorType { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
