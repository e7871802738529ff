/*
 * Runs a forced sign-in requested by an OWS action and reports the outcome back to OWS.
 * PerformForceSignInHp builds the auth query parameters and shows the logon screen, with
 * device-manager login handling turned off. It then passes the outcome to ValidateResultSigninHP,
 * which grades it and resolves which org to use. With more than one org, that method saves its
 * arguments in instance fields, shows the org selector and returns without reporting. PostSigninHP
 * stores the user token, updates the webview and sets the action's completion state. Each step
 * picks _userSessionData or _sessionData according to fromUserSession.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using IXVEVO.Ows;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Returns the value stored under key in the logon service's last authorization callback,
        /// or null when there is no callback or no such key. Only the callback's keys, joined with
        /// commas, are written to the log; the values are not.
        /// </summary>
        private string GetLastAuthorizationCallbackParameter(string key)
        {
            var result = string.Empty;
            if (_logonService?.LastAuthorizationCallback != null)
            {
                result = string.Join(",", _logonService?.LastAuthorizationCallback?.Select(x => x.Key));
            }
            _logger?.LogInfo(LogLevel.Unmasked, () => $" GetLastAuthorizationCallbackParameter key:{key} count:{_logonService?.LastAuthorizationCallback?.Count} {result}");
            return _logonService?.LastAuthorizationCallback?.ContainsKey(key) == true ? _logonService.LastAuthorizationCallback[key] : null;
        }
        /// <summary>
        /// Perform the Force Signin-IXVEVO flow based on the value of OwsAction
        /// </summary>
        private async Task PerformForceSignInHp(OwsAction owsAction, bool fromUserSession = false)
        {
            // The action's command name becomes part of the timestamp and telemetry labels, such
            // as "Start_Perform" plus the command, so each run can be matched with its End_Perform
            // entry in PostSigninHP.
            _logger?.LogEnter("---PerformForceSignInHp");
            var actionString = owsAction.command.ToString();
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_Perform" + actionString, DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, null, "/", "StartPerformForceSignInHp", null, null, null);
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ControlButtonClicked, "ForceSignInHp", null, "/", null, "SignIn", null, null);

            //  Idle values in case of server unavailable or power down...
            var result = CompletionCodeEnum.InvalidParameter;
            // An empty string means no hide_create value was sent; it is passed unchanged to
            // ShowLoginScreen.
            var strhideCreate = string.Empty;
            // Used when the action supplies no prompt of its own. It is also added to the query
            // parameters later if the parsed authUrlQueryParams carry no "prompt" key.
            string prompt = "login";
            var oobeShowPage = string.Empty;
            var createAccount = false;

            // Stays Manual unless ValidateResultSigninHP finds an existing tenant-bound session.
            // It only affects the login tracking event.
            LoginMethod loginMethod = LoginMethod.Manual;

            var authUrlQueryParams = new Dictionary<string, string>();

            // When authUrlQueryParams is present, the action's separate prompt and hide_create
            // params are ignored. The parsed parameters, plus consent and appInstanceId, form the
            // whole query.
            if (owsAction.Params.ContainsKey("authUrlQueryParams"))
            {
                try
                {
                    ParseAuthUrlQueryParams(owsAction, authUrlQueryParams);
                }
                catch (Exception ex)
                {
                    // A parse failure is only logged. Sign-in continues with whatever entries were
                    // parsed before the failure, possibly none.
                    _logger?.LogException("parse authUrlQueryParams as JArray object failed", ex);
                }
                // add consent query param if we have printer sign in consent
                if (CommonHelper != null)
                {
                    // Dictionary.Add runs outside any try, so the parsed parameters must not
                    // already contain a "consent" key.
                    string consent = await CommonHelper.GetConsentAsString();
                    authUrlQueryParams.Add("consent",consent);
                }

                // Encryption and the Add both sit inside this try. If either fails, the error is
                // logged and the request goes ahead without appInstanceId. A null returned by
                // GetEncryptedString is still added as the value.
                try
                {
                    string appInstanceId = string.Empty;
                    // The app instance id comes from the same session object that the rest of the
                    // flow will update: user session data when fromUserSession is true, otherwise
                    // setup session data.
                    if (fromUserSession)
                    {
                        appInstanceId = await GetEncryptedString("appInstanceId", _userSessionData.setupApp.appInstanceID); 
                    }
                    else
                    {
                        appInstanceId = await GetEncryptedString("appInstanceId", _sessionData.setupApp.appInstanceID);
                    }
                    authUrlQueryParams.Add("appInstanceId", appInstanceId);
                }
                catch (Exception ex)
                {
                    _logger?.LogException("GetEncryptedString failed", ex);
                }

                foreach (var kvp in authUrlQueryParams)
                {
                    _logger?.LogInfo(LogLevel.Information, () => "---PerformSetupCommand PerformForceSignInHp authUrlQueryParams Key:" + kvp.Key + " Value:" + kvp.Value);
                }
            }
            else
            {
                if (owsAction.Params.ContainsKey("prompt"))
                {
                    // The null-conditional ToString means a prompt param holding null replaces
                    // "login" with null.
                    prompt = owsAction.Params["prompt"]?.ToString();
                    _logger?.LogInfo(LogLevel.Information, () => "---PerformSetupCommand PerformForceSignInHp prompt =" + prompt);
                }

                if (owsAction.Params.ContainsKey("hide_create"))
                {
                    strhideCreate = owsAction.Params["hide_create"]?.ToString();
                    _logger?.LogInfo(LogLevel.Information, () => "---PerformSetupCommand PerformForceSignInHp hide_create =" + strhideCreate);
                }
            }

            if (owsAction.Params.ContainsKey("continuationUrl"))
            {
                // oobeShowPage starts as an empty string. It becomes null only if continuationUrl
                // is present with a null value, which skips the entire sign-in block below.
                oobeShowPage = owsAction.Params["continuationUrl"]?.ToString();
                _logger?.LogInfo(LogLevel.Information, () => "---PerformSetupCommand PerformForceSignInHp url = " + oobeShowPage);
            }

            _logger?.LogInfo(LogLevel.Information, () => "---PerformSetupCommand PerformForceSignInHp oobeShowPage : " + oobeShowPage);

            // setStatusCode is filled in by ShowLoginScreen's status callback and later becomes
            // the ResponseCode of the completion event.
            var setStatusCode = 0;
            var loggedInUserId = string.Empty;
            var tenantless = false;

            // Example: with no continuationUrl param, oobeShowPage stays "" and the login screen
            // is still shown. Only an explicit null skips it, and then nothing is reported to OWS.
            if (oobeShowPage != null)
            {
                if (ShellTitleBar == null)
                {
                    ShellTitleBar = OobeArgs.OobeSetupHelper.ShellTitleBar;
                }

                try
                {
                    if (_logonService != null)
                    {
                        // Any non-null access code counts as an existing sign-in, even an empty
                        // one.
                        var isUserAlreadyLoggedIn = _logonService.AccessCode != null;
                        if (isUserAlreadyLoggedIn)
                        {
                            loggedInUserId = LogonServiceActive.Instance.UserId;

                            // A token with no tenant_id claim is treated as tenantless. The flag
                            // is checked again after login, since the login may replace that
                            // token.
                            if (String.IsNullOrWhiteSpace(LogonServiceActive.Instance.GetAccessTokenClaim("tenant_id")))
                            {
                                tenantless = true;
                                _logger?.LogError("---PerformSetupCommand PerformForceSignInHp user has a tenantless token");
                            }
                        }

                        if (_useBrowserAuthenticator)
                        {
                            // With the browser authenticator, the title bar shows a Skip button
                            // wired to CancelButtonHandler while the login is open. The code after
                            // the login restores the bar.
                            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                ShellTitleBar.CancelButtonTitle = _resourceInstance.GetString(@"SkipButton/Content");
                                ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
                                ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
                            });
                        }

                        // disable the device manager notification while sigining in IXVEVO to printer
                        _deviceManager.DisableLoginChangedHandling();

                        // for new ows we need this prompt parameter
                        if (!authUrlQueryParams.ContainsKey("prompt"))
                        {
                            authUrlQueryParams.Add("prompt", prompt);
                        }
                        

                        _logger?.LogInfo(LogLevel.Information, () => "--- Starts PerformForceSignInHp");
                        bool isValid;
                        try
                        {
                            // The credential callback does nothing, and createAccount is always
                            // false here. Only the status-code callback captures data, writing
                            // into setStatusCode.
                            isValid = await _logonService.ShowLoginScreen
                            ((credential) =>
                                { },
                            // createAccount == true indicates show create account button to user, false indicates user needs to know the PIN (which is not common to guest users)
                            createAccount, (value) =>
                                {
                                    setStatusCode = value;
                                },
                                strhideCreate, authUrlQueryParams, null);
                        }
                        finally
                        {
                            // enable the device manager notification
                            _deviceManager.EnableLoginChangedHandling();
                        }

                        SetSignInHpDiagnostics(fromUserSession, setStatusCode);

                        // user in the tenantless token will be the signed in user at this point
                        if (tenantless && !String.IsNullOrWhiteSpace(LogonServiceActive.Instance.GetAccessTokenClaim("tenant_id")))
                        {
                            tenantless = false;
                        }

                        // The initial result, InvalidParameter, is passed in.
                        // ValidateResultSigninHP keeps it when an existing session has a
                        // tenantless token.
                        result = await ValidateResultSigninHP(isValid, isUserAlreadyLoggedIn, tenantless, loginMethod, owsAction, fromUserSession, result, oobeShowPage, setStatusCode, loggedInUserId);

                        // On a valid login, reporting to OWS is left to ValidateResultSigninHP and
                        // the org-selection path it starts, so this method must not also call
                        // PostSigninHP.
                        if (isValid)
                        {
                            if (_useBrowserAuthenticator)
                            {
                                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    ShellTitleBar.CancelButtonTitle = string.Empty;
                                    ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false);
                                });
                            }

                            // needs a return here so client will do the retry
                            return;
                        }
                    }
                    else
                    {
                        // Without a logon service nothing is shown. The action is reported as
                        // LostCommunication through PostSigninHP below.
                        result = CompletionCodeEnum.LostCommunication;
                    }
                }
                catch (OperationCanceledException oce)
                {
                    _logger?.LogException(nameof(PerformForceSignInHp), oce);
                    result = CompletionCodeEnum.UserCancelled;
                }

                if (_useBrowserAuthenticator)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ShellTitleBar.CancelButtonTitle = string.Empty;
                        ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false);
                    });
                }

                // Reached only for an invalid login, a cancellation or a missing logon service.
                // The result then describes that failure.
                await PostSigninHP(owsAction,tenantless, fromUserSession, result, oobeShowPage, setStatusCode, loggedInUserId);
            }
        }

        /// <summary>
        /// Grades the login outcome and resolves which org to use. It returns the final result,
        /// which PerformForceSignInHp ignores when the login was valid. The loginMethod argument is
        /// a copy, so the Auto set here is seen only by the tracking call at the end of this
        /// method.
        /// </summary>
        private async Task<CompletionCodeEnum> ValidateResultSigninHP(bool isValid, bool isUserAlreadyLoggedIn, bool isTenantLessToken, LoginMethod loginMethod, OwsAction owsAction, bool fromUserSession, CompletionCodeEnum result, string oobeShowPage, int setStatusCode, string loggedInUserId)
        {
            _logger?.LogEnter(() => $"ValidateResultSigninHP isValid:{isValid} isUserAlreadyLoggedIn:{isUserAlreadyLoggedIn} isTenantLessToken:{isTenantLessToken}");
            if (isValid)
            {
                // Example: valid login, existing session, tenant_id present gives
                // CannotBeDoneAgainAlreadyPerformed with LoginMethod.Auto. Valid login, no earlier
                // session gives Success. Existing session with a tenantless token keeps the
                // incoming result.
                if (isUserAlreadyLoggedIn)
                {
                    if (!isTenantLessToken)
                    {
                        result = CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed;
                        loginMethod = LoginMethod.Auto;
                    }
                    else
                    {
                        _logger?.LogError("isUserAlreadyLoggedIn but isTenantLessToken");
                    }
                }
                else
                {
                    result = CompletionCodeEnum.Success;
                }

                // UserOrgs must be initialized before GetOrgsForUser. If _logonService is null it
                // stays uninitialized and the Instance call follows regardless.
                if (!UserOrgs.Initialized)
                {
                    if (_logonService != null)
                    {
                        UserOrgs.Initialize(_logonService, _developerSettings, _logger);
                    }
                    else
                    {
                        _logger?.LogError("_logonService is null");
                    }
                }

                var showOrgPicker = true;
                UserOrg selectedOrg = null;

                List<UserOrg> listOrg = null;
                var count = 0;
                // The org count is returned directly, while the list arrives through the callback.
                // The branches below treat a count above 1, exactly 1, and anything else,
                // including -1, separately.
                count = await UserOrgs.Instance.GetOrgsForUser(_myPrinters, (v) => listOrg = v);

                if (isUserAlreadyLoggedIn)
                {
                    // check if their is a selected org in the already signed in session
                    selectedOrg = UserOrgs.Instance.CurrentSelectedOrg;
                    // don't show org selector if the selected org is not of type print
                    if (selectedOrg != null && selectedOrg.TypeOfOrg != OrgType.Print)
                    {
                        showOrgPicker = false;
                    }
                    else
                    {
                        showOrgPicker = true;
                    }
                }

                Logger?.LogInfo(LogLevel.Information, () => $"selectedOrg: {selectedOrg?.OrgId} showOrgPicker:{showOrgPicker} count:{count}");

                if (showOrgPicker)
                {
                    if (count >= 1)
                    {
                        // With one or more orgs, the arguments are kept in fields before the org
                        // is finished. With several orgs this method returns without reporting, so
                        // these fields are the only copy of the values left.
                        _owsAction = owsAction;
                        _fromUserSession = fromUserSession;
                        _result = result;
                        _oobeShowPage = oobeShowPage;
                        _setStatusCode = setStatusCode;
                        _loggedInUserId = loggedInUserId;
                    }

                    if (count > 1)
                    {
                        // OrgsList and DisplayOrgSelector are set on the UI thread, replacing the
                        // whole collection rather than changing the bound one item by item.
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            var orgsListCollection = new ObservableCollection<UserOrg>();
                            foreach (var org in listOrg)
                            {
                                _logger?.LogInfo(LogLevel.Information, () => $"orgName: {org.OrgName}, IsSelected: {org.IsSelected}");
                                orgsListCollection.Add(org);
                            }
                            OrgsList = orgsListCollection;
                            DisplayOrgSelector = true;

                        });

                        // This early return skips the login tracking and print-queue telemetry
                        // below. Completion waits for the user's org choice.
                        _logger?.LogExit(() => $"1 {result}");
                        return result;
                    }
                    else if (count == 1)
                    {
                        // A single org is used directly, without showing the selector.
                        var org = listOrg[0];
                        await FinishSigninHp(org, fromUserSession);
                    }
                    else
                    {
                        // called only if count is -1
                        if (count == -1)
                        {
                            // With count -1, a non-empty access token lacking tenant_id marks the
                            // session tenantless, even if the login screen reported success.
                            if (!string.IsNullOrWhiteSpace(_logonService.AccessCode) && String.IsNullOrWhiteSpace(LogonServiceActive.Instance.GetAccessTokenClaim("tenant_id")))
                            {
                                isTenantLessToken = true;
                                _logger?.LogError("3 user has a tenantless token");
                            }

                            // if some MFP (only certain series we have seen) return success for device POLL but returns tenantless token, 
                            // reset the error to internal error
                            // (mini-launch will display  INTERNAL ERROR browser message)

                            if (isTenantLessToken && result == CompletionCodeEnum.Success)
                            {
                                _logger?.LogInfo(LogLevel.Information, () => $"isTenantLessToken: {isTenantLessToken}, result: {result} so setting {CompletionCodeEnum.CommandFailedUnknownFailure}");
                                result = CompletionCodeEnum.CommandFailedUnknownFailure;
                            }
                        }

                        // The current tokens are copied into the session object chosen by
                        // fromUserSession, because PostSigninHP sends that object's user record in
                        // PerformPutUserToken.
                        if (fromUserSession)
                        {
                            _userSessionData.user.authz_access_token = _logonService.AccessCode;
                            _userSessionData.user.hpid_id_token = _logonService.IdToken;
                        }
                        else
                        {
                            _sessionData.user.authz_access_token = _logonService.AccessCode;
                            _sessionData.user.hpid_id_token = _logonService.IdToken;
                        }


                        // This path reports to OWS directly and returns before the tracking block,
                        // so no login tracking event is sent for it.
                        await PostSigninHP(owsAction, isTenantLessToken, fromUserSession, result, oobeShowPage, setStatusCode, loggedInUserId);
                        _logger?.LogExit(() => $"2 tenantless account {result}");
                        return result;
                    }
                }
                else
                {
                    // With the picker skipped, the arguments are saved the same way as above
                    // before finishing with the already selected org.
                    _owsAction = owsAction;
                    _fromUserSession = fromUserSession;
                    _result = result;
                    _oobeShowPage = oobeShowPage;
                    _setStatusCode = setStatusCode;
                    _loggedInUserId = loggedInUserId;

                    await FinishSigninHp(selectedOrg, fromUserSession);
                }
            }
            else
            {
                // For an invalid login, the logon service's cancel flag decides between
                // UserCancelled and a generic failure. Both session tokens are blanked so
                // PostSigninHP does not send old values.
                if (_logonService.LoginCancelled)
                {
                    result = CompletionCodeEnum.UserCancelled;
                }
                else
                {
                    result = CompletionCodeEnum.CommandFailedUnknownFailure;
                }

                if (fromUserSession)
                {
                    _userSessionData.user.authz_access_token = string.Empty;
                    _userSessionData.user.hpid_id_token = string.Empty;
                }
                else
                {
                    _sessionData.user.authz_access_token = string.Empty;
                    _sessionData.user.hpid_id_token = string.Empty;
                }
            }
            if (TrackerSingleton.Instance != null)
            {
                // The tracked outcome follows isValid alone, not the graded result. A valid login
                // whose result stays InvalidParameter is still tracked as success.
                GenericTaskResult loginResult = isValid ? GenericTaskResult.success : GenericTaskResult.error;
                await TrackerSingleton.Instance.TrackHpcLogin(loginResult, LoginAction.Login, loginMethod).ConfigureAwait(false);
                _logger.LogInfo(LogLevel.Unmasked, () => $"TrackHpcLogin {loginResult}  flow:{TrackerSingleton.Instance.AppFlow}");

                await TrackerSingleton.Instance.PdsmqApi.TrackPrintQueueInfoAsync();
            }

            _logger?.LogExit(() => $"4 {result}");

            // Associated devices are read after every path that reaches this point and are passed
            // to the print-queue telemetry.
            var assoc = (_deviceManager.DeviceDiscoveryService.GetRegisteredProvider(DeviceProviderId.Associated) as IAssociatedDeviceProvider);
            IList<DiscoveredDevice> assocDevices = await assoc.GetAssociatedDevicesAsync();

            DataCollector.Instance.CreatePrintQueueInfoTemeletry(assocDevices);
            return result;
        }

        /// <summary>
        /// Method called after user sign-in to IXVEVO to post tokens to ows, update the webview and complete the ows action.
        /// </summary>
        private async Task PostSigninHP(OwsAction owsAction, bool isTenantlessToken, bool fromUserSession, CompletionCodeEnum result,
           string oobeShowPage, int setStatusCode, string loggedInUserId)
        {
            _logger?.LogEnter(() => $"PostSigninHP result:{result}  isTenantLessToken:{isTenantlessToken} fromUserSession:{fromUserSession}");

            var cmd = owsAction.command.ToString();

            if (oobeShowPage != null)
            {
                // A token that now carries tenant_id clears the tenantless flag, whatever the
                // caller passed.
                if (!string.IsNullOrWhiteSpace(LogonServiceActive.Instance.GetAccessTokenClaim("tenant_id")))
                {
                    isTenantlessToken = false;
                }

                // The user token is stored only for Success or CannotBeDoneAgainAlreadyPerformed.
                // If storing it fails, the result becomes CommandFailedUnknownFailure, and that
                // failure is what the webview and OWS receive.
                if (result == CompletionCodeEnum.Success || result == CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed)
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("callPatchToken", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, null, "/", "CallPatchUserToken", null, null, null);
                    if (!await PerformPutUserToken(fromUserSession ? _userSessionData.user : _sessionData.user, fromUserSession))
                    {
                        result = CompletionCodeEnum.CommandFailedUnknownFailure;
                    }
                }
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("callUpdateOws", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, null, "/", "ShowContinuationUrl", null, null, null);
            // The webview is updated on every path, including when oobeShowPage is null, using the
            // possibly downgraded result.
            await UpdateWebview(oobeShowPage, result);

            var cannotBeDoneAgainAlreadyPerformed = false;

            var owsEvents = new List<OwsEvent>();

            // One event goes with the completion call. It carries the login screen's status code,
            // the command name and the chosen session's jsonResult.
            OwsEvent setActioncompleteEvent = new OwsEvent
            {
                ResponseCode = setStatusCode,
                Description = cmd,
                Details = fromUserSession ? _userSessionData.nonData.jsonResult : _sessionData.nonData.jsonResult
            };

            owsEvents.Add(setActioncompleteEvent);


            if (fromUserSession)
            {
                // The session object and the boolean must agree. True goes with user session data,
                // false with setup session data.
                cannotBeDoneAgainAlreadyPerformed = await _owsLib.SetActionCompletion(owsAction, result, _userSessionData, true, owsEvents.ToArray());
            }
            else
            {
                cannotBeDoneAgainAlreadyPerformed = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, owsEvents.ToArray());
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("SetActionCompletion_Perform" + cmd, DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, null, "/", "ActionComplete" + cmd, null, null, null);

            if (loggedInUserId != _logonService.UserId)
            {
                loggedInUserId = _logonService.UserId;
            }

            // A false return means the completion was not marked as already performed, so the
            // action and its result are kept in _actionCommands as not complete.
            if (!cannotBeDoneAgainAlreadyPerformed)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_Perform" + cmd, DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, null, "/", "EndPerform" + cmd, null, null, null);

            _logger?.LogExit(() => $"---PerformForceSignInHp returns {result}");
        }

        /// <summary>
        /// Encrypt the key value pair and return the encrypted string for the key
        /// </summary>
        private async Task<string> GetEncryptedString(string key, string value)
        {
            Logger?.LogEnter();

            string encryptedString = null;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            IDictionary<string, string> eDict = null;

            dict.Add(key, value);

            Logger?.LogInfo(LogLevel.Information, () => $"Dictionary Before encryption:" + String.Join(",", dict.Select(x => x.Key + "=" + x.Value)));

            // Encrypt hands back the encrypted dictionary through the callback. Its boolean result
            // decides whether eDict is read at all.
            bool result = await Encrypt(dict, (encryptedDict) => 
            { 
                eDict = encryptedDict; 
            });

            Logger?.LogInfo(LogLevel.Information, () => $"Dictionary After encryption:" + String.Join(",", dict.Select(x => x.Key + "=" + x.Value)));

            if (result)
            {
                // If the encrypted dictionary has no entry for the key, an error is logged and
                // null is returned instead of the plain value.
                if (eDict.ContainsKey(key))
                {
                    eDict.TryGetValue(key, out encryptedString);
                }
                else
                {
                    Logger?.LogError(() => $"Can't find the Value for " + key);
                }
            }
            else
            {
                Logger?.LogError($"encrypt Dictionary failed");
            }

            Logger?.LogExit(() => $"encryptedString return: " + encryptedString);

            return encryptedString;
        }
    }
}
