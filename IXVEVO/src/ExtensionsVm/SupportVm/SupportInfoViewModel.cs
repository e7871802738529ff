/*
 * Finds the support, software-download and help-center addresses for the printer selected in the
 * device manager, falling back to a general support page when nothing better is found.
 * GetSupportInfo is the one network lookup: it returns null early without a product number or
 * opt-in, otherwise posts the request as JSON and parses the reply, returning null on any failure.
 * GetSupportUrl and GetSoftwareDownloadUrl pick the first non-empty link from that reply,
 * LaunchUri opens the support address, and GenerateHelpCenterLink tries the virtual agent first.
 * AppSettingsXml and OptInSettingName must be set before these calls, or every lookup is skipped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.SupportVm
{
    /// <summary>
    /// Support links of the selected printer. The product support service answers a
    /// SupportInfoRequest (language, country, product number) with the printer's links
    /// (SupportInfoResponse). The printer is named to the service only when the user opted in to
    /// usage data (OptInSettingName in AppSettingsXml); otherwise, and when the service gives no
    /// link, the general support page is used.
    /// </summary>
    public class SupportInfoViewModel : ISupportViewModel
    {
        private const string SUPPORT_INFO_URI = "https://support.example/wcc-services/profile/devices/supportinfo";
        private const string DEFAULT_SUPPORT_URI = "http://www.vendor.example/support";
        private const string HELP_CENTER_LAUNCH_POINT = "helpcenter";

        private readonly IDeviceManager _deviceManager;
        private readonly IHttpProvider _httpProvider;
        private readonly IAppSettings _appSettings;
        private readonly IHPLauncher _launcher;
        private readonly ILogHelper _logHelper;
        private readonly IConnectionHelper _connectionHelper;
        private readonly IHPSystemUtilities _sysUtils;

        public SupportInfoViewModel(IDeviceManager deviceManager, IHttpProvider httpProvider, IAppSettings appSettings, IHPLauncher launcher,
            ILogHelper logHelper, IConnectionHelper connectionHelper, IHPSystemUtilities sysUtils)
        {
            // Only these two are required; every other dependency is reached through null checks
            // or null-conditional calls, so it may be left null.
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            if (httpProvider == null)
            {
                throw new ArgumentNullException(nameof(httpProvider));
            }
            _deviceManager = deviceManager;
            _httpProvider = httpProvider;
            _appSettings = appSettings;
            _launcher = launcher;
            _logHelper = logHelper;
            _connectionHelper = connectionHelper;
            _sysUtils = sysUtils;
        }

        public string AppSettingsXml { get; set; }

        public string OptInSettingName { get; set; }

        /// <summary>
        /// False when no connection helper was supplied.
        /// </summary>
        public bool IsInternetConnected => _connectionHelper?.IsInternetAvailable() ?? false;

        public async Task<string> GetSupportUrl()
        {
            var supportInfo = await GetSupportInfo();
            // A null reply, a missing SupportLink dictionary, or one holding only empty values all
            // fall through to DEFAULT_SUPPORT_URI.
            return FirstLink(supportInfo?.SupportLink) ?? DEFAULT_SUPPORT_URI;
        }

        /// <summary>
        /// The full-feature software of the printer (GpsViewModel), else the software link of the
        /// support service, else the support page.
        /// </summary>
        public async Task<string> GetSoftwareDownloadUrl()
        {
            var systemInfo = _sysUtils?.SystemInfo ?? new SystemInfo();
            string url = null;
            try
            {
                // A throwing lookup is logged and treated like an empty result, so the
                // support-service fallback below still runs.
                url = await new GpsViewModel(_deviceManager, _httpProvider, systemInfo, _logHelper).GetDownloadSoftwareInfo();
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("SupportInfoViewModel GetSoftwareDownloadUrl - software lookup failed", ex);
            }
            if (string.IsNullOrEmpty(url))
            {
                // The support service is asked only when the software lookup gave nothing.
                var supportInfo = await GetSupportInfo();
                url = FirstLink(supportInfo?.SoftwareLink) ?? DEFAULT_SUPPORT_URI;
            }
            return url;
        }

        public async Task LaunchUri()
        {
            var url = await GetSupportUrl();
            // The injected launcher wins over the system utilities' launcher; with neither, the
            // address is logged but nothing opens.
            _logHelper?.LogInfo(LogLevel.Info, () => $"SupportInfoViewModel LaunchUri - {url}");
            (_launcher ?? _sysUtils?.Launcher)?.Launch(url);
        }

        /// <summary>
        /// The virtual agent's page when it serves this system, else the support page; null when
        /// neither gives an address.
        /// </summary>
        public async Task<Uri> GenerateHelpCenterLink(ISystemInfo systemInfo, IVirtualAgentVm virtualAgentVm)
        {
            string url = null;
            // The agent is asked only when it is given and supports this system; the selected
            // device is passed only if it is a SmartAppDeviceDataContract, otherwise as null.
            if (virtualAgentVm != null && virtualAgentVm.IsChatbotSupported(systemInfo))
            {
                url = await virtualAgentVm.GetVirtualAgentURL(_deviceManager.SelectedItem as SmartAppDeviceDataContract, systemInfo, _appSettings,
                    HELP_CENTER_LAUNCH_POINT, 0, false, false, _logHelper);
            }
            if (string.IsNullOrEmpty(url))
            {
                url = await GetSupportUrl();
            }
            // TryCreate with UriKind.Absolute turns a relative or malformed address into null
            // instead of throwing.
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null;
        }

        private async Task<bool> IsOptedIn()
        {
            // Opt-in counts as off unless the settings service, the settings file and the setting
            // name are all present.
            if (_appSettings == null || string.IsNullOrEmpty(AppSettingsXml) || string.IsNullOrEmpty(OptInSettingName))
            {
                return false;
            }
            var setting = await _appSettings.GetAppSetting(AppSettingsXml, OptInSettingName);
            // Ordinal comparison with bool.TrueString, so only the exact text True counts; true in
            // lowercase or any other value means not opted in.
            return setting?.SettingValue == bool.TrueString;
        }

        /// <summary>
        /// Null without a printer with a product number, without the user's opt-in, or when the
        /// service fails.
        /// </summary>
        private async Task<SupportInfoResponse> GetSupportInfo()
        {
            var device = _deviceManager.SelectedItem;
            // Short-circuit order: without a product number the opt-in setting is never read.
            if (string.IsNullOrEmpty(device?.ProductNumber) || !await IsOptedIn())
            {
                return null;
            }

            var systemInfo = _sysUtils?.SystemInfo ?? new SystemInfo();
            // The region is lower-cased when present; the language goes as SystemInfo gives it.
            var request = new SupportInfoRequest(systemInfo.GetCurrentLanguage(), systemInfo.GetCurrentRegion()?.ToLower(), device.ProductNumber);
            try
            {
                var requestUri = new Uri(SUPPORT_INFO_URI);
                _httpProvider.InitializeProtocolCapability(requestUri, true);
                // Set on the injected provider instance itself, not on this one request.
                _httpProvider.Timeout = new TimeSpan(0, 0, 30);
                var content = _httpProvider.CreateContent(JsonConvert.SerializeObject(request));
                content.ContentTypeHeader = "application/json";
                // The response is disposed after use; a null response or a non-success status is
                // logged with its code and gives null.
                using (var response = await _httpProvider.PostAsync(requestUri, content, CancellationToken.None))
                {
                    if (response == null || !response.IsSuccessStatusCode)
                    {
                        _logHelper?.LogError(() => $"SupportInfoViewModel GetSupportInfo - status {response?.StatusCode}");
                        return null;
                    }
                    // Malformed JSON throws into the catch below, which also yields null.
                    return JsonConvert.DeserializeObject<SupportInfoResponse>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("SupportInfoViewModel GetSupportInfo failed", ex);
                return null;
            }
        }

        /// <summary>
        /// First non-empty value in the dictionary's enumeration order, keys ignored; null for a
        /// null dictionary, an empty one, or all-empty values. For example, values "" then "x" give
        /// "x".
        /// </summary>
        private static string FirstLink(System.Collections.Generic.IDictionary<string, string> links)
        {
            return links?.Values.FirstOrDefault(link => !string.IsNullOrEmpty(link));
        }
    }
}
