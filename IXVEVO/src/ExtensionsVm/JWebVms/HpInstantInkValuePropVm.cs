/*
 * Hosts a web page in the JWeb control and turns the page's plugin events into shell navigation.
 * The constructor records the platform in a static field that all instances share. Init stores the
 * navigation parameter, runs the base setup and registers the Close, ShowDSP and
 * jarvisEventFinished handlers, then flags plugin setup as done. Startup resolves the page address
 * from the stored parameter, updates the cookie banner for it and assigns it to JWebPageUri while
 * WaitingForData is raised.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DevSettings;
using JWebVm = IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using HpConnected.Portable;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.JWebVms
{ 
    public class HpInstantInkValuePropVm : HpJWebVmBase
    {
        /// <summary>
        /// Starts in the non-Windows form. Startup replaces it with the Windows form when the
        /// recorded platform is Windows.
        /// </summary>
        private string _callback_url = "hpsmart-win:://iivp/";
        private string _navigatedParam = "";
        /// <summary>
        /// Static, so each constructor call overwrites it for every instance of this class. Mac
        /// stays the value until the first constructor runs.
        /// </summary>
        private static HP_Platform Os = HP_Platform.Mac;

        #region Constructors

        public HpInstantInkValuePropVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings, IHPSystemUtilities sysUtils, ISystemInfo systemInfo)
           : base(PageId.InstantInkValueProp, PageId.None, logHelper, deviceManager, "SupplyNotificationsExtDescriptionId", appSettings, sysUtils)
        {
            Logger?.LogEnter();
            Os = systemInfo.GetPlatform();
            Logger.LogExit();
        }
        /// <summary>
        /// An added overload, not an override. It is the only place that sets _navigatedParam, so
        /// Startup sees the field's initial value unless this overload ran first.
        /// </summary>
        public Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, HPResourceInstance.Abstractions.IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null, string parameter = "")
        {
                _navigatedParam = parameter;
            // The base task is kept and returned without being awaited, so the handlers below are
            // registered without waiting for it to finish. _pluginMgr and _shellTitleBar are read
            // only after this call.
            var retInt = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);

            // Sets an empty title together with this page's id.
            _shellTitleBar?.SetTitleBarElements("", _pageID);

            if (_pluginMgr != null)
            {
                _pluginMgr.RegisterEventHandler("Close", _jWebView, (wv, args) =>
                {
                    _shellTitleBar?.GoHome();
                });

                _pluginMgr.RegisterEventHandler("ShowDSP", _jWebView, (wv, args) =>
                {
                    // The UI-thread task is not awaited, so the handler returns before the
                    // navigation runs.
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        // Takes the value of the first property of the event data. For
                        // {"supplyId":"S1"}, First is the supplyId property and its First is "S1".
                        // An empty object yields null through the ?. chain.
                        var supplyId = ((Newtonsoft.Json.Linq.JToken)args.Data).First?.First?.Value<string>();
                        var mnsDashargs = new MnsDashboardExtensionArgs(MNSSource.JWebJumpID, deviceVm, supplyId);
                        _shellTitleBar.NavigateTo(PageId.HpMnsDashboard, mnsDashargs);

                    }).ConfigureAwait(false);
                });
                _pluginMgr.RegisterEventHandler("jarvisEventFinished", _jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        // eventName is the whole payload as JSON text, so the checks below match
                        // keys and values alike.
                        var eventName = args.Data.ToString();
                        var navigatehome_unenrollDevice = ((Newtonsoft.Json.Linq.JToken)args.Data).First?.First?.Value<string>();
                        // Example: for {"navigateHome":"true"}, the text contains navigatehome and
                        // the first value contains True, both ignoring case, so the shell goes
                        // home. A matching followedByEvent payload does nothing. Any other
                        // payload, including one whose first value lacks True, goes back.
                        if (eventName?.Contains("navigatehome", StringComparison.InvariantCultureIgnoreCase) == true
                            && navigatehome_unenrollDevice?.Contains("True", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            _shellTitleBar?.GoHome();
                        } 
                        else if (eventName?.Contains("followedByEvent", StringComparison.InvariantCultureIgnoreCase) == true
                            && navigatehome_unenrollDevice?.Contains("True", StringComparison.InvariantCultureIgnoreCase) == true) //enroll device
                        { 
                        } else 
                        {
                            _shellTitleBar?.GoBack();
                        }
                        // Logs after whichever branch ran.
                        Logger.LogInfo(LogLevel.Information, () => $"jarvisEventFinished args: Name={args.Name} data={args.Data}");
                    }).ConfigureAwait(false);
                });
                // Set only after all three handlers are registered. It is never set when there is
                // no plugin manager.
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
                _callback_url = "hpsmart://iivp/";
            }

            //initialize URI
            string Uri = GetAppropriateStack(_navigatedParam,
                          "https://dev.printportal.example/gateway/services/print-on-the-go/pa_valueprop_p1",
                          "https://local.printportal.example:8443/gateway/services/print-on-the-go/pa_valueprop_p1");

            // The cookie banner is updated for the resolved address before that address is
            // assigned to JWebPageUri.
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
