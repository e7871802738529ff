using System;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// View model of the onboarding bootstrap service: the service instance that the service
    /// manager launched shows its own page; this joins the page's events to the set-up flow's
    /// actions: "ShowNoPlan" (a bool), "ShowErrorModal" (its data, with a "reason"),
    /// "ShowBlockingModal" and "GoHome" (each with a jump id), and, when the flow lets the page
    /// choose, "PrinterSelected", answered with the printer of the flow.
    /// </summary>
    public class HpBootstrapVm : HpJWebVmBase
    {
        private readonly ISystemInfo _systemInfo;
        private readonly Action<bool> _showNoPlanAction;
        private readonly Action<string, JObject> _showErrorModalAction;
        private readonly Action<string> _showBlockingModalAction;
        private readonly Action<string> _showGoHomeAction;

        public HpBootstrapVm(ILogHelper logHelper, IDeveloperSettings devSettings, IDeviceManager deviceManager, IAppSettings appSettings, ISystemInfo systemInfo,
            IHPSystemUtilities sysUtils, Action<bool> showNoPlanAction, Action<string, JObject> showErrorModalAction, Action<string> showBlockingModalAction, Action<string> showGoHomeAction)
            : base(PageId.OobeBootstrap, PageId.None, logHelper, deviceManager, null, appSettings, sysUtils)
        {
            _developerSettings = devSettings;
            _systemInfo = systemInfo;
            _showNoPlanAction = showNoPlanAction;
            _showErrorModalAction = showErrorModalAction;
            _showBlockingModalAction = showBlockingModalAction;
            _showGoHomeAction = showGoHomeAction;
        }

        /// <summary>
        /// The launched service instance whose page this view model follows.
        /// </summary>
        public ServiceInstance Service { get; private set; }

        /// <summary>
        /// Follows the events of the service's page and lets the page's plugin calls run; false
        /// when there is no service or plugin manager to join.
        /// </summary>
        public async Task<bool> InitService(ServiceInstance service, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm,
            IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr, bool allowSelectDevForOD)
        {
            Logger?.LogEnter(() => $"service:{service?.ServiceId} pluginMgr:{pluginMgr != null} allowSelectDevForOD:{allowSelectDevForOD}");
            Service = service;
            if (service?.WebView == null || pluginMgr == null)
            {
                Logger?.LogExit("no service page or plugin manager");
                return false;
            }
            await Init(service.WebView as JWebView, shellTitleBar, resourceInstance, deviceVm, developerSettings ?? _developerSettings, pluginMgr);

            var webView = service.WebView;
            pluginMgr.RegisterEventHandler("ShowNoPlan", webView, (wv, args) =>
            {
                bool.TryParse(First(args.Data), out bool noPlan);
                _showNoPlanAction?.Invoke(noPlan);
            });
            pluginMgr.RegisterEventHandler("ShowErrorModal", webView, (wv, args) => _showErrorModalAction?.Invoke(First(args.Data), args.Data));
            pluginMgr.RegisterEventHandler("ShowBlockingModal", webView, (wv, args) => _showBlockingModalAction?.Invoke(First(args.Data)));
            pluginMgr.RegisterEventHandler("GoHome", webView, (wv, args) => _showGoHomeAction?.Invoke(First(args.Data)));
            if (allowSelectDevForOD)
            {
                pluginMgr.RegisterEventHandler("PrinterSelected", webView, (wv, args) =>
                {
                    if (CurrentDevice != null)
                    {
                        pluginMgr.DispatchPrinterSelectedEvent(CurrentDevice, wv);
                    }
                });
            }
            pluginMgr.IsJWebInitializationDone = true;
            Logger?.LogExit();
            return true;
        }

        /// <summary>
        /// The service's page is already loaded in its web view: there is no address to find.
        /// </summary>
        protected override Task<bool> Startup()
        {
            ActivateModalDlg(ErrorModalDlg.None);
            return Task.FromResult(true);
        }

        private static string First(JObject data)
        {
            return data?.First?.First?.ToString();
        }
    }
}
