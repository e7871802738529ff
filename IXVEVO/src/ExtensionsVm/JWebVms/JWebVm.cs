/*
 * Defines several page view models built on HpJWebVmBase, each of which points an embedded JWeb
 * web view at one account or printer web page. Each one hands its page ID, a parent page ID and a
 * title resource ID to the base constructor. Init forwards to the base Init, sets the shell title
 * bar and sets the plugin manager's IsJWebInitializationDone flag. Startup clears any error
 * dialog, keeps WaitingForData true while it works out the target address, runs the cookie banner
 * check on that address and then assigns JWebPageUri. The cloud scan page differs: it looks up a
 * "CloudScans" service and launches it instead of assigning an address itself.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;
using IXVEVO.CoreVm;
using System.Net.Http;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.WebViewCore;
using IXVEVO.ExtensionsVm.Conventions;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebView;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.DocProvider;
using System.Net.Http.Headers;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.SwaggerServices;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net.Http;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.Conventions;
using System;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.ExtensionsVm.Conventions;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// Web view page for printer security; its parent page is PrinterInfoMaster, and the web
    /// address is built from the current printer's claim ID.
    /// </summary>
    public class HpSmartSecurityVm : HpJWebVmBase
    {
        public HpSmartSecurityVm(ILogHelper logHelper, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.SmartSecurity, PageId.PrinterInfoMaster, logHelper, deviceManager, "SmartSecurityExtDescriptionId", appSettings, sysUtils)
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }

        /// <summary>
        /// The base Init task is stored but not awaited, so the title bar and plugin flag are set
        /// as soon as base.Init returns its task, possibly before it completes; the caller gets
        /// that same task to await.
        /// </summary>
        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            // Passes a null title, unlike the other pages here, which pass their localized title
            // string.
            _shellTitleBar?.SetTitleBarElements(null, _pageID);
            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return task;
        }

        protected override async Task<bool> Startup()
        {
            bool bSuccess = false;

            Logger?.LogEnter();
            ActivateModalDlg(ErrorModalDlg.None);

            // The login result becomes the return value, but the address setup below runs whether
            // or not login succeeded.
            bSuccess = await Login();

            WaitingForData = true;

            string claimID = GetCurrentPrinterClaimID();

            // Without a claim ID no address can be composed, so JWebPageUri keeps its previous
            // value and the NoClaimID error dialog is shown instead.
            if (!string.IsNullOrEmpty(claimID))
            {
                string Uri = ComposeURL(claimID);

                // Awaited before JWebPageUri is assigned, so the cookie banner check has finished
                // before the web view is sent to the address.
                await Utilities.CheckAndUpdateCookieBanner(Uri, _systemUtilities, _appSettings, Logger);

                JWebPageUri = Uri;

                Logger?.LogInfo(() => { return "Setting JWeb control URI to: " + Uri; });
            }
            else
            {
                Logger?.LogError("No claim ID!");
                ActivateModalDlg(ErrorModalDlg.NoClaimID);
            }

            WaitingForData = false;

            Logger.LogExit();

            return bSuccess;
        }
    }

    /// <summary>
    /// Web view page for the account dashboard; it has no parent page and also re-runs the cookie
    /// banner check when the page navigates elsewhere.
    /// </summary>
    public class HpAccountDashboardVm : HpJWebVmBase
    {
        /// <summary>
        /// Uses the same title resource ID as the account notifications page.
        /// </summary>
        public HpAccountDashboardVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.AccountDashboard, PageId.None, logHelper, deviceManager, "AccountNotificationsExtDescriptionId", appSettings, sysUtils)
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }

        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);
            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return task;
        }

        protected override async Task<bool> Startup()
        {
            // Starts as true and is never changed, so Startup always reports success.
            bool bSuccess = true;

            Logger?.LogEnter();

            // Clearing to None first means an error dialog left over from an earlier visit does
            // not stay on screen.
            ActivateModalDlg(ErrorModalDlg.None);

            WaitingForData = true;
            string URI;
            // GetAppropriateStack receives the per-server dashboard URL convention and two
            // alternate addresses; which one comes back is decided by that call.
            URI = GetAppropriateStack(CommonConventionsPerServer.Singleton.HP_ACCOUNT_DASHBOARD_URL, "https://www.portal-dev.example/ucde", "https://www.portal-local.example:8443/us/en/ucde");
            // A non-empty ExternalUrl takes priority over the stack address, and the cookie check
            // below then runs on whichever address wins.
            if (!string.IsNullOrEmpty(ExternalUrl))
            {
                URI = ExternalUrl;
            }
            await IXVEVO.CoreVm.Utilities.CheckAndUpdateCookieBanner(URI, _systemUtilities, _appSettings, Logger);
            Logger?.LogInfo(() => { return "Setting JWeb control URI to: " + URI; });
            JWebPageUri = URI;
            // The 10 ms await keeps WaitingForData true across at least one asynchronous
            // continuation after JWebPageUri is set, before it is cleared.
            await Task.Delay(10);
            WaitingForData = false;

            Logger.LogExit();

            return bSuccess;
        }

        /// <summary>
        /// Being async void, the cookie check runs fire-and-forget: the navigation goes ahead
        /// without waiting for it.
        /// </summary>
        protected override async void OnHandleWebViewNavigationStarted(IJWebView sender, JWebViewNavigationStartedEventArgs e)
        {
            Logger?.LogInfo(() => "PageSource:" + sender.PageSource + "Navigating Uri:" + e.Uri?.ToString());
            // The check is skipped for about:blank and for navigation to the address already shown
            // in PageSource, so it runs only when the view moves to a different real address.
            if (!e.Uri.AbsoluteUri.Equals("about:blank") && !e.Uri.AbsoluteUri.Equals(sender.PageSource))
            {
                await CheckCookie(e.Uri.AbsoluteUri, _systemUtilities, _appSettings, Logger);
            }
        }
        private async Task CheckCookie(string uri, IHPSystemUtilities systemUtilities, IAppSettings appSettings, ILogHelper Logger)
        {
            await Utilities.CheckAndUpdateCookieBanner(uri, systemUtilities, appSettings, Logger);
        }
    }

    /// <summary>
    /// Page for cloud scans; instead of loading a web address itself, it finds the "CloudScans"
    /// service through ServiceManager and launches it.
    /// </summary>
    public class HpCloudScanVm : HpJWebVmBase
    {
        public HpCloudScanVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.CloudScans, PageId.None, logHelper, deviceManager, "CloudScanExtDisplayNameId",appSettings, sysUtils)
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }

        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);

             // Called without a null check, unlike the title bar call just above it.
             _shellTitleBar.ClearBackStackToHome();

            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
                    // This handler is registered only when a plugin manager is supplied, and it
                    // uses the pluginMgr and shellTitleBar parameters rather than the fields. When
                    // the web content raises "Close", the GoBack call is moved onto the UI thread
                    // because the event may arrive on another thread.
                    pluginMgr.RegisterEventHandler("Close", _jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        shellTitleBar?.GoBack();
                    }).ConfigureAwait(false);
                });
            }
            return task;
        }

        protected override async Task<bool> Startup()
        {
            // Stays true on every path, including when the service is never found or an exception
            // is caught.
            bool bSuccess = true;

            Logger?.LogEnter();

            ActivateModalDlg(ErrorModalDlg.None);

            WaitingForData = true;
            try
            {
            int retries = 3;
            bool success = false;
            // The pre-decrement allows at most three passes: retries goes 3 to 2, 1 and 0, each of
            // which passes the test, and the fourth test sees -1 and stops. The loop also ends
            // early once success is set, and there is no wait between attempts.
            while (!success && (--retries >= 0) )
            {
                var services = await ServiceManager.ServiceManagerActive.Instance.GetSupportedServices(true);
                if (services != null && services.Count > 0)
                {
                    // The message is built inside a lambda so the list of service keys is joined
                    // only if the logger actually evaluates it; null keys are written as empty
                    // strings.
                    Logger?.LogInfo(() =>
                    {
                            string buf = null;
                            if (services != null && services.Count() > 0)
                            {
                                buf = string.Join(", ", Array.ConvertAll(services.ToArray(), t => t.Key ?? ""));
                            }
                            return "ServiceManager.GetSupportedServices:" + buf;
                        });
                }
                else
                {
                    Logger?.LogError("ServiceManager GetSupportedServices is null");
                }
                if (services != null)
                {
                    // The Key test on the next line is how a matching entry is told apart from the
                    // default value that FirstOrDefault returns when no key equals "CloudScans".
                    var cs = services.FirstOrDefault(s => s.Key == "CloudScans");
                    if (cs.Key != null)
                    {
                        success = true;
                        // Launches the service by name with a null second argument; setting
                        // success first ensures the loop ends after this pass.
                        var cs2 = ServiceManager.ServiceManagerActive.Instance.LaunchServiceInstance("CloudScans", null);

                    }
                }
            }
            }
            catch (Exception ex)
            {
                // A failure in service lookup or launch is only logged with an empty message;
                // WaitingForData is still reset below and Startup still returns true.
                Logger?.LogException("", ex);
            }
            WaitingForData = false;

                Logger.LogExit();

                return bSuccess;
            }

        /// <summary>
        /// Overrides the base navigation handler with logging only, so this page does not re-run
        /// the cookie banner check when it navigates.
        /// </summary>
        protected override async void OnHandleWebViewNavigationStarted(IJWebView sender, JWebViewNavigationStartedEventArgs e)
        {
            Logger?.LogInfo(() => "PageSource:" + sender.PageSource + "Navigating Uri:" + e.Uri?.ToString());
        }
        private async Task CheckCookie(string uri, IHPSystemUtilities systemUtilities, IAppSettings appSettings, ILogHelper Logger)
        {
            await Utilities.CheckAndUpdateCookieBanner(uri, systemUtilities, appSettings, Logger);
        }
    }

    /// <summary>
    /// Web view page for account notifications; it has no parent page and, unlike the dashboard,
    /// does not allow an ExternalUrl override.
    /// </summary>
    public class HpAccountNotificationsVm : HpJWebVmBase
    {
        public HpAccountNotificationsVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.AccountNotifications, PageId.None, logHelper, deviceManager, "AccountNotificationsExtDescriptionId", appSettings, sysUtils)
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }

        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);
            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return task;
        }

        protected override async Task<bool> Startup()
        {
            bool bSuccess = true;

            Logger?.LogEnter();

            ActivateModalDlg(ErrorModalDlg.None);

            WaitingForData = true;
            string URI;
            // The stack choice uses the smart-notifications account URL convention along with two
            // alternate notification-view addresses.
            URI = GetAppropriateStack(CommonConventionsPerServer.Singleton.HP_SMART_NOTIFICATIONS_ACCOUNT_URL, "https://www.portal-dev.example/ucde/account-details/view-notifications", "https://www.portal-local.example:8443/us/en/ucde/account-details/view-notifications");
            await IXVEVO.CoreVm.Utilities.CheckAndUpdateCookieBanner(URI, _systemUtilities, _appSettings, Logger);
            Logger?.LogInfo(() => { return "Setting JWeb control URI to: " + URI; });
            JWebPageUri = URI;
            await Task.Delay(10);
            WaitingForData = false;

            Logger.LogExit();

            return bSuccess;
        }

    }

    /// <summary>
    /// Web view page for the account printer list; the current printer's claim ID is put into the
    /// address as a query value.
    /// </summary>
    public class HpHideMyPrintersDashBoardVm : HpJWebVmBase
    {
        public HpHideMyPrintersDashBoardVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.HideMyPrintersDashBoard, PageId.None, logHelper, deviceManager, "AccountNotificationsExtDescriptionId",appSettings, sysUtils)
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }
        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);
            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return task;
        }
        protected override async Task<bool> Startup()
        {
            bool bSuccess = true;

            Logger?.LogEnter();

            ActivateModalDlg(ErrorModalDlg.None);           

            WaitingForData = true;
            string claimId = GetCurrentPrinterClaimID();
            // Every candidate address has a {0} placeholder in the query string that the Format
            // call below fills.
            string URL = GetAppropriateStack(CommonConventionsPerServer.Singleton.HP_ACCOUNT_MYPRINTERS_URL, "https://www.portal-dev.example/ucde/my-printers?removePrinterCloudId={0}", "https://www.portal-local.example:8443/us/en/ucde/my-printers?removePrinterCloudId={0}");
            // Example: with claim ID "ABC123", the query string ends in
            // removePrinterCloudId=ABC123. string.Format writes a null argument as an empty
            // string, so a missing claim ID leaves the value blank instead of showing an error
            // dialog as the security page does.
            string URI = string.Format(URL, claimId);
            Logger?.LogInfo(() => { return "MyPrinters URL: " + URI; });
            await IXVEVO.CoreVm.Utilities.CheckAndUpdateCookieBanner(URI, _systemUtilities, _appSettings, Logger);
            Logger?.LogInfo(() => { return "Setting JWeb control URI to: " + URI; });
            JWebPageUri = URI;
            await Task.Delay(10);
            WaitingForData = false;

            Logger.LogExit();

            return bSuccess;
        }


    }

    /// <summary>
    /// Web view page for supply notifications; it uses the supplies notification convention, but
    /// its alternate addresses are the same as those of the account notifications page.
    /// </summary>
    public class HpSupplyNotificationsVm : HpJWebVmBase
    {
        public HpSupplyNotificationsVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.SupplyNotifications, PageId.None, logHelper, deviceManager, "SupplyNotificationsExtDescriptionId",appSettings, sysUtils)
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }

        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);
            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);
            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return task;
        }

        protected override async Task<bool> Startup()
        {
            bool bSuccess = true;

            Logger?.LogEnter();

            ActivateModalDlg(ErrorModalDlg.None);

            WaitingForData = true;
            string URI;
            URI = GetAppropriateStack(CommonConventionsPerServer.Singleton.HP_SMART_NOTIFICATIONS_SUPPLIES_URL, "https://www.portal-dev.example/ucde/account-details/view-notifications", "https://www.portal-local.example:8443/us/en/ucde/account-details/view-notifications");            
            await IXVEVO.CoreVm.Utilities.CheckAndUpdateCookieBanner(URI, _systemUtilities, _appSettings, Logger);
            Logger?.LogInfo(() => { return "Setting JWeb control URI to: " + URI; });
            JWebPageUri = URI;
            await Task.Delay(10);
            WaitingForData = false;

            Logger.LogExit();

            return bSuccess;
        }
    }

    /// <summary>
    /// Web view page for notification settings; the flow matches the other fixed-address pages,
    /// with the address coming from the NOTIFICATION_SETTINGS_URL convention.
    /// </summary>
    public class HpNotificationSettingsVm : HpJWebVmBase
    {
        public HpNotificationSettingsVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager,IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(PageId.NotificationSettings, PageId.None, logHelper, deviceManager, "NotificationSettingsExtDescriptionId",appSettings, sysUtils )
        {
            Logger?.LogEnter();

            Logger.LogExit();
        }

        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> task = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID);
            if (_pluginMgr != null)
            {
                _pluginMgr.IsJWebInitializationDone = true;
            }
            return task;
        }

        protected override async Task<bool> Startup()
        {
            bool bSuccess = true;

            Logger?.LogEnter();

            ActivateModalDlg(ErrorModalDlg.None);

            WaitingForData = true;
            // Unlike the other pages, the alternate addresses here use a gateway path rather than
            // the ucde path.
            string URI = GetAppropriateStack(CommonConventionsPerServer.Singleton.NOTIFICATION_SETTINGS_URL, "https://www.portal-dev.example/gateway/account-details/notification-settings", "https://www.portal-local.example:8443/gateway/account-details/notification-settings");            
            await IXVEVO.CoreVm.Utilities.CheckAndUpdateCookieBanner(URI, _systemUtilities, _appSettings, Logger);
            Logger?.LogInfo(() => { return "Setting JWeb control URI to: " + URI; });
            JWebPageUri = URI;
            await Task.Delay(10);
            WaitingForData = false;
            Logger.LogExit();
            return bSuccess;
        }
    }

}
