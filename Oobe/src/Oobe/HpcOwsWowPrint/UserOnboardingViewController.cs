/*
 * Hosts the onboarding web flow in a web view and mirrors its view model's state into the UI. On
 * appearance it starts a new session when the wizard session changed or a USB device is connected,
 * then subscribes to property changes. It then either shows a no-internet modal or creates the web
 * view and initializes the view model. Property changes drive navigation, spinner text, cancel
 * confirmation and the org-selector popup through segues. On disappearance it copies the flow's
 * results into the setup helper and unsubscribes. Minimizing and restoring are detected through
 * LastNSWinState, so they neither reset nor repeat this work.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using CoreFoundation;
using Foundation;
using AppKit;
using WebKit;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.OwsCommunication.Abstractions;
using DryIoc;
using Gotham_Common;
using Gotham_CustomControls;
using System.Runtime.InteropServices;
using Security;
using System.Net.Security;
using Gotham_Mac;
using Gotham_Mac.SmartWebView;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using System.Linq;
using CoreGraphics;

namespace Oobe.HpcOwsWowPrint
{
	public partial class UserOnboardingViewController : OobeViewController, ISmartWebViewHandler
	{
		#region Data
		/// <summary>
		/// Static, so it remembers the last initialized wizard session across instances; it is
		/// compared in ViewWillAppear and reset to Guid.Empty in ViewWillDisappear.
		/// </summary>
		private static Guid _currentSession;

		private OobeUserOnboardingViewModel _vm;
		private IResourceInstance resourceInstance;
		private SmartAppWebView _owsWebView;
		/// <summary>
		/// Guards InitializeWebView so the web view is built and the view model initialized at most
		/// once per controller instance.
		/// </summary>
		private bool _appeared;
		private NoInternetModalViewController _noInternetVC;
		private NSWindowController _noInternetWC;
		/// <summary>
		/// Taken from the wizard's command args in ViewWillAppear; receives the flow's results when
		/// the view disappears.
		/// </summary>
		private IOobeSetupHelper _oobeSetupHelper;
		#endregion Data

		#region Methods

		public UserOnboardingViewController(IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public UserOnboardingViewController(NSCoder coder) : base(coder) { 
			Initialize();
		}

		public UserOnboardingViewController() : base("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// Builds the view model from services inherited from the base controller.
			if (_vm == null)
			{
				var launcher = TheContainer.Resolve<IXVEVO.Jarvis.SysUtils.IHPLauncher>();
				_vm = new OobeUserOnboardingViewModel(_deviceManager, launcher, _appSettings, _sysUtils, _logHelper, _devSettings);
				resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(
					HPResourceInstance.Abstractions.ResourceModuleId.RESOURCE_MODULE_OWS_WEB_PRINTING_MAC);
			}
		}

		public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
			base.PrepareForSegue(segue, sender);
			switch (segue.Identifier)
			{
				// Listens for reconnection and passes this window's frame so the modal can be
				// placed over it.
				case "NoInternetSegue":
					_noInternetWC = segue.DestinationController as NSWindowController;
					_noInternetVC = _noInternetWC.ContentViewController as NoInternetModalViewController;
					_noInternetVC.InternetConnectedSuccessEvent += NoInternetView_InternetConnectedSuccessEvent;
					_noInternetVC.Presentor = this;
					_noInternetVC.WindowFrame = View.Window.Frame;
					break;
				// Greys this view first, then hands the overlay, frame and content view model to
				// the popup; the popup binds them in ViewDidAppear and removes the overlay on
				// Continue.
				case "OrgSelectorSegue":
					var greyOverlayView = AddGreyOverlay();
					var nsWindowController = segue.DestinationController as NSWindowController;
					var vc = nsWindowController.ContentViewController as OrgListSelectorViewController;
					vc.Presentor = this;
					vc.WindowFrame = View.Window.Frame;
					vc.Overlay = greyOverlayView;
					vc.VM = _vm.OwsContentVm;
					break;
			}
		}

		/// <summary>
		/// Dismisses the modal once the connection is back. If the view model is showing an
		/// internet error, its error handler recovers; otherwise the web view is built as
		/// ViewDidAppear would have done.
		/// </summary>
		private async void NoInternetView_InternetConnectedSuccessEvent(object sender, EventArgs e)
		{
			_noInternetWC?.DismissController(_noInternetVC);
			if (_vm.ShowInternetError)
			{
				await _vm.OnErrorOkHandler();
			}
			else
			{
				await InitializeWebView();
			}
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			if (Wizard != null)
			{
				Wizard.CurrentOobeVm = _vm;
			}

			lblMessage.StringValue = "";
			// Skipped when restoring from minimize, so the view model is not re-initialized and
			// the handlers are not subscribed twice.
			if(LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
			{
				// FirstTimeInit runs when the wizard session differs from the last one seen, and
				// also whenever the selected device is connected over USB, even within the same
				// session.
				if ((Wizard?.OobeSession != null && !Wizard.OobeSession.Equals(_currentSession)) || _deviceManager?.SelectedItem?.IsUsbConnected == true)
				{
					_currentSession = Wizard.OobeSession;
					var args = Wizard.OobeCommandArgs;
					var owsCommunication = TheContainer.Resolve<IOwsCommunication>();
					_oobeSetupHelper = args?.OobeSetupHelper;
					_vm.FirstTimeInit(args, owsCommunication);
				}
				if ((_vm.OwsContentVm) != null)
				{
					// One handler serves both view models; it dispatches on the property name.
					_vm.OwsContentVm.PropertyChanged += VM_PropertyChanged;
				}
				_vm.PropertyChanged += VM_PropertyChanged;
				_vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
			}

		}

		public override async void ViewDidAppear()
		{
			base.ViewDidAppear();
			// Without internet the modal is shown, and InitializeWebView then runs from its
			// reconnect event.
			if (!_deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable(""))
			{
				PerformSegue("NoInternetSegue", this);
			}
			else
			{
				await InitializeWebView();
			}
		}

		public override void ViewDidLayout()
		{
			base.ViewDidLayout();
			if (_owsWebView != null)
			{
				// Keeps the web view filling this view after each layout pass.
				_owsWebView.Frame = View.Frame;
			}
		}

		public override void ViewWillDisappear()
		{
			try
			{
				base.ViewWillDisappear();
				// Skipped when about to minimize, matching the restore check in ViewWillAppear, so
				// subscriptions and state survive minimizing.
				if(LastNSWinState != LAST_NSWIN_STATE.Will_Miniaturize)
				{
					if(_oobeSetupHelper != null && _vm.OwsContentVm != null)
					{
						// Appended rather than replaced, so state text gathered by earlier steps
						// is kept.
						_oobeSetupHelper.CumulativeStateString.Append(_vm.OwsContentVm.CumulativeStateString);
						_oobeSetupHelper.ExitOobeSetup = _vm.OwsContentVm.IsFlowCancelled;
						_oobeSetupHelper.OwsCompleted = _vm.OwsContentVm.OwsSetupCompleted;
						_oobeSetupHelper.FirstPrintUrl = _vm.OwsContentVm.FirstPrintUrl;
						_oobeSetupHelper.PostOwsActivities = _vm.OwsContentVm.PostOwsActivities;
					}
					_vm.PropertyChanged -= VM_PropertyChanged;
					_vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
					if(_vm.OwsContentVm != null)
					{
						_vm.OwsContentVm.PropertyChanged -= VM_PropertyChanged;
					}
					// Cleared so the next appearance starts from the content model created by
					// FirstTimeInit; the session is forgotten so that FirstTimeInit runs then.
					_vm.OwsContentVm = null;
					_currentSession = Guid.Empty;
				}
				}
			catch (Exception ex)
			{
				// A failure during teardown is logged and swallowed, so disappearing still
				// completes.
				_logHelper.LogException(() => "Exception removing delegate", ex);
			}
		}

		public async Task InitializeWebView()
		{
			// Later calls, such as from a second reconnect event, do nothing.
			if (!_appeared)
			{
				_appeared = true;
				if(LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					// _owsWebView is assigned before that method's first await, so it already
					// exists when initialization raises NavigateUri or WaitingForData.
					AddSmartWebView();
					try
					{
						if (_vm != null)
						{
							await _vm.Initialize();
						}
					}
					catch (NotImplementedException e)
					{
						throw e;
					}
					catch (Exception exc)
					{
						// NotImplementedException is rethrown; any other exception is only logged,
						// and the view stays up.
						LogHelper?.LogException(() => "StartOwsViewController", exc);
					}
				}
			}
		}

		private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The property name is captured before switching to the main thread, where views are
			// touched. Names from both view models are matched through nameof, which yields only
			// the last member name, such as WaitingForData.
			string prop = e.PropertyName;
			string msg = "Property " + prop + " : ";

			InvokeOnMainThread(() =>
			{
				switch (prop)
				{
					case nameof(_vm.OwsContentVm.WaitingForData):
						{
							// The web view stays hidden while data is awaited and is shown
							// otherwise.
							if (_vm.OwsContentVm.WaitingForData == true)
							{
								_owsWebView.Hidden = true;
							}
							else
							{
								_owsWebView.Hidden = false;
							}

							msg += _vm.OwsContentVm.WaitingForData;
						}
						break;
					case nameof(_vm.OwsContentVm.NavigateUri):
						{
							msg += _vm.OwsContentVm.NavigateUri;
							// A null URI is only logged. A non-null one shows the progress
							// indicator, hides the message label and loads the page.
							if (_vm.OwsContentVm.NavigateUri != null)
							{
								Progress.Hidden = false;
								lblMessage.Hidden = true;
								System.Console.WriteLine("Navigating to " + _vm.OwsContentVm.NavigateUri);
								BaseViewController._logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.LL_INFO, () => $"OWS Navigation URL = {_vm.OwsContentVm.NavigateUri}");
								_owsWebView.LoadRequest(new NSUrlRequest(new NSUrl(_vm.OwsContentVm.NavigateUri)));
							}
						}
						break;
					case nameof(_vm.ShowCancelConfirmation):
						{
							msg += _vm.ShowCancelConfirmation.ToString();
							if (_vm.ShowCancelConfirmation)
							{
								Wizard.DisplayCancelConfirmation(_vm);
							}
						}
						break;
					case nameof(_vm.OwsContentVm.SpinnerText):
						{
							if (_vm.OwsContentVm.SpinnerText != null)
							{
								InvokeOnMainThread(() =>
								{
									// Only the thanks-spinner text brings the label to the front
									// together with the progress indicator; other texts just
									// update the label and leave its visibility as it was.
									if (_vm.OwsContentVm.SpinnerText.Equals(resourceInstance.GetString("ThanksSpinner3.Text")))
									{
										lblMessage.Hidden = false;
										lblMessage.Layer.ZPosition = 1;
										Progress.Hidden = false;
									}
									lblMessage.StringValue = _vm.OwsContentVm.SpinnerText;
								});
							}
						}
						break;
					case nameof(_vm.ShowInternetError):
						// Shows the no-internet modal on any change of this property, whatever its
						// value.
						PerformSegue("NoInternetSegue", this);
						break;
					case nameof(_vm.OwsContentVm.DisplayOrgSelector):
						// The org popup opens only when the flag becomes true.
						if (_vm.OwsContentVm.DisplayOrgSelector == true)
						{
							PerformSegue("OrgSelectorSegue", this);
						}
						break;

					default:
						msg += "unhandled";
						break;
				}
			});

			System.Console.WriteLine(msg);
		}

		private void Wizard_LeftButtonClickEvent(object sender, EventArgs e)
		{
			_vm.CancelButtonHandler();
		}

		override public void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			// Ok runs the cancel handler first when the login value prop is showing, then confirms
			// the cancel. Install stops the session before starting the manual install. Back hides
			// the dialog only if it is showing.
			if (args.Value == ConfirmCancelResponse.Ok)
			{
				if (_vm.OwsContentVm.ShowLoginValueProp)
				{
					_vm.CancelButtonHandler();
				}
				_vm.CancelConfirmedHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Install)
			{
				_vm.StopSession();
				_vm.ManualInstallHandler();
			}
			else if(args.Value == ConfirmCancelResponse.Back)
			{
				if(_vm.ShowCancelConfirmation)
				{
					_vm.HideCancelDialog();
				}
			}
		}

		override public void HandleHomeButtonClick(Object sender, EventArgs args)
		{
			// While the login value prop is showing, the user is asked to confirm; otherwise the
			// flow cancels at once.
			if (_vm.OwsContentVm.ShowLoginValueProp)
			{
				Wizard.DisplayCancelConfirmation(_vm);
			}
			else
			{
				_vm.CancelButtonHandler();
			}
		}
		#endregion Methods

		public async void AddSmartWebView()
		{
			// Builds a new web view sized to this view; it stays hidden until WaitingForData turns
			// false.
			_owsWebView = new SmartAppWebView(View.Frame,
				new WebKit.WKWebViewConfiguration(), null, null, null);

			// Reads the engine's default user agent and appends a fixed browser-version suffix to
			// it.
			NSObject userAgent = await _owsWebView.EvaluateJavaScriptAsync("navigator.userAgent");

			_owsWebView.CustomUserAgent = userAgent?.ToString() + " Safari Version/8.0.0";
			_owsWebView.UIDelegate = new SmartWebViewUIDelegate();
			var cookie = _owsWebView.Configuration.WebsiteDataStore.HttpCookieStore;

			// Clears every cookie in the web view's store so each onboarding starts without an earlier
			// session.
			cookie.GetAllCookies(cookies =>
			{
				foreach (var c in cookies)
				{
					cookie.DeleteCookie(c, null);
				}
			});
			_owsWebView.NavigationDelegate = new SmartNavigationDelegate(this);

			// Autoresizing keeps it sized with the view, alongside the frame update in
			// ViewDidLayout.
			_owsWebView.TranslatesAutoresizingMaskIntoConstraints = true;
			View.AddSubview(_owsWebView);
			_owsWebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			_owsWebView.TranslatesAutoresizingMaskIntoConstraints = true;
			_owsWebView.Hidden = true;
		}

		public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
		{
			// Server-trust challenges that carry a trust object, basic auth and other methods all
			// get WebKit's default handling.
			if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
			{
				SecTrust trust = challenge.ProtectionSpace.ServerSecTrust;
				if (trust != null)
				{
					completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
				}
			}
			else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
			{
				// WebKit's default handling deals with basic user authorization
				completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
			}
			else
			{
				completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
			}
		}

		public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
		{

		}

		public void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
		{
			// Every navigation is allowed; the URL is only written to the console.
			var url = navigationAction.Request.Url;
			System.Console.WriteLine("Navigation Internal " + url);
			decisionHandler(WKNavigationActionPolicy.Allow);
		}
		public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
		{
			// The URL and error description are logged at info level; nothing is retried here.
			string msg = $"Failed OWS Navigation = {webView.Url}\n{error.Description}";
			System.Console.WriteLine(msg);
			BaseViewController._logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.LL_INFO, msg);
		}
		public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
		{
			string msg = $"Failed Provisional OWS Navigation = {webView.Url}\n{error.Description}";
			System.Console.WriteLine(msg);
			BaseViewController._logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.LL_INFO, msg);
		}
	}
}
