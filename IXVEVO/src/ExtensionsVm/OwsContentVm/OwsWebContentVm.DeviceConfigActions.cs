/*
 * Handles device-configuration actions received as OWS actions. Most Perform methods read their
 * inputs from owsAction.Params and call the device operation service on CurrentDevice. They turn
 * the outcome into a CompletionCodeEnum and report it through _owsLib.SetActionCompletion, queuing
 * it with _actionCommands.AddNotComplete when that report fails. Enabling web services on a Gen1
 * printer first resets and checks the firmware-update state, then starts ePrint registration and
 * polls until it is registered, fails or times out, while a shared reference count keeps a
 * periodic actions timer alive across overlapping calls. ConvertToCloudServices turns a JObject
 * into CloudServices by round-tripping it through JSON text and records an OWS event when that
 * fails.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Ows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace  IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Reports usage-data collection consent. Settings are sent to the device only when
        /// PrinterBasedUsageTrackingOptinSetting holds "True" and userConsent is exactly "optedIn".
        /// Every other combination completes with Success without touching the device.
        /// </summary>
        private async Task PerformConfigDeviceAnalytics(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformConfigDeviceAnalytics");
            // This default is overwritten on every path that reaches the completion report, so
            // InvalidParameter is never reported from this method.
            var result = CompletionCodeEnum.InvalidParameter;
            var usageDataCollectionSettings = new UsageDataCollectionSettingsContainer();

            string userConsentString = string.Empty;
            string devicePurposeString = string.Empty;
            string numOfEmployeesMin = string.Empty;
            string numOfEmployeesMax = string.Empty;

            // A missing key leaves the value as an empty string, while a key that is present with
            // a null value yields null through ?.ToString().
            if (owsAction.Params.ContainsKey("userConsent"))
            {
                userConsentString = owsAction.Params["userConsent"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformSetupCommand PerformConfigDataAnalytics userConsentString param = {userConsentString}");
            if (owsAction.Params.ContainsKey("devicePurpose"))
            {
                devicePurposeString = owsAction.Params["devicePurpose"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformSetupCommand PerformConfigDataAnalytics devicePurposeString param = {devicePurposeString}");

            // The employee range is read only for the exact, case-sensitive purpose "business".
            // Any other purpose leaves both bounds empty.
            if (!string.IsNullOrWhiteSpace(devicePurposeString) && (devicePurposeString == "business"))
            {
                if (owsAction.Params.ContainsKey("numberOfEmployeesMin"))
                {
                    numOfEmployeesMin = owsAction.Params["numberOfEmployeesMin"]?.ToString();
                }
                _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformSetupCommand PerformConfigDataAnalytics numOfEmployeesMin param = {numOfEmployeesMin}");
                if (owsAction.Params.ContainsKey("numberOfEmployeesMax"))
                {
                    numOfEmployeesMax = owsAction.Params["numberOfEmployeesMax"]?.ToString();
                }
                _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformSetupCommand PerformConfigDataAnalytics numOfEmployeesMax param = {numOfEmployeesMax}");
            }

            // The comparison with bool.TrueString ("True") and with "optedIn" is ordinal and
            // case-sensitive, so "true" or "OptedIn" falls into the else branch and reports
            // Success.
            if (PrinterBasedUsageTrackingOptinSetting?.SettingValue == bool.TrueString && userConsentString == "optedIn")
            {
                usageDataCollectionSettings.UserConsent = UserConsentEnum.OptedIn;

                // A purpose string that is not in the map, including an empty one, leaves
                // DevicePurpose at the container's default value.
                if (OwsCommunication.Abstractions.Conventions.DevicePurposeStringToDevicePurposeEnumMap.ContainsKey(devicePurposeString))
                {
                    usageDataCollectionSettings.DevicePurpose = OwsCommunication.Abstractions.Conventions.DevicePurposeStringToDevicePurposeEnumMap[devicePurposeString];
                }

                // Bounds are applied only when the mapped purpose is Business. They are passed on
                // as the raw strings, without parsing, and a blank bound is left unset.
                if (usageDataCollectionSettings.DevicePurpose == DevicePurposeEnum.Business)
                {
                    // set the number of employees for business devices
                    if (!string.IsNullOrWhiteSpace(numOfEmployeesMin))
                    {
                        usageDataCollectionSettings.NumberOfEmployeesMin = numOfEmployeesMin;
                    }

                    if (!string.IsNullOrWhiteSpace(numOfEmployeesMax))
                    {
                        usageDataCollectionSettings.NumberOfEmployeesMax = numOfEmployeesMax;
                    }
                }

                try
                {
                    // A false return maps to LostCommunication. Only OperationCanceledException is
                    // caught here, so any other exception leaves the method before the completion
                    // is reported.
                    if (await _deviceManager.DeviceOperationService.SetUsageDataCollectionSettings(CurrentDevice, usageDataCollectionSettings))
                    {
                        result = CompletionCodeEnum.Success;
                    }
                    else
                    {
                        result = CompletionCodeEnum.LostCommunication;
                    }
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogException("PerformConfigDeviceAnalytics", e);
                    result = CompletionCodeEnum.UserCancelled;
                }
            }
            else
            {
                result = CompletionCodeEnum.Success;
            }

            _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformConfigDeviceAnalytics call SetActionCompletion {result}");
            // If the completion cannot be delivered, the action and its result are handed to
            // _actionCommands.AddNotComplete.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, null))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformConfigDeviceAnalytics");
        }

        /// <summary>
        /// Enables web services on a Gen1 printer. It refuses with EnableFailedFwUpdateReqd when a
        /// mandatory firmware update is required. Otherwise it runs ePrint registration and, on
        /// Success, stores the registration state and cloud ID in _sessionData.nonData.
        /// </summary>
        private async Task PerformEnableWebServicesForGen1Printer(OwsAction owsAction, int suggestedTimeout, bool waitForCompletion)
        {
            var result = CompletionCodeEnum.InvalidParameter;

            try
            {
                // While a session URL is set, overlapping calls share one timer that first fires
                // after 30 s and then every 30 s. _timerCount counts the active calls, so the
                // first call creates the timer and the last one disposes it.
                if (_sessionUrl != null)
                {
                    if (_getActionsTimer == null)
                    {
                        _getActionsTimer = new System.Threading.Timer(_timerDelegate, null, 30000, 30000);
                        _timerCount = 1;
                        _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformEnableWebServicesForGen1Printer _getActionsTimer start _timerCount = {_timerCount}");
                    }
                    else
                    {
                        _timerCount++;
                        _logger?.LogInfo(LogLevel.Info, () => $"---PerformEnableWebServicesForGen1Printer _getActionsTimer incremented _timerCount = {_timerCount}");
                    }
                }

                string setPrinterId = string.Empty;
                RegistrationStateReasonEnum setStateReason = RegistrationStateReasonEnum.None;
                EPrintRegistrationState setEPrintRegistrationState = EPrintRegistrationState.None;
                FWUpdateStatus setFWUpdateStatus = FWUpdateStatus.Idle;
                FWUpdateType setFWUpdateType = FWUpdateType.None;

                // first ensure that the printer is not in a state where it needs to do a firmware update
                if (await GetFwUpdateState(
                    value => setFWUpdateStatus = value,
                    value => setFWUpdateType = value, true) && setFWUpdateStatus == FWUpdateStatus.UpdateRequired && setFWUpdateType == FWUpdateType.Mandatory)
                {
                    result = CompletionCodeEnum.EnableFailedFwUpdateReqd;
                    // The jump skips registration but still runs the timer release and the
                    // completion report below.
                    goto EndEnableWebservicesForGen1Printers;
                }

                // Registration results come back through the setter callbacks. The state and
                // printer ID reach session data only when the result is Success.
                result = await PerformEPrintRegistrationForGen1(suggestedTimeout,
                                                                value => setEPrintRegistrationState = value,
                                                                value => setPrinterId = value,
                                                                value => setStateReason = value);
                if (result == CompletionCodeEnum.Success)
                {
                    _sessionData.nonData.registrationState = setEPrintRegistrationState.ToString();
                    _sessionData.nonData.cloudID = setPrinterId;
                }

            }
            catch (OperationCanceledException e)
            {
                _logger?.LogException("PerformEnableWebServicesForGen1Printer", e);
                result = CompletionCodeEnum.UserCancelled;
            }

        // Every path arrives here, including the cancellation catch, so the timer count is always
        // balanced against the increment above.
        EndEnableWebservicesForGen1Printers:
            if (_sessionUrl != null)
            {
                // Only the last user disposes the timer and clears the field, so a later call
                // creates a new one. The others decrement the count.
                if (_getActionsTimer != null && _timerCount <= 1)
                {
                    _timerCount = 0;
                    _getActionsTimer.Dispose();
                    _getActionsTimer = null;
                    _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformEnableWebServicesForGen1Printer _getActionsTimer disposed _timerCount = {_timerCount}");
                }
                else
                {
                    _timerCount--;
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformEnableWebServicesForGen1Printer _getActionsTimer decremented _timerCount = {_timerCount}");
                }
            }

            // The completion is reported only when the action carries a resultUrl.
            if(!string.IsNullOrWhiteSpace(owsAction.resultUrl))
            {
                if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, null))
                {
                    _actionCommands.AddNotComplete(owsAction, result);
                }
            }

            // The cancellation is rethrown after the timer has been released and the completion
            // reported, so the caller still sees it.
            if (result == CompletionCodeEnum.UserCancelled)
            {
                throw new OperationCanceledException("User cancelled");
            }
        }

        /// <summary>
        /// Converts a JObject to CloudServices by serializing it to JSON text and deserializing
        /// that text. Null input returns null without any event. On a conversion error it returns
        /// null and records an OWS event that carries the JSON text (null if serialization itself
        /// failed), the exception message and its HResult as the status code.
        /// </summary>
        private CloudServices ConvertToCloudServices(JObject cdmAvatarRegistration)
        {
            _logger?.LogEnter("");
            CloudServices cdmjson = null;
            string str = null;
            Exception e1 = null;
            if (cdmAvatarRegistration != null)
            {
                try
                {
                    str = JsonConvert.SerializeObject(cdmAvatarRegistration);
                    cdmjson = JsonConvert.DeserializeObject<CloudServices>(str);

                }
                catch (Exception e)
                {
                    e1 = e;
                    _logger?.LogException("Error in json convert", e);
                }

                if (e1 != null)
                {
                    StringResponseResult objResultOut = new StringResponseResult();

                    objResultOut.AdditionalData.Add("ErrorDataValve", e1.Message);
                    objResultOut.Content = str;
                    objResultOut.StatusCode = e1.HResult;

                    // Log a likely Filter Error
                    _logger.LogError("likely Filter Error in CheckCdmCloudServiceState 1");
                    AddOwsEvent(objResultOut, "GET", OwsEventProtocol.HTTP, "com.hp.cdm.service.cloudServices.version.1/avatarRegistration");
                }
            }

            _logger?.LogExit(()=>$"cdmjson:{cdmjson}");
            return cdmjson;
        }

        /// <summary>
        /// First forces the firmware-update status back to Idle and starts an availability check
        /// only if the status then reads Idle. Otherwise it returns false. The return value is
        /// whether the check started or, when polling, whether the last status read succeeded. The
        /// setters are called only when polling and that last read succeeded.
        /// </summary>
        private async Task<bool> GetFwUpdateState(Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType, bool poll = false)
        {
            bool retValue = false;
            FWUpdateStatus fwUpdateStatus = await SetFwUpdateStatusToIdle();
            FWUpdateType fwUpdateType = FWUpdateType.None;

            if (fwUpdateStatus == FWUpdateStatus.Idle)
            {
                bool success = await _deviceManager.DeviceOperationService.InitiateCheckFWUpdateAvailibility(CurrentDevice);
                retValue = success;

                // The initiation result is kept in _gen2FirmwareUpdateInitSuccess whether or not
                // polling follows.
                _gen2FirmwareUpdateInitSuccess = retValue;  // used in another function

                // right now the GetFwUpdateStatus just returns a string but does not wait while we check.  Since we don't want to 
                // await the above from waiting too long, we need to poll for some status change we don't care about and get the new
                // updated answer.
                if (poll && success)
                {
                    // The loop polls every 500 ms until UpdateRequired or UpdateAvailable appears.
                    // Starting at 5000, the budget is checked after each decrement, so reads
                    // happen at 5000, 4500 and on down to 0: 11 reads in about 5.5 s. On timeout
                    // the setters receive the last status read, such as Idle.
                    int timeout = 5 * 1000;
                    bool done = false;
                    do
                    {
                        success = await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(CurrentDevice, value => fwUpdateStatus = value, value => fwUpdateType = value, null);
                        retValue = success;
                        if (fwUpdateStatus == FWUpdateStatus.UpdateRequired || fwUpdateStatus == FWUpdateStatus.UpdateAvailable)
                        {
                            done = true;
                        }
                        else
                        {
                            await Task.Delay(500);
                            timeout -= 500;
                        }
                    } while (timeout >= 0 && !done);

                    if (success)
                    {
                        setFWUpdateStatus(fwUpdateStatus);
                        setFWUpdateType(fwUpdateType);
                    }
                    else
                    {
                        _logger?.LogError("---OobeStartOwsViewModel::GetFwUpdateState failed to get FW Update status");
                    }
                }
            }
            _logger?.LogInfo(LogLevel.Debug, ()=>$"---OobeStartOwsViewModel::GetFwUpdateState result = {retValue}");
            return retValue;
        }

        /// <summary>
        /// Reads the current status, returning UpdateAvailable if the first read fails, which makes
        /// GetFwUpdateState skip its check. A non-Idle status triggers a reset and a verifying
        /// read, then one more reset if the status is still not Idle. The value returned is the one
        /// read before that second reset.
        /// </summary>
        private async Task<FWUpdateStatus> SetFwUpdateStatusToIdle()
        {
            FWUpdateStatus fwUpdateStatus = FWUpdateStatus.UpdateAvailable;
            if (await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(CurrentDevice, value => fwUpdateStatus = value, value => { }, null))
            {
                if (fwUpdateStatus != FWUpdateStatus.Idle)
                {
                    // Put the Firmware Update Status to IDLE to restore idle state to the printer.
                    await _deviceManager.DeviceOperationService.InitiateResetFWUpdateState(CurrentDevice);
                    _logger?.LogInfo(LogLevel.Debug, "---OobeStartOwsViewModel::SetFwUpdateStatusToIdle tried to set FWUpdateStatus to Idle");
                    // now verify
                    if (await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(CurrentDevice, value => fwUpdateStatus = value, value => { }, null) && fwUpdateStatus != FWUpdateStatus.Idle)
                    {
                        // try again to be safe
                        await _deviceManager.DeviceOperationService.InitiateResetFWUpdateState(CurrentDevice);
                        _logger?.LogInfo(LogLevel.Debug, "---OobeStartOwsViewModel::SetFwUpdateStatusToIdle UpdateState tried to set FWUpdateStatus to Idle again");
                    }
                }
            }

            return fwUpdateStatus;
        }

        /// <summary>
        /// Starts ePrint registration, then polls the ePrint settings every 10 s. The budget has a
        /// floor of 90 s: suggestedTimeout 30 gives 30000, which is raised to 90000 and allows nine
        /// polls, while 120 gives 12 polls. If registration cannot be started, the result is
        /// LostCommunication.
        /// </summary>
        private async Task<CompletionCodeEnum> PerformEPrintRegistrationForGen1(int suggestedTimeout,
                                                                                Action<EPrintRegistrationState> setEPrintRegState,
                                                                                Action<string> setPrnterId,
                                                                                Action<RegistrationStateReasonEnum> setStateReason)
        {
            CompletionCodeEnum retValue = CompletionCodeEnum.LostCommunication;

            if (await _deviceManager.DeviceOperationService.InitiateEPrintRegistrationState(CurrentDevice))
            {
                int timeout = suggestedTimeout * 1000;

                if (timeout < 90000)
                {
                    timeout = 90000;
                }
                EprintSettingsContainer ePrintSettingsContainer = null;
                var ePrintRegState = EPrintRegistrationState.None;
                var printerId = string.Empty;
                bool done = false;

                do
                {
                    // The wait comes before each read, so the first read happens 10 s after
                    // registration is started.
                    await Task.Delay(10000);
                    timeout -= 10000;

                    var outStatus = await _deviceManager.DeviceOperationService.GetEprintSettings(CurrentDevice, value => ePrintSettingsContainer = value, null, _valve);

                    if (outStatus && ePrintSettingsContainer != null)
                    {
                        // The latest non-None state and non-blank cloud ID are kept across polls,
                        // so a later read that returns None or a blank ID does not erase earlier
                        // values. A failed read only uses up time.
                        if (ePrintSettingsContainer.RegistrationState != EPrintRegistrationState.None)
                        {
                            ePrintRegState = ePrintSettingsContainer.RegistrationState;
                        }
                        if (!string.IsNullOrWhiteSpace(ePrintSettingsContainer.CloudId))
                        {
                            printerId = ePrintSettingsContainer.CloudId;
                        }
                    }

                    // TimedOut is set before the state checks, so a Registered state or a failure
                    // reason seen on the final poll overrides it in the same pass.
                    if (timeout <= 0)
                    {
                        done = true;
                        retValue = CompletionCodeEnum.TimedOut;
                    }

                    if (outStatus)
                    {
                        // Registration succeeds only on the Registered state; the printer ID
                        // passed back may still be empty if no poll returned a cloud ID.
                        if(ePrintRegState == EPrintRegistrationState.Registered)
                        {
                            done = true;
                            setEPrintRegState(ePrintRegState);
                            setPrnterId(printerId);
                            retValue = CompletionCodeEnum.Success;
                        }
                        else if(ePrintSettingsContainer != null && ePrintSettingsContainer.StateReason != RegistrationStateReasonEnum.None)
                        {
                            done = true;
                            _logger?.LogError(()=> $"---OobeStartOwsViewModel::PerformEPrintRegistrationForGen1 failed to enable Web Services. Registration state = {ePrintRegState.ToString()}. Timeout = {timeout}");
                            setEPrintRegState(ePrintRegState);

                            if (ePrintSettingsContainer.StateReason == RegistrationStateReasonEnum.DeviceOffline)
                            {
                                retValue = CompletionCodeEnum.LostCommunication;
                            }
                            else if (ePrintSettingsContainer.StateReason == RegistrationStateReasonEnum.InsufficientAuthorization)
                            {
                                retValue = CompletionCodeEnum.InsufficientPermission;
                            }
                        }
                    }
                } while (!done);
            }
            else
            {
                _logger?.LogError("---OobeStartOwsViewModel::PerformEPrintRegistrationForGen1 failed to initialize ePrint registration");
            }

            return retValue;
        }

        /// <summary>
        /// Sets the device's OOBE stage. The "stage" value is matched case-insensitively to
        /// InsertInk or LoadMainTray, and anything else, including an empty value, completes with
        /// InvalidParameter.
        /// </summary>
        private async Task PerformSetSetupOOBEStage (OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformSetSetupOOBEStage");

            var result = CompletionCodeEnum.InvalidParameter;

            string oobeStageVal = string.Empty;
            OobeNameEnum oobeName = OobeNameEnum.None;

            if (owsAction.Params.ContainsKey("stage"))
            {
                oobeStageVal = owsAction.Params["stage"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, ()=>$"---PerformSetupCommand PerformSetSetupOOBEStage param = {oobeStageVal}");

            // The value is null only when the key is present with a null value. Both null and an
            // unmatched stage report InvalidParameter.
            if (oobeStageVal != null)
            {
                if (string.Equals(oobeStageVal, "insertInk", StringComparison.OrdinalIgnoreCase))
                {
                    oobeName = OobeNameEnum.InsertInk;
                }
                else if (string.Equals(oobeStageVal, "loadMainTray", StringComparison.OrdinalIgnoreCase))
                {
                    oobeName = OobeNameEnum.LoadMainTray;
                }

                if (oobeName != OobeNameEnum.None)
                {
                    try
                    {
                        // stick with the retry as we need to cover how OWS works between IOS/Android and Gen1/Gen2...
                        var retries = 5;
                        bool succeeded = false;
                        while (!succeeded && --retries >= 0 && !IsFlowCancelled)
                        {
                            if (await _deviceManager.DeviceOperationService.SetSetupOobeStage(CurrentDevice, oobeName))
                            {
                                result = CompletionCodeEnum.Success;
                                succeeded = true;
                            }
                        }

                        if (!succeeded)
                        {
                            result = CompletionCodeEnum.LostCommunication;
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        _logger?.LogException("PerformSetSetupOOBEStage", e);
                        result = CompletionCodeEnum.UserCancelled;
                    }
                }
                else
                {
                    result = CompletionCodeEnum.InvalidParameter;
                }
            }
            else
            {
                result = CompletionCodeEnum.InvalidParameter;
            }

            // The result is reported even after a cancellation. Unlike the Gen1 path, the
            // cancellation is not rethrown here.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, null))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit(()=>$"---PerformSetSetupOOBEStage returns {result}");
        }
    }
}
