using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.Http
{
    public interface IHttpResponseMessage : IDisposable
    {
        int StatusCode { get; }

        bool IsSuccessStatusCode { get; }

        string ReasonPhrase { get; }

        /// <summary>
        /// Response and content headers by name (several values of one header joined by ", ").
        /// </summary>
        IDictionary<string, string> Headers { get; }

        Uri LocationHeader { get; }

        string ContentTypeHeader { get; }

        System.Net.Http.HttpContent Content { get; }

        /// <summary>
        /// Why the request failed before any answer came; null for a response that arrived.
        /// </summary>
        Exception LastError => null;

        /// <summary>
        /// Throws HttpRequestException when the status is not a success.
        /// </summary>
        void EnsureSuccessStatusCode();
    }
}
