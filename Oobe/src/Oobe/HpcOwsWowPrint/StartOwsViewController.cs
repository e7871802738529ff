/*
 * Runs the OOBE step that hosts the OWS flow in an embedded WebKit view. Initialize builds the
 * view model unless one exists. ViewWillAppear passes the wizard's command arguments to the view
 * model, subscribes to its change events and starts a spinner timer. ViewDidAppear creates the web
 * view and awaits the view model's Initialize. ViewWillDisappear copies the flow's results into
 * the setup helper, unsubscribes and stops the timer. In between, property-change events are moved
 * to the main thread and turned into UI actions: showing or hiding the web view, loading URLs,
 * alerts, the org selector segue and the cancel dialog.
 */
#region

using System;
using AppKit;
using Foundation;
using DryIoc;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.OwsContentVm;
using StandardStyles;
using WebKit;

#endregion

namespace Oobe.HpcOwsWowPrint
{
    // ReSharper disable once IdentifierTypo
    [Register("StartOwsViewController")]
    public class StartOwsViewController : OobeViewController, Gotham_Mac.SmartWebView.ISmartWebViewHandler
    {
        #region Private Variables
        /// <summary>
        /// Created in Initialize when null. ViewWillDisappear sets its OwsContentVm to null, so the
        /// handlers that read OwsContentVm rely on it being set between appear and disappear.
        /// </summary>
        private OobeStartOwsViewModel _vm;

        /// <summary>
        /// Static, so every instance shares it; it is overwritten each time ViewWillAppear finds a
        /// wizard session.
        /// </summary>
        private static Guid _currentSession;

        /// <summary>
        /// Resource set for the Skip button text, the SMB alert title and the Done button text; the
        /// other strings come from _resourceInstance.
        /// </summary>
        private HPResourceInstance.Abstractions.IResourceInstance _owsWebContentResource;

        /// <summary>
        /// Created on first need by AddSmartWebView (ViewDidAppear, NavigateUri or
        /// ShowLoginValueProp) and starts hidden.
        /// </summary>
        private Gotham_Mac.SmartWebView.SmartAppWebView _owsWebView;

        /// <summary>
        /// Taken from the wizard's command arguments in ViewWillAppear; ViewWillDisappear writes
        /// results into it only when it is set.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;

        /// <summary>
        /// Static and kept between ticks, so a tick that does not pick a type passes the last
        /// chosen one to ChangeSpinnerText again.
        /// </summary>
        private static SpinnerType _spinnerType;

        /// <summary>
        /// Fires at once and then every 10 seconds; disposed either by its own tick once the
        /// spinner id reaches 2 or by ViewWillDisappear.
        /// </summary>
        private System.Threading.Timer _spinnerTimer;
        private System.Threading.TimerCallback _spinnerTimerDelegate;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Each construction path (native handle, nib decoding, code) ends in Initialize, so the
        /// view model and resource exist before the view loads.
        /// </summary>
        public StartOwsViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public StartOwsViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        public StartOwsViewController () : base ("NSView", NSBundle.MainBundle)
        {
            Initialize ();
        }
        #endregion
        /// <summary>
        /// Builds the view model from base-class services plus a launcher resolved from the
        /// container, only when _vm is still null; the web content resource is fetched on every
        /// call.
        /// </summary>
        void Initialize ()
        {
            // To shortcut resume, _vm will be null if not resuming.
            if (_vm == null)
            {
                var launcher = TheContainer.Resolve<IXVEVO.Jarvis.SysUtils.IHPLauncher>();
                _vm = new OobeStartOwsViewModel(_deviceManager, launcher, _appSettings, _sysUtils, _logHelper, _devSettings);
            }
            _owsWebContentResource = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OwsWebContent);
        }

        /// <summary>
        /// Publishes this step's view model to the wizard and starts in the progress state with the
        /// connecting header before any page loads.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
            Progressing = true;
            ProgressHeader.StringValue = _resourceInstance.GetString("ConnectToOws.Text");
        }

        private bool _progressing;

        [Export ("Progressing")]
        public bool Progressing
        {
            get { return _progressing; }
            set
            {
                // The will/did pair brackets the change so key-value observers bound to
                // "Progressing" see the new value; setting the field alone would not notify them.
                WillChangeValue ("Progressing");
                _progressing = value;
                DidChangeValue ("Progressing");
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Only with a wizard session does the view model get its first-time setup, with the
            // command arguments and a container-resolved OWS communication service.
            if (Wizard?.OobeSession != null)
            {
                _currentSession = Wizard.OobeSession;

                OobeExtCommandEventArgs oobeArgs = Wizard.OobeCommandArgs;
                var owsComm = TheContainer.Resolve<IXVEVO.OwsCommunication.Abstractions.IOwsCommunication>();
                _oobeSetupHelper = oobeArgs.OobeSetupHelper;

                _vm.FirstTimeInit(oobeArgs, owsComm);
            }

            // Skipped when the window is returning from being miniaturized; ViewWillDisappear
            // likewise keeps everything across Will_Miniaturize, so handlers are not added twice
            // and the timer is not restarted.
            if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                // OwsContentVm can be null here. One handler serves both the view model and its
                // content view model and tells them apart only by property name.
                if (_vm.OwsContentVm != null)
                {
                    _vm.OwsContentVm.PropertyChanged += VM_PropertyChanged;
                }
                _vm.PropertyChanged += VM_PropertyChanged;
                _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

                //turn on the spinner timer
                _spinnerTimerDelegate = state =>
                {
                    // Timer callbacks run on a pool thread, so the work is moved to the main
                    // thread. Starting from spinner id 0: the 0 s tick makes it 1, the 10 s tick
                    // makes it 2, and the 20 s tick disposes the timer; every tick still sends the
                    // current id and type to ChangeSpinnerText.
                    InvokeOnMainThread(async () =>
                    {
                        LogHelper?.LogEnter(() => $"SpinnerTimerOnTick spinnerId:{_vm.OwsContentVm?.SpinnerId}");
                        // With OwsContentVm null, this lifted comparison and the one below are
                        // false, so nothing changes and the spinner text call is skipped.
                        if (_vm.OwsContentVm?.SpinnerId <= 1)
                        {
                            _vm.OwsContentVm.SpinnerId++;
                            if (_vm.OwsContentVm?.IsUserSession == true)
                            {
                                _spinnerType = SpinnerType.Wait;
                            }
                            else
                            {
                                _spinnerType = SpinnerType.Long;
                            }
                        }
                        else if (_vm.OwsContentVm?.SpinnerId >= 2 && _spinnerTimer != null)
                        {
                            _spinnerTimer.Dispose();
                            _spinnerTimer = null;
                        }

                        _vm.OwsContentVm?.ChangeSpinnerText(_vm.OwsContentVm.SpinnerId, _spinnerType);
                        await System.Threading.Tasks.Task.Delay(1);
                        LogHelper?.LogExit(() => $"SpinnerTimerOnTick spinnerId:{_vm.OwsContentVm?.SpinnerId} type:{_spinnerType} interval:10");
                    });
                };

                // Due time 0 and period 10000 ms; the state argument is not read by the delegate.
                _spinnerTimer = new System.Threading.Timer(_spinnerTimerDelegate, this, 0, 10000);
            }
        }        

        /// <summary>
        /// Guards ViewDidAppear so that web view setup and view model initialization run once per
        /// controller even if the view appears again.
        /// </summary>
        private bool _appeared;

        /// <summary>
        /// Being async void, this method is the only place errors from _vm.Initialize can be seen;
        /// they are caught and logged below instead of escaping.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (_appeared == false)
            {
                _appeared = true;

                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    if (_owsWebView == null)
                    {
                        AddSmartWebView();
                    }
                    // AddSmartWebView returns at its first await, so by this point the web view
                    // exists but may not yet be in the view hierarchy or have its delegates.
                    IXVEVO.CoreVm.Utilities.SetWKWebViewMac(_owsWebView);

                    try
                    {
                        if (_vm != null)
                        {
                            await _vm.Initialize();
                        }
                    }
                    catch (Exception e)
                    {                        
                        LogHelper?.LogException (()=>"StartOwsViewController", e);
                    }
                }
            }                      
        }

        public override void ViewDidLayout ()
        {
            base.ViewDidLayout ();
            if (_owsWebView != null)
            {
                // Matches the web view to the view on every layout pass, in addition to its
                // autoresizing mask.
                _owsWebView.Frame = View.Frame;
            }
        }

        public override void ViewWillDisappear()
        {
            try
            {
                base.ViewWillDisappear();

                // Skipped while the window is about to miniaturize, so subscriptions, timer and
                // content view model survive until it is restored.
                if (LastNSWinState != LAST_NSWIN_STATE.Will_Miniaturize)
                {
                    if (_oobeSetupHelper != null && _vm.OwsContentVm != null)
                    {
                        // Adds the content view model's accumulated state text to the helper's
                        // own.
                        _oobeSetupHelper.CumulativeStateString.Append(_vm.OwsContentVm.CumulativeStateString);
                        // ExitOobeSetup is left alone only when the flow was cancelled and
                        // ManualInstallThenExit is set, or when the user cancelled the native
                        // service. Example: not cancelled, no native-service cancel, so
                        // ExitOobeSetup becomes false.
                        if (!_vm.OwsContentVm.IsFlowCancelled || !_oobeSetupHelper.ManualInstallThenExit)
                        {
                            if (!_oobeSetupHelper.UserCancelledNtvService)
                            {
                                _oobeSetupHelper.ExitOobeSetup = _vm.OwsContentVm.IsFlowCancelled;
                            }
                        }
                        _oobeSetupHelper.OwsCompleted = _vm.OwsContentVm.OwsSetupCompleted;
                        _oobeSetupHelper.FirstPrintUrl = _vm.OwsContentVm.FirstPrintUrl;
                        _oobeSetupHelper.PostOwsActivities = _vm.OwsContentVm.PostOwsActivities;
                    }

                    // Handlers are removed only when a content view model exists. Setting it to
                    // null afterwards makes the next appearance start from what FirstTimeInit
                    // provides.
                    if (_vm.OwsContentVm != null)
                    {
                        _vm.OwsContentVm.PropertyChanged -= VM_PropertyChanged;
                        _vm.PropertyChanged -= VM_PropertyChanged;
                        _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
                        _vm.OwsContentVm = null;
                        _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Information, "set _oobeStartOwsViewModel.OwsContentVm to null");
                    }

                    if (_spinnerTimer != null)
                    {
                        _spinnerTimer.Dispose();
                        _spinnerTimer = null;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper?.LogException(() => "Exception removing OWSContentVM Delegate", e);
            }
        }

        /// <summary>
        /// The property name is read at once, but each case reads the view model's current values
        /// when the main-thread block runs, which may be later than the event.
        /// </summary>
        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            var msg = "Property " + prop + " : ";

            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "ShowUnrecoverableError":
                        msg += _vm.ShowUnrecoverableError.ToString();
                        // Rewrites the NavigateUri link in the resource body into an Id= form so a
                        // click comes back through GetWebLink with that id. Two line breaks and
                        // the last error are appended before the alert is shown.
                        if (_vm.ShowUnrecoverableError)
                        {
                            var alertBody = _resourceInstance.GetString("UnrecoverableOdErrorBody.Text");
                            alertBody = alertBody.Replace("NavigateUri='#hpsupport'", "Id=hpsupport");
                            alertBody += "<br><br>";
                            alertBody += _vm.LastError;

                            var alertArgs = new Gotham_Common.AlertArguments(AlertStyle.Error, _resourceInstance.GetString("UnrecoverableOdErrorTitle.Text"), alertBody, null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("ExitButton.Content"), 1, true, true);
                            if (alertBody.Contains("Id="))
                            {
                                alertArgs.GetWebLink((alert, linkArgs) =>
                                {
                                    if (linkArgs != null && linkArgs.Id == "hpsupport")
                                    {
                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://support.printer-vendor.example"));
                                    }
                                });
                            }

                            // Waits for the user to dismiss the alert before DoneHandler runs.
                            var _ = await DisplayAlert(alertArgs);

                            await _vm.DoneHandler();
                        }
                        break;
                    case "WaitingForData":
                            // Progress mirrors WaitingForData; the web view is hidden while
                            // waiting and shown again once data is no longer awaited.
                            Progressing = _vm.OwsContentVm.WaitingForData;
                            if (_vm.OwsContentVm.WaitingForData)
                            {
                                if (_owsWebView != null)
                                {
                                    _owsWebView.Hidden = true;
                                }
                            }
                            else if (_owsWebView != null)
                            {
                                _owsWebView.Hidden = false;
                            }
                            msg += _vm.OwsContentVm.WaitingForData.ToString();
                        break;
                    case "SpinnerText":
                            string spinnerText = _vm.OwsContentVm.SpinnerText;
                            // Empty spinner text is ignored. Otherwise the header is updated while
                            // a visible web view is briefly hidden and then shown again, so its
                            // final visibility is unchanged.
                            if (!string.IsNullOrEmpty(spinnerText))
                            {
                                bool hidden = false;
                                //hide the webview if displayed
                                if(_owsWebView?.Hidden == false)
                                {
                                    _owsWebView.Hidden = true;
                                    hidden = true;
                                }
                                ProgressHeader.StringValue = spinnerText;
                                string msgTxt = ("#### Spinner Message  = " + spinnerText);
                                _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, msgTxt);

                                if (_owsWebView != null && hidden == true)
                                {
                                    _owsWebView.Hidden = false;
                                }
                            }
                        break;
                    case "NavigateUri":
                            msg += _vm.OwsContentVm.NavigateUri;
                            // A null URI does nothing. Otherwise the web view is created if
                            // needed, made visible and given the URI.
                            if( _vm.OwsContentVm.NavigateUri != null )
                            {
                                Console.WriteLine("Navigating to " + _vm.OwsContentVm.NavigateUri);
                                if (_owsWebView == null)
                                {
                                    AddSmartWebView();
                                }
                                _owsWebView.Hidden = false;
                                _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, ()=> "OWS Navigation URL = " + _vm.OwsContentVm.NavigateUri);
                                _owsWebView.LoadRequest(new NSUrlRequest(new NSUrl(_vm.OwsContentVm.NavigateUri)));
                            }
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                            // The user's answer comes back through HandleConfirmCancelClick.
                            if (_vm.ShowCancelConfirmation)
                                Wizard.DisplayCancelConfirmation(_vm);
                        break;

                    case "ShowWebFrame":
                        msg += _vm.OwsContentVm.ShowWebFrame.ToString();
                        break;

                    case "DisplayOrgSelector":
                            // PrepareForSegue wires the org selector that this segue opens.
                            if (_vm.OwsContentVm.DisplayOrgSelector)
                                PerformSegue("OrgSelectorSegue", this);
                        break;

                    case "ShowLoginValueProp":
                        msg += _vm.OwsContentVm.ShowLoginValueProp.ToString();
                        // Progress is turned off while the login value page is shown; in that case
                        // the wizard's left button becomes Skip and routes to
                        // Wizard_LeftButtonClickEvent, otherwise the left button is hidden.
                        Progressing = !_vm.OwsContentVm.ShowLoginValueProp;
                            if (_vm.OwsContentVm.ShowLoginValueProp && _vm.OwsContentVm.ValuePropWebUri != null )
                            {
                                if(_owsWebView == null)
                                {
                                    AddSmartWebView();
                                }
                                Wizard.LeftButtonVisible = true;
                                Wizard.LeftButtonText = _owsWebContentResource.GetString("SkipButton/Content");
                                Wizard.LeftButtonClickEvent += Wizard_LeftButtonClickEvent;                                
                                Console.WriteLine("OWS ValueProp URL is " + _vm.OwsContentVm.ValuePropWebUri);
                                _owsWebView.Hidden = false;
                                _owsWebView.LoadRequest(new NSUrlRequest(new NSUrl(_vm.OwsContentVm.ValuePropWebUri)));
                            }
                            else
                            {
                                Wizard.LeftButtonVisible = false;
                            }
                        break;

                    case "ShowSmbPrinterModal":
                        msg += _vm.ShowSmbPrinterModal.ToString();
                            // After the alert is dismissed, the web view is cleared with
                            // about:blank and DoneHandler returns the user to the start of OOBE.
                            if (_vm.ShowSmbPrinterModal)
                            {
                                _owsWebView.Hidden = true;
                                // Show the SMB alert to the user and when they close the alert, 
                                // put them back to the start of the OOBE process
                                var alertArgs = new Gotham_Common.AlertArguments(AlertStyle.Information, _owsWebContentResource.GetString("SmbNotSupportedTitle.Text"), _resourceInstance.GetString("SmbNotSupportedBody.Text"), null);
                                alertArgs.AddButton(AlertButtonStyle.Primary, _owsWebContentResource.GetString("DoneBtn.Content"), 1, true, true);
                                var _ = await DisplayAlert(alertArgs);
                                _owsWebView.Hidden = false;
                                _owsWebView.LoadRequest(new NSUrlRequest(new NSUrl("about:blank")));
                                await _vm.DoneHandler();
                            }
                        break;

                    default:
                        // Any other property name only adds "unhandled" to the message.
                        msg += "unhandled";
                        break;
                }
            });
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // Dims this view with a grey overlay and hands the org selector this presenter, the
            // window frame, the overlay and the content view model. The cast expects a window
            // controller whose content is an OrgListSelectorViewController.
            if (segue.Identifier == "OrgSelectorSegue")
            {
                var overlay = AddGreyOverlay();

                var wc = (segue.DestinationController as NSWindowController).ContentViewController as OrgListSelectorViewController;
                wc.Presentor = this;
                wc.WindowFrame = View.Window.Frame;
                wc.Overlay = overlay;
                wc.VM = this._vm.OwsContentVm;
            }
        }

        /// <summary>
        /// The Skip button goes to the same cancel handler the home button uses when no login value
        /// page is shown.
        /// </summary>
        void Wizard_LeftButtonClickEvent(object sender, EventArgs e)
        {
            _vm.CancelButtonHandler();
            return;
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok on the login value page runs the cancel handler first and then the
            // confirmed-cancel handler; Ok elsewhere runs only the latter.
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
                // Delete the OWS cookies (about.blank) before Go to Manual Install page
                _vm.StopSession();

                // The session is stopped before the manual install page is opened.
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Back)
            {
                // Back closes the dialog only if the view model still shows it.
                if (_vm.ShowCancelConfirmation)
                    _vm.HideCancelDialog();
            }
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // On the login value page the home button asks for confirmation; elsewhere it cancels
            // at once.
            if (_vm.OwsContentVm.ShowLoginValueProp)
                Wizard.DisplayCancelConfirmation(_vm);
            else
                _vm.CancelButtonHandler();
        }

        #region SmartWebView Navigation

        /// <summary>
        /// Async void: the caller gets control back at the user-agent await, with _owsWebView
        /// already set and hidden. The user agent, delegates, cookie clearing and adding it as a
        /// subview all happen after that await.
        /// </summary>
        async void AddSmartWebView()
        {
            _owsWebView = new Gotham_Mac.SmartWebView.SmartAppWebView(View.Frame, new WKWebViewConfiguration(), _sysUtils, _appSettings, _logHelper);
            _owsWebView.Hidden = true;
            // Use Safari user agent to get the account sign-in working correctly
            var userAgent = await _owsWebView.EvaluateJavaScriptAsync("navigator.userAgent");
            // Appends the Safari version suffix to whatever agent the page reports; a null result
            // gives just the suffix.
            _owsWebView.CustomUserAgent = userAgent?.ToString() + " Safari Version/8.0.0";
            _owsWebView.UIDelegate = new Gotham_Mac.SmartWebView.SmartWebViewUIDelegate();
            // Deletes every cookie in the shared NSHttpCookieStorage before the navigation
            // delegate is attached.
            var cookieJar = NSHttpCookieStorage.SharedStorage;
            foreach (NSHttpCookie cookie in cookieJar.Cookies)
            {
                cookieJar.DeleteCookie(cookie);
            }
            // The delegate is given this controller, which implements ISmartWebViewHandler through
            // the Handle methods below.
            _owsWebView.NavigationDelegate = new Gotham_Mac.SmartWebView.SmartNavigationDelegate(this);
            _owsWebView.TranslatesAutoresizingMaskIntoConstraints = true;
            View.AddSubview(_owsWebView);
            _owsWebView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
            _owsWebView.TranslatesAutoresizingMaskIntoConstraints = true;
        }

        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Both branches choose default handling with no credential; the completion handler
            // runs before the log line.
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                // Let the system evaluate the server certificate
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);

            _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, $"HandleAuthenticationChallenge : {webView?.Url}");
        }

        public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Any finished navigation clears the header and ends the progress state.
            ProgressHeader.StringValue = "";
            Progressing = false;
            _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, $"HandleFinishNavigation : {webView?.Url}");
        }

        public void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            NSUrl url = navigationAction.Request.Url;
            Console.WriteLine("Navigation Internal " + url);
            // Every navigation request is allowed; its URL is only written out and logged.
            decisionHandler(WKNavigationActionPolicy.Allow);
            _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, $"HandleDecidePolicy : {url}");
        }

        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            // A failed load is only logged; the UI stays as it is, including any progress state.
            var errTxt = "Failed OWS Navigation = " + webView.Url + "\n" + error.Description;
            Console.WriteLine(errTxt);
            _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, errTxt);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            // Failures before a page begins loading are treated the same: logged, UI unchanged.
            var errTxt = "Failed Provisional OWS Navigation = " + webView.Url + "\n" + error.Description;
            Console.WriteLine(errTxt);
            _logHelper.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, errTxt);
        }

        #endregion

        #region Outlets

        [Outlet]
        NSView BrowserCustomView { get; set; }

        [Outlet]
        TitleText LblHeader { get; set; }

        [Outlet]
        ProgressIndicator ProgressCtl { get; set; }

        [Outlet]
        NSTextFieldCell ProgressHeader { get; set; }

        /// <summary>
        /// Each outlet is disposed and then set to null, so a repeated call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BrowserCustomView != null)
            {
                BrowserCustomView.Dispose();
                BrowserCustomView = null;
            }

            if (LblHeader != null)
            {
                LblHeader.Dispose();
                LblHeader = null;
            }

            if (ProgressCtl != null)
            {
                ProgressCtl.Dispose();
                ProgressCtl = null;
            }

            if (ProgressHeader != null)
            {
                ProgressHeader.Dispose();
                ProgressHeader = null;
            }
        }

        #endregion
    }
}
