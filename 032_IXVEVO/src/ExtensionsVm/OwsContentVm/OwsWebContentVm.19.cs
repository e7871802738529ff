#region namespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json.Linq;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Http;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
#endregion namespace

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Implementation of OWS Action "GetInstantInkSuppliesInfo"
        /// </summary>
        /// <param name="owsAction"></param>
        /// <returns></returns>
        async Task PerformGetInstantInkSuppliesInfo(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformGetInstantInkSuppliesInfo");
            // The pre-decrement in the loop condition gives five attempts for a start value of 5.
            // Each failed attempt waits 100 ms, so about 0.4 s of waiting in total before giving
            // up.
            int retries = 5;
            bool success = false;
            InstantInkOfferStatusEnum setInstantInkOfferStatus = InstantInkOfferStatusEnum.Undefined;
            List<ConsumerConfigOobeInfoContainer> setConsumerConfigOobeInfoList = new List<ConsumerConfigOobeInfoContainer>();

            //////////////////////////////////////////////////////
            while ((--retries >= 0) && !IsFlowCancelled)
            {
                success = await _deviceManager.DeviceOperationService.GetConsumableConfigInfoForOobe(CurrentDevice,
                                                                                                     (resp) =>
                                                                                                     {
                                                                                                         if (resp != null)
                                                                                                         {
                                                                                                             // The callback replaces the local list with the one
                                                                                                             // it receives. An empty response still counts, so
                                                                                                             // the Count check below decides whether the session
                                                                                                             // data is touched.
                                                                                                             setConsumerConfigOobeInfoList.Clear();
                                                                                                             setConsumerConfigOobeInfoList = resp;
                                                                                                         }
                                                                                                     });
                if (success) break;
                await Task.Delay(100);
            }
            //////////////////////////////////////////////////////
            if (success && setConsumerConfigOobeInfoList.Count > 0)
            {
                // These four lists run in parallel, so entry i in each one describes the same
                // cartridge. They must be cleared and filled together, or the indexes drift apart.
                _sessionData.device.isSETUP.Clear();
                _sessionData.device.isTrial.Clear();
                _sessionData.device.supplyLevels.Clear();
                _sessionData.device.supplyStates.Clear();

                foreach (var cc in setConsumerConfigOobeInfoList)
                {
                    _sessionData.device.isSETUP.Add(cc.IsSetup);
                    _sessionData.device.isTrial.Add(cc.IsTrial);
                    // The cast drops the fraction of the remaining level, so 57.9 becomes 57.
                    _sessionData.device.supplyLevels.Add((int)cc.PercentageLevelRemaining);
                    _sessionData.device.supplyStates.Add(cc.ConsumableStateAsString);
                }
                // If the query succeeds but returns no cartridges, the result is LostCommunication
                // and the earlier session values stay as they were.
                success = true;
            }
            else success = false;

            //////////////////////////////////////////////////////
            var result = success ? CompletionCodeEnum.Success : CompletionCodeEnum.LostCommunication;
            // The offer status is read only after the supplies read succeeded. A failure here, or
            // an Undefined status, leaves result at Success and only skips the declaration update.
            retries = 5;
            success = false;
            if (result == CompletionCodeEnum.Success)
            {
                while ((--retries >= 0) && !IsFlowCancelled)
                {
                    success = await _deviceManager.DeviceOperationService.GetConsumerSubscriptionDeclaration(CurrentDevice,
                                                                                                             (resp) =>
                                                                                                                {
                                                                                                                    setInstantInkOfferStatus = resp;
                                                                                                                });
                    if (success) break;
                    await Task.Delay(100);
                }
                //////////////////////////////////////////////////////
                if (success && setInstantInkOfferStatus != InstantInkOfferStatusEnum.Undefined)
                {
                    _sessionData.device.initialInkSubscriptionDeclaration = MapToOwsString(setInstantInkOfferStatus.ToString());
                }
            }

            // If the completion cannot be delivered to the web content, it is queued as not
            // complete so it can be reported later.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
                _actionCommands.AddNotComplete(owsAction, result);
            _logger?.LogExit("---PerformGetInstantInkSuppliesInfo");
        }

        /// <summary>
        /// The Print Utility or FFU flow can invoke the enable device webservices Ows action. The call to enable the webservices is time consuming.
        /// So have been asked to into it asynchronously, i.e. waitforCompletion == false
        /// </summary>
        /// <param name="owsAction"></param>
        /// <returns></returns>
        async Task PerformEnableWebServices(OwsAction owsAction)
        {
            // A second request that arrives while an enable is already running returns at once and
            // reports no completion for that request.
            if (IsEnablingWebservices)
            {
                //fire & forget, don't wait
                return;
            }

            _logger?.LogEnter(() => $"---PerformEnableWebServices {owsAction.command}");
            // The flag is reset in finally, so an exception below, such as a non-numeric timeout,
            // cannot leave later requests ignored.
            try
            {
                // record the time stamps of call for post processing on enable webservice time when the data collection file is available on ivs
                IsEnablingWebservices = true;
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_PerformEnableWebServices", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                                                    DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartPerformEnableWebServices");

                var suggestedTimeout = 0;
                var waitForCompletion = false;

                //OWS says: "seconds to wait before giving up on completion"
                if (owsAction.Params.ContainsKey("timeout"))
                {
                    // A missing or null value gives 0. Text that is not a number throws.
                    suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
                }

                //OWS says: "true or false to indicate if method should wait for completion",
                //But simulator printers respond before enabling the webservices, and IVS api end polls for the response,
                //so may never know when the service is enabled
                if (owsAction.Params.ContainsKey("waitForCompletion"))
                {
                    // The comparison ignores case, so "True" and "TRUE" also turn waiting on.
                    if (owsAction.Params["waitForCompletion"]?.ToString()?.ToLower() == "true")
                    {
                        waitForCompletion = true;
                    }
                }
                _logger?.LogInfo(() => $"---PerformSetupCommand EnableWebServices param wait = {waitForCompletion} timeout = {suggestedTimeout}");
                // When waiting, any positive timeout is raised to at least 240 s, so 30 becomes
                // 240. A timeout of 0 stays 0.
                if (waitForCompletion && suggestedTimeout > 0 && suggestedTimeout < 240)
                {
                    suggestedTimeout = 240;
                }

                if (IsGen2orUcdePrinter)
                {
                    await PerformEnableWebServicesForGen2UCDEPrinter(
                        owsAction,
                        suggestedTimeout,
                        waitForCompletion);
                }
                else
                {
                    await PerformEnableWebServicesForGen1Printer(owsAction,
                        suggestedTimeout,
                        waitForCompletion);
                }
                _logger?.LogInfo("---PerformEnableWebServices back");
                
            }
            finally
            {
                IsEnablingWebservices = false;
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_PerformEnableWebServices", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                                                    DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndPerformEnableWebServices");
                _logger?.LogExit("---PerformEnableWebServices");
            }
        }

        private async Task PerformEnableWebServicesForGen2UCDEPrinter(OwsAction owsAction, int suggestedTimeout,
            bool waitForCompletion)
        {
            _logger?.LogEnter(() => $"---PerformEnableWebServicesForGen2Printer {owsAction.command}");
            var result = CompletionCodeEnum.Unknown;
            var retVal = false;
            IXVEVO.Jarvis.DeviceSvcs.Definitions.FWUpdateStatus setFWUpdateStatus = default;
            IXVEVO.Jarvis.DeviceSvcs.Definitions.FWUpdateType setFWUpdateType = default;
            JObject? jcdmCloudServices = null;
            JsonResponseResult? cloudServiceStateResult = null;
            bool done = false;
            // The timeout loop below measures its time from this stamp.
            var waitStart = DateTime.Now;
            if (!IsCdmCloudServicePrinter && !IsIccCheckSupportedPrinter())
            {
                //dont talk to gen2 printer for now
                _logger?.LogInfo(() => "---Gen2 non UCDEPrinter " + _sessionData.nonData.registrationState);
                result = CompletionCodeEnum.Success;
                retVal = true;
            }
            else
            {
                if (IsCdmCloudServicePrinter)
                {
                    done = false;
                    waitStart = DateTime.Now;
                    // These callbacks run while the registration call is pending and may change
                    // done, retVal and result while the polling loop below is running.
                    _deviceManager.DeviceOperationService.RegisterForDeviceOperationResult(
                        CurrentDevice,
                        (fwUpdateStatus) => setFWUpdateStatus = fwUpdateStatus,
                        (fwUpdateType) => setFWUpdateType = fwUpdateType,
                        (joState) =>
                        {
                            if (joState is not null)
                            {
                                _sessionData.device.cdmAvatarRegistration = joState;
                                CloudServices? css = ConvertToCloudServices(joState);
                                // The state has content but cannot be read as cloud services, so
                                // polling ends at once with DataValveFiltering.
                                if (css is null && !string.IsNullOrWhiteSpace(joState.ToString()))
                                {
                                    result = CompletionCodeEnum.DataValveFiltering;
                                    done = true;
                                    return;
                                }
                                if (css is not null)
                                {
                                    if (css.CloudServicesEnabled is FeatureEnabled.Enabled)
                                    {
                                        if (css.Registration is not null &&
                                            css.Registration.RegistrationState is
                                                RegistrationState.CloudAccountCreationComplete)
                                        {
                                            done = true;
                                            retVal = true;
                                            result = CompletionCodeEnum.Success;
                                            _logger?.LogInfo("InitiateCloudServiceRegistration RegistrationState registered SUCCESS!");
                                            //cdm done
                                        }
                                        // Cloud services are enabled but registration is not
                                        // complete yet. Keep the current result and let polling
                                        // continue.
                                        return;
                                    }
                                }
                                // Cloud services are missing or not enabled. This marks the result
                                // without ending the wait.
                                result = CompletionCodeEnum.CommandNotSupported;
                            }
                        },
                        (rt) =>
                        {
                            cloudServiceStateResult = rt;
                        });
                    // This object holds a single empty key with an empty value.
                    var koEmpty = new JObject {[""] = ""}; //server is not supposed to send with empty values
                    ModernControlPanelSettings? mcp = _deviceManager.DeviceOperationService
                        .CreateModernControlPanelSettings(_sessionData);
                    if (mcp is not null)
                    {
                        IHttpResponseMessage? response = null;
                        retVal = (await _deviceManager.DeviceOperationService
                            .InitiateCloudServiceRegistration(
                                CurrentDevice, mcp, owsAction.command, koEmpty,
                                (resp, content) =>
                                {
                                    response = resp;
                                    if (!resp.IsSuccessStatusCode)
                                    {
                                        _logger?.LogError(
                                            () =>
                                                $"InitiateCloudServiceRegistration returned {resp} content:{content}");
                                    }
                                })).IsSuccess;
                        // The loop checks done once a second until the timeout. With 240 s that is
                        // about 240 checks. With a timeout of 0 it ends on the first check. The
                        // callbacks set done; nothing in the loop does.
                        if (retVal)
                            while (!done)
                            {
                                if ((DateTime.Now - waitStart).TotalSeconds > suggestedTimeout)
                                {
                                    _logger?.LogInfo("TIMEOUT PerformEnableWebServicesForGen2UCDEPrinter initiateCloudRegistration");
                                    result = CompletionCodeEnum.UnableToResolveDeviceLocation;
                                    break;
                                }
                                // if the printer turns off during the call, due to the network state neither of both callbacks will fire 
                                // nor will the reply be complete
                                await Task.Delay(1000);
                            }

                        // These callbacks only store values, so state reports that arrive later
                        // can no longer change done or result.
                        done = false;

                        _deviceManager.DeviceOperationService.RegisterForDeviceOperationResult(
                            CurrentDevice,
                            (fwUpdateStatus) => setFWUpdateStatus = fwUpdateStatus,
                            (fwUpdateType) => setFWUpdateType = fwUpdateType,
                            (joActualSettings) => jcdmCloudServices = joActualSettings,
                            (rt) =>
                            {
                                cloudServiceStateResult = rt;
                            });
                        // retVal is true from here on, whatever the registration call and the wait
                        // returned.
                        retVal = true;
                    }
                }


                if (!IsCdmCloudServicePrinter && IsIccCheckSupportedPrinter())
                {
                    //iccCheck for network diagnostic
                    IXVEVO.Jarvis.DeviceSvcs.Definitions.NetworkDiagnosticsStatus status = default;
                    StringResponseResult? responseBefore = null;
                    StringResponseResult? responseAfter = null;
                    // status and responseBefore arrive through these callbacks. responseAfter
                    // arrives through the diagnostics call below.
                    _deviceManager.DeviceOperationService.RegisterForDeviceOperationResult(CurrentDevice,
                        (s) => status = s,
                        (rt) => responseBefore = rt,
                        (fwUpdateStatus) => setFWUpdateStatus = fwUpdateStatus,
                        (fwUpdateType) => setFWUpdateType = fwUpdateType);

                    var networkDiagnosticsSettings =
                        _deviceManager.DeviceOperationService.CreateNetworkDiagnosticsSettings(_sessionData);
                    if (retVal) retVal = networkDiagnosticsSettings is not null;
                    // Every path ends in a break, so the diagnostics call runs at most once.
                    while (retVal)
                    {
                        retVal = (await _deviceManager.DeviceOperationService.InitiateNetworkDiagnostics(
                            CurrentDevice, networkDiagnosticsSettings, true,
                            (rt) => responseAfter = rt)).IsSuccess;

                        var ev1 = CreateCompletedEventFromStringResponseResult(responseBefore);
                        var ev2 = CreateCompletedEventFromStringResponseResult(responseAfter);

                        if (retVal)
                        {
                            // A Pass status ends the loop before the response codes are checked,
                            // so result keeps its earlier value.
                            if (status == IXVEVO.Jarvis.DeviceSvcs.Definitions.NetworkDiagnosticsStatus.Pass)
                            {
                                break;
                            }
                        }

                        _logger?.LogInfo(() =>
                            $"iccCheck ResponseCode:{ev1?.ResponseCode} evBefore:{responseBefore} ResponseCode2:{ev2?.ResponseCode} evAfter:{responseAfter}");
                        if (
                            !(
                                ev1 is not null && ev1.ResponseCode == ResultCode.Operation_Successful
                                && ev2 is not null && ev2.ResponseCode == ResultCode.Operation_Successful
                            ))
                        {
                            // One of the two responses could not be read, so the loop ends with
                            // result unchanged.
                            if (ev1 is null || ev2 is null)
                                //Unable to test portal communication
                                break;
                            //Unable to test portal communication. Communication Error with Printer
                            if (IsResultCodeEnumDataValveError(ev1.ResponseCode) || IsResultCodeEnumDataValveError(ev2.ResponseCode))
                            { 
                                retVal = false;
                                // An outcome recorded earlier is kept. Only an Unknown result
                                // takes this code.
                                if (result == CompletionCodeEnum.Unknown) result = CompletionCodeEnum.DataValveFiltering;
                                break;
                            }

                            if (ev1.ResponseCode == ResultCode.AccessDenied && ev2.ResponseCode == ResultCode.Io_Error)
                            {
                                retVal = false;
                                if (result == CompletionCodeEnum.Unknown)
                                    result = CompletionCodeEnum.BadFileAccessInSystemPartition;
                                break;
                            }

                            // && binds tighter than ||, so this matches either success followed by
                            // Io_Error, or the 503 and 512 pair.
                            if (ev1.ResponseCode == ResultCode.Operation_Successful &&
                                ev2.ResponseCode == ResultCode.Io_Error ||
                                (ResultCodeIsOkFor503(ev1.ResponseCode) && ResultCodeIsOkFor512(ev2.ResponseCode))
                               )
                            {
                                if (result == CompletionCodeEnum.Unknown)
                                    result = CompletionCodeEnum.UnableToSendStatusTask;
                                // This pairing counts as usable. retVal stays true while result
                                // records that the status task could not be sent.
                                retVal = true;
                                _logger?.LogInfo(() => "no icc check retVal:" + retVal + " IsCdmCloudServicePrinter:" + IsCdmCloudServicePrinter + " PlsPlatform:" + CurrentDevice.PlsPlatform + " result:" + result);
                                break;
                            }
                            retVal = false;
                            result = CompletionCodeEnum.UnableToSendStatusTask;
                            _logger?.LogInfo("no icc check retVal:" + retVal + " IsCdmCloudServicePrinter:" + IsCdmCloudServicePrinter + " PlsPlatform:" + CurrentDevice.PlsPlatform + " result:" + result);
                            break;
                        }

                        // Both codes are checked again here, but reaching this point already means
                        // both responses were successful.
                        if (ev1 is not null && ev2 is not null && ev1.ResponseCode == ResultCode.Operation_Successful &&
                            ev2.ResponseCode == ResultCode.Operation_Successful) result = CompletionCodeEnum.Success;
                        else if (ev1 is null || ev2 is null || ev1.ResponseCode != ResultCode.Operation_Successful ||
                                 ev2.ResponseCode != ResultCode.Operation_Successful)
                            result = CompletionCodeEnum
                                .UnableToTestPortalCommunicationUnableToUploadData;
                        // A failed diagnostics call overrides the portal result set just above.
                        if (!retVal)
                            result =
                                CompletionCodeEnum
                                    .UnableToSendStatusTask;
                        break;
                    }
                }
                _logger?.LogInfo(() => $"---PerformEnableWebServicesForGen2UCDEPrinter errors sent in OwsEvents: #{EventsInSessionCreation.Count()}");
                // The data-valve outcome is also exposed through the ink declaration field, so the
                // web content can read it from the session data.
                if (result == CompletionCodeEnum.DataValveFiltering)
                    _sessionData.device.initialInkSubscriptionDeclaration = MapToOwsString(result.ToString());

                // Firmware status is checked after the registration and diagnostics outcomes and
                // replaces them. Because the checks run in order, the last match wins.
                if (setFWUpdateStatus == FWUpdateStatus.Failed)
                    result = CompletionCodeEnum.UnableToUpdateFirmware;

                if (setFWUpdateStatus == FWUpdateStatus.Up_To_Date)
                    result = CompletionCodeEnum.FirmwareUpToDate;
                _logger?.LogInfo($"SetFWUpdateStatusEnum: {setFWUpdateStatus}");
                if (setFWUpdateStatus == FWUpdateStatus.Successful && setFWUpdateType == FWUpdateType.File)
                {
                    result = CompletionCodeEnum.Success;
                    //ffu-O flow would trigger client firmware update flow otherwise, cascading a bunch of calls that aren't relevant
                }

                if (setFWUpdateStatus == FWUpdateStatus.Successful && setFWUpdateType == FWUpdateType.Automatic)
                {
                    result = CompletionCodeEnum.Success;
                    //ffu-O flow would trigger client firmware update flow otherwise, cascading a bunch of calls that aren't relevant
                }
            }

            // For these printers the reported completion is always Success. Codes set above stay
            // visible only in the logs and in the session fields written earlier.
            if (IsGen2orUcdePrinter)
            {
                result = CompletionCodeEnum.Success; //ws should work at this point for anything Ucde
            }

            // As with the supplies request, an undelivered completion is queued as not complete.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
                _actionCommands.AddNotComplete(owsAction, result);
            _logger?.LogExit(() => $"---PerformEnableWebServicesForGen2Printer retval:{retVal} ");
        }
    }
}
