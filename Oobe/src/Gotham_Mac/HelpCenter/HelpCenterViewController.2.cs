/*
 * Help Center screen that fetches a generated support link and shows it in an embedded web view,
 * or shows a no-internet view when offline. The constructors load the string resources and set the
 * display name. ViewDidLoad raises WaitingForData, resolves services from TheContainer and builds
 * the SupportInfoViewModel. ViewDidAppear then creates the web view, checks connectivity and
 * either performs the no-internet segue or starts LaunchWebViewAsync, which clears WaitingForData
 * when it ends. As ISmartWebViewHandler, the controller receives WebKit callbacks forwarded by
 * SmartNavigationDelegate, where clicked links are opened outside the app or turned into in-app
 * navigation.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac.SmartWebView;
using StandardStyles;
using DryIoc;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.ExtensionsVm.SupportVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using HPResourceInstance.Abstractions;
using Security;
using WebKit;
using CoreGraphics;
using Foundation;
using IXVEVO.Jarvis.SysUtils;

namespace Gotham_Mac.HelpCenter
{
    public partial class HelpCenterViewController : BaseViewController,ISmartWebViewHandler
    {   
        /// <summary>
        /// Built in ViewDidLoad, or in HandleDecidePolicy if still null; it supplies the
        /// connectivity flag, the Help Center link and the support URL.
        /// </summary>
        private SupportInfoViewModel _supportViewModel;
        IDeviceManager deviceManager;
        private IResourceInstance _resourceInstance;
        IShellTitleBar _shellTitleBar;
        private IHttpProvider _httpProvider;
        IConnectionHelper connectionHelper;
        MacShellTitleBar _navService;
        public ILogHelper Logger { get; set; }
        IVirtualAgentVm virtualAgentVm;
        /// <summary>
        /// Toolbar items in display order: the title sits between two flexible spaces, and three
        /// fixed spaces follow.
        /// </summary>
        public System.Collections.Generic.List<ToolbarItem> HelpCenterToolbarItems = new System.Collections.Generic.List<ToolbarItem>
        {
            ToolbarItem.Navigation, ToolbarItem.Home, ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.Title, ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.NSToolbarSpaceItem, ToolbarItem.NSToolbarSpaceItem, ToolbarItem.NSToolbarSpaceItem
        };
        private SmartAppWebView _smartWebView;
        public HelpCenterViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }
        private bool _waitingForData;

        /// <summary>
        /// The manual WillChangeValue/DidChangeValue pair lets key-value observers and bindings on
        /// WaitingForData see each change; it is set true in ViewDidLoad and cleared only on the
        /// offline branch or at the end of LaunchWebViewAsync.
        /// </summary>
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                WillChangeValue("WaitingForData");
                _waitingForData = value;
                DidChangeValue("WaitingForData");
            }
        }
        
        [Export("initWithCoder:")]
        public HelpCenterViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public HelpCenterViewController() : base("HelpCenterView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Called from every constructor; the resource instance is fetched only if not already set,
        /// then used for the controller's localized Name.
        /// </summary>
        void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.EasyStartExtension);
            }
            Name = _resourceInstance.GetString("OnlineProductSupportCmdDisplayNameId4");
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            WaitingForData = true;
            // TheContainer may be null, leaving every service here null; Logger and _deviceManager
            // are updated only when a device manager resolves.
            deviceManager = TheContainer?.Resolve<IDeviceManager>();
            _httpProvider = TheContainer?.Resolve<IHttpProvider>();
            _connectionHelper = TheContainer?.Resolve<IConnectionHelper>();
            virtualAgentVm = TheContainer?.Resolve<IVirtualAgentVm>();
            if (deviceManager != null)
            {
                _deviceManager = deviceManager;
                Logger = deviceManager.Logger;
            }

            _navService = new MacShellTitleBar();

            if (_supportViewModel == null)
            {
                _supportViewModel = new SupportInfoViewModel(
                            _deviceManager,
                            _httpProvider,
                            _appSettings,
                            new IXVEVO.Jarvis.SysUtils.HPLauncher(),
                            Logger, _connectionHelper, _sysUtils)
                {
                    AppSettingsXml = "HPSmartSettings.xml",
                    OptInSettingName = "AppUsageDataOptin"
                };
            }
        }

        /// <summary>
        /// Any exception from link generation or loading is logged at Trace level and swallowed,
        /// and WaitingForData is cleared on both the success and failure paths.
        /// </summary>
        private async Task LaunchWebViewAsync()
        {
            try
            {
                var navigateUri = await _supportViewModel.GenerateHelpCenterLink(new SystemInfo(), virtualAgentVm);

                if (navigateUri != null)
                {
                    // The await may resume off the main thread, and WebKit views are driven from
                    // the main thread, so the load is marshalled back.
                    InvokeOnMainThread(() =>
                    {
                        _smartWebView.LoadRequest(new NSUrlRequest(navigateUri));
                    });
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogInfo(LogLevel.Trace, "LaunchWebViewAsync failed = " + ex.Message);
            }
            WaitingForData = false;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // A new web view is built on each appearance, sized to the current frame. Because no
            // system utilities or app settings are passed, SmartAppWebView.LoadRequest skips its
            // cookie check.
            _smartWebView = new SmartAppWebView(View.Frame, new WKWebViewConfiguration(), null, null, Logger)
            {
                UIDelegate = new SmartWebViewUIDelegate(),
                NavigationDelegate = new SmartNavigationDelegate(this),
                AllowsBackForwardNavigationGestures = false
            };

            View.AddSubview(_smartWebView);
            // The progress indicator is moved into the web view so it sits above the page content.
            _smartWebView.AddSubview(ProgressIndicator);
            ProgressIndicator.AccessibilityFrontmost = true;
            _smartWebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            _smartWebView.TranslatesAutoresizingMaskIntoConstraints = true;

            // Connectivity is read from the view model only after the web view is in place.
            if (!_supportViewModel.IsInternetConnected)
            {
                WaitingForData = false;
                // This identifier must match the string checked in PrepareForSegue.
                PerformSegue("NoInternetSeque", this);
            }
            else
            {
                // Not awaited, so ViewDidAppear returns at once while the link is generated.
                LaunchWebViewAsync().ConfigureAwait(true);
            }
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            // For the no-internet segue, this controller is recorded as presenter, and dismissal
            // through OK sends the user to the Home page.
            if (segue.Identifier == "NoInternetSeque")
            {
                var noInternetController = segue.DestinationController as NoInternetViewController;
                noInternetController.Presentor = this;
                noInternetController.PopUpDismissedEvent += (object ErrorSheet, EventArgs e) =>
                {
                    RaiseNavigationCommandEvent(PageId.Home);
                };
            }
        }

        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Lets WebKit apply its default handling to every authentication challenge; no
            // credential is supplied.
            completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }

        public void HandleFinishNavigation(WKWebView webView, WKNavigation? navigation)
        {
            var msg = "FinishNavigation = " + webView.Url?.ToString();

            Console.WriteLine(msg);
            _logHelper.LogInfo(LogLevel.Trace, msg);
        }

        /// <summary>
        /// Only user-clicked links are intercepted, and every link path ends in Cancel, so the web
        /// view never follows a clicked link itself; other navigation types are allowed.
        /// </summary>
        public void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
            {
                // The launchPSDr action is matched as a substring of the whole URL. If
                // GetOsVersion returns more than 1013 (e.g. 1014), the app navigates to the
                // HP1012Setup page; otherwise (e.g. 1013), the support URL is fetched and opened
                // externally.
                if (navigationAction.Request.Url.ToString().Contains("?Action=launchPSDr"))
                {
                    if (SysUtils.GetOsVersion() > 1013)
                    {
                        var printerinfoArg = new NavigationCommandArgs(PageId.HP1012Setup, true);
                        HandleNavigationCommand(this, printerinfoArg);
                    }
                    else
                    {
                        if (_supportViewModel == null)
                        {
                            _supportViewModel = new SupportInfoViewModel(
                            _deviceManager,
                            _httpProvider,
                            _appSettings,
                            new IXVEVO.Jarvis.SysUtils.HPLauncher(),
                            _logHelper,
                            _connectionHelper, _sysUtils)
                            {
                                AppSettingsXml = "HPSmartSettings.xml",
                                OptInSettingName = "AppUsageDataOptin"
                            };
                        }

                        if (_supportViewModel != null)
                        {
                            // The URL is fetched on a thread-pool task, so decisionHandler below
                            // is called without waiting for it.
                            System.Threading.Tasks.Task.Run(async () =>
                            {
                                string url = await _supportViewModel.GetSupportUrl();
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
                            });
                        }
                    }
                }
                else
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                }
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }

        public void HandleDidFailNavigation(WKWebView webView, WKNavigation? navigation, NSError error)
        {
            var msg = "Failed Navigation = " + webView.Url?.ToString() + "\n" + error.Description;

            Console.WriteLine(msg);
            _logHelper.LogInfo(LogLevel.Trace, msg);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation? navigation, NSError error)
        {
            var msg = "Failed Provisional Navigation = " + webView.Url?.ToString() + "\n" + error.Description;

            Console.WriteLine(msg);
            // For these two NSURLErrorDomain codes an extra marker line is logged before the
            // general failure message.
            if (error.Domain == "NSURLErrorDomain")
            {
                if (error.Code == -1202 || error.Code == -1200)
                {
                    _logHelper.LogInfo(LogLevel.Trace, "NSURLErrorDomain");

                }
            }

            _logHelper.LogInfo(LogLevel.Trace, msg);
        }
    }
}
