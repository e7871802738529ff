using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionViewModels.Workflows;
using IXVEVO.OwsCommunication;

using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Answers a supported-locales request: for each of countries and languages whose parameter
        /// is "true", reports the device's list, retrying the query up to 5 times, and completes
        /// the action with Success or LostCommunication.
        /// </summary>
        private async Task PerformGetSupportedLocales(OwsAction owsAction)
        {
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;
            bool success = false;
            bool doIncCountries = false;
            bool doIncLanguages = false;
            bool skipDeviceValidation = false;
            string oobeIncludeCountries = string.Empty;
            string oobeIncludeLanguages = string.Empty;
            _logger?.LogEnter("---PerformGetSupportedLocales");
            if (owsAction.Params.ContainsKey("includeCountries"))
            {
                oobeIncludeCountries = owsAction.Params["includeCountries"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, () => $"---PerformSetupCommand PerformGetSupportedLocales param = {oobeIncludeCountries}");
            if (owsAction.Params.ContainsKey("includeLanguages"))
            {
                oobeIncludeLanguages = owsAction.Params["includeLanguages"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, () => $"---PerformSetupCommand PerformGetSupportedLocales param = {oobeIncludeCountries}");

            // Only the literal "true" in any case enables countries; a missing, blank or other
            // value leaves them out.
            if (!string.IsNullOrWhiteSpace(oobeIncludeCountries) && oobeIncludeCountries.ToLower() == "true")
            {
                doIncCountries = true;
                if (SupportedCountries != null && SupportedCountries.Count > 0)
                {
                    _sessionData.device.supportedCountries = SupportedCountries;
                }
                else
                {
                    // No cached countries, so the device query below is skipped and the request
                    // still reports Success with whatever the session already holds.
                    skipDeviceValidation = true;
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
                    // Same rule as for countries: an empty or null cached list skips the device
                    // query rather than forcing it.
                    skipDeviceValidation = true;
                }
            }
            if( !skipDeviceValidation)
            {
                List<string> setSupportedLangs = new List<string>();
                List<string> setSupportedCountryAndRegions = new List<string>();
                int countdown = 5;
                // Pre-decrement gives exactly 5 attempts (countdown 4 down to 0), 100 ms apart; a
                // cancelled flow stops early and leaves success false.
                while (!success && --countdown >= 0 && !IsFlowCancelled)
                {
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
                        await Task.Delay(100);
                    }
                }
                if (success)
                {
                    if (doIncCountries)
                    {
                        if (setSupportedCountryAndRegions != null && setSupportedCountryAndRegions.Count > 0)
                        {
                            _sessionData.device.supportedCountries = setSupportedCountryAndRegions;
                            SupportedCountries = setSupportedCountryAndRegions;
                        }
                        else
                        {
                            // A successful query with an empty list for a requested kind still
                            // counts as a failure, reported as LostCommunication.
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
                // Nothing to validate against the device, so the cached lists already placed in
                // the session stand.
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
            // If the completion cannot be delivered it is queued as not complete, keeping the
            // result for a later attempt.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformGetSupportedLocales");
        }

        /// <summary>
        /// Starts a firmware update, waits for it, records a pending-update setting keyed by device
        /// uuid, and completes the action. The session fwUpdate object must already exist when a
        /// status query succeeds, since it is written without a null check.
        /// </summary>
        public async Task PerformTriggerFwUpdate(OwsAction owsAction)
        {
            bool firstKick = false;
            int suggestedTimeout = 300;
            int retries = 10;
            FWUpdateStatus fwUpdateStatus = FWUpdateStatus.STATUS_NONE;
            FWUpdateType fWUpdateType = FWUpdateType.UPDATE_NONE;
            string treeAsText = null;
            bool success = false;
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;
            _logger?.LogEnter($"---PerformTriggerFwUpdate");
            success = false;
            
            if (_sessionData.device.fwUpdate == null)
            {
                // A missing fwUpdate means this is the first kick, which later sets
                // fwUpdateOnLaunch.
                firstKick = true;
            }

            // A non-numeric timeout parameter is ignored and the default of 300 seconds kept.
            if (owsAction.Params.ContainsKey("timeout") && int.TryParse(owsAction.Params["timeout"]?.ToString(), out int parsedTimeout))
            {
                suggestedTimeout = parsedTimeout;
            }

            _logger?.LogInfo(LogLevel.Info, () => $"---PerformSetupCommand PerformTriggerFwUpdate timeout = {suggestedTimeout}");
            // Don't complete setup until this is performed. OOB will have to tolerate product busy until firmware upg is complete.
            ProgressMeter += 40;
            TeachingScreenLayout(OwsContentId.None);
            ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false, false, false);
            // Polls for up to 10 seconds (10 tries, 1 s apart) for another queued action; if one
            // arrives, success stays false, the status query is skipped and LostCommunication is
            // reported.
            while (retries != 0 && _actionCommands.Queue.Count <= 0)
            {
                _logger?.LogInfo(LogLevel.Info, () => $"retries:{retries} queue:{_actionCommands.Queue.Count}");
                await Task.Delay(1000);
                retries--;
            }
            if (_actionCommands.Queue.Count <= 0)
            {
                // defaults until 1.3 delivers the right data. Proceed with default data to start the recommended timeout. Also true for 1.0. no 2d attempt needed.
                success = true;
                fwUpdateStatus = FWUpdateStatus.STATUS_UPDATING;
                fWUpdateType = FWUpdateType.UPDATE_FIRMWARE;
            }
            if (success)
            {
                success = await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(CurrentDevice, (value) => fwUpdateStatus = value, (value) => fWUpdateType = value, ((value) => treeAsText = value));
                _logger?.LogInfo(LogLevel.Info, () => $"GetFirmwareUpdateStatus returns sucess:{success} status:{fwUpdateStatus} of type {fWUpdateType}");
                // Most likely the device has started the update. NOTE FirmwareUpdateKicked is not reliable as it may have been done with a device reset.
            }
            if (success)
            {
                // A status of NONE after a successful query is treated as needing a reboot, and
                // the wait below decides success.
                if (fwUpdateStatus == FWUpdateStatus.STATUS_NONE)
                {
                    fwUpdateStatus = FWUpdateStatus.STATUS_REBOOT_REQUIRED;
                    _logger?.LogInfo(LogLevel.Info, () => $"kick AFU returned success:{success} with {fwUpdateStatus.ToString()}");
                    success = false;
                    string uuid = currentDevice.Uuid;
                    // The key is lowercased so later lookups by uuid match regardless of case.
                    await _owsLib.SetUserSetting("FWUpdatePending_" + uuid.ToLower(), _deviceFirmwareVersion);
                    _logger?.LogInfo(LogLevel.Info, () => "SaveAppSetting FWUpdatePending_" + uuid.ToLower() + " Firmware Version: " + _deviceFirmwareVersion);
                    // in case updates are done WITHOUT the require restart value, set a pending flag to the setup completio kick AFU
                    // but in any case stop app exits
                    var cts = new CancellationTokenSource();

                    var task = Task.Run(async () =>
                    {
                        success = await TriggerAndCheckFwStatus(CurrentDevice, fwUpdateStatus, (value) => fwUpdateStatus = value, cts.Token, (value) => treeAsText = value);
                    });

                    // wait for longest time
                    suggestedTimeout += 120;
                    // See if this times out, let the cut off deal with issues.
                    await Task.WhenAny(task, Task.Delay(300 * 1000));
                    // On timeout the token is cancelled and the task awaited to its end, so
                    // success and result are then forced to failure and TimedOut.
                    if (!task.IsCompleted)
                    {
                        cts.Cancel();
                        await task.ContinueWith((a) =>
                        {
                            success = false;
                            result = CompletionCodeEnum.TimedOut;
                        });
                    }
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformTriggerFwUpdate returns {result}");
                }

                _sessionData.device.fwUpdate.TimeoutIntervalSeconds = suggestedTimeout;
                _sessionData.device.fwUpdate.FirmwareUpdateType = FWUpdateType.UPDATE_FIRMWARE;
                _sessionData.device.fwUpdate.FirmwareUpdateStatus = fwUpdateStatus;
            }
            if (firstKick)
            {
                _sessionData.nonData.fwUpdateOnLaunch = true;
            }
            // Any earlier TimedOut is overwritten here with LostCommunication when success is
            // false.
            if (success)
            {
                result = CompletionCodeEnum.Success;
            }
            else
            {
                result = CompletionCodeEnum.LostCommunication;
            }

            // These session fields are set on every outcome, including failure.
            _sessionData.nonData.fwUpdateOnLaunchDevice = currentDevice.Uuid.ToLower();
            _sessionData.device.accurateUuidFromTelevision = await _registrationPollingService.AquireAccurateUuid(appSession.SessionId, currentDevice.Uuid);
            _logger?.LogInfo(LogLevel.Info, () =>
            {
                string origData = JsonConvert.SerializeObject(currentDevice);
                return "PostThisAction uuid " + currentDevice.Uuid + "\n" + origData;
            });
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
            {
                _logger?.LogInfo(LogLevel.Info, () => "SetActionCompletion failed");

                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit($"---PerformTriggerFwUpdate");
        }

        /// <summary>
        /// Polls the update status every second until a query succeeds or the token is cancelled,
        /// then runs the device-side trigger and waits for it.
        /// </summary>
        private async Task<bool> TriggerAndCheckFwStatus(SmartAppDeviceDataContract currentDevice, FWUpdateStatus fwUpdStatus, Action<FWUpdateStatus> onUpdStatus, CancellationToken oCancelWait, Action<string> raiseXFerData)
        {
            var success = false;
            var statusSuccess = false;
            var fwUpdateStatus = FWUpdateStatus.STATUS_NONE;
            var fWUpdateType = FWUpdateType.UPDATE_NONE;
            do
            {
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
                // The continuation runs whatever the trigger's outcome, so this method returns
                // false whenever the trigger is reached; true is never returned.
                await _deviceManager.DeviceOperationService.TriggerAndCheckFwStatus(currentDevice, fwUpdStatus,
                    onUpdStatus,
                    oCancelWait,
                    raiseXFerData)
                .ContinueWith((t) =>
                {
                    success = false;

                    done = true;
                    _logger?.LogInfo(LogLevel.Warning, () => $"kick AFU timeout opcanceled {fwUpdateStatus}");
                });
                // Spins in 10 ms steps until the continuation has set done.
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
