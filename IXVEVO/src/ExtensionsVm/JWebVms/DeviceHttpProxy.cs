/*
 * Bridges calls from a web view to HTTP requests on a device and to invalidating a device's HTTP
 * cache, answering each call through its promise. sendRequest and sendRequestWithCacheStrategy
 * both run internalSendRequest under one static semaphore. That method deserializes the call data,
 * resolves the target device from the session id with TrackDeviceData, adjusts per-URI cache
 * periods on the device's HTTP provider, and sends the request with up to three attempts through
 * ExecuteSendRequest and ExecuteHttpRequest. The tracker's LocalContext is shared state:
 * TrackDeviceData clears and refills it, later steps add keys, and it is sent as timing data and
 * cleared at the end.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.WebViewCore;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using IXVEVO.JWeb;
using IXVEVO.Jarvis.Logger;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.DataCollection;
using System.Text;
using System.Threading;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// Failures are mostly reported as an error object passed to call.Success rather than by
    /// rejecting the promise, so the JavaScript side must inspect the resolved object to tell a
    /// response from an error.
    /// </summary>
    [NativePlugin]
    public class DeviceHttpProxy : JWebPluginBase
    {
        /// <summary>
        /// Static, so the plugin name can be read without creating an instance.
        /// </summary>
        public static string Name
        {
            get
            {
                return "DeviceHttpProxy";
            }
        }

        /// <summary>
        /// Static with an initial and maximum count of one, so across all instances only one
        /// proxied request runs at a time and later calls wait asynchronously in turn.
        /// </summary>
        static readonly SemaphoreSlim _requestLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Starts as true and is not reassigned in this class, so every request built in
        /// internalSendRequest carries Valve set to true.
        /// </summary>
        private bool _valve = true;

        /// <summary>
        /// Waits for the shared semaphore, then awaits the action; the finally releases the
        /// semaphore even when the action throws, so one failing request does not block every later
        /// one.
        /// </summary>
        async Task GetLockAndExecute(Func<Task> action)
        {
            try
            {
                await _requestLock.WaitAsync();

                await action();
            }
            finally
            {
                _requestLock.Release();
            }
        }

        /// <summary>
        /// Plain variant: the call data is deserialized directly as an HttpRequest and no cache
        /// strategy is applied.
        /// </summary>
        [PluginMethod("promise")]
        public async Task sendRequest(PluginCall call)
        {
            await GetLockAndExecute(() => internalSendRequest(call, false));
        }

        /// <summary>
        /// Cache-aware variant: the call data must be a wrapper whose Request property holds the
        /// request, plus optional CacheStrategy and MaxAgeInSeconds.
        /// </summary>
        [PluginMethod("promise")]
        public async Task sendRequestWithCacheStrategy(PluginCall call)
        {
            await GetLockAndExecute(() => internalSendRequest(call, true));
        }

        /// <summary>
        /// Invalidates the HTTP cache of the device resolved from the payload's SessionId. Errors
        /// are returned through call.Success as an error object. When a device is found,
        /// call.Success is invoked with an empty object.
        /// </summary>
        [PluginMethod("promise")]
        public async Task invalidateCache(PluginCall call)
        {
            LogHelperSingleton.Instance?.LogEnter(() => $"JWeb custom plugin call: {call?.Data}");

            JObject sj = call?.Data;
            DeviceHttpProxyPluginErrorType error = DeviceHttpProxyPluginErrorType.Unknown;
            bool success = false;
            // Starts from the currently selected device; TrackDeviceData below may replace it with
            // the device whose DeviceGuid matches the session id, or with null.
            DeviceDataContract device = DeviceManagerActive.Instance.SelectedItem;

            if (TrackerSingleton.Instance != null) {
                TrackerSingleton.Instance.LocalContext["Start"] = DateTime.Now.ToString("O") ?? "";
                TrackerSingleton.Instance.LocalContext["InvalidateCache"] = bool.TrueString;
            }

            string sessionId = null;
            if (sj != null) {
                // Only SessionId is read from the payload; if deserialization fails
                // DeserializeJson returns null, sessionId stays null and TrackDeviceData keeps the
                // selected device as it is.
                sessionId = DeserializeJson<HttpDevice>(sj.ToString())?.SessionId;
            }

            string devType = null;
            // The device type label is handed back through the callback because TrackDeviceData
            // returns the device itself.
            device = TrackDeviceData(device, sj, sessionId, (val) => { devType = val; });
            if (device != null)
            {
                // When no HTTP provider is returned, nothing is invalidated and success stays
                // false, yet the call below still resolves with an empty object.
                var httpProvider = DeviceManagerActive.Instance.DeviceOperationService.GetHttpProvider(device);
                if (httpProvider != null)
                {
                    await httpProvider.InvalidateCache();
                    success = true;
                }
                await call.Success(new JSObject(new JObject()));
            }
            else
            {
                // The Model key is written here so that CreatePluginErr, which only fills keys
                // that are absent, keeps the "NoDevice" reason instead of an empty model name.
                error = DeviceHttpProxyPluginErrorType.InvalidArgument;
                var reason = "NoDevice";
                if (TrackerSingleton.Instance != null)
                {
                    TrackerSingleton.Instance.LocalContext["Model"] = reason;
                }

                // The session id is passed as null, so the returned error object carries no
                // SessionId even when the payload had one.
                JObject errObj = CreatePluginErr(sj, error, device, null, devType, reason);
                if (errObj != null)
                {
                    await call.Success(new JSObject(errObj));
                }
                LogHelperSingleton.Instance?.LogError("device is null for sessionid");
            }

            if (TrackerSingleton.Instance != null) {
                // Added only when missing, so a label already stored by TrackDeviceData is not
                // overwritten.
                if (!TrackerSingleton.Instance.LocalContext.ContainsKey("DevType")) {
                    TrackerSingleton.Instance.LocalContext["DevType"] = devType ?? "";
                }
                TrackerSingleton.Instance.LocalContext["End"] = DateTime.Now.ToString("O") ?? "";
                await TrackerSingleton.SendTimingData(TrackerSingleton.Instance.AppFlow, "", "OobeSetup", "DeviceHttpProxy", TrackerSingleton.Instance.LocalContext, TrackerSingleton.Instance.AppDeviceModelName, LogHelperSingleton.Instance);
                // Cleared after sending so the next plugin call does not report stale keys.
                TrackerSingleton.Instance.LocalContext.Clear();
            }

            LogHelperSingleton.Instance?.LogExit(() => $"success={success}, err={error}");
        }

        /// <summary>
        /// Validates and deserializes the request, resolves the device, sets cache periods, sends
        /// the request with retries and resolves the call with either the response or an error
        /// object; timing data and UI events are recorded around the work.
        /// </summary>
        async Task internalSendRequest(PluginCall call, bool withCaching = false)
        {
            LogHelperSingleton.Instance?.LogEnter(() => $"JWeb custom plugin call: {call?.Data} withCaching:{withCaching}");

            JObject sj = call?.Data;
            DeviceHttpProxyPluginErrorType error = DeviceHttpProxyPluginErrorType.Unknown;
            bool success = false;
            DeviceDataContract device = DeviceManagerActive.Instance.SelectedItem;
            HttpRequest req = null;
            // Kept so the cache strategy and maximum age can be read after validation; stays null
            // for the plain variant.
            HttpRequestWithCacheStrategy reqCache = null;

            bool isValid = false;
            JObject errObj = null;
            string reason = "";
            if (sj != null)
            {
                if (withCaching)
                {
                    // A wrapper that deserializes but has no Request is treated the same as a
                    // failed deserialization.
                    reqCache = DeserializeJson<HttpRequestWithCacheStrategy>(sj.ToString());
                    if (reqCache?.Request != null)
                    {
                        isValid = true;
                        req = reqCache.Request;
                    }
                    else
                    {
                        reason = "CacheRequestDeserializationFailure";
                    }
                }
                else
                {
                    req = DeserializeJson<HttpRequest>(sj.ToString());
                    isValid = (req != null);
                    if (!isValid)
                    {
                        reason = "DeserializationFailure";
                    }
                }
            }
            // Invalid input returns early, so no timing data is sent and no UI events are recorded
            // for this call; the error object has empty session id and device type.
            if (!isValid)
            {
                error = DeviceHttpProxyPluginErrorType.InvalidArgument;

                if (errObj == null)
                {
                    errObj = CreatePluginErr(sj, error, device, string.Empty, string.Empty, reason);
                }
                if (errObj != null)
                {
                    await call.Success(new JSObject(errObj));
                }
                LogHelperSingleton.Instance?.LogError($"Http request is NOT valid");
                LogHelperSingleton.Instance?.LogExit(() => $"success={success}, err={error}");
                return;
            }

            if (TrackerSingleton.Instance != null) {
                TrackerSingleton.Instance.LocalContext["Start"] = DateTime.Now.ToString("O") ?? "";
            }

            // The start event is recorded only when the current flow name contains "OobeSetup";
            // the matching end event near the end of this method uses the same test.
            if (!string.IsNullOrWhiteSpace(DataCollector.Instance.CurrentFlow) && DataCollector.Instance.CurrentFlow.Contains("OobeSetup"))
            {
                DataCollector.Instance.AddToSimpleUiEventDataArray(
                    action: SimpleUiAction.ScreenDisplayed,
                    screenName: DataCollector.Instance.CurrentScreen,
                    activity: "HardwareSetup-v01",
                    screenPath: "/",
                    screenMode: "StartDeviceHttpProxy",
                    controlName: null,
                    controlDetail: null,
                    actionAuxParameters: $"method={req?.Method}&path={req?.Path}&sessionId={req?.SessionId}",
                    performanceTracking: true,
                    addAndSend: false
                );
            }

            string devType = null;
            // req is non-null here because invalid input returned above; the device may switch to
            // the one matching req.SessionId or become null if none is found.
            device = TrackDeviceData(device, sj, req.SessionId, (val) => { devType = val; });

            var options = new DeviceOperationOptions
            {
                TimeoutOverride = TimeSpan.FromSeconds(req.Timeout ?? 60),
                Valve = _valve
            };
            LogHelperSingleton.Instance?.LogInfo(LogLevel.Verbose, () => $"TimeoutOverride:{options.TimeoutOverride} Valve:{options.Valve}");

            if (device != null && isValid)
            {
                // Defaults used for the plain variant and for missing fields: no caching and a
                // maximum age of -1, which means no period is applied.
                CacheStrategyType cacheStrategy = CacheStrategyType.DoNotCache;
                int maxAge = -1;

                if (withCaching)
                {
                    cacheStrategy = reqCache.CacheStrategy ?? cacheStrategy;
                    maxAge = reqCache.MaxAgeInSeconds ?? maxAge;
                    // Only CacheData maps to saving in the cache; every other strategy forces the
                    // network.
                    options.CacheModeOverride = Convert2HttpCacheMode(cacheStrategy);

                    LogHelperSingleton.Instance?.LogInfo(LogLevel.Verbose, () => $"CacheModeOverride:{options.CacheModeOverride}");

                    // Only ages from zero up to int.MaxValue minus one are applied; for example
                    // MaxAgeInSeconds 300 sets CachePeriod to 300, while a missing value leaves -1
                    // and CachePeriod untouched.
                    if (maxAge >= 0 && maxAge < int.MaxValue)
                    {
                        options.CachePeriod = maxAge;
                        LogHelperSingleton.Instance?.LogInfo(LogLevel.Verbose, () => $"CachePeriod:{options.CachePeriod}");
                    }
                }

                // If no provider is returned, the cache-period adjustments below are skipped but
                // the request is still sent.
                var httpProvider = DeviceManagerActive.Instance.DeviceOperationService.GetHttpProvider(device);

                if (httpProvider != null)
                {
                    // The relative URI built from Path is the key under which the provider stores
                    // cache periods.
                    var uri = new Uri(req.Path, UriKind.Relative);
                    if (req.Method == MethodType.GET)
                    {
                        // Discovery and identity documents: a DoNotCache strategy sets the period
                        // to zero, any other strategy sets one hour, and a plain request raises
                        // the period to at least 30 seconds.
                        if (req.Path.Contains("DiscoveryTree.xml") || req.Path.Contains("ProductConfigDyn.xml") || req.Path.Contains("/cdm/system/v1/identity") || req.Path.Contains("/cdm/servicesDiscovery"))
                        {
                            if (withCaching && cacheStrategy == CacheStrategyType.DoNotCache)
                            {
                                await httpProvider.SetCachePeriodForUri(uri, 0, null);
                            }
                            else if (withCaching)
                            {
                                await httpProvider.SetCachePeriodForUri(uri, (int)TimeSpan.FromHours(1).TotalSeconds, null);
                            }
                            else
                            {
                                int cachePeriod = await httpProvider.GetCachePeriodForUri(uri, null);
                                // For example a stored period of 10 seconds is raised to 30, while
                                // 120 seconds is left alone.
                                if (cachePeriod < (int)TimeSpan.FromSeconds(30).TotalSeconds)
                                {
                                    await httpProvider.SetCachePeriodForUri(uri, (int)TimeSpan.FromSeconds(30).TotalSeconds, null);
                                }
                            }
                        }
                        else
                        {
                            // sync caching setting with device caching strategy
                            if (withCaching && cacheStrategy == CacheStrategyType.DoNotCache)
                            {
                                // if device cache strategy is set not to cache
                                await httpProvider.SetCachePeriodForUri(uri, 0, null);
                            }
                            else if (withCaching)
                            {
                                // Claim postcard and printer fingerprint paths are cached for one
                                // hour (3600 seconds) whenever a caching strategy other than
                                // DoNotCache is given.
                                if (req.Path.Contains("/Gen2CloudService/Claim/Postcard") || req.Path.Contains("/cdm/cloudServices/v1/claim/postcard") || req.Path.Contains("/cdm/deviceProvisioning/v1/printerFingerprint"))
                                {
                                    await httpProvider.SetCachePeriodForUri(uri, (int)TimeSpan.FromHours(1).TotalSeconds, null);
                                }
                                else
                                {
                                    // otherwise use previous settings
                                    int cachePeriod = await httpProvider.GetCachePeriodForUri(uri, null);
                                    // take care since may need to cache some uri's, so don't overwrite them
                                    if (cachePeriod < 0)
                                    {
                                        // Only a negative period is replaced by zero; any period
                                        // of zero or more that is already configured is preserved.
                                        await httpProvider.SetCachePeriodForUri(uri, 0, null);
                                    }
                                }
                            }
                            else
                            {
                                // Plain GET to an ordinary path: an unset or negative period
                                // becomes zero, an existing period is kept.
                                int cachePeriod = await httpProvider.GetCachePeriodForUri(uri, null);
                                if (cachePeriod < 0)
                                {
                                    await httpProvider.SetCachePeriodForUri(uri, 0, null);
                                }
                            }
                        }
                    }
                    else if (withCaching && cacheStrategy == CacheStrategyType.DoNotCache)
                    {
                        // Non-GET requests with a DoNotCache strategy are forced to a zero cache
                        // period.
                        await httpProvider.SetCachePeriodForUri(uri, 0, null);
                    }
                    else if (withCaching)
                    {
                        if (req.Method == MethodType.GET && (req.Path.Contains("/Gen2CloudService/Claim/Postcard") || req.Path.Contains("/cdm/cloudServices/v1/claim/postcard") || req.Path.Contains("/cdm/deviceProvisioning/v1/printerFingerprint")))
                        {
                            await httpProvider.SetCachePeriodForUri(uri, (int)TimeSpan.FromHours(1).TotalSeconds, null);
                        }
                        else
                        {
                            // Non-GET requests with another strategy keep any non-negative period
                            // and only replace a negative one with zero.
                            int cachePeriod = await httpProvider.GetCachePeriodForUri(uri, null);
                            // take care since may need to cache some uri's, so don't overwrite them
                            if (cachePeriod < 0)
                            {
                                await httpProvider.SetCachePeriodForUri(uri, 0, null);
                            }
                        }
                    }
                    else
                    {
                        // Plain non-GET requests follow the same rule: negative becomes zero,
                        // otherwise unchanged.
                        int cachePeriod = await httpProvider.GetCachePeriodForUri(uri, null);
                        if (cachePeriod < 0)
                        {
                            await httpProvider.SetCachePeriodForUri(uri, 0, null);
                        }
                    }
                }
                try
                {
                    HttpResponse httpResp = null;
                    // The callbacks capture the final response and the last error set by any
                    // attempt; error stays Unknown if no attempt reports one.
                    success = await ExecuteSendRequest(device, req, (resp) => httpResp = resp, (err) => error = err, options);
                    if (success && httpResp != null)
                    {
                        // Only the first additional property is inspected; when its key is
                        // "ErrorDataValve" the transport succeeded but the call is answered with a
                        // ServerResponse error whose reason is that value.
                        if (httpResp.AdditionalProperties != null && httpResp.AdditionalProperties.Any())
                        {
                            KeyValuePair<string, object> pair = httpResp.AdditionalProperties.First();
                            if (pair.Key == "ErrorDataValve")
                            {
                                var err = new DeviceHttpProxyPluginError
                                {
                                    SessionId = req?.SessionId,
                                    ErrorType = DeviceHttpProxyPluginErrorType.ServerResponse,
                                    Reason = pair.Value.ToString()
                                };
                                errObj = ConvertToJObject(err);
                                if (TrackerSingleton.Instance != null)
                                {
                                    var serJson = JsonConvert.SerializeObject(errObj);
                                    TrackerSingleton.Instance.LocalContext["PluginErr"] = serJson ?? "";
                                }
                            }
                            else
                            {
                                // Any other first key means the response object itself, additional
                                // properties included, is sent back.
                                errObj = ConvertToJObject(httpResp);
                            }
                        }
                        else
                        {
                            errObj = ConvertToJObject(httpResp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelperSingleton.Instance?.LogException("", ex);
                    // The reason carries both message and stack trace; errObj stays null so an
                    // error object is built below.
                    reason = ex.Message + "\r\n" + ex.StackTrace;
                }
                // Reached when every attempt failed, when an exception was caught, or when
                // converting the response returned null; the error object then uses the error set
                // by the attempts.
                if (errObj == null)
                {
                    errObj = CreatePluginErr(sj, error, device, req?.SessionId, devType, reason);
                }
                if (errObj != null)
                {
                    await call.Success(new JSObject(errObj));
                }

            }
            else
            {
                error = DeviceHttpProxyPluginErrorType.InvalidArgument;
                if (TrackerSingleton.Instance != null)
                {
                    TrackerSingleton.Instance.LocalContext["Model"] = "NoDevice";
                }
                // The same "NoDevice" reason is used whether the session id matched no device or
                // no device was selected at all.
                reason = "NoDevice";

                if (errObj == null)
                {
                    errObj = CreatePluginErr(sj, error, device, req?.SessionId, devType, reason);
                }
                if (errObj != null)
                {
                    await call.Success(new JSObject(errObj));
                }
                LogHelperSingleton.Instance?.LogError($"device is null");
            }

            if (TrackerSingleton.Instance != null) {
                // The flow name is replaced with "Iris" when it is empty or contains neither
                // "OobeSetup" nor "Iris"; for example "Settings" becomes "Iris" while
                // "OobeSetup-Wifi" is kept.
                if (string.IsNullOrWhiteSpace(TrackerSingleton.Instance.AppFlow) ||
                   (!string.IsNullOrWhiteSpace(TrackerSingleton.Instance.AppFlow) && !TrackerSingleton.Instance.AppFlow.Contains("OobeSetup")
                                                                             && !TrackerSingleton.Instance.AppFlow.Contains("Iris"))) {
                    TrackerSingleton.Instance.AppFlow = "Iris";
                }
                TrackerSingleton.Instance.LocalContext["End"] = DateTime.Now.ToString("O") ?? "";
                // Sent after every completed call, whether it succeeded or failed, then cleared so
                // the next call starts with an empty context.
                await TrackerSingleton.SendTimingData(TrackerSingleton.Instance.AppFlow, "", "OobeSetup", "DeviceHttpProxy", TrackerSingleton.Instance.LocalContext, TrackerSingleton.Instance.AppDeviceModelName, LogHelperSingleton.Instance);
                TrackerSingleton.Instance.LocalContext.Clear();
            }

            // The end event repeats the request fields and adds the final error value, which is
            // Unknown when the request succeeded.
            if (!string.IsNullOrWhiteSpace(DataCollector.Instance.CurrentFlow) && DataCollector.Instance.CurrentFlow.Contains("OobeSetup"))
            {
                DataCollector.Instance.AddToSimpleUiEventDataArray(
                    action: SimpleUiAction.ScreenDisplayed,
                    screenName: DataCollector.Instance.CurrentScreen,
                    activity: "HardwareSetup-v01",
                    screenPath: "/",
                    screenMode: "EndDeviceHttpProxy",
                    controlName: null,
                    controlDetail: null,
                    actionAuxParameters: $"method={req?.Method}&path={req?.Path}&sessionId={req?.SessionId}&error={error}",
                    performanceTracking: true,
                    addAndSend: false
                );
            }

            LogHelperSingleton.Instance?.LogExit(() => $"success={success}, err={error}");
        }

        /// <summary>
        /// Builds the error object for the call and records it as PluginErr, overwriting any
        /// earlier value; Data, DevType, Model and Uuid are filled only when absent, so values
        /// stored earlier by TrackDeviceData win.
        /// </summary>
        private JObject CreatePluginErr(JObject sj, DeviceHttpProxyPluginErrorType error, DeviceDataContract device, string sessionId, string devType, string reason)
        {
            var err = new DeviceHttpProxyPluginError
            {
                SessionId = sessionId,
                ErrorType = error,
                Reason = reason
            };

            JObject errObj = ConvertToJObject(err);
            if (TrackerSingleton.Instance != null)
            {
                var serJson = JsonConvert.SerializeObject(errObj);
                TrackerSingleton.Instance.LocalContext["PluginErr"] = serJson ?? "";

                if (!TrackerSingleton.Instance.LocalContext.ContainsKey("Data"))
                {
                    var details = JsonConvert.SerializeObject(sj);
                    TrackerSingleton.Instance.LocalContext["Data"] = details ?? "";
                }
                if (!TrackerSingleton.Instance.LocalContext.ContainsKey("DevType"))
                {
                    TrackerSingleton.Instance.LocalContext["DevType"] = devType ?? "";
                }
                if (!TrackerSingleton.Instance.LocalContext.ContainsKey("Model"))
                {
                    TrackerSingleton.Instance.LocalContext["Model"] = device?.ModelSeriesName ?? "";
                }
                if (!TrackerSingleton.Instance.LocalContext.ContainsKey("Uuid"))
                {
                    TrackerSingleton.Instance.LocalContext["Uuid"] = device?.Uuid ?? "";
                }
            }

            return errObj;
        }

        /// <summary>
        /// Only CacheData is mapped to saving data in the cache; DoNotCache and any other strategy
        /// force a network read.
        /// </summary>
        private HttpCacheMode Convert2HttpCacheMode(CacheStrategyType cacheStrategy)
        {
            if (cacheStrategy == CacheStrategyType.CacheData)
            {
                return HttpCacheMode.ForceSaveDataInCache;
            }
            return HttpCacheMode.ForceNetwork;
        }

        /// <summary>
        /// Resolves the device for a session id: a selected device whose DeviceGuid differs is
        /// replaced by the matching app device, a missing selection is looked up in app devices and
        /// then in all devices, and a null session id keeps the given device; it then refills the
        /// tracker context and classifies the connection.
        /// </summary>
        private DeviceDataContract TrackDeviceData(DeviceDataContract device, JObject dataObj, string sessionId, Action<string> setDevType)
        {
            string devType = null;
            string serJson = null;

            if (device != null && sessionId != null)
            {
                if (sessionId != device.DeviceGuid.ToString())
                {
                    LogHelperSingleton.Instance?.LogError("Wrong printer");
                    // If no app device matches, the device becomes null and this label is what
                    // gets reported as the device type.
                    devType = "DiffDevice";
                    var selDev = DeviceManagerActive.Instance.AppUserDevices.Where(d => d.DeviceGuid.ToString() == sessionId).ToList();
                    if (selDev.Count() >= 1)
                    {
                        // The switched device is returned but SelectedItem is not changed on this
                        // path, unlike the lookups below.
                        device = selDev[0];
                        LogHelperSingleton.Instance?.LogInfo(LogLevel.System, "device changed");
                        devType = null;
                    }
                    else
                    {
                        LogHelperSingleton.Instance?.LogError("could not correct printer");
                        device = null;
                    }
                }
            }
            else if (sessionId != null)
            {
                var selDevices = DeviceManagerActive.Instance.AppUserDevices.Where(d => d.DeviceGuid.ToString() == sessionId).ToList();
                if (selDevices.Count() < 1)
                {
                    // device not available, try to look up from all devices
                    LogHelperSingleton.Instance?.LogError("could not find printer from AppUserDevices, trying AllUserDevices");
                    selDevices = DeviceManagerActive.Instance.AllUserDevices.Where(d => d.DeviceGuid.ToString() == sessionId).ToList();
                    if (selDevices.Count() >= 1)
                    {
                        LogHelperSingleton.Instance?.LogInfo(LogLevel.System, () => $"{selDevices.Count()} devices found from AllUserDevices");
                        device = selDevices[0];
                        // A device found only among all user devices is added to the app devices
                        // and made the selected item, so later calls find it directly.
                        DeviceManagerActive.Instance.AppUserDevices.Add(device);
                        DeviceManagerActive.Instance.SelectedItem = device;
                        devType = null;
                    }
                    else
                    {
                        LogHelperSingleton.Instance?.LogError("could not find printer from AllUserDevices");
                        device = null;
                    }
                }
                else
                {
                    LogHelperSingleton.Instance?.LogInfo(LogLevel.System, () => $"{selDevices.Count()} devices found from AppUserDevices");
                    device = selDevices[0];
                    DeviceManagerActive.Instance.SelectedItem = device;
                    devType = null;
                }
            }

            if (TrackerSingleton.Instance != null)
            {
                // Clearing here discards every key set earlier in the same call, including the
                // start time, so only keys written after this point reach the timing data.
                TrackerSingleton.Instance.LocalContext.Clear();
                if (device != null && !string.IsNullOrEmpty(device.ModelName))
                {
                    if (TrackerSingleton.Instance.AppDeviceModelName != device.ModelName)
                    {
                        TrackerSingleton.Instance.AppDeviceModelName = device.ModelName;
                    }
                    // The global context is set from the stored model name whenever the device has
                    // a model name, even when that name did not change.
                    TrackerSingleton.Instance.PdsmqApi.SetGlobalContext(TrackerSingleton.Instance.AppDeviceModelName);
                }
                else {
                  LogHelperSingleton.Instance?.LogInfo(default(LogLevel), () => "device.ModelName is null or empty but globalContext is " + TrackerSingleton.Instance.AppDeviceModelName);
                }

                serJson = JsonConvert.SerializeObject(dataObj);
                TrackerSingleton.Instance.LocalContext["Data"] = serJson ?? "";

                if (device != null)
                {
                    TrackerSingleton.Instance.LocalContext["Model"] = device?.ModelSeriesName ?? "";
                    TrackerSingleton.Instance.LocalContext["Uuid"] = device?.Uuid ?? "";

                    // Classification is skipped for a device whose session id did not match;
                    // otherwise the order is network with a valid or bad IP, then WinUSB with or
                    // without Uuid and serial number, and finally "OldUsb".
                    if (devType != "DiffDevice")
                    {
                        if (device.IsNetworkConnected)
                        {
                            // check if ip is valid
                            if (!DeviceManagerActive.Instance.DeviceOperationService.IsInvalidIpAddress(device.Discovery.Network.IpAddress))
                            {
                                devType = "Network";
                            }
                            else
                            {
                                devType = "NetworkBadIp";
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(device.Discovery.Usb.WinUsbDeviceInstancePath))
                        {
                            // check if usb device is properly discovered
                            if (!string.IsNullOrWhiteSpace(device.Uuid) && !string.IsNullOrWhiteSpace(device.SerialNumber))
                            {
                                devType = "Usb";
                            }
                            else
                            {
                                devType = "UsbBadDevice";
                            }
                        }
                        else
                        {
                            devType = "OldUsb";
                        }
                    }
                }

                TrackerSingleton.Instance.LocalContext["DevType"] = devType ?? "";
            }

            // Without a tracker the classification above never runs, so the callback then receives
            // only null or "DiffDevice".
            setDevType?.Invoke(devType);

            return device;
        }

        /// <summary>
        /// Rejects a null request or device with InvalidArgument, otherwise makes up to three
        /// attempts and returns whether any attempt produced a response.
        /// </summary>
        private async Task<bool> ExecuteSendRequest(DeviceDataContract device, HttpRequest req, Action<HttpResponse> setResp, Action<IXVEVO.JWeb.DeviceHttpProxyPluginErrorType> setError, IXVEVO.Jarvis.DeviceSvcs.Definitions.DeviceOperationOptions options)
        {
            LogHelperSingleton.Instance?.LogEnter();
            try
            {
                if (req == null)
                {
                    setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.InvalidArgument);
                    LogHelperSingleton.Instance?.LogExit("error :JWeb.DeviceHttpProxyPluginErrorType.InvalidArgument");
                    return false;
                }
                if (device == null)
                {
                    setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.InvalidArgument);
                    LogHelperSingleton.Instance?.LogExit("error :JWeb.DeviceHttpProxyPluginErrorType.InvalidArgument");
                    return false;
                }

                bool success = false;
                // The pre-decrement gives three attempts with retries 2, 1 and 0; the loop stops
                // early on the first success.
                for (int retries = 3; !success && --retries >= 0; )
                {
                    success = await ExecuteHttpRequest(device, req, setResp, setError, retries, options);
                    // Waits one second between failed attempts but not after the last one, so
                    // three failures cost about two seconds of waiting plus the request time.
                    if (!success && retries > 0) await Task.Delay(1000);
                }

                return success;
            }
            finally
            {
                LogHelperSingleton.Instance?.LogExit();
            }
        }

        /// <summary>
        /// Sends one attempt; success becomes true only inside the response callback after a
        /// response is handed to setResp, and retryCount zero marks the final attempt.
        /// </summary>
        private async Task<bool> ExecuteHttpRequest(DeviceDataContract device, HttpRequest req, Action<HttpResponse> setResp, Action<IXVEVO.JWeb.DeviceHttpProxyPluginErrorType> setError, int retryCount, IXVEVO.Jarvis.DeviceSvcs.Definitions.DeviceOperationOptions options)
        {
            LogHelperSingleton.Instance?.LogEnter(() => $"req:{req?.Method} {req?.Path} sessionId:{req?.SessionId} retryCount:{retryCount}");
            bool success = false;

            if (device == null)
            {
                setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.InvalidArgument);
                LogHelperSingleton.Instance?.LogExit("error :JWeb.DeviceHttpProxyPluginErrorType.InvalidArgument");
                return false;
            }

            try
            {
                // A missing method defaults to GET, and its enum name is sent as the HTTP method
                // string.
                MethodType method = req.Method ?? MethodType.GET;

                // User interaction for authentication is allowed only when the request asks for
                // it; the finally below always turns authentication handling back on.
                DeviceManagerActive.Instance.DeviceOperationService.EnableAuthenticationHandling(device, req.AllowUserInteraction ?? false);

                await DeviceManagerActive.Instance.DeviceOperationService.ExecuteHttpRequestWithStringResult(device, $"{method}", req.Path, FormatHeaders(req.Headers, req.Body?.ContentType), FormatContentData(req.Body), true, (resp) =>
                {
                    if (resp.LastError != null)
                    {
                        // The exact type comparison matches only OperationCanceledException
                        // itself, so a derived type such as TaskCanceledException takes the other
                        // branch.
                        if (resp.LastError.GetType() == typeof(System.OperationCanceledException))
                        {
                            setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.Cancelled);
                            LogHelperSingleton.Instance?.LogExit("error :JWeb.DeviceHttpProxyPluginErrorType.Cancelled");
                        }
                        else
                        {
                            // A zero status code means no HTTP response arrived: earlier attempts
                            // report Timeout and only the final attempt reports DeviceOffline.
                            if (resp.StatusCode == 0)
                            {
                                if (retryCount == 0)
                                {
                                    setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.DeviceOffline);
                                    LogHelperSingleton.Instance?.LogError("device Offline");
                                }
                                else
                                {
                                    setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.Timeout);
                                }
                            }
                            else
                            {
                                // An error with a real status code is rethrown from the callback;
                                // if it reaches the catch below it is logged and the attempt
                                // counts as failed.
                                throw resp.LastError;
                            }
                        }
                        return;
                    }
                    if (resp.StatusCode == 0)
                    {
                        if (retryCount == 0)
                        {
                            setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.DeviceOffline);
                            LogHelperSingleton.Instance?.LogError("device Offline");
                        }
                        else
                        {
                            setError?.Invoke(IXVEVO.JWeb.DeviceHttpProxyPluginErrorType.Timeout);
                        }
                        return;
                    }
                    // Missing headers become an empty dictionary and missing content an empty
                    // string, while absent additional data leaves AdditionalProperties null.
                    setResp?.Invoke(new HttpResponse
                    {
                        Method = method,
                        Path = req.Path,
                        Headers = resp.Headers != null ? resp.Headers : new Dictionary<string, string>(),
                        StatusCode = resp.StatusCode,
                        AdditionalProperties = resp.AdditionalData?.ToDictionary(pair => pair.Key, pair => (object)pair.Value),
                        Body = new HttpResponseBody
                        {
                            ContentType = GetContentType(resp),
                            Data = resp.FilteredContent ?? string.Empty,
                        },
                        SessionId = req.SessionId
                    });

                    LogHelperSingleton.Instance?.LogExit(() => "success :data:" + resp.FilteredContent);
                    success = true;
                }, options);
            }
            catch (Exception ex)
            {
                LogHelperSingleton.Instance?.LogException("", ex);
            }
            finally
            {
                DeviceManagerActive.Instance.DeviceOperationService.EnableAuthenticationHandling(device, true);
            }
            return success;
        }

        /// <summary>
        /// Joins each header as "Key: Value" with newline separators and appends a Content-Type
        /// line; for example Accept: x with contentType application/json gives "Accept:
        /// x\nContent-Type: application/json".
        /// </summary>
        private string FormatHeaders(IDictionary<string, string> headers, string contentType)
        {
            string hdrStr = "";
            if (headers != null && headers.Any())
            {
                hdrStr = string.Join("\n", headers.Select(hdr => $"{hdr.Key}: {hdr.Value}"));
            }
            if (!string.IsNullOrEmpty(contentType))
            {
                hdrStr = string.Join("\n", new[] { hdrStr, $"Content-Type: {contentType}" });
            }

            return hdrStr;
        }

        /// <summary>
        /// Prefers the parsed Content-Type header, then a "Content-Type" entry in the header
        /// dictionary, and falls back to text/plain.
        /// </summary>
        private string GetContentType(StringResponseResult resp)
        {
            if (!string.IsNullOrEmpty(resp?.ContentTypeHeader))
            {
                return resp.ContentTypeHeader;
            }
            else if (resp?.Headers?.ContainsKey("Content-Type") == true)
            {
                return resp.Headers["Content-Type"];
            }
            return "text/plain";
        }

        /// <summary>
        /// Null body or data sends no content; base64 data is decoded and read as UTF-8, and
        /// invalid base64 throws a FormatException that the caller's catch logs as a failed
        /// attempt.
        /// </summary>
        private string FormatContentData(HttpRequestBody body)
        {
            if (body?.Data == null)
                return null;

            if (body.IsBase64Encoded == true)
            {
                byte[] data = Convert.FromBase64String(body.Data);
                return Encoding.UTF8.GetString(data);
            }
            return body.Data;
        }

        /// <summary>
        /// Returns null both when the JSON cannot be parsed and when it deserializes to null, so
        /// callers treat null as invalid input.
        /// </summary>
        public T DeserializeJson<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                LogHelperSingleton.Instance?.LogException("", ex);
                return null;
            }
        }

        /// <summary>
        /// Round-trips the object through a JSON string to get a JObject with the same property
        /// names; any serialization error is logged and yields null.
        /// </summary>
        public JObject ConvertToJObject(Object obj)
        {
            try
            {
                var json = JsonConvert.SerializeObject(obj);
                return JsonConvert.DeserializeObject<JObject>(json);
            }
            catch (Exception ex)
            {
                LogHelperSingleton.Instance?.LogException("", ex);
                return null;
            }
        }

    }
}
