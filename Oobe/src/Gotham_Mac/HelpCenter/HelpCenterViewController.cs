/*
 * Hosts the help center page in a web view. The constructors fetch the resource instance, build
 * the toolbar layout and set the title from a resource string. ViewDidLoad resolves services from
 * the shared container and builds the support view model. ViewDidAppear creates the web view, then
 * either segues to the no-internet sheet or asks the view model for the help center link and loads
 * it. The controller is also the ISmartWebViewHandler for the SmartNavigationDelegate it installs,
 * so WebKit navigation callbacks return here to be logged or sent to the default browser.
 * ViewDidLoad must run before ViewDidAppear, which reads _supportViewModel and Logger.
 */
namespace Gotham_Mac.HelpCenter
{
    using AppKit;
    using CoreGraphics;
    using DryIoc;
    using Foundation;
    using Gotham_Common;
    using Gotham_CustomControls;
    using Gotham_Mac.SmartWebView;
    using IXVEVO.CoreVm;
    using IXVEVO.ExtensionsVm.Abstractions;
    using IXVEVO.ExtensionsVm.SupportVm;
    using IXVEVO.ExtensionViewModels.CommonUi;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.Jarvis.Discovery;
    using IXVEVO.Jarvis.Http;
    using IXVEVO.Jarvis.Logger;
    using IXVEVO.Jarvis.SysUtils;
    using HPResourceInstance.Abstractions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using WebKit;

    [Register("HelpCenterViewController")]
    public class HelpCenterViewController : BaseViewController, ISmartWebViewHandler
    {
        /// <summary>
        /// Created in ViewDidLoad, or in HandleDecidePolicy if still null; provides the
        /// connectivity check, the help center link and the support URL.
        /// </summary>
        private SupportInfoViewModel _supportViewModel;
        /// <summary>
        /// Resolved in ViewDidLoad and, when found, also copied into the shared static
        /// BaseViewController._deviceManager.
        /// </summary>
        private IDeviceManager deviceManager;
        private IResourceInstance _resourceInstance;
        private IShellTitleBar _shellTitleBar;
        private IHttpProvider _httpProvider;
        private IConnectionHelper connectionHelper;
        private MacShellTitleBar _navService;
        /// <summary>
        /// Passed to GenerateHelpCenterLink when the help center URL is built.
        /// </summary>
        private IVirtualAgentVm virtualAgentVm;
        /// <summary>
        /// Toolbar layout for this page, filled in Initialize; the order of the entries is the
        /// order of the items.
        /// </summary>
        public List<ToolbarItem> HelpCenterToolbarItems;
        /// <summary>
        /// Replaced with a new instance on every ViewDidAppear.
        /// </summary>
        private SmartAppWebView _smartWebView;
        /// <summary>
        /// Backing field for WaitingForData, whose setter wraps each change in WillChangeValue and
        /// DidChangeValue so observers bound to the exported key are notified.
        /// </summary>
        private bool _waitingForData;

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpCenterViewController"/> class
        /// </summary>
        /// <param name="handle">Instance handle</param>
        public HelpCenterViewController(IntPtr handle) : base(handle)
        {
            // Every constructor calls Initialize, so the resource instance, toolbar and title are
            // set whether the controller comes from a handle, a coder or the nib.
            this.Initialize();
        }

        /// <summary>
        /// Gets or sets  the logging class.
        /// </summary>
        public ILogHelper Logger { get; set; }

        /// <summary>
        /// Gets or sets the popup progress spinner to spinner while webpage is populating
        /// </summary>
        [Export("WaitingForData")]
        public bool WaitingForData { get => _waitingForData; set { WillChangeValue("WaitingForData"); this._waitingForData = value; DidChangeValue("WaitingForData"); } }


        /// <summary>
        /// Initializes a new instance of the <see cref="HelpCenterViewController"/> class using a coder.
        /// </summary>
        /// <param name="coder">Coder for object parameters</param>
        [Export("initWithCoder:")]

        public HelpCenterViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpCenterViewController"/> class.
        /// </summary>
        public HelpCenterViewController() : base("HelpCenterView", NSBundle.MainBundle)
        {
            // Loads the HelpCenterView nib from the main bundle.
            this.Initialize();
        }

        /// <summary>
        /// Initialize variables
        /// </summary>
        private void Initialize()
        {
            // The resource instance is fetched only once; a later call keeps the existing one.
            if (_resourceInstance == null)
            {
                this._resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Instance);
            }

            // Navigation and Home come first, the title sits between two flexible spaces, and
            // three fixed spaces follow on the right.
            this.HelpCenterToolbarItems = new List<ToolbarItem>
            {
                ToolbarItem.Navigation,
                ToolbarItem.Home,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.Title,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem
            };
            // The page name is the resource string for this key.
            this.Name = this._resourceInstance.GetString("OnlineProductSupportCmdDisplayNameId4");
        }
        /// <summary>
        /// ViewDidLoad called when view is loaded
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The spinner flag is raised before any lookup; it is cleared later by
            // LaunchWebViewAsync or by the offline branch of ViewDidAppear.
            this.WaitingForData = true;
            // With no container set, the ?. leaves all four lookups null instead of throwing.
            this.deviceManager = BaseViewController.TheContainer?.Resolve<IDeviceManager>();
            this._httpProvider = BaseViewController.TheContainer?.Resolve<IHttpProvider>();
            // Stored in the shared static field, so the lookup is visible to other
            // BaseViewController instances as well.
            BaseViewController._connectionHelper = BaseViewController.TheContainer?.Resolve<IConnectionHelper>();
            this.virtualAgentVm = BaseViewController.TheContainer?.Resolve<IVirtualAgentVm>();

            // Logger and the static device manager are set only when a device manager was
            // resolved; otherwise Logger stays null and is passed on as null to the view model and
            // the web view.
            if (this.deviceManager != null)
            {
                BaseViewController._deviceManager = this.deviceManager;
                this.Logger = this.deviceManager.Logger;
            }

            _navService = new MacShellTitleBar();

            // Built once per controller; a repeated ViewDidLoad keeps the earlier model.
            if (_supportViewModel == null)
            {
                // Settings, connection helper and system utilities come from the static
                // BaseViewController fields; the initializer adds the settings file name and the
                // opt-in setting key.
                _supportViewModel = new SupportInfoViewModel(deviceManager: BaseViewController._deviceManager, httpProvider: this._httpProvider, appSettings: BaseViewController._appSettings, launcher: new HPLauncher(), logHelper: Logger, connectionHelper: BaseViewController._connectionHelper, sysUtils: BaseViewController._sysUtils)
                {
                    AppSettingsXml = "HPSmartSettings.xml",
                    OptInSettingName = "AppUsageDataOptin"
                };
            }
        }

        /// <summary>
        /// Awaits the help center link from the view model, and if it is not null loads it on the
        /// main thread. The spinner flag is cleared whether or not a link was returned.
        /// </summary>
        private async Task LaunchWebViewAsync()
        {
            // HelpCenter url.
            var url = await _supportViewModel.GenerateHelpCenterLink(new SystemInfo(), this.virtualAgentVm);
            var navigateUri = url;
            if (navigateUri != null)
            {
                //updates the WebView messages on main thread.
                InvokeOnMainThread(() =>
                {
                    // Because the web view was built with null system utilities and settings,
                    // SmartAppWebView.LoadRequest skips its cookie check here and only logs the
                    // URL.
                    this._smartWebView.LoadRequest(new NSUrlRequest(navigateUri));
                });
            }
            this.WaitingForData = false;
        }
        /// <summary>
        /// ViewDidAppear called when view is loaded
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Sized to the controller's current frame, with only the logger injected; the system
            // utilities and settings arguments are null.
            this._smartWebView = new SmartAppWebView(this.View.Frame, new WKWebViewConfiguration(), null, null, this.Logger);
            this._smartWebView.UIDelegate = new SmartWebViewUIDelegate();
            // Passing this routes WebKit navigation callbacks to the Handle methods below.
            this._smartWebView.NavigationDelegate = new SmartNavigationDelegate(this);
            this._smartWebView.AllowsBackForwardNavigationGestures = false;
            this.View.AddSubview(this._smartWebView);

            // The progress indicator is added to the web view so it is drawn on top of the page.
            this._smartWebView.AddSubview(this.ProgressIndicator);
            this.ProgressIndicator.AccessibilityFrontmost = true;
            // Height and width autoresizing, turned into constraints, keeps the web view filling
            // the controller's view as the window resizes.
            this._smartWebView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            this._smartWebView.TranslatesAutoresizingMaskIntoConstraints = true;

            // Connectivity is checked before any link is requested; when offline the spinner is
            // cleared and the no-internet sheet is shown through the segue set up in
            // PrepareForSegue.
            if (!this._supportViewModel.IsInternetConnected)
            {
                this.WaitingForData = false;
                PerformSegue("NoInternetSeque", this);
            }
            else
            {
                // The task is discarded, so ViewDidAppear returns at once and the page loads when
                // the link arrives.
                _ = LaunchWebViewAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Override the PrepareForSegue method to capture the values passed to the Add printer view
        /// as we set the navigation toolbar data for that View when the back button clicked
        /// </summary>
        /// <param name="segue">segue object</param>
        /// <param name="sender">Sender object</param>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            // The identifier must match the string used in ViewDidAppear exactly, spelling
            // included.
            if (segue.Identifier == "NoInternetSeque")
            {
                NoInternetViewController ErrorSheet = segue.DestinationController as NoInternetViewController;
                // Hands the sheet a reference to this controller, which it stores in Presentor.
                ErrorSheet.Presentor = this;
                // When the user confirms the sheet with OK, the app navigates to the ChooseOption
                // page.
                ErrorSheet.PopUpDismissedEvent += (ErrorSheet, e) =>
                {
                    RaiseNavigationCommandEvent(PageId.ChooseOption);
                };
            }
        }

        /// <summary>
        /// Handle SSL/TLS authentication challenges.
        /// </summary>
        /// <param name="webView"> WKWebView object</param>
        /// <param name="challenge">authentication challenge</param>
        /// <param name="completionHandler">returns the callback</param>
        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
        }

        /// <summary>
        /// Finish navigate request.
        /// </summary>
        /// <param name="webView">WKWebView object</param>
        /// <param name="navigation">WKNavigation object</param>
        public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Written to the console and, at Event level, to the shared static log helper rather
            // than to the Logger property.
            var message = $"FinishNavigation = {webView.Url}";
            Console.WriteLine(message);
            BaseViewController._logHelper.LogInfo(LogLevel.Event, message);
        }

        /// <summary>
        /// Decides navigate request.
        /// </summary>
        /// <param name="webView">WKWebView object</param>
        /// <param name="navigationAction">WKNavigationAction object</param>
        /// <param name="decisionHandler">WKNavigationActionPolicy object</param>
        public void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            // Only user-clicked links are intercepted; every other navigation type, such as the
            // initial LoadRequest, is allowed to proceed in the web view.
            if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
            {
                // A clicked URL containing this query opens the printer list page when
                // GetOsVersion returns more than 1013, and otherwise opens the support URL in the
                // browser; any other clicked link opens in the default browser.
                if (navigationAction.Request.Url.ToString().Contains("?Action=launchPSDr"))
                {
                    if (SysUtils.GetOsVersion() > 1013)
                    {
                        HandleNavigationCommand(this, new NavigationCommandArgs(PageId.PrinterList, true));
                    }
                    else
                    {
                        // Rebuilt here with the static log helper when missing, so this path has a
                        // model even if ViewDidLoad has not created one.
                        if(this._supportViewModel == null)
                        {
                            _supportViewModel = new SupportInfoViewModel(deviceManager: BaseViewController._deviceManager, httpProvider: this._httpProvider, appSettings: BaseViewController._appSettings, launcher: new HPLauncher(), logHelper: BaseViewController._logHelper, connectionHelper: BaseViewController._connectionHelper, sysUtils: BaseViewController._sysUtils)
                            {
                                AppSettingsXml = "HPSmartSettings.xml",
                                OptInSettingName = "AppUsageDataOptin"
                            };
                        }
                        if (this._supportViewModel != null)
                        {
                            // The support URL is fetched and opened on a thread-pool task; the
                            // decision handler below is called without waiting for it.
                            Task.Run(async () =>
                            {
                                var link = await _supportViewModel.GetSupportUrl();
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(link));
                            });
                        }
                    }
                }
                else
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                }
                // Cancel is sent for every clicked link, including the launch link, so the web
                // view itself never follows it.
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }

        /// <summary>
        /// Handle navigation errors.
        /// </summary>
        /// <param name="webView">WKWebView object</param>
        /// <param name="navigation">WKNavigation object</param>
        /// <param name="error">NSError object</param>
        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            var message = $"Failed Navigation = {webView.Url}\n{error.Description}";
            Console.WriteLine(message);
            BaseViewController._logHelper.LogInfo(LogLevel.Event, message);
        }

        /// <summary>
        /// Handle errors in the navigation request.
        /// </summary>
        /// <param name="webView">WKWebView object</param>
        /// <param name="navigation">WKNavigation object</param>
        /// <param name="error">NSError object</param>
        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            var message = $"Failed Provisional Navigation = {webView.Url}\n{error.Description}";
            Console.WriteLine(message);
            // For these two NSURLErrorDomain codes an extra Event entry holding only the domain
            // name is logged before the full message.
            if (error.Domain == "NSURLErrorDomain")
            {
                if (error.Code == -1202 || error.Code == -1200)
                {
                    BaseViewController._logHelper.LogInfo(LogLevel.Event, "NSURLErrorDomain");
                }
            }
            BaseViewController._logHelper.LogInfo(LogLevel.Event, message);
        }

        /// <summary>
        /// Connected from the storyboard; ViewDidAppear moves it into the web view.
        /// </summary>
        [Outlet]
        private ProgressIndicator ProgressIndicator { get; set; }

        [Outlet]
        private WebView web { get; set; }

        [Outlet]
        private WKWebView webview { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and then nulls it, so a second call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.Dispose();
                ProgressIndicator = null;
            }

            if (web != null)
            {
                web.Dispose();
                web = null;
            }

            if (webview != null)
            {
                webview.Dispose();
                webview = null;
            }
        }
    }
}
