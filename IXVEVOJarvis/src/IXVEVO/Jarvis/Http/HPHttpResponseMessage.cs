using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace IXVEVO.Jarvis.Http
{
    class HPHttpResponseMessage : IHttpResponseMessage
    {
        public HPHttpResponseMessage(int statusCode, string reasonPhrase, IDictionary<string, string> headers, byte[] body, Uri requestUri)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            Headers = new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase);
            Content = new ByteArrayContent(body ?? new byte[0]);
            if (Headers.TryGetValue("Content-Type", out var contentType))
            {
                ContentTypeHeader = contentType;
                Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            if (Headers.TryGetValue("Location", out var location))
            {
                LocationHeader = requestUri != null && requestUri.IsAbsoluteUri ? new Uri(requestUri, location) : new Uri(location, UriKind.RelativeOrAbsolute);
            }
        }

        public int StatusCode { get; }

        public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode <= 299;

        public string ReasonPhrase { get; }

        public IDictionary<string, string> Headers { get; }

        public Uri LocationHeader { get; }

        public string ContentTypeHeader { get; }

        public System.Net.Http.HttpContent Content { get; }

        public void EnsureSuccessStatusCode()
        {
            if (!IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Response status code does not indicate success: {StatusCode} ({ReasonPhrase}).", null, (System.Net.HttpStatusCode)StatusCode);
            }
        }

        public override string ToString()
        {
            return $"StatusCode: {StatusCode}, ReasonPhrase: '{ReasonPhrase}', Headers: {{{string.Join(", ", Headers.Select(h => h.Key + ": " + h.Value))}}}";
        }

        public void Dispose()
        {
            Content.Dispose();
        }
    }
}
