/*
 * Hosts a JWebView dashboard page whose view model is chosen by DashType: account dashboard,
 * account notifications or supply notifications. The shared constructor setup reads the jarvis
 * resource strings, sets the toolbar layout, resolves services from the container and wires a
 * title bar whose navigation event returns to Home. The first appearance while the window is not
 * miniaturized adds the web view, then builds the view model and initializes it with that web
 * view, the title bar, the resources and the selected device. View-model property changes are
 * handled on the main thread to log the page URI or show an error modal, and every disappearance
 * raises ReloadBottomTileDashBoardEvent.
 */
using AppKit;
using CoreImage;
using Foundation;
using Gotham_Common;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.WebView;
using System;
using System.Threading.Tasks;


using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.Jarvis.WebViewCore;
using WebKit;

using System.Linq;
using System.Collections.Generic;

using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.SysUtils;
using DryIoc;
using HPResourceInstance.Abstractions;
using HPResourceInstance;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace Gotham_Mac
{
    [Register("DashboardViewController")]
    public class DashboardViewController : BaseViewController
    {
        #region Constructors

        /// <summary>
        /// Starts with an empty delegate, so raising it works even when nothing has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> ReloadBottomTileDashBoardEvent = delegate { };
        /// <summary>
        /// Stays null until InitializeWebView runs for the first time; its concrete type depends on
        /// DashType at that moment.
        /// </summary>
        public HpJWebVmBase _vm;
        private ILogHelper _logger;
        private MacShellTitleBar _shellTitleBar;
        private IDeviceManager _devManager;
        private IResourceInstance _resourceInstance;
        private IDeviceVm _deviceVm;
        private IDeveloperSettings _developerSettings;
        private IHPSystemUtilities _systemUtilities;
        private JWebView webView;
        /// <summary>
        /// Nothing in this class resets it, so an instance creates at most one web view and one
        /// view model.
        /// </summary>
        private bool _appeared;

        /// <summary>
        /// Must be set before the view first appears, because InitializeWebView reads it only once
        /// to pick the view model.
        /// </summary>
        public DashboardType DashType { get; set; }

        // Called when created from unmanaged code
        public DashboardViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DashboardViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public DashboardViewController() : base("DashboardView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.jarvis);
            // The page title comes from the jarvis resource module fetched on the line above.
            Name = _resourceInstance.GetString("AccountNotificationsExtDescriptionId");
            ToolbarItems = new List<ToolbarItem>
            {
                ToolbarItem.Navigation,
                ToolbarItem.Home,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.Title,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
            };

            if (_vm == null)
            {
                _logHelper = TheContainer.Resolve<ILogHelper>();
                _devManager = TheContainer.Resolve<IDeviceManager>();
                _shellTitleBar = new MacShellTitleBar();
                // Every title-bar navigation, whatever its arguments, ends in
                // RaiseNavigationCommandEvent(PageId.Home) in the handler below.
                _shellTitleBar.NavigationEvent += _shellTitleBar_NavigationEvent;
                _shellTitleBar?.SetTitleBarElements(null, PageId.Dashboard);
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.jarvis);
                // The device is captured here, so Init receives the device that was selected when
                // the controller was constructed, not when it appears.
                _deviceVm = SelectedDevice?.Device;
            }
        }

        private void _shellTitleBar_NavigationEvent(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
            RaiseNavigationCommandEvent(PageId.Home);
        }

        #endregion Constructors



        #region Event Viewer logic

        public class ReloadBottomTilesDashBoardArgs : EventArgs
        {
            public ReloadBottomTilesDashBoardArgs()
            {
            }
        }

        /// <summary>
        /// Because the method is async void, AppKit gets control back at the first incomplete await
        /// and web view setup finishes later.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            await InitializeWebView();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Raised on every disappearance, not only the first.
            ReloadBottomTileDashBoardResponse();
        }

        private async Task InitializeWebView()
        {
            // Sets up the web view only once; later appearances reuse it.
            if (!_appeared)
            {
                // If the window was miniaturized, _appeared stays unset, so a later appearance
                // creates the web view.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Set before any await, so a second ViewDidAppear during initialization finds
                    // it true and cannot build a second view model.
                    _appeared = true;
                    // The web view has to exist before Init, which receives the webView field.
                    AddSmartWebView();

                    if (DashType == DashboardType.Accounts)
                    {
                        _vm = new HpAccountDashboardVm(_logHelper, _devSettings, _deviceManager, _appSettings, _sysUtils);
                    }

                    else if (DashType == DashboardType.AccountsNotification)
                    {
                        _vm = new HpAccountNotificationsVm(_logHelper, _devSettings, _deviceManager, _appSettings, _sysUtils);
                    }

                    else if (DashType == DashboardType.Supplies) 
                    {
                        _vm = new HpSupplyNotificationsVm(_logHelper, _devSettings, _deviceManager, _appSettings, _sysUtils);
                    }

                    // Subscribing before Init means property changes raised during initialization
                    // are handled as well.
                    _vm.PropertyChanged += _vm_PropertyChanged;

                    await _vm.Init(webView, _shellTitleBar, _resourceInstance, _deviceVm, _devSettings);
                }
            }
        }

        private void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The name is read here, so the main-thread lambda uses the name from this
            // notification.
            var prop = e.PropertyName;
            $"Property {prop} : ".Log();

            // The logging and DisplayJWebViewError both run on the main thread, whichever thread
            // raised the change.
            InvokeOnMainThread(async () =>
            {
                if (prop == "JWebPageUri")
                {
                    Console.WriteLine(_vm.JWebPageUri);
                    _logger?.LogInfo(LogLevel.Debug, () => $"Dashboard URL = {_vm.JWebPageUri}");
                }
                else if (prop == "ShowErrorModal")
                {
                    // A ShowErrorModal change whose ActiveModalDlg is None shows nothing.
                    if (_vm.ActiveModalDlg != HpJWebVmBase.ErrorModalDlg.None)
                    {
                        await DisplayJWebViewError(_vm, _resourceInstance);
                    }
                }
            });
        }

        #endregion Event Viewer Logic




        #region View Settings

        /// <summary>
        /// With no argument, it creates a JWebView sized to the view's current bounds and tagged
        /// JWebRef; otherwise it uses the given view. Either way the result replaces the webView
        /// field, and each call adds one more subview.
        /// </summary>
        public void AddSmartWebView(JWebView jwebView = null)
        {
            if (jwebView == null)
            {
                webView = new JWebView(View.Bounds) { NameTag = "JWebRef" };
            }
            else
            {
                webView = jwebView;
            }

            View.AddSubview(webView);
        }

        private void OnNavigationCompleted(IJWebView sender, JWebViewNavigationCompletedEventArgs e)
        {
        }

        private void OnNavigationStarted(IJWebView sender, JWebViewNavigationStartedEventArgs e)
        {
        }

        public void ReloadBottomTileDashBoardResponse()
        {
            // The args carry no data, so subscribers learn only that a reload was requested.
            ReloadBottomTileDashBoardEvent?.Invoke(this, new ReloadBottomTilesDashBoardArgs());
        }
        #endregion View Settings
    }
}
