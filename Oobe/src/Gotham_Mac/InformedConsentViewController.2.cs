/*
 * Runs a tabbed first-run consent screen on macOS. When the view appears it checks for internet:
 * offline, it segues to a no-internet modal; online, it builds the tab contents and an agreements
 * view model. InitView does its work once, guarded by _appeared. It fills every tab from two
 * resource instances, adds a web view to the DataCollection tab, and asks the view model whether
 * there is welcome content; if there is none, it raises navigation to the Welcome page. Later,
 * title-bar events, view-model property changes and web-view delegate callbacks switch tabs, show
 * alerts, reload pages or pass custom-scheme URLs to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using CoreGraphics;
using DryIoc;
using IXVEVO.ExtensionsVm.CommonViewModels;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using HPResourceInstance.Abstractions;
using WebKit;
using IXVEVO.ExtensionsVm.Conventions;
using static IXVEVO.ExtensionViewModels.CommonUi.Commands;
using static Gotham_Common.BaseViewController;
using static IXVEVO.ExtensionViewModels.CommonUi.VmArgs;
using Gotham_Common;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Gotham_CustomControls;
using Gotham_Mac.SmartWebView;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace Gotham_Mac
{
	/// <summary>
	/// Register exposes the class to the Objective-C runtime under this name so the storyboard can
	/// instantiate it.
	/// </summary>
	[Register("InformedConsentViewController")]
	public class InformedConsentViewController : BaseViewController, ISmartWebViewHandler
	{
		/// <summary>
		/// Each value is a tab index cast to int for TabView.SelectAt and TabView.Items, so the
		/// order must match the tab order in the storyboard.
		/// </summary>
		enum TAB : int
		{
			WaitingForData = 0,
			DataCollection = 1,
			Consent = 2,
			Pepto = 3,
			Seahawk = 4
		}

		#region Constructors

		// Called when created from unmanaged code
		public InformedConsentViewController(IntPtr handle) : base(handle) => Initialize();

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public InformedConsentViewController(NSCoder coder) : base(coder) => Initialize();

		// Called when created from code
		public InformedConsentViewController() : base("NSView", NSBundle.MainBundle) => Initialize();

		#endregion

		#region Private Variables
		/// <summary>
		/// Set on the first InitView run, so later appearances or reconnect events don't rebuild
		/// the tabs or add duplicate event handlers.
		/// </summary>
		private bool _appeared;

		/// <summary>
		/// Created in InitializeTabViews and used by the Home title-bar path and HomeButtonHandled;
		/// it stays null until InitView has run.
		/// </summary>
		private SmartAppWebView _dataCollectionWebView;
		/// <summary>
		/// Loaded in ViewDidLoad; supplies most strings for titles, buttons, alerts and HTML
		/// bodies.
		/// </summary>
		private IResourceInstance _resourceInstance;
		/// <summary>
		/// Loaded in Initialize; supplies the three HTML fragments shown in the Seahawk tab.
		/// </summary>
		private IResourceInstance _oobeSetupResourceInstance;

		private AgreementsPageViewModel _viewModel;
		private NoInternetModalViewController _noInternetVC;
		private NSWindowController _noInternetWC;
		/// <summary>
		/// Holds the welcome URL last loaded into the data-collection web view, including the
		/// appended appName parameter.
		/// </summary>
		private string _welcomeUrl;
		#endregion

		/// <summary>
		/// Shared by all three constructors. It sets the window title from the app name and puts
		/// the Title item between two flexible spaces, so the title is centered in the toolbar.
		/// </summary>
		private void Initialize()
		{
			// set the Title
			Name = IXVEVO.Jarvis.SysUtils.SystemInfoStatic.GetAppName();
			//Load the ResourceInstance. 
			if (_oobeSetupResourceInstance == null)
				_oobeSetupResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
			ToolbarItems = new List<ToolbarItem>()
			{
				ToolbarItem.NSToolbarFlexibleSpaceItem,
				ToolbarItem.Title,
				ToolbarItem.NSToolbarFlexibleSpaceItem
			};
		}

		#region Override Methods

		/// <summary>
		/// Runs before ViewDidAppear, so _resourceInstance is loaded before InitView reads strings
		/// from it.
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			//Load the ResourceInstance. 
			if (_resourceInstance == null)
				_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.G4SwCommon);

			// Add background view and set background color to white
			View.WantsLayer = true;
			// WantsLayer must be set before Layer is used, because AppKit creates the backing
			// layer only when it is enabled.
			View.Layer.BackgroundColor = NSColor.White.CGColor;
			TabView.WantsLayer = true;
			TabView.Layer.BackgroundColor = NSColor.White.CGColor;
			TabView.BorderType = NSTabViewBorderType.None;

			// Each tab's content view gets a white layer with 8-point rounded corners.
			foreach (NSTabViewItem tabItem in TabView.Items)
			{
				NSView view = tabItem.View;
				view.WantsLayer = true;
				view.Layer.BackgroundColor = NSColor.White.CGColor;
				view.Layer.CornerRadius = 8.0f;
			}


		}

		/// <summary>
		/// Online state comes from the device manager's connection helper. When offline, the modal
		/// raises InternetConnectedSuccessEvent later, and that handler runs the same InitView.
		/// </summary>
		public override async void ViewDidAppear()
		{
			base.ViewDidAppear();

			if (!_deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable(""))
			{
				PerformSegue("NoInternetSegue", this);
			}
			else
			{
				await InitView();
			}
		}

		/// <summary>
		/// Every segue from this controller is treated as the no-internet segue. The handler is
		/// subscribed and the presenting window's frame is passed on so the modal can size or place
		/// itself against it.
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
		/// Closes the modal window first and then starts the normal setup that ViewDidAppear
		/// skipped while offline.
		/// </summary>
		private async void NoInternetView_InternetConnectedSuccessEvent(object sender, EventArgs e)
		{
			_noInternetWC?.DismissController(_noInternetVC);
			await InitView();
		}

		/// <summary>
		/// Shows the WaitingForData tab while the view model loads, then lets the view model's
		/// welcome-content check decide whether to stay or leave.
		/// </summary>
		private async Task InitView()
		{
			if (!_appeared)
			{
				_appeared = true;
				TabView.SelectAt((int)TAB.WaitingForData);
				string appVersion = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();

				ContentType contentType = ContentType.PrivacyStatement;
				// An upgrade counts as CurrentUser, which makes InitializeTabViews use the update
				// title and fonts 2 points smaller on the Consent tab.
				UserType userType = InUpgradeFlow ? UserType.CurrentUser : UserType.NewUser;
				// The tabs are built before the view model is created. The Yes/No button handlers
				// read _viewModel only when clicked, not here.
				await InitializeTabViews(contentType, userType);
				if (_viewModel == null)
				{
					_viewModel = new AgreementsPageViewModel(TheContainer.Resolve<ISystemInfo>(), TheContainer?.Resolve<IXVEVO.Jarvis.Http.IHttpProvider>(), _appSettings, _deviceManager, _deviceManager?.Logger);

					_viewModel.PropertyChanged += VM_PropertyChanged;

					MacShellTitleBar shellTitleBar = new MacShellTitleBar();
					// The Shopping page goes to the device list after reloading devices. Home
					// reloads the welcome page or falls back to the Seahawk tab. Main goes to the
					// Welcome page.
					shellTitleBar.NavigationEvent += async (sender, e) =>
					{
						if (e.Page == IXVEVO.ExtensionViewModels.CommonUi.PageId.Shopping)
						{
							await _deviceManager.LoadApplicationDevicesAsync();
							InWelcomeContent = false;
							RaiseNavigationCommandEvent(IXVEVO.ExtensionViewModels.CommonUi.PageId.DeviceList, new NavigationCommandArgs(IXVEVO.ExtensionViewModels.CommonUi.PageId.DeviceList));
						}
						else if (e.Page == IXVEVO.ExtensionViewModels.CommonUi.PageId.Home)
						{
							// While the unrecoverable-error flag is set, Home requests are only
							// logged, and the current tab stays.
							if (!_viewModel.ShowUnrecoverableErrorModal)
							{
								if (_connectionHelper.IsInternetAvailable(""))
								{
									await _viewModel.LoadWelcomePageURL();

									if (!string.IsNullOrEmpty(_viewModel.WelcomePageUrl))
									{
										// The suffix starts with "&", so it extends an existing
										// query string; for example "…?lang=en" becomes
										// "…?lang=en&appName=easyStartPro".
										_welcomeUrl = _viewModel.WelcomePageUrl + "&appName=easyStartPro";
										_dataCollectionWebView.LoadRequest(new NSUrlRequest(new Uri(_welcomeUrl)));
										_logHelper?.LogInfo(LogLevel.INFO, () => { return "Navigating to " + _welcomeUrl; });
										TabView.SelectAt((int)TAB.DataCollection);
									}
									else
									{
										_logHelper?.LogInfo(LogLevel.INFO, () => { return "Navigating to (WelcomeUrl empty) " + TAB.Seahawk.ToString(); });
										// An empty welcome URL and a lack of internet both end on
										// the Seahawk tab, which has its own Continue button.
										TabView.SelectAt((int)TAB.Seahawk);
									}

								}
								else
								{
									_logHelper?.LogInfo(LogLevel.INFO, () => { return "Navigating to (Internet unavailable)" + TAB.Seahawk.ToString(); });
									TabView.SelectAt((int)TAB.Seahawk);
								}
							}
							else
							{
								_logHelper?.LogInfo(LogLevel.INFO, "Ignoring request to navigate to Welcome because ShowUnrecoverableErrorModal was true.");
							}
						}
						else if (e.Page == IXVEVO.ExtensionViewModels.CommonUi.PageId.Main)
						{
							InWelcomeContent = false;
							RaiseNavigationCommandEvent(IXVEVO.ExtensionViewModels.CommonUi.PageId.Welcome, new NavigationCommandArgs(IXVEVO.ExtensionViewModels.CommonUi.PageId.Welcome));
						}
					};

					// The settings file name, content type, user type and title bar are passed in
					// once. StartTime is copied from _start after initialization completes.
					await _viewModel.InitializeSettings(appVersion, _appSettings, "HPSmartSettings.xml", contentType, userType, shellTitleBar, _connectionHelper);
					_viewModel.StartTime = _start;
				}
                
				await _viewModel.InitializeAgreementsSettings(contentType);
				// For easy start we do not want to navigate away from this dialog
				bool navigateToWelcome = false;
				// Passing navigateToWelcome as false keeps the view model from leaving this
				// dialog; the returned flag tells whether any welcome content exists.
				bool hasWelcomeContent = await _viewModel.ShowWelcomeContent(InUpgradeFlow, navigateToWelcome, _appVersionAtStartup, false, null, false);
				// When there is no content and no unrecoverable error, the controller leaves for
				// the Welcome page. Otherwise it stays on WaitingForData until a title-bar event
				// or the view model changes tabs.
				if (!hasWelcomeContent && !_viewModel.ShowUnrecoverableErrorModal)
				{
					// There is no Welcome content to be shown, just navigate to main page.
					_logHelper?.LogInfo(LogLevel.INFO, "Not going to show anything so navigate to main");
					InWelcomeContent = false;
					RaiseNavigationCommandEvent(IXVEVO.ExtensionViewModels.CommonUi.PageId.Welcome, new NavigationCommandArgs(IXVEVO.ExtensionViewModels.CommonUi.PageId.Welcome));
					return;
				}
			}
		}

		/// <summary>
		/// Only the two modal flags trigger UI, and only when they become true. The button tags 1
		/// and 2 tell the alert choices apart.
		/// </summary>
		private async void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_viewModel == null) return;

			switch (e.PropertyName)
			{
				case "ShowNoInternetConnectionModal":
                    {
						if (_viewModel.ShowNoInternetConnectionModal)
						{
							string errMsg = _resourceInstance.GetString("ErrorInternetDesc.Text") + Environment.NewLine + Environment.NewLine + _resourceInstance.GetString("ErrorInternetDesc2.Text");
							AlertArguments args = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("ErrorInternetTitle.Text"), errMsg);
							args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1, true, true);
							args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("Back"), 2, true, true);

							var result = await DisplayAlert(args);
							// Tag 1 (Continue) retries through the view model; any other result,
							// null included, sends a Back sub-view command.
							if (result != null && result == 1)
							{
								await _viewModel.ContinueButtonHandler();
							}
							else
							{
								RaiseSubViewCommandEvent(SubViewCommand.Back);
							}
						}
						break;
					}
				case "ShowUnrecoverableErrorModal":
                    {
						if (_viewModel.ShowUnrecoverableErrorModal)
						{
							// AppName is passed as both format arguments of the localized
							// description.
							string unRecovMsg = String.Format(_resourceInstance.GetString("UnrecoverableDescFormat.Text"), AppName, AppName);
							AlertArguments args = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("UnrecoverableTitle.Text"), unRecovMsg);
							args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Retry.Content"), 1, true, true);
                            // The alert has a single Retry button, so ContinueButtonHandler runs
                            // after it closes without checking which button was chosen.
                            var res = await DisplayAlert(args);

							await _viewModel.ContinueButtonHandler();
						}
						break;
					}
				case "IsAppUsageDataOptedIn":
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Acts only while the DataCollection tab is selected. If the web view's URL differs from
		/// the view model's bare WelcomePageUrl, it reloads that URL with the appName suffix. It
		/// always reports the Home press as handled.
		/// </summary>
		public override bool HomeButtonHandled()
		{
			if (TabView.Selected == TabView.Items[(int)TAB.DataCollection])
			{
				if (((NSUrl)_dataCollectionWebView.Url).ToString() != _viewModel.WelcomePageUrl)
				{
					_dataCollectionWebView.LoadRequest(new NSUrlRequest(new Uri(_viewModel.WelcomePageUrl + "&appName=easyStartPro")));
				}
			}

			return true;
		}
		/// <summary>
		/// Task.Delay(0) completes at once, so navigation home is always allowed without waiting.
		/// </summary>
		public override async Task<bool> AllowNavigationHome()
		{
			await Task.Delay(0);
			return true;
		}

		/// <summary>
		/// True swaps the Consent tab's Continue button for its spinning progress indicator; false
		/// does the same for the Pepto button stack. Either way, first launch is then marked
		/// complete. The method always returns true.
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
			IsFirstLaunch = true;
			// The FirstAppLaunchComplete visit is stored at app level through the app settings.
			await _appSettings.SetPageVisited("FirstAppLaunchComplete", "AppLevel", "Visit");
			return true;
		}
		#endregion

		/// <summary>
		/// Fills each tab's controls from resources, creates the data-collection web view and wires
		/// every button and link handler; InitView guards it so it runs once.
		/// </summary>
		private async Task InitializeTabViews(ContentType type, UserType userType)
		{
			var collectionTab = TabView.Items[(int)TAB.DataCollection];
			// The web view takes its frame from the tab's view, and the autoresizing mask makes it
			// track later size changes of that view.
			_dataCollectionWebView = new SmartAppWebView(collectionTab.View.Frame, new WKWebViewConfiguration(), null, null, null);
			// Reads the web view's default user agent with JavaScript and appends a Safari version
			// token. If the script returns null, the custom agent is just that token.
			NSObject defaultSafariUsr = (await _dataCollectionWebView.EvaluateJavaScriptAsync("navigator.userAgent"));
			_dataCollectionWebView.CustomUserAgent = defaultSafariUsr?.ToString() + " Safari Version/8.0.0";
			_dataCollectionWebView.UIDelegate = new WKWebViewDataCollectionDelegate(this);
			_dataCollectionWebView.NavigationDelegate = new SmartNavigationDelegate(this);
			_dataCollectionWebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			_dataCollectionWebView.TranslatesAutoresizingMaskIntoConstraints = true;

			collectionTab.View.AddSubview(_dataCollectionWebView);

			ConsentBody.StringValue = _resourceInstance.GetString("WelcomeMainDescription1.Text");
			if (userType == UserType.CurrentUser)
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
			string pOpeningTag = "<p style=\"text-align: center; font-style: normal; font-size:14px;\">";
			string pClosingTag = "</p>";
			string textHtml = pOpeningTag;
			textHtml += _resourceInstance.GetString("PrinterOptInText1.Text");
			textHtml += "<br><br>";
			textHtml += _resourceInstance.GetString("PrinterOptInText2.Text");
			textHtml += pClosingTag;
			// Turns the resource's NavigateUri link into an Id attribute, so a click raises
			// LinkIdEvent with "DataCollectionDetails", which opens the details link in the
			// default browser.
			textHtml = textHtml.Replace("NavigateUri='#DataCollectionDetails'", "Id=DataCollectionDetails");
			ConsentWebView.SetWebViewContent(textHtml, includeHPStyle: true, fixLinkClickColors: true);
			ConsentWebView.LinkIdEvent += (sender, e) =>
			{
				if (e.Id.Equals("DataCollectionDetails"))
				{
					NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(CommonConventionsPerServer.Singleton.DATA_COLLECTION_DETAILS_HYPERLINK));
				}
			};
			ConsentContinueBtn.Title = _resourceInstance.GetString("Continue.Content");

			// The range spans the whole string length, so the font and the centered paragraph
			// style cover every character of the Pepto title.
			var attText = new NSMutableAttributedString(_resourceInstance.GetString("UsageDataOptInTitle.Text"));
			var paragraphLength = attText.Length;
			NSRange range = new NSRange(0, paragraphLength);
			attText.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Light", PeptoTitle.Font.PointSize), range);

			var paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Center;
			paragraphStyle.LineSpacing = 0.0f;
			paragraphStyle.MaximumLineHeight = 30;
			attText.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);

			PeptoTitle.AttributedStringValue = attText;

			string htmlTextP = pOpeningTag;
			htmlTextP += _resourceInstance.GetString("UsageDataOptInText.Text");
			htmlTextP += pClosingTag;

			PeptoWebView.SetWebViewContent(htmlTextP, includeHPStyle: true, fixLinkClickColors: false);
			PeptoNoBtn.Title = _resourceInstance.GetString("No");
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

			// The Seahawk body joins three setup-resource fragments with blank lines and is
			// rendered at 15-point body size with 1.7 line height.
			textHtml = _oobeSetupResourceInstance.GetString("WelcomeBody.Text");
			textHtml += "<br><br>";
			textHtml += _oobeSetupResourceInstance.GetString("WelcomePrivacyBody.Text");
			textHtml += "<br><br>";
			textHtml += _oobeSetupResourceInstance.GetString("WelcomeConsentBody.Text");
			SeahawkWebView.SetWebViewContent(textHtml, includeHPStyle: true, fixLinkClickColors: true, bodyFontFamily: "HPSimplified-Light", bodyFontSize: 15, lineHeight: 1.7);


			SeahawkBtn.Title = _resourceInstance.GetString("Continue.Content");
			// Continue here leaves for the Welcome page, as InitView does when there is no welcome
			// content.
			SeahawkBtn.Activated += (sender, e) =>
			{
				InWelcomeContent = false;
				RaiseNavigationCommandEvent(IXVEVO.ExtensionViewModels.CommonUi.PageId.Welcome, new NavigationCommandArgs(IXVEVO.ExtensionViewModels.CommonUi.PageId.Welcome));
			};

		}

		#region --- Animations ---

		/// <summary>
		/// Animates the view's alpha through its animator proxy over secs seconds, then calls the
		/// optional completion handler.
		/// </summary>
		private void FadeView(NSView aView, float iAlpha, double secs, Action completionHandler)
		{
			NSAnimationContext.RunAnimation((context) =>
			{
				context.Duration = secs;
				((NSView)aView.Animator).AlphaValue = iAlpha;
			}, () =>
			{
				completionHandler?.Invoke();
			});
		}

		/// <summary>
		/// Animates the alpha and sets the horizontal-center constraint constant to 0 in the same
		/// context, so the fade and the slide to center run together.
		/// </summary>
		private void SlideInTabview(NSView aView, float iAlpha, double secs)
		{
			NSAnimationContext.RunAnimation((context) =>
			{
				context.Duration = secs;
				((NSView)aView.Animator).AlphaValue = iAlpha;
				((NSLayoutConstraint)TabviewHorizontalCenterConstraints.Animator).Constant = 0;

			}, () =>
			{
			});
		}
		#endregion

		#region --- ISmartWebViewHandler implementation ---

		void ISmartWebViewHandler.HandleAuthenticationChallenge(WebKit.WKWebView webView, Foundation.NSUrlAuthenticationChallenge challenge, Action<Foundation.NSUrlSessionAuthChallengeDisposition, Foundation.NSUrlCredential> completionHandler)
		{
			// Declines to supply a credential and lets the system handle the challenge by default.
			completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
		}

		void ISmartWebViewHandler.HandleFinishNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation)
		{
			// The title-bar Home button is enabled only while the loaded URL contains
			// "data-collection-notice"; every other page disables it.
			if (((NSUrl)webView.Url).ToString().Contains("data-collection-notice"))
			{
				_windowController.EnableHome(true);
			}
			else
			{
				_windowController.EnableHome(false);
			}

			string msg = "FinishNavigation = " + ((NSUrl)webView.Url)?.ToString();
			_logHelper?.LogInfo(LogLevel.INFO, msg);

		}

		/// <summary>
		/// Each branch calls decisionHandler exactly once. Custom-scheme URLs go to the view model
		/// and are cancelled; exceptions are logged so the decision is still made. Clicked links
		/// open in the default browser and are cancelled in place. All other navigations load
		/// normally.
		/// </summary>
		async void ISmartWebViewHandler.HandleDecidePolicy(WebKit.WKWebView webView, WebKit.WKNavigationAction navigationAction, Action<WebKit.WKNavigationActionPolicy> decisionHandler)
		{
			if (navigationAction.Request.Url.Scheme == "hpsmart")
			{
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
				var policy = WKNavigationActionPolicy.Cancel;

				NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);

				decisionHandler(policy);
			}
			else
			{
				decisionHandler(WKNavigationActionPolicy.Allow);
			}

		}

		/// <summary>
		/// Only logs the failed URL and error text; the current tab is not changed.
		/// </summary>
		public void HandleDidFailNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation, NSError error)
		{
			string msg = "Failed DataCollection Navigation = " + ((NSUrl)webView.Url)?.ToString() + "\n" + error.Description;
			_logHelper?.LogInfo(LogLevel.INFO, msg);
		}

		public void HandleDidFailProvisionalNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation, NSError error)
		{
			string msg = "Failed Provisional DataCollection Navigation = " + ((NSUrl)webView.Url)?.ToString() + "\n" + error.Description;
			_logHelper?.LogInfo(LogLevel.INFO, msg);
		}

		#endregion

		#region --- Outlets ---

		/// <summary>
		/// Outlets are bound by the storyboard when the view loads, and are null before then.
		/// </summary>
		[Outlet]
		private NSTextField ConsentBody { get; set; }

		[Outlet]
		private PrimaryButton ConsentContinueBtn { get; set; }

		[Outlet]
		private ProgressIndicator ConsentProgress { get; set; }

		[Outlet]
		private NSTextField ConsentTitle { get; set; }

		[Outlet]
		private NSView ConsentView { get; set; }

		[Outlet]
		private EmbeddedLinksWebView ConsentWebView { get; set; }

		[Outlet]
		private NSView DataCollectionView { get; set; }

		[Outlet]
		private NSStackView PeptoBtnStack { get; set; }

		[Outlet]
		private SecondaryButton PeptoNoBtn { get; set; }

		[Outlet]
		private ProgressIndicator PeptoProgress { get; set; }

		[Outlet]
		private NSTextField PeptoTitle { get; set; }

		[Outlet]
		private NSView PeptoView { get; set; }

		[Outlet]
		private EmbeddedLinksWebView PeptoWebView { get; set; }

		[Outlet]
		private PrimaryButton PeptoYesBtn { get; set; }

		[Outlet]
		private PrimaryButton SeahawkBtn { get; set; }

		[Outlet]
		private StandardStyles.TitleText SeahawkTitle { get; set; }

		[Outlet]
		private EmbeddedLinksWKWebView SeahawkWebView { get; set; }

		[Outlet]
		private NSTabView TabView { get; set; }

		[Outlet]
		private NSLayoutConstraint TabviewHorizontalCenterConstraints { get; set; }

		[Outlet]
		private NSView WaitingView { get; set; }

		/// <summary>
		/// Each connected outlet has its native object disposed and its property set to null; the
		/// null checks skip any outlet that was never bound.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (ConsentBody != null)
			{
				ConsentBody.Dispose();
				ConsentBody = null;
			}
			if (ConsentContinueBtn != null)
			{
				ConsentContinueBtn.Dispose();
				ConsentContinueBtn = null;
			}
			if (ConsentProgress != null)
			{
				ConsentProgress.Dispose();
				ConsentProgress = null;
			}
			if (ConsentTitle != null)
			{
				ConsentTitle.Dispose();
				ConsentTitle = null;
			}
			if (ConsentView != null)
			{
				ConsentView.Dispose();
				ConsentView = null;
			}
			if (ConsentWebView != null)
			{
				ConsentWebView.Dispose();
				ConsentWebView = null;
			}
			if (DataCollectionView != null)
			{
				DataCollectionView.Dispose();
				DataCollectionView = null;
			}
			if (PeptoBtnStack != null)
			{
				PeptoBtnStack.Dispose();
				PeptoBtnStack = null;
			}
			if (PeptoNoBtn != null)
			{
				PeptoNoBtn.Dispose();
				PeptoNoBtn = null;
			}
			if (PeptoProgress != null)
			{
				PeptoProgress.Dispose();
				PeptoProgress = null;
			}
			if (PeptoTitle != null)
			{
				PeptoTitle.Dispose();
				PeptoTitle = null;
			}
			if (PeptoView != null)
			{
				PeptoView.Dispose();
				PeptoView = null;
			}
			if (PeptoWebView != null)
			{
				PeptoWebView.Dispose();
				PeptoWebView = null;
			}
			if (PeptoYesBtn != null)
			{
				PeptoYesBtn.Dispose();
				PeptoYesBtn = null;
			}
			if (SeahawkBtn != null)
			{
				SeahawkBtn.Dispose();
				SeahawkBtn = null;
			}
			if (SeahawkTitle != null)
			{
				SeahawkTitle.Dispose();
				SeahawkTitle = null;
			}
			if (SeahawkWebView != null)
			{
				SeahawkWebView.Dispose();
				SeahawkWebView = null;
			}
			if (TabView != null)
			{
				TabView.Dispose();
				TabView = null;
			}
			if (TabviewHorizontalCenterConstraints != null)
			{
				TabviewHorizontalCenterConstraints.Dispose();
				TabviewHorizontalCenterConstraints = null;
			}
			if (WaitingView != null)
			{
				WaitingView.Dispose();
				WaitingView = null;
			}
		}

		#endregion
	}


}
