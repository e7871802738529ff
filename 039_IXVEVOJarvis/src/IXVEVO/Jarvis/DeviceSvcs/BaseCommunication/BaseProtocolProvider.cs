using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs.BaseCommunication
{
    public class BaseProtocolProvider : IBaseProtocolProvider
    {
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseProxy = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };
        private static readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(15);
        private readonly ILogHelper _logger;

        public BaseProtocolProvider(ILogHelper logger)
        {
            _logger = logger;
        }

        public string PkgVersion { get; set; }

        public async Task<StringResponseResult> SendAsync(DeviceDataContract device, string method, string path, string contentType,
            byte[] body, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken))
        {
            var result = new StringResponseResult { Request = $"{method} {path}" };
            Uri uri = DeviceUri(device, path);
            if (uri == null)
            {
                result.Error = "device has no address";
                return result;
            }
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token))
            using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
            {
                cts.CancelAfter(options?.TimeoutOverride ?? _defaultTimeout);
                if (!string.IsNullOrEmpty(PkgVersion))
                {
                    request.Headers.TryAddWithoutValidation("User-Agent", "HPSmart/" + PkgVersion);
                }
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    }
                }
                try
                {
                    using (var response = await _client.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        result.StatusCode = response.StatusCode;
                        foreach (var header in response.Headers.Concat(response.Content.Headers))
                        {
                            result.Headers[header.Key] = string.Join(",", header.Value);
                        }
                        result.ContentTypeHeader = response.Content.Headers.ContentType?.ToString();
                        result.RawContent = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!string.Equals(response.Content.Headers.ContentType?.MediaType, DeviceResourcePaths.IppContentType, StringComparison.OrdinalIgnoreCase))
                        {
                            result.Content = Encoding.UTF8.GetString(result.RawContent);
                            result.FilteredContent = Regex.Replace(result.Content, @">\s+<", "><").Trim();
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
                {
                    result.Error = ex.Message;
                    result.LastError = ex;
                    _logger?.LogInfo(LogLevel.Info, $"{method} {uri} failed: {ex.Message}");
                }
            }
            _logger?.LogInfo(LogLevel.Debug, $"{method} {uri} -> {(int)result.StatusCode}");
            return result;
        }

        /// <summary>
        /// http://address/path, with the address (host or host:port) that discovery found. IPP goes
        /// to port 631 unless the address names its own port.
        /// </summary>
        public static Uri DeviceUri(DeviceDataContract device, string path)
        {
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
            if (path.StartsWith(DeviceResourcePaths.IppPrinter, StringComparison.Ordinal) && builder.Uri.IsDefaultPort)
            {
                builder.Port = DeviceResourcePaths.IppPort;
            }
            int query = path.IndexOf('?');
            builder.Path = query < 0 ? path : path.Substring(0, query);
            builder.Query = query < 0 ? string.Empty : path.Substring(query + 1);
            return builder.Uri;
        }
    }
}
