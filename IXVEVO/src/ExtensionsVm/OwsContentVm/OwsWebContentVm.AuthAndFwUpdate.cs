/*
 * Runs the encryption service call and the onboarding-complete, auth-browser and firmware-update
 * actions for the web content view model. Each Perform method reads its inputs from
 * owsAction.Params and works out a CompletionCodeEnum. It reports that code through
 * _owsLib.SetActionCompletion against either _userSessionData or _sessionData, and hands the
 * action to _actionCommands.AddNotComplete when the report does not go through. Encrypt keeps its
 * service client in _encryptSwaggerClient, so the client is built once and reused by later calls.
 * The two static parsers turn JSON arrays in the action parameters into a dictionary or a JObject.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.EncryptService;
using IXVEVO.Jarvis.Http;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Storage;
using IXVEVO.OwsCommunication;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.DataCollection;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        #region private method

        /// <summary>
        /// Posts dict to the encryption service under a fixed purpose string and passes the
        /// returned dictionary to returnEncryption. It returns true once a response with a non-null
        /// Result has arrived. Every exception is logged rather than thrown, so the caller learns
        /// of a failure only from a false return and an uncalled callback.
        /// </summary>
        private async Task<bool> Encrypt(Dictionary<string, string> dict, Action<IDictionary<string, string>> returnEncryption)
        {
            Logger?.LogEnter();
            var purpose = "ga";
            bool done = false;
            int retries = 3;

            try
            {
                // The client is created lazily and cached in the field, so later calls reuse it
                // along with any header set by an earlier 403. The user agent is recomputed on
                // every call.
                _encryptSwaggerClient = _encryptSwaggerClient ?? CreateEncryptSwaggerClient();
                _encryptSwaggerClient.ReadResponseAsString = true;
                _encryptSwaggerClient.Client.UserAgentHeader = await Utilities.GetUserAgent(_hpSystemUtilities?.SystemInfo, Logger);
                // The pre-decrement allows at most two attempts. retries goes from 3 to 2 for the
                // first try and from 2 to 1 for the second, and the third check sees 0 and stops.
                // The loop also ends as soon as done is set.
                while (--retries > 0 && !done)
                {
                    try
                    {
                        var response = await _encryptSwaggerClient.EncryptAsync(purpose, dict);
                        // A null response or a null Result leaves done false, and the loop tries
                        // again at once with no delay.
                        if (response?.Result != null)
                        {
                            done = true;

                            //extract as such
                            IDictionary<string, string> result = response.Result;
                            // done is set before the callback runs. If the callback throws, the
                            // outer general catch logs it and the method still returns true.
                            returnEncryption(result);
                        }
                    }
                    catch (EncryptService.ApiException ae)
                    {
                        // On a 403 the Basic header is rebuilt: the configured client id and
                        // secret are joined with a colon, ASCII-encoded and Base64-encoded. The
                        // loop then retries without waiting. The new header only helps if an
                        // attempt remains, so a 403 on the second attempt ends the loop with
                        // false.
                        if (ae.StatusCode == 403)
                        {
                            //if we get a status 403, re-construct the token
                            var byteCount = ASCIIEncoding.ASCII.GetBytes(CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_ID + ":" + CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_SECRET);
                            var encodedToken = Convert.ToBase64String(byteCount);
                            _encryptSwaggerClient.Client.AuthorizationHeader = new KeyValuePair<string, string>("Basic", encodedToken);
                        }
                        else if (ae.StatusCode > 500)
                        {
                            // Status codes above 500 wait two seconds before the next attempt. A
                            // status of exactly 500 falls through to the rethrow branch.
                            await Task.Delay(2000);
                        }
                        else
                        {
                            // Any other status leaves the retry loop at once. One of the outer
                            // handlers logs it, and the method returns false.
                            throw;
                        }
                    }
                }
            }
            catch (ApiException swe)
            {
                Logger?.LogException(() => $"caught ApiException statuscode:{swe.StatusCode}", swe);    
            }
            catch (Exception ex)
            {
                Logger?.LogException("caught exception ", ex);
            }
            finally
            {
                Logger?.LogExit(() => $"ret done:{done}");
            }
            // false here means both attempts ran out without a Result, or an exception was logged.
            return done;
        }

        /// <summary>
        /// Builds the encryption client on a new HTTP provider aimed at the configured API base
        /// URL. It sets a 30-second timeout, lets auth headers follow redirects, and adds the same
        /// Basic header that Encrypt rebuilds on a 403. If any step throws, the partly built client
        /// is disposed and null is returned.
        /// </summary>
        private EncryptSwaggerClient CreateEncryptSwaggerClient()
        {
            Logger?.LogEnter();
            EncryptSwaggerClient encryptSwaggerClient = null;
            try
            {

                var httpProvider = new HPHttpProvider();
                encryptSwaggerClient = new EncryptSwaggerClient(httpProvider);
                encryptSwaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.HPSMARTCOM_API2_BASEURL;
                // The Uri is read back from encryptSwaggerClient.BaseUrl, so the base URL must be
                // assigned on the line before this.
                httpProvider.InitializeProtocolCapability(new Uri(encryptSwaggerClient.BaseUrl));
                httpProvider.EnableAuthHeaderRedirect = true;
                httpProvider.Logger = Logger;
                encryptSwaggerClient.Timeout = TimeSpan.FromSeconds(30);

                //encryption uses the following
                var byteCount = ASCIIEncoding.ASCII.GetBytes(CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_ID + ":" + CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_SECRET);
                var encodedToken = Convert.ToBase64String(byteCount);
                encryptSwaggerClient.Client.AuthorizationHeader = new KeyValuePair<string, string>("Basic", encodedToken);
            }
            catch (Exception ex)
            {
                Logger?.LogException("", ex);
                // Null-conditional because the exception may come before the client or its inner
                // Client exists.
                encryptSwaggerClient?.Client?.Dispose();
                encryptSwaggerClient = null;
            }
            finally
            {
                Logger?.LogExit(() => $"CreateEncryptSwaggerClient :{encryptSwaggerClient?.BaseUrl}");
            }

            return encryptSwaggerClient;
        }

        /// <summary>
        /// Copies key/value pairs from the action's authUrlQueryParams array into the caller's
        /// dictionary. Each element gives only its first property: [{"a":"1","x":"9"},{"b":"2"}]
        /// adds a=1 and b=2, and x is ignored. Elements with no values are skipped. Dictionary.Add
        /// throws on a key already present, including keys the caller put there first.
        /// </summary>
        private static void ParseAuthUrlQueryParams(OwsAction owsAction, Dictionary<string, string> authUrlQueryParams)
        {
            var temp = owsAction.Params["authUrlQueryParams"];
            if (temp != null)
            {
                var jArray = temp as JArray;
                // Serializing the array and parsing it again produces a separate token tree, so
                // the loop does not walk the action's own parameters.
                var tokens = JToken.Parse(jArray.ToString());

                if (tokens != null)
                {
                    foreach (var item in tokens)
                    {
                        if (item.HasValues)
                        {
                            var varsToken = item.First;
                            authUrlQueryParams.Add((varsToken as JProperty).Name, (varsToken as JProperty).Value.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first JObject found as the first child of an element of the payload array,
        /// or null if there is none. For an object element, First is a JProperty rather than a
        /// JObject, so [{"k":1}] yields null while [[{"k":1}]] yields {"k":1}.
        /// </summary>
        private static JObject ParsePayloadParams(OwsAction owsAction)
        {
            var temp = owsAction.Params["payload"];
            if (temp != null)
            {
                var jArray = temp as JArray;
                var tokens = JToken.Parse(jArray.ToString());

                if (tokens != null)
                {
                    foreach (var item in tokens)
                    {
                        if (item.HasValues)
                        {
                            var varsToken = item.First;
                            var jObject = varsToken as JObject;
                            if (jObject != null)
                            {
                                return jObject;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Ows Actions

        /// <summary>
        /// Serializes sign-in diagnostics from the logon service state. It stores them with
        /// setStatusCode in the nonData of the user-session data or the general session data,
        /// chosen by fromUserSession. A time-check failure takes precedence over LastError when
        /// setting the underlying error, which stays null when there is neither.
        /// </summary>
        private void SetSignInHpDiagnostics(bool fromUserSession, int setStatusCode)
        {
            IXVEVO.Ows.Underlying_error underlyingError = null;
            if (_logonService.TimeCheckError)
            {
                underlyingError = new IXVEVO.Ows.Underlying_error { Domain = "TimeCheckError" };
            }
            else if (_logonService.LastError != null)
            {
                // The error text starts from the message of the logon service's last error.
                string error = _logonService.LastError.Message;
                try
                {
                    var loginError = (LoginException)_logonService.LastError;
                    if (loginError != null)
                    {
                        error = underlyingError.ToString();
                    }

                }
                catch (Exception ex)
                {
                    _logger?.LogException("not LoginException ", ex);
                }

                underlyingError = new IXVEVO.Ows.Underlying_error { Domain = error };

            }

            // Browser-based auth is always reported as true, under the extra property
            // use-browser-auth rather than as a typed field.
            var browserBasedAuth = true;

            var tokenOperationStatusCode = setStatusCode;

            // The endpoint flags and metadata timings come from the auth service. The callback
            // fields hold the last state, error and error_description values from the
            // authorization callback.
            var diagnostics = new IXVEVO.Ows.SignInHpDiagnostics
            {
                Underlying_error = underlyingError,
                Authz_endpoints_initialized = _logonService.AuthService.AreEndpointsInitialized,
                Using_cached_authz_endpoints = _logonService.AuthService.IsUsingCachedEndpoints,
                Token_operation_statuscode = tokenOperationStatusCode,
                Metadata_query_timings = _logonService.AuthService.EndpointsInitializationTimings,
                Authorization_callback_parameters = new IXVEVO.Ows.Authorization_callback_parameters
                {
                    State = GetLastAuthorizationCallbackParameter("state"),
                    Error = GetLastAuthorizationCallbackParameter("error"),
                    Error_description = GetLastAuthorizationCallbackParameter("error_description")

                }
            }
            ;
            diagnostics.AdditionalProperties.Add("use-browser-auth", browserBasedAuth);

            // Serialization comes after AdditionalProperties is filled so that use-browser-auth
            // appears in the JSON.
            var data = JsonConvert.SerializeObject(diagnostics);
            if (fromUserSession)
            {
                this._userSessionData.nonData.statusCode = setStatusCode;
                this._userSessionData.nonData.jsonResult = data;
            }
            else
            {
                this._sessionData.nonData.statusCode = setStatusCode;
                this._sessionData.nonData.jsonResult = data;
            }
        }

        /// <summary>
        /// Completes the onboarding step. When forceTokenExchange is "true" in any letter case, it
        /// re-resolves the tenancy and switches to that org, and the onboarding flag follows the
        /// switch outcome. Otherwise the flag is simply true. The flag is persisted only on a
        /// Success result.
        /// </summary>
        async Task PerformSetUserOnboardingComplete(OwsAction owsAction, bool fromUserSession = false)
        {
            _logger?.LogEnter("---PerformSetUserOnboardingComplete");
            var cmd = owsAction.command.ToString();
            #region Perf Logging
            // Start and end timestamps are keyed by command name in round-trip "O" format, each
            // paired with a UI event. Together they bracket the whole action.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_Perform"+cmd,  DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, activity: null,
                  screenPath: "/", screenMode: $"Start{cmd}");

            #endregion

            // The result stays InvalidParameter only when a forced exchange is requested but
            // _logonService is null.
            var result = CompletionCodeEnum.InvalidParameter;

            var forceTokenExchange = string.Empty;
            var IsUserOnboardingComplete = true;
            var setStatusCode = 0;
            var userRemovedFromOrg = false;

            if (owsAction.Params.ContainsKey("forceTokenExchange"))
            {
                forceTokenExchange = owsAction.Params["forceTokenExchange"]?.ToString();
            }

            _logger?.LogInfo(() => "---PerformSetupCommand PerformSetUserOnboardingComplete param forceTokenExchange=" + forceTokenExchange);

            
            // The value is lowered before comparing, so "TRUE" and "True" both force the exchange.
            // Any other value, including an empty one, takes the plain Success path.
            if (forceTokenExchange.ToLower() == "true")
            {
                try { 
                    if (_logonService != null)
                    {
                        var isValid = false;
                        // UserOrgs is initialized once, before the first SwitchOrgs call needs it.
                        if (!UserOrgs.Initialized)
                        {
                            UserOrgs.Initialize(_logonService, _developerSettings, _logger);
                        }
                        TenancyInfo tenancy = _logonService.CurrentTenancy;
                        // With no current tenancy, the list is refreshed and its first entry used.
                        // If that is still null or has no OrgId, no switch happens, isValid stays
                        // false and onboarding is marked incomplete.
                        if (tenancy == null)
                        {
                            await _logonService.UpdateTenancy();
                            tenancy = _logonService.Tenancies?.FirstOrDefault();
                        }

                        if (!string.IsNullOrEmpty(tenancy?.OrgId))
                        {
                            // The two callbacks capture the status code and the removed-from-org
                            // flag that the switch reports.
                            isValid = await UserOrgs.Instance.SwitchOrgs(new UserOrg(tenancy), (value) => { setStatusCode = value; }, (rf) => { userRemovedFromOrg = rf; }); // to switch tenancy
                        }
                        else
                        {
                            _logger?.LogError(() => "tenancy is still null or tenantless:" + tenancy?.OrgId);                           
                        }

                        if (isValid)
                        {
                            IsUserOnboardingComplete = true;
                        }
                        else
                        {
                            IsUserOnboardingComplete = false;
                            if (userRemovedFromOrg)
                            {
                                _logger?.LogError(() => $"PerformSetUserOnboardingComplete userRemovedFromOrg:{userRemovedFromOrg}");
                            }
                        }
                        if (fromUserSession)
                        {
                            this._userSessionData.nonData.statusCode = setStatusCode;
                        }
                        // Success is set even when the switch failed. A failed switch shows up
                        // only as IsUserOnboardingComplete being false, not in the completion
                        // code.
                        result = CompletionCodeEnum.Success;

                    }
                }
                catch (OperationCanceledException ocex)
                {
                    _logger?.LogException("PerformSetUserOnboardingComplete", ocex);
                    result = CompletionCodeEnum.UserCancelled;
                }
            }
            else
            {
                result = CompletionCodeEnum.Success;
            }
            // The flag is saved through bool.ToString, so the setting holds "True" or "False". The
            // property is assigned before the event is raised, so handlers see the new value.
            if (result == CompletionCodeEnum.Success)
            {
                //save the settings for onboarding
                if (_appSettings != null)
                {
                    CommonHelper.UpdateExtendedDataInUserCred(IsUserOnboardingComplete);
                    await CommonHelper.SaveSetting("UserOnboardingCompleted", IsUserOnboardingComplete.ToString());
                    this.IsUserOnboardingComplete = IsUserOnboardingComplete;
                    _owsLib.InvokeUserOnboardingCompleteEvent();
                    _logger?.LogInfo(() => $"IsUserOnboardingComplete:{this.IsUserOnboardingComplete}");
                }
                else
                {
                    Logger?.LogError("_appSettings is null");
                }
            }
            
            var success = false;

            // Completion goes to the same session object that received the status code, with
            // fromUserSession passed through.
            if (fromUserSession)
            {
                success = await _owsLib.SetActionCompletion(owsAction, result, _userSessionData, true);
            }
            else
            {
                success = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false);
            }

            if (!success)
            {
                // A completion that could not be delivered is recorded with its code as not
                // complete.
                _actionCommands.AddNotComplete(owsAction, result);
            }
            #region Perf Logging
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_Perform" + cmd,  DateTime.Now.ToString("O") ?? ""));

            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, activity: null,
                  screenPath: "/", screenMode: $"End{cmd}");

            #endregion

            _logger?.LogExit(() => $"---PerformSetUserOnboardingComplete returns {result}");
        }

        /// <summary>
        /// Opens the authUrl parameter through _owsLib and uses its code as the result. A blank URL
        /// or a missing logon service gives InvalidParameter instead. The webview is updated with
        /// continuationUrl and the result in every case, before completion is reported on the
        /// general session data.
        /// </summary>
        async Task PerformLaunchAuthBrowser(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformLaunchAuthBrowser");
            var result = CompletionCodeEnum.InvalidParameter;
            var oobeLoadUrl = string.Empty;
            var oobeContinueUrl = string.Empty;

            if (owsAction.Params.ContainsKey("authUrl"))
            {
                oobeLoadUrl = owsAction.Params["authUrl"]?.ToString();
            }
            if (owsAction.Params.ContainsKey("continuationUrl"))
            {
                oobeContinueUrl = owsAction.Params["continuationUrl"]?.ToString();
            }

            _logger?.LogInfo(() => "---PerformSetupCommand PerformLaunchAuthBrowser param = " + oobeLoadUrl + " cont:" + oobeContinueUrl);

            if (!string.IsNullOrWhiteSpace(oobeLoadUrl))
            {
                if (_logonService == null)
                {
                    result = CompletionCodeEnum.InvalidParameter;
                }
                else
                {
                    result = await _owsLib.LaunchAuthBrowser(oobeLoadUrl);
                }
            }
            // This runs even when the launch was skipped or failed, and the continuation URL may
            // be empty.
            await UpdateWebview(oobeContinueUrl, result);


            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, fromUserSession: false))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit(() => $"---PerformLaunchAuthBrowser returns {result}");
        }

        /// <summary>
        /// Triggers a firmware update. It first waits for queued actions to drain, then reads the
        /// device's update status and reconciles the stored pending-update record. Next it races a
        /// status poll against a timer of suggestedTimeout seconds. Finally it maps the outcome to
        /// a completion code reported on the general session data.
        /// </summary>
        async Task PerformTriggerFwUpdate(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformTriggerFwUpdate");
            var result = CompletionCodeEnum.LostCommunication;
            var suggestedTimeout = 0;

            var success = false;
            if (owsAction.Params.ContainsKey("timeout"))
            {
                // The timeout is in seconds. Convert.ToInt32 turns a null string into 0, and a
                // non-numeric value throws here, before any completion is reported.
                suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
            }

            _logger?.LogInfo(() => "---PerformSetupCommand PerformTriggerFwUpdate param = " + suggestedTimeout);

            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
            });

            // Waits up to about 15 seconds, one second at a time, for the action queue to empty.
            // Because of the post-decrement, a queue already empty at the first check logs 14, and
            // one that never empties logs -1 after 15 delays.
            var retries = 15;
            while (retries-- > 0 && !_actionCommands.Queue.IsEmpty)
            {
                await Task.Delay(1000);
            }
            _logger?.LogInfo(LogLevel.Normal, () => "Kicking AFU from PerfomAFU retries:  " + retries) ;
            {
                FWUpdateType fWUpdateType = FWUpdateType.HP_RFU_AFU;
                FWUpdateStatus fwUpdStatus = FWUpdateStatus.UpdateStatusUnknown;
                var firstFwUpdStatus = fwUpdStatus;

                var treeAsText = string.Empty;
                try
                {
                    // Without a network connection the result is
                    // FWUpdatePrinterDoesNotHaveNetworkAccess, and success stays false, so the
                    // rest is skipped.
                    if (CurrentDevice.IsNetworkConnected)
                    {
                        retries = 3;
                        success = false;
                        // Makes up to three status reads, stopping early on success or when the
                        // flow is cancelled. The callbacks record the status and update type.
                        while (!success && retries-- > 0 && !IsFlowCancelled)
                        {
                            success = await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(
                                CurrentDevice,
                                (deviceFwUpdStatus) => { fwUpdStatus = deviceFwUpdStatus; },
                                (deviceFWUpdateType) => { fWUpdateType = deviceFWUpdateType; },
                                (errString) =>
                                {
                                    _logger?.LogInfo(LogLevel.Normal,
                                        () => "PerformTriggerFwUpdate: Error from device " + errString);
                                }); // discovery is first time
                        }
                        if (!success)
                        {
                            result = CompletionCodeEnum.LostCommunication;
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Normal,
                            "CurrentDevice is not  NetworkConnected ret FWUpdatePrinterDoesNotHaveNetworkAccess");
                        result = CompletionCodeEnum.FWUpdatePrinterDoesNotHaveNetworkAccess;

                    }

                    if (success )
                    {
                        // This first status is kept so that a failed poll can later tell whether
                        // the printer's status moved at all.
                        firstFwUpdStatus = fwUpdStatus;
                        _logger?.LogInfo(LogLevel.Normal,
                            () => "---PerformSetupCommand PerformTriggerFwUpdate zero fwUpdStatus  = " + fwUpdStatus);


                        var settingSaved = false;
                        string uuid = CurrentDevice.Uuid;
                        //have to remove urn stuff so doesn't get saved
                        uuid = uuid.Contains("uuid:", StringComparison.OrdinalIgnoreCase) ?
                            uuid.Replace("urn:", "").Replace("uuid:", "") : uuid;
                        //check for a pending FW update and if there was one, see if it is resolved
                        if (_appSettings != null)
                        {
                            // The key uses the lowercased uuid so that it matches the key written
                            // when a pending update is saved below.
                            var fwPending = "FWUpdatePending_" + uuid.ToLower();
                            Setting setting = await CommonHelper.GetSetting(fwPending);
                            if (setting != null)
                            {
                                // The stored value is the firmware version recorded when an update
                                // was last accepted. A different current version means the record
                                // is stale, so it is deleted. An equal version means the update is
                                // still pending, and settingSaved stops it being written again.
                                if (setting.SettingValue != _deviceFirmwareVersion)
                                {
                                    //the FW on the device has changed wo have a successful flash
                                    //  or remnant of a prior(old) attempt that failed.
                                    var ok = await CommonHelper.DeleteSetting(fwPending);

                                    _logger?.LogInfo(LogLevel.Normal,
                                        () => $"DB has record of pending FW update for uuid {fwPending}  = {ok}");
                                }
                                else
                                {
                                    _logger?.LogInfo(LogLevel.Verbose,
                                        () => "---DB has record of SAME pending FW update for " + fwPending);
                                    settingSaved = true;
                                }
                            }
                            else
                            {
                                Logger?.LogError(() => "Setting is null");
                            }
                        }
                        else
                        {
                            Logger?.LogError("_appSettings is null");
                        }

                        var tasks = new List<Task>();
                        // Delay(-1) never ends on its own, so the continuation runs only when the
                        // source cancels after suggestedTimeout seconds, and then sets TimedOut.
                        // With a timeout of 0, the value when the parameter is missing, the timer
                        // branch finishes almost at once.
                        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(suggestedTimeout)))
                        {
                            var ct = Task.Delay(-1, cts.Token)
                                    .ContinueWith(_ =>
                                    {
                                        _logger?.LogInfo(LogLevel.Normal,
                                            () => "---FWUpdate Task timer timed out with new fw status = " +
                                                  fwUpdStatus);
                                        result = CompletionCodeEnum.TimedOut;
                                    });

                            tasks.Add(ct);
                            // The poll branch makes up to three status reads. Setting retries to
                            // -1 on success makes the next check fail and ends the loop. Both
                            // branches write result, success, fwUpdStatus, fWUpdateType and
                            // retries through captured locals.
                            var at = AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                            {
                                retries = 3;
                                while (retries-- > 0)
                                {
                                    _logger?.LogInfo(LogLevel.Normal, () => "---Wait for AFU update count=" + retries);

                                    success = await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(CurrentDevice, (returnFwUpdStatus) =>
                                    {
                                        _logger?.LogInfo(LogLevel.Normal,
                                            () => "---Wait for AFU update version =" + _deviceFirmwareVersion + " Status=" + returnFwUpdStatus);

                                        fwUpdStatus = returnFwUpdStatus;
                                    }, (deviceFWUpdateType) =>
                                    {
                                        _logger?.LogInfo(LogLevel.Normal,
                                                () => "---Wait for AFU update count=" + deviceFWUpdateType);
                                        fWUpdateType = deviceFWUpdateType;

                                    }, (errString) =>
                                    {
                                        _logger?.LogInfo(LogLevel.Normal,
                                            () => "GetFirmwareUpdateStatus returns a an error inside AFU retries = " + retries + " Er: " + errString);
                                    });

                                    if (success)
                                    {
                                        retries = -1;
                                        _logger?.LogInfo(LogLevel.Normal,
                                            () => "return is success result =" + result + " fwUpdStatus = " +
                                                  fwUpdStatus + " fWUpdateType = "
                                                  + fWUpdateType);
                                    }
                                    else
                                    {
                                        _logger?.LogInfo(LogLevel.Normal,
                                            () => "return is NOT success result =" + result + " fwUpdStatus = " +
                                                  fwUpdStatus + " retries = " + retries);

                                    }

                                }
                            });
                            tasks.Add(at);

                            // WhenAny resumes when the first branch finishes, and the token source
                            // is disposed when the using block ends.
                            await Task.WhenAny(tasks);
                        }
                        // TimedOut is checked before success, so once the timer has set it, that
                        // code is reported even if a poll read succeeded.
                        if (result == CompletionCodeEnum.TimedOut)
                        {
                            _logger?.LogInfo(LogLevel.Normal, () => "kick AFU timed out");
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Normal,
                                () => "fwUpdStatus = " + fwUpdStatus + " on task done with success " + success);

                            if (success)
                            {
                                result = CompletionCodeEnum.Success;
                                if (_appSettings != null)
                                {

                                    // The pending record is written only when no matching record
                                    // was found earlier and both the uuid and the firmware version
                                    // are present. A failed save is logged but leaves the result
                                    // at Success.
                                    if (!settingSaved && !string.IsNullOrWhiteSpace(uuid) &&
                                        !string.IsNullOrWhiteSpace(_deviceFirmwareVersion))
                                    {
                                        _logger?.LogInfo(LogLevel.Verbose,
                                            () => "---DB record SET for pending FW update for " +
                                                  _deviceFirmwareVersion);

                                        success = await CommonHelper.SaveSetting("FWUpdatePending_" + uuid.ToLower(),
                                            _deviceFirmwareVersion);
                                        if (!success)
                                        {
                                            _logger?.LogError(() => "Failed to save app settings for FWUpdatePending_ ");
                                        }
                                    }
                                }
                                else
                                {
                                    Logger?.LogError("_appSettings is null");
                                }
                            }
                            else if (fwUpdStatus == firstFwUpdStatus)
                            {
                                result = CompletionCodeEnum.FwUpdatePutNotAcceptedByPrinter;
                            }
                            else
                            {
                                result = CompletionCodeEnum.FWUpdateNonSucessFinalState;
                            }

                        }
                    }

                }
                catch (OperationCanceledException ocex)
                {
                    // After a cancellation, completion is still reported below with UserCancelled.
                    _logger?.LogException("PerformTriggerFwUpdate", ocex);
                    result = CompletionCodeEnum.UserCancelled;
                }

                if (!string.IsNullOrWhiteSpace(treeAsText))
                {
                    _sessionData.nonData.base64Result = treeAsText;
                }
                // Completion goes to the general session data, and an undelivered one is recorded
                // as not complete.
                if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, fromUserSession: false))
                {
                    _actionCommands.AddNotComplete(owsAction, result);
                }
            }

            _logger?.LogExit(() => $"---PerformSetupCommand PerformTriggerFwUpdate " + result + " with fwUpdStatus" + result.ToString());
        }
        #endregion
    }
}
