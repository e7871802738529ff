using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// What a cloud service's client sets on the provider it sends through.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// Product tokens of the User-Agent header, sent joined by spaces; null or empty sends the
        /// client's default.
        /// </summary>
        List<string> UserAgentHeader { get; set; }
    }

    /// <summary>
    /// Sends HTTP requests to a printer or a cloud service. Relative addresses go to the host that
    /// InitializeProtocolCapability set; absolute ones are sent as they are.
    /// </summary>
    public interface IHttpProvider : IHttpClient, IDisposable
    {
        /// <summary>
        /// The time a request may take, unless the call gives its own.
        /// </summary>
        TimeSpan Timeout { get; set; }

        bool ExpectContinueHeader { get; set; }

        /// <summary>
        /// The port of relative requests when they are not secure.
        /// </summary>
        int Port { get; set; }

        /// <summary>
        /// Whether relative requests go over https.
        /// </summary>
        bool IsSecure { get; set; }

        bool IsInitialized { get; }

        /// <summary>
        /// Follow redirects and keep the request's headers (authorization too) on the way; without
        /// it, a redirect comes back to the caller as the response.
        /// </summary>
        bool EnableAuthHeaderRedirect { get; set; }

        ILogHelper Logger { get; set; }

        /// <summary>
        /// Scheme and parameter of the Authorization header; an empty scheme sends none.
        /// </summary>
        KeyValuePair<string, string> AuthorizationHeader { get; set; }

        /// <summary>
        /// Kept responses are found only under the label they were kept with; a new label starts
        /// from an empty cache.
        /// </summary>
        string CacheLabel { get; set; }

        IDictionary<string, string> DefaultRequestHeaders { get; }

        void AddDefaultRequestHeader(string name, string value);

        void AddAcceptHeader(string mediaType);

        void ClearAcceptHeader();

        /// <param name="protocolCapability">Find out whether the host answers on https and use it if so.</param>
        /// <param name="preferHttps">The same, for a caller that prefers https.</param>
        /// <param name="throwOnError">Throw when the address cannot be used, instead of leaving the provider uninitialized.</param>
        void InitializeProtocolCapability(Uri uri, bool protocolCapability = false, bool preferHttps = false, bool throwOnError = false);

        void InitializeProtocolCapability(string uri, bool protocolCapability = false);

        /// <summary>
        /// Requests go to the printer at its network address (a USB-only printer has none).
        /// </summary>
        void InitializeProtocolCapability(DeviceInfo deviceInfo);

        IHttpContent CreateContent(string content);

        IHttpContent CreateContent(byte[] content);

        Task<IHttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> GetAsync(string uri, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> PostAsync(Uri uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> PostAsync(string uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> PutAsync(Uri uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> PutAsync(string uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> PatchAsync(Uri uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> PatchAsync(string uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        Task<IHttpResponseMessage> DeleteAsync(Uri uri, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default);

        /// <summary>
        /// Successful GET responses for the address are kept for the given seconds; 0 or less keeps
        /// none. A null method stands for GET.
        /// </summary>
        Task SetCachePeriodForUri(Uri uri, int seconds, string method = null);

        /// <summary>
        /// -1 when no period was set for the address.
        /// </summary>
        Task<int> GetCachePeriodForUri(Uri uri, string method = null);

        /// <summary>
        /// Drops the kept responses; the periods stay.
        /// </summary>
        Task InvalidateCache();

        void CancelPendingRequests();
    }
}
