using System;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using Utils = IXVEVO.CoreVm.Utilities;
using IXVEVO.ExtensionsVm.Conventions;

using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;

using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.JWebVms
{
	/// <summary>
	/// JWeb VM for the CEC tab
	/// </summary>
	public class HpCECVm : HpJWebVmBase
	{
		private readonly ISystemInfo _systemInfo = null;

		private readonly Action<bool> _showCECAction = null;

		private readonly Action<string> _showDSPAction = null;

        private readonly Action<bool> _showHpxAction = null;

        /// <summary>
        /// If TRUE it is safe to load the page URI for the first time
        /// </summary>
        private bool _cecStartupComplete = false;
		public bool CECStartupComplete
		{
			get { return this._cecStartupComplete; }
			set { this._cecStartupComplete = value; OnPropertyChanged(nameof(CECStartupComplete)); }
		}

        private bool _cecServiceRouterOpen = false;
        public bool CECServiceRouterOpen
        {
            get { return this._cecServiceRouterOpen; }
            set { this._cecServiceRouterOpen = value; OnPropertyChanged(nameof(CECServiceRouterOpen)); }
        }

        public HpCECVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings, ISystemInfo systemInfo, IHPSystemUtilities sysUtils, Action<bool> showCECAction, Action<string> showDSPAction, Action<bool> showHpxAction) : 
            base(PageId.HpCEC, PageId.None, logHelper, deviceManager, null, appSettings, sysUtils)
		{
            Logger?.LogEnter();

            this._systemInfo = systemInfo;
            this._showCECAction = showCECAction;
            this._showDSPAction = showDSPAction;
            this._showHpxAction = showHpxAction;

            Logger.LogExit();
        }

        /// <summary>
        /// Custom initialize, does most of the extension independent initialization for the ebiz pages.
        /// </summary>
        /// <param name="jWebView">WebBrowser instance from Page.</param>
        /// <param name="shellTitleBar">Shell title bar instance.</param>
        /// <param name="resourceInstance">Resource instance for this extension.</param>
        /// <param name="deviceVm">device instance(if null this won't set the dynamicMonikerID in the urirewriter).</param>
        /// <param name="developerSettings"> developer settings instance.</param>
        /// <param name="pluginMgr">pass the JWebPluginManager instance.</param>
        /// <returns></returns>
        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, HPResourceInstance.Abstractions.IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Task<bool> tcs = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            if (this._pluginMgr != null)
            {
                //register events
                this._pluginMgr.RegisterEventHandler("jwebServiceRouterLaunched", this._jWebView, (wv, args) =>
                {
                    this.CECServiceRouterOpen = true;

                    this.Logger?.LogInfo(LogLevel.Diagnostic, "Got the CEC Launch event");
                });

                this._pluginMgr.RegisterEventHandler("jwebServiceRouterClosed", this._jWebView, (wv, args) =>
                {
                    this.CECServiceRouterOpen = false;

                    this.Logger?.LogInfo(LogLevel.Diagnostic, "Got the CEC Close event");
                });

                this._pluginMgr.RegisterEventHandler("ShowDSP", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        try
                        {
                            var data = args.Data.First?.First?.Value<string>();
                            this._showDSPAction?.Invoke(data);
                            this.Logger?.LogInfo(LogLevel.Diagnostic,
                                () => $"Launching DSP flow from the CEC engagement tile. JumpID sent from CEC: {data}");

                            // pass the result back to the JWeb
                            wv.DispatchEventToWeb(args.Name, new JSObject(args.Data));
                        }
                        catch (Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });

                this._pluginMgr.RegisterEventHandler("ShowHideCEC", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        try
                        {
                            var stringValue = args.Data.First?.First?.Value<string>();
                            var showCEC = false;
                            bool.TryParse(stringValue, out showCEC);

                            this.Logger?.LogInfo(LogLevel.Diagnostic,
                                () => $"ShowHideCEC event. Value: {showCEC}");

                            this._showCECAction?.Invoke(showCEC);
                            //to execute all prior JS bridge commands in the FIFO queue
                            if (showCEC == true)
                            {
                                this._pluginMgr.IsJWebInitializationDone = true;
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });

                this._pluginMgr.RegisterEventHandler("ShowCreateAccount", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        try
                        {
                            this.Logger?.LogInfo(LogLevel.Diagnostic, "Launching SignUp flow from the CEC screen");
                            await this._shellTitleBar.SignInUserOnboarding(OwsCommunication.OwsSetupOnboardingType.signup);
                            this.Logger?.LogInfo(LogLevel.Diagnostic, "done launching SignUp flow from the CEC screen");

                            // pass the result back to the JWeb
                            jWebView.DispatchEventToWeb(args.Name, new JSObject(args.Data));

                        }
                        catch (Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });

                this._pluginMgr.RegisterEventHandler("ShowSignIn", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        try
                        {
                            this.Logger?.LogInfo(LogLevel.Diagnostic, "Launching SignIn flow from the CEC screen");
                            await this._shellTitleBar.SignInUserOnboarding(OwsCommunication.OwsSetupOnboardingType.signin);
                            this.Logger?.LogInfo(LogLevel.Diagnostic, "done launching SignIn flow from the CEC screen");

                            // pass the result back to the JWeb
                            jWebView.DispatchEventToWeb(args.Name, new JSObject(args.Data));

                        }
                        catch (Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });

                this._pluginMgr.RegisterEventHandler("ShowHPPlusConversion", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        try
                        {
                            var jsonData = args.Data;
                            this.Logger?.LogInfo(LogLevel.Diagnostic, "Launching ShowHPPlusConversion flow from the CEC screen");
#if !DEVICE_CAP_APPLE_TV
                            // HPC-1423 Set the AppFlow value to distinguish from POOBE upgrade and the second chance upgrade scenario
                            if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
                            {
                                AppTracking.Abstractions.TrackerSingleton.Instance.AppFlow = "CecSecondChance";
                            }
#endif
                            await this._shellTitleBar.StartHpPlusConversionPoobeFlow(jsonData);
                            this.Logger?.LogInfo(LogLevel.Diagnostic, "Launching ShowHPPlusConversion flow from the CEC screen");

                            // pass the result back to the JWeb
                            jWebView.DispatchEventToWeb(args.Name, new JSObject(args.Data));

                        }
                        catch (Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });

                this._pluginMgr.RegisterEventHandler("jarvisEventFinished", this._jWebView, (wv, args) =>
                {
                    jWebView.DispatchEventToWeb("CECShown", new JSObject());
                });

                // ARAD-134007 - CEC-2: HPX Banner for Any Engagement
                this._pluginMgr.RegisterEventHandler("ShowHpxBanner", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        try
                        {
                            var stringValue = args.Data.First?.First?.Value<string>();
                            var showHpx = false;
                            bool.TryParse(stringValue, out showHpx);

                            this.Logger?.LogInfo(LogLevel.Diagnostic,
                                () => $"ShowHideHpxBanner event. Value: {showHpx}");

                            this._showHpxAction?.Invoke(showHpx);
                        }
                        catch (Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });

                this._pluginMgr.RegisterEventHandler("LaunchHpx", this._jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        try
                        {
                            // launch Hpx
                            // need to pass ?printeruuid={0}&printername={1}&connection={2}
                            if (CurrentDevice != null)
                            {
                                var connection = CurrentDevice.IsUsbConnected ? "usb" : "network";
                                var launchUri = $"hpx://welcome?printeruuid={CurrentDevice.Uuid}&printername={CurrentDevice.ModelName}&connection={connection}";
                                this._systemUtilities.Launcher.Launch(launchUri);
                            }
                        }
                        catch(Exception e)
                        {
                        }
                    }).ConfigureAwait(false);
                });
            }

            return tcs;
        }

        /// <summary>
        /// Perform additional jweb vm initializations here.
        /// </summary>
        /// <returns>Task to track the completion of task</returns>
        protected async override Task<bool> Startup()
        {
            bool bSuccess = true;
            this.Logger?.LogEnter();

            ActivateModalDlg(ErrorModalDlg.None);
            if (this._deviceManager?.DeviceDiscoveryService != null && this._deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable())
            {
                this.WaitingForData = true;

                var deviceUuid = await GetAlpacaAppDeployedUuid();
                if(string.IsNullOrWhiteSpace(deviceUuid) || Guid.Empty.ToString() == deviceUuid)
                {
                    this.WaitingForData = false;
                    this.CECStartupComplete = false;
                    this.Logger?.LogExit("no AlpacaAppDeployedUuid");
					return bSuccess;
                }

                var appName = "Smart%2bApp%2bMac";
                var resource = "JWeb%2bView";
                var language = _systemInfo.GetCurrentLanguage().ToLower() + "-" + _systemInfo.GetCurrentRegion().ToLower();
                var background = "F8FAFB";
                var strUri = CommonConventionsPerServer.Singleton.CEC_URL;
                var Uri = string.Format(strUri, deviceUuid, appName, resource, language, background);

                await Utils.CheckAndUpdateCookieBanner(Uri, _systemUtilities, _appSettings, Logger);

				Logger?.LogInfo(LogLevel.Info, () => "Setting JWeb control URI to: " + Uri);
                JWebPageUri = Uri;
                await Task.Delay(10);

                this.WaitingForData = false;

                this.CECStartupComplete = true;
            }
            else
            {
                this.CECStartupComplete = false;
            }

            this.Logger?.LogExit();
            return bSuccess;
        }

        /// <summary>
        /// Provide reconnect command
        /// </summary>
        /// <returns>Task to track the completion of task</returns>
        public async Task<bool> ReconnectCEC()
        {
            return await this.Startup();
        }
    }
}
