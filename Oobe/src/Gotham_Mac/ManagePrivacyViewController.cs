using System;
using System.ComponentModel;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using ObjCRuntime;
using WebKit;
using Gotham_Common;
using Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Gotham_Mac.SmartWebView;
using Gotham_CustomControls;
using HPResourceInstance.Abstractions;
using DryIoc;

namespace Gotham_Mac
{
    [Register("ManagePrivacyViewController")]
    public partial class ManagePrivacyViewController : BaseViewController, ISmartWebViewHandler
    {
        /// <summary>
        /// Localized strings come from the Welcome resource module, loaded once in Initialize.
        /// </summary>
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Created in ViewDidAppear, so it is null until the view first appears; LaunchWebViewAsync
        /// loads into it.
        /// </summary>
        private SmartAppWebView _smartWebView;
        /// <summary>
        /// Created in ViewDidAppear; it is used by the property-change handler and by
        /// HandleDecidePolicy.
        /// </summary>
        private AgreementsPageViewModel _agreementsVm;
        private List<ToolbarItem> _navToolbarItems;

        private bool _waitingForData;
        /// <summary>
        /// Chooses which content ViewDidAppear requests, so it must be set before the view appears.
        /// </summary>
        public PageId PageContext;

        #region Public properties
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                // The Will/DidChangeValue pair around the assignment lets Cocoa key-value
                // observers of the exported WaitingForData key see each change.
                WillChangeValue("WaitingForData");
                _waitingForData = value;
                DidChangeValue("WaitingForData");
            }
        }
        #endregion


        #region Constructors

        // Called when created from unmanaged code
        public ManagePrivacyViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ManagePrivacyViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ManagePrivacyViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Each constructor calls Initialize, and this guard loads the resource module only
            // when none is set yet.
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
            }

            ToolbarItems = new List<ToolbarItem>();
            _navToolbarItems = new List<ToolbarItem> { ToolbarItem.Navigation, ToolbarItem.NSToolbarFlexibleSpaceItem };
            // Name is the localized PrivacySettings string, so it is available as soon as any
            // constructor has run.
            Name = _resourceInstance.GetString("PrivacySettings");
        }       

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The flag stays true until LaunchWebViewAsync queues the first page load.
            WaitingForData = true;
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // The title bar is passed to the view model below, so its event handlers are attached
            // before InitializeSettings runs.
            MacShellTitleBar titlebar = new MacShellTitleBar();
            // A title bar request for the PrinterControl page is forwarded and one for home (the
            // view model's GoHome after the form) goes home; other pages are ignored here.
            titlebar.NavigationEvent += (object sender, MacShellTitleBar.NavigationEventArgs e) =>
            {
                if (e.Page == PageId.PrinterControl)
                {
                    RaiseNavigationCommandEvent(PageId.PrinterControl);
                }
                else if (e.Page == PageId.ManagePrintersHome)
                {
                    RaiseNavigationCommandEvent(PageId.Home);
                }
            };

            // A back request from the title bar becomes the same Back sub-view command that the
            // no-internet alert's Back button sends.
            titlebar.NavigationBackEvent += (object sender, EventArgs args) =>
            {
                RaiseSubViewCommandEvent(SubViewCommand.Back, null);
            };

            // The web view starts at the current view frame; the autoresizing mask set below keeps
            // it filling the view when the view resizes.
            _smartWebView = new SmartAppWebView(View.Frame, new WebKit.WKWebViewConfiguration(), null, null, _logHelper);
            _smartWebView.UIDelegate = new SmartWebViewUIDelegate();
            // This controller is passed as the handler for navigation callbacks, which is why it
            // implements ISmartWebViewHandler.
            _smartWebView.NavigationDelegate = new SmartNavigationDelegate(this);
            _smartWebView.AllowsBackForwardNavigationGestures = false;
            View.AddSubview(_smartWebView);
            // Adding the progress indicator to the web view places it above the page content.
            _smartWebView.AddSubview(ProgressCtrl);
            ProgressCtrl.AccessibilityFrontmost = true;

            _smartWebView.AutoresizingMask = AppKit.NSViewResizingMask.WidthSizable | AppKit.NSViewResizingMask.HeightSizable;
            _smartWebView.TranslatesAutoresizingMaskIntoConstraints = true;

            // The HTTP provider is resolved from the container when one exists; otherwise null is
            // passed.
            _agreementsVm = new AgreementsPageViewModel(_systemInfo, TheContainer?.Resolve<IXVEVO.Jarvis.Http.IHttpProvider>(), _appSettings, _deviceManager, _logHelper);
            // The handler is subscribed before initialization so that URL and no-internet changes
            // raised during it are not missed.
            _agreementsVm.PropertyChanged += AgreementsVm_PropertyChanged;

            // The awaits fix the order: settings load first, then StartTime is copied from the
            // shared start time, then the agreement content is requested.
            await _agreementsVm.InitializeSettings(_appVersionCurrent, _appSettings, "HPSmartSettings.xml", ContentType.WelcomeContent, UserType.Unknown, titlebar, _connectionHelper);
            _agreementsVm.StartTime = BaseViewController._start;
            // PCWelcomeUpdateAgreements requests WelcomeUpdateAgreements content; every other
            // PageContext requests WelcomeUpdatePrivacy.
            await _agreementsVm.InitializeAgreementsSettings(PageContext == PageId.PCWelcomeUpdateAgreements ? ContentType.WelcomeUpdateAgreements : ContentType.WelcomeUpdatePrivacy);
        }
        private async void AgreementsVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the three property names below are handled; any other change is ignored.
            switch (e.PropertyName)
            {
                case "ManagePrivacyUrl":
                    if (!string.IsNullOrEmpty(_agreementsVm.ManagePrivacyUrl))
                    {
                        // The app name is appended with '&', so a URL such as '.../manage?lang=en'
                        // becomes '.../manage?lang=en&appName=easyStartPro'.
                        LaunchWebViewAsync(_agreementsVm.ManagePrivacyUrl + "&appName=easyStartPro");
                    }
                    break;
                case "PrinterPrivacyUrl":
                    if (!string.IsNullOrEmpty(_agreementsVm.PrinterPrivacyUrl))
                    {
                        LaunchWebViewAsync(_agreementsVm.PrinterPrivacyUrl);
                    }
                    break;
                case "ShowNoInternetConnectionModal":
                    {
                        // Only a change to true shows the alert; a change back to false does
                        // nothing.
                        if (_agreementsVm.ShowNoInternetConnectionModal)
                        {
                            var content = _resourceInstance.GetString("ErrorInternetDesc.Text") + 
                                    Environment.NewLine + Environment.NewLine + 
                                    _resourceInstance.GetString("ErrorInternetDesc2.Text");
                            AlertArguments alertData = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("ErrorInternetTitle.Text"), content);
                            alertData.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1, true, true);
                            alertData.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("Back"), 2, true, true);
                            // The alert returns the id of the pressed button: 1 for Continue, 2
                            // for Back.
                            var returnVal = (await DisplayAlert(alertData)).Value;
                            // Any result other than 1 takes the back path.
                            if (returnVal == 1)
                            {
                                await _agreementsVm.NoInternetContinueButtonHandler();
                            }
                            else
                            {
                                RaiseSubViewCommandEvent(SubViewCommand.Back, null);
                            }
                        }
                        break;
                    }
            }
        }

        private void LaunchWebViewAsync(string url)
        {
            var navigateUri = new Uri(url);
            if (navigateUri != null)
            {
                // The load is sent to the main thread because WebKit views are used there, while
                // this method can be reached from an async continuation.
                InvokeOnMainThread(() =>
                {
                    _smartWebView.LoadRequest(new NSUrlRequest(navigateUri));
                });
            }

            // The waiting flag is cleared as soon as the load is queued, not when the page
            // finishes.
            WaitingForData = false;
        }

        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Every authentication challenge gets the system's default handling, and no credential
            // is supplied.
            completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }

        public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            var ErrorMsg = $"FinishNavigation = {webView.Url?.ToString()}";
            Console.WriteLine(ErrorMsg);
            _logHelper.LogInfo(LogLevel.Debug, ErrorMsg);
        }

        public void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            if (navigationAction.Request.Url.AbsoluteString.StartsWith("hpsmart://back") ||
                navigationAction.Request.Url.AbsoluteString.StartsWith("hpsmart://continue"))
            {
                _agreementsVm.HandleCallback(new Uri(navigationAction.Request.Url.AbsoluteString)).ConfigureAwait(false);
                decisionHandler.Invoke(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                // All other URLs load normally.
                decisionHandler.Invoke(WKNavigationActionPolicy.Allow);
            }
        }

        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            var errorMsg = $"Failed Navigation = {webView.Url?.ToString()}\n{error.Description}";
            Console.WriteLine(errorMsg);
            _logHelper.LogError(errorMsg);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            const int NSURLErrorSecureConnectionFailed = -1200; // secure connection could not be established
            const int NSURLErrorServerCertificateUntrusted = -1202; // server certificate is not trusted

            var errorMsg = $"Failed Provisional Navigation = {webView.Url?.ToString()}\n{error.Description}";

            Console.WriteLine(errorMsg);
            // Certificate and secure-connection failures in NSURLErrorDomain get an extra debug
            // entry; every provisional failure is then logged as an error.
            if (error.Domain == "NSURLErrorDomain")
            {
                if (error.Code == NSURLErrorServerCertificateUntrusted || error.Code == NSURLErrorSecureConnectionFailed)
                {
                    _logHelper.LogInfo(LogLevel.Debug, "NSURLErrorDomain");
                }
            }
            _logHelper.LogError(errorMsg);
        }
    }
}
