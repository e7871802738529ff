/*
 * Builds each call's address from BaseUrl, the path and the query values, puts the call's own
 * headers onto the provider's default headers for the length of one request, and sends the body
 * through the shared IHttpProvider. A success body is read either as text or straight from the
 * stream and mapped with Json.NET. A failed status is turned into an exception by CreateException,
 * which subclasses override. Because the per-call headers are written into the provider's
 * DefaultRequestHeaders, every request that shares the same provider during the call sees them as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// What the clients of the cloud services share: calls go through the IHttpProvider to paths
    /// under BaseUrl, bodies are JSON both ways (a body that is already IHttpContent, such as an
    /// uploaded file, goes as it is), and an answer that is not a success becomes an ApiException
    /// (the client's own kind, from CreateException).
    /// </summary>
    public abstract class SwaggerClientBase
    {
        /// <summary>
        /// Ignore drops null properties when a body is written and leaves the target's value
        /// unchanged when a JSON null is read, for request bodies, responses and enum query values
        /// alike.
        /// </summary>
        protected static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        protected SwaggerClientBase(IHttpProvider httpProvider)
        {
            // A null provider fails here, so Client is never null afterwards.
            Client = httpProvider ?? throw new ArgumentNullException(nameof(httpProvider));
        }

        public IHttpProvider Client { get; }

        /// <summary>
        /// A null BaseUrl counts as empty, which leaves only the path; such an address is relative
        /// and goes to the host the provider was initialized with.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// Reads and writes the provider's own timeout, so the value is shared with anything else
        /// that sends through the same provider.
        /// </summary>
        public TimeSpan Timeout
        {
            get => Client.Timeout;
            set => Client.Timeout = value;
        }

        /// <summary>
        /// Read a success body as text before mapping it; otherwise it is mapped as it streams in.
        /// </summary>
        public bool ReadResponseAsString { get; set; }

        /// <summary>
        /// Sends the call and maps a success body to TResult (the default when there is none).
        /// </summary>
        protected async Task<SwaggerResponse<TResult>> SendAsync<TResult>(string method, string path, IDictionary<string, object> query = null,
            object body = null, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            // Exactly one slash joins the two parts, whatever either side has; BaseUrl "api/v1/"
            // with path "/jobs" gives "api/v1/jobs".
            var url = (BaseUrl ?? string.Empty).TrimEnd('/') + "/" + path.TrimStart('/');
            // Null values are left out, and the keys and values are percent-escaped; { ids: [1,
            // 2], force: true, skip: null } becomes "ids=1%2C2&force=true", because the comma from
            // ToText is escaped too.
            var parameters = query?.Where(q => q.Value != null)
                .Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(ToText(q.Value))).ToList();
            if (parameters != null && parameters.Count > 0)
            {
                url += "?" + string.Join("&", parameters);
            }
            // The call's own headers go with this call only; the provider's own come back after it.
            var kept = new Dictionary<string, string>();
            foreach (var header in headers?.Where(h => h.Value != null) ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                // Records the value the provider had before this call, or null when it had none,
                // so the finally block can restore it; a header with a null value is never applied
                // and never recorded.
                kept[header.Key] = Client.DefaultRequestHeaders.TryGetValue(header.Key, out var previous) ? previous : null;
                Client.AddDefaultRequestHeader(header.Key, header.Value);
            }
            try
            {
                return await SendRequestAsync<TResult>(method, url, body, cancellationToken);
            }
            finally
            {
                foreach (var header in kept)
                {
                    if (header.Value == null)
                    {
                        Client.DefaultRequestHeaders.Remove(header.Key);
                    }
                    else
                    {
                        Client.AddDefaultRequestHeader(header.Key, header.Value);
                    }
                }
            }
        }

        async Task<SwaggerResponse<TResult>> SendRequestAsync<TResult>(string method, string url, object body, CancellationToken cancellationToken)
        {
            // A body that is already content, such as a file upload, is sent as it is; any other
            // non-null object becomes JSON text.
            var content = body as IHttpContent;
            if (body != null && content == null)
            {
                content = Client.CreateContent(JsonConvert.SerializeObject(body, JsonSettings));
                content.ContentTypeHeader = "application/json";
            }
            // RelativeOrAbsolute accepts both forms, so a relative url is resolved by the provider
            // against its initialized host.
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            // Disposing here also disposes content the caller passed in, so a body must not be
            // reused after the call; a null body is allowed by the using statement.
            using (content)
            using (var response = method == "GET" ? await Client.GetAsync(uri, cancellationToken)
                : method == "POST" ? await Client.PostAsync(uri, content ?? Client.CreateContent(string.Empty), cancellationToken)
                : method == "PUT" ? await Client.PutAsync(uri, content ?? Client.CreateContent(string.Empty), cancellationToken)
                : method == "PATCH" ? await Client.PatchAsync(uri, content ?? Client.CreateContent(string.Empty), cancellationToken)
                : await Client.DeleteAsync(uri, cancellationToken))
            {
                // Each header value becomes a one-item sequence, so a header with several values
                // stays as the one comma-joined string the provider produced.
                var responseHeaders = response.Headers.ToDictionary(h => h.Key, h => (IEnumerable<string>)new[] { h.Value });
                if (!response.IsSuccessStatusCode)
                {
                    var error = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
                    // The error body and a case-insensitive copy of the headers go into the
                    // exception; LastError is null for a response that actually arrived.
                    throw CreateException($"The HTTP status code of the response was not expected ({response.StatusCode}).", response.StatusCode, error,
                        new Dictionary<string, string>(response.Headers, StringComparer.OrdinalIgnoreCase), response.LastError);
                }
                var result = default(TResult);
                if (response.Content != null && ReadResponseAsString)
                {
                    var text = await response.Content.ReadAsStringAsync();
                    // Blank or whitespace-only text yields the default of TResult without calling
                    // the deserializer.
                    result = string.IsNullOrWhiteSpace(text) ? default(TResult) : JsonConvert.DeserializeObject<TResult>(text, JsonSettings);
                }
                else if (response.Content != null)
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(await response.Content.ReadAsStreamAsync())))
                    {
                        result = JsonSerializer.Create(JsonSettings).Deserialize<TResult>(reader);
                    }
                }
                return new SwaggerResponse<TResult>(response.StatusCode, responseHeaders, result);
            }
        }

        /// <summary>
        /// Subclasses return their own ApiException type here; every failed status from
        /// SendRequestAsync passes through this method.
        /// </summary>
        protected virtual ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }

        /// <summary>
        /// Turns a query value into text using invariant culture, so 1.5 is written as "1.5"
        /// whatever the device's locale.
        /// </summary>
        static string ToText(object value)
        {
            if (value is bool b)
            {
                // Lower-case text is used here, because Convert.ToString would give "True" or
                // "False".
                return b ? "true" : "false";
            }
            if (value is Enum)
            {
                // Uses Json.NET's form, which is the number unless the enum type carries a string
                // converter; in that case it is the name, with its quotes trimmed off.
                return JsonConvert.SerializeObject(value, JsonSettings).Trim('"');
            }
            // Strings are enumerable over their chars, so they are excluded here; other sequences
            // are joined with commas and each item goes through ToText again, so [true, 2] becomes
            // "true,2".
            if (value is System.Collections.IEnumerable list && !(value is string))
            {
                return string.Join(",", list.Cast<object>().Select(ToText));
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
