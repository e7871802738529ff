/*
 * Sends HTTP requests to printers and returns each answer as a StringResponseResult, so that
 * callers see failures as values. SendAsync calls SendOnceAsync and repeats it with Basic
 * credentials for as long as the printer refuses with 401 or 403 and the prompt gives some.
 * SendOnceAsync builds the address with DeviceUri and takes the printer's shared provider from
 * GetHttpProvider. It then adjusts that provider's cache periods around the request and reads the
 * answer. When asked, it passes the text through the data valve. Headers, credentials and cache
 * periods set on a provider stay on it for every later request to that printer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs.BaseCommunication
{
    /// <summary>
    /// Each printer is reached through an IHttpProvider of its own, kept by its address, so that
    /// the cache periods callers set for a printer's resources apply to the operations on it.
    /// </summary>
    public class BaseProtocolProvider : IBaseProtocolProvider
    {
        /// <summary>
        /// The valve result entry under this key is its refusal: it is copied into AdditionalData
        /// and not used as filtered content.
        /// </summary>
        private const string ValveErrorKey = "ErrorDataValve";
        /// <summary>
        /// Used when the options give no TimeoutOverride.
        /// </summary>
        private static readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(15);
        private readonly ILogHelper _logger;
        private readonly Func<IHttpProvider> _createHttpProvider;
        private readonly Dictionary<string, IHttpProvider> _httpProviders = new Dictionary<string, IHttpProvider>(StringComparer.OrdinalIgnoreCase);
        private readonly IDeviceDataValveClient _valveClient;

        /// <summary>
        /// Without a valve client, the Valve option has no effect.
        /// </summary>
        public BaseProtocolProvider(ILogHelper logger, Func<IHttpProvider> createHttpProvider, IDeviceDataValveClient valveClient = null)
        {
            _logger = logger;
            _createHttpProvider = createHttpProvider;
            _valveClient = valveClient;
        }

        /// <summary>
        /// When set, each request carries a User-Agent made from this version.
        /// </summary>
        public string PkgVersion { get; set; }

        /// <summary>
        /// Asks the user for what the printer refused a request for want of (its PIN or admin
        /// password): given the refused answer, the Basic credentials to send it again with, or null
        /// to give up. The program's printer sign-in prompts answer it.
        /// </summary>
        public static Func<StringResponseResult, Task<string>> AskForCredentials { get; set; }

        /// <summary>
        /// Always built from path "/", so IPP requests to port 631 share the provider of the
        /// printer's main address.
        /// </summary>
        public IHttpProvider GetHttpProvider(DeviceDataContract device)
        {
            Uri baseUri = DeviceUri(device, "/");
            if (baseUri == null)
            {
                return null;
            }
            // The dictionary is not thread-safe, so lookup and insertion happen together under the
            // lock; each address gets one provider.
            lock (_httpProviders)
            {
                if (!_httpProviders.TryGetValue(baseUri.Authority, out IHttpProvider provider))
                {
                    provider = _createHttpProvider();
                    // A logger the provider already has is kept.
                    provider.Logger = provider.Logger ?? _logger;
                    provider.InitializeProtocolCapability(baseUri);
                    _httpProviders[baseUri.Authority] = provider;
                }
                return provider;
            }
        }

        /// <summary>
        /// Gives up on refusal when AskForCredentials is unset or returns null; that last refused
        /// result is then returned. A device without an address never enters the loop, because its
        /// status code is never set to 401 or 403.
        /// </summary>
        public async Task<StringResponseResult> SendAsync(DeviceDataContract device, string method, string path, string contentType,
            byte[] body, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken))
        {
            StringResponseResult result = await SendOnceAsync(device, method, path, contentType, body, options, token).ConfigureAwait(false);
            string credentials;
            while ((result.StatusCode == 401 || result.StatusCode == 403) && AskForCredentials != null
                && (credentials = await AskForCredentials(result).ConfigureAwait(false)) != null)
            {
                // The header stays on the shared provider, so later requests to this printer send
                // it too.
                GetHttpProvider(device).AuthorizationHeader = new KeyValuePair<string, string>("Basic", credentials);
                result = await SendOnceAsync(device, method, path, contentType, body, options, token).ConfigureAwait(false);
            }
            return result;
        }

        private async Task<StringResponseResult> SendOnceAsync(DeviceDataContract device, string method, string path, string contentType,
            byte[] body, DeviceOperationOptions options, CancellationToken token)
        {
            // Request names the call, so the credentials prompt and the logs can tell which
            // request was refused.
            var result = new StringResponseResult { Request = $"{method} {path}" };
            Uri uri = DeviceUri(device, path);
            IHttpProvider http = GetHttpProvider(device);
            // A missing address is reported in Error, not thrown, and the status code is left
            // unset.
            if (uri == null || http == null)
            {
                result.Error = "device has no address";
                return result;
            }
            if (!string.IsNullOrEmpty(PkgVersion))
            {
                http.UserAgentHeader = new List<string> { "HPSmart/" + PkgVersion };
            }
            TimeSpan timeout = options?.TimeoutOverride ?? _defaultTimeout;
            IHttpContent content = null;
            if (body != null)
            {
                content = http.CreateContent(body);
                content.ContentTypeHeader = contentType;
            }
            // -1 means no period to restore; a stored period of 0 is also left alone, since the
            // provider already holds 0.
            int keptPeriod = -1;
            try
            {
                // This period stays set for this URI and method after the call.
                if (options?.CachePeriod != null)
                {
                    await http.SetCachePeriodForUri(uri, options.CachePeriod.Value, method).ConfigureAwait(false);
                }
                // Caching is off for this one request: a stored period of 30 is saved, set to 0,
                // and set back to 30 in finally.
                if (options?.CacheModeOverride == HttpCacheMode.NoCache || options?.CacheModeOverride == HttpCacheMode.ForceNetwork)
                {
                    keptPeriod = await http.GetCachePeriodForUri(uri, method).ConfigureAwait(false);
                    await http.SetCachePeriodForUri(uri, 0, method).ConfigureAwait(false);
                }
                using (var response = await Send(http, method, uri, content, token, timeout).ConfigureAwait(false))
                {
                    result.StatusCode = response.StatusCode;
                    foreach (var header in response.Headers)
                    {
                        result.Headers[header.Key] = header.Value;
                    }
                    result.ContentTypeHeader = response.ContentTypeHeader;
                    // A response without content gives an empty array rather than null.
                    result.RawContent = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    // IPP answers are binary, so Content and FilteredContent stay null and only
                    // RawContent holds them.
                    if (result.ContentTypeHeader == null || !result.ContentTypeHeader.StartsWith(DeviceResourcePaths.IppContentType, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Content = Encoding.UTF8.GetString(result.RawContent);
                        // Whitespace between tags is removed: "<a>\n  <b/>" becomes "<a><b/>".
                        result.FilteredContent = Regex.Replace(result.Content, @">\s+<", "><").Trim();
                    }
                }
                // Only successful answers with text go to the valve.
                if (options?.Valve == true && _valveClient != null && result.IsSuccess && !string.IsNullOrEmpty(result.Content))
                {
                    await FilterThroughValve(device, method, path, result).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is InvalidOperationException)
            {
                // Only these three exception types become an Error; others propagate after
                // finally. The "unsupported method" error from Send arrives here as an
                // InvalidOperationException.
                result.Error = ex.Message;
                result.LastError = ex;
                _logger?.LogInfo(LogLevel.Info, $"{method} {uri} failed: {ex.Message}");
            }
            finally
            {
                if (keptPeriod > 0)
                {
                    await http.SetCachePeriodForUri(uri, keptPeriod, method).ConfigureAwait(false);
                }
                content?.Dispose();
            }
            // Failures are logged here as well, with the status code as far as it got.
            _logger?.LogInfo(LogLevel.Debug, $"{method} {uri} -> {result.StatusCode}");
            return result;
        }

        /// <summary>
        /// Has the data valve filter the answer: FilteredContent becomes the tree it let through; its
        /// refusal is kept in AdditionalData.
        /// </summary>
        private async Task FilterThroughValve(DeviceDataContract device, string method, string path, StringResponseResult result)
        {
            var filtered = await _valveClient.FilterPrinterTreeAsync(path, method, result.Content, result.ContentTypeHeader,
                device?.ModelName, device?.ProductNumber, null, device?.FirmwareVersion, null, null).ConfigureAwait(false);
            // Cleared first, so a null answer from the valve leaves FilteredContent null rather
            // than the whitespace-collapsed text.
            result.FilteredContent = null;
            if (filtered == null)
            {
                return;
            }
            // Each entry other than the error overwrites the last, so the final one wins.
            foreach (var tree in filtered)
            {
                if (tree.Key == ValveErrorKey)
                {
                    result.AdditionalData[ValveErrorKey] = tree.Value;
                }
                else
                {
                    result.FilteredContent = tree.Value;
                }
            }
        }

        private static Task<IHttpResponseMessage> Send(IHttpProvider http, string method, Uri uri, IHttpContent content, CancellationToken token, TimeSpan timeout)
        {
            // The method name is matched without case: "get" works like "GET".
            switch (method.ToUpperInvariant())
            {
                case "GET":
                    return http.GetAsync(uri, token, timeout);
                case "POST":
                    return http.PostAsync(uri, content, token, timeout);
                case "PUT":
                    return http.PutAsync(uri, content, token, timeout);
                case "PATCH":
                    return http.PatchAsync(uri, content, token, timeout);
                case "DELETE":
                    return http.DeleteAsync(uri, token, timeout);
                default:
                    throw new InvalidOperationException("unsupported method " + method);
            }
        }

        /// <summary>
        /// http://address/path, with the address (host or host:port) that discovery found. IPP goes
        /// to port 631 unless the address names its own port.
        /// </summary>
        public static Uri DeviceUri(DeviceDataContract device, string path)
        {
            // The discovery address takes priority over IpAddress.
            string address = device?.Discovery?.Address ?? device?.IpAddress;
            if (string.IsNullOrWhiteSpace(address))
            {
                return null;
            }
            if (address.Contains("://"))
            {
                address = new Uri(address).Authority;
            }
            var builder = new UriBuilder("http://" + address.Trim('/'));
            // IsDefaultPort is true when no port was given and also for an explicit ":80", so both
            // send IPP to port 631.
            if (path.StartsWith(DeviceResourcePaths.IppPrinter, StringComparison.Ordinal) && builder.Uri.IsDefaultPort)
            {
                builder.Port = DeviceResourcePaths.IppPort;
            }
            // Path and query are set apart, so that "?" is not escaped into the path: "/a/b?x=1"
            // gives path "/a/b" and query "x=1".
            int query = path.IndexOf('?');
            builder.Path = query < 0 ? path : path.Substring(0, query);
            builder.Query = query < 0 ? string.Empty : path.Substring(query + 1);
            return builder.Uri;
        }
    }
}
