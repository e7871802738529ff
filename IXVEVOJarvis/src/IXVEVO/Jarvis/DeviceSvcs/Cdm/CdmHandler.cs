/*
 * Turns CDM GET, PATCH and POST calls into requests through IBaseProtocolProvider and wraps each
 * answer in a JsonResponseResult whose Json holds the parsed body. Every public call funnels into
 * Send, which copies the raw result, logs failures and parses only successful, non-empty bodies.
 * IsServiceSupported builds on Get to read the printer's service discovery list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs.Cdm
{
    public class CdmHandler : ICdmHandler
    {
        private readonly IBaseProtocolProvider _protocol;
        private readonly ILogHelper _logger;

        public CdmHandler(IBaseProtocolProvider protocol, ILogHelper logger)
        {
            _protocol = protocol;
            _logger = logger;
        }

        /// <summary>
        /// Maps a marker interface to the serviceGun it stands for, and only IRemoteAuthHelper is
        /// registered.
        /// </summary>
        private static readonly Dictionary<Type, string> _serviceGuns = new Dictionary<Type, string>
        {
            [typeof(IRemoteAuthHelper)] = DeviceResourcePaths.CdmSecurityServiceGun,
        };

        /// <summary>
        /// The serviceGun of the CDM service that T stands for.
        /// </summary>
        public static string ServiceGun<T>()
        {
            // A type missing from the map falls back to its full type name, so
            // ServiceGun<IRemoteAuthHelper>() gives the security service's gun, while any other T
            // gives its namespace-qualified name.
            return _serviceGuns.TryGetValue(typeof(T), out string gun) ? gun : typeof(T).FullName;
        }

        public Task<JsonResponseResult> Get(DeviceDataContract device, string path, DeviceOperationOptions options = null)
        {
            return Send(device, "GET", path, null, options);
        }

        public Task<JsonResponseResult> Patch(DeviceDataContract device, string path, JObject changes, DeviceOperationOptions options = null)
        {
            // The JObject is written without indentation and encoded as UTF-8, and a null changes
            // throws before any request is sent.
            return Send(device, "PATCH", path, Encoding.UTF8.GetBytes(changes.ToString(Formatting.None)), options);
        }

        public Task<JsonResponseResult> Post(DeviceDataContract device, string path, JObject body, DeviceOperationOptions options = null)
        {
            return Send(device, "POST", path, Encoding.UTF8.GetBytes(body.ToString(Formatting.None)), options);
        }

        public async Task<bool> IsServiceSupported(DeviceDataContract device, string serviceGun)
        {
            // Discovery is fetched fresh on every call, and a failed request or a body without a
            // services array leaves services null and the answer false.
            var result = await Get(device, DeviceResourcePaths.CdmServicesDiscovery).ConfigureAwait(false);
            var services = result?.Json?["services"] as JArray;
            return services != null && services.Any(s => string.Equals((string)s["serviceGun"], serviceGun));
        }

        private async Task<JsonResponseResult> Send(DeviceDataContract device, string method, string path, byte[] body, DeviceOperationOptions options)
        {
            // A request with no body gets a null content type, so a GET carries no JSON header.
            var raw = await _protocol.SendAsync(device, method, path, body == null ? null : DeviceResourcePaths.JsonContentType, body, options).ConfigureAwait(false);
            var result = new JsonResponseResult
            {
                StatusCode = raw.StatusCode,
                Request = raw.Request,
                Content = raw.Content,
                FilteredContent = raw.FilteredContent,
                RawContent = raw.RawContent,
                Headers = raw.Headers,
                ContentTypeHeader = raw.ContentTypeHeader,
                Error = raw.Error,
                LastError = raw.LastError,
            };
            // On failure Json stays null, so callers must check IsSuccess or Json before reading
            // it.
            if (!raw.IsSuccess)
            {
                _logger?.LogError($"CDM {method} {path}: {raw.StatusCode} {raw.Error}");
                return result;
            }
            if (!string.IsNullOrWhiteSpace(raw.Content))
            {
                try
                {
                    // Malformed text or a top-level array makes JObject.Parse throw
                    // JsonReaderException. That is logged, and the result still returns with its
                    // raw Content and a null Json.
                    result.Json = JObject.Parse(raw.Content);
                }
                catch (JsonReaderException ex)
                {
                    _logger?.LogException($"CDM {path} is no JSON object", ex);
                }
            }
            return result;
        }
    }
}
