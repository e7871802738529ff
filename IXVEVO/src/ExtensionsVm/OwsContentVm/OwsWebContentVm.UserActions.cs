/*
 * Carries out OWS setup actions against the current printer: pen calibration, skipping automatic
 * calibration, the setup-completed flag, country and language, and sign-in. The calibration,
 * skip-calibration, completed-flag and locale handlers each work out a CompletionCodeEnum from
 * device service calls and report it through _owsLib.SetActionCompletion. If that report returns
 * false, the action and its code are queued with _actionCommands.AddNotComplete. Sign-in instead
 * hands its outcome to ValidateResultSigninHP and, unless sign-in is valid, to PostSigninHP. The
 * handlers share CurrentDevice, _deviceManager and the session data, and most of them map
 * OperationCanceledException to UserCancelled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using Newtonsoft.Json;
using TelteTor;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        #region User Actions

        /// <summary>
        /// Performs the "CalibratePrinter" command for OWS startup
        /// </summary>
        private async Task PerformCalibratePrinter( OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformCalibratePrinter", false, "", "PerformCalibratePrinter");

            // Every branch below assigns result before it is reported, so this starting value is
            // never sent.
            CompletionCodeEnum result = CompletionCodeEnum.LostCommunication;

            // The alignment mode decides the outcome: Scan and Ask_User go on to check the
            // calibration state, Align gives CommandNotSupported, and any other mode gives
            // CommandFailedUnknownFailure.
            PenAlignmentMode penCalMode =
                await _deviceManager.DeviceOperationService.GetPenAlignmentMode(CurrentDevice);


            if (penCalMode == PenAlignmentMode.Scan ||
                penCalMode == PenAlignmentMode.Ask_User)
            {
                PenCalibrationState penCalib =
                        await _deviceManager.DeviceOperationService.GetCalibrationState(CurrentDevice);

                // In the Needs_Calibration_Paper_Loaded state the command does nothing on the
                // device and reports CommandNotSupported.
                if (penCalib != PenCalibrationState.Needs_Calibration_Paper_Loaded)
                {
                    // A printer that is already calibrated reports
                    // CannotBeDoneAgainAlreadyPerformed and its state is not written again.
                    if (penCalib == PenCalibrationState.Calibrated)
                    {
                        result =
                            CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed;
                    }
                    else
                    {
                        try
                        {
                            // The device is marked calibrated by setting its state. Only
                            // cancellation is caught, so any other exception leaves the method
                            // before the result is reported.
                            await _deviceManager.DeviceOperationService.SetCalibrationState(
                                   CurrentDevice, PenCalibrationState.Calibrated);
                            result = CompletionCodeEnum.Success;
                        }
                        catch (OperationCanceledException ex)
                        {
                            _logger?.LogException("PerformCalibratePrinter", ex);
                            result = CompletionCodeEnum.UserCancelled;
                        }
                    }
                }
                else
                {
                    result = CompletionCodeEnum.CommandNotSupported;
                }
            } else if (penCalMode == PenAlignmentMode.Align)
            {
                result = CompletionCodeEnum.CommandNotSupported;
            }
            else
            {
                result= CompletionCodeEnum.CommandFailedUnknownFailure;
            }


            //Sends the result
            var completed = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
            // A report that could not be delivered is kept with its code so the action can be
            // completed later.
            if (!completed)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit("---PerformCalibratePrinter", false, "", "PerformCalibratePrinter");

        }

        private async Task PerformSkipCalibration(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformSkipCalibrationePrinter", false, "", "PerformSkipCalibration");

            // InvalidParameter is what gets reported when no alert carries an
            // automatic-calibration acknowledgement, for example when the alert list is empty or
            // null.
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;

            List<ProductStatus> productStatusList = null;
            // Both locals are filled only through the callbacks given to GetLedmStatusAndAlerts;
            // alertTable stays null if its callback is never invoked.
            ProductAlertTable alertTable = null;

            // get LEDM status and alerts
            await _deviceManager.DeviceOperationService.GetLedmStatusAndAlerts(CurrentDevice,
                productStatus => productStatusList = productStatus,
                productAlertTable => alertTable = productAlertTable);

            // check if we have the alert to stop autocalibration
            if (alertTable != null && alertTable.ProductAlertsList != null && alertTable.ProductAlertsList.Count > 0)
            {
                // The outer loop goes on after a match. A later alert that also matches is
                // acknowledged as well, and its outcome overwrites result.
                foreach( ProductAlert alert in alertTable.ProductAlertsList)
                {
                    // An alert matches only if it is the pens-out-of-alignment alert on the
                    // dynamic product status resource, lists the user-action detail type, and has
                    // at least one user action.
                    if (alert.ProductStatusAlertId == ProductStatusAlertIDEnum.INK_PENS_ARE_OUT_OF_ALIGNMENT &&
                        alert.ResourceType == WellKnownResources.ProductStatusDyn.ResourceType &&
                        alert.AlertDetailsTypesList != null && alert.AlertDetailsTypesList.Count >= 1 &&
                        alert.AlertDetailsTypesList.Contains(AlertDetailTypeEnum.AlertDetailUserActionType) &&
                        alert.ProductAlertDetails.AlertDetailUserActionType != null && alert.ProductAlertDetails.AlertDetailUserActionType.Count >= 1 )
                    {
                        // we should have a user action to acknowledge automatic calibration
                        foreach (UserAction userAction in alert.ProductAlertDetails.AlertDetailUserActionType)
                        {
                            // Acknowledge automatic pen calibration request
                            if (userAction == UserAction.AckAutomaticCalibrationSelected)
                            {
                                // A true acknowledgement gives Success and a false one gives
                                // LostCommunication.
                                bool succeeded = await AcknowledgeStatusAlert(alert, userAction);
                                if (succeeded == true)
                                {
                                    result = CompletionCodeEnum.Success;
                                }
                                else
                                {
                                    result = CompletionCodeEnum.LostCommunication;
                                }
                                // This break ends the scan of this alert's user actions only.
                                break;
                            }
                        }
                    }
                }
            }

            //Sends the result
            var completed = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
            // A report that could not be delivered is queued, as in the calibration handler.
            if (!completed)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit("---PerformSkipCalibration", false, "", "PerformSkipCalibration");
        }

        /// <summary>
        /// Sends the printer an acknowledgement of one user action on an alert and returns whether
        /// the device accepted it. A null alert returns false without any device call.
        /// </summary>
        private async Task<bool> AcknowledgeStatusAlert(ProductAlert productAlert, UserAction userAction)
        {
            bool succeeded = false;
            if (productAlert != null)
            {
                ProductAlert productAlertToSend = productAlert;
                List<UserAction> userActionsList = new List<UserAction>();
                userActionsList.Add(userAction);
                // The alert that is sent carries only the chosen action. For example, an alert
                // listing several actions goes out with just [AckAutomaticCalibrationSelected].
                productAlertToSend.ProductAlertDetails.AlertDetailUserActionType = userActionsList;

                try
                {
                    // Only cancellation is caught here; succeeded then stays false, so the caller
                    // reports LostCommunication.
                    succeeded = await _deviceManager.DeviceOperationService.SendAlertActionAcknowledgment(CurrentDevice, productAlertToSend);
                }
                catch (OperationCanceledException ex)
                {
                    _logger?.LogException("", ex);
                }

                string logMsg = $"AcknowledgeStatusAlert: {productAlert.ProductStatusAlertId.ToString()}, {userAction.ToString()} - bSucceeded: {succeeded.ToString()}";
                _logger?.LogInfo(LogLevel.Debug, () => logMsg, false, "", "AcknowledgeStatusAlert");
            }

            return succeeded;
        }

        /// <summary>
        /// Writes the OOBE-completed flag to the printer and, at the same time, refreshes and saves
        /// the user's device list after sign-in. The two steps run as parallel tasks, and the
        /// outcome is reported through either the user session or the setup session.
        /// </summary>
        private async Task PerformSetOWSSetupCompletedFlag(OwsAction owsAction, bool fromUserSession = false)
        {
            _logger?.LogEnter("---PerformSetOWSSetupCompletedFlag", false, "", "PerformSetOWSSetupCompletedFlag");

            var result = CompletionCodeEnum.InvalidParameter;


            string oobeCompletedVal = string.Empty;
            var oobeCompleted = false;

            // Without a "completed" key the value stays the empty string, which is not null. The
            // method then goes ahead with oobeCompleted false. A key whose value is null skips all
            // work and reports InvalidParameter.
            if (owsAction.Params.ContainsKey("completed"))
            {
                oobeCompletedVal = owsAction.Params["completed"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Debug, () => $"--- PerformSetOWSSetupCompletedFlag param = {oobeCompletedVal}", false, "", "PerformSetOWSSetupCompletedFlag");

            if (oobeCompletedVal != null)
            {
                // Only "true", ignoring case, sets the flag. Any other text, such as "yes", leaves
                // it false.
                if (string.Equals(oobeCompletedVal, "true", StringComparison.OrdinalIgnoreCase))
                {
                    oobeCompleted = true;
                }

                if (string.Equals(oobeCompletedVal, "false", StringComparison.OrdinalIgnoreCase))
                {
                    oobeCompleted = false;
                }

                // Set by the device-refresh task to tell whether the token change updated the
                // device list.
                bool changed = false;

                List<Task> tasks = new List<Task>();

                // This task and addDevice below run at the same time through Task.Run. Only this
                // task writes result, and both read CurrentDevice.
                Task setOwsOobeCompleted = Task.Run(async () =>
                {
                    try
                    {
                        // Because of the pre-decrement, the loop sees retries 4, 3, 2, 1 and 0,
                        // which gives at most five attempts. It stops early once the write
                        // succeeds or IsFlowCancelled becomes true.
                        int retries = 5;
                        bool succeeded = false;
                        while (!succeeded && --retries >= 0 && !IsFlowCancelled)
                        {
                            // When _developerSettings is null or IsSkipOwsCompleted is set, each
                            // pass makes no device call. The five passes then run out and the
                            // result becomes LostCommunication.
                            if (_developerSettings != null && !_developerSettings.IsSkipOwsCompleted)
                            {
                                if (await _deviceManager.DeviceOperationService.SetOwsOobeCompleted(CurrentDevice,
                                        oobeCompleted))
                                {
                                    // OwsSetupCompleted becomes true after any successful write,
                                    // even when the value written was false.
                                    result = CompletionCodeEnum.Success;
                                    OwsSetupCompleted = true;
                                    succeeded = true;
                                }
                            }
                        }

                        // Used up retries, or a cancelled flow with no success, both end as
                        // LostCommunication.
                        if (!succeeded)
                        {
                            result = CompletionCodeEnum.LostCommunication;
                        }

                        _logger?.LogInfo(LogLevel.Debug, $"SetOwsOobeCompleted done");
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Cancellation during the write overrides everything else and reports
                        // UserCancelled.
                        _logger?.LogException("SetOWSSetupCompletedFlag", ex);
                        result = CompletionCodeEnum.UserCancelled;
                    } 
                });
                tasks.Add(setOwsOobeCompleted);

                //used for soft logon, OwsCommand requests to be logged into exceed with device, so we add to needsAdded
                Task addDevice = Task.Run(async () =>
                {
                    // With no selected device, an SMB organisation user has CurrentDevice added to
                    // the app's devices and selected. Other users skip the refresh below because
                    // nothing is selected.
                    if (_deviceManager.SelectedItem == null)
                    {
                        //This will happen at least once for SMB user sign-in during UV, since a default printer with uuid 'updateThis' is used for initialization.
                        _logger?.LogError("***SelectedItem is null***");
                        if (UserOrgs.IsUserOrgSmb)
                        {
                            _logger?.LogInfo(LogLevel.Debug, "SMB org user signed in during OWS, setting CurrentDevice as SelectedItem");
                            _deviceManager.AppUserDevices.Add(CurrentDevice);
                            _deviceManager.SelectedItem = CurrentDevice;
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Debug, "NOT SMB org user", true);
                        }
                    }

                    if (_deviceManager.SelectedItem != null)
                    {
                        _logger?.LogInfo(LogLevel.Debug, "force Call GetAuthorizedClaimedPrinters");
                        // The device list is refreshed with force set to true. Tenancy and claim
                        // data are synced and devices saved only when this reports a change.
                        changed = await _deviceManager.UpdateOnTokenChange(true);
                        if (changed)
                        {
                            _logger?.LogInfo(LogLevel.Debug, "UpdateOnTokenChange done");
                            //if the selected device tenanct is different from UV Device tenant
                            if (_deviceManager.SelectedItem.Uuid == CurrentDevice.Uuid)
                            {
                                if (_deviceManager.SelectedItem.TenancyId != CurrentDevice.TenancyId)
                                {
                                    _logger?.LogInfo(LogLevel.Debug, "found match UUID but not matching tenancyID");

                                    CurrentDevice.TenancyId = _deviceManager.SelectedItem.TenancyId;
                                    // CurrentDevice is cleared of IsRemovedFromTenancy only for a
                                    // non-empty tenancy id, but ForceWrite clears the flag on the
                                    // matched stored device in every case.
                                    if (!string.IsNullOrEmpty(_deviceManager.SelectedItem.TenancyId))
                                    {
                                        CurrentDevice.IsRemovedFromTenancy = false;
                                    }

                                    ForceWrite(CurrentDevice, _deviceManager.SelectedItem.TenancyId);
                                }

                                //this will update the claim status for the printer in UV.
                                if (_deviceManager.SelectedItem.IsClaimedPrinter != CurrentDevice.IsClaimedPrinter)
                                {
                                    CurrentDevice.IsClaimedPrinter = _deviceManager.SelectedItem.IsClaimedPrinter;
                                }
                            }

                            // Devices are saved only after a reported change, so the tenancy and
                            // claim updates above are written here.
                            await _deviceManager.SaveApplicationDevicesAsync();
                            _logger?.LogInfo(LogLevel.Debug, "save done");
                        }
                    }
                });
                tasks.Add(addDevice);
                // Both tasks are awaited together. An exception from either one, other than the
                // cancellation caught in the first, leaves this method before any result is
                // reported.
                await Task.WhenAll(tasks);
                _logger?.LogInfo(LogLevel.Debug, $"WhenAll done");
            }
            else
            {
                result = CompletionCodeEnum.InvalidParameter;
            }

            //Sends the result
            var completed = false;
            // An action coming from the user session is reported with _userSessionData and the
            // extra true argument; every other action uses _sessionData.
            if (fromUserSession)
            {
                completed = await _owsLib.SetActionCompletion(owsAction, result, _userSessionData, true);
            }
            else
            {
                completed = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
            }

            if (!completed)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit("---SetOWSSetupompletedFlag", false);
        }

        /// <summary>
        /// Finds the first entry equal to currentDevice, using DeviceDataContract.Equals, in a
        /// snapshot list of AllUserDevices. It sets that entry's tenancy id and clears its
        /// removed-from-tenancy flag, and only logs when no entry matches.
        /// </summary>
        private void ForceWrite(DeviceDataContract currentDevice, string tenantId)
        {
            List<DeviceDataContract> list = new List<DeviceDataContract>();
            list.AddRange(_deviceManager.AllUserDevices);
            //perform match
            DeviceDataContract match = list.FirstOrDefault(d => d.Equals(currentDevice));

            if (match != null)
            {
                match.TenancyId = tenantId;
                match.IsRemovedFromTenancy = false;
                return;
            }
            _logger?.LogInfo(LogLevel.Debug, "match not found");
        }

        /// <summary>
        /// privedes the implementation for setup commad that set the country and language for oobe
        /// </summary>
        private async Task PerformSetLocale(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformSetLocale", false, "", "PerformSetLocale");
            // Sets the printer's country or region and its language from the action parameters,
            // then reports the outcome on the setup session.
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;

            string oobeCountryToSet = string.Empty;
            string oobeLanguageToSet = string.Empty;

            try
            {
                var isSuccessfull = false;

                if (owsAction.Params.ContainsKey("country"))
                {
                    // A missing key leaves the empty string, and a null value gives null. The
                    // whitespace checks below skip either case.
                    oobeCountryToSet = owsAction.Params["country"]?.ToString();
                    
                }
                _logger?.LogInfo(LogLevel.Debug, () => "---PerformSetupCommand PerformSetLocale param = " + oobeCountryToSet, false);

                if (owsAction.Params.ContainsKey("language"))
                {
                    oobeLanguageToSet = owsAction.Params["language"]?.ToString();
                }
                _logger?.LogInfo(LogLevel.Debug, () => "---PerformSetupCommand PerformSetLocale param = " + oobeLanguageToSet, false);

                if (!string.IsNullOrWhiteSpace(oobeCountryToSet))
                {
                    isSuccessfull = await _deviceManager.DeviceOperationService.SetCountryAndRegionName(CurrentDevice, oobeCountryToSet);

                    // Retries happen only when the EWS password is known. With reps starting at 2,
                    // the post-decrement check allows two more attempts, three in total.
                    if (!isSuccessfull && PrinterEWSPassword == PasswordStatusEnum.Known)
                    {
                        int reps = 2;
                        while (!isSuccessfull && reps-- > 0)
                        {
                            isSuccessfull = await _deviceManager.DeviceOperationService.SetCountryAndRegionName(CurrentDevice, oobeCountryToSet);
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(oobeLanguageToSet))
                {
                    // The language outcome overwrites isSuccessfull. When a language is given, the
                    // report reflects only the language: a failed country change followed by a
                    // successful language change still reports Success.
                    isSuccessfull = await _deviceManager.DeviceOperationService.SetDeviceLanguage(CurrentDevice, oobeLanguageToSet);

                    if (!isSuccessfull && PrinterEWSPassword == PasswordStatusEnum.Known)
                    {
                        int reps = 2;
                        while (!isSuccessfull && reps-- > 0)
                        {
                            isSuccessfull = await _deviceManager.DeviceOperationService.SetDeviceLanguage(CurrentDevice, oobeLanguageToSet);
                        }
                    }
                }

                // With neither country nor language given, isSuccessfull stays false and the
                // report is LostCommunication rather than InvalidParameter.
                if ( isSuccessfull == true)
                {
                    result = CompletionCodeEnum.Success;
                }
                else
                {
                    result = CompletionCodeEnum.LostCommunication;
                }
            }
            catch (OperationCanceledException ex)
            {
                _logger?.LogException("PerformSetLocale", ex);
                result = CompletionCodeEnum.UserCancelled;

            }
            var completed = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
            if (!completed)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit("---PerformSetLocale", false);
        }

        /// <summary>
        /// Performs the "SigninHP" command for OWS startup.
        /// OWS requests UV to sign into IXVEVO with either signup or signin screen.
        /// After sign-in at OWS it also create/sign-in an exceed printer account on the service for OOBE purpose.
        /// Then OWS requests device service to intereact with exceed printer account so that partial onboarding for the printer can be completed after OOBE
        /// </summary>
        private async Task PerformSignInHp(OwsAction owsAction, bool fromUserSession = false)
        {
            // Signs the user in by fetching a token silently or by showing the sign-in or sign-up
            // screen, shaped by the action's parameters. ValidateResultSigninHP and PostSigninHP
            // then report the outcome.
            _logger?.LogEnter("---PerformSignInHp", false, "", "PerformSignInHp");

            var functionToWatch = owsAction.command.ToString();
            // Records a start timestamp under "Start_Perform" plus the command name, in the
            // round-trip "O" format.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_Perform" + functionToWatch, DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, null,  screenPath:"/", controlName: "StartPerformSignInHp");

            var result = CompletionCodeEnum.InvalidParameter;

            var showSignInOrSignUp = string.Empty;
            var oobeShowPage = string.Empty;
            var createAccount = false;
            var loginMethod = LoginMethod.Manual;

            // Query parameters take priority. When "authUrlQueryParams" is present,
            // "accountLandingPage" is ignored.
            Dictionary<string, string> authUrlQueryParams = new Dictionary<string, string>();
            if (owsAction.Params.ContainsKey("authUrlQueryParams"))
            {
                try
                {
                    // A parse failure is logged, and sign-in continues with whatever the
                    // dictionary holds.
                    ParseAuthUrlQueryParams(owsAction, authUrlQueryParams);    
                }
                catch (Exception ex)
                {
                    _logger?.LogException("parse authUrlQueryParams as JArray object failed", ex);
                }
                if (CommonHelper != null)
                {
                    var consent = await CommonHelper.GetConsentAsString();
                    // The parsed parameters must not already contain "consent" or "appInstanceId",
                    // since Dictionary.Add throws on a duplicate key and nothing here catches
                    // that.
                    authUrlQueryParams.Add("consent", consent);
                }

                // The app instance id is passed in encrypted form. _userSessionData.setupApp must
                // be set when query parameters are present.
                var appInstanceId = await GetEncryptedString("appInstanceId", _userSessionData.setupApp.appInstanceID);
                authUrlQueryParams.Add("appInstanceId", appInstanceId);

                foreach (var pair in authUrlQueryParams)
                {
                    _logger?.LogInfo(LogLevel.Debug, () => $"---PerformSetupCommand PerformSignInHp authUrlQueryParams Key:{pair.Key} Value:{pair.Value}", false);
                }
            }
            else if (owsAction.Params.ContainsKey("accountLandingPage"))
            {
                showSignInOrSignUp = owsAction.Params["accountLandingPage"]?.ToString();

                _logger?.LogInfo(LogLevel.Debug, () => "---PerformSetupCommand PerformSignInHp param =" + showSignInOrSignUp, false);
            }
            if (owsAction.Params.ContainsKey("continuationUrl"))
            {
                oobeShowPage = owsAction.Params["continuationUrl"]?.ToString();

                _logger?.LogInfo(LogLevel.Debug, () => "---PerformSetupCommand PerformSignInHp url = " + oobeShowPage, false);
            }

            // check for either one, uv OWS will use default behaviour with default login screen
            if (authUrlQueryParams.Count == 0 && string.IsNullOrWhiteSpace(showSignInOrSignUp)) 
            {
                // With no query parameters and no landing page, sign-up is the default. This also
                // happens when "authUrlQueryParams" was given but parsing added nothing and
                // CommonHelper is null.
                showSignInOrSignUp = "signup";
            }

            var setStatusCode = 0;
            var loggedInUserId = string.Empty;
            // The block is skipped only when "continuationUrl" or "accountLandingPage" carries a
            // null value. In that case this method reports no completion at all.
            if ((authUrlQueryParams.Count > 0 || (authUrlQueryParams.Count == 0 && showSignInOrSignUp != null)) && oobeShowPage != null)
            {
                // createAccount is set only when no auth URL query parameters were given and the
                // landing page is signup.
                if (authUrlQueryParams.Count == 0 && string.Equals(showSignInOrSignUp, "signup", StringComparison.OrdinalIgnoreCase))
                {
                    createAccount = true;

                    _logger?.LogInfo(LogLevel.Debug, () => $"---PerformSetupCommand PerformSignInHp createAccount = {createAccount}", false);
                }
                
                try
                {
                    if (_logonService != null)
                    {
                        // A non-null access code counts as already signed in. That user's id is
                        // kept so the later steps can compare it with the signed-in account.
                        var isUserAlreadyLoggedIn = _logonService.AccessCode != null;

                        if (isUserAlreadyLoggedIn)
                        {
                            loggedInUserId = _logonService.UserId;
                        }

                        // Login change handling is paused while the token is fetched or the login
                        // screen shows, and resumed afterwards, also when the user cancels.
                        _deviceManager.DisableLoginChangedHandling();
                        bool isValid;
                        try
                        {
                            // A single requirement with the default requirement type and a value
                            // of 0.
                            var tokenRequirements = new List<TokenLifetimeRequirement>
                            {
                                new TokenLifetimeRequirement(default(TokenLifetimeRequirementType), 0)
                            };
                            // The silent token fetch uses the current tenancy's organisation id.
                            // Only if it fails is the login screen shown, with "prompt" set to
                            // "consent" unless the caller already gave a prompt.
                            isValid = await _logonService.FetchToken(tokenRequirements, false, _logonService.CurrentTenancy?.OrgId);
                            if (!isValid)
                            {
                                if (!authUrlQueryParams.ContainsKey("prompt"))
                                {
                                    authUrlQueryParams.Add("prompt", "consent");
                                }
                                // The screen's status code is captured through the callback. It
                                // then goes to diagnostics and to both result steps.
                                isValid = await _logonService.ShowLoginScreen(_ => {  }, createAccount, value => setStatusCode = value, authQueryParameters:authUrlQueryParams);

                            }
                        }
                        finally
                        {
                            _deviceManager.EnableLoginChangedHandling();
                        }

                        SetSignInHpDiagnostics(fromUserSession, setStatusCode);

                        // ValidateResultSigninHP works out the result from the sign-in outcome. A
                        // valid sign-in returns here, so PostSigninHP below runs only after
                        // failure, cancellation or a missing logon service.
                        result = await ValidateResultSigninHP(isValid, isUserAlreadyLoggedIn, false,
                            loginMethod, owsAction, fromUserSession, result, oobeShowPage, setStatusCode, loggedInUserId);

                        if (isValid) return;
                    }
                    else
                    {
                        // Without a logon service there is no way to sign in, so the result is
                        // LostCommunication.
                        result = CompletionCodeEnum.LostCommunication;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    _logger?.LogException("PerformSignInHp", ex);
                    result = CompletionCodeEnum.UserCancelled;
                }

                // PostSigninHP receives the code worked out above together with the continuation
                // URL, status code and previous user id.
                await PostSigninHP(owsAction, false, fromUserSession, result, oobeShowPage, setStatusCode, loggedInUserId);
            }
        }
        #endregion // User Actions
    }
}
