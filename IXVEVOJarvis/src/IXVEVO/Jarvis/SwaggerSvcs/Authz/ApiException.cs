using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.SwaggerSvcs.Authz
{
    /// <summary>
    /// The authorization (tenancy) service answered with a status that is not a success; its
    /// x-hp-authz-error-code header tells why.
    /// </summary>
    public class ApiException : IXVEVO.ApiException
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
        }
    }
}
