/*
 * Hosts a web view for the reset step and drives it from a reset view model. The controller reacts
 * to the model's property changes by loading pages, showing a busy sheet, showing an error alert
 * or asking the wizard to confirm a cancel, and it passes the user's choices back to the model's
 * handlers. The model is built once in ViewWillAppear. ViewDidAppear subscribes to it, creates the
 * web view and then starts the model, and ViewWillDisappear unsubscribes. Navigations to the
 * hpsmart scheme are cancelled in the web view and handed to the model as callbacks, while other
 * navigations load normally.
 */
using AppKit;
using DryIoc;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using Gotham_Mac.SmartWebView;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Foundation;
using IXVEVO.OwsCommunication.Abstractions;
using WebKit;
using IXVEVO.ExtensionsVm.OobeSetup;

namespace Oobe.ConnectClient
{
    public partial class ResetBeaconViewController : OobeViewController, ISmartWebViewHandler
    {
        /// <summary>
        /// Created on the first ViewWillAppear and kept afterwards; every later handler assumes it
        /// is non-null.
        /// </summary>
        private OobeResetBeaconViewModel _vm = null;
        private SmartAppWebView _smartWebView;
        /// <summary>
        /// Created lazily when the finding dialog is shown and set to null when it is dismissed, so
        /// each showing after a dismissal uses a fresh instance.
        /// </summary>
        private BusyModalWithTextViewController _busyViewController;

        #region Constructors

        // Called when created from unmanaged code
        public ResetBeaconViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ResetBeaconViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ResetBeaconViewController():base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        #endregion

        #region Private Functions

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The null check means the model is created and FirstTimeInit runs once, although
            // ViewWillAppear can run many times.
            if (_vm == null)
            {
                var launcher = Resolver.Resolve<IHPLauncher>(BaseViewController.TheContainer);
                _vm = new OobeResetBeaconViewModel(_deviceManager, launcher, _appSettings, _sysUtils, _logHelper, _devSettings);
                _vm.FirstTimeInit(Wizard.OobeCommandArgs, Resolver.Resolve<IOwsCommunication>(BaseViewController.TheContainer));
                // Fills the inherited resource field that the busy sheet and the error alert read
                // their strings from.
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            }
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            // When the window's last state was miniaturization, setup is skipped so the existing
            // web view and model are not built again.
            if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                // Subscribing before Initialize lets property changes raised while the model
                // starts reach the handler.
                _vm.PropertyChanged += _vm_PropertyChanged;
                // AddWebView assigns the web view field before its first await, so the next line
                // already sees the new view, even though its user agent and delegates are set
                // later.
                AddWebView();
                IXVEVO.CoreVm.Utilities.SetWKWebViewMac(_smartWebView);
                await _vm.Initialize();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= _vm_PropertyChanged;
        }

        private async Task CopyCookieToWebviewWithHandler(Action completionHandler)
        {
            _logHelper.LogEnter("Enter CopyCookieToWebviewWithHandlerAsync");
            // Awaits the cookie banner update for the current URI before the handler runs, so the
            // page request follows it; the exit log is written only after the handler returns.
            await IXVEVO.CoreVm.Utilities.CheckAndUpdateCookieBanner(_vm.NavigateUri, _sysUtils, _appSettings, _logHelper);
            completionHandler();
            _logHelper.LogExit("Exit CopyCookieToWebviewWithHandlerAsync");
        }

        #endregion

        #region Event Handlers

        private async void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string message = $"Property {e.PropertyName} : ";
            Console.WriteLine(message);
            // Dispatches on the changed property's name; names not listed here are ignored.
            switch (e.PropertyName)
            {
                case nameof(_vm.NavigateUri):
                    {
                        message += nameof(_vm.NavigateUri);
                        // A null URI loads nothing; otherwise the load is posted to the main
                        // thread, because WebKit views must be used there and the callback runs
                        // after an await.
                        if (_vm.NavigateUri != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Debug1,()=>$" NavigateUri is { _vm.NavigateUri}");
                            await CopyCookieToWebviewWithHandler(() =>
                            {
                                BaseViewController._logHelper?.LogInfo(LogLevel.Debug1, "About to load the URL");
                                InvokeOnMainThread(() =>
                                {
                                    _smartWebView.LoadRequest(new NSUrlRequest(new NSUrl(_vm.NavigateUri)));
                                });
                            });
                        }
                        break;
                    }
                case (nameof(_vm.ShowFindingDialog)):
                    {
                        message += nameof(_vm.ShowFindingDialog);
                        AppDelegate del = NSApplication.SharedApplication.Delegate as AppDelegate;
                        // True presents the sheet, instantiating it from the ConnectClient
                        // storyboard only when none exists; IsAlertDisplaying on the app delegate
                        // stays raised while the sheet is shown.
                        if (_vm.ShowFindingDialog)
                        {
                            if (_busyViewController == null)
                            {
                                var controller = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                                _busyViewController = (BusyModalWithTextViewController)controller.InstantiateControllerWithIdentifier("BusyModalWithTextId");
                            }
                            var message1 = _resourceInstance.GetString("SearchForPrinters.Text");
                            _busyViewController.ProgressText = message1;
                            del.IsAlertDisplaying = true;
                            PresentViewControllerAsSheet(_busyViewController);
                        }
                        else
                        {
                            // False does nothing unless a sheet exists; otherwise it clears the
                            // flag, dismisses and drops the sheet, then brings the application to
                            // the front.
                            if (_busyViewController != null)
                            {
                                del.IsAlertDisplaying = false;
                                DismissViewController(_busyViewController);
                                _busyViewController = null;
                                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                            }
                        }
                        break;
                    }
                case (nameof(_vm.ShowResetErrorDialog)):
                    {
                        if(_vm.ShowResetErrorDialog)
                        {
                            // Set the header text
                            var headerText = _resourceInstance.GetString("ResetErrorHeader.Text");

                            // Set the description text
                            var descText1 = _resourceInstance.GetString("ResetErrorDesc.Text");
                            var descText2 = _resourceInstance.GetString("ResetErrorDesc2.Text");
                            // The two description strings are joined by a newline into one alert
                            // body.
                            var description = descText1;
                            description += Environment.NewLine;
                            description += descText2;

                            // Set the telescope button text
                            var telescopeText = _resourceInstance.GetString("ShowMeHow.Content");

                            // Set the primary button text
                            var primaryButtonText = _resourceInstance.GetString("TryAgainButton.Content");

                            // Display the modal
                            var args = new AlertArguments(AlertStyle.Error, headerText,
                                description);

                            // The button ids decide the outcome below: 1 is the primary try-again
                            // button and 2 is the show-me-how button.
                            args.AddButton(AlertButtonStyle.Primary, primaryButtonText, 1, true,true);
                            args.AddButton(AlertButtonStyle.Secondary, telescopeText, 2, true, true);

                            var result = await DisplayAlert(args);
                            
                            // A null result does nothing; a value of 2 calls ShowMeHowHandler, and
                            // any other value, such as 1, calls TryAgainHandler.
                            if (result != null)
                            {
                                if (result.Value == 2)
                                {
                                    _vm.ShowMeHowHandler();
                                }
                                else
                                {
                                    _vm.TryAgainHandler();
                                }
                            }
                        }

                        break;
                    }   
                case (nameof(_vm.ShowCancelConfirmation)):
                    {
                        message += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            // The user's answer comes back through HandleConfirmCancelClick.
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                    }
                    break;
            }
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms the cancel, Install switches to manual install, and Cancel hides the
            // dialog; any other response is ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The home button is treated as a cancel request on the model.
            _vm.CancelButtonHandler();
        }

        #endregion

        #region Web

        async void AddWebView()
        {
            // Starts at the view's current frame; the autoresizing mask set below keeps it sized
            // with the view.
            _smartWebView = new SmartAppWebView(View.Frame, new WebKit.WKWebViewConfiguration(), _sysUtils, _appSettings, _logHelper);

            // Reads the web view's default user agent by script and appends a fixed suffix, so the
            // custom agent extends the default rather than replacing it.
            NSObject result = await _smartWebView.EvaluateJavaScriptAsync("navigator.userAgent");
            _smartWebView.CustomUserAgent = result + " Safari Version/8.0.0";
            _smartWebView.UIDelegate = new SmartWebViewUIDelegate();
            // Navigation events come back to this controller through the handler methods below.
            _smartWebView.NavigationDelegate = new SmartNavigationDelegate(this);
            View.AddSubview(_smartWebView);
            _smartWebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            _smartWebView.TranslatesAutoresizingMaskIntoConstraints = true;
        }

        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Server trust and any other method, HTTP Basic included, fall back to the system's
            // default handling.
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                if (challenge.ProtectionSpace.ServerSecTrust != null)
                    completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
        }

        public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            BaseViewController._logHelper?.LogEnter("Navigation completed");
        }

        public async void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            NSUrl nsurl = navigationAction.Request.Url;
            Console.WriteLine("Navigation Internal " + nsurl);

            // The comparison is exact and case-sensitive; a matching URL is awaited in the model's
            // callback handler and then cancelled, so the web view never loads it.
            if (nsurl.Scheme == "hpsmart")
            {
                await _vm.HandleCallback(nsurl);
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                // Every other scheme, http and https included, loads normally.
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }

        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            // Failures are only written to the console; the model is not notified.
            Console.WriteLine("Failed OWS Navigation = " + webView.Url + "\n" + error.Description);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            Console.WriteLine("Failed Provisional OWS Navigation = " + webView.Url + "\n" + error.Description);
        }
        #endregion

    }
}
