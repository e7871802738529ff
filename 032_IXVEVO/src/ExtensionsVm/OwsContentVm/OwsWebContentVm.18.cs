using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Common;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.DevicePeripheral;
using IXVEVO.Jarvis.HpSysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebView;
using IXVEVO.OwsCommunication;
using IXVEVO.TelteTorLib;
using IXVEVO.TelteTorLib.VCDM.VCDMLocalDevice;
using Microsoft.CSharp.RuntimeBinder;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.PrinterInformation;
using IXVEVO.ExtensionsVm.PrintingSettingsCore;
using IXVEVO.CoreVm.CommonCacheData;
using IXVEVO.HPSmart.ExtensibilityVm.DeviceSetup.Services;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        #region Country and language
        /// <summary>
        /// Tries to set the printer's language and country from the computer's locale, and only
        /// when the session does not already hold both. The return value is the result of the last
        /// step that ran. If both values are already known, it is false and no call is made. It is
        /// also false when no country set was attempted, even if the language was set.
        /// </summary>
        private async Task<bool> GetSupportedCountryAndRegionAndSupportedLanguages()
        {
            // Pre-decrement in the loop condition means this allows exactly five capability
            // queries, not six.
            int retryCount = 5;

            var success = false;

            // If either value is missing, both are handled, because a CDM device sets them
            // together in one call.
            if (String.IsNullOrWhiteSpace(_sessionData.device.country) || string.IsNullOrWhiteSpace(_sessionData.device.language))
            {

                // if we have the supported languages but not the supported countries
                // we need to do both because the commands both return both lists
                if (this.SupportedLanguages == null || this.SupportedCountries == null)
                {
                    // These are filled only by the callbacks. A list that is still null after a
                    // successful call means the printer did not report it.
                    List<string> setSupportedLangs = null;
                    List<string> setSupportedCountryAndRegions = null;
                    List<AutoOffInterval> setSupportedAutoOffIntervals = null;
                    // Write access defaults to true, so a printer that never reports it is not
                    // blocked here.
                    Boolean setLangWriteAccess = true;
                    Boolean setCountryRegionWriteAccess = true;

                    // Stops at the first success, after five attempts, or as soon as the flow is
                    // cancelled. A cancelled flow can leave success false with nothing cached.
                    while (!success && --retryCount >= 0 && !IsFlowCancelled)
                    {
                        success = await _deviceManager.DeviceOperationService.GetProductSettingsCapabilities(CurrentDevice,
                        languages =>
                        {
                            setSupportedLangs = languages;
                        },
                        countryAndRegionNames =>
                        {
                            setSupportedCountryAndRegions = countryAndRegionNames;
                        },
                        autoOfIntervals =>
                        {
                            setSupportedAutoOffIntervals = autoOfIntervals;
                        },
                                // note: we dont want to block the EWS fallbacks here
                                // worst case Chimera will block it later on
                                langWriteAccess =>
                        {
                            setLangWriteAccess = langWriteAccess;
                        },
                                countryRegionWriteAccess =>
                        {
                            setCountryRegionWriteAccess = countryRegionWriteAccess;
                        }
                        );
                    }

                    if (success)
                    {
                        // Both lists are cached only as a pair. A partial answer leaves the
                        // properties null, so the next call queries again.
                        if (setSupportedCountryAndRegions != null && setSupportedLangs != null)
                        {
                            _sessionData.device.supportedCountries = setSupportedCountryAndRegions;
                            _sessionData.nonData.supportedLanguages = setSupportedLangs;

                            this.SupportedCountries = setSupportedCountryAndRegions;
                            this.SupportedLanguages = setSupportedLangs;
                        }
                    }
                }

                #region Language

                // A two-letter ISO code such as "en" or "de". The printer's supported list has to
                // use the same form for Contains to match.
                string developmentLanguage = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;


                // if the Celebrus language string is zh we need to split it into TW or CN as that is how the
                // printer makes the distinction
                if (developmentLanguage == "zh")
                {
                    // Hong Kong and Macau are mapped to the TW variant. Any other zh culture, such
                    // as plain "zh" or "zh-Hant", keeps "zh" and will only match if the printer
                    // lists "zh".
                    if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-TW" || System.Globalization.CultureInfo.CurrentCulture.Name == "zh-HK" || System.Globalization.CultureInfo.CurrentCulture.Name == "zh-MO")
                    {
                        developmentLanguage = "zh-TW";
                    }
                    else if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN" || System.Globalization.CultureInfo.CurrentCulture.Name == "zh-SG")
                    {
                        developmentLanguage = "zh-CN";
                    }
                }

                // A CDM device is recognised by having a cdmSystemIdentity. It skips the separate
                // language and country setters and uses the combined call further down.
                bool isCDMDevice = false;

                // if this is the first time we talk to a CDM we need to set it

                if (_sessionData.device.cdmSystemIdentity != null)
                {
                    isCDMDevice = true;
                }

                // Only a value the printer says it supports is sent. With a null list or no match,
                // nothing is sent and the language stays empty.
                if (!isCDMDevice && String.IsNullOrWhiteSpace(_sessionData.device.language) && this.SupportedLanguages != null &&
                    this.SupportedLanguages.Contains(developmentLanguage))
                {
                    bool boolSuccess = await _deviceManager.DeviceOperationService.SetDeviceLanguage(this.CurrentDevice, developmentLanguage);

                    #region Single Fallback Retry for 5060 108.19 or below

                    // we need to double check the language while the printer is possibly preparing
                    // as we can have a race condition if noe authentication is set on the product settings table
                    if (boolSuccess == false && this.PrinterEWSPassword == PasswordStatusEnum.Unknown)
                    {
                        // Post-decrement allows two extra attempts, so three language sets in all.
                        // These retries happen only when the EWS password state is still Unknown.
                        int retryCountLocal = 2;

                        while (!boolSuccess && retryCountLocal-- > 0)
                        {
                            boolSuccess = await _deviceManager.DeviceOperationService.SetDeviceLanguage(this.CurrentDevice, developmentLanguage);
                        }
                    }

                    #endregion

                    if (boolSuccess)
                    {
                        // The value read back from the device is stored, not developmentLanguage,
                        // so the session records what the printer actually accepted.
                        _sessionData.device.language = this.CurrentDevice.DeviceLanguage;
                    }
                }

                #endregion

                #region country and region
                // Resets success so the method result reflects the country and combined steps, not
                // the capability query.
                success = false;
                String isoCountryCode = "";

                // The current region is mapped through CountryRegion. An unmapped region gives a
                // null entry and a null isoCountryCode, which Contains will not match.
                CountryRegion.CountryRegionEntry foundEntry = CountryRegion.GetEntryFromIsoCountry(new IXVEVO.Jarvis.SysUtils.SystemInfo().GetCurrentRegion());
                // CDM devices expect the ISO country code, while other devices expect the
                // printer's own country name from the same entry.
                if (isCDMDevice)
                {
                    isoCountryCode = foundEntry?.IsoCountryCode;
                }
                else
                {
                    isoCountryCode = foundEntry?.DeviceCountry;
                }

                if (!isCDMDevice && String.IsNullOrWhiteSpace(_sessionData.device.country) && this.SupportedCountries != null
                && this.SupportedCountries.Contains(isoCountryCode))
                {
                    success = await _deviceManager.DeviceOperationService.SetCountryAndRegionName(this.CurrentDevice, isoCountryCode);

                    #region Single Fallback Retry for 5060 108.19 or below

                    // we need to double check the country while the printer is possibly preparing
                    // as we can have a race condition if noe authentication is set on the product settings table
                    if (success == false && this.PrinterEWSPassword == PasswordStatusEnum.Unknown)
                    {
                        int retryCountLocal = 2;

                        // Same rule as for the language: two extra attempts, and only while the
                        // password state is Unknown.
                        while (!success && retryCountLocal-- > 0)
                        {
                            success = await _deviceManager.DeviceOperationService.SetCountryAndRegionName(this.CurrentDevice, isoCountryCode);
                        }
                    }

                    #endregion

                    if (success)
                    {
                        // The device's reported country name is stored rather than the requested
                        // code.
                        _sessionData.device.country = this.CurrentDevice.CountryAndRegionName;
                    }
                }
                #endregion

                #region Language + Region
                // if we set either we can set both via the "more" command
                if (isCDMDevice && ((this.SupportedLanguages != null && this.SupportedLanguages.Contains(developmentLanguage)) ||
                    (this.SupportedCountries != null && this.SupportedCountries.Contains(isoCountryCode))))
                {
                    // The locale values are the defaults. Any value already in the session wins,
                    // so one value that is already set is resent unchanged along with the new one.
                    String lang = developmentLanguage;
                    String reg = isoCountryCode;

                    if (!string.IsNullOrWhiteSpace(_sessionData.device.language))
                    {
                        lang = _sessionData.device.language;
                    }

                    if (!string.IsNullOrWhiteSpace(_sessionData.device.country))
                    {
                        reg = _sessionData.device.country;
                    }

                    // This single call sets both values. It runs even if only one of language or
                    // country is supported, so the other may be sent as an unsupported or null
                    // value.
                    success = await _deviceManager.DeviceOperationService.SetDeviceLanguageAndCountryRegionName(this.CurrentDevice, lang, reg);


                    #region Single Fallback Retry for 5060 108.19 or below

                    // we need to double check the language/country while the printer is possibly preparing
                    // as we can have a race condition if noe authentication is set on the product settings table
                    if (success == false && this.PrinterEWSPassword == PasswordStatusEnum.Unknown)
                    {
                        int retryCountLocal = 2;

                        while (!success && retryCountLocal-- > 0)
                        {
                            success = await _deviceManager.DeviceOperationService.SetDeviceLanguageAndCountryRegionName(this.CurrentDevice, lang, reg);
                        }
                    }

                    #endregion

                    if (success)
                    {
                        // Both fields are overwritten from the device after success, so they stay
                        // consistent with each other.
                        _sessionData.device.language = this.CurrentDevice.DeviceLanguage;
                        _sessionData.device.country = this.CurrentDevice.CountryAndRegionName;
                    }
                }
                #endregion
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Main setup loop. It keeps asking the online service for setup actions and runs each one
        /// on its own task, until the backend reports there are none left. Any exception ends the
        /// loop and is only logged.
        /// </summary>
        public async Task StartOwsLoop(string sessionUri)
        {
            int currentThreadCount = 0;
            // Caps how many action tasks are started before the loop waits for some to finish.
            // currentThreadCount comes back from TasksAleadyComplete.
            const int maxThreadCount = 20;
            #region OWS Commands Loop

            _logger.LogInfo(LogLevel.Trace, () => $"StartOwsLoop Thr:{Environment.CurrentManagedThreadId} session:{sessionUri}");
            // Saves the current state before the first request, so the service sees the session as
            // it is now.
            _owsLib.SaveOWSState(_sessionData);

            UpdateSmartTasksComplete("StartOwsLoop", sessionUri);
            UpdateSmartAppStartupComplete("StartOwsLoop", sessionUri);

            // Holds the last web error between rounds. It is checked later to decide whether
            // failed completions get resent.
            string lastErrorString = "";//holds any error code between calls

            try
            {
                // The outer loop repeats only after the inner loop has ended by timeout,
                // cancellation or a PPD mismatch.
                while (!_noRemainingActions)
                {
                    #region repeatedly call for new actions while in the oobe window

                    // start the ongoing online loop asap to get any other actions
                    // which might have been added since before this call
                    _ignoreNewActions = false;
                    Boolean updatedWizardData = false;

                    UpdateLoadingProcess(LoadingProgressStepsEnum.SetupCommandsStarted);

                    var innerLoopCounter = 0;
                    var innerLoopLog = new StringBuilder();
                    var sw = new Stopwatch();
                    sw.Start();

                    Boolean setupCommandsCallSuccess = true;

                    // The inner loop keeps running while any of three things holds: the timeout
                    // has not passed, actions are still counted as running, or the cancellation
                    // source exists. Flow cancellation ends it at once. So does a PPD version
                    // value other than "True" or empty.
                    while ((sw.ElapsedMilliseconds < _setupActionTimeout ||// Check for first part (rest of it is done with the the action counter)
                    _SetupActionCounter.IsCounterNONZero() ||// check if there are any setup commands still being run
                    _setupCancellationTokenSource != null)// check if the setup hasnt been cancelled
                    && !IsFlowCancelled &&// if the connection to the printer has been lost the parent task will be cancelled
                    (_ppdVersionMatch == true.ToString() || _ppdVersionMatch == ""))// when true we need a new ppd
                    {
                        // The wizard data update is raised only on the first round of each inner
                        // loop, and only when framework updates are not being awaited.
                        if (!_ShouldWaitForUpdatedFrameworks && innerLoopCounter == 0)
                        {
                            updatedWizardData = true;
                            TriggerWizardDataUpdateEvent(this, new EventArgs());
                        }

                        CreatedCloudDeviceResultsEnum createdCloudDeviceResult = default(CreatedCloudDeviceResultsEnum);

                        int setupCallCount = 0;
                        do
                        {
                            innerLoopLog.AppendLine("Calling RunSetupCommands");
                            innerLoopLog.AppendLine(TransactionsAndActions());
                            // The request body is rebuilt on every attempt, so each retry sends
                            // the current cart, framework, Instant Ink, PPD and cloud device
                            // settings.
                            setupCommandsCallSuccess =
                                                       await _owsLib.RunSetupCommands(_setupCommandsPayload + GetConsumerCartData() + GetFramework() + GetInstantInkAccountStatus()
                        + GetPPDVersion() + CreateCloudDeviceSettings(), _logger, _serialNumber, _productNumber, _osBuild, _framework,
                                                        false, _setupCancellationTokenSource.Token);


                            if (setupCommandsCallSuccess == false)
                            {
                                //the request to ows failed, wait a small random number of milliseconds
                                //(between _setupActionIntervalMillisecondsOnce & _setupActionIntervalMillisecondsMax) before re-trying
                                Random rnd = new Random();
                                // A random delay between the interval minimum and maximum spreads
                                // retries out. Random.Next excludes the upper bound.
                                int backOffMilliseconds = rnd.Next(_setupActionIntervalMillisecondsOnce, _setupActionIntervalMillisecondsMax);
                                innerLoopLog.AppendLine($"SetupCommandsLoop failed with error {(String.IsNullOrEmpty(_owsLib.LastWebErrorCode) ? "unknown" : _owsLib.LastWebErrorCode)}, sleeping {backOffMilliseconds}");
                                await Task.Delay(backOffMilliseconds);
                                // From the third failure onward, queued commands are cleared on
                                // every further failure. The loop still keeps retrying until it
                                // succeeds or the flow is cancelled.
                                if (++setupCallCount > 2)
                                {
                                    _actionCommands.ClearCommandsOnSetupCommandError(WizardViewName, _setupCompleteReason);
                                }
                            }
                        } while (setupCommandsCallSuccess == false && !IsFlowCancelled);

            // Any pending command processing is finished before ActionList is read, so the list
            // and the command state agree.
            if (_actionCommands.processPendingCommands != null)
            {
                await _actionCommands.processPendingCommands;
                _actionCommands.processPendingCommands = null;
            }

                        _ShouldWaitForUpdatedFrameworks = false;

                        int countCompleted = _SetupActionCounter.CountCompleted();
                        OwsAction actionToWorkOn = null;
                        // Only the last action in the list becomes actionToWorkOn. Widget
                        // notification and promotion summaries are never pushed onto
                        // currentActionCommands.
                        foreach (var action in _owsLib.ActionList)
                        {
                            if (!currentActionCommands.Contains(action.command) &&
                            (IXVEVO.CoreVm.PushStrings.WidgetNotificationSummary == action.command || IXVEVO.CoreVm.PushStrings.WidgetPromotionSummary == action.command) == false)
                            {
                                currentActionCommands.Push(action.command);
                            }
                            actionToWorkOn = action;

                            // Marks that at least one queued action is in the restart-on-error
                            // set.
                            if (_RestartOnErrorCommands.ContainsKey(action.command))
                            {
                                _actionCommands.isRetriableActionQueued = true;
                            }
                        }

                        lastErrorString = _owsLib.LastWebErrorCode;

                        if (_owsLib.ActionList.Any())
                        {
                            // Without a serial number and product number, the loop polls the cache
                            // every 200 ms until the product photo manager appears. It has no
                            // timeout.
                            if (String.IsNullOrWhiteSpace(_serialNumber) && String.IsNullOrWhiteSpace(_productNumber))
                            {
                                var device = PrintingSettingsDataService.CacheService().RetrieveItem<ProductPhoto.ProductPhotoManager>() as ProductPhoto.ProductPhotoManager;

                                while (device == null)
                                {
                                    device = PrintingSettingsDataService.CacheService().RetrieveItem<ProductPhoto.ProductPhotoManager>() as ProductPhoto.ProductPhotoManager;
                                    await Task<bool>.Delay(200);
                                }

                                _serialNumber = device.SerialNumber;
                                _productNumber = device.ProductNumber;
                            }
                            // A new task starts only when the actions are not already complete,
                            // and either there is room under the cap or some earlier actions have
                            // finished.
                            if (!_actionCommands.TasksAleadyComplete(_owsLib.ActionList, IXVEVO.SmartApp.PrintSettingsWebHelper.PrintingSettingStrings.PrinterConnectiveStatus, _countryAndRegion, _language, _CurrentDevice.DeviceTuple.Ip, _serialNumber, _productNumber, _setupCompleteReason, out currentThreadCount) && (currentThreadCount < maxThreadCount || countCompleted > 0))
                            {
                                _SetupActionCounterForCCD.Increment(this._owsLib.ActionList);

                                // Finished actions are removed from the counter and their cached
                                // completions are handled before the new task starts.
                                var completedActions = _SetupActionCounter.GetCompletedAndRemove(out int countComp, !_actionCommands.HasCommandInCurrentActions(_owsLib.ActionList));
                                if (completedActions != null && completedActions.Count > 0)
                                {
                                    _actionCommands.HandleCachedCompletionActions(completedActions, this._owsLib, _framework, _logger);
                                }
                                _logger?.LogInfo(LogLevel.Trace, () => $"---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} dequeue {actionToWorkOn.command}, create task {currentThreadCount}");

                                // Fire and forget. The task is not awaited, so its exceptions are
                                // not caught by the surrounding try block.
                                var t = Task.Run(async () =>
                                {
                                    _logger?.LogInfo(LogLevel.Trace, () => $"---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} start PerformTasksInParallel {actionToWorkOn.command}");
                                    await PerformTasksInParallel(sessionUri, actionToWorkOn);

                                    _logger?.LogInfo(LogLevel.Trace, () => $"---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} done PerformTasksInParallel {actionToWorkOn.command}");

                                    if (IXVEVO.CoreVm.PushStrings.SmartAppStartupComplete == actionToWorkOn.command)
                                    {
                                        UpdateSmartAppStartupComplete("StartOwsLoopClosure", sessionUri);
                                    }
                                    if (IXVEVO.CoreVm.PushStrings.SmartTasksComplete == actionToWorkOn.command)
                                    {
                                        UpdateSmartTasksComplete("StartOwsLoopClosure", sessionUri);
                                    }

                                    _actionCommands.AddSetupComplete(actionToWorkOn.command);
                                });

                                _logger?.LogInfo(LogLevel.Trace, () => $"ActionQueueTasks added = {t?.Id}:{t?.Status}:{actionToWorkOn.command}");

                                #region  Perform Failed Action Completioons if present
                                // Failed completions are drained even when they are not resent, so
                                // none stays in the queue.
                                while (_owsLib.FailedActionCompletions.Count > 0)
                                {
                                    var failedActionCompletionToWorkOn = _owsLib.FailedActionCompletions.Dequeue();
                                    _actionCommands.HandleFailedActionCompletionDone(failedActionCompletionToWorkOn.Command);
                                    // this is to handle the context of unableto refresh the token
                                    // this should be removed once the sync on renewal is perfected
                                    // that is currently exhausting all the retries and then clearing all actions so no need to re-add the failed actions again
                                    // as this would cause duplicate actions
                                    if (lastErrorString != CancelErrorCodeStrings.OWSCCDMissingCredentialsErrorCode)
                                    {
                                        var f = Task.Run(async () =>
                                        {
                                            _logger?.LogInfo(LogLevel.Trace, () => $"---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} FailedQueue start SetActionCompletion {failedActionCompletionToWorkOn.Command} res:{failedActionCompletionToWorkOn.Result}");
                                            var setActionWorked =
                                            await _owsLib.SetActionCompletion(failedActionCompletionToWorkOn.Command, failedActionCompletionToWorkOn.Result);

                                            _logger?.LogInfo(LogLevel.Trace, () => $"---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} FailedQueue done SetActionCompletion {failedActionCompletionToWorkOn.Command} res:{failedActionCompletionToWorkOn.Result}");
                                            // A completion that fails again is queued as not
                                            // complete, so it can be reported later.
                                            if (setActionWorked == false)
                                            {
                                                _actionCommands.AddNotComplete(failedActionCompletionToWorkOn.Command, failedActionCompletionToWorkOn.Result);

                                                _logger?.LogInfo(LogLevel.Trace, () => $"failed ActionQueueTasks added {failedActionCompletionToWorkOn.Command} {failedActionCompletionToWorkOn.Result}");
                                            }
                                        });

                                        _logger?.LogInfo(LogLevel.Trace, () => $"failed ActionQueueTasks added = {f?.Id}:{f?.Status}:{failedActionCompletionToWorkOn.Command}");
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                await Task.Delay(_setupActionIntervalMilliseconds);//add a slight delay so we don't hit up OWS so quickly in a loop
                            }
                        }
                        else
                        {
                            await Task.Delay(_setupActionIntervalMilliseconds);//add a slight delay so we don't hit up OWS so quickly in a loop

                            //refresh list of tasks still left to process to see if 
                            //the tasks from the backend have now completed
                            var currentActions = LoadSetupCommands();

                            _actionCommands.CreateOwsCommands(currentActions, sessionUri, null, this.SetVisibleWizardView);

                            _owsLib.SaveOWSState(_sessionData);
                        }

                        Boolean loggedWaitingForTasksToComplete = false;
                        Boolean force = false;

                        // This runs at most once per round, because force is set to true on the
                        // first pass. It handles client-only actions when nothing is counted as
                        // running, or a full thread cap before the timeout.
                        while (!force && ((_owsLib.ActionList.Count > 0 && _SetupActionCounter.IsCounterNONZero() == false && this._owsLib.ActionList.Any(a => a.action.ToUpper() == IXVEVO.OwsCommunication.OwsStrings.ActionClientOnly)) || (currentThreadCount >= maxThreadCount && sw.ElapsedMilliseconds < _setupActionTimeout)))
                        {
                            //ccd created, setup is complete  and we still have client only actions to process
                            HandleFirstTimeCCDCreation(createdCloudDeviceResult, force);
                            // Resets the local count after the short wait. The real count comes
                            // back from the next TasksAleadyComplete call.
                            currentThreadCount = 0;
                            if (!loggedWaitingForTasksToComplete)
                            {
                                _logger?.LogInfo(LogLevel.Trace, () => $"2---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} {countCompleted} tasks completed and {currentThreadCount} in progress, calling GetSetupCommands");
                                loggedWaitingForTasksToComplete = true;
                            }
                            await Task.Delay(100);
                            force = true;
                        }

                        // When force is true, cloud device creation is not allowed to wait any
                        // longer.
                        createdCloudDeviceResult = await CheckAndCreateCloudDeviceIdentifier(createdCloudDeviceResult, force);

                        if (!loggedWaitingForTasksToComplete && (_owsLib.ActionList.Count <= 0 || (currentThreadCount >= maxThreadCount || this._owsLib.ActionList.Count <= 0)))
                        {
                            _logger?.LogInfo(LogLevel.Trace, () => $"1---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} {countCompleted} tasks completed and {currentThreadCount} in progress, calling GetSetupCommands");
                            loggedWaitingForTasksToComplete = true;
                        }

                        #region Timeout handling
                        // Ends the inner loop when nothing is running and no actions are left, or
                        // when the time budget is spent. Cloud device creation is forced first,
                        // and a final pass runs with a null action.
                        if ((!_SetupActionCounter.IsCounterNONZero() && _owsLib.ActionList.Count <= 0) || sw.ElapsedMilliseconds >= _setupActionTimeout)
                        {
                            innerLoopLog.AppendLine("_setupActionTimeout reached, force any remaining functions to process " + _SetupActionCounter.CountTotal());
                            innerLoopLog.AppendLine("went through the inner loop for (ms) " + sw.ElapsedMilliseconds + " round:" + innerLoopCounter + " timeout:" + _setupActionTimeout);
                            SmartTask.GetSmartTask(SmartTasksStrings.ClientOnlyEndBackgroundTask)?.Cancel();

                            createdCloudDeviceResult = await CheckAndCreateCloudDeviceIdentifier(createdCloudDeviceResult, force: true);

                            if (_actionCommands.processPendingCommands != null)
                            {
                                await _actionCommands.processPendingCommands;
                                _actionCommands.processPendingCommands = null;
                            }

                            await PerformTasksInParallel(sessionUri, null);
                            break;
                        }
                        #endregion

                        #region log every 10th time we cycle
                        // The counter is incremented before the check, so logging happens on
                        // rounds 1, 11, 21 and so on.
                        if ((++innerLoopCounter - 1) % 10 == 0)
                        {
                            int count = _actionCommands.GetQueuedTaskCount();
                            string s = $"(round {innerLoopCounter}) count {_SetupActionCounter.CountRemaining()} & time {sw.ElapsedMilliseconds} & cancel {_setupCancellationTokenSource.IsCancellationRequested}";
                            _logger?.LogInfo(LogLevel.Trace, () => $"                                     -- tasks still queued count {count} {s}");

                            var newInnerLoopLog = new StringBuilder();
                            newInnerLoopLog.AppendFormat("{0}", _actionCommands.GetQueuedTasks());
                            newInnerLoopLog.AppendLine(" left to do on round :" + innerLoopCounter);
                            newInnerLoopLog.AppendLine("total: " + _SetupActionCounter.CountTotal() + " done:" + _SetupActionCounter.CountCompleted());
                            newInnerLoopLog.AppendLine("setupCommandCounter: " + _SetupActionCounter.CountRemaining());
                            newInnerLoopLog.AppendLine("went through the inner loop for (ms) " + sw.ElapsedMilliseconds + " timeout:" + _setupActionTimeout);

                            if (_actionCommands.processPendingCommands != null)
                            {
                                await _actionCommands.processPendingCommands;
                                _actionCommands.processPendingCommands = null;
                            }

                            _logger?.LogInfo(LogLevel.Trace, () => newInnerLoopLog.ToString());
                        }
                        #endregion
                    }

                    _logger?.LogInfo(LogLevel.Trace, () => $"---StartOwsLoop Thr:{Environment.CurrentManagedThreadId} both loops done _noRemainingActions is {_noRemainingActions}");
                    // _noRemainingActions is one that is sent from Backend tp say all the SetupCommands are complete
                    if (!_noRemainingActions && _SetupCommandErrorCode != null && _SetupCommandErrorCode == CancelErrorCodeStrings.OWSCCDMissingCredentialsErrorCode && _ccdCredentialValidationRetriesLeft > 0)
                    {
                        --_ccdCredentialValidationRetriesLeft;

                        // This is a blocking wait inside an async method, so it holds the current
                        // thread for 10 seconds.
                        Task.Delay(TimeSpan.FromSeconds(10)).Wait(); // we want a delay between calls to see if the credentials are now there

                        Token token = new Token(_owsLib, TokenWriter, TokenReader, _sessionData);
                        await token.ValidateAndRefreshCcdCredentials(_isTokenRefreshEnabled);
                    }
                    else
                    {
                        // we are past the missing credentials case so oftoken validation
                        _ccdCredentialValidationRetriesLeft = MaxCcdCredentialValidationRetries;
                    }
                    #endregion
                }

                _logger?.LogInfo(LogLevel.Trace, () => $"Server!! StartOwsLoop Exiting {_noRemainingActions}");
                #endregion
            }
            catch (Exception ex)
            {
                _logger?.LogInfo(LogLevel.Error, () => $"Server!! StartOwsLoop crashed {ex.ToString()}");
            }
        }
    }
}
