/*
 * Gathers the initial device data for a setup web-content flow and decides whether that flow must
 * end early. PopulateInitialData reads the mandatory printer data under a 35000 time limit and
 * builds the user session. At Secondary control level or higher, it also fills the session's CDM
 * and LEDM data from discovery events, restarting discovery up to ten times while no product name
 * or model number is found. If an FS error message is present, it reports a final error status,
 * and at Primary level or higher it sends the cloud passcode. GetOptionalDataFromPrinter reads a
 * fixed series of optional device values, with ScreenDetails start and end markers around each
 * step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.SettingsCommon;
using IXVEVO.ExtensionsVm.SettingsNet;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Diagnostics;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.DocProvider.Requirements;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Requirements;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.Jarvis.Ucde;
using IXVEVO.Jarvis.WebView;
using HP.LandingPageState;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.HostProxy;
using HP.SmartAppChimera;
using IXVEVO.SmartAppVm.OwsContentVm.Requirements;
using IXVEVO.SmartAppVm.SettingsCommon;
using Jarvis.DataCollection.Definitions;
using Jarvis.DataCollection.Definitions.Ows;
using Jarvis.HpTaskManager;
using Jarvis.Instrumentation.Enums;
using Jarvis.Instrumentation.ImpressionEvents.Data;
using Jarvis.JarvisStandard.HpIdp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.OwsCommunication.Events;
using CD = IXVEVO.OwsCommunication.CommunicationDefinitions;
using Jarvis.Instrumentation.ImpressionFilters;
using HP._Constants;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionsVm.Common;
using IXVEVO.ExtensionsVm.Guide;
using IXVEVO.Jarvis.DocProvider.FileHandlers;
using IXVEVO.Jarvis.HpSysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.OwsCommunication.Builders;
using IXVEVO.OwsCommunication.Guide;
using HP.Services.Consent.HpIdp;
using IXVEVO.SmartAppVm.MacNative;
using IXVEVO.SmartAppVm.OwsContentVm.Models;
using IXVEVO.SmartAppVm.PctOnboardVm;
using IXVEVO.SmartAppVm.SettingsCommon.Ui;
using HP.StudiesFramework;
using HP.StudiesFramework.Model;
using HP.StudiesFramework.ServiceManual.Model;
using Ext.Jarvis.Utilities;
using Ext.Jarvis.Utilities.EnumUtils;
using IXVEVO.Jarvis.DeviceSvcs;
using HP.Ows;
using IXVEVO.SmartAppVm.OwsContentVm.Requirements.GetFocusDetailsRequirement;
using IXVEVO.SmartAppVm.OwsContentVm.Requirements.PostFocusRequirement;
using IXVEVO.OwsCommunication.Logic;
using HP.Ucde;
using Jarvis.DataCollection.Impressions.Definitions;
using IXVEVO.Jarvis.DevSettings.Requirements;
using IXVEVO.SmartAppVm.Reports;
using IXVEVO.OwsCommunication.ActionGuide;
using System.Linq;
using CommonUI;
using IXVEVO.SmartAppVm.PostOobeVm;
using IXVEVO.SmartAppVm.PreferenceDataVm;
using IXVEVO.SmartAppVm.PreferenceDataVm.Models;
using IXVEVO.SmartAppVm.SettingsCommon.Ui.Main;


namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    /// <summary>
    /// OWS Web content view model.
    /// </summary>
    public partial class OwsWebContentVm :  CommonUi.BindableBase
    {
        #region private  method        

        private async Task PopulateInitialData()
        {
            // TimeOutTask never reads this flag. The lambda writes it, and it stays false if
            // GetMandatoryDataFromPrinter never returns.
            bool succeeded = false; 
            JObject cdmCloudServices = null;

            // ScreenDetails is overwritten at each stage, so it holds the last start or end marker
            // reached. After a failure, that marker shows which step was running.
            ScreenDetails = "Gotham:OobeWebContent:Start_GetMandatoryDataFromPrinter";

            StartTimerForCallingPrinter();

            // The lambda runs under the 35000 limit. A false result means the mandatory data did
            // not arrive in time, and the branch below returns before any session is built.
            var timeoutSucceeded = await TimeOutTask(
                async () =>
                {
                    _logger?.LogInfo(LogLevel.Info, "GetMandatoryDataFromPrinter started", true);

                    // Because the closure captures succeeded, the value logged after the timeout
                    // check is the one this call returned.
                    succeeded = await GetMandatoryDataFromPrinter();

                    _logger?.LogInfo(LogLevel.Info,
                        () => $"GetMandatoryDataFromPrinter success={succeeded}", true);
                }, 
                35000
            );

            ScreenDetails = "Gotham:OobeWebContent:End_GetMandatoryDataFromPrinter";

            // This runs before the timeout check, so the Mac manifest gets both collections even
            // when the printer call timed out.
            if (MacReservedArea != null) //will only pass in Mac platform
            {
                ManifestWrapper wrapper = new ManifestWrapper(MacReservedArea);
                wrapper.Add(_ledmDevCollection, true);
                wrapper.Add(_cdmDevCollection, true);
            }

            // On timeout, the discovery tree is fetched once only to log its status code and
            // error. No final status is reported, and the session stays unpopulated.
            if (!timeoutSucceeded)
            {
                StringResponseResult discoveryTreeResult =
                    await _deviceManager.RawCallService.DiscoveryTreeAsText(_sessionData.device, _valve);
                _logger?.LogInfo(LogLevel.Info, new Func<string>(() => $"Timeout and discoveryTreeResult status:{discoveryTreeResult.Code}:{discoveryTreeResult.Error}"), true);
                return;

            }

            _logger?.LogInfo(LogLevel.Info, () => $"PopulateInitialData success={succeeded}", true);

            await PopulateUserSession(OobeArgs.AlpacaId, OwsSetupOnboardingType.printerSetup);

            // This makes sure onBoarding exists before later steps read or fill it.
            if (SessionData?.onBoarding == null)
            {
                SessionData.onBoarding = new OnBoarding();
            }

            // Only Secondary or higher control levels copy discovery payloads into the session and
            // run the product-name retry loop.
            if (OobeArgs.ControlLevel >= SetupControlLevel.Secondary)
            {
                // The second condition tests the session device, not the event. While
                // cdmSystemIdentity is null, no event matches, and cdmSD keeps its previous value.
                var webContent = EventsInSessionCreation.FirstOrDefault(ev => ev.Description == "productConfigDyn" && _sessionData.device.cdmSystemIdentity != null);

                if (webContent != null)
                {
                    SessionData.device.cdmSD = objectToDictionaryConverter.ConvertToDictionary(webContent.Payload);
                    // The flag is written only for online content. Offline payloads keep whatever
                    // isOfflineContent value they already carry.
                    if (!webContent.IsOfflineContent)
                    {
                        SessionData.device.cdmSD["isOfflineContent"] = false;
                    }
                }

                // As above, this match also depends on cdmServicesDiscovery being non-null, not
                // only on the event description.
                webContent = EventsInSessionCreation.FirstOrDefault(ev => ev.Description == "ledmDiscoveryTree" && _sessionData.device.cdmServicesDiscovery != null);

                if (webContent != null)
                {
                    SessionData.device.ledmSD = objectToDictionaryConverter.ConvertToDictionary(webContent.Payload);
                    if (!webContent.IsOfflineContent)
                    {
                        SessionData.device.ledmSD["isOfflineContent"] = false;
                    }
                }

                SessionData.device.cdmServices = cdmCloudServices;

                // This copies postTokenError into the session so the initial communication error
                // travels with the session data.
                SessionData.initialCommunicationError = postTokenError;
                // The loop runs only while all three of these are blank: the CDM product name, the
                // LEDM product name and the model number. Any one value being present skips or
                // ends it. Starting at 10, each pass decrements the counter, so the tenth restart
                // brings it to 0 and ends the flow.
                int counterRetry = 10;
                while (counterRetry > 0 &&
                       (string.IsNullOrWhiteSpace(SessionData.device.cdmSD?["ProductName"]?.ToString())
                        && string.IsNullOrWhiteSpace(SessionData.device.ledmSD?["ProductName"]?.ToString())
                        && string.IsNullOrWhiteSpace(ReceivedSessionData?.device.cdmCloudServices?.ModelNumber)))
                {
                    // Cancellation is checked at the start of each pass. It returns without
                    // reporting any final status.
                    if (IsFlowCancelled)
                    {
                        _logger?.LogInfo(LogLevel.Error, () => $"Proccess Terminated because flow has been cancelled", true);
                        return;
                    }

                    _logger?.LogInfo(LogLevel.Error, () => $"couldn't get model or name of the device from cdm svc and ledm tree - do the GET again depend on countter = {counterRetry}", true);

                    // Collecting stops before listening stops, and restarts before listening
                    // restarts, so events raised by the new listening session are collected.
                    StaticDiscoveryServices.StopCollectingEvents();
                    await StaticDiscoveryServices.StopListeningAsync();

                    StaticDiscoveryServices.StartCollectingEvents();
                    // The new event list replaces EventsInSessionCreation, which the FS-error log
                    // further down counts.
                    EventsInSessionCreation =  await StaticDiscoveryServices.StartListeningAsync();
                    counterRetry--;

                    // Once the counter runs out, the flow finishes with
                    // DeviceInitialTokenRetrievalError and returns.
                    if (counterRetry == 0)
                    {
                        // Non-valve mode reports the error through FinishOobeActivity, and valve
                        // mode through FinishSetupActivity.
                        if (!IsValveMode(OobeArgs))
                        {
                            await FinishOobeActivity(OwsFinalStatus.DeviceInitialTokenRetrievalError);
                        }

                        if (IsValveMode(OobeArgs))
                        {
                            await FinishSetupActivity(OwsFinalStatus.DeviceInitialTokenRetrievalError);
                        }

                        _logger?.LogInfo(LogLevel.Error, () => $"Proccess Terminated because counterRetry=0", true);
                        return;
                    }

                }

                // Each FS field falls back to its default constant when the session value is null
                // or empty. The method is always set to the FS post API constant. This happens
                // only at Secondary level or higher.
                ErrorCodesImpressionsMonitor.PostFSCode =
                    !string.IsNullOrEmpty(initialSessionData.errorCodeFS) ? initialSessionData.errorCodeFS : Constants.DEFAULT_ERROR_CODE;
                ErrorCodesImpressionsMonitor.PostFSMessage = !string.IsNullOrEmpty(initialSessionData.errorMessageFS) ? initialSessionData.errorMessageFS : Constants.DEFAULT_ERROR_MESSAGE;
                ErrorCodesImpressionsMonitor.PostFSDetails = !string.IsNullOrEmpty(initialSessionData.errorDetailCodeFS)
                    ? initialSessionData.errorDetailCodeFS
                    : Constants.DEFAULT_ERROR_CODE;
                ErrorCodesImpressionsMonitor.PostFSMethod = Constants.POST_ERROR_CODE_FS_API;
            }

            // The crash-report user ID is the device UUID. It becomes null if the session, device
            // or system identity is missing.
            CrashReportHelper.UserID = SessionData?.device?.cdmSystemIdentity?.device_uuid;

            if (!string.IsNullOrWhiteSpace(initialSessionData?.errorMessageFS))
            {
                // When an FS error message exists, the number of events gathered during session
                // creation is logged.
                _logger?.LogInfo(LogLevel.Error, () => $"errors sent in OwsEvents: #{EventsInSessionCreation.Count()}", true);
            }

            // G10 content starts before the FS-error check, so it starts whether or not the flow
            // is about to end with an error.
            StartCallingG10Content();

            ScreenDetails = "Gotham:OobeWebContent:FinishExitActivity";

            // The service reference ID is preferred, with a fallback to reference_id. For example,
            // if service_reference_id is empty and reference_id is "R1", refID is "R1". If both
            // are missing, refID is null.
            string refID = string.IsNullOrEmpty(initialSessionData?.errorData?.service_reference_id) ? initialSessionData?.errorData?.reference_id : initialSessionData?.errorData?.service_reference_id;

            // Only an FS error ends the flow here. Valve mode ends it through FinishSetupActivity;
            // every other mode uses FinishOobeActivity. Both send the same final status and reference.
            if (!string.IsNullOrWhiteSpace(initialSessionData?.errorMessageFS))
            {
                if (IsValveMode(OobeArgs))
                {
                    await FinishSetupActivity(OwsFinalStatus.DeviceInitialTokenRetrievalError,
                        errorReference: refID);
                }
                else
                {
                    await FinishOobeActivity(OwsFinalStatus.DeviceInitialTokenRetrievalError,
                        errorReference: refID);
                }
            }

            // The cloud passcode is sent only at Primary control level or higher. It is sent after
            // any final status above has been reported.
            if (OobeArgs.ControlLevel >= SetupControlLevel.Primary)
            {
                // The passcode call uses the serial number from _sessionData.
                await SetAlpacaCloudPasscode(_sessionData.SerialNumber);
            }

            return;
        }

        /// <summary>
        /// Both modes go through the same mandatory tasks, and only isPostOobe is passed on.
        /// </summary>
        private async Task PopulateAppSettings(bool isPostOobe, PostOobeFlow postOobeFlow)
        {
            await MandatoryTasksOnPopulateSession(isPostOobe);
        }

        /// <summary>
        /// Each step calls a typed getter, sometimes a text variant, and for several steps a raw
        /// device call whose response goes to EvalResponseMessage. The steps run one after another,
        /// so one slow device call delays all later ones.
        /// </summary>
        private async Task GetOptionalDataFromPrinter()
        {
            ScreenDetails = "Gotham:OobeWebContent:Start_GetOobeLiveUIVersion";

            string setOobeLiveUIVersion = await GetOobeLiveUIVersion();
            string oobeDeviceInfoTreeAsText = await GetOobeLiveUiInfo();

            // The live UI version is read a second time through DeviceOperationService so the raw
            // response can be evaluated.
            StringResponseResult liveUiResult = await _deviceManager.DeviceOperationService.GetOobeLiveUIVersion(_sessionData.device, _valve);

            EvalResponseMessage(liveUiResult);

            ScreenDetails = "Gotham:OobeWebContent:End_GetOobeLiveUIVersion";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetFWUpdateInfo";

            EnableDisableEnum setAutomaticUpdateCheck = await GetFWUpdateInfo();
            string fwUpdTreeAsText = await GetFWUpdateInfoAsText();

            // The raw firmware-update response is fetched separately from the typed and text reads
            // above and only evaluated here.
            StringResponseResult fwUpdateResult = await _deviceManager.RawCallService.FWUpdateInfoAsText(_sessionData.device, _valve);
            EvalResponseMessage(fwUpdateResult);

            ScreenDetails = "Gotham:OobeWebContent:End_GetFWUpdateInfo";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetSupportedLanguageCountryLists";

            // Languages are read before countries, and both are read before the language/country
            // check below.
            List<string> setSupportedLangs = await GetSupportedLanguages();

            List<string> setSupportedCountryAndRegions = await GetSupportedCountries();

            ScreenDetails = "Gotham:OobeWebContent:End_GetSupportedLanguageCountryLists";

            ScreenDetails = "Gotham:OobeWebContent:Start_SetLanguageCountry";

            // The markers around this step are named Set, but the device call made here is
            // CheckLanguageCountry, and its response is only evaluated.
            DevSetStringResponseResult checkResult = await _deviceManager.RawCallService.CheckLanguageCountry(_sessionData.device, _valve);
            EvalResponseMessage(checkResult);

            ScreenDetails = "Gotham:OobeWebContent:End_SetLanguageCountry";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetUsageDataCollectionSettings";

            UsageDataCollectionSettingsContainer setUsageDataCollectionSetting = await GetDataCollectionSettings();
            string setUsageDataAsText = await GetDataCollectionSettingsAsText();

            StringResponseResult dcSettingsResult = await _deviceManager.RawCallService
                        .DataCollectionSettingsAsText(_sessionData.device, _valve);
            EvalResponseMessage(dcSettingsResult);

            ScreenDetails = "Gotham:OobeWebContent:End_GetUsageDataCollectionSettings";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetInkSubscriptionStatus";

            // The returned status is kept in a local and is not evaluated or shown here.
            ConsumableSubscriptionStatusEnum setConsumableSubscriptionStatus = await GetInkSubscriptionStatus(false);

            ScreenDetails = "Gotham:OobeWebContent:End_GetInkSubscriptionStatus";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetOobeStatus";

            // Only the raw OOBE status text is fetched and evaluated. No typed getter runs for
            // this step.
            StringResponseResult oobeStatusResult = await _deviceManager.RawCallService.OobeStatusAsText(_sessionData.device, _valve);
            EvalResponseMessage(oobeStatusResult);

            ScreenDetails = "Gotham:OobeWebContent:End_GetOobeStatus";
            ScreenDetails = "Gotham:OobeWebContent:Start_GetConsumerSubscriptionDeclaration";

            InstantInkOfferStatusEnum setInstantInkOfferStatus = await GetConsumerSubscriptionDeclaration();

            ScreenDetails = "Gotham:OobeWebContent:End_GetConsumerSubscriptionDeclaration";

            // These Set markers surround only a debug popup showing the declaration value read in
            // the step before.
            ScreenDetails = "Gotham:OobeWebContent:Start_SetConsumerSubscriptionDeclaration";

            DebugPopup($"SetConsumerSubscriptionDeclaration success new value is {setInstantInkOfferStatus}");

            ScreenDetails = "Gotham:OobeWebContent:End_SetConsumerSubscriptionDeclaration";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetConsumableConfigInfo";

            List<ConsumerConfigOobeInfoContainer> setConsumerConfigOobeInfoList = await GetConsumableConfigInfo();

            ScreenDetails = "Gotham:OobeWebContent:End_GetConsumableConfigInfo";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetProductUsageTrailUnenrolledImpressions";

            // The unenrolled-pages string returned here is passed straight to DebugPopup.
            string setUnenrolledPages = await GetProductUsageTrailUnenrolledImpressions();

            DebugPopup(setUnenrolledPages);

            ScreenDetails = "Gotham:OobeWebContent:End_GetProductUsageTrailUnenrolledImpressions";

            ScreenDetails = "Gotham:OobeWebContent:Start_DiscoveryTreeAsText";

            StringResponseResult discoveryTreeResult = await _deviceManager.RawCallService.DiscoveryTreeAsText(_sessionData.device, _valve);
            // The null-conditional read gives null content when no result is returned, but the
            // result itself is still passed to EvalResponseMessage.
            var respContent = discoveryTreeResult?.FilteredContent;

            EvalResponseMessage(discoveryTreeResult);

            ScreenDetails = "Gotham:OobeWebContent:End_DiscoveryTreeAsText";

            ScreenDetails = "Gotham:OobeWebContent:Start_GetCdmSetupStatus";

            JsonResponseResult setupStatusResult = await _deviceManager.RawCallService.CdmSetupStatus(_sessionData.device, _valve);
            // FilteredJson is shown in a debug popup before the response is evaluated. It is null
            // when the call returns no result.
            JObject setCdmSetupStatus = setupStatusResult?.FilteredJson;

            DebugPopup($"cdmSetupStatus-{setCdmSetupStatus}");

            EvalResponseMessage(setupStatusResult);

            ScreenDetails = "Gotham:OobeWebContent:End_GetCdmSetupStatus";
        }
        #endregion
    }
}
