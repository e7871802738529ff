/*
 * Gathers optional setup information from the current printer during discovery and copies it into
 * the session data that this partial class keeps in _sessionData. Its one method runs a fixed
 * sequence of device queries through _deviceManager.DeviceOperationService. Each query hands its
 * values back to a local through a callback, and the value is copied into _sessionData only when
 * the call succeeds and the value is usable. Each query is bracketed by start and end timestamps
 * in OobeArgs.OobeSetupHelper.SaveTimeStamps and by matching DataCollector UI events, and when
 * ShowScreenDetails is set a debug visualization label is switched on the UI thread. Several steps
 * run only while IsPostOobe is false, and when _valve is set, responses with empty filtered
 * content are recorded through AddOwsEvent.
 */
using System;
using System.Collections.Generic;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Ows;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Runs the queries in a fixed order and awaits each one before starting the next, so the
        /// Start_ and End_ timestamp pairs never overlap. A failed query leaves its session field
        /// as it was and does not stop the sequence.
        /// </summary>
        private async System.Threading.Tasks.Task GetOptionalDataFromPrinter()
        {
            _logger.LogEnter();
            // Shared success flag. Each step overwrites it with the outcome of its own call and
            // checks it right after that call, so a value from one step is not read by a later
            // step.
            bool result = false;

            // These locals live at method scope. setInstantInkOfferStatus is fetched in one step
            // and read later by the eligibility check and the consumables step. Each starts as
            // Unknown, null or empty, so a callback that never fires reads as "no value".
            UsageDataCollectionSettingsContainer setUsageDataCollectionSetting = null;
            List<ConsumerConfigOobeInfoContainer> setConsumerConfigOobeInfoList = null;
            ConsumableSubscriptionStatusEnum setConsumableSubscriptionStatus = ConsumableSubscriptionStatusEnum.Unknown;
            InstantInkOfferStatusEnum setInstantInkOfferStatus = InstantInkOfferStatusEnum.Unknown;
            string setUnenrolledPages = string.Empty;
            // The live UI version is fetched only while the session lacks one, so a second run in
            // the same session skips this step. The language and country write further down
            // depends on this value being set.
            if (string.IsNullOrWhiteSpace(_sessionData.nonData.liveUIversion))
            {
                var setOobeLiveUIVersion = string.Empty;
                var oobeDeviceInfoTreeAsText = string.Empty;
                StringResponseResult liveUiResult = null;

                // The "O" format gives a round-trip ISO 8601 timestamp. Every Start_ entry has a
                // matching End_ entry after its step, whatever the step's outcome.
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetOobeLiveUIVersion", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetOobeLiveUiVersion", null, null, null, true, false);
                // When ShowScreenDetails is on, the debug label naming the current query is set on
                // the UI thread, then set back to DiscoveryInformation.Default once the step ends.
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetOobeLiveUIVersion"); });
                // Three callbacks hand back results: the version string, the device-info tree
                // text, and the raw response object. The response object is kept for the OWS event
                // check below.
                result = await _deviceManager.DeviceOperationService.GetOobeLiveUIVersion(CurrentDevice,
                        (liveUIVer) => { setOobeLiveUIVersion = liveUIVer; },
                        (oobeTree) => { oobeDeviceInfoTreeAsText = oobeTree; },
                        _valve,
                        // for post this is a useful workaround since GetOobeLiveUIVersion is a cached value already at this state
                        // and does not autoposts. 
                        // Force this ows write for the GetOobeLiveUIVersion so that an ows event is added to the session data
                        (v) => { liveUiResult = v; });
                // The version is stored only on success and only when it is non-blank. The
                // device-info tree is stored, Base64 encoded, only together with a version, so a
                // tree that arrives without a version is dropped.
                if (result && !string.IsNullOrWhiteSpace(setOobeLiveUIVersion))
                {
                    _sessionData.nonData.liveUIversion = setOobeLiveUIVersion;

                    if(!string.IsNullOrWhiteSpace(oobeDeviceInfoTreeAsText))
                    {
                       _sessionData.device.oobeDeviceInfo = oobeDeviceInfoTreeAsText.ToBase64String();
                    }
                }
                // With _valve on, a response whose filtered content is empty is still recorded as
                // an internal GET OWS event named oobeDeviceInfo. The same check follows the
                // firmware, usage-data, OOBE status and CDM status queries.
                if (_valve && liveUiResult != null && string.IsNullOrEmpty(liveUiResult?.FilteredContent))
                {
                    await AddOwsEvent(liveUiResult, "GET", OwsEventProtocol.Internal, "oobeDeviceInfo");
                }

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetOobeLiveUIVersion", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetOobeLiveUiVersion", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
            }

            // Only send firmware update command in Oobe state
            if (!IsPostOobe)
            {
                var fwUpdTreeAsText = string.Empty;
                StringResponseResult fwUpdateResult = null;
                EnableDisableEnum setAutomaticUpdateCheck = EnableDisableEnum.Unknown;

                {
                    // Firmware update information is queried only before setup is finished. Unlike
                    // the other calls here, _valve goes in through DeviceOperationOptions rather
                    // than as a plain argument.
                    if (ShowScreenDetails)
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetFWUpdateInfo"); });
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetFWUpdateInfo", DateTime.Now.ToString("O") ?? ""));

                    DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetFwUpdateInfo", null, null, null, true, false);
                    result = await _deviceManager.DeviceOperationService.GetFWUpdateInfo(CurrentDevice, null, null,
                        (isFWUpdateAvailable) =>
                        {
                            setAutomaticUpdateCheck = isFWUpdateAvailable;
                        },
                        (fwUpdTree)=> { fwUpdTreeAsText = fwUpdTree; }, 
                        new DeviceOperationOptions
                        {
                            Valve = _valve
                        },
                        (v) => { fwUpdateResult = v; });
                }

                // Both firmware fields are written only when the tree text is non-empty.
                // autoFWUpdateCheck is the enum name passed through MapToOwsString, so a callback
                // that never fired yields the mapping of "Unknown".
                if (result && !string.IsNullOrEmpty(fwUpdTreeAsText))
                {
                    _sessionData.device.firmwareUpdateDyn = fwUpdTreeAsText.ToBase64String();
                    _sessionData.nonData.autoFWUpdateCheck = MapToOwsString(setAutomaticUpdateCheck.ToString());
                }

                if (_valve && fwUpdateResult != null && string.IsNullOrEmpty(fwUpdateResult?.FilteredContent))
                {
                    await AddOwsEvent(fwUpdateResult, "GET", OwsEventProtocol.Internal, "firmwareUpdateDyn");
                }

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetFWUpdateInfo", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetFwUpdateInfo", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
            }

            // country and languages
            if (string.IsNullOrWhiteSpace(_sessionData.device.country) || string.IsNullOrWhiteSpace(_sessionData.device.language))
            {
                // This step runs when either country or language is missing from the session. When
                // both are present, no capability query and no language or country write happens.
                int setSupportedLangsRetryCount = 5;
                result = false;
                List<string> setSupportedLangs = null;
                List<string> setSupportedCountryAndRegions = null;
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetSupportedLanguageCountryLists", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetSupportedLanguageCountry", null, null, null, true, false);
                    if (ShowScreenDetails)
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetProductSettingsCapabilities"); });

                    // Retry budget: the pre-decrement allows at most five calls, with the counter
                    // taking the values 4 down to 0. The loop also stops at the first success or
                    // as soon as IsFlowCancelled is true, and in that case result can still be
                    // false.
                    while (!result && --setSupportedLangsRetryCount >= 0 && !IsFlowCancelled)
                    {
                        // One capabilities call returns both lists, each through its own callback,
                        // and every attempt replaces the lists that were captured before it.
                        result = await _deviceManager.DeviceOperationService.GetProductSettingsCapabilities(CurrentDevice, lst => setSupportedLangs = lst, lst => setSupportedCountryAndRegions = lst);
                    }
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetSupportedLanguageCountryLists", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetSupportedLanguageCountry", null, null, null, true, false);
                    if (ShowScreenDetails)
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
                }
                // Both lists must be non-null. They are stored by reference in the session data
                // and in the SupportedCountries and SupportedLanguages properties, so all four
                // names point at the same two list objects.
                if (result && setSupportedCountryAndRegions != null && setSupportedLangs!=null)
                {
                    _sessionData.device.supportedCountries = setSupportedCountryAndRegions;
                    _sessionData.nonData.supportedLanguages = setSupportedLangs;
                    SupportedCountries = setSupportedCountryAndRegions;
                    SupportedLanguages = setSupportedLangs;

                    // Language and country are written to the printer only when a live UI version
                    // is known, possibly one fetched by the first step, and only when the printer
                    // is not a CDM printer.
                    if (!string.IsNullOrWhiteSpace(_sessionData.nonData.liveUIversion) && !IsCdmPrinter)
                    {
                        OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_SetLanguageCountry", DateTime.Now.ToString("O") ?? ""));
                        DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartSetLanguageCountry", null, null, null, true, false);
                        if (ShowScreenDetails)
                            await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.SetLanguageCountry"); });
                        await SetLanguageCountryIfApplicable();
                        OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_SetLanguageCountry", DateTime.Now.ToString("O") ?? ""));
                        DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndSetLanguageCountry", null, null, null, true, false);
                        if (ShowScreenDetails)
                            await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
                    }
                }
            }

            // Usage data collection settings and ink subscription status are read only before
            // setup is finished.
            if (!IsPostOobe)
            {
                var setUsageDataAsText = string.Empty;
                StringResponseResult dcSettingsResult = null;
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetUsageDataCollectionSettings", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetUsageDcSettings", null, null, null, true, false);
                    if (ShowScreenDetails)
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetUsageDataCollectionSettings"); });
                    // The usage settings come back in two forms. The parsed container is used for
                    // the consent check, and the text form is what gets stored.
                    result = await _deviceManager.DeviceOperationService.GetUsageDataCollectionSettings(CurrentDevice, (v) =>
                    {
                        setUsageDataCollectionSetting = v;
                    },
                    (st) => { setUsageDataAsText = st; },
                    _valve,
                    (v) => { dcSettingsResult = v; });
                }

                // A setting whose UserConsent is Unknown counts as no answer, and the session
                // field keeps its earlier value.
                if (result && setUsageDataCollectionSetting != null && setUsageDataCollectionSetting.UserConsent != UserConsentEnum.Unknown)
                {
                    string usageDataCollectionSetting = null;
                    // When the text is blank, usageDataCollectionSetting stays null, and that null
                    // is still written to the session below.
                    if (!string.IsNullOrWhiteSpace(setUsageDataAsText))
                    {
                        // Text that already passes the Base64 check is stored as is, so it is
                        // never encoded twice. Any other text is encoded once.
                        if (!setUsageDataAsText.IsBase64String())
                        {
                            _logger.LogInfo(LogLevel.Debug, "converting to base64");
                            usageDataCollectionSetting = setUsageDataAsText.ToBase64String();
                        }
                        else
                        {
                            usageDataCollectionSetting = setUsageDataAsText;
                        }
                    }

                    _sessionData.device.usageDataCollectionSetting = usageDataCollectionSetting;
                }

                if (_valve && dcSettingsResult != null && string.IsNullOrEmpty(dcSettingsResult?.FilteredContent))
                {
                    await AddOwsEvent(dcSettingsResult, "GET", OwsEventProtocol.Internal, "usageDataCollectionSetting");
                }

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetUsageDataCollectionSettings", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetUsageDcSettings", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });

                // Get inkSubscriptionStatus
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetInkSubscriptionStatus", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetInkSubscriptionStatus", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetInkSubscriptionStatus"); });
                // The ink subscription status is saved only when it is known. As with the firmware
                // flag, its enum name is mapped through MapToOwsString.
                result = await _deviceManager.DeviceOperationService.GetInkSubscriptionStatus(CurrentDevice,
                    (v) => { setConsumableSubscriptionStatus = v; });
                if(result && setConsumableSubscriptionStatus != ConsumableSubscriptionStatusEnum.Unknown)
                {
                    _sessionData.device.inkSubscriptionStatus = MapToOwsString(setConsumableSubscriptionStatus.ToString());
                }
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetInkSubscriptionStatus", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetInkSubscriptionStatus", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
            }

            // The OOBE status step runs in every state. Its text also decides whether the
            // subscription declaration is written further down.
            StringResponseResult oobeStatusResult = null;
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetOobeStatus", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetOobeStatus", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetOobeStatusAsText"); });
            var ows = _deviceManager.DeviceOperationService;
            var device = CurrentDevice;
            var valve = _valve;
            string oobeStatusAsText = await ows.GetOobeStatusAsText(device, valve,
                (v) => { oobeStatusResult = v; });
            // Non-blank status text marks success, is kept in _lastOobeStatusAsText, and is stored
            // Base64 encoded. Blank text leaves result at whatever the previous step set.
            if (!string.IsNullOrWhiteSpace(oobeStatusAsText))
            {
                result = true;
                _lastOobeStatusAsText = oobeStatusAsText;
                _sessionData.device.oobeStatus = this._lastOobeStatusAsText.ToBase64String();
            }

            if (_valve && oobeStatusResult != null &&
                string.IsNullOrEmpty(oobeStatusResult?.FilteredContent))
            {
                await AddOwsEvent(oobeStatusResult, "GET", OwsEventProtocol.Internal, "oobeStatus");
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetOobeStatus", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetOobeStatus", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });

            // The timestamp keys for this step name the consumer subscription declaration, while
            // its DataCollector events use InstantInkOfferStatus names, so the step appears under
            // both names in the logs.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetConsumerSubscriptionDeclaration", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetInstantInkOfferStatus", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetInstantInkOfferStatus"); });
            // Only the offer status callback is supplied. Its value drives the eligibility check
            // just below and the declaration stored in the consumables step.
            result = await _deviceManager.DeviceOperationService.GetConsumerSubscriptionDeclaration(
                CurrentDevice,
                (v) => { setInstantInkOfferStatus = v; }, null, false);

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetConsumerSubscriptionDeclaration", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetInstantInkOfferStatus", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });

 
            // Example: a status of MayBeEligible with non-blank OOBE status text makes the code
            // write SuppressOOBEEligibilityPrompt to the printer and then read the declaration
            // back. Any other status, or blank status text, skips both calls.
            if (setInstantInkOfferStatus == InstantInkOfferStatusEnum.MayBeEligible && !string.IsNullOrWhiteSpace(oobeStatusAsText))
            {
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.SetConsumerSubscriptionDeclaration.MayBeEligible"); });

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_SetConsumerSubscriptionDeclaration", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartSetInstantInkOfferStatus", null, null, null, true, false);
                // Only OperationCanceledException is caught and logged here. The End_ timestamp
                // and UI event are recorded afterwards either way.
                try
                {
                    result = await this._deviceManager.DeviceOperationService.SetConsumerSubscriptionDeclaration(this.CurrentDevice, InstantInkOfferStatusEnum.SuppressOOBEEligibilityPrompt);
                    if (result)
                    {
                        // The read-back goes into
                        // OobeArgs.OobeSetupHelper.oobeInkSubscriptionStatus, not into
                        // setInstantInkOfferStatus. The session's inkSubscriptionDeclaration below
                        // therefore holds the value read before the write, which is MayBeEligible
                        // in that case.
                        result = await this._deviceManager.DeviceOperationService.GetConsumerSubscriptionDeclaration(
                        CurrentDevice,
                        (v) => { OobeArgs.OobeSetupHelper.oobeInkSubscriptionStatus = v; });

                        this._logger.LogInfo(LogLevel.Info, () => $"ForceSync: GetInkSubscribeStatus after set consumer subscription declaration");
                    }
                }
                catch (OperationCanceledException ex)
                {
                    _logger?.LogException("caught GetOptionalDataFromPrinter SetConsumerSubscriptionDeclaration", ex);
                }

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_SetConsumerSubscriptionDeclaration", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndSetInstantInkOfferStatus", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetConsumableConfigInfo", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetConsumableConfigInfo", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetConsumableConfigInfo"); });
            // Consumable configuration is queried in every state, before and after setup.
            result = await _deviceManager.DeviceOperationService.GetConsumableConfigInfoForOobe(CurrentDevice, (v) => { setConsumerConfigOobeInfoList = v; });
            // On success with at least one consumable, the four per-supply session lists are
            // cleared and refilled in one pass, so index i in isSETUP, isTrial, supplyLevels and
            // supplyStates describes the same consumable. With two supplies, each list ends with
            // exactly two entries.
            if (result && setConsumerConfigOobeInfoList.Count > 0)
            {
                _sessionData.device.isSETUP.Clear();
                _sessionData.device.isTrial.Clear();
                _sessionData.device.supplyLevels.Clear();
                _sessionData.device.supplyStates.Clear();

                foreach (var item in setConsumerConfigOobeInfoList)
                {
                    _sessionData.device.isSETUP.Add(item.IsSetup);
                    _sessionData.device.isTrial.Add(item.IsTrial);
                    _sessionData.device.supplyLevels.Add((int)item.PercentageLevelRemaining);
                    _sessionData.device.supplyStates.Add(item.ConsumableStateAsString);
                }

                // The subscription declaration is stored, and copied to
                // initialInkSubscriptionDeclaration, only inside this branch. A failed or empty
                // consumables query therefore leaves the declaration unrecorded even when the
                // offer status is known.
                if (result && setInstantInkOfferStatus != InstantInkOfferStatusEnum.Unknown)
                {
                    _sessionData.device.inkSubscriptionDeclaration = MapToOwsString(setInstantInkOfferStatus.ToString());
                    _sessionData.device.initialInkSubscriptionDeclaration = _sessionData.device.inkSubscriptionDeclaration;
                }
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetConsumableConfigInfo", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetConsumableConfigInfo", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });

            if (!IsPostOobe)
            {
                // Unenrolled impressions are read only before setup is finished.
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetProductUsageTrailUnenrolledImpressions", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetUnenrolledImpressions", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetProductUsageTrailUnenrolledImpressions"); });
                result = await _deviceManager.DeviceOperationService.GetProductUsageTrailUnenrolledImpressions(CurrentDevice, v => setUnenrolledPages = v);
                if (result && !string.IsNullOrWhiteSpace(setUnenrolledPages))
                {
                    // The reply is parsed with Convert.ToInt32, which throws on text that is not a
                    // whole number, and nothing in this method catches that exception.
                    _sessionData.device.unenrolledPages = Convert.ToInt32(setUnenrolledPages);
                }
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetProductUsageTrailUnenrolledImpressions", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetUnenrolledImpressions", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
            }


            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_DiscoveryTreeAsText", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartDiscoveryTreeAsText", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetDiscoveryTree"); });
            // The discovery tree is fetched by a raw GET of /DevMgmt/DiscoveryTree.xml with the
            // timeout overridden to one second. The callback keeps both the response object and
            // its filtered content.
            string respContent = null;
            StringResponseResult discoveryTreeResult = null;
            result = await _deviceManager.DeviceOperationService.ExecuteHttpRequestWithStringResult(CurrentDevice, "GET", "/DevMgmt/DiscoveryTree.xml",
                        null, null, false, (v) => { discoveryTreeResult = v; respContent = v?.FilteredContent; }, new DeviceOperationOptions { TimeoutOverride = TimeSpan.FromSeconds(1), Valve = _valve });

            // Non-blank content is stored Base64 encoded, or as is if it already passes the Base64
            // check. Empty content is only recorded as an OWS event, and only when _valve is on. A
            // failed call or a missing response is logged as an error.
            if (result && discoveryTreeResult != null)
            {
                string output = null;
                

                if (!string.IsNullOrWhiteSpace(respContent))
                {
                    if (!respContent.IsBase64String())
                    {
                        _logger.LogInfo(LogLevel.Debug, "converting DiscoveryTree to base64");
                        output = respContent.ToBase64String();
                    }
                    else
                    {
                        _logger.LogInfo(LogLevel.Debug, "DiscoveryTree is base64 encoded");
                        output = respContent;
                    }

                    _sessionData.device.ledmDiscoveryTree = output;
                }
                else if (_valve)
                {
                    await AddOwsEvent(discoveryTreeResult, "GET", OwsEventProtocol.Internal, "ledmDiscoveryTree");
                }
            }
            else
            {
                _logger.LogError("ExecuteHttpRequestWithStringResult returned false GET DiscoveryTree failed");
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_DiscoveryTreeAsText", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndDiscoveryTreeAsText", null, null, null, true, false);
            if (ShowScreenDetails)
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });

            if (!IsPostOobe)
            {
                // CDM setup status is read only before setup is finished.
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.GetCdmSetupStatus"); });
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetCdmSetupStatus", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetCdmSetupStatus", null, null, null, true, false);
                JsonResponseResult setCdmSetupStatus = null;
                JsonResponseResult setupStatusResult = null;
                // The same response object goes into both locals. setCdmSetupStatus supplies its
                // FilteredJson to the session's cdmSetupStatus, and setupStatusResult feeds the
                // OWS event check, which for this step uses the CDM protocol and the service path
                // as its name.
                result = await _deviceManager.DeviceOperationService.GetCdmSetupStatus(CurrentDevice, (v) => { setCdmSetupStatus = v; setupStatusResult = v; }, null, null, null, null,
                    new DeviceOperationOptions
                    {
                        Valve = _valve
                    });
                if (result && setCdmSetupStatus != null)
                {
                    _logger?.LogInfo(LogLevel.Info, () => 
                    $"cdm setup status {setCdmSetupStatus}", logIt: false);
                    _sessionData.device.cdmSetupStatus = setCdmSetupStatus.FilteredJson;
                }
                if (_valve && setupStatusResult != null && string.IsNullOrEmpty(setupStatusResult?.FilteredContent))
                {
                    await AddOwsEvent(setupStatusResult, "GET", OwsEventProtocol.CDM, "com.hp.cdm.service.system.version.1/status");
                }

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetCdmSetupStatus", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetCdmSetupStatus", null, null, null, true, false);
                if (ShowScreenDetails)
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { DebugVisualizationModel.SetResourceToVisualize("DiscoveryInformation.Default"); });
            }
            
            // Paired with LogEnter at the start. It is reached once the last step has run, however
            // the individual queries ended.
            _logger.LogExit();
        }

    }
}
