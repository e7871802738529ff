/*
 * Reads the identity and configuration data that the setup flow needs from the current printer.
 * When the session marks CDM cloud services as supported it asks for a CDM system identity;
 * otherwise, or when that request fails, it reads the LEDM ProductConfigDyn document. Whichever
 * source answers is copied into the session data, the device object and this view model's firmware
 * and time-stamp fields. When the data came from ProductConfigDyn, a ProductStatusDyn document is
 * fetched as well. Each phase adds start and end entries to the shared time-stamp list and the
 * data collector, and can show its progress in ScreenDetails on the UI thread.
 */
using System;
using System.Threading.Tasks;

using System.Collections.Generic;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.WebViewCore;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.CoreVm;

using IXVEVO.OwsCommunication;
using IXVEVO.Ows;

using SysUtils = IXVEVO.Jarvis.SysUtils;
using DeviceSvcs = IXVEVO.Jarvis.DeviceSvcs;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Returns false at once when there is no device, no network or USB link, or neither LEDM
        /// nor CDM cloud support; these early exits write no End_ time stamps. Otherwise the last
        /// stage that ran decides the result. On the ProductConfigDyn route, true also needs the
        /// product status read to succeed. On the CDM route, a usable identity is enough.
        /// </summary>
        private async Task<bool> GetMandatoryDataFromPrinter()
        {
            // Starts false and changes only when a fetch reports success; each later stage can
            // overwrite it.
            bool succeeded = false;
            // The "O" format writes the round-trip ISO 8601 form, so entries keep full precision
            // and the time-zone offset. This start entry is added before the guard checks below.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetMandatoryDataFromPrinter", DateTime.Now.ToString("O")));
            DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetMandatoryDataFromPrinter");
            if (CurrentDevice == null)
                return false;
            if (CurrentDevice.IsNetworkConnected == false && CurrentDevice.IsUsbConnected == false)
                return false;

            // There is no data source only when both LEDM and CDM cloud support are missing. If
            // either is available the method goes on, and the session flag alone picks the CDM
            // route below.
            if ((CurrentDevice.LedmSupportState == SupportState.Unsupported) && (_sessionData.nonData.isCdmCloudServicesSupported == false))
            {
                _logger.LogInfo(LogLevel.Info, "GetDataFromPrinter returned false since LEDM is not supported (and not CDMCloudSupport)", true);
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("MandatoryDataError", "No LEDM or CDM supported in printer"));
                DataCollection.DataCollector.Instance.SendSimpleUiEventAction(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "MandatoryDataError");
                // ScreenDetails is only set inside ExecuteOnUiThread. The call is awaited, so the
                // status text is posted before the method returns.
                if (ShowScreenDetails)
                    await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:MandatoryDataError"; });
                return false;
            }
            // Filled by the fetch callbacks below. Which of these ends up non-null decides the
            // result branch taken further down.
            JObject setCdmSystemIdentity = null;
            JsonResponseResult systemIdentityResult = null;
            ProductInfoContainer setProductInfoContainer = null;
            // Resetting these stops a failed or partial read from keeping the values of an earlier
            // call. new DateTime() equals DateTime.MinValue, the same sentinel the
            // ProductConfigDyn branch tests against. _timeStampSet is not reset here; this method
            // only ever sets it to true.
            _deviceFirmwareVersion = "";
            _deviceFirmwareDate = new DateTime();
            // A null provider only skips the cache-period setup; the requests below are still made
            // through the device operation service.
            IXVEVO.Jarvis.Http.IHttpProvider httpProvider = DeviceSvcs.DeviceManagerActive.Instance.DeviceOperationService.GetHttpProvider(CurrentDevice);
            if (_sessionData.nonData.isCdmCloudServicesSupported)
            {
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetCdmSystemIdentity", DateTime.Now.ToString("O")));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetCdmSystemIdentity");
                if (ShowScreenDetails)
                    await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:Start_GetCdmSystemIdentity"; });
                if (httpProvider != null)
                {
                    // A cache period below 30 is raised to 30 and a larger one is kept, so 10
                    // becomes 30 while 60 stays 60. Both the discovery URI and the identity URI
                    // are set before the identity request is made.
                    Uri tstUri = IXVEVO.Jarvis.Http.HPHttpProvider.FormatUri(null, "/cdm/servicesDiscovery");
                    int cachePeriod = await httpProvider.GetCachePeriodForUri(tstUri);
                    if (cachePeriod < 30)
                        await httpProvider.SetCachePeriodForUri(tstUri, 30);

                    tstUri = IXVEVO.Jarvis.Http.HPHttpProvider.FormatUri(null, "/cdm/system/v1/identity");
                    cachePeriod = await httpProvider.GetCachePeriodForUri(tstUri);
                    if (cachePeriod < 30)
                        await httpProvider.SetCachePeriodForUri(tstUri, 30);

                }
                // The callback keeps both the filtered JSON and the whole result, so the result
                // can be reported as an OWS event below even when its filtered JSON is null. The
                // options pass HttpCacheMode.None and the _valve flag.
                succeeded = await _deviceManager.DeviceOperationService.GetCdmSystemIdentity(CurrentDevice,
                    (value) =>
                    {
                        setCdmSystemIdentity = value?.FilteredJson;
                        systemIdentityResult = value;
                    },
                    null, null,
                    new DeviceOperationOptions(null, null, IXVEVO.Jarvis.Http.HttpCacheMode.None) { Valve = _valve });

                // A failed identity read falls back to ProductConfigDyn even though CDM was
                // preferred. The End_GetCdmSystemIdentity stamp is therefore written here, ahead
                // of the fallback's start stamp.
                if (!succeeded)
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetCdmSystemIdentity", DateTime.Now.ToString("O")));
                    DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetCdmSystemIdentity");

                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetProductConfigDyn", DateTime.Now.ToString("O")));
                    DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetProductConfigDyn");
                    if (ShowScreenDetails)
                        await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:Start_GetProductConfigDyn"; });

                    _logger?.LogInfo(LogLevel.Info, "isCdmCloudServicesSupported but no cdmSystemIdentity");
                    // On this fallback setCdmSystemIdentity stays null. The result handling below
                    // then takes the ProductConfigDyn branch, and the product status read at the
                    // end also runs.
                    succeeded = await GetProductConfigDynFromPrinter((value) =>
                    {
                        setProductInfoContainer = value;
                    }
                    );

                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetProductConfigDyn", DateTime.Now.ToString("O")));
                    DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetProductConfigDyn");
                    if (ShowScreenDetails)
                        await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:End_GetProductConfigDyn"; });
                }
                else
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetCdmSystemIdentity", DateTime.Now.ToString("O")));
                    DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetCdmSystemIdentity");
                    if (ShowScreenDetails)
                        await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:End_GetCdmSystemIdentity"; });
                    // With _valve on, a successful call whose FilteredContent is null or empty is
                    // recorded as a CDM OWS event for the identity resource.
                    if (_valve && systemIdentityResult != null)
                    {
                        if (string.IsNullOrEmpty(systemIdentityResult?.FilteredContent))
                            await AddOwsEvent(systemIdentityResult, "GET", OwsEventProtocol.CDM, "com.hp.cdm.service.system.version.1/identity");
                    }
                }
            }
            else
            {
                // On the LEDM route, the same cache floor of 30 is applied to the discovery tree
                // and ProductConfigDyn URIs before the fetch.
                if (httpProvider != null)
                {
                    Uri tstUri = IXVEVO.Jarvis.Http.HPHttpProvider.FormatUri(null, "/DevMgmt/DiscoveryTree.xml");
                    int cachePeriod = await httpProvider.GetCachePeriodForUri(tstUri);
                    if (cachePeriod < 30)
                        await httpProvider.SetCachePeriodForUri(tstUri, 30);

                    tstUri = IXVEVO.Jarvis.Http.HPHttpProvider.FormatUri(null, "/DevMgmt/ProductConfigDyn.xml");
                    cachePeriod = await httpProvider.GetCachePeriodForUri(tstUri);
                    if (cachePeriod < 30)
                        await httpProvider.SetCachePeriodForUri(tstUri, 30);

                }

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetProductConfigDyn", DateTime.Now.ToString("O")));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetProductConfigDyn");
                if (ShowScreenDetails)
                    await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:Start_GetProductConfigDyn"; });

                _logger?.LogInfo(LogLevel.Info, "isCdmCloudServicesSupported is false");
                succeeded = await GetProductConfigDynFromPrinter((value) =>
                {
                    setProductInfoContainer = value;
                }
                );

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetProductConfigDyn", DateTime.Now.ToString("O")));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetProductConfigDyn");
                if (ShowScreenDetails)
                    await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:End_GetProductConfigDyn"; });
            }
            // The identity object is stored in the session as received. Each field below is copied
            // only when its key exists and, for strings, is non-empty, so a missing key leaves the
            // earlier device value in place.
            if (succeeded && setCdmSystemIdentity != null)
            {
                _logger?.LogInfo(LogLevel.Info, () => string.Format("cdmSystemIdentity-{0}", setCdmSystemIdentity));
                _sessionData.device.cdmSystemIdentity = setCdmSystemIdentity;
                if (setCdmSystemIdentity.ContainsKey("firmwareVersion"))
                {
                    // ToString on a JToken gives its JSON text form, so a non-string value is
                    // still taken as a version string.
                    string fw = setCdmSystemIdentity["firmwareVersion"].ToString();
                    if (!string.IsNullOrEmpty(fw))
                    {
                        _deviceFirmwareVersion = fw;
                    }
                }
                if (setCdmSystemIdentity.ContainsKey("installDate"))
                {
                    string dateString = setCdmSystemIdentity["installDate"].ToString();
                    try
                    {
                        // DateTime.Parse uses the current culture. A year of 1970 or earlier,
                        // which includes DateTime.MinValue, leaves _timeStampSet unchanged, and a
                        // parse failure is only logged.
                        DateTime dt = DateTime.Parse(dateString);
                        if (dt != DateTime.MinValue && dt.Year > 1970)
                            _timeStampSet = true;
                    }
                    catch (Exception e)
                    {
                        _logger.LogException(() => "GetDataFromPrinter _timeStampSet dt:" + dateString + " ", e, true);
                    }
                }
                if (setCdmSystemIdentity.ContainsKey("makeAndModel"))
                {
                    var makeAndModel = setCdmSystemIdentity["makeAndModel"];
                    // HasValues is true only when the token has child tokens, so a makeAndModel
                    // that is a plain value or an empty object is skipped.
                    if (makeAndModel.HasValues)
                    {
                        // "base" feeds ModelName and "family" feeds ModelSeriesName. SelectToken
                        // returns null for a missing key, and the null-conditional operator then
                        // turns that into a null name.
                        var makeName = makeAndModel.SelectToken("base")?.ToString();
                        var modelName = makeAndModel.SelectToken("family")?.ToString();
                        if (!string.IsNullOrWhiteSpace(makeName) && (makeName != CurrentDevice.ModelName))
                        {
                            CurrentDevice.ModelName = makeName;
                            // The prefix is added only to a non-blank name that does not already
                            // start with "IXVEVO " or "Velvito", so running this again never
                            // doubles it. For example, "Foo 100" becomes "IXVEVO Foo 100".
                            if (!string.IsNullOrWhiteSpace(CurrentDevice.ModelName) && !CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.Ordinal) && !CurrentDevice.ModelName.StartsWith("Velvito", StringComparison.Ordinal))
                                CurrentDevice.ModelName = "IXVEVO " + CurrentDevice.ModelName;
                        }
                        // The series name is filled here only while it is still blank, so a series
                        // name the device already has is kept. A family beginning with
                        // "UNSUPPORTED" is stored without the prefix; family "Bar" with a blank
                        // series becomes "IXVEVO Bar".
                        if (string.IsNullOrWhiteSpace(CurrentDevice.ModelSeriesName))
                        {
                            CurrentDevice.ModelSeriesName = modelName;
                            if (!string.IsNullOrWhiteSpace(CurrentDevice.ModelSeriesName) && !CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED") && !CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal) && !CurrentDevice.ModelSeriesName.StartsWith("Velvito", StringComparison.Ordinal))
                                CurrentDevice.ModelSeriesName = "IXVEVO " + CurrentDevice.ModelSeriesName;
                        }
                    }
                }
                if (setCdmSystemIdentity.ContainsKey("deviceLanguage"))
                {
                    string dl = setCdmSystemIdentity["deviceLanguage"].ToString();
                    if (!string.IsNullOrEmpty(dl))
                    {
                        // The language is written to both the session and the device, so the two
                        // stay in step.
                        _sessionData.device.language = dl;
                        CurrentDevice.DeviceLanguage = dl;
                    }
                }
                if (setCdmSystemIdentity.ContainsKey("countryRegion"))
                {
                    string dc = setCdmSystemIdentity["countryRegion"].ToString();
                    if (!string.IsNullOrEmpty(dc))
                    {
                        _sessionData.device.country = dc;
                        CurrentDevice.CountryAndRegionName = dc;
                    }
                }
            }
            else if (succeeded && setProductInfoContainer != null && string.IsNullOrWhiteSpace(setProductInfoContainer.ProductConfigDynAsString) == false)
            {
                _logger?.LogInfo(LogLevel.Info, "sessionData.device.productConfigDyn is a valid string");
                _sessionData.device.productConfigDyn = setProductInfoContainer.ProductConfigDynAsString.ToBase64String();

                // Need to set the version... need to set the date...            
                if (string.IsNullOrWhiteSpace(setProductInfoContainer.FirmwareVersion) == false)
                {
                    _deviceFirmwareVersion = setProductInfoContainer.FirmwareVersion;
                }
                // When the container has a firmware date but no version, the date's short string
                // ("d" format, current culture) is used as the version.
                if (setProductInfoContainer.FirmwareDate != DateTime.MinValue)
                {
                    _deviceFirmwareDate = setProductInfoContainer.FirmwareDate;
                    if (string.IsNullOrWhiteSpace(_deviceFirmwareVersion))
                    {
                        _deviceFirmwareVersion = _deviceFirmwareDate.ToString("d");
                    }
                }
                // and finally the time set (which would mean valid date).
                try
                {
                    // Unlike the CDM branch, a year of exactly 1970 counts here as a set clock.
                    DateTime ts = setProductInfoContainer.TimeStamp;
                    if (ts.Year >= 1970)
                        _timeStampSet = true;
                }
                catch (Exception e)
                {
                    _logger.LogException("GetDataFromPrinter _timeStampSet", e, true);
                }

                // An unknown password status leaves PrinterEWSPassword as it was.
                if (setProductInfoContainer.IsPasswordSet != PasswordStatusEnum.unknown)
                {
                    PrinterEWSPassword = setProductInfoContainer.IsPasswordSet;
                }
                // This follows the same rule as the CDM make name. A non-blank name that differs
                // from the current one replaces it, and gets "IXVEVO " in front unless it already
                // starts with "IXVEVO " or "Velvito".
                if (string.IsNullOrWhiteSpace(setProductInfoContainer.ModelName) == false && setProductInfoContainer.ModelName != CurrentDevice.ModelName)
                {
                    CurrentDevice.ModelName = setProductInfoContainer.ModelName;
                    if (!string.IsNullOrWhiteSpace(CurrentDevice.ModelName) && !CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.Ordinal) && !CurrentDevice.ModelName.StartsWith("Velvito", StringComparison.Ordinal))
                        CurrentDevice.ModelName = "IXVEVO " + CurrentDevice.ModelName;
                }
                if (string.IsNullOrWhiteSpace(CurrentDevice.ModelSeriesName))
                {
                    CurrentDevice.ModelSeriesName = setProductInfoContainer.ModelNameFamily;
                    if (!string.IsNullOrWhiteSpace(CurrentDevice.ModelSeriesName) && !CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED") && !CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal) && !CurrentDevice.ModelSeriesName.StartsWith("Velvito", StringComparison.Ordinal))
                        CurrentDevice.ModelSeriesName = "IXVEVO " + CurrentDevice.ModelSeriesName;
                }

                // Country and language are copied without a blank check, unlike in the CDM branch.
                // An empty value from the container therefore overwrites both the session and the
                // device fields.
                _sessionData.device.country = setProductInfoContainer.CountryAndRegionName;
                _sessionData.device.language = setProductInfoContainer.DeviceLanguage;

                CurrentDevice.CountryAndRegionName = setProductInfoContainer.CountryAndRegionName;
                CurrentDevice.DeviceLanguage = setProductInfoContainer.DeviceLanguage;
            }
            else
            {
                // add owsError
                if (_valve && setProductInfoContainer != null && string.IsNullOrEmpty( setProductInfoContainer?.LastError?.FilteredContent))
                {
                    // Reached when no usable data was applied. With _valve on and a container
                    // whose last error has no filtered content, the error is reported as an EWS
                    // event and succeeded is left as it was. So a fetch that reported success with
                    // a blank document still goes on to the status read.
                    await AddOwsEvent(setProductInfoContainer?.LastError, "GET", OwsEventProtocol.EWS, "productConfigDyn");
                }
                else
                {
                    // Every other case is forced to failure here, including a CDM read that
                    // succeeded without filtered JSON and a missing container.
                    succeeded = false;
                    _logger.LogError("GetDataFromPrinter returned false GetCdmSystemIdentity or GetProductInfo failed", true);
                }
            }
            
            // The status read follows only the ProductConfigDyn route; a CDM identity skips it.
            // succeeded is reset so the loop's condition lets it start.
            if (succeeded && (setCdmSystemIdentity == null))
            {
                int retries = 5;
                succeeded = false;
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetProductStatusDyn", DateTime.Now.ToString("O")));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartGetProductStatusDyn");
                if (ShowScreenDetails)
                    await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:Start_GetProductStatusDyn"; });
                // The pre-decrement allows at most five attempts (retries 4, 3, 2, 1, 0), with no
                // pause between them. The loop stops early on the first non-blank response or when
                // the flow is cancelled. Cancellation before the first attempt makes the method
                // return false.
                while (!succeeded && --retries >= 0 && !IsFlowCancelled)
                {
                    StringResponseResult statusDynResult = null;
                    // The callback hands back the raw result so that a failed attempt can be
                    // reported as an OWS event.
                    string productStatussAsText = await _deviceManager.DeviceOperationService.GetProductStatusDynAsText(CurrentDevice, _valve, (value) => { statusDynResult = value; });
                    if (!string.IsNullOrWhiteSpace(productStatussAsText))
                    {
                        succeeded = true;
                        // The text is kept in _lastProductStatusAsText, and its ToBase64String
                        // form goes into the session.
                        _lastProductStatusAsText = productStatussAsText;
                        _sessionData.device.productStatus = productStatussAsText.ToBase64String();
                    }
                    else
                    {
                        succeeded = false;
                        _logger.LogError("GetDataFromPrinter returned false GetProductStatusDyn failed", true);
                        // With _valve on, each failed attempt whose result has empty
                        // FilteredContent adds its own event, so several retries can add several
                        // events.
                        if (_valve && statusDynResult != null)
                        {
                            if (string.IsNullOrEmpty(statusDynResult?.FilteredContent))
                                await AddOwsEvent(statusDynResult, "GET", OwsEventProtocol.EWS, "productStatus");
                        }
                    }
                }
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetProductStatusDyn", DateTime.Now.ToString("O")));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetProductStatusDyn");
                if (ShowScreenDetails)
                    await SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { ScreenDetails = "Gotham:OobeWebContent:End_GetProductStatusDyn"; });
            }
            // Every path past the guard checks reaches this point, so these end stamps pair with
            // the start stamps written at the top.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetMandatoryDataFromPrinter", DateTime.Now.ToString("O")));
            DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed, DataCollection.DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetMandatoryDataFromPrinter");
            return succeeded;
        }
    }
}
