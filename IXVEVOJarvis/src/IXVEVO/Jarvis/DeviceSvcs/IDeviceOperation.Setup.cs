using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial interface IDeviceOperation
    {
        #region Set-up

        /// <summary>
        /// The printer's OOBE status as it wrote it; null when it does not answer.
        /// </summary>
        Task<string> GetOobeStatusAsText(DeviceDataContract device, bool valve = false, Action<StringResponseResult> setResult = null);

        Task<bool> CheckOobeComplete(DeviceDataContract device, Action<OobeConfigContainer> setOobeConfig);

        /// <summary>
        /// Writes the name and version of the app doing the set-up into the printer's OOBE status.
        /// </summary>
        Task<bool> SetOobeConfigAppInfo(DeviceDataContract device, string appName, string appVersion);

        Task<bool> SetOwsOobeCompleted(DeviceDataContract device, bool completed);

        Task<bool> SetSetupOobeStage(DeviceDataContract device, OobeNameEnum stage);

        Task<bool> SetLedmIotPortalOnboardingState(DeviceDataContract device, IOTPortalOnboardingStateEnum state);

        Task<bool> GetOobeLiveUIVersion(DeviceDataContract device, Action<string> setLiveUIVersion, Action<string> setTreeAsText, bool valve = false,
            Action<StringResponseResult> setResult = null);

        Task<StringResponseResult> GetOobeLiveUIVersion(DeviceDataContract device, bool valve);

        Task<bool> GetCdmSetupStatus(DeviceDataContract device, Action<JsonResponseResult> setResult, Action<bool> setSetupComplete = null,
            Action<bool> setSoftwareSetupComplete = null, Action<ClientCoordination> setClientCoordination = null, Action<bool> setAllowsInternetDuringOobe = null,
            DeviceOperationOptions options = null);

        /// <summary>
        /// Writes the set-up status values that are given; null ones stay as they are.
        /// </summary>
        Task<bool> SetCdmSetupStatus(DeviceDataContract device, Action<JsonResponseResult> setResult, ClientCoordination? clientCoordination = null,
            bool? networkConfigCompleted = null, bool? softwareSetupComplete = null, bool? allowsInternetDuringOobe = null);

        Task<bool> GetIotPairing(DeviceDataContract device, Action<JsonResponseResult> setResult, Action<CloudPairingResult> setPairingResult);

        Task<bool> InitiateIotPairing(DeviceDataContract device, Action<JsonResponseResult> setResult, CloudPairingAction action);

        Task<bool> SetHideSkipPairingOnFrontPanel(DeviceDataContract device, bool hide);

        /// <summary>
        /// Sets the printer's clock; null sets it to now.
        /// </summary>
        Task<bool> SetTimeStamp(DeviceDataContract device, DateTime? time);

        #endregion

        #region Settings

        Task<bool> GetProductSettings(DeviceDataContract device, Action<ProductSettingsContainer> setProductSettings);

        Task<bool> SetDeviceLanguage(DeviceDataContract device, string language);

        Task<bool> SetCountryAndRegionName(DeviceDataContract device, string countryAndRegionName);

        Task<bool> SetDeviceLanguageAndCountryRegionName(DeviceDataContract device, string language, string countryAndRegionName);

        /// <summary>
        /// The languages, countries and auto-off times the printer offers, and whether language
        /// and country can be written.
        /// </summary>
        Task<bool> GetProductSettingsCapabilities(DeviceDataContract device, Action<List<string>> setSupportedLanguages, Action<List<string>> setSupportedCountryAndRegions,
            Action<List<AutoOffInterval>> setSupportedAutoOffIntervals = null, Action<bool> setLanguageWriteAccess = null, Action<bool> setCountryRegionWriteAccess = null,
            Action<AutoOffInterval> setAutoOffInterval = null, Action<string> setTreeAsText = null, DeviceOperationOptions options = null);

        Task<bool> GetUsageDataCollectionSettings(DeviceDataContract device, Action<UsageDataCollectionSettingsContainer> setSettings, Action<string> setTreeAsText = null,
            bool valve = false, Action<StringResponseResult> setResult = null);

        Task<bool> SetUsageDataCollectionSettings(DeviceDataContract device, UsageDataCollectionSettingsContainer settings);

        #endregion

        #region Supplies

        Task<bool> GetConsumableConfigInfoForOobe(DeviceDataContract device, Action<List<ConsumerConfigOobeInfoContainer>> setConsumables);

        Task<bool> GetConsumerSubscriptionDeclaration(DeviceDataContract device, Action<InstantInkOfferStatusEnum> setOfferStatus, Action<string> setTreeAsText = null, bool valve = false);

        Task<bool> SetConsumerSubscriptionDeclaration(DeviceDataContract device, InstantInkOfferStatusEnum offerStatus);

        Task<bool> GetInkSubscriptionStatus(DeviceDataContract device, Action<ConsumableSubscriptionStatusEnum> setSubscriptionStatus);

        /// <summary>
        /// The pages printed while the printer was not enrolled in a subscription, as it counts them.
        /// </summary>
        Task<bool> GetProductUsageTrailUnenrolledImpressions(DeviceDataContract device, Action<string> setUnenrolledImpressions);

        /// <summary>
        /// Answers an alert with the user action its details hold.
        /// </summary>
        Task<bool> SendAlertActionAcknowledgment(DeviceDataContract device, ProductAlert alert);

        Task<bool> SendConsumableConfigDynAck(DeviceDataContract device, PendingConsumableActionData actionData);

        /// <summary>
        /// Reads a ProductStatusDyn kept earlier (its XML as text or as an XML node).
        /// </summary>
        Task<bool> ConvertLEDMProductStatusDyn(DeviceDataContract device, object productStatusDyn, Action<List<ProductStatus>> setProductStatus, Action<ProductAlertTable> setAlertTable);

        #endregion
    }
}
