/*
 * Shows a web page, with PageID choosing the privacy or notification settings URL. When the view
 * is about to appear, PageID sets the page URL and localized title. Once the view has appeared, a
 * missing internet connection brings up a warning alert whose retry choice re-checks connectivity,
 * and then a JWebView is built over the view bounds and added as a subview. The same web view
 * setup runs again when a segued no-internet modal reports a successful connection. Through the
 * ISmartWebViewHandler callbacks, the controller toggles the window's Home control by URL, sends
 * clicked links to the default browser, and logs navigation failures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_Mac.SmartWebView;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.WebView;
using HPResourceInstance.Abstractions;
using WebKit;

namespace Gotham_Mac.WelcomeContent.Views
{
    [Register("JWebViewController")]
    public class JWebViewController : BaseViewController, ISmartWebViewHandler
    {
        /// <summary>
        /// Static, so the common resource module is looked up once and shared by every instance of
        /// this controller.
        /// </summary>
        static IResourceInstance _resourceInstance;
        public string PageSource { get; set; }
        public string PageID { get; set; }
        /// <summary>
        /// Set only in PrepareForSegue; holds the no-internet modal whose success event rebuilds
        /// the web view.
        /// </summary>
        private NoInternetModalViewController _noInternetVC;
        public JWebViewController(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public JWebViewController(NSCoder coder) : base(coder) { Initialize(); }

        /// <summary>
        /// Loads the JWebView nib from the main bundle rather than coming from a storyboard.
        /// </summary>
        public JWebViewController() : base("JWebView", NSBundle.MainBundle) { Initialize(); }

        /// <summary>
        /// Runs from every constructor; leaves the standard toolbar empty and prepares the
        /// notification toolbar layout.
        /// </summary>
        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.GOTHAM_COMMON);
            }

            ToolbarItems = new List<ToolbarItem>();
            // Nine items: navigation and home on the left, a centered title between two flexible
            // spaces, and fixed spaces padding the right.
            NotificationToolbarItems = new List<ToolbarItem>()
            {
               ToolbarItem.Navigation, ToolbarItem.Home, ToolbarItem.NSToolbarSpaceItem,
               ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.Title, ToolbarItem.NSToolbarFlexibleSpaceItem,
               ToolbarItem.NSToolbarSpaceItem, ToolbarItem.NSToolbarSpaceItem, ToolbarItem.NSToolbarSpaceItem
            };
        }

        public List<ToolbarItem> NotificationToolbarItems;
        private JWebView webView;

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // PageID is compared with the enum names as strings; any other value leaves PageSource
            // and Name as they already were.
            if (PageID == PageId.MODAL_PRIVACY_SETTINGS.ToString())
            {
                PageSource = CommonConventionsPerServer.Singleton.PRIVACY_SETTINGS_URL;
                Name = _resourceInstance.GetString("PrivacySettings");
            }
            else if (PageID == PageId.MODAL_NOTIFICATION_SETTINGS.ToString())
            {   
                PageSource = CommonConventionsPerServer.Singleton.NOTIFICATION_SETTINGS_URL;
                Name = _resourceInstance.GetString("NotificationSettings");
            }

        }


        /// <summary>
        /// async void because AppKit calls this override without awaiting it; the web view is added
        /// only after the no-internet alert flow has finished.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(!_deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable())
            {
                await ShowNoInternet();
            }
            AddSmartWebView();
        }
        private async Task ShowNoInternet()
        {
            // Alert strings come from the Welcome resource module, not the common one cached in
            // _resourceInstance.
            IResourceInstance _moduleEinstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
            string title = _moduleEinstance.GetString("InternetErrorTitle");
            string msg = _moduleEinstance.GetString("InternetDisconnectedWithRetryMsg");
            string retryText = _moduleEinstance.GetString("RetryBtn.Content");
            string cancelTxt = _moduleEinstance.GetString("CancelBtn.Content");
            string changeNetwork = _moduleEinstance.GetString("ChangeNetworkBtn.Content");

            // Button tags 1, 2 and 3 are the values DisplayAlert returns; only 1 and 2 dismiss the
            // alert, while 3 opens the Network pane of System Preferences and keeps the alert on
            // screen.
            AlertArguments arg = new AlertArguments(Gotham_CustomControls.AlertStyle.Warning, title, msg);
            arg.AddButton(Gotham_CustomControls.AlertButtonStyle.Secondary, cancelTxt, 1, shouldDismiss: true);
            arg.AddButton(Gotham_CustomControls.AlertButtonStyle.Primary, retryText, 2, shouldDismiss: true);
            arg.AddButton(Gotham_CustomControls.AlertButtonStyle.Secondary, changeNetwork, 3, shouldDismiss: false, clickAction: (obj) => {
                SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
               });
            var result = await DisplayAlert(arg);
            // A null result or a non-int value falls through without navigating or retrying.
            if (result != null && result.Value is int)
            {
                int buttonResult = result.Value;

                // Retry tests connectivity again and, while still offline, shows the same alert by
                // recursion, so the outer await returns only once the user is connected or picks
                // another button.
                if (buttonResult == 2)
                {
                    System.Console.WriteLine("Try Again!");
                    if (!_deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable())
                    {
                        await ShowNoInternet();
                    }
                }
                else if(buttonResult == 1)
                {
                    // Cancel navigates back to the welcome modal.
                    System.Console.WriteLine("Cancel");
                    this.RaiseNavigationCommandEvent(PageId.MODAL_WELCOME);
                }
            }           
        }

        /// <summary>
        /// Each call runs the cookie banner check for PageSource first, then creates a new JWebView
        /// sized to the current view bounds and adds it on top of any earlier one.
        /// </summary>
        public async Task AddSmartWebView()
        {            
            await Utilities.CheckAndUpdateCookieBanner(PageSource, _sysUtils, _appSettings, _logHelper);

            webView = new JWebView(this.View.Bounds)
            {
                NameTag = "JWebRef",
                PageSource = PageSource
            };

            // Navigation is not limited by the web view's whitelist; user link clicks are still
            // diverted by HandleDecidePolicy.
            webView.EnforceNavigationWhitelist = false;
            webView.NavigationStarted += (sender, args) =>
            {
                _logHelper?.LogEnter("Navigation Started");
                // The message is passed as a delegate, so building the string is left to the
                // logger.
                _logHelper?.LogInfo(LogLevel.DEBUG, ()=> $"{args.Uri}");
                _logHelper?.LogExit("Navigation Started");
            };
            webView.NavigationCompleted += (sender, args) =>
            {
                _logHelper?.LogEnter("Navigation Completed");
                _logHelper?.LogInfo(LogLevel.DEBUG, () => $"{args?.Uri}, Status: {args.ErrorStatus}, Success: {args.IsSuccess}");
                _logHelper?.LogExit("Navigation Completed");
            };
            this.View.AddSubview(webView);
        }

        /// <summary>
        /// The segue destination must be a window controller whose content is a
        /// NoInternetModalViewController; it gets this controller as presenter and the current
        /// window frame.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            var containerVC = segue.DestinationController as NSWindowController;
            _noInternetVC = containerVC.ContentViewController as NoInternetModalViewController;
            _noInternetVC.InternetConnectedSuccessEvent += NoInternetView_InternetConnectedSuccessEvent;
            _noInternetVC.Presentor = this;
            _noInternetVC.WindowFrame = View.Window.Frame;
        }
        /// <summary>
        /// async void event handler; rebuilds the web view once the modal reports that the
        /// connection is back.
        /// </summary>
        private async void NoInternetView_InternetConnectedSuccessEvent(object sender, EventArgs e)
        {
            await AddSmartWebView();
        }
        #region -- ISmartWebViewHandler implementation --

        void ISmartWebViewHandler.HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Defers every authentication challenge to the system's default handling without
            // supplying a credential.
            completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }

        void ISmartWebViewHandler.HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Home is enabled only while the loaded URL contains the data collection notice path;
            // any other page disables it.
            if (webView.Url.ToString().Contains("data-collection-notice"))
            {
                _windowController.EnableHome(true);
            }
            else
            {
                _windowController.EnableHome(false);
            }

            string betaMessage = "FinishNavigation = " + webView.Url?.ToString();
            _logHelper?.LogInfo(LogLevel.DEBUG, betaMessage);
        }

        void ISmartWebViewHandler.HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            // Requests using this custom scheme are cancelled, so the web view never tries to load
            // them.
            if (navigationAction.Request.Url.Scheme == "hpsmart")
            {
                decisionHandler(WKNavigationActionPolicy.Cancel);
                return;
            }

            // User-clicked links open in the default browser via NSWorkspace and are cancelled
            // here; redirects, form posts and other navigation types load in place.
            if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
            {
                NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }

        /// <summary>
        /// Both failure handlers only log the URL and the error description at debug level; they do
        /// not retry or change the UI.
        /// </summary>
        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            string betaMessage = "Failed DataCollection Navigation = " + webView.Url?.ToString() + "\n" + error.Description;
            _logHelper?.LogInfo(LogLevel.DEBUG, betaMessage);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            string betaMessage = "Failed Provisional DataCollection Navigation = " + webView.Url?.ToString() + "\n" + error.Description;
            _logHelper?.LogInfo(LogLevel.DEBUG, betaMessage);
        }

        #endregion
    }
}
