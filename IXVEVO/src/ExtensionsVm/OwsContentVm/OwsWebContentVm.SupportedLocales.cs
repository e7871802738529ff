/*
 * Two device operations of the OWS web content view model. PerformGetSupportedLocales reads string
 * flags from an OWS action. It fills the session data's country and language lists from the view
 * model's cached lists, or from the device's product-settings capabilities, and refreshes those
 * caches after a device read. It then reports a completion code through the OWS library, and
 * records the action as not complete when that report fails. TriggerAndCheckFwStatus polls the
 * firmware update status once a second until a read succeeds or the wait is cancelled, then runs
 * the device service's trigger-and-check call and reduces its outcome to one boolean.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.OwsCommunication;

using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Answers a supported-locales request: for each of countries and languages whose parameter
        /// is "true", reports the cached list, or the device's list when one of them has no cache,
        /// retrying the query up to 5 times, and completes the action with Success or
        /// LostCommunication.
        /// </summary>
        private async Task PerformGetSupportedLocales(OwsAction owsAction)
        {
            // Both branches at the end overwrite this, so InvalidParameter is never reported.
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;
            bool success = false;
            bool doIncCountries = false;
            bool doIncLanguages = false;
            // Stays true when neither flag is "true", so such a request succeeds without touching
            // the device.
            bool skipDeviceValidation = true;
            string oobeIncludeCountries = string.Empty;
            string oobeIncludeLanguages = string.Empty;
            _logger?.LogEnter("---PerformGetSupportedLocales");
            if (owsAction.Params.ContainsKey("includeCountries"))
            {
                // A null value becomes null here, and the IsNullOrWhiteSpace check below treats it
                // as off.
                oobeIncludeCountries = owsAction.Params["includeCountries"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, () => $"---PerformSetupCommand PerformGetSupportedLocales param = {oobeIncludeCountries}");
            if (owsAction.Params.ContainsKey("includeLanguages"))
            {
                oobeIncludeLanguages = owsAction.Params["includeLanguages"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, () => $"---PerformSetupCommand PerformGetSupportedLocales param = {oobeIncludeCountries}");

            // Only "true", in any letter case, turns the flag on; "1", "yes" or a missing key
            // leave it off.
            if (!string.IsNullOrWhiteSpace(oobeIncludeCountries) && oobeIncludeCountries.ToLower() == "true")
            {
                doIncCountries = true;
                if (SupportedCountries != null && SupportedCountries.Count > 0)
                {
                    _sessionData.device.supportedCountries = SupportedCountries;
                }
                else
                {
                    // No cached countries, so the device is queried below.
                    skipDeviceValidation = false;
                }
            }
            if (!string.IsNullOrWhiteSpace(oobeIncludeLanguages) && oobeIncludeLanguages.ToLower() == "true")
            {
                doIncLanguages = true;
                if (SupportedLanguages != null && SupportedLanguages.Count > 0)
                {
                    _sessionData.nonData.supportedLanguages = SupportedLanguages;
                }
                else
                {
                    // Same rule as for countries: an empty or null cached list forces the device
                    // query.
                    skipDeviceValidation = false;
                }
            }
            if( !skipDeviceValidation)
            {
                // The callbacks replace these lists; if a successful call never invokes one, it
                // stays empty and fails the check below.
                List<string> setSupportedLangs = new List<string>();
                List<string> setSupportedCountryAndRegions = new List<string>();
                // The pre-decrement gives five attempts: countdown goes 4, 3, 2, 1, 0, then -1
                // ends the loop. If the flow is cancelled before the first attempt, success stays
                // false and LostCommunication is reported.
                int countdown = 5;
                while (!success && --countdown >= 0 && !IsFlowCancelled)
                {
                    // Only the language and country callbacks are wired; the other five slots are
                    // passed as null.
                    success = await _deviceManager.DeviceOperationService.GetProductSettingsCapabilities(
                        CurrentDevice,
                        (value) => setSupportedLangs = value,
                        (value) => setSupportedCountryAndRegions = value,
                        null,
                        null,
                        null,
                        null,
                        null);
                    if ( ! success)
                    {
                        // The 100 ms pause also follows the last failed attempt before the loop
                        // exits.
                        await Task.Delay(100);
                    }
                }
                if (success)
                {
                    // When only one list lacked a cache, both requested lists are still taken from
                    // the device. A successful call with a null or empty requested list turns the
                    // result into LostCommunication.
                    if (doIncCountries)
                    {
                        if (setSupportedCountryAndRegions != null && setSupportedCountryAndRegions.Count > 0)
                        {
                            _sessionData.device.supportedCountries = setSupportedCountryAndRegions;
                            SupportedCountries = setSupportedCountryAndRegions;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    if (doIncLanguages)
                    {
                        if (setSupportedLangs != null && setSupportedLangs.Count > 0)
                        {
                            _sessionData.nonData.supportedLanguages = setSupportedLangs;
                            SupportedLanguages = setSupportedLangs;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
            }
            else
            {
                success = true;
            }
            if (success)
            {
                result = CompletionCodeEnum.Success;
            }
            else
            {
                result = CompletionCodeEnum.LostCommunication;
            }
            // If the completion cannot be delivered, the action and its code go to AddNotComplete.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformGetSupportedLocales");
        }

        private async Task<bool> TriggerAndCheckFwStatus(SmartAppDeviceDataContract currentDevice, FWUpdateStatus fwUpdStatus, Action<FWUpdateStatus> onUpdStatus, CancellationToken oCancelWait, Action<string> raiseXFerData)
        {
            var success = false;
            var statusSuccess = false;
            var fwUpdateStatus = FWUpdateStatus.STATUS_NONE;
            var fWUpdateType = FWUpdateType.UPDATE_NONE;
            // Runs at least once. Cancellation is checked only after a failed read and its 1000 ms
            // pause. If cancelled before any read succeeds, the trigger is skipped and false is
            // returned.
            do
            {
                // The status and type read here are only logged; the trigger below receives the
                // caller's fwUpdStatus instead.
                statusSuccess = await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(currentDevice, (value) => fwUpdateStatus = value, (value) => fWUpdateType = value, raiseXFerData);
                _logger?.LogInfo(LogLevel.Info, () => $"GetFirmwareUpdateStatus returns sucess:{statusSuccess} status:{fwUpdateStatus} of type {fWUpdateType}");

                if (!statusSuccess)
                {
                    await Task.Delay(1000);
                }
            }
            while (!statusSuccess && !oCancelWait.IsCancellationRequested);
            if (statusSuccess)
            {
                bool done = false;
                // The continuation runs whatever the trigger's outcome and takes its result; a
                // faulted or cancelled trigger counts as false.
                await _deviceManager.DeviceOperationService.TriggerAndCheckFwStatus(currentDevice, fwUpdStatus,
                    onUpdStatus,
                    oCancelWait,
                    raiseXFerData)
                .ContinueWith((t) =>
                {
                    // The continuation sets success before done, so the wait loop below exits only
                    // after success holds its final value.
                    success = t.Status == TaskStatus.RanToCompletion && t.Result;

                    done = true;
                    _logger?.LogInfo(LogLevel.Warning, () => $"kick AFU timeout opcanceled {fwUpdateStatus}");
                });
                // Polls every 10 ms until the continuation has run.
                while (!done)
                {
                    await System.Threading.Tasks.Task.Delay(10);
                }
                _logger?.LogInfo(LogLevel.Info, () => $"kick AFU done ret {fwUpdateStatus}");
            }
            _logger?.LogInfo(LogLevel.Info, () => $"ret success:{success} status:{fwUpdateStatus}");
            return success;
        }
    }
}
