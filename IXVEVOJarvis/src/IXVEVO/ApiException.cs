using System;
using System.Collections.Generic;

namespace IXVEVO
{
    /// <summary>
    /// A cloud service answered a call of its client with a status that is not a success.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, Exception innerException)
            : base($"{message}\n\nStatus: {statusCode}\nResponse: \n{response}", innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }

        public int StatusCode { get; }

        public string Response { get; }

        public IReadOnlyDictionary<string, string> Headers { get; }
    }
}
