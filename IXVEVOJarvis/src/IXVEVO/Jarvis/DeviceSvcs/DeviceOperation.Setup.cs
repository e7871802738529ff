/*
 * Reads and writes a device's setup (OOBE), settings and supplies data over LEDM XML and CDM JSON.
 * Most getters fetch one resource and return false when no document or JSON comes back; otherwise
 * they pass the parsed values to optional callbacks. Setters build a name-to-value map or a JSON
 * patch and return whether the device accepted it. Several methods also write into the
 * DeviceDataContract (ProductSettings, DeviceLanguage, CountryAndRegionName,
 * InstantInkOfferSetting) so it matches what was read or written. CamelCase gives enum names the
 * lowercase-first form that several device fields use, and ConvertLEDMProductStatusDyn parses
 * status XML it is given instead of fetching it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        #region Set-up

        public async Task<string> GetOobeStatusAsText(DeviceDataContract device, bool valve = false, Action<StringResponseResult> setResult = null)
        {
            // Sends a raw GET and returns the body text, or null on failure. setResult always
            // receives the response, whether or not the request worked.
            var result = await _services.Protocol.SendAsync(device, "GET", DeviceResourcePaths.LedmOobeStatus, null, null, new DeviceOperationOptions { Valve = valve }).ConfigureAwait(false);
            setResult?.Invoke(result);
            return result.IsSuccess ? result.Content : null;
        }

        public async Task<bool> CheckOobeComplete(DeviceDataContract device, Action<OobeConfigContainer> setOobeConfig)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmOobeStatus).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // IsOobeConfigSupported is true whenever the document was read. Each other "Supported"
            // flag is true when its element exists, even if its value is off.
            setOobeConfig?.Invoke(new OobeConfigContainer
            {
                IsOobeConfigSupported = true,
                iOTPortalOnboardingState = HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "IOTPortalOnboardingState"), IOTPortalOnboardingStateEnum.Unknown),
                IsOwsSetupComplete = IsOn(HPLedmHandler.Value(doc, "OwsSetupComplete")),
                IsDeviceSetupStatusSupported = HPLedmHandler.Value(doc, "SwSetupComplete") != null,
                IsSwSetupComplete = IsOn(HPLedmHandler.Value(doc, "SwSetupComplete")),
                IsIotActivationSupported = HPLedmHandler.Value(doc, "IotActivated") != null,
                IotActivated = IsOn(HPLedmHandler.Value(doc, "IotActivated")),
            });
            return true;
        }

        public Task<bool> SetOobeConfigAppInfo(DeviceDataContract device, string appName, string appVersion)
        {
            // A null app name or version is sent as an empty string, so both fields are always
            // written.
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmOobeStatus, new Dictionary<string, string> { ["AppName"] = appName ?? string.Empty, ["AppVersion"] = appVersion ?? string.Empty });
        }

        public Task<bool> SetOwsOobeCompleted(DeviceDataContract device, bool completed)
        {
            // The value is written as a lowercase "true" or "false" string.
            return SetOobeStatus(device, "OwsSetupComplete", completed ? "true" : "false");
        }

        public Task<bool> SetSetupOobeStage(DeviceDataContract device, OobeNameEnum stage)
        {
            // The stage is written under its plain enum name, not run through CamelCase.
            return SetOobeStatus(device, "OobeStage", stage.ToString());
        }

        public Task<bool> SetLedmIotPortalOnboardingState(DeviceDataContract device, IOTPortalOnboardingStateEnum state)
        {
            return SetOobeStatus(device, "IOTPortalOnboardingState", state.ToString());
        }

        public async Task<bool> GetOobeLiveUIVersion(DeviceDataContract device, Action<string> setLiveUIVersion, Action<string> setTreeAsText, bool valve = false,
            Action<StringResponseResult> setResult = null)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmOobeDeviceInfo, new DeviceOperationOptions { Valve = valve }, r => result = r).ConfigureAwait(false);
            // setResult runs before the document check, so the caller sees the failed response
            // too.
            setResult?.Invoke(result);
            if (doc == null)
            {
                return false;
            }
            // result is read only after a document came back.
            setTreeAsText?.Invoke(result.Content);
            setLiveUIVersion?.Invoke(HPLedmHandler.Value(doc, "LiveUIVersion"));
            return true;
        }

        /// <summary>
        /// This overload returns the raw response without parsing it.
        /// </summary>
        public Task<StringResponseResult> GetOobeLiveUIVersion(DeviceDataContract device, bool valve)
        {
            return _services.Protocol.SendAsync(device, "GET", DeviceResourcePaths.LedmOobeDeviceInfo, null, null, new DeviceOperationOptions { Valve = valve });
        }

        public async Task<bool> GetCdmSetupStatus(DeviceDataContract device, Action<JsonResponseResult> setResult, Action<bool> setSetupComplete = null,
            Action<bool> setSoftwareSetupComplete = null, Action<ClientCoordination> setClientCoordination = null, Action<bool> setAllowsInternetDuringOobe = null,
            DeviceOperationOptions options = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmSetupStatus, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            // Failure is judged only by whether JSON came back, not by the HTTP status.
            if (result.Json == null)
            {
                return false;
            }
            // A missing or null boolean is reported as false, and a clientCoordination that is
            // missing or does not parse becomes ClientNone.
            setSetupComplete?.Invoke((bool?)result.Json["setupComplete"] ?? false);
            setSoftwareSetupComplete?.Invoke((bool?)result.Json["softwareSetupComplete"] ?? false);
            setClientCoordination?.Invoke(HPLedmHandler.ParseEnum((string)result.Json["clientCoordination"], ClientCoordination.ClientNone));
            setAllowsInternetDuringOobe?.Invoke((bool?)result.Json["allowsInternetDuringOobe"] ?? false);
            return true;
        }

        public async Task<bool> SetCdmSetupStatus(DeviceDataContract device, Action<JsonResponseResult> setResult, ClientCoordination? clientCoordination = null,
            bool? networkConfigCompleted = null, bool? softwareSetupComplete = null, bool? allowsInternetDuringOobe = null)
        {
            // Only the arguments that are not null go into the patch. When all of them are null,
            // an empty patch is still sent.
            var changes = new JObject();
            if (clientCoordination != null)
            {
                // The enum name is lowercased at its first letter, so ClientNone is sent as
                // "clientNone".
                changes["clientCoordination"] = CamelCase(clientCoordination.Value.ToString());
            }
            if (networkConfigCompleted != null)
            {
                changes["networkConfigCompleted"] = networkConfigCompleted.Value;
            }
            if (softwareSetupComplete != null)
            {
                changes["softwareSetupComplete"] = softwareSetupComplete.Value;
            }
            if (allowsInternetDuringOobe != null)
            {
                changes["allowsInternetDuringOobe"] = allowsInternetDuringOobe.Value;
            }
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmSetupStatus, changes).ConfigureAwait(false);
            setResult?.Invoke(result);
            return result.IsSuccess;
        }

        public async Task<bool> GetIotPairing(DeviceDataContract device, Action<JsonResponseResult> setResult, Action<CloudPairingResult> setPairingResult)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmIotPairing).ConfigureAwait(false);
            setResult?.Invoke(result);
            if (result.Json == null)
            {
                return false;
            }
            // The whole JSON body is converted into the pairing result.
            setPairingResult?.Invoke(CdmJson.ToObject<CloudPairingResult>(result.Json));
            return true;
        }

        public async Task<bool> InitiateIotPairing(DeviceDataContract device, Action<JsonResponseResult> setResult, CloudPairingAction action)
        {
            // The action goes to the device as its camel-cased enum name.
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmIotPairing, new JObject { ["action"] = CamelCase(action.ToString()) }).ConfigureAwait(false);
            setResult?.Invoke(result);
            return result.IsSuccess;
        }

        public async Task<bool> SetHideSkipPairingOnFrontPanel(DeviceDataContract device, bool hide)
        {
            // The response is not passed back to the caller; only success is returned.
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmIotPairing, new JObject { ["hideSkipPairingOnFrontPanel"] = hide }).ConfigureAwait(false);
            return result.IsSuccess;
        }

        public Task<bool> SetTimeStamp(DeviceDataContract device, DateTime? time)
        {
            // A null time means the current UTC time. Local or unspecified times are converted to
            // UTC and written with a literal Z, so 14:05:09 UTC becomes "…T14:05:09Z".
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmProductConfigDyn, new Dictionary<string, string>
            {
                ["TimeStamp"] = (time ?? DateTime.UtcNow).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            });
        }

        private Task<bool> SetOobeStatus(DeviceDataContract device, string name, string value)
        {
            // Shared writer that sets one named field on the LEDM OOBE status resource.
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmOobeStatus, new Dictionary<string, string> { [name] = value });
        }

        private static string CamelCase(string name)
        {
            // Lowercases only the first character, so "ClientNone" becomes "clientNone". A null or
            // empty string is returned unchanged.
            return string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        #endregion

        #region Settings

        public async Task<bool> GetProductSettings(DeviceDataContract device, Action<ProductSettingsContainer> setProductSettings)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmProductConfigDyn).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            var settings = new ProductSettingsContainer
            {
                DeviceLanguage = HPLedmHandler.Value(doc, "DeviceLanguage"),
                CountryAndRegionName = HPLedmHandler.Value(doc, "CountryAndRegionName"),
            };
            // The device's cached ProductSettings is replaced on every successful read.
            device.ProductSettings = settings;
            setProductSettings?.Invoke(settings);
            return true;
        }

        public Task<bool> SetDeviceLanguage(DeviceDataContract device, string language)
        {
            return SetDeviceLanguageAndCountryRegionName(device, language, null);
        }

        public Task<bool> SetCountryAndRegionName(DeviceDataContract device, string countryAndRegionName)
        {
            return SetDeviceLanguageAndCountryRegionName(device, null, countryAndRegionName);
        }

        public async Task<bool> SetDeviceLanguageAndCountryRegionName(DeviceDataContract device, string language, string countryAndRegionName)
        {
            var values = new Dictionary<string, string>();
            // A null or empty argument is skipped. If both are skipped, false is returned without
            // sending a request.
            if (!string.IsNullOrEmpty(language))
            {
                values["DeviceLanguage"] = language;
            }
            if (!string.IsNullOrEmpty(countryAndRegionName))
            {
                values["CountryAndRegionName"] = countryAndRegionName;
            }
            if (values.Count == 0 || !await _services.Ledm.SetValues(device, DeviceResourcePaths.LedmProductConfigDyn, values).ConfigureAwait(false))
            {
                return false;
            }
            // The device fields change only after the device accepted the write, and a null
            // argument keeps the stored value.
            device.DeviceLanguage = language ?? device.DeviceLanguage;
            device.CountryAndRegionName = countryAndRegionName ?? device.CountryAndRegionName;
            return true;
        }

        public async Task<bool> GetProductSettingsCapabilities(DeviceDataContract device, Action<List<string>> setSupportedLanguages, Action<List<string>> setSupportedCountryAndRegions,
            Action<List<AutoOffInterval>> setSupportedAutoOffIntervals = null, Action<bool> setLanguageWriteAccess = null, Action<bool> setCountryRegionWriteAccess = null,
            Action<AutoOffInterval> setAutoOffInterval = null, Action<string> setTreeAsText = null, DeviceOperationOptions options = null)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmProductConfigCap, options, r => result = r).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // Values are trimmed and blank entries dropped, so elements that hold only whitespace
            // never show up in the lists.
            List<string> Values(string name) => HPLedmHandler.Elements(doc, name).Select(e => e.Value.Trim()).Where(v => v.Length > 0).ToList();
            setTreeAsText?.Invoke(result.Content);
            setSupportedLanguages?.Invoke(Values("DeviceLanguage"));
            setSupportedCountryAndRegions?.Invoke(Values("CountryAndRegionName"));
            setSupportedAutoOffIntervals?.Invoke(Values("AutoOffTime").Select(v => new AutoOffInterval { Interval = v }).ToList());
            // Write access counts as granted unless the value is exactly "false". A missing
            // element also counts as writable.
            setLanguageWriteAccess?.Invoke(HPLedmHandler.Value(doc, "LanguageWriteAccess") != "false");
            setCountryRegionWriteAccess?.Invoke(HPLedmHandler.Value(doc, "CountryAndRegionWriteAccess") != "false");
            string autoOff = HPLedmHandler.Value(doc, "CurrentAutoOffTime");
            // setAutoOffInterval runs only when CurrentAutoOffTime is present.
            if (autoOff != null)
            {
                setAutoOffInterval?.Invoke(new AutoOffInterval { Interval = autoOff });
            }
            return true;
        }

        public async Task<bool> GetUsageDataCollectionSettings(DeviceDataContract device, Action<UsageDataCollectionSettingsContainer> setSettings, Action<string> setTreeAsText = null,
            bool valve = false, Action<StringResponseResult> setResult = null)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmUsageDataCollection, new DeviceOperationOptions { Valve = valve }, r => result = r).ConfigureAwait(false);
            // setResult runs before the document check, so the caller also sees a failed read.
            setResult?.Invoke(result);
            if (doc == null)
            {
                return false;
            }
            setTreeAsText?.Invoke(result.Content);
            setSettings?.Invoke(new UsageDataCollectionSettingsContainer
            {
                UserConsent = HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "UserConsent"), UserConsentEnum.Unknown),
                DevicePurpose = HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "DevicePurpose"), DevicePurposeEnum.UNDEFINED),
                NumberOfEmployeesMin = HPLedmHandler.Value(doc, "NumberOfEmployeesMin"),
                NumberOfEmployeesMax = HPLedmHandler.Value(doc, "NumberOfEmployeesMax"),
            });
            return true;
        }

        public Task<bool> SetUsageDataCollectionSettings(DeviceDataContract device, UsageDataCollectionSettingsContainer settings)
        {
            if (settings == null)
            {
                return Task.FromResult(false);
            }
            // Both fields are always sent. UserConsent is camel-cased, but DevicePurpose keeps its
            // plain enum name.
            var values = new Dictionary<string, string>
            {
                ["UserConsent"] = CamelCase(settings.UserConsent.ToString()),
                ["DevicePurpose"] = settings.DevicePurpose.ToString(),
            };
            // The employee counts are written only when they are set, so a null leaves the
            // device's value as it is.
            if (settings.NumberOfEmployeesMin != null)
            {
                values["NumberOfEmployeesMin"] = settings.NumberOfEmployeesMin;
            }
            if (settings.NumberOfEmployeesMax != null)
            {
                values["NumberOfEmployeesMax"] = settings.NumberOfEmployeesMax;
            }
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmUsageDataCollection, values);
        }

        #endregion

        #region Supplies

        public async Task<bool> GetConsumableConfigInfoForOobe(DeviceDataContract device, Action<List<ConsumerConfigOobeInfoContainer>> setConsumables)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmConsumableConfigDyn).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // One container is built for each ConsumableInfo element under the root, in document
            // order.
            setConsumables?.Invoke(HPLedmHandler.Elements(doc.Root, "ConsumableInfo").Select(c => new ConsumerConfigOobeInfoContainer
            {
                IsSetup = IsOn(HPLedmHandler.Value(c, "IsSETUPCartridge")),
                IsTrial = IsOn(HPLedmHandler.Value(c, "IsTrialCartridge")),
                PercentageLevelRemaining = HPLedmHandler.ToInt(HPLedmHandler.Value(c, "ConsumablePercentageLevelRemaining")),
                ConsumableStateAsString = HPLedmHandler.Value(c, "ConsumableState"),
            }).ToList());
            return true;
        }

        public async Task<bool> GetConsumerSubscriptionDeclaration(DeviceDataContract device, Action<InstantInkOfferStatusEnum> setOfferStatus, Action<string> setTreeAsText = null, bool valve = false)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmConsumableConfigDyn, new DeviceOperationOptions { Valve = valve }, r => result = r).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            var status = HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "ConsumerSubscriptionDeclaration"), InstantInkOfferStatusEnum.NotSet);
            // The parsed status, with NotSet as the fallback, is stored on the device before the
            // callbacks run.
            device.InstantInkOfferSetting = status;
            setTreeAsText?.Invoke(result.Content);
            setOfferStatus?.Invoke(status);
            return true;
        }

        public async Task<bool> SetConsumerSubscriptionDeclaration(DeviceDataContract device, InstantInkOfferStatusEnum offerStatus)
        {
            if (!await _services.Ledm.SetValues(device, DeviceResourcePaths.LedmConsumableConfigDyn,
                new Dictionary<string, string> { ["ConsumerSubscriptionDeclaration"] = offerStatus.ToString() }).ConfigureAwait(false))
            {
                return false;
            }
            // The cached offer setting changes only after the device accepted the write.
            device.InstantInkOfferSetting = offerStatus;
            return true;
        }

        public async Task<bool> GetInkSubscriptionStatus(DeviceDataContract device, Action<ConsumableSubscriptionStatusEnum> setSubscriptionStatus)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmConsumableConfigDyn).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            setSubscriptionStatus?.Invoke(HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "ConsumableSubscriptionStatus"), ConsumableSubscriptionStatusEnum.Unknown));
            return true;
        }

        public async Task<bool> GetProductUsageTrailUnenrolledImpressions(DeviceDataContract device, Action<string> setUnenrolledImpressions)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmProductUsageDyn).ConfigureAwait(false);
            // There is no separate document check. Success depends only on UnenrolledImpressions
            // coming back as a value that is not null.
            string impressions = HPLedmHandler.Value(doc, "UnenrolledImpressions");
            if (impressions == null)
            {
                return false;
            }
            setUnenrolledImpressions?.Invoke(impressions);
            return true;
        }

        /// <summary>
        /// PUTs the alert, with its id and the chosen user action, to the resource it came from.
        /// </summary>
        public Task<bool> SendAlertActionAcknowledgment(DeviceDataContract device, ProductAlert alert)
        {
            // Only the first user action is used. A missing alert, missing details or no action
            // returns false without sending a request.
            var action = alert?.ProductAlertDetails?.AlertDetailUserActionType?.FirstOrDefault();
            if (action == null)
            {
                return Task.FromResult(false);
            }
            XNamespace ns = "http://www.hp.com/schemas/imaging/con/ledm/productstatusdyn/2007/10/31";
            // Builds a ProductStatusDyn document with a single alert holding its id, its sequence
            // number (empty when null) and the camel-cased user action.
            var doc = new XDocument(new XElement(ns + "ProductStatusDyn", new XAttribute(XNamespace.Xmlns + "psdyn", ns),
                new XElement(ns + "AlertTable", new XElement(ns + "Alert",
                    new XElement(ns + "ProductStatusAlertID", alert.ProductStatusAlertId.ToString()),
                    new XElement(ns + "SequenceNum", alert.SequenceNumber ?? string.Empty),
                    new XElement(ns + "AlertDetails", new XElement(ns + "AlertDetailsUserAction", CamelCase(action.Value.ToString())))))));
            // When the alert has no resource URI, the document goes to the default
            // ProductStatusDyn path.
            string path = string.IsNullOrEmpty(alert.ResourceURI) ? DeviceResourcePaths.LedmProductStatusDyn : alert.ResourceURI;
            return _services.Ledm.PutDocument(device, path, doc);
        }

        public async Task<bool> SendConsumableConfigDynAck(DeviceDataContract device, PendingConsumableActionData actionData)
        {
            if (actionData == null)
            {
                return false;
            }
            // Reads the current document, changes the matching consumable in place and PUTs the
            // whole document back, so the other entries are sent unchanged.
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmConsumableConfigDyn).ConfigureAwait(false);
            // The consumable is matched when its label code equals SupplyColor. A null SupplyColor
            // never matches, so the method returns false.
            var consumable = HPLedmHandler.Elements(doc?.Root, "ConsumableInfo")
                .FirstOrDefault(c => actionData.SupplyColor != null && HPLedmHandler.ToLabelCode(HPLedmHandler.Value(c, "ConsumableLabelCode")) == actionData.SupplyColor);
            if (consumable == null)
            {
                return false;
            }
            HPLedmHandler.SetValue(consumable, "ConsumableStateAction", actionData.SelectedAction.ToString());
            return await _services.Ledm.PutDocument(device, DeviceResourcePaths.LedmConsumableConfigDyn, doc).ConfigureAwait(false);
        }

        public Task<bool> ConvertLEDMProductStatusDyn(DeviceDataContract device, object productStatusDyn, Action<List<ProductStatus>> setProductStatus, Action<ProductAlertTable> setAlertTable)
        {
            XDocument doc = null;
            try
            {
                // Accepts an XDocument, an XElement (wrapped in a new document) or a non-blank XML
                // string. Any other input leaves doc null.
                doc = productStatusDyn is XDocument document ? document
                    : productStatusDyn is XElement element ? new XDocument(element)
                    : productStatusDyn is string xml && !string.IsNullOrWhiteSpace(xml) ? XDocument.Parse(xml) : null;
            }
            catch (System.Xml.XmlException ex)
            {
                // Malformed XML is logged and doc stays null, and that null document is still
                // passed to ReadProductStatus.
                _logger?.LogException("ConvertLEDMProductStatusDyn", ex);
            }
            var statusList = new List<ProductStatus>();
            var alertTable = new ProductAlertTable();
            // The callbacks run only when ReadProductStatus reports success.
            if (!HPLedmHandler.ReadProductStatus(doc, statusList, alertTable))
            {
                return Task.FromResult(false);
            }
            setProductStatus?.Invoke(statusList);
            setAlertTable?.Invoke(alertTable);
            // The work is done synchronously, and the result is wrapped in a completed Task.
            return Task.FromResult(true);
        }

        #endregion
    }
}
