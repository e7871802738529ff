/*
 * Wraps an HPHttpProvider and sends each request to the target base URL, replacing the scheme,
 * host and port of its address while keeping the path and query. Each request and cache method
 * passes its address through To and then hands the call on. Headers, timeout, logger and cache
 * label go straight to the inner provider. Port and IsSecure are plain properties kept only here
 * and are not passed on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;

namespace Tests.ExtDev
{
    /// <summary>
    /// Test helper: the program's HPHttpProvider, with every address sent to the test's responder
    /// on this machine (same path and query), for view models that name their service's host.
    /// </summary>
    public sealed class RedirectingHttpProvider : IHttpProvider
    {
        /// <summary>
        /// Does all the sending; Dispose disposes it.
        /// </summary>
        readonly HPHttpProvider _inner = new HPHttpProvider();
        readonly Uri _target;

        public RedirectingHttpProvider(string targetBaseUrl)
        {
            // The base must be absolute: a relative string throws here, and To needs the scheme,
            // host and port of this base.
            _target = new Uri(targetBaseUrl);
        }

        Uri To(Uri uri) => new UriBuilder(uri.IsAbsoluteUri ? uri : new Uri(_target, uri)) { Scheme = _target.Scheme, Host = _target.Host, Port = _target.Port }.Uri;
        /// <summary>
        /// RelativeOrAbsolute accepts a bare path as well as a full address.
        /// </summary>
        Uri To(string uri) => To(new Uri(uri, UriKind.RelativeOrAbsolute));

        public TimeSpan Timeout { get => _inner.Timeout; set => _inner.Timeout = value; }
        public bool ExpectContinueHeader { get => _inner.ExpectContinueHeader; set => _inner.ExpectContinueHeader = value; }
        public int Port { get; set; }
        public bool IsSecure { get; set; }
        public bool IsInitialized => _inner.IsInitialized;
        public bool EnableAuthHeaderRedirect { get => _inner.EnableAuthHeaderRedirect; set => _inner.EnableAuthHeaderRedirect = value; }
        public ILogHelper Logger { get => _inner.Logger; set => _inner.Logger = value; }
        public KeyValuePair<string, string> AuthorizationHeader { get => _inner.AuthorizationHeader; set => _inner.AuthorizationHeader = value; }
        public List<string> UserAgentHeader { get => _inner.UserAgentHeader; set => _inner.UserAgentHeader = value; }
        public string CacheLabel { get => _inner.CacheLabel; set => _inner.CacheLabel = value; }
        public IDictionary<string, string> DefaultRequestHeaders => _inner.DefaultRequestHeaders;
        public void AddDefaultRequestHeader(string name, string value) => _inner.AddDefaultRequestHeader(name, value);
        public void AddAcceptHeader(string mediaType) => _inner.AddAcceptHeader(mediaType);
        public void ClearAcceptHeader() => _inner.ClearAcceptHeader();
        /// <summary>
        /// preferHttps is dropped and false is passed in its place, whatever the caller asks for.
        /// </summary>
        public void InitializeProtocolCapability(Uri uri, bool protocolCapability = false, bool preferHttps = false, bool throwOnError = false) => _inner.InitializeProtocolCapability(To(uri), protocolCapability, false, throwOnError);
        public void InitializeProtocolCapability(string uri, bool protocolCapability = false) => _inner.InitializeProtocolCapability(To(uri), protocolCapability);
        /// <summary>
        /// The device info is ignored; capability is always initialized for the target base URL.
        /// </summary>
        public void InitializeProtocolCapability(DeviceInfo deviceInfo) => _inner.InitializeProtocolCapability(_target);
        public IHttpContent CreateContent(string content) => _inner.CreateContent(content);
        public IHttpContent CreateContent(byte[] content) => _inner.CreateContent(content);
        /// <summary>
        /// Each request overload redirects its address and passes the cancellation token and
        /// timeout through unchanged.
        /// </summary>
        public Task<IHttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.GetAsync(To(uri), cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> GetAsync(string uri, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.GetAsync(To(uri), cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> PostAsync(Uri uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.PostAsync(To(uri), content, cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> PostAsync(string uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.PostAsync(To(uri), content, cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> PutAsync(Uri uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.PutAsync(To(uri), content, cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> PutAsync(string uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.PutAsync(To(uri), content, cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> PatchAsync(Uri uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.PatchAsync(To(uri), content, cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> PatchAsync(string uri, IHttpContent content, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.PatchAsync(To(uri), content, cancellationToken, overrideTimeout);
        public Task<IHttpResponseMessage> DeleteAsync(Uri uri, CancellationToken cancellationToken = default, TimeSpan overrideTimeout = default) => _inner.DeleteAsync(To(uri), cancellationToken, overrideTimeout);
        /// <summary>
        /// Cache periods are keyed by the redirected address, which is the same address the request
        /// methods send to.
        /// </summary>
        public Task SetCachePeriodForUri(Uri uri, int seconds, string method = null) => _inner.SetCachePeriodForUri(To(uri), seconds, method);
        public Task<int> GetCachePeriodForUri(Uri uri, string method = null) => _inner.GetCachePeriodForUri(To(uri), method);
        public Task InvalidateCache() => _inner.InvalidateCache();
        public void CancelPendingRequests() => _inner.CancelPendingRequests();
        /// <summary>
        /// The inner provider is the only disposable this wrapper holds.
        /// </summary>
        public void Dispose() => _inner.Dispose();
    }
}
