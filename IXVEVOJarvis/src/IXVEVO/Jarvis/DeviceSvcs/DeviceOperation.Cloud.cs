/*
 * Cloud registration, Cdm service discovery, identification postcards, smart tasks and internet
 * diagnostics for DeviceOperation. RegisterForDeviceOperationResult stores per-device callbacks in
 * _resultCallbacks, keyed by the device's address authority or Uuid. They are looked up on each
 * state check or diagnosis, so reports reach whatever was registered last for that device.
 * InitiateCloudServiceRegistration patches the registration, then follows it in the background by
 * polling CheckCdmCloudServiceState. InitiateNetworkDiagnostics starts a diagnosis through Ledm
 * and, when asked to wait, polls it until it leaves the running states or its timeout passes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        /// <summary>
        /// Shared by registration polling and diagnosis polling; with the five-minute limit below,
        /// registration is read at most about 150 times.
        /// </summary>
        private static readonly TimeSpan _registrationPollInterval = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan _registrationTimeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Statuses in which a diagnosis counts as still running; polling continues only while the
        /// status is one of these.
        /// </summary>
        private static readonly NetworkDiagnosticsStatus[] _diagnosticsRunning = { NetworkDiagnosticsStatus.Initialize, NetworkDiagnosticsStatus.Pending };
        /// <summary>
        /// Concurrent because callers register while background polling reads entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, OperationResultCallbacks> _resultCallbacks = new ConcurrentDictionary<string, OperationResultCallbacks>();

        /// <summary>
        /// Where the results of a printer's long-running operations go.
        /// </summary>
        private class OperationResultCallbacks
        {
            /// <summary>
            /// Each overload of RegisterForDeviceOperationResult fills only some of these fields;
            /// the rest stay null and are invoked with ?. so they are skipped.
            /// </summary>
            public Action<FWUpdateStatus> FWUpdateStatus;
            public Action<FWUpdateType> FWUpdateType;
            public Action<JObject> CloudServicesState;
            public Action<JsonResponseResult> CloudServicesResult;
            public Action<NetworkDiagnosticsStatus> DiagnosticsStatus;
            public Action<StringResponseResult> Result;
        }

        #region CDM services and cloud registration

        public async Task<bool> GetCdmServiceDiscoveryAsJson(DeviceDataContract device, Action<ServicesDiscovery> setServicesDiscovery)
        {
            var discovery = await GetServicesDiscovery(device).ConfigureAwait(false);
            if (discovery == null)
            {
                return false;
            }
            setServicesDiscovery?.Invoke(discovery);
            return true;
        }

        public async Task<bool> IsCdmCloudServiceSupported(DeviceDataContract device, bool force = false)
        {
            var discovery = await GetServicesDiscovery(device).ConfigureAwait(false);
            // Service GUNs are matched by ordinal prefix; a failed discovery read gives false.
            return discovery?.Services.Any(s => s.ServiceGun?.StartsWith(DeviceResourcePaths.CdmCloudServicesGun, StringComparison.Ordinal) == true) == true;
        }

        public Task<bool> IsCdmTelemetryFiltersSupported(DeviceDataContract device)
        {
            // Needs a telemetry service whose links include one with "filters" in its Rel,
            // compared without case.
            return HasServiceLink(device, DeviceResourcePaths.CdmTelemetryGun, "filters");
        }

        public Task<bool> IsCdmEventingServiceSubscriptionsSupported(DeviceDataContract device)
        {
            return HasServiceLink(device, DeviceResourcePaths.CdmEventingGun, "subscriptions");
        }

        public async Task<bool> GetCdmSystemConfigurationConstraints(DeviceDataContract device, Action<JsonResponseResult> setResult, DeviceOperationOptions options = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmSystemConstraints, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            // Success is judged by whether JSON came back, not by status; setResult is called in
            // either case.
            return result.Json != null;
        }

        public bool IsCdmTokenAvailable(DeviceDataContract device)
        {
            // A token counts as available when the device's HTTP provider has a non-empty
            // authorization header key; no provider gives false.
            return !string.IsNullOrEmpty(GetHttpProvider(device)?.AuthorizationHeader.Key);
        }

        public async Task<bool> CheckCdmCloudServiceState(DeviceDataContract device, Action<JObject> setState, DeviceOperationOptions options = null, Action<JsonResponseResult> setResult = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmAvatarRegistration, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            // Callbacks are looked up on each call, so a registration made while polling is
            // already running applies to later reads.
            var callbacks = Callbacks(device);
            // CloudServicesResult receives every result, failed ones too; CloudServicesState only
            // receives parsed JSON.
            callbacks?.CloudServicesResult?.Invoke(result);
            if (result.Json == null)
            {
                return false;
            }
            setState?.Invoke(result.Json);
            callbacks?.CloudServicesState?.Invoke(result.Json);
            return true;
        }

        public async Task<bool> InitiateCloudServiceRegistration(DeviceDataContract device, Action<IHttpResponseMessage, StringResponseResult> setResponse, DeviceOperationOptions options = null)
        {
            // The patch enables cloud services and sets the registration state to registering.
            var changes = new JObject { ["cloudServicesEnabled"] = "enabled", ["registration"] = new JObject { ["registrationState"] = "registering" } };
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmAvatarRegistration, changes, options).ConfigureAwait(false);
            // A status code of 0 gives the callback null instead of a response message.
            setResponse?.Invoke(result.StatusCode == 0 ? null : ToResponseMessage(device, DeviceResourcePaths.CdmAvatarRegistration, result), result);
            if (!result.IsSuccess)
            {
                return false;
            }
            // Not awaited: the method returns as soon as the patch succeeds, and
            // FollowCloudRegistration reports progress through the registered callbacks.
            _ = Task.Run(() => FollowCloudRegistration(device));
            return true;
        }

        public void RegisterForDeviceOperationResult(DeviceDataContract device, Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType,
            Action<JObject> setCloudServicesState, Action<JsonResponseResult> setResult)
        {
            // The whole entry for the key is replaced, so registering through one overload drops
            // callbacks set through the other.
            _resultCallbacks[DeviceKey(device)] = new OperationResultCallbacks
            {
                FWUpdateStatus = setFWUpdateStatus,
                FWUpdateType = setFWUpdateType,
                CloudServicesState = setCloudServicesState,
                CloudServicesResult = setResult,
            };
        }

        public void RegisterForDeviceOperationResult(DeviceDataContract device, Action<NetworkDiagnosticsStatus> setDiagnosticsStatus, Action<StringResponseResult> setResult,
            Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType)
        {
            _resultCallbacks[DeviceKey(device)] = new OperationResultCallbacks
            {
                FWUpdateStatus = setFWUpdateStatus,
                FWUpdateType = setFWUpdateType,
                DiagnosticsStatus = setDiagnosticsStatus,
                Result = setResult,
            };
        }

        public async Task<bool> GetCdmGen2CloudServicePostcard(DeviceDataContract device, Action<string> setPostcard, Action<StringResponseResult> setResult)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmClaimPostcard).ConfigureAwait(false);
            setResult?.Invoke(result);
            if (!result.IsSuccess)
            {
                return false;
            }
            // A signed postcard (application/jose) is the body itself.
            setPostcard?.Invoke(result.Json != null ? (string)result.Json["postcard"] : result.Content);
            return true;
        }

        public async Task<bool> GetGen2CloudServiceClaimPostcard(DeviceDataContract device, Action<string> setPostcard, Action<StringResponseResult> setResult = null)
        {
            var result = await _services.Protocol.SendAsync(device, "GET", DeviceResourcePaths.LedmGen2ClaimPostcard, null, null).ConfigureAwait(false);
            setResult?.Invoke(result);
            if (!result.IsSuccess || string.IsNullOrWhiteSpace(result.Content))
            {
                return false;
            }
            // A body that starts with '<' after leading whitespace is parsed as XML and its
            // Postcard value used; any other body is the postcard itself, trimmed. The callback
            // also gets an empty postcard, but the method then returns false.
            string postcard = result.Content.TrimStart().StartsWith("<", StringComparison.Ordinal)
                ? HPLedmHandler.Value(XDocument.Parse(result.Content), "Postcard") : result.Content.Trim();
            setPostcard?.Invoke(postcard);
            return !string.IsNullOrEmpty(postcard);
        }

        public async Task<bool> GetIdentificationPostcard(DeviceDataContract device, Action<string> setPostcard, Action<StringResponseResult> setResult, DeviceOperationOptions options = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmPrinterFingerprint, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            // Null JSON or a missing fingerprint field leaves this null, which gives false below.
            string postcard = (string)result.Json?["fingerprint"];
            if (string.IsNullOrEmpty(postcard))
            {
                return false;
            }
            setPostcard?.Invoke(postcard);
            return true;
        }

        public async Task<bool> SetAckForIdentificationPostcard(DeviceDataContract device, string entityConfiguration, Action<IHttpResponseMessage, StringResponseResult> setResponse, DeviceOperationOptions options = null)
        {
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmPrinterFingerprint, new JObject { ["entityConfiguration"] = entityConfiguration }, options).ConfigureAwait(false);
            // The response callback is skipped when the status code is 0.
            if (result.StatusCode != 0)
            {
                setResponse?.Invoke(ToResponseMessage(device, DeviceResourcePaths.CdmPrinterFingerprint, result), result);
            }
            return result.IsSuccess;
        }

        /// <summary>
        /// Reads the registration until it ends (registered, account created, complete), fails to
        /// be read, or five minutes passed; each read goes to the registered callbacks.
        /// </summary>
        private async Task FollowCloudRegistration(DeviceDataContract device)
        {
            var end = DateTime.UtcNow + _registrationTimeout;
            while (DateTime.UtcNow < end)
            {
                // The delay comes first, so the first read happens one interval after the patch.
                await Task.Delay(_registrationPollInterval).ConfigureAwait(false);
                JObject state = null;
                // A failed read ends the following at once, without the timeout message.
                if (!await CheckCdmCloudServiceState(device, value => state = value).ConfigureAwait(false))
                {
                    return;
                }
                // Any other state, including a missing one, keeps the loop going until the
                // deadline.
                var registration = CdmJson.ToObject<CloudServices>(state)?.Registration?.RegistrationState;
                if (registration == RegistrationState.Registered || registration == RegistrationState.CloudAccountCreationComplete
                    || registration == RegistrationState.complete)
                {
                    return;
                }
            }
            // Reached only when the deadline passed with no ending state.
            _logger?.LogInfo(LogLevel.Info, "cloud registration did not end in time");
        }

        private async Task<ServicesDiscovery> GetServicesDiscovery(DeviceDataContract device)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmServicesDiscovery).ConfigureAwait(false);
            return CdmJson.ToObject<ServicesDiscovery>(result.Json);
        }

        private async Task<bool> HasServiceLink(DeviceDataContract device, string gunPrefix, string rel)
        {
            var discovery = await GetServicesDiscovery(device).ConfigureAwait(false);
            return discovery?.Services.Any(s => s.ServiceGun?.StartsWith(gunPrefix, StringComparison.Ordinal) == true
                && s.Links.Any(l => l.Rel?.IndexOf(rel, StringComparison.OrdinalIgnoreCase) >= 0)) == true;
        }

        private OperationResultCallbacks Callbacks(DeviceDataContract device)
        {
            return _resultCallbacks.TryGetValue(DeviceKey(device), out var callbacks) ? callbacks : null;
        }

        private static string DeviceKey(DeviceDataContract device)
        {
            // The key falls back from the address authority to Uuid to an empty string, so devices
            // with neither share one entry.
            return BaseProtocolProvider.DeviceUri(device, "/")?.Authority ?? device?.Uuid ?? string.Empty;
        }

        private static IHttpResponseMessage ToResponseMessage(DeviceDataContract device, string path, StringResponseResult result)
        {
            return new HPHttpResponseMessage(result.StatusCode, result.Error, result.Headers, result.RawContent, BaseProtocolProvider.DeviceUri(device, path));
        }

        #endregion

        #region Smart Tasks

        public Task<SmartTasksStatusResponse> GetSmartTasksStatus()
        {
            // Without a cloud device manager an empty response is returned instead of a call.
            return _cloudDeviceManager == null ? Task.FromResult(new SmartTasksStatusResponse()) : _cloudDeviceManager.GetSmartTasksStatus();
        }

        public Task<SmartTasksStatusResponse> UpdateSmartTasksStatus(SmartTasksApiStatus status)
        {
            return _cloudDeviceManager == null ? Task.FromResult(new SmartTasksStatusResponse()) : _cloudDeviceManager.UpdateSmartTasksStatus(status);
        }

        #endregion

        #region Network diagnosis

        public NetworkDiagnosticsSettings CreateNetworkDiagnosticsSettings(object sessionData)
        {
            return new NetworkDiagnosticsSettings();
        }

        public async Task<StringResponseResult> InitiateNetworkDiagnostics(DeviceDataContract device, NetworkDiagnosticsSettings settings, bool wait, Action<StringResponseResult> setResult)
        {
            var callbacks = Callbacks(device);
            var status = NetworkDiagnosticsStatus.Unknown;
            // This read happens before the diagnosis is started; its response goes to the
            // registered Result callback.
            await GetInternetDiagnostics(device, r => callbacks?.Result?.Invoke(r), s => status = s, null).ConfigureAwait(false);
            StringResponseResult result = null;
            // A start that fails, or one not waited for, returns at once; the placeholder result
            // is built only when no PUT was made, because reading the document failed.
            if (!await InitiateInternetDiagnostics(device, r => result = r).ConfigureAwait(false) || !wait)
            {
                result = result ?? new StringResponseResult { Request = "PUT " + DeviceResourcePaths.LedmInternetDiagnostics, Error = "diagnosis not started" };
                setResult?.Invoke(result);
                return result;
            }
            // The timeout comes from the given settings, or from default settings when none are
            // given.
            var end = DateTime.UtcNow + (settings ?? new NetworkDiagnosticsSettings()).Timeout;
            // do-while makes at least one read after starting, since the status read before the
            // start may not reflect the new diagnosis.
            do
            {
                await Task.Delay(_registrationPollInterval).ConfigureAwait(false);
                if (!await GetInternetDiagnostics(device, r => result = r, s => status = s, null).ConfigureAwait(false))
                {
                    // A failed read stops polling and the last status read is kept.
                    break;
                }
            }
            while (_diagnosticsRunning.Contains(status) && DateTime.UtcNow < end);
            // A diagnosis still running at the deadline is reported as Timeout.
            callbacks?.DiagnosticsStatus?.Invoke(_diagnosticsRunning.Contains(status) ? NetworkDiagnosticsStatus.Timeout : status);
            setResult?.Invoke(result);
            return result;
        }

        public async Task<bool> GetInternetDiagnostics(DeviceDataContract device, Action<StringResponseResult> setResult, Action<NetworkDiagnosticsStatus> setStatus, Action<int> setResultAgeInSeconds)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmInternetDiagnostics, null, r => result = r).ConfigureAwait(false);
            setResult?.Invoke(result);
            if (doc == null)
            {
                return false;
            }
            // NotTested is passed as the fallback when DiagnosticsStatus cannot be read.
            setStatus?.Invoke(HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "DiagnosticsStatus"), NetworkDiagnosticsStatus.NotTested));
            setResultAgeInSeconds?.Invoke(HPLedmHandler.ToInt(HPLedmHandler.Value(doc, "ResultAgeInSeconds")));
            return true;
        }

        public async Task<bool> InitiateInternetDiagnostics(DeviceDataContract device, Action<StringResponseResult> setResult)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmInternetDiagnostics).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // The status is set in the document just read and that document is PUT back, so its
            // other values stay as the printer sent them.
            HPLedmHandler.SetValue(doc.Root, "DiagnosticsStatus", "initialize");
            var body = Encoding.UTF8.GetBytes(doc.ToString(SaveOptions.DisableFormatting));
            var result = await _services.Protocol.SendAsync(device, "PUT", DeviceResourcePaths.LedmInternetDiagnostics, DeviceResourcePaths.XmlContentType, body).ConfigureAwait(false);
            setResult?.Invoke(result);
            return result.IsSuccess;
        }

        #endregion
    }
}
