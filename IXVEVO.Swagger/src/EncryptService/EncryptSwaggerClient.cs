/*
 * Wraps one call of the encryption service on SwaggerClientBase, which sends it; the client's own
 * work is building the path and handing failures the exception type of this namespace.
 */
namespace IXVEVO.EncryptService
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.Http;

    /// <summary>
    /// Client of the encryption service: values encrypted by the service for a purpose.
    /// </summary>
    public class EncryptSwaggerClient : SwaggerClientBase
    {
        public EncryptSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// POST v1/encrypt/{purpose}: the same names with their values encrypted.
        /// </summary>
        public Task<SwaggerResponse<IDictionary<string, string>>> EncryptAsync(string purpose, IDictionary<string, string> body, CancellationToken cancellationToken = default)
        {
            // purpose is escaped as one path segment and null becomes empty, so "a b" gives
            // v1/encrypt/a%20b; the dictionary goes as the body.
            return SendAsync<IDictionary<string, string>>("POST", "v1/encrypt/" + System.Uri.EscapeDataString(purpose ?? string.Empty), null, body, null, cancellationToken);
        }

        /// <summary>
        /// SwaggerClientBase gets its exception through this override, so this client's failures
        /// surface as IXVEVO.EncryptService.ApiException.
        /// </summary>
        protected override IXVEVO.ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }
    }

    /// <summary>
    /// Adds nothing to IXVEVO.ApiException; its own type lets a catch clause single out this
    /// service's failures.
    /// </summary>
    public class ApiException : IXVEVO.ApiException
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
        }
    }
}
