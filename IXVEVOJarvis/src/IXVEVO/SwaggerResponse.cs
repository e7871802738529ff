using System.Collections.Generic;

namespace IXVEVO
{
    /// <summary>
    /// A cloud service's answer to a call of its client: the status, the headers and the mapped
    /// body.
    /// </summary>
    public class SwaggerResponse
    {
        public SwaggerResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers)
        {
            StatusCode = statusCode;
            Headers = headers;
        }

        public int StatusCode { get; }

        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }
    }

    public class SwaggerResponse<TResult> : SwaggerResponse
    {
        public SwaggerResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result)
            : base(statusCode, headers)
        {
            Result = result;
        }

        public TResult Result { get; }
    }
}
