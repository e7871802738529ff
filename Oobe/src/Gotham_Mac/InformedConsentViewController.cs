/*
 * Runs a tabbed onboarding screen that starts on a waiting tab and then moves to a remote
 * data-collection web page, a local welcome tab or the shell's Home page. When the view appears it
 * checks for internet; if there is none it presents a no-internet modal through a segue, and that
 * modal's success event re-enters the same setup. InitView runs once, guarded by _appeared,
 * building every tab's contents before creating the agreements view model, whose title-bar
 * navigation events choose the next tab or page. View-model property changes raise error alerts,
 * and the data-collection web view reports navigation back through the ISmartWebViewHandler
 * methods. Tab indexes come from the TAB enum, so its values must match the order of TabView's
 * items.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using DryIoc;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac.SmartWebView;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using StandardStyles;
using WebKit;

namespace Gotham_Mac
{
	[Register("InformedConsentViewController")]
	public partial class InformedConsentViewController : BaseViewController, ISmartWebViewHandler
	{
		/// <summary>
		/// Set on the first InitView run so later ViewDidAppear calls or repeated no-internet
		/// success events do not rebuild the web view or add handlers again.
		/// </summary>
		private bool _appeared;
		/// <summary>
		/// Created in InitializeTabViews and placed in the DataCollection tab; loaded by the title
		/// bar's Welcome branch and reloaded by HomeButtonHandled.
		/// </summary>
		private SmartAppWebView _dataCollectionWebView;
        /// <summary>
        /// Welcome-module strings, loaded in ViewDidLoad; InitializeTabViews and the alerts read
        /// it, so it must be set before InitView runs.
        /// </summary>
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// OobeSetup-module strings, loaded in Initialize and read only for the Seahawk tab body.
        /// </summary>
        private IResourceInstance _oobeSetupResourceInstance;
        /// <summary>
        /// Created once in InitView; VM_PropertyChanged returns early while it is still null.
        /// </summary>
        private AgreementsPageViewModel _viewModel;
        /// <summary>
        /// Held with _noInternetWC, both set in PrepareForSegue, so the success handler can dismiss
        /// the modal.
        /// </summary>
        private NoInternetModalViewController _noInternetVC;
        private NSWindowController _noInternetWC;
        private string _welcomeUrl;

		/// <summary>
		/// Every constructor calls Initialize, so the toolbar and OobeSetup strings are set
		/// whichever way the controller is created.
		/// </summary>
		public InformedConsentViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public InformedConsentViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		public InformedConsentViewController() : base("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		private void Initialize()
		{
			Name = IXVEVO.Jarvis.SysUtils.SystemInfoStatic.GetAppName();
			// Centers the title between two flexible spaces.
			ToolbarItems = new System.Collections.Generic.List<ToolbarItem>
			{
                ToolbarItem.NSToolbarFlexibleSpaceItem,
				ToolbarItem.Title,
				ToolbarItem.NSToolbarFlexibleSpaceItem
			};

            if (_oobeSetupResourceInstance == null)
            {
                _oobeSetupResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            }
		}

        /// <summary>
        /// Loads the Welcome strings, then paints the root view, the tab view and each tab's view
        /// white, giving tab views a corner radius of 8.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
            }

            // WantsLayer is set first because an NSView's Layer is null until layer backing is
            // turned on.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            TabView.WantsLayer = true;
            TabView.Layer.BackgroundColor = NSColor.White.CGColor;
            // Tabs are switched only from code through SelectAt, so the tab view draws no border.
            TabView.BorderType = NSTabViewBorderType.None;

            foreach (NSTabViewItem view in TabView.Items)
            {
                var subview = view.View;
                subview.WantsLayer = true;
                subview.Layer.BackgroundColor = NSColor.White.CGColor;
                subview.Layer.CornerRadius = 8;
            }
        }

        /// <summary>
        /// Without internet it only shows the modal; setup resumes from
        /// NoInternetView_InternetConnectedSuccessEvent once the modal reports a connection.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Make sure we have internet connection
            if (!_deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable(""))
            {
                PerformSegue("NoInternetSegue", this);
            }
            else
                await InitView();
        }
        
        /// <summary>
        /// Wires the no-internet modal: the destination is expected to be a window controller
        /// hosting a NoInternetModalViewController, which receives this controller as presenter and
        /// the current window frame.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            _noInternetWC = segue.DestinationController as NSWindowController;
            _noInternetVC = _noInternetWC.ContentViewController as NoInternetModalViewController;
            _noInternetVC.InternetConnectedSuccessEvent += NoInternetView_InternetConnectedSuccessEvent;
            _noInternetVC.Presentor = this;
            _noInternetVC.WindowFrame = View.Window.Frame;
        }
        
        /// <summary>
        /// Dismisses the modal, then runs InitView; the _appeared guard makes a second event do
        /// nothing beyond the dismissal.
        /// </summary>
        private async void NoInternetView_InternetConnectedSuccessEvent(object sender, EventArgs e)
        {
            _noInternetWC?.DismissController(_noInternetVC);
            await InitView();
        }

        /// <summary>
        /// Marks the screen as set up, shows the waiting tab, builds the tabs, creates the view
        /// model once, loads agreement settings, then asks the view model whether welcome content
        /// will show and goes Home when it will not.
        /// </summary>
        private async Task InitView()
        {
            if (_appeared) return;

            _appeared = true;
            // The waiting tab stays visible through the awaited setup steps below until another
            // handler selects a tab.
            TabView.SelectAt((int)TAB.WaitingForData);

            string _appVersion = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();

            ContentType _contentType = ContentType.Json;
            
            // AppUpgrade switches InitializeTabViews to the update title with fonts two points
            // smaller.
            UserType userType = BaseViewController.InUpgradeFlow ? UserType.AppUpgrade : UserType.FreshInstall;

            await InitializeTabViews(_contentType, userType);

            if (_viewModel == null)
            {
                _viewModel = new AgreementsPageViewModel(
                        TheContainer.Resolve<ISystemInfo>(),
                        TheContainer?.Resolve<IHttpProvider>(),
                        _appSettings,
                        _deviceManager,
                        _deviceManager?.Logger
                    );

                // Subscribed before InitializeSettings so modal flags raised during settings
                // loading already reach VM_PropertyChanged.
                _viewModel.PropertyChanged += VM_PropertyChanged;

                MacShellTitleBar titleBar = new MacShellTitleBar();
                // Maps each requested page id to an action; ids not matched below are ignored.
                titleBar.NavigationEvent += async (sender, e) =>
                {
                    // Devices are reloaded before leaving so the printer picker opens with the
                    // current list.
                    if (e.Page == PageId.Supplies)
                    {
                        await _deviceManager.LoadApplicationDevicesAsync();
                        BaseViewController.InWelcomeContent = false;
                        RaiseNavigationCommandEvent(PageId.PrinterPicker, new NavigationCommandArgs(PageId.PrinterPicker));
                    }
                    else if (e.Page == PageId.Welcome)
                    {
                        // While the unrecoverable-error flag is set the request is dropped;
                        // otherwise the DataCollection tab is used only when online and a welcome
                        // URL was returned, and an empty URL or no internet falls back to the
                        // Seahawk tab.
                        if (!_viewModel.ShowUnrecoverableErrorModal)
                        {
                            if (_connectionHelper.IsInternetAvailable(""))
                            {
                                await _viewModel.LoadWelcomePageURL();

                                if (!string.IsNullOrEmpty(_viewModel.WelcomePageUrl))
                                {
                                    // The '&' joins the appName parameter onto the URL's existing
                                    // query, so a URL ending in ?lang=en becomes
                                    // ?lang=en&appName=... before loading.
                                    _welcomeUrl = _viewModel.WelcomePageUrl + "&appName=easyStartPro";
                                    _dataCollectionWebView.LoadRequest(new NSUrlRequest(new System.Uri(_welcomeUrl)));
                                    _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, () => "Navigating to " + _welcomeUrl);
                                    TabView.SelectAt((int)TAB.DataCollection);
                                }
                                else
                                {
                                    _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, () => "Navigating to (WelcomeUrl empty) " + TAB.Seahawk.ToString());
                                    TabView.SelectAt((int)TAB.Seahawk);
                                }
                            }
                            else
                            {
                                _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, () => "Navigating to (Internet unavailable)" + TAB.Seahawk.ToString());
                                TabView.SelectAt((int)TAB.Seahawk);
                            }
                        }
                        else
                        {
                            _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, "Ignoring request to navigate to Welcome because ShowUnrecoverableErrorModal was true.");
                        }
                    }
                    else if (e.Page == PageId.MainShell)
                    {
                        BaseViewController.InWelcomeContent = false;
                        RaiseNavigationCommandEvent(PageId.Home, new NavigationCommandArgs(PageId.Home));
                    }
                    else if (e.Page == PageId.OobeInitialize && e.Param is OobeExtCommandEventArgs onboarding)
                    {
                        BaseViewController.InWelcomeContent = false;
                        RaiseNavigationCommandEvent(PageId.Discovery, new NavigationCommandArgs(PageId.Discovery, false,
                            new global::Oobe.OOBE_LAUNCH_ARGS((OobeLaunchFrom)Enum.Parse(typeof(OobeLaunchFrom), onboarding.LaunchFrom), onboarding)));
                    }
                };

                await _viewModel.InitializeSettings(_appVersion, _appSettings, "HPSmartSettings.xml", _contentType, userType, titleBar, _connectionHelper);


                // Hands the shared start timestamp to the view model after its settings are
                // loaded.
                _viewModel.StartTime = BaseViewController._start;
            }

            await _viewModel.InitializeAgreementsSettings(_contentType);

            var showWelcomeContent = false;
            // showWelcomeContent is always false here. When ShowWelcomeContent returns false and
            // no unrecoverable error is showing, the screen leaves straight for Home; when it
            // returns true the waiting tab stays until a navigation event selects another.
            if (!await _viewModel.ShowWelcomeContent(InUpgradeFlow, showWelcomeContent, BaseViewController._appVersionAtStartup, false, null) && !_viewModel.ShowUnrecoverableErrorModal)
            {
                _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, "Not going to show anything so navigate to main");
                BaseViewController.InWelcomeContent = false;
                RaiseNavigationCommandEvent(PageId.Home, new NavigationCommandArgs(PageId.Home));
            }
        }

		/// <summary>
		/// Reacts to only the two modal flags, and only when they become true;
		/// IsAppUsageDataOptedIn changes are ignored.
		/// </summary>
		private async void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (_viewModel == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
                case nameof(_viewModel.ShowNoInternetConnectionModal):
                    if (_viewModel.ShowNoInternetConnectionModal)
                    {
                        // Two description strings separated by one blank line, since two newlines
                        // are inserted.
                        var message = _resourceInstance.GetString("ErrorInternetDesc.Text") + System.Environment.NewLine + System.Environment.NewLine +
                                    _resourceInstance.GetString("ErrorInternetDesc2.Text");
                        var args = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("ErrorInternetTitle.Text"), message, null);
                        args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1);
                        args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("Back"), 2);

                        var alertResult = await DisplayAlert(args);
                        // Buttons carry values 1 for Continue and 2 for Back; any result other
                        // than 1 goes Back.
                        if (alertResult.Value == 1)
                        {
                            await _viewModel.ContinueButtonHandler();
                        }
                        else
                        {
                            RaiseSubViewCommandEvent(SubViewCommand.Back);
                        }
                    }
                    break;

				case nameof(_viewModel.ShowUnrecoverableErrorModal):
                    if (_viewModel.ShowUnrecoverableErrorModal)
                    {

                        // Both placeholders of the format string receive the app name.
                        var message = string.Format(_resourceInstance.GetString("UnrecoverableDescFormat.Text"), BaseViewController.AppName, BaseViewController.AppName);
                        var args = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("UnrecoverableTitle.Text"), message, null);
                        args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Retry.Content"), 1);

                        // The alert has only the Retry button, so its result is ignored and
                        // ContinueButtonHandler runs once the alert closes.
                        await DisplayAlert(args);
                        await _viewModel.ContinueButtonHandler();
                    }
					break;
                case nameof(_viewModel.IsAppUsageDataOptedIn):
                    break;
			}
		}

        public override bool HomeButtonHandled()
        {
            // If we're currently on the data collection webview, the URL might have changed
            // (User may have navigated within that webpage), so we'll just reload it from
            // scratch.
            if (TabView.Selected == TabView.Items[(int)TAB.DataCollection] &&
                _dataCollectionWebView.Url.ToString() != _viewModel.WelcomePageUrl)
            {
                _dataCollectionWebView.LoadRequest(new NSUrlRequest(new System.Uri(_viewModel.WelcomePageUrl + "&appName=easyStartPro")));
            }

            // Always reports the Home button as handled, whether or not a reload happened.
            return true;
        }

        public override async Task<bool> AllowNavigationHome()
        {
            // Nothing is awaited for real; navigation Home is always permitted.
            await Task.Delay(0);
            return true;
        }

        /// <summary>
        /// isConsent true hides the Consent continue button and spins ConsentProgress, false hides
        /// the Pepto button stack and spins PeptoProgress; both then flag first launch, record the
        /// FirstAppLaunchComplete visit and return true.
        /// </summary>
        private async Task<bool> SaveAndContinue(bool isConsent)
        {
            if (isConsent)
            {
                ConsentContinueBtn.Hidden = true;
                ConsentProgress.Hidden = false;
                ConsentProgress.StartAnimation(this);
            }
            else
            {
                PeptoBtnStack.Hidden = true;
                PeptoProgress.Hidden = false;
                PeptoProgress.StartAnimation(this);
            }
            BaseViewController.IsFirstLaunch = true;
            await _appSettings.SetPageVisited("FirstAppLaunchComplete", "AppLevel", "Visit");

            return true;
        }

        /// <summary>
        /// Builds the contents of the DataCollection, Consent, Pepto and Seahawk tabs and wires
        /// their buttons; runs once, from the first InitView.
        /// </summary>
        private async Task InitializeTabViews(ContentType type, UserType userType)
        {
            var collectionTab = TabView.Items[(int)TAB.DataCollection];
            // Sized to the DataCollection tab's frame and kept in step with it by the autoresizing
            // mask below.
            _dataCollectionWebView = new SmartAppWebView(collectionTab.View.Frame, new WKWebViewConfiguration(), null, null, null);
            // Reads the web view's default user agent through JavaScript and appends a suffix
            // token; the await must finish before CustomUserAgent is set.
            var webAgent = await _dataCollectionWebView.EvaluateJavaScriptAsync("navigator.userAgent");
            _dataCollectionWebView.CustomUserAgent = webAgent + " Safari Version/8.0.0";
            // Both delegates are built with this controller, giving them access to the Handle
            // methods below.
            _dataCollectionWebView.UIDelegate = new WKWebViewDataCollectionDelegate(this);
            _dataCollectionWebView.NavigationDelegate = new SmartNavigationDelegate(this);
            _dataCollectionWebView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            _dataCollectionWebView.TranslatesAutoresizingMaskIntoConstraints = true;


            collectionTab.View.AddSubview(_dataCollectionWebView);

            ConsentBody.StringValue = $"{_resourceInstance.GetString("WelcomeMainDescription1.Text")}";

			// Upgrade users get the update title with both fonts two points smaller, so a 24-point
			// title becomes 22; fresh installs keep the nib's sizes.
			if (userType == UserType.AppUpgrade)
			{
				ConsentTitle.StringValue = _resourceInstance.GetString("WelcomeMainTitleUpdate.Text");
				ConsentTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ConsentTitle.Font.PointSize - 2);
				ConsentBody.Font = NSFont.FromFontName("HPSimplified-Light", ConsentBody.Font.PointSize - 2);
			}
			else
			{
				ConsentTitle.StringValue = _resourceInstance.GetString("WelcomeMainTitleNew.Text");
				ConsentTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ConsentTitle.Font.PointSize);
				ConsentBody.Font = NSFont.FromFontName("HPSimplified-Light", ConsentBody.Font.PointSize);
			}

			// Wraps the opt-in text in one centered 14px paragraph.
			var htmlStartTag = "<p style=\"text-align: center; font-style: normal; font-size:14px;\">";
			var htmlEndTag = "</p>";

			var consentWebContent = htmlStartTag;
			consentWebContent += _resourceInstance.GetString("PrinterOptInText1.Text");
			consentWebContent += "<br><br>";
			consentWebContent += _resourceInstance.GetString("PrinterOptInText2.Text");
			consentWebContent += htmlEndTag;

			var detailsTextID = "DataCollectionDetails";
			// Rewrites NavigateUri='#DataCollectionDetails' in the string resources into
			// Id=DataCollectionDetails so the web view reports that link by id through
			// LinkIdEvent.
			consentWebContent = consentWebContent.Replace("NavigateUri='#" + detailsTextID + "'", "Id=" + detailsTextID);
			ConsentWebView.SetWebViewContent(consentWebContent, true, true);
			ConsentWebView.LinkIdEvent += (sender, e) =>
			{
				// Only that id opens the data-collection details link in the default browser;
				// other ids do nothing here.
				if (e.Id.Equals(detailsTextID))
				{
					NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(CommonConventionsPerServer.Singleton.DATA_COLLECTION_DETAILS_HYPERLINK));
				}
			};
			ConsentContinueBtn.Title = _resourceInstance.GetString("Continue.Content");

			var peptoTitleText = new NSMutableAttributedString(_resourceInstance.GetString("UsageDataOptInTitle.Text"));
			var strLength = peptoTitleText.Length;

			// Covers the whole title so font and paragraph style apply to every character.
			NSRange range = new NSRange(0, strLength);
			peptoTitleText.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Light", PeptoTitle.Font.PointSize), range);

			// Centered with lines capped at 30 points high.
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle
			{
				Alignment = NSTextAlignment.Center,
				LineSpacing = 0,
				MaximumLineHeight = 30
			};
			peptoTitleText.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
			PeptoTitle.AttributedStringValue = peptoTitleText;

			var peptoWebContent = htmlStartTag;
			peptoWebContent += _resourceInstance.GetString("UsageDataOptInText.Text");
			peptoWebContent += htmlEndTag;

			PeptoWebView.SetWebViewContent(peptoWebContent, true, false);

            PeptoNoBtn.Title = _resourceInstance.GetString("No");
            // No and Yes set the opt-in flag on the view model before saving; they read _viewModel
            // at click time, after InitView has created it.
            PeptoNoBtn.Activated += async (sender, e) =>
            {
                _viewModel.IsAppUsageDataOptedIn = false;
				await SaveAndContinue(false);
			};

            PeptoYesBtn.Title = _resourceInstance.GetString("Yes");
            PeptoYesBtn.Activated += async (sender, e) =>
            {
				_viewModel.IsAppUsageDataOptedIn = true;
				await SaveAndContinue(true);
			};

            SeahawkTitle.StringValue = _resourceInstance.GetString("WelcomeMainTitleEasyStart.Text");

			// Three OobeSetup strings joined by blank lines, given to the web view as HTML.
			var seahawkWebContent = _oobeSetupResourceInstance.GetString("WelcomeBody.Text");
			seahawkWebContent += "<br><br>";
			seahawkWebContent += _oobeSetupResourceInstance.GetString("WelcomePrivacyBody.Text");
			seahawkWebContent += "<br><br>";
			seahawkWebContent += _oobeSetupResourceInstance.GetString("WelcomeConsentBody.Text");

			SeahawkWebView.SetWebViewContent(seahawkWebContent, true, true, "HPSimplified-Light", 15, 1.7);
            SeahawkBtn.Title = _resourceInstance.GetString("Continue.Content");
            // Continue on the Seahawk tab clears the welcome flag and goes Home.
            SeahawkBtn.Activated += (sender, e) =>
            {
				BaseViewController.InWelcomeContent = false;
                RaiseNavigationCommandEvent(PageId.Home, new NavigationCommandArgs(PageId.Home));
			};
        }

        /// <summary>
        /// Animates the view's alpha to iAlpha over secs seconds, then runs the completion handler
        /// when one is given.
        /// </summary>
        private void FadeView(NSView aView, float iAlpha, double secs, Action completionHandler)
        {
            NSAnimationContext.RunAnimation(
                    (context) =>
                    {
                        context.Duration = secs;
                        aView.Animator.AlphaValue = iAlpha;
                    }, () =>
                    {
                        if (completionHandler != null)
                        {
                            completionHandler();
                        }
                    }
                );
        }

        /// <summary>
        /// Fades the view to iAlpha while animating the centering constraint's constant to 0, so
        /// the tab view moves back to center over the same duration.
        /// </summary>
        private void SlideInTabview(NSView aView, float iAlpha, double secs)
        {
            NSAnimationContext.RunAnimation(
                    (context) =>
                    {
                        context.Duration = secs;
                        aView.Animator.AlphaValue = iAlpha;
                        TabviewHorizontalCenterConstraints.Animator.Constant = 0;
                    }, () =>
                    {
                    }
                );
        }


        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Server trust is evaluated by the system.
            completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }

        /// <summary>
        /// The check is a substring match on the whole URL string.
        /// </summary>
        public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Only allow going home if we are on the first data collection URL. If we navigate to a secondary
            // URL, we will not allow going home.
            if (webView.Url.ToString().Contains("data-collection-notice"))
            {
                _windowController.EnableHome(true);
            }
            else
            {
                _windowController.EnableHome(false);
            }
            string message = "FinishNavigation = " + webView?.Url?.ToString();
            _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, message);
        }

        /// <summary>
        /// Each of the three branches calls decisionHandler exactly once: callback-scheme URLs go
        /// to the view model and are cancelled, clicked links open in the default browser and are
        /// cancelled, and everything else loads.
        /// </summary>
        public async void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            if (navigationAction.Request.Url.Scheme == "hpsmart")
            {
                // Exceptions from the callback are logged so decisionHandler still runs.
                try
                {
                    await _viewModel.HandleCallback(navigationAction.Request.Url);
                }
                catch (Exception ex)
                {
                    _logHelper?.LogException("Exception", ex);
                }

                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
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
        /// Failures are only logged; the tab and Home button state stay as they are.
        /// </summary>
        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            string message = "Failed DataCollection Navigation = " + webView?.Url?.ToString() + "\n" + error.Description;
            _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, message);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            string message = "Failed Provisional DataCollection Navigation = " + webView?.Url?.ToString() + "\n" + error.Description;
            _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, message);
        }

        /// <summary>
        /// Values are TabView item indexes, passed straight to SelectAt and Items.
        /// </summary>
        private enum TAB
        {
            WaitingForData = 0,
            DataCollection = 1,
            Consent = 2,
            Pepto = 3,
            Seahawk = 4,
        }
    }
}
