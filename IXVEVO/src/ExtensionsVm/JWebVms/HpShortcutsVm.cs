/*
 * Shows the shortcuts web page and lets it run smart tasks in the app. Init clears the shell's
 * back stack to home and runs the base setup. When a plugin manager is passed, it also registers
 * Close, ExecuteShortcut and TestPrinterSelected handlers. ExecuteShortcut finds the smart tasks
 * view model through the shell on first use, caches it in SmartTasksVm and passes the event data
 * to SetAndExecuteSmartTask. Startup builds the page address from the app instance id, the logon
 * redirect address and the selected printer, with a developer override outside production.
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
using IXVEVO.Jarvis.WebViewCore;
using System.Net;
using IXVEVO.ExtensionsVm.SmartTasks;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.JWebVms
{ 
    public class HpShortcutsVm : HpJWebVmBase
    {

        /// <summary>
        /// Filled lazily by the ExecuteShortcut handler and reused on later events. Being public,
        /// it can also be set from outside.
        /// </summary>
        public SmartTasksMainViewModel SmartTasksVm { get; set; }
        #region Constructors
        public HpShortcutsVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings, IHPSystemUtilities sysUtils)
           : base(PageId.Shortcuts, PageId.None, logHelper, deviceManager, "ShortcutsExtDescriptionId", appSettings, sysUtils)
        {
            Logger?.LogEnter();
            Logger.LogExit();
        }
        public override Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, HPResourceInstance.Abstractions.IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            // Runs before base.Init, so the back stack is already reduced to home when the page is
            // set up.
            shellTitleBar?.ClearBackStackToHome();


            var retInt = base.Init(jWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings, pluginMgr);
            // The handlers capture the pluginMgr and shellTitleBar parameters rather than the base
            // fields.
            if (pluginMgr != null)
            {
                pluginMgr.RegisterEventHandler("Close", _jWebView, (wv, args) =>
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        shellTitleBar?.GoBack();
                    }).ConfigureAwait(false);
                });

                pluginMgr.RegisterEventHandler("ExecuteShortcut", _jWebView, async (wv, args) =>
                {
                    try
                    {
                        // The lookup happens only while the property is still null. A failed
                        // lookup leaves it null, so the next event tries again.
                        if (SmartTasksVm == null)
                        {
                            SmartTasksVm = shellTitleBar?.GetViewModel(PageId.SmartTasks) as SmartTasksMainViewModel;
                        }
                        // A missing view model, missing args and missing data all produce the same
                        // error message.
                        if (SmartTasksVm != null && args != null && args.Data != null)
                        {
                            await SetAndExecuteSmartTask(args.Data);
                        }
                        else
                        {
                            Logger?.LogError("Failed to get SmartTasksMainViewModel");
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from the lookup or the task run is logged here instead of
                        // leaving the handler.
                        Logger?.LogException("Error while capturing Execute shortcut event handler", e);
                    }
                });

                pluginMgr.RegisterEventHandler("TestPrinterSelected", _jWebView, (wv, args) =>
                {
                    // With no selected printer, nothing is dispatched.
                    if (_deviceManager.SelectedItem != null)
                    {
                        pluginMgr.DispatchPrinterSelectedEvent(_deviceManager.SelectedItem, null);
                    }
                });
                pluginMgr.IsJWebInitializationDone = true;
            }
            return retInt;
        }

        /// <summary>
        /// Order matters: the task is first selected from the web app data, then flagged as run
        /// from the smart task page, then given its properties, and only then started. If no task
        /// ends up selected, nothing runs.
        /// </summary>
        private async Task SetAndExecuteSmartTask(JObject data)
        {
            await SmartTasksVm.SetSelectedSmartTaskFromWebAPP(data);
            if (SmartTasksVm.SelectedSmartTask != null)
            {
                SmartTasksVm.IsExecutedFromSmartTaskPage = true;
                SmartTasksVm.SetSelectedSmartTaskProperties(SmartTasksVm.SelectedSmartTask);
                await SmartTasksVm.StartSmartTaskAsync();
            }
        }

        protected override async Task<bool> Startup()
        {
            // Never changed, so every run that does not throw returns true.
            bool bSuccess = true;
            Logger?.LogEnter();

            // Activate the Device selection modal dlg (because we haven't set a Printer yet...)
            ActivateModalDlg(ErrorModalDlg.None);
            WaitingForData = true;

            string tessyFallbackAppInstanceId = IXVEVO.DataCollection.DataCollector.Instance.AlpacaId;
            if (string.IsNullOrEmpty(tessyFallbackAppInstanceId) || Guid.Empty.ToString() == tessyFallbackAppInstanceId)
            {

                // The deployed ID is fetched only when the existing ID is empty or the zero
                // GUID. A valid ID is kept.
                tessyFallbackAppInstanceId = await GetAlpacaAppDeployedUuid();
            }
            // An ID that is still empty or the zero GUID after the fetch is logged as an error.
            if (string.IsNullOrEmpty(tessyFallbackAppInstanceId) || Guid.Empty.ToString() == tessyFallbackAppInstanceId)
            {
                // Startup continues anyway and places the id in the address as it is.
                Logger?.LogError("appInstanceId is still null");
            }
            string sIdToken;

            // Builds the query part. The redirect address is escaped with EscapeDataString, while
            // the uuid and model use UrlEncode. Example: redirect "a b", uuid "u1" and model "M 1"
            // give redirectUri=a%20b&deviceUuid=u1&modelName=M+1. Without a selected printer, only
            // redirectUri is included.
            string redir = System.Uri.EscapeDataString(_logonService.AuthService.GetServiceRedirectUrl()) ?? "";
            if ((_deviceManager != null) && (_deviceManager.SelectedItem != null))
            {
                sIdToken = string.Format("redirectUri={0}&deviceUuid={1}&modelName={2}"
                    , redir
                    , WebUtility.UrlEncode(_deviceManager.SelectedItem.Uuid)
                    , WebUtility.UrlEncode(_deviceManager.SelectedItem.ModelName));

            }
            else
            {
                sIdToken = string.Format("redirectUri={0}",redir);
            }

			// Outside production, the ShortcutsUrl developer string is used as is when set,
			// without the token or app instance id. Otherwise, and always in production, the
			// conventions format gets sIdToken as argument 0 and the app instance id as argument
			// 1.
			if (_developerSettings != null && !_developerSettings.IsProduction)
			{
				var customShorcutsUrl = _developerSettings.GetCustomString("ShortcutsUrl");
				JWebPageUri = customShorcutsUrl ?? string.Format(CommonConventionsPerServer.Singleton.SHORTCUTS_MAIN_URL, sIdToken, tessyFallbackAppInstanceId);

			}
			else
			{
				JWebPageUri = string.Format(CommonConventionsPerServer.Singleton.SHORTCUTS_MAIN_URL, sIdToken, tessyFallbackAppInstanceId);

			}
			
			// Logs whichever address was chosen above.
			Logger?.LogInfo(LogLevel.Debug, () => $"Setting JWeb control URI to: {JWebPageUri}");

            await Task.Delay(10); //necessary to allow most recent PropertyChanged to propagate
            WaitingForData = false;
            Logger.LogExit();

            return bSuccess;
        }

        #endregion

    }
}
