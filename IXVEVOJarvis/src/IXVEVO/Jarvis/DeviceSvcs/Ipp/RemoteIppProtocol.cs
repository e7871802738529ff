/*
 * Sends IPP requests through the cloud rather than to the printer's own address. TargetUri answers
 * the endpoint fixed at construction, and Post sends each encoded request there with the stored
 * authorization. The base IppProtocol gets null as its first argument, and this class posts
 * through its own _http. Post turns request failures and cancellations into a returned
 * StringResponseResult with Error set instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs.Ipp
{
    /// <summary>
    /// IPP with a printer through the cloud: the requests go to the IPP end point that the portal
    /// gives for the user's claimed printer, with the user's authorization, instead of to the
    /// printer's network address.
    /// </summary>
    public class RemoteIppProtocol : IppProtocol
    {
        private readonly IHttpProvider _http;
        private readonly string _endpoint;
        private readonly KeyValuePair<string, string> _authorization;

        public RemoteIppProtocol(IHttpProvider http, string endpoint, KeyValuePair<string, string> authorization, ILogHelper logger)
            : base(null, logger)
        {
            _http = http;
            _endpoint = endpoint;
            _authorization = authorization;
        }

        protected override string TargetUri(DeviceDataContract device)
        {
            return _endpoint;
        }

        protected override async Task<StringResponseResult> Post(DeviceDataContract device, byte[] request, CancellationToken token)
        {
            // ipp and ipps end points are reached over http and https.
            var uri = new UriBuilder(_endpoint);
            uri.Scheme = uri.Scheme == "ipps" ? Uri.UriSchemeHttps : uri.Scheme == "ipp" ? Uri.UriSchemeHttp : uri.Scheme;
            var result = new StringResponseResult { Request = "POST " + uri.Uri };
            try
            {
                using (var content = _http.CreateContent(request))
                {
                    content.ContentTypeHeader = DeviceResourcePaths.IppContentType;
                    // The authorization is set on the provider itself, not on the content, and is
                    // set again before each post.
                    _http.AuthorizationHeader = _authorization;
                    using (var response = await _http.PostAsync(uri.Uri, content, token).ConfigureAwait(false))
                    {
                        result.StatusCode = response.StatusCode;
                        result.ContentTypeHeader = response.ContentTypeHeader;
                        // A response with no content leaves RawContent null, while the status code
                        // and content type are still filled.
                        result.RawContent = response.Content == null ? null : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                // Only HTTP request failures and cancellations are caught here, and the caller
                // reads them from Error and LastError; any other exception propagates.
                result.Error = ex.Message;
                result.LastError = ex;
            }
            return result;
        }
    }
}
