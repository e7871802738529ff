/*
 * Enables a printer's cloud web services as one OWS action and reports the outcome back through
 * the OWS library. A preflight reads the cached CDM avatar registration in _sessionData.device or,
 * if that is absent, the LEDM registration state string, and proceeds only while the printer is
 * unregistered or mid-registration. It then either initiates CDM cloud registration and reads the
 * avatar registration, or initiates ePrint registration and reads ePrint settings, optionally
 * polling once a second until the state becomes registered. On a timeout it runs internet
 * diagnostics and attaches them as events, while _getActionsTimer is shared across overlapping
 * calls through the _timerCount reference count. A cancellation is reported first and then
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Drives the whole action: result starts at InvalidParameter and is reassigned by each
        /// step, and the value it holds at the end is what SetActionCompletion reports.
        /// waitForCompletion decides whether a merely accepted registration counts as Success or
        /// whether the state must be polled until registered; suggestedTimeout only sizes that
        /// polling. If _sessionData or its device is null, no device work happens and
        /// InvalidParameter is still reported when resultUrl is set.
        /// </summary>
        public async Task PerformEnableWebServicesForGen2UCDEPrinter(OwsAction owsAction, bool waitForCompletion, int suggestedTimeout)
        {
            _logger?.LogEnter();
            // retVal becomes true when polling was skipped or when polling reached registered;
            // together with a TimedOut result it decides whether diagnostics run.
            bool retVal = false;
            // Stays null unless diagnostics succeed, and is passed to SetActionCompletion only
            // when EventsInSessionCreation is empty.
            Ows.OwsEvent[] eventData = null;
            var result = CompletionCodeEnum.InvalidParameter;

            //check if done already
            if (_sessionData != null && _sessionData.device != null)
            {
                // okToContinue gates everything from the timer start through the timer release;
                // the preflight below sets it only for states where registration still has work to
                // do.
                bool okToContinue = false;
                bool done = false;
                // done1 means the CDM registration is already registering, so
                // initiating registration again is skipped. done2 means the printer already
                // reports registered, and the later checks then map that to Success.
                bool done1 = false;
                bool done2 = false;

                // A null conversion with non-blank raw data is treated below as filtered data,
                // while null raw data falls through to the LEDM state string.
                CloudServices cloudServices = ConvertToCloudServices(_sessionData.device.cdmAvatarRegistration);

                // Raw registration data is present but did not convert, so it is taken as stripped
                // by the data valve; okToContinue stays false and DataValveFiltering is reported
                // without contacting the printer.
                if (cloudServices == null && !String.IsNullOrWhiteSpace(_sessionData.device.cdmAvatarRegistration?.ToString()))
                {
                    result = CompletionCodeEnum.DataValveFiltering;
                    okToContinue = false;
                }

                else if (cloudServices != null)
                {
                    _logger?.LogInfo($"---UCDEPrinter ");
                    var cloudServicesEnabled = cloudServices.CloudServicesEnabled;
                    // Only NotApplicable lets the CDM preflight proceed; any other
                    // CloudServicesEnabled value ends the action with CommandNotSupported.
                    switch (cloudServicesEnabled)
                    {
                        case FeatureEnabled.NotApplicable:
                            // With no Registration object yet, registration is treated as not
                            // started and proceeds.
                            if (cloudServices.Registration == null)
                            {
                                okToContinue = true;
                            }
                            else
                            {
                                // Unregistered and Registering both proceed; a state that is
                                // neither of these nor Registered leaves okToContinue false, so
                                // the result stays InvalidParameter.
                                if (cloudServices?.Registration?.RegistrationState == RegistrationState.Unregistered ||
                                cloudServices?.Registration?.RegistrationState == RegistrationState.Registering)
                                {
                                    okToContinue = true;
                                    done1 = cloudServices?.Registration?.RegistrationState == RegistrationState.Registering;
                                }
                                else if (cloudServices?.Registration?.RegistrationState == RegistrationState.Registered)
                                {
                                    // okToContinue stays false here, so
                                    // CannotBeDoneAgainAlreadyPerformed is the result that gets
                                    // reported.
                                    done2 = true;
                                    result = CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed;
                                }
                            }

                            break;
                        default:
                            result = CompletionCodeEnum.CommandNotSupported;
                            break;
                    }
                }
                else
                {
                    // No usable CDM data, so the LEDM registration state string decides; the work
                    // token is logged only as present or absent.
                    _logger?.LogInfo(() => $"extensionid:{owsAction.extensionId} owsActionId:{owsAction.actionId} url:{owsAction.resultUrl} worktoken:{(string.IsNullOrEmpty(owsAction.workToken) ? "none" : "[redacted]")}");
                    if (!string.IsNullOrWhiteSpace(_sessionData.nonData.registrationState))
                    {
                        // This comparison ignores case, so "Registering" also proceeds; any other
                        // non-blank state is taken as already done and reports
                        // CannotBeDoneAgainAlreadyPerformed.
                        if (string.Equals(_sessionData.nonData.registrationState, "unregistered", StringComparison.CurrentCultureIgnoreCase) ||
                            string.Equals(_sessionData.nonData.registrationState, "registering", StringComparison.CurrentCultureIgnoreCase) ||
                            string.Equals(_sessionData.nonData.registrationState, "retrying", StringComparison.CurrentCultureIgnoreCase)
                        )
                        {
                            okToContinue = true;
                        }
                        else
                        {
                            done2 = true;
                            result = CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed;
                        }
                    }
                    else
                    {
                        // Neither CDM data nor an LEDM state string was read from the device, so
                        // LostCommunication is reported.
                        _logger?.LogInfo("no cdm tree and no ledm tree");
                        result = CompletionCodeEnum.LostCommunication;
                        okToContinue = false;
                    }
                }

                if (okToContinue)
                {

                    _logger?.LogInfo($"---okToContinue ");
                    //Start a timer to get actions while this action is in progress                      
                    if (_sessionUrl != null)
                    {
                        // The timer is shared by overlapping calls. The first caller creates it
                        // with a 30000 ms due time and period so _timerDelegate keeps firing while
                        // this action runs; each later caller only raises _timerCount, which the
                        // release block below lowers again.
                        if (_getActionsTimer == null)
                        {
                            _getActionsTimer = new Timer(_timerDelegate, null, 30000, 30000);
                            _timerCount = 1;
                            _logger?.LogInfo(() => $"---PerformEnableWebServicesForGen2UCDEPrinter _getActionsTimer start _timerCount = {_timerCount}");
                        }
                        else
                        {
                            _timerCount = _timerCount + 1;
                            _logger?.LogInfo(() => $"---PerformEnableWebServicesForGen2UCDEPrinter _getActionsTimer incremented _timerCount = {_timerCount}");
                        }
                    }

                    // These defaults remain if GetFwUpdateState does not invoke its callbacks.
                    FWUpdateStatus setFWUpdateStatus = FWUpdateStatus.Idle;
                    FWUpdateType setFWUpdateType = FWUpdateType.FWUpdateType_Firmware;
                    await GetFwUpdateState((fwstatus) => { setFWUpdateStatus = fwstatus; },
                                           (fwtype) => { setFWUpdateType = fwtype; },
                                           false);

                    // From here on done means the polling loop can be skipped.
                    done = false;
                    string jcdmCloudServices = null;
                    JsonResponseResult cloudServiceStateResult = null;
                    // These keep the last filtered reply across polling tries, and their final
                    // values choose between LostCommunication, DataValveFiltering and TimedOut.
                    StringResponseResult gen2EprintSettingsResult = null;

                    // Only OperationCanceledException is caught; the timer release and completion
                    // report after this block still run for it.
                    try
                    {
                        // The path is chosen by IsCdmCloudServicePrinter, not by which preflight
                        // branch ran, so a printer cleared through the LEDM state string can still
                        // take the CDM path.
                        if (IsCdmCloudServicePrinter)
                        {
                            // Skipped when the preflight saw Registering, so an in-progress
                            // registration is not started again.
                            if (!done1)
                            {
                                IHttpResponseMessage response = null;
                                var options = new DeviceOperationOptions
                                {
                                    CachePeriod = -1
                                };

                                // The callback keeps the raw response and the filtered content. A
                                // false return is mapped by status: 401 or 403 gives
                                // InsufficientPermission, any other failing status
                                // CommandFailedUnknownFailure, and no response LostCommunication;
                                // a false return with a success status sets nothing. done skips
                                // polling, but the state check below still runs and can replace
                                // the result.
                                if (!await _deviceManager.DeviceOperationService.InitiateCloudServiceRegistration(CurrentDevice,
                                    (resp, filteredData) =>
                                    {
                                        response = resp;
                                        jcdmCloudServices = filteredData.FilteredContent;
                                    }
                                    , options
                                    ))
                                {
                                    if (response != null && !response.IsSuccessStatusCode)
                                    {
                                        if (response.StatusCode == 401 || response.StatusCode == 403)
                                        {
                                            result = CompletionCodeEnum.InsufficientPermission;
                                        }
                                        else
                                        {
                                            result = CompletionCodeEnum.CommandFailedUnknownFailure;
                                        }
                                        done = true;
                                    }
                                    else if (response == null)
                                    {
                                        result = CompletionCodeEnum.LostCommunication;
                                        done = true;
                                    }
                                }
                            }


                            // The state is read even after a failed initiation. On success the
                            // returned data replaces the cached cdmAvatarRegistration; a failed
                            // read leaves the preflight data in place.
                            if (await _deviceManager.DeviceOperationService.CheckCdmCloudServiceState(this.CurrentDevice,
                                (data) => { jcdmCloudServices = data.ToString(); },
                                new DeviceOperationOptions(null, null, HttpCacheMode.IfProvided, null) { Valve = _valve },
                                (filteredResult) => { cloudServiceStateResult = filteredResult; }
                                ))
                            {
                                // JObject.Parse throws on text that is not a JSON object, and only
                                // OperationCanceledException is caught below, so such a reply ends
                                // the method with that exception.
                                _sessionData.device.cdmAvatarRegistration = Newtonsoft.Json.Linq.JObject.Parse(jcdmCloudServices);
                            }
                            else
                            {
                                // A failed read with a non-zero status but empty filtered content
                                // is taken as a reply stripped by the data valve, and that reply
                                // is passed to AddOwsEvent with its method and resource path. done
                                // is not set, so with waitForCompletion the polling still runs and
                                // may replace this result.
                                if (_valve
                                         && cloudServiceStateResult != null
                                         && cloudServiceStateResult.StatusCode != 0
                                         && string.IsNullOrEmpty(cloudServiceStateResult?.FilteredContent)
                                     )
                                {
                                    result = CompletionCodeEnum.DataValveFiltering;
                                    await AddOwsEvent(cloudServiceStateResult, "GET", OwsEventProtocol.CDM, "com.hp.cdm.service.cloudServices.version.1/avatarRegistration");
                                }
                            }

                            // Reinterprets the refreshed or still cached registration data; this
                            // also runs when initiation already set done.
                            if (_sessionData.device.cdmAvatarRegistration != null)
                            {
                                var cloudServiceTmp = ConvertToCloudServices(_sessionData.device.cdmAvatarRegistration);
                                // Same rule as the preflight: non-blank data that does not convert
                                // counts as valve filtering.
                                if (cloudServiceTmp == null && !String.IsNullOrWhiteSpace(_sessionData.device.cdmAvatarRegistration.ToString()))
                                {
                                    result = CompletionCodeEnum.DataValveFiltering;
                                    done = true;
                                }
                                else
                                {
                                    // Registered counts as Success. Without waitForCompletion,
                                    // Unregistered and Registering count as Success too, since the
                                    // request was accepted and the caller does not wait; with
                                    // waitForCompletion those states fall through to polling.
                                    if (done2 || cloudServiceTmp != null && cloudServiceTmp.Registration?.RegistrationState == RegistrationState.Registered)
                                    {
                                        result = CompletionCodeEnum.Success;
                                        done = true;
                                    }
                                    else if (waitForCompletion == false && cloudServiceTmp != null && cloudServiceTmp.Registration?.RegistrationState == RegistrationState.Unregistered)
                                    {
                                        result = CompletionCodeEnum.Success;
                                        done = true;
                                    }
                                    else if (waitForCompletion == false && cloudServiceTmp != null && cloudServiceTmp.Registration?.RegistrationState == RegistrationState.Registering)
                                    {
                                        result = CompletionCodeEnum.Success;
                                        done = true;
                                    }
                                }
                            }

                            if (waitForCompletion && !done)
                            {
                                // Poll count is 20 by default, or suggestedTimeout / 4 with a
                                // floor of 20. For example, suggestedTimeout 200 gives 50 tries,
                                // while 60 gives 15, which is raised to 20. Each try makes one
                                // state request and, if not done, waits 1000 ms.
                                int suggestedTries = 20;
                                // Records whether the latest state read succeeded; after the loop
                                // it separates DataValveFiltering from TimedOut.
                                bool lastIterRet = false;
                                // Counts back-to-back tries whose captured result has StatusCode
                                // 0.
                                int consecutiveFailures = 0;
                                if (suggestedTimeout > 0)
                                {
                                    // try to use most of the suggested timeout
                                    suggestedTries = suggestedTimeout / 4;
                                    if (suggestedTries < 20)
                                    {
                                        suggestedTries = 20;
                                    }
                                }
                                // The loop ends when the refreshed state is Registered, when the
                                // tries run out, or after 5 consecutive status-0 responses.
                                while (!done && (suggestedTries-- > 0))
                                {
                                    // Each try re-reads the state with the same options as the
                                    // first check. The callbacks overwrite jcdmCloudServices and
                                    // cloudServiceStateResult, so a value from an earlier request
                                    // stays when a callback is not invoked.
                                    if (await _deviceManager.DeviceOperationService.CheckCdmCloudServiceState(CurrentDevice,
                                       (data) => { jcdmCloudServices = data.ToString(); },
                                       new DeviceOperationOptions(null, null, HttpCacheMode.IfProvided, null) { Valve = _valve },
                                       (filteredResult) => { cloudServiceStateResult = filteredResult; }
                                       ))
                                    {
                                        lastIterRet = true;
                                        _sessionData.device.cdmAvatarRegistration = Newtonsoft.Json.Linq.JObject.Parse(jcdmCloudServices);
                                        // Only Registered ends the loop early; Unregistered or
                                        // Registering keep polling.
                                        if (ConvertToCloudServices(_sessionData.device.cdmAvatarRegistration)?.Registration?.RegistrationState == RegistrationState.Registered)
                                        {
                                            done = true;
                                            retVal = true;
                                            result = CompletionCodeEnum.Success;
                                        }
                                    }
                                    else
                                    {
                                        lastIterRet = false;
                                    }

                                    if (!done)
                                    {
                                        // The delay is skipped once registered, so success returns
                                        // without the extra second.
                                        await Task.Delay(1000);
                                        // Five zero-status results in a row set suggestedTries to
                                        // 0, so the while condition fails on its next check. For
                                        // example, tries seeing statuses 0, 0, 200, 0, 0, 0, 0, 0
                                        // end after the eighth. Any other status resets the count.
                                        if (cloudServiceStateResult != null && cloudServiceStateResult.StatusCode == 0)
                                        {
                                            if (++consecutiveFailures >= 5)
                                            {
                                                // break out of loop
                                                suggestedTries = 0;
                                            }
                                        }
                                        else
                                        {
                                            consecutiveFailures = 0;
                                        }
                                    }
                                }

                                if (!done)
                                {
                                    // After an unsuccessful loop the priority is: a last captured
                                    // StatusCode 0 gives LostCommunication; a failed last read
                                    // with the valve on and empty filtered content gives
                                    // DataValveFiltering; anything else, including a state that
                                    // never reached Registered, gives TimedOut.
                                    if (cloudServiceStateResult != null && cloudServiceStateResult.StatusCode == 0)
                                    {
                                        result = CompletionCodeEnum.LostCommunication;
                                    }
                                    else if (!lastIterRet && _valve && cloudServiceStateResult != null && string.IsNullOrEmpty(cloudServiceStateResult?.FilteredContent))
                                    {
                                        result = CompletionCodeEnum.DataValveFiltering;
                                        await AddOwsEvent(cloudServiceStateResult, "GET", OwsEventProtocol.CDM, "com.hp.cdm.service.cloudServices.version.1/avatarRegistration");
                                    }
                                    else
                                    {
                                        result = CompletionCodeEnum.TimedOut;
                                    }
                                }

                            }
                            else
                            {
                                // Reached when waitForCompletion is false or done was already set,
                                // including by the failure mappings above, so retVal true does not
                                // by itself mean registered.
                                retVal = true;
                            }
                        }
                        else
                        {
                            //not CDM path
                            bool lastIterRet = false;

                            // ePrint path: a failed initiation is reported as LostCommunication
                            // and done skips polling. There is no status mapping as on the CDM
                            // path.
                            if (!await _deviceManager.DeviceOperationService.InitiateEPrintRegistrationState(this.CurrentDevice))
                            {
                                result = CompletionCodeEnum.LostCommunication;
                                done = true;
                            }
                            else
                            {
                                // The settings are read into _sessionData.device and the filtered
                                // reply is handed back; the checks below read
                                // _sessionData.nonData.registrationState afterwards.
                                if (await GetEprintSettingsFromPrinter(_sessionData.device, (filteredResult) => { gen2EprintSettingsResult = filteredResult; }))
                                {
                                    lastIterRet = true;
                                }
                                else
                                {
                                    lastIterRet = false;
                                }

                                // Needs only a failed read, the valve and an empty filtered reply.
                                // done stays false, so polling can still follow and replace this
                                // result.
                                if (lastIterRet == false && _valve && gen2EprintSettingsResult != null && string.IsNullOrEmpty(gen2EprintSettingsResult?.FilteredContent))
                                {
                                    result = CompletionCodeEnum.DataValveFiltering;
                                    await AddOwsEvent(gen2EprintSettingsResult, "GET", OwsEventProtocol.LEDM, "ePrintConfigDyn");
                                }
                                else
                                {
                                    //check what was determined by device gen2 specific code and see if done
                                    if (_sessionData.nonData.registrationState != null)
                                    {
                                        // These comparisons match case exactly, so "Registered" in
                                        // other casing does not end the action here. Without
                                        // waitForCompletion, registering and retrying count as
                                        // Success too.
                                        if (done2 || _sessionData.nonData.registrationState == "registered")
                                        {
                                            result = CompletionCodeEnum.Success;
                                            done = true;
                                        }
                                        else if (waitForCompletion == false && _sessionData.nonData.registrationState == "registering")
                                        {
                                            result = CompletionCodeEnum.Success;
                                            done = true;
                                        }
                                        else if (waitForCompletion == false && _sessionData.nonData.registrationState == "retrying")
                                        {
                                            result = CompletionCodeEnum.Success;
                                            done = true;
                                        }
                                    }
                                }
                            }

                            if (waitForCompletion && !done)
                            {
                                // Sized like the CDM loop: 20 tries by default, otherwise
                                // suggestedTimeout / 4 with a floor of 20.
                                int suggestedTries = 20;
                                // Counts back-to-back iterations where the read failed and no
                                // reply has ever been captured.
                                int tries = 0;
                                if (suggestedTimeout > 0)
                                {
                                    // try to use most of the suggested timeout
                                    suggestedTries = suggestedTimeout / 4;
                                    if (suggestedTries < 20)
                                    {
                                        suggestedTries = 20;
                                    }
                                }
                                while (!done && (suggestedTries-- > 0))
                                {
                                    OwsDevice dev = _sessionData.device;
                                    // dev is re-read from _sessionData each iteration. The
                                    // callback replaces gen2EprintSettingsResult only when it is
                                    // invoked.
                                    if (await GetEprintSettingsFromPrinter(dev, (resp) => { gen2EprintSettingsResult = resp; }))
                                    {
                                        lastIterRet = true;
                                    }
                                    else
                                    {
                                        lastIterRet = false;
                                    }

                                    //check what was determined by gen2 device specific code and see if done
                                    if (_sessionData.nonData.registrationState != null && _sessionData.nonData.registrationState == "registered")
                                    {
                                        // Only an exact "registered" ends the loop; registering
                                        // and retrying keep polling, although without
                                        // waitForCompletion they counted as Success above.
                                        done = true;
                                        retVal = true;
                                        result = CompletionCodeEnum.Success;
                                        _logger?.LogInfo("InitiateEPrintRegistrationState RegistrationState registered SUCCESS!");
                                    }

                                    if (!done)
                                    {
                                        await Task.Delay(1000);
                                        // gen2EprintSettingsResult keeps the last captured reply,
                                        // so once any reply has been captured this counter stays
                                        // at 0 and only the try budget ends the loop. With no
                                        // reply ever captured, five failed reads in a row end it.
                                        if (lastIterRet == false && gen2EprintSettingsResult == null)
                                        {
                                            if (++tries >= 5)
                                            {
                                                // break out of loop
                                                suggestedTries = 0;
                                            }
                                        }
                                        else
                                        {
                                            tries = 0;
                                        }
                                    }
                                }

                                if (!done)
                                {
                                    // After an unsuccessful loop, no reply ever captured gives
                                    // LostCommunication; a failed last read with the valve on and
                                    // empty filtered content gives DataValveFiltering; otherwise
                                    // the result is TimedOut.
                                    if (lastIterRet == false && gen2EprintSettingsResult == null)
                                    {
                                        result = CompletionCodeEnum.LostCommunication;
                                    }
                                    else if (lastIterRet == false && _valve && gen2EprintSettingsResult != null && string.IsNullOrEmpty(gen2EprintSettingsResult?.FilteredContent))
                                    {
                                        result = CompletionCodeEnum.DataValveFiltering;
                                        await AddOwsEvent(gen2EprintSettingsResult, "GET", OwsEventProtocol.LEDM, "ePrintConfigDyn");
                                    }
                                    else
                                    {
                                        result = CompletionCodeEnum.TimedOut;
                                    }
                                }
                            }
                            else
                            {
                                // As on the CDM path, retVal is also true here when done came from
                                // a failure.
                                retVal = true;
                            }
                        }

                        // Runs only when polling ran out of tries without reaching registered and
                        // the final result is TimedOut.
                        if (retVal == false && result == CompletionCodeEnum.TimedOut)
                        {
                            //provide diagnostics for when we could not achive the registered state
                            StringResponseResult responseBefore = null;
                            StringResponseResult responseAfter = null;
                            NetworkDiagnosticsStatus status = NetworkDiagnosticsStatus.Pending;
                            // The diagnostics report through three callbacks, one for the status
                            // and one each for the before and after replies. Only the return value
                            // decides whether events are built.
                            bool iccBefore = await SetupUtils.PerformInternetDiagnostics(CurrentDevice,
                                    (retstatus) => { status = retstatus; },
                                    (response) => { responseBefore = response; },
                                    (response) => { responseAfter = response; }
                            );

                            // Each captured reply becomes one event carrying its status code, with
                            // the reply itself as Details, so eventData holds zero, one or two
                            // events.
                            if (iccBefore == true)
                            {
                                Ows.OwsEvent ev1 = null;
                                Ows.OwsEvent ev2 = null;
                                var ls = new List<Ows.OwsEvent>();

                                if (responseBefore != null)
                                {
                                    //save for use during completion
                                    ev1 = new Ows.OwsEvent()
                                    {
                                        ResponseCode = responseBefore.StatusCode,
                                        ResponseHeaders = null,
                                        Description = "icc check before",
                                        ResponsePayload = null,
                                        Details = responseBefore
                                    };
                                    ls.Add(ev1);
                                }
                                else
                                {
                                    _logger?.LogInfo(LogLevel.Error, "iccCheck BEFORE failed response is null");
                                }

                                if (responseAfter != null)
                                {
                                    //save for use during completion
                                    ev2 = new Ows.OwsEvent()
                                    {
                                        ResponseCode = responseAfter.StatusCode,
                                        ResponseHeaders = null,
                                        Description = "icc check after",
                                        ResponsePayload = null,
                                        Details = responseAfter
                                    };
                                    ls.Add(ev2);
                                }
                                else
                                {
                                    _logger?.LogInfo(LogLevel.Error, "iccCheck AFTER failed response is null");
                                }

                                eventData = ls.ToArray();
                                _logger?.LogInfo(LogLevel.Error, () => $"iccCheck SUCCESS events added eventdatacount={eventData.Count()}");
                            }
                            else
                            {
                                _logger?.LogInfo(LogLevel.Error, "iccCheck failed");
                            }
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Error, () => $"did not do iccCheck retVal={retVal} result={result}");
                        }

                    }
                    catch (OperationCanceledException oce)
                    {
                        // Cancellation from any awaited call in the try block lands here. The
                        // result becomes UserCancelled, the timer is still released and completion
                        // is still reported before the exception is raised again.
                        _logger?.LogException(nameof(PerformEnableWebServicesForGen2UCDEPrinter), oce);
                        result = CompletionCodeEnum.UserCancelled;
                    }

                    _logger?.LogInfo(() => $"---PerformEnableWebServicesForGen2UCDEPrinter _timerCount = {_timerCount}");
                    // Releases this call's share of the get-actions timer. The last holder
                    // disposes it and clears _getActionsTimer, so a later call creates a new one.
                    if (_sessionUrl != null)
                    {
                        // With _timerCount at 1 or less this call is the last holder; otherwise
                        // only the count drops. For example, two overlapping calls take the count
                        // to 2, the first to finish lowers it to 1, and the second disposes the
                        // timer.
                        if (_getActionsTimer != null && _timerCount <= 1)
                        {
                            _timerCount = 0;
                            _getActionsTimer.Dispose();
                            _getActionsTimer = null;
                            _logger?.LogInfo(() => $"---PerformEnableWebServicesForGen2UCDEPrinter _getActionsTimer disposed _timerCount = {_timerCount}");
                        }
                        else
                        {
                            _timerCount = _timerCount - 1;
                            _logger?.LogInfo(() => $"---PerformEnableWebServicesForGen2UCDEPrinter _getActionsTimer decremented _timerCount = {_timerCount}");
                        }
                    }
                }
            }

            // Completion is sent only when the action has a non-blank resultUrl; otherwise the
            // result is used only by the cancellation check below.
            if (!String.IsNullOrWhiteSpace(owsAction.resultUrl))
            {
                bool okService = false;
                // Events saved in EventsInSessionCreation take precedence over this call's
                // eventData, which is then not sent. They are cleared only after a successful
                // report, so a failed report leaves them for the next completion.
                if (EventsInSessionCreation.Count > 0)
                {
                    _logger?.LogInfo(LogLevel.Verbose, () => $"Setting action results owsAction={owsAction.resultUrl} with result = {Enum.GetName(typeof(OwsCommunication.CompletionCodeEnum), result) } and saved iccCheck events with eventDataCount {EventsInSessionCreation.Count}");
                    okService = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, EventsInSessionCreation.ToArray());
                    if (okService)
                    {
                        EventsInSessionCreation.Clear();
                    }
                }
                else
                {
                    okService = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, eventData);
                }

                if (!okService)
                {
                    // A failed report hands the action and its result to
                    // _actionCommands.AddNotComplete instead of dropping it.
                    _actionCommands.AddNotComplete(owsAction, result);
                }
            }

            // Rethrown only after the completion was reported, so the caller still sees the
            // cancellation.
            if (result == CompletionCodeEnum.UserCancelled)
            {
                throw new OperationCanceledException("User cancelled");
            }
        }
    }
}
