using System;
using System.Collections.Generic;
using System.Net.Http;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// A response standing for a request that failed before any answer came: no success, no
    /// content, the error's message as the reason.
    /// </summary>
    public class HPHttpResponseMessageFacade : IHttpResponseMessage
    {
        public HPHttpResponseMessageFacade(Exception error)
        {
            LastError = error;
        }

        public Exception LastError { get; }

        public int StatusCode => 0;

        public bool IsSuccessStatusCode => false;

        public string ReasonPhrase => LastError?.Message;

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public Uri LocationHeader => null;

        public string ContentTypeHeader => null;

        public HttpContent Content => null;

        public void EnsureSuccessStatusCode()
        {
            throw new HttpRequestException(ReasonPhrase, LastError);
        }

        public void Dispose()
        {
        }
    }
}
