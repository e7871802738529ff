/*
 * Runs OWS actions against the current printer and reports a CompletionCodeEnum for each back
 * through _owsLib. The two Perform entry points read an optional "timeout" param in seconds from
 * the OwsAction and turn it into a CancellationTokenSource. Each then calls a worker under that
 * token, maps its outcome to a final code and calls SetActionCompletion, queueing the action in
 * _actionCommands when that call fails. The CDM workers retry up to five attempts with 100 ms
 * pauses and stop early when IsFlowCancelled is set or the token fires. Helpers load opt-in
 * settings, lowercase a name's first letter, set title bar elements for authentication pages,
 * record a pending firmware update, and race a task against a cancellation token.
 */
using Foundation;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.Jarvis.WebViewCore;
using Microsoft.IdentityModel.Tokens;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Sends one HTTP request to CurrentDevice through ExecuteHttpRequest, retrying, and
        /// returns a completion code; on success the response is handed to setResp. Trace with
        /// unknown errors only: attempts 1 to 4 fail with retries dropping to 4, 3, 2, 1, each
        /// followed by a 100 ms pause, then attempt 5 drops it to 0 and the loop ends with the
        /// initial InvalidParameter. Recognized errors on attempts 1 to 4 stop at once with a
        /// mapped code, but an error on the fifth attempt is not classified.
        /// </summary>
        private async Task<CompletionCodeEnum> PerformExecuteCdmRequestWithTimeout(string method, string path, string payload, double timeout, Action<StringResponseResult> setResp, OwsAction owsAction, CancellationToken ct)
        {
            _logger?.LogEnter();
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;
            int retries = 5;
            bool succeeded = false;
            bool done = false;
            bool retry = false;
            string error = null;
            // resp and error are filled by the callbacks passed to ExecuteHttpRequest and read
            // after it returns.
            StringResponseResult resp = null;

            // The loop also stops when IsFlowCancelled is set or the token fires; if that happens
            // before the first attempt, result stays InvalidParameter.
            while (!done && !IsFlowCancelled && !ct.IsCancellationRequested)
            {
                succeeded = await ExecuteHttpRequest(CurrentDevice, method, path, payload, timeout, _ => resp = _, e => error = e);

                if (succeeded)
                {
                    // setResp is called only on success, so failed attempts never reach the
                    // caller's callback.
                    setResp.Invoke(resp);
                }
                else
                {
                    succeeded = false;
                    if (--retries > 0)
                    {
                        // Error codes are matched by exact, case-sensitive comparison; these four
                        // mean retrying cannot help, so the loop ends with the mapped code.
                        if (error == "ExecuteHttpRequest_InvalidArgument")
                        {
                            result = CompletionCodeEnum.InvalidParameter;
                            retry = false;
                        }
                        else if (error == "ExecuteHttpRequest_DeviceOffline")
                        {
                            result = CompletionCodeEnum.LostCommunication;
                            retry = false;
                        }
                        else if (error == "ExecuteHttpRequest_Cancelled")
                        {
                            result = CompletionCodeEnum.UserCancelled;
                            retry = false;
                        }
                        else if (error == "ExecuteHttpRequest_RequestTimedOut")
                        {
                            result = CompletionCodeEnum.TimedOut;
                            retry = false;
                        }
                        else
                        {
                            // Any other error text, including null, is treated as transient and
                            // retried.
                            retry = true;
                            // pause briefly, because otherwise the CDM Service 
                            // may appear to be unresponsive, and we trigger the TransClient
                            // recovery process more than once (yes, that does happen).
                            await Task.Delay(100);
                        }
                    }
                    else
                    {
                        // Retries are exhausted. result keeps InvalidParameter, because only the
                        // non-retry branches above change it and those end the loop at once.
                        retry = false;
                    }
                }

                if (succeeded)
                {
                    _logger?.LogInfo(() => $"---StartOwsLoop PerformExecuteCdmRequestWithTimeout succeeded ");
                    result = CompletionCodeEnum.Success;
                    done = true;
                }
                else if (retry)
                {
                    _logger?.LogInfo(() => $"---PerformExecuteCdmRequestWithTimeout failed, retrying");
                }
                else
                {
                    _logger?.LogInfo(() => $"---StartOwsLoop PerformExecuteCdmRequestWithTimeout failed, so done");
                    done = true;
                }
            }

            // This check runs after the loop, so a token that has fired turns any result, even
            // Success from the last attempt, into TimedOut.
            if (ct.IsCancellationRequested)
            {
                _logger?.LogInfo(() => $"---PerformExecuteCdmRequestWithTimeout Timed Out");
                result = CompletionCodeEnum.TimedOut;
            }

            _logger?.LogExit(() => $"---PerformExecuteCdmRequestWithTimeout returns {result}");
            return result;
        }


        private async Task LoadAppSettings()
        {
            _logger?.LogEnter("---LoadAppSettings");

            // Without _appSettings nothing is loaded and the five opt-in properties keep their
            // current values.
            if (_appSettings != null)
            {
                var settingslist = await CommonHelper.GetAllOptinSettings();

                if (settingslist != null)
                {
                    // Names are matched exactly and unknown names are skipped. If a name appears
                    // twice, the later entry wins. A setting missing from the list leaves its
                    // property unchanged rather than cleared.
                    foreach (var setting in settingslist)
                    {
                        if (setting != null)
                        {
                            if (setting.SettingName == "AppUsageDataOptin")
                            {
                                AppUsageDataOptinSetting = setting;
                            }
                            else if (setting.SettingName == "VirtualAlertsPromoOptin")
                            {
                                VirtualAlertsPromoOptinSetting = setting;
                            }
                            else if (setting.SettingName == "WebServicesOptin")
                            {
                                WebServicesOptinSetting = setting;
                            }
                            else if (setting.SettingName == "PrinterRegistrationOptin")
                            {
                                PrinterRegistrationOptinSetting = setting;
                            }
                            else if (setting.SettingName == "PrinterBasedUsageTrackingOptin")
                            {
                                PrinterBasedUsageTrackingOptinSetting = setting;
                            }
                        }
                    }

                    _logger?.LogInfo(() => "LoadAppSettings AppUsageDataOptinSetting:" + AppUsageDataOptinSetting?.SettingValue);
                }
            }

            _logger?.LogExit("---LoadAppSettings");
        }

        /// <summary>
        /// Lowercases only the first character, so "ProductConfigDyn" becomes "productConfigDyn".
        /// Null, empty or whitespace-only input returns an empty string. char.ToLower uses the
        /// current culture.
        /// </summary>
        public string MapToOwsString(string inputString)
        {
            string convertedValue = "";

            if (!string.IsNullOrWhiteSpace(inputString))
            {
                char firstChar = inputString.First();
                convertedValue = char.ToLower(firstChar) + inputString.Substring(1);
            }


            return convertedValue;
        }

        /// <summary>
        /// Refreshes the title bar for the authentication screens of CDM printers only, and returns
        /// early when there is no ShellTitleBar. Every branch selects the OobeInitialize page; the
        /// branches differ only in whether a cancel button is shown. When neither
        /// ShowLoginValueProp nor ShowWebFrame is set, nothing changes.
        /// </summary>
        public void CurrentAuthenticationUiPageChangedHandler()
        {
            _logger?.LogEnter();
            if (ShellTitleBar == null)
            {
                return;
            }

            if (IsCdmPrinter)
            {
                // While the authentication dialog is showing, no cancel button is requested.
                if (IsAuthenticationDialogShowing)
                {
                    if (ShowLoginValueProp)
                    {
                        ShellTitleBar.SetTitleBarElements(oobePage: ExtensionViewModels.CommonUi.PageId.OobeInitialize);
                    }
                    else if (ShowWebFrame)
                    {
                        ShellTitleBar.SetTitleBarElements(oobePage: ExtensionViewModels.CommonUi.PageId.OobeInitialize);
                    }
                }
                else
                {
                    if (ShowLoginValueProp)
                    {
                        if (IsUserSession)
                        {
                            ShellTitleBar.SetTitleBarElements(oobePage: ExtensionViewModels.CommonUi.PageId.OobeInitialize);
                        }
                        else
                        {
                            // Outside a user session a cancel button is shown, and its title is
                            // set to empty before the elements are applied.
                            ShellTitleBar.CancelButtonTitle = string.Empty;
                            ShellTitleBar.SetTitleBarElements(oobePage: ExtensionViewModels.CommonUi.PageId.OobeInitialize, showCancelButton: true);
                        }
                    }
                    else if (ShowWebFrame)
                    {
                        if (IsUserSession)
                        {
                            ShellTitleBar.SetTitleBarElements(oobePage: ExtensionViewModels.CommonUi.PageId.OobeInitialize);
                        }
                        else
                        {
                            ShellTitleBar.CancelButtonTitle = string.Empty;
                            ShellTitleBar.SetTitleBarElements(oobePage: ExtensionViewModels.CommonUi.PageId.OobeInitialize, showCancelButton: true);
                        }
                    }
                }
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Asks the device service for the firmware update status. When that call succeeds and an
        /// update is pending, _deviceFirmwareVersion is stored under a per-device key. The service
        /// call's result is returned, so true also covers the case where no update is pending. A
        /// failed save is only logged.
        /// </summary>
        private async Task<bool> CheckFirmwareUpdateState()
        {
            _logger?.LogEnter();
            FWUpdateStatus setFWUpdateStatus = FWUpdateStatus.ResultOk;
            FWUpdateType setFWUpdateType = FWUpdateType.NoType;

            _logger?.LogInfo("---Start CheckFirmwareUpdateState----");

            // Status and type come back through callbacks. If the status callback is never
            // invoked, the ResultOk default stays and no pending update is assumed.
            var retVal = await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus((DeviceDataContract)CurrentDevice,
                value => { setFWUpdateStatus = value; },
                value => { setFWUpdateType = value; });

            if (retVal && setFWUpdateStatus == FWUpdateStatus.Pending)
            {
                // The bundle's short version string is only checked for being non-empty; it is
                // neither part of the key nor the saved value.
                var appVersion = ((NSString)(NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"])).ToString();
                var deviceUuid = CurrentDevice.Uuid;

                if (_appSettings != null && !string.IsNullOrWhiteSpace(appVersion)&& !string.IsNullOrWhiteSpace(deviceUuid)
                  && !string.IsNullOrWhiteSpace(_deviceFirmwareVersion))
                {
                    // When the UUID contains "uuid:" (checked ignoring case), "urn:" and "uuid:"
                    // are removed, so "urn:uuid:ABC-12" gives the key "FWUpdatePending_abc-12". A
                    // UUID without "uuid:" is used whole and only lowercased.
                    var simpleName = (deviceUuid.Contains("uuid:", StringComparison.OrdinalIgnoreCase)) ? deviceUuid.Replace("urn:", "").Replace("uuid:", "") : deviceUuid;

                    string fwPending = "FWUpdatePending_" + simpleName.ToLower();

                    _logger?.LogInfo(() => "SaveAppSetting " + fwPending + " Firmware Version: " + _deviceFirmwareVersion);

                    //value is not dependened on app version, so pass static string here.
                    if (!await CommonHelper.SaveSetting(fwPending, _deviceFirmwareVersion))
                    {
                        _logger?.LogError(() => "Failed to save app settings for FWUpdatePending_ ");
                    }
                }
            }
            else
            {
                _logger?.LogInfo("CheckFirmwareUpdateState--- failed to get FirmwareUpdateStatus or Update Not available");
            }

            _logger?.LogExit();
            return retVal;
        }

        /// <summary>
        /// Creates a task which can be cancelled via a cancellation token.
        /// If the task completes naturally, the result of the task is returned.
        /// If the given cancellation token fires, an OperationCanceledException is thrown.
        /// </summary>
        private async Task<T> WithCancellation<T>(Task<T> task, CancellationToken cancellationToken)
        {
            // tcs is completed only by the token callback, and it is passed as callback state
            // rather than captured.
            var tcs = new TaskCompletionSource<bool>();
            // Disposing the registration when the using block ends detaches the callback, so a
            // later cancellation no longer touches tcs.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    // The original task is not stopped; it keeps running and its outcome is not
                    // observed here.
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            // task has already finished here, so this await only unwraps its result or rethrows
            // its exception.
            return await task;
        }

        /// <summary>
        /// Creates a task which can be cancelled via a cancellation token.
        /// If the task completes naturally, await to the task can be returned.
        /// If the given cancellation token fires, an OperationCanceledException is thrown.
        /// </summary>
        private async Task WithCancellation(Task task, CancellationToken cancellationToken)
        {
            // Races task against a tcs completed by the token callback, the same way as the
            // generic overload.
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                // Like the generic overload, the finished task is awaited below, so an
                // exception from task is rethrown to the caller.
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            await task;
        }

        // This function executes the OWS ProductConfigDyn command, but with 
        // a timeout controlling how long to get a response. If the timeout
        // is exceeded, this function will return and the OWS command will be 
        // marked as complete - but the OWS command will continue trying.
        private async Task PerformGetProductConfigDyn(string sessionUri, OwsAction owsAction)
        { 
            _logger?.LogEnter("---PerformGetProductConfigDyn");

            // InvalidParameter remains only if the worker set no other code or threw, and it is
            // reported as LostCommunication below.
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;

            bool retValue = true;
            // This is the default if the (OPTIONAL) timeout is not specified in the OMD
            // "ops": [
            // "syntax": {
            //     "timeout": 0
            // }
            // ]
            int suggestedTimeout = -1;

            // The timeout is read in seconds, so 30 gives a 30 s token, and any negative value
            // means no limit. A null value converts to 0. Text that is not an integer throws
            // FormatException, which the catch below does not handle.
            if (owsAction.Params.ContainsKey("timeout"))
            {
                suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
            }
            _logger?.LogInfo(() => $"---PerformGetProductConfigDyn param = {suggestedTimeout}");

            bool didTaskRunInTime = true;
            try
            {
                // The token is passed to the worker, which checks it between attempts; cts is
                // disposed once the worker returns.
                using (var cts = new CancellationTokenSource(suggestedTimeout < 0 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(suggestedTimeout)))
                {
                    var result2 = await PerformGetProductConfigDynWithTimeout(sessionUri, owsAction, cts.Token);

                    result = result2;
                }
            }
            catch (OperationCanceledException ex)
            {
                // didTaskRunInTime is used only in the log line below; result stays
                // InvalidParameter here.
                didTaskRunInTime = false;
                _logger?.LogException("---PerformGetProductConfigDyn OperationCanceledException:", ex);
            }

            _logger?.LogInfo(() => $"---PerformGetProductConfigDyn start returned {result}");

            // A TimedOut result is reported as it is; this only marks didTaskRunInTime false for
            // the log.
            if (result == CompletionCodeEnum.TimedOut)
            {
                didTaskRunInTime = false;
            }

            if (result == CompletionCodeEnum.InvalidParameter)
            {
                result = CompletionCodeEnum.LostCommunication;
            }

            _logger?.LogInfo(() => $"---PerformGetProductConfigDyn final returned {result}, didTaskRunInTime:" + didTaskRunInTime);

            // Queued session-creation events are sent with the completion. They are cleared only
            // when SetActionCompletion succeeds, so a failed send keeps them for a later call.
            if (EventsInSessionCreation.Count > 0)
            {
                _logger?.LogInfo(() => $"---PerformGetProductConfigDyn errors sent in OwsEvents: #{EventsInSessionCreation.Count()}");
                retValue = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, EventsInSessionCreation.ToArray());
                if (retValue)
                {
                    EventsInSessionCreation.Clear();
                }
            }
            else
            {
                retValue = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false);
            }
            if (!retValue)
            {
                // if SetActionCompletion fails we want to mark the command as complete but need to handle it later so it does not conflict with the current session.
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformGetProductConfigDyn");
        }


        // This function is an implementation of the version that utilizes CDM and also
        // executes the operation with a timeout.
        private async Task<CompletionCodeEnum> PerformGetProductConfigDynWithTimeout(string sessionUri, OwsAction owsAction, CancellationToken ct)
        {
            // Reads productConfigDyn from the printer and stores it base64-encoded in
            // _sessionData.device.productConfigDyn. It retries like
            // PerformExecuteCdmRequestWithTimeout, with at most five attempts and 100 ms pauses
            // between them. An attempt counts only if it reports success and gives a container
            // with a non-empty ProductConfigDynAsString.
            _logger?.LogEnter();
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;
            int retries = 5;
            bool succeeded = false;
            bool done = false;
            bool retry = false;

            while (!done && !IsFlowCancelled && !ct.IsCancellationRequested)
            {
                // These are reset on every attempt, so the final branch sees only the last
                // attempt's container.
                ProductInfoContainer setProductInfoContainer = null;
                var treeAsText = string.Empty;

                succeeded = await GetProductConfigDynFromPrinter((value) => setProductInfoContainer = value);

                if (succeeded && setProductInfoContainer != null && !string.IsNullOrEmpty(setProductInfoContainer.ProductConfigDynAsString))
                {
                    succeeded = true;
                    treeAsText = setProductInfoContainer.ProductConfigDynAsString;

                    // The firmware version, or a short-date string when the version is blank and a
                    // firmware date is present, is only compared and logged;
                    // _deviceFirmwareVersion is not updated here.
                    string deviceFirmwareVersion = setProductInfoContainer.FirmwareVersion;
                    if (setProductInfoContainer.FirmwareDate != default)
                    {
                        var localFwDate = setProductInfoContainer.FirmwareDate;
                        if (string.IsNullOrWhiteSpace(deviceFirmwareVersion)) {
                          deviceFirmwareVersion = _deviceFirmwareDate.ToString("d");
                        }
                    }
                    if (deviceFirmwareVersion != _deviceFirmwareVersion)
                    {
                        _logger?.LogInfo(() => "Before:" + _deviceFirmwareVersion + " After:" + deviceFirmwareVersion);
                    }
                }
                else
                {
                    succeeded = false;
                    if (--retries > 0)
                    {
                        retry = true;
                        // pause briefly, because otherwise the CDM Service 
                        // may appear to be unresponsive, and we trigger the TransClient
                        // recovery process more than once (yes, that does happen).
                        await Task.Delay(100);
                    }
                    else
                    {
                        retry = false;
                    }
                }

                if (succeeded)
                {
                    _logger?.LogInfo(() => $"---StartOwsLoop PerformGetProductConfigDynWithTimeout succeeded ");
                    // Only a successful tree is stored, so failures leave productConfigDyn as it
                    // was.
                    _sessionData.device.productConfigDyn = Converters.ToBase64String(treeAsText);
                    result = CompletionCodeEnum.Success;

                    done = true;
                }
                else if (retry)
                {
                    _logger?.LogInfo(() => $"---PerformGetProductConfigDynWithTimeout failed, retrying");
                }
                else
                {
                    _logger?.LogInfo(() => $"---StartOwsLoop PerformGetProductConfigDynWithTimeout failed, so done");
                    // On final failure with _valve set and a container returned, the code depends
                    // on LastError.FilteredContent. Empty gives DataValveFiltering and records an
                    // OWS event for the GET of productConfigDyn; non-empty gives
                    // LostCommunication. Every other final failure is LostCommunication.
                    if (_valve == true)
                    {
                        if (setProductInfoContainer != null)
                        {
                            if (string.IsNullOrEmpty(setProductInfoContainer?.LastError?.FilteredContent))
                            {
                                result = CompletionCodeEnum.DataValveFiltering;
                                await AddOwsEvent(setProductInfoContainer?.LastError, "GET", OwsEventProtocol.Unknown, "productConfigDyn");
                            }
                            else
                            {
                                result = CompletionCodeEnum.LostCommunication;
                            }

                        }
                        else
                        {
                            //failed to retrieve configDyn
                            result = CompletionCodeEnum.LostCommunication;
                        }
                    }
                    else
                    {
                        result = CompletionCodeEnum.LostCommunication;
                    }
                    done = true;
                }
            }

            // As in PerformExecuteCdmRequestWithTimeout, a fired token turns any result, Success
            // included, into TimedOut.
            if (ct.IsCancellationRequested)
            {
                _logger?.LogInfo(() => "---PerformGetProductConfigDynWithTimeout Timed Out");
                result = CompletionCodeEnum.TimedOut;
            }

            _logger?.LogExit(() => $"---PerformGetProductConfigDynWithTimeout returns {result}");
            return result;
        }


        private async Task PerformDiscoverPrinter(string sessionUri, OwsAction owsAction)
        {
            // Runs PerformDiscoverPrinterWithTimeout on a non-UI thread, races it against the
            // timeout and reports the outcome through SetActionCompletion. Unlike
            // PerformGetProductConfigDyn, it sends no queued session events.
            _logger?.LogEnter("---PerformDiscoverPrinter");

            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;

            bool retValue = true;
            // This is the default if the (OPTIONAL) timeout is not specified in the OMD
            // "ops": [
            // "syntax": {
            //     "timeout": 0
            // }
            // ]
            int suggestedTimeout = -1;

            // The timeout is parsed the same way as in PerformGetProductConfigDyn: seconds, with a
            // negative value meaning no limit.
            if (owsAction.Params.ContainsKey("timeout"))
            {
                suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
            }
            _logger?.LogInfo(() => $"---PerformDiscoverPrinter OWS param = {suggestedTimeout}");

            //Special timeout if the developer setting is enabled..
            if (_developerSettings!=null && _developerSettings.IsCustomFeatureEnabled("UseExtraTimeForDiscoverPrinter"))
            {
                // This developer feature replaces any requested value with 900 s, which is 15
                // minutes.
                suggestedTimeout = 900;
                _logger?.LogInfo(() => $"---PerformDiscoverPrinter UseExtraTimeForDiscoverPrinter param = {suggestedTimeout}");
            }

          
           // try/catch not required SetActionCompletion handles the system-wide timeout status itself
           var taskList = new List<Task>();
            // The same timeout goes both to this token and, as a number, to the discovery worker.
            using (var cts = new CancellationTokenSource(suggestedTimeout < 0 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(suggestedTimeout)))
            {
                // Task.Delay(-1) never ends by itself. It completes as cancelled only when the
                // token fires, and ContinueWith with default options still runs on that cancelled
                // outcome and marks the action TimedOut. With no limit, this task never completes.
                var t1 = Task.Delay(-1, cts.Token).ContinueWith(_ =>
                {
                    retValue = false;
                    result = CompletionCodeEnum.TimedOut;
                });
                taskList.Add(t1);

                // When discovery finishes, its code goes into result and retValue is set to true.
                var t = AsyncUiContext.Default.ExecuteOnNonUiThread(async () => {
                    result = await PerformDiscoverPrinterWithTimeout(_deviceManager.DeviceDiscoveryService, suggestedTimeout, cts.Token);
                    retValue = true;
                });
                taskList.Add(t);

                // Whichever task ends first lets the method continue. The other task is not
                // awaited, and cts is disposed when the block is left.
                await Task.WhenAny(taskList);
            }

            // retValue is false only when the timeout continuation ran.
            if (retValue == false)
            {
                result = CompletionCodeEnum.TimedOut;
            }

            // A result still at InvalidParameter is reported as TimedOut, whether discovery
            // returned it or it was never assigned.
            if (result == CompletionCodeEnum.InvalidParameter)
            {
                result = CompletionCodeEnum.TimedOut;
            }

            _logger?.LogInfo(() => $"---PerformDiscoverPrinter returned {result}");

            // From here on, retValue holds whether OWS accepted the completion rather than the
            // timeout flag.
            retValue = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false);
            if (!retValue)
            {
                // if SetActionCompletion fails we want to mark the command as complete but need to handle it later so it does not conflict with the current session.
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformDiscoverPrinter");
        }

    }

}
