/*
 * Decides whether an Instant Ink modal should be offered for a printer by posting per-device usage
 * figures to a server and returning its JSON reply. GetInstantInkValueProp reads the stored print
 * count and last-shown timestamp for the device UUID, adds the model number and current culture
 * name, and hands them to the internal method that builds and sends the request. Missing input, an
 * SMB user org, a null response or any caught exception gives the fallback response built with
 * (false, ""). IncrementPrintedPageCount and SaveIiVPShownTimeStamp keep those stored counters up
 * to date, using the settings version passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json;

namespace IXVEVO.ValueProp
{
    public class InstantInkValueProp
    {
        private ILogHelper _logHelper;
        private IHttpProvider _httpProvider;
        private IHPSystemUtilities _hpSystemUtilities;
        private IAppSettings _appSettings;
        /// <summary>
        /// Version string given to SaveAppSetting by IncrementPrintedPageCount and
        /// SaveIiVPShownTimeStamp; the public Save methods take their own versionString instead.
        /// </summary>
        private string _settingsVersion;

        public InstantInkValueProp(IAppSettings appSettings, IHPSystemUtilities hpSystemUtilities, IHttpProvider httpProvider, ILogHelper logHelper, string settingsVersion)
        {
            _logHelper = logHelper;
            _httpProvider = httpProvider;
            _hpSystemUtilities = hpSystemUtilities;
            _appSettings = appSettings;
            _settingsVersion = settingsVersion;
        }

        /**
        * Get Instant ink value prop data
        */
        public async System.Threading.Tasks.Task<InstantInkValuePropResponse> GetInstantInkValueProp(DeviceDataContract device)
        {
            _logHelper?.LogEnter(() => $"{device}");

            // The UUID keys both settings lookups, so nothing is read or sent without it; a null
            // device also ends here through the ?. operator.
            if (string.IsNullOrEmpty(device?.Uuid))
            {
                _logHelper?.LogInfo(LogLevel.TRACE, "Empty or null uuid ");
                _logHelper?.LogExit();
                return new InstantInkValuePropResponse(false, "");
            }

            // Each value is 0 when its setting is missing or unparsable, so a device never seen
            // before sends zeros.
            long printCountSinceLastShown = await GetPrintCountSinceLastShownFromSettings(device.Uuid);
            long timeStampLastShown = await GetTimeStampSinceLastShownFromSettings(device.Uuid);

            string UUID = device.Uuid;
            string modelNumber = device.ProductNumber;

            // Get locale
            string locale = System.Globalization.CultureInfo.CurrentCulture.Name;
            InstantInkValuePropResponse response = await GetInstantInkValuePropInternal(
                printCountSinceLastShown, timeStampLastShown, UUID, modelNumber, locale);

            _logHelper?.LogExit(() => $"ShowModal={response.ShowModal}, URL={response.URL}");

            return response;
        }

        private async System.Threading.Tasks.Task<InstantInkValuePropResponse> GetInstantInkValuePropInternal(
            long printCountSinceLastShown, long timeStampLastShown, string UUID,
            string modelNumber, string locale)
        {
            _logHelper?.LogEnter(() => $"printCountSinceLastShown={printCountSinceLastShown}, " +
            $"timeStampLastShown={timeStampLastShown}, UUID={UUID}, " +
            $"modelNumber=" + modelNumber + ", locale=" + locale);

            // SMB org users get the fallback at once, before any request is built.
            if (UserOrgs.IsUserOrgSmb)
            {
                return new InstantInkValuePropResponse(false, "");
            }
            InstantInkValuePropResponse response = null;

            // All three strings must be non-empty; otherwise control falls through to the "Failed"
            // fallback.
            if (!string.IsNullOrEmpty(UUID) &&
                !string.IsNullOrEmpty(locale) &&
                !string.IsNullOrEmpty(modelNumber))
            {
                // The path is appended by plain concatenation, so it joins correctly only when
                // CEC_BASE_URL ends with a slash; a malformed result makes new Uri throw here,
                // outside the try block.
                string requestUrl = CommonConventionsPerServer.Singleton.CEC_BASE_URL + "api/value-prop";
                Uri requestUri = new Uri(requestUrl);

                // build json
                string request = $@"{{
    ""printCountSinceLastShown"":""{printCountSinceLastShown}"",
    ""timeStampLastShown"":""{timeStampLastShown}"",
    ""uuid"":""{UUID}"",
    ""modelNumber"":""{modelNumber}"",
    ""locale"":""{locale}""
  }}";

                // update provider settings
                try
                {
                    // The provider is an instance field, so its port, timeout and headers are set
                    // again on every request.
                    InitializeProvider(requestUri);

                    // Without an access code the header is replaced by a null pair instead of
                    // keeping whatever an earlier call set.
                    _httpProvider.AuthorizationHeader =
                        string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode) ?
                            new KeyValuePair<string, string>(null, null) :
                            new KeyValuePair<string, string>("Bearer", LogonServiceActive.Instance.AccessCode);
                    System.Collections.Generic.List<string> userAgent = await Utilities.GetUserAgent(_hpSystemUtilities?.SystemInfo, _logHelper);
                    _httpProvider.UserAgentHeader = userAgent;
                    IHttpContent content = _httpProvider.CreateContent(request);
                    content.ContentTypeHeader = "application/json";

                    // Send the request
                    using (IHttpResponseMessage responseMessage = await _httpProvider.PostAsync(requestUri, content, System.Threading.CancellationToken.None))
                    {
                        if (responseMessage != null)
                        {
                            _logHelper?.LogInfo(LogLevel.TRACE, () => $"GetInstantInkValueProp response status = {responseMessage.StatusCode.ToString()}");

                            // Any exception thrown here or while reading or parsing the body is
                            // caught below and ends in the fallback response.
                            responseMessage.EnsureSuccessStatusCode();
                            string outbuf = await responseMessage.Content.ReadAsStringAsync();

                            // The server's reply becomes the result as it stands; nothing here
                            // checks or changes its values.
                            response = JsonConvert.DeserializeObject<InstantInkValuePropResponse>(outbuf);

                            _logHelper?.LogExit(() => $"Success ShowModal={response.ShowModal}, URL={response.URL}");
                            return response;
                        }
                        else
                        {
                            // A null response message falls through to the "Failed" fallback
                            // below.
                            _logHelper?.LogInfo(LogLevel.TRACE, "GetInstantInkValueProp response is null");
                        }
                    }
                }
                catch (System.Net.Http.HttpRequestException ex)
                {
                    _logHelper?.LogException("GetInstantInkValueProp http exception occurred", ex);
                }
                catch (Exception e)
                {
                    _logHelper?.LogException("GetInstantInkValueProp exception occurred", e);
                }
            }
            _logHelper?.LogExit("Failed");
            return new InstantInkValuePropResponse(false, "");
        }

        private void InitializeProvider(Uri requestUri)
        {
            _logHelper?.LogEnter(() => "InitializeProvider requestUri:" + requestUri.AbsolutePath);

            // The port is set to 80 after the protocol setup, whatever the scheme of requestUri;
            // requests time out after 30 seconds and send no Expect: 100-continue header.
            _httpProvider.InitializeProtocolCapability(requestUri, true);
            _httpProvider.Port = 80;
            _httpProvider.Timeout = new TimeSpan(0, 0, 30);
            _httpProvider.ExpectContinueHeader = false;
            _logHelper?.LogExit("InitializeProvider");
        }

        /// <summary>
        /// Encodes the string's bytes in Encoding.Default as Base64, e.g. "abc" becomes "YWJj"; if
        /// anything throws, such as GetBytes on a null value, the result is an empty string.
        /// </summary>
        private static string ToBase64String(string value)
        {
            try
            {
                return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(value));
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Builds the setting name as prefix plus Base64 of the UUID, e.g.
        /// "PrintCountSinceLastShownIiVp_YWJj" for UUID "abc"; a null UUID leaves just the prefix,
        /// so all such calls share one setting.
        /// </summary>
        private string GetIiVpSinceLastShownSettingsName(string basevalue, string UUID)
        {
            string value = ToBase64String(UUID);
            return basevalue + value;
        }

        /*
         * Retrieve currently number of printed pages since last shown by reading local setting
         * if file or setting do not exist the value 0 is returned
         */
        public async System.Threading.Tasks.Task<long> GetPrintCountSinceLastShownFromSettings(string UUID)
        {
            _logHelper?.LogEnter();
            long count = 0;
            string name = GetIiVpSinceLastShownSettingsName("PrintCountSinceLastShownIiVp_", UUID);

            string appName = "HPPrinterControlSettings.xml";
            // The four get and save methods all use HPSmartSettings.xml, so both counters live in
            // the same file.
            appName = "HPSmartSettings.xml";

            Setting setting = await _appSettings.GetAppSetting(appName, name);
            if (!string.IsNullOrEmpty(setting?.SettingValue))
            {
                _logHelper?.LogInfo(LogLevel.TRACE, () => $"got settings value {count}");

                // TryParse sets count to 0 when it fails, so an unparsable stored value reads the
                // same as a missing one.
                bool success = long.TryParse(setting.SettingValue, out count);
                if (success)
                {
                    _logHelper?.LogInfo(LogLevel.TRACE, () => $"success={success}, count={count}");
                }
            }
            _logHelper?.LogExit(() => $"count={count}");
            return count;
        }

        /*
         * Save number of printed pages since last shown  to local setting
         */
        public async System.Threading.Tasks.Task<bool> SavePrintCountSinceLastShownFromSettings(string UUID, long count, string versionString)
        {
            string name = GetIiVpSinceLastShownSettingsName("PrintCountSinceLastShownIiVp_", UUID);

            string appName = "HPPrinterControlSettings.xml";
            appName = "HPSmartSettings.xml";

            // Stored as decimal text, the form the getter parses back; the result is whatever
            // SaveAppSetting reports.
            return await _appSettings.SaveAppSetting(appName, versionString, name, count.ToString());
        }

        /*
         * Retrieve timestamp since last shown by reading local setting
         * if file or setting do not exist the value 0 is returned
         */
        public async System.Threading.Tasks.Task<long> GetTimeStampSinceLastShownFromSettings(string UUID)
        {
            _logHelper?.LogEnter();
            long timestamp = 0;
            string name = GetIiVpSinceLastShownSettingsName("TimeStampSinceLastShownIiVp_", UUID);

            string appName = "HPPrinterControlSettings.xml";
            appName = "HPSmartSettings.xml";

            Setting setting = await _appSettings.GetAppSetting(appName, name);
            if (!string.IsNullOrEmpty(setting?.SettingValue))
            {
                // On a failed parse TryParse leaves timestamp at 0, the same value as a missing
                // setting.
                bool success = long.TryParse(setting.SettingValue, out timestamp);
            }
            _logHelper?.LogExit(() => $"timestamp={timestamp}");
            return timestamp;
        }

        /*
         * Save timestamp since last shown to local setting
         */
        public async System.Threading.Tasks.Task<bool> SaveTimeStampSinceLastShownFromSettings(string UUID, long timestamp, string versionString)
        {
            string name = GetIiVpSinceLastShownSettingsName("TimeStampSinceLastShownIiVp_", UUID);

            string appName = "HPPrinterControlSettings.xml";
            appName = "HPSmartSettings.xml";

            // Stored as decimal text so GetTimeStampSinceLastShownFromSettings can parse it back.
            return await _appSettings.SaveAppSetting(appName, versionString, name, timestamp.ToString());
        }

        /// <summary>
        /// Reads the stored count, adds one and writes it back, e.g. a stored "4" becomes "5";
        /// currentDevice must not be null, as its Uuid is read without a null check.
        /// </summary>
        public async System.Threading.Tasks.Task IncrementPrintedPageCount(DeviceDataContract currentDevice)
        {
            _logHelper?.LogEnter();
            long printCountSinceLastShown = await GetPrintCountSinceLastShownFromSettings(currentDevice.Uuid);
            printCountSinceLastShown = printCountSinceLastShown + 1;

            await SavePrintCountSinceLastShownFromSettings(currentDevice.Uuid, printCountSinceLastShown, _settingsVersion);
            _logHelper?.LogExit();
        }

        /*
         * Save last shown date and reset printed pages counter
         * this is done when dialog is modal shown
         */
        public async System.Threading.Tasks.Task SaveIiVPShownTimeStamp(DeviceDataContract currentDevice)
        {
            _logHelper?.LogEnter();
            // Unix time in milliseconds, the value later sent as timeStampLastShown.
            DateTimeOffset dateTimeNow = new DateTimeOffset(DateTime.UtcNow);
            long timeStamp = dateTimeNow.ToUnixTimeMilliseconds();

            // The timestamp is written first and the count then reset to 0 in a separate save; the
            // results of both saves are ignored.
            await SaveTimeStampSinceLastShownFromSettings(currentDevice.Uuid, timeStamp, _settingsVersion);
            await SavePrintCountSinceLastShownFromSettings(currentDevice.Uuid, 0, _settingsVersion);
            _logHelper?.LogExit();
        }
    }
}
