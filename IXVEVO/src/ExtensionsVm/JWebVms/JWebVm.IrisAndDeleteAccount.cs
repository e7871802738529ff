/*
 * Two web-page view models on HpJWebVmBase share one pattern: Init runs the base Init, then
 * registers named web events with the plugin manager, and the Startup overrides clear any error
 * dialog, raise WaitingForData, choose a page URI with GetAppropriateStack and assign JWebPageUri.
 * HpIrisVm builds its URI from a deployed app instance id, accepts a developer override outside
 * production, and answers printer-selection and focus events from the page. HpDeleteAccountVm runs
 * the cookie-banner check on its start URI and on later navigations, and turns one-shot Close and
 * CleanupAccountDeletion events into going back, or logging out and going home.
 */
using System;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.WebViewCore;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.WebView;
using IXVEVO.ExtensionViewModels;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using static IXVEVO.Jarvis.SysUtils.ISystemInfo;
using Newtonsoft.Json;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// ViewModel to drive the "Iris" web app
    /// </summary>
    public class HpIrisVm : HpJWebVmBase
    {
        private readonly ISystemInfo _systemInfo;

        public HpIrisVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings,
            ISystemInfo systemInfo, IHPSystemUtilities sysUtils)
            : base(PageId.IrisPage, PageId.None, logHelper, deviceManager, null, appSettings, sysUtils)
        {
            Logger?.LogEnter("", false);
            _systemInfo = systemInfo;
            Logger.LogExit();
        }

		public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            // The base task is not awaited; handlers are registered synchronously right after
            // base.Init returns, and the same task is returned so the caller still observes the
            // base result.
            var bResult = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            if (_pluginMgr != null)
            {
                pluginMgr.RegisterEventHandler("PrinterSelected", _jWebView, (wv, args) =>
                {
                    // deviceVm is the Init argument captured by the lambda, so it is checked when
                    // the event fires rather than at registration.
                    if (deviceVm != null)
                    {
                        pluginMgr.DispatchPrinterSelectedEvent(deviceVm.DeviceModel);
                    }	
                });
                // Every HomeScreenFocusChanged event is answered by dispatching a focus change
                // with false, whatever its arguments.
                pluginMgr.RegisterEventHandler("HomeScreenFocusChanged", _jWebView, (wv, args) =>
                {
                    //We are reusing this event like iris to assign new DataFetch for all Jweb events
                    pluginMgr.DispatchFocusChangedEvent(false);
                });
            }
            return bResult;
        }

        /// <summary>
        /// determine which url to use
        /// </summary>
        /// <returns></returns>
        protected override async Task<bool> Startup()
        {
            bool bSuccess = true;
            Logger?.LogEnter("", false);
            ActivateModalDlg(ErrorModalDlg.None);
            WaitingForData = true;
            String baseUrl = CommonConventionsPerServer.Singleton.IRIS_URL;
            string appInstanceId = await GetAlpacaAppDeployedUuid();
            // baseUrl is a format string whose {0} placeholder receives the app instance id, so a
            // base of ".../{0}" with id "abc" yields ".../abc".
            string appIdstreamsPath = string.Format(baseUrl, appInstanceId);
            string appIdPath = $"https://static-dev.devstack.example/jarvis/react-firmware-update-controller-dev/latest/index.html?appInstanceId={appInstanceId}";
            var Uri = GetAppropriateStack(appIdstreamsPath, appIdPath, "https://www.local-smartportal.example:8443/gateway/BADBAD");
            // The custom IrisUrl string is consulted only when developer settings exist and are
            // not production; a null result falls back to the stack URI below.
            var overrideUrl = (_developerSettings != null && !_developerSettings.IsProduction)?_developerSettings.GetCustomString("IrisUrl"):null;
            Logger?.LogInfo(()=>"Setting JWeb control URI to: "+(overrideUrl??Uri));
            JWebPageUri = overrideUrl ?? Uri;
            // Yields for 10 ms so the method finishes asynchronously before WaitingForData is
            // cleared.
            await Task.Delay(10);
            WaitingForData = false;
            Logger.LogExit();
            return bSuccess;
        }
    }
	
	/// <summary>
	/// Specific SSO workflow for Delete HPID Account
	/// </summary>
	public class HpDeleteAccountVm : HpJWebVmBase
	{
		/// <summary>
		/// One-shot guards for the web Close and CleanupAccountDeletion events, so repeated events
		/// trigger navigation or logout once per Init.
		/// </summary>
		bool _isCleanupAccountFired = false;
		bool _isCloseFired = false;
		public HpDeleteAccountVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings,
			 IHPSystemUtilities sysUtils)
			: base(PageId.DeleteAccount, PageId.None, logHelper, deviceManager, "DeleteAccountData", appSettings, sysUtils)
		{
			Logger?.LogEnter();
			Logger.LogExit();
		}

		public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
		{
			var bResult = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);
            // Sets the localized page title once the base Init has been called, using the title
            // resource and page id kept by the base class.
            _shellTitleBar?.SetTitleBarElements(GetLocalizedString(_titleResourceID), _pageID,false,false);

			// Reset on every Init so a reopened page re-arms both one-shot events.
			_isCleanupAccountFired = false;
			_isCloseFired = false;

			if (_pluginMgr != null)
            {
				//To handle Close event from web
                _pluginMgr.RegisterEventHandler("Close", _jWebView, async (wv, args) =>
                {
					if (!_isCloseFired)
					{
						_isCloseFired = true;
						// Navigation on the title bar is marshalled to the UI thread because the
						// event handler may run elsewhere.
						await AsyncUiContext.Default.ExecuteOnUiThread(() =>
						{
							_shellTitleBar?.GoBack();
						});
					}

                });

                _pluginMgr.RegisterEventHandler("CleanupAccountDeletion", _jWebView, async (wv, args) =>
                {
					if (!_isCleanupAccountFired)
                    {
						_isCleanupAccountFired = true;
						// Logout is awaited first so the home navigation happens only after
						// sign-out completes.
						await Logout();

						await AsyncUiContext.Default.ExecuteOnUiThread(() => {
							_shellTitleBar?.GoHome();
						});
					}
				});
				// Flagged only after both handlers are registered, so the plugin manager sees
				// initialization as done with Close and cleanup handling in place.
				_pluginMgr.IsJWebInitializationDone = true;
			}

			return bResult;
		}

		/// <summary>
		/// determine which url to use
		/// </summary>
		/// <returns></returns>
		protected override async Task<bool> Startup()
		{
			bool bSuccess = true;
			Logger?.LogEnter();
			ActivateModalDlg(ErrorModalDlg.None);
			WaitingForData = true;
			var uri = GetAppropriateStack(CommonConventionsPerServer.Singleton.HPC3_DELETE_ACCOUNT_BASE_URL,
				"https://www.smartportal.example/ucde/account-details/delete-account", "https://www.local-smartportal.example:8443/us/en/ucde/account-details/delete-account");
			// The cookie banner is checked for the start URI before JWebPageUri is assigned and
			// the page loads.
			await Utilities.CheckAndUpdateCookieBanner(uri, _systemUtilities, _appSettings, Logger);

			Logger?.LogInfo(()=>"Setting JWeb control URI to: "+uri);
			JWebPageUri = uri;
			await Task.Delay(10);
			WaitingForData = false;
			Logger.LogExit();
			return bSuccess;
		}

		/// <summary>
		/// This is called when JWeb starts navigating to a new page. 
		/// </summary>
		/// <param name="sender">JweB view</param>
		/// <param name="e"> argument gives the Uri it is navigating to.</param>
		protected override void OnHandleWebViewNavigationStarted(IJWebView sender, JWebViewNavigationStartedEventArgs e)
		{
			Logger?.LogInfo(LogLevel.Debug, "PageSource:" + sender.PageSource + "Navigating Uri:" + e.Uri?.ToString());

			// Skips blank pages and navigations to the page already loaded, so only a real move to
			// a new URI triggers the cookie check.
			if (!(e.Uri.AbsoluteUri.Equals("about:blank")) && !(e.Uri.AbsoluteUri.Equals(sender.PageSource)))
			{
				// Called without awaiting because this override is void; the handler returns
				// before the cookie check completes.
				CheckCookie(e.Uri.AbsoluteUri, _systemUtilities, _appSettings, Logger);
			}
		}

		/// <summary>
		/// Check and add CookieBanner  if needed.
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="systemUtilities"></param>
		/// <param name="appSettings"></param>
		/// <param name="Logger"></param>
		/// <returns></returns>
		private async Task CheckCookie(string uri, IHPSystemUtilities systemUtilities, IAppSettings appSettings, ILogHelper Logger)
		{
			// Async wrapper so the synchronous navigation handler can start the shared
			// cookie-banner update with this instance's utilities and settings.
			await Utilities.CheckAndUpdateCookieBanner(uri, systemUtilities, appSettings, Logger);
		}
	}
}
