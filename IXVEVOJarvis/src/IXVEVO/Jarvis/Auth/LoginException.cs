using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// A sign-in or an authorized call that the service refused, with its status and answer.
    /// </summary>
    public class LoginException : Exception
    {
        public LoginException(string message, int statusCode, string response, IDictionary<string, string> headers, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }

        public int StatusCode { get; }

        public string Response { get; }

        public IDictionary<string, string> Headers { get; }

        /// <summary>
        /// The service's error code ("error" of an OAuth 2 answer), when it gave one.
        /// </summary>
        public string ErrorCode { get; set; }

        public override string ToString()
        {
            return $"{Message} status:{StatusCode} error:{ErrorCode} response:{Response}";
        }
    }
}
