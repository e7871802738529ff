using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebView;
using IXVEVO.OwsCommunication;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.PrinterInformation;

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
        private async Task<bool> SetLanguageCountryIfApplicable()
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
    }
}
