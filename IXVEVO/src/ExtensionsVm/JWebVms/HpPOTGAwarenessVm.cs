/*
 * Shows a web page in the JWeb control. The address comes from the server conventions or, when one
 * matches, from the selected printer's awareness entries. The constructor stores the platform in a
 * static field that all instances share. Init runs the base setup, sets a localized title and
 * registers a Close handler that returns home. Startup resolves the address, updates the cookie
 * banner for it and assigns JWebPageUri while WaitingForData is raised.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using System.ComponentModel;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DevSettings;
using JWebVm = IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.ExtensionsVm.JWebVms
{ 
    public class HpPOTGAwarenessVm : HpJWebVmBase
    {
        /// <summary>
        /// Replaced by the Windows form in Startup when the recorded platform is Windows.
        /// </summary>
        private string _callback_url = "hpsmart-win:://potg/";
        /// <summary>
        /// Static, so each constructor call overwrites it for every instance of this class.
        /// </summary>
        private static HP_Platform Os = HP_Platform.Mac;

        #region Constructors

        public HpPOTGAwarenessVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings, IHPSystemUtilities sysUtils, ISystemInfo systemInfo)
           : base(PageId.POTGAwareness, PageId.None, logHelper, deviceManager, "POTGAwarenessExtDisplayNameId", appSettings, sysUtils)
        {
            Logger?.LogEnter();
            Os = systemInfo.GetPlatform();
            Logger.LogExit();
        }
        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, HPResourceInstance.Abstractions.IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            // Returned as is without being awaited, so the title and handler setup below do not
            // wait for the base task.
            var retInt = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);

            if (_pluginMgr != null)
            {
                // This lambda awaits the UI-thread call, so the handler's task completes only
                // after GoHome has run.
                _pluginMgr.RegisterEventHandler("Close", _jWebView, async (wv, args) =>
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        _shellTitleBar?.GoHome();
                    });
                });
                // Set after the Close handler is registered. It stays unset when there is no
                // plugin manager.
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

            if(Os == HP_Platform.Windows)
            {
                _callback_url = "hpsmart://potg/";
            }

            //initialize collection and URI 
            string Uri = GetAppropriateStack(CommonConventionsPerServer.Singleton.POTG_AWARENESS_URL,
                          "https://dev.printportal.example/gateway/services/print-on-the-go/pa_valueprop_p1",
                          "https://local.printportal.example:8443/gateway/services/print-on-the-go/pa_valueprop_p1");
            // A missing device, remote printer or awareness list leaves the address that
            // GetAppropriateStack returned.
            var awarenessCollection = _deviceVm?.RemotePrinter?.Awareness;
            if (awarenessCollection != null)
            {
                // The loop does not stop at a match, so the last entry whose Category equals
                // print_anywhere wins, compared case-sensitively. With two matching entries, the
                // second one's Url is used. With none, the earlier address stays.
                foreach (var ret in awarenessCollection)
                {
                    if (ret.Category == "print_anywhere")
                    {
                        Uri = ret.Url;
                        Logger?.LogInfo(LogLevel.Debug, () => $" URI from awareness: {Uri}");
                    }
                }
            }    

            // Runs on the final address, after any awareness override.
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
