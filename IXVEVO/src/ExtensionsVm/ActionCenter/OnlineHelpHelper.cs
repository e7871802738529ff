using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.ActionCenter
{
    /// <summary>
    /// The online help pages of the action center. No file of the program says how their addresses
    /// are built, so each is read, as configured, from the developer settings (as the shortcuts
    /// page reads ShortcutsUrl); an address that is not set gives an empty string, and the callers
    /// then fall back to the support page or do nothing.
    /// </summary>
    public static class OnlineHelpHelper
    {
        const string VirtualAgentUrlSetting = "VirtualAgentUrl";
        const string OnlineHelpUrlSetting = "OnlineHelpUrl";
        const string BitTriggerUrlSetting = "BitTriggerUrl";

        static string Address(string setting, ILogHelper logHelper)
        {
            var url = DeveloperSettings.Default?.GetCustomString(setting) ?? string.Empty;
            logHelper?.LogInfo(LogLevel.Debug, () => $"OnlineHelpHelper {setting}: {url}");
            return url;
        }

        /// <summary>
        /// The virtual agent serves the languages that online help is offered in, once its address is set.
        /// </summary>
        public static bool IsChatbotSupported(ISystemInfo systemInfo)
        {
            var language = systemInfo?.GetCurrentLanguage()?.ToLower();
            return !string.IsNullOrEmpty(Address(VirtualAgentUrlSetting, null)) && language != null && OnlineHelpRec.SupportedLanguageCodes.Contains(language);
        }

        public static OnlineSupportLinkType GetSupportURLType(SmartAppDeviceDataContract deviceInfo, ISystemInfo systemInfo, uint ioRef = 0, ILogHelper logHelper = null)
        {
            if (ioRef != 0 && !string.IsNullOrEmpty(Address(OnlineHelpUrlSetting, logHelper)))
            {
                return OnlineSupportLinkType.StatusBased;
            }
            return IsChatbotSupported(systemInfo) ? OnlineSupportLinkType.ChatBot : OnlineSupportLinkType.SupportPage;
        }

        public static Task<string> GetVirtualAgentURL(SmartAppDeviceDataContract deviceInfo, ISystemInfo systemInfo, IAppSettings appSettings,
            string launchPoint = "alert", uint ioRef = 0, bool bPsdrRan = false, bool bTestMode = false, ILogHelper logHelper = null)
        {
            return Task.FromResult(IsChatbotSupported(systemInfo) ? Address(VirtualAgentUrlSetting, logHelper) : string.Empty);
        }

        public static Task<string> GetOnlineHelpURL(string launchPoint, uint ioRef, SmartAppDeviceDataContract deviceInfo, ISystemInfo systemInfo, IAppSettings appSettings, bool bTestMode = false, ILogHelper logHelper = null)
        {
            return Task.FromResult(Address(OnlineHelpUrlSetting, logHelper));
        }

        public static Task<string> GetBitTriggerURL(SmartAppDeviceDataContract deviceInfo, ProductAlertTable prodAlertTable, ISystemInfo systemInfo, IAppSettings appSettings, uint ioRef, bool bTestingText, ILogHelper logHelper = null)
        {
            return Task.FromResult(Address(BitTriggerUrlSetting, logHelper));
        }
    }
}
