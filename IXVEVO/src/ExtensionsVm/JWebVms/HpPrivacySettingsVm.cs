/*
 * Shows the privacy settings web page in the JWeb control with a localized title and no plugin
 * event handlers. Init runs the base setup, sets the title and marks plugin setup as done when a
 * plugin manager is present. Startup resolves the address from the server conventions through
 * GetAppropriateStack, updates the cookie banner for it and assigns JWebPageUri while
 * WaitingForData is raised.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DevSettings;
using JWebVm = IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.Jarvis.WebView;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using HpConnected.Portable;

namespace IXVEVO.ExtensionsVm.JWebVms
{ 
    public class HpPrivacySettingsVm : HpJWebVmBase
    {
        #region Constructors
        public HpPrivacySettingsVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings, IHPSystemUtilities sysUtils)
           : base(PageId.ManagePersonalizedPromotions, PageId.None, logHelper, deviceManager, "PrivacySettingsExtDescriptionId", appSettings, sysUtils)
        {
            Logger?.LogEnter();
            Logger.LogExit();
        }
        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, HPResourceInstance.Abstractions.IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            // The base task is returned without being awaited, so the title is set without waiting
            // for it.
            var retInt = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);

            if (_pluginMgr != null)
            { 
                // No handlers are registered, so the flag is set straight away.
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return retInt;
        }

        protected override async Task<bool> Startup()
        {
            // Never changed, so every run that does not throw returns true.
            bool bSuccess = true;
            Logger?.LogEnter();
  
            // Activate the Device selection modal dlg (because we haven't set a Printer yet...)
            ActivateModalDlg(ErrorModalDlg.None);
            WaitingForData = true;

            //initialize URI
            string Uri = GetAppropriateStack(CommonConventionsPerServer.Singleton.PRIVACY_SETTINGS_URL,
                          "https://dev.printportal.example/gateway/account-details/privacy-settings",
                          "https://local.printportal.example:8443/gateway/account-details/privacy-settings");
            // The cookie banner is updated before the address reaches JWebPageUri.
            await Utilities.CheckAndUpdateCookieBanner(Uri, _systemUtilities, _appSettings, Logger);
            Logger?.LogInfo(LogLevel.Debug, () => $"Setting JWeb control URI to: {Uri}");
            JWebPageUri = Uri;

            await Task.Delay(10); //necessary to allow most recent PropertyChanged to propagate
            WaitingForData = false;
            Logger.LogExit();

            return bSuccess;
        }

        #endregion

    }
}
