/*
 * Runs the setup page that connects to OWS. A view model is built once at construction. When the
 * view appears, the page subscribes to the view model and starts a timer; when it disappears, it
 * copies the view model's results to the setup helper and unsubscribes. Property-change
 * notifications from the view model and its OwsContentVm are handled on the main thread and drive
 * the UI: a lazily created SmartAppWebView is shown or hidden and given URLs, the progress header
 * changes, alerts appear, or the org selector segue runs. A ten-second timer steps the spinner
 * text, and the web view calls back through the ISmartWebViewHandler methods. Minimizing the
 * window skips both the hookup and the teardown, so handlers and timer stay in place across a
 * minimize and restore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using System.ComponentModel;
using WebKit;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_CustomControls;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.CoreVm;
using Gotham_Mac.SmartWebView;
using DryIoc;
using Gotham_Common;
using StandardStyles;

namespace Oobe.HpcOwsWowPrint
{
    public partial class StartOwsViewController : OobeViewController, ISmartWebViewHandler
    {
        #region Private members
        /// <summary>
        /// Static, so all instances of this controller share it; overwritten from the wizard's
        /// session each time the view is about to appear with a session present.
        /// </summary>
        private static Guid _currentSession;
        private OobeStartOwsViewModel _vm;
        private IResourceInstance _owsWebContentResource;
        private SmartAppWebView _owsWebView;
        /// <summary>
        /// Taken from the wizard's command arguments in ViewWillAppear; ViewWillDisappear writes
        /// the page's results into it, and that write is skipped while it is null.
        /// </summary>
        IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// Static and kept between ticks: a tick that finds SpinnerId already at 2 or more leaves
        /// whatever value it last held.
        /// </summary>
        private static SpinnerType _spinnerType;
        /// <summary>
        /// Created in ViewWillAppear and disposed either by its own callback once SpinnerId reaches
        /// 2 or by ViewWillDisappear; both paths null the field so a second dispose is avoided.
        /// </summary>
        private Timer _spinnerTimer;
        private TimerCallback _spinnerTimerDelegate;
        /// <summary>
        /// Guards ViewDidAppear so the web view setup and view-model initialization happen only on
        /// the first appearance of this instance.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Backing store for Progressing; set it through the property so key-value observers are
        /// notified.
        /// </summary>
        private bool _progressing;
        #endregion

        #region Constructors
        /// <summary>
        /// Every constructor path ends in Initialize, which guards on _vm so the view model is
        /// built only once per instance.
        /// </summary>
        public StartOwsViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public StartOwsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads from the main bundle using the nib name passed to the base constructor.
        /// </summary>
        public StartOwsViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }
        #endregion
        /// <summary>
        /// Builds the view model from the shared services held statically on BaseViewController
        /// plus a launcher resolved from the container. The OWS content resource is looked up again
        /// on every call, unlike the view model.
        /// </summary>
        void Initialize()
        {
            // one time initialization stuff
            if (_vm == null)
            {
                IHPLauncher launcher = TheContainer.Resolve<IHPLauncher>();

                // Had to create new view only for within OOBE since the device manager is injected into SmartApp rather than BaseViewController
                _vm = new OobeStartOwsViewModel(BaseViewController._deviceManager, launcher, BaseViewController._appSettings, BaseViewController._sysUtils, BaseViewController._logHelper, _devSettings); 
            }

            // Grab our OWS content from paper's store
            _owsWebContentResource = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OwsWebContent);
        }

        /// <summary>
        /// Registers this page's view model as the wizard's current one and starts in the
        /// progressing state with the connect text, until navigation or view-model changes replace
        /// it.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
            Progressing = true;
            ProgressHeader.StringValue = _resourceInstance.GetString("ConnectToOws.Text");
        }

        /// <summary>
        /// Exported with manual WillChangeValue/DidChangeValue calls so that anything observing the
        /// key "Progressing" through key-value observing sees every change.
        /// </summary>
        [Export("Progressing")]
        public bool Progressing
        {
            get { return _progressing; }
            set
            {
                WillChangeValue("Progressing");
                _progressing = value;
                DidChangeValue("Progressing");
            }
        }

        /// <summary>
        /// Runs on every display. The session and OWS communication setup runs only when the wizard
        /// has a session. The subscriptions and the spinner timer are skipped when the window was
        /// just restored from a minimize, because ViewWillDisappear also skipped the teardown when
        /// the window was minimized.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Called every time we display this view
            if (Wizard?.OobeSession != null)
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
                IOwsCommunication owsComm = TheContainer.Resolve<IOwsCommunication>();
                _oobeSetupHelper = args.OobeSetupHelper;


                // Called on each appearance that has a session, not only the first, with the
                // current command arguments and the container's OWS communication instance.
                _vm.FirstTimeInit(args, owsComm);
            }

            // With lazy loading we may be showing an LoginValueProp view
            if (BaseViewController.LastNSWinState != Gotham_Common.LAST_NSWIN_STATE.Did_Miniaturize)
            {
                if (_vm.OwsContentVm != null)
                {
                    // The same handler serves both the content view model and the outer view
                    // model; it tells the sources apart only by property name.
                    _vm.OwsContentVm.PropertyChanged += VM_PropertyChanged;
                }
                _vm.PropertyChanged += VM_PropertyChanged;
                _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged; 

                // The timer fires on a thread-pool thread, so the body is marshalled to the main
                // thread before it touches the view model or the UI.
                _spinnerTimerDelegate = new TimerCallback((state) =>
                {
                    InvokeOnMainThread(async() =>
                    {
                        LogHelper?.LogEnter(() => { return $"SpinnerTimerOnTick spinnerId:{_vm.OwsContentVm?.SpinnerId}"; });
                        
                        // Worked example starting at SpinnerId 0: the tick at 0 s raises it to 1,
                        // the tick at 10 s raises it to 2, and the tick at 20 s disposes the timer
                        // and re-sends text for 2. If OwsContentVm is null, both lifted
                        // comparisons are false and the text call below is skipped.
                        if(_vm.OwsContentVm?.SpinnerId <= 1)
                        {
                            _vm.OwsContentVm.SpinnerId++;

                            if(_vm.OwsContentVm?.IsUserSession ?? false )
                            {
                                _spinnerType = SpinnerType.Setup;
                            }
                            else
                            {
                                _spinnerType = SpinnerType.Normal;
                            }
                        }
                        else if(_vm.OwsContentVm?.SpinnerId >= 2)
                        {
                            if(_spinnerTimer != null)
                            {
                                _spinnerTimer.Dispose();
                                _spinnerTimer = null;
                            }
                        }

                        _vm.OwsContentVm?.ChangeSpinnerText(_vm.OwsContentVm.SpinnerId, _spinnerType);
                        
                        // keeps the handler awaitable so async warnings stay away
                        await Task.Delay(1);
                        
                        LogHelper?.LogExit(() => { return $"SpinnerTimerOnTick spinnerId:{_vm.OwsContentVm?.SpinnerId} type:{_spinnerType} interval:10"; });
                    });
                });
                // Due time 0 makes the first tick fire right away; later ticks fire every 10,000
                // ms until disposed.
                _spinnerTimer = new Timer(_spinnerTimerDelegate, this, 0, 10000);
            }
        }

        /// <summary>
        /// Declared async void, so an exception escaping here could not be observed by a caller.
        /// Initialize is therefore wrapped, and its failure is only logged, leaving the view model
        /// to surface the error itself.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            
            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != Gotham_Common.LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    if (_owsWebView == null)
                    {
                        // Reuses a web view that a NavigateUri or value-prop notification may
                        // already have created.
                        AddSmartWebView();
                    }

                    Utilities.SetWKWebViewMac(_owsWebView);
                    try
                    {
                        if (_vm != null)
                        {
                            // Runs only once per controller instance because of the _appeared
                            // guard above.
                            await _vm.Initialize();
                        }
                    }
                    catch(Exception e)
                    {
                        LogHelper?.LogException(() => { return nameof(StartOwsViewController); }, e); 
                        // Exception occurred during initialize so will display error and cancel later after user acknowledges.
                        // Catching to prevent system sending us to background.
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the web view matching the controller's view after each layout pass, alongside the
        /// autoresizing mask set in AddSmartWebView.
        /// </summary>
        public override void ViewDidLayout()
        {
            base.ViewDidLayout();

            // re-layout our WebView
            if (_owsWebView != null)
            {
                _owsWebView.Frame = View.Frame;
            }
        }

        // We are done with this view, signal a page transition
        public override void ViewWillDisappear()
        {
            // The whole teardown is wrapped so a failure while saving state or unsubscribing is
            // logged instead of escaping from the disappearance callback.
            try
            {
                base.ViewWillDisappear();
                // Minimizing fires this callback too; skipping here keeps subscriptions, the
                // content view model and the timer alive for the restore, matching the
                // Did_Miniaturize check in ViewWillAppear.
                if (BaseViewController.LastNSWinState != Gotham_Common.LAST_NSWIN_STATE.Will_Miniaturize)
                {
                    // Save state
                    if (_oobeSetupHelper != null && _vm.OwsContentVm != null)
                    {
                        // Save state string.
                        _oobeSetupHelper.CumulativeStateString.Append(_vm.OwsContentVm.CumulativeStateString);

                        // ExitOobeSetup is left unchanged only when the flow was cancelled and
                        // manual-install-then-exit is set, or when the user cancelled the NTV
                        // service. Example: cancelled, ManualInstallThenExit false,
                        // UserCancelledNtvService false gives ExitOobeSetup = true.
                        if (!_vm.OwsContentVm.IsFlowCancelled || !_oobeSetupHelper.ManualInstallThenExit)
                        {
                            if (!_oobeSetupHelper.UserCancelledNtvService)
                            {
                                _oobeSetupHelper.ExitOobeSetup = _vm.OwsContentVm.IsFlowCancelled;
                            }
                        }

                        // These results are copied before OwsContentVm is nulled below, which is
                        // why saving comes first.
                        _oobeSetupHelper.OwsCompleted = _vm.OwsContentVm.OwsSetupCompleted;
                        _oobeSetupHelper.FirstPrintUrl = _vm.OwsContentVm.FirstPrintUrl;
                        _oobeSetupHelper.PostOwsActivities = _vm.OwsContentVm.PostOwsActivities;
                    }

                    // All three handlers are removed only inside this block, so when OwsContentVm
                    // is already null, the outer view model and DeviceAuthentication subscriptions
                    // are not removed here.
                    if (_vm.OwsContentVm != null)
                    {
                        _vm.OwsContentVm.PropertyChanged -= VM_PropertyChanged;
                        _vm.PropertyChanged -= VM_PropertyChanged;
                        _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
                        // Dropping the content view model makes the null-conditional reads in the
                        // timer callback and elsewhere see null afterwards.
                        _vm.OwsContentVm = null;
                        _logHelper?.LogInfo(LogLevel.Verbose, "set _oobeStartOwsViewModel.OwsContentVm to null");
                    }

                    // Stop the status spinner
                    if(_spinnerTimer != null)
                    {
                        // Stops spinner updates when leaving the page; the field is nulled so the
                        // timer callback's own dispose check skips it.
                        _spinnerTimer.Dispose();
                        _spinnerTimer = null;
                    };
                }
            }
            catch(Exception e)
            {
                 // Errors are logged only, so leaving the page is not interrupted.
                 LogHelper?.LogException(() => 
                                         { return "Exception removing OWSContentVM Delegate"; }, e);
            }
        }

        /// <summary>
        /// The property name is copied before marshalling to the main thread. The case labels use
        /// nameof, which yields only the final member name, so a change with that name raised by
        /// either the outer view model or the content view model matches the same case.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName, msg = $"Property {prop} : ";
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(_vm.OwsContentVm.ShowUnrecoverableError):
                        msg += _vm.ShowUnrecoverableError;
                        if (_vm.ShowUnrecoverableError)
                        {
                            string body = _resourceInstance.GetString("UnrecoverableOdErrorBody.Text");
                            // Turns the support link's NavigateUri attribute into an Id, so the
                            // alert's web-link callback below receives the id "hpsupport" when the
                            // link is clicked.
                            body = body.Replace(@"NavigateUri=""#hpsupport""", @"Id=""hpsupport""");
                            body += "<br><br>";
                            body += _vm.LastError;
                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("UnrecoverableOdErrorTitle.Text"), body, null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("ExitButton.Content"), (int)AlertResultType.Cancel, true);
                            // The link callback is attached only when the body still contains an
                            // Id attribute after the replacement.
                            if (body.Contains(@"Id="))
                            {
                                alertArgs.GetWebLink((alert, linkArgs) =>
                                {
                                    if (linkArgs != null)
                                    {
                                        string linkId = linkArgs.Id;
                                        if (linkId == "hpsupport")
                                        {
                                            // Opens the support page in the default browser rather
                                            // than inside the setup window.
                                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://support.printvendor.example"));
                                        }
                                    }
                                });
                            }

                            AlertResultCommandArgs args = await DisplayAlert(alertArgs);

                            // Runs after the user dismisses the error alert, so the page finishes
                            // only once the error has been acknowledged.
                            await _vm.DoneHandler();
                        }

                        break;

                    case nameof(_vm.OwsContentVm.WaitingForData):
                        // Progress mirrors the wait, and the web view is hidden during it and
                        // shown again afterwards, when it exists.
                        Progressing = _vm.OwsContentVm.WaitingForData;
                        if (_vm.OwsContentVm.WaitingForData)
                        {
                            if (_owsWebView != null)
                                _owsWebView.Hidden = true;  // Hide the web view while we wait for data so they don't see partial data
                        }
                        else if (_owsWebView != null)
                            _owsWebView.Hidden = false;
                        msg += _vm.OwsContentVm.WaitingForData;
                        break;

                    case nameof(_vm.OwsContentVm.SpinnerText):
                        string spinnerText = _vm.OwsContentVm.SpinnerText;
                        if (!string.IsNullOrEmpty(spinnerText))
                        {
                            // Hide the web view while spinner so they don't see changing data
                            bool didHideWebView = false;
                            // Records whether this code hid the web view, so it is re-shown only
                            // if it was visible before; a web view that was already hidden stays
                            // hidden.
                            if (_owsWebView?.Hidden == false)
                            {
                                _owsWebView.Hidden = true;  
                                didHideWebView = true;
                            }

                            ProgressHeader.StringValue = spinnerText;
                            string spinnerTextLogMessage = "#### Spinner Message  = " + spinnerText;
                            _logHelper.LogInfo(LogLevel.Verbose, spinnerTextLogMessage);

                            if ((_owsWebView != null) && didHideWebView)
                                _owsWebView.Hidden = false;

                        }
                        break;

                    case nameof(_vm.OwsContentVm.NavigateUri):
                        msg += _vm.OwsContentVm.NavigateUri;
                        // The web view is created on demand here; AddSmartWebView assigns the
                        // field before its first await, so the field is set when LoadRequest runs.
                        if (_vm.OwsContentVm.NavigateUri != null)
                        {
                            Console.WriteLine("Navigating to " + _vm.OwsContentVm.NavigateUri);
                            if (_owsWebView == null)
                            {
                                AddSmartWebView();
                            }
                            _owsWebView.Hidden = false;   // Show the web view when we navigate to new URL
                            _logHelper.LogInfo(LogLevel.Verbose, () => "OWS Navigation URL = " + _vm.OwsContentVm.NavigateUri);
                            _owsWebView.LoadRequest(new NSUrlRequest(new NSUrl(_vm.OwsContentVm.NavigateUri)));
                        }
                        break;

                    case nameof(_vm.OwsContentVm.ShowCancelConfirmation):
                        // The cast requires the view model to be a CancelPageViewModel; any other
                        // type would throw an InvalidCastException on the main thread.
                        msg += ((CancelPageViewModel)_vm).ShowCancelConfirmation;
                        if (((CancelPageViewModel)_vm).ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    case nameof(_vm.OwsContentVm.ShowWebFrame):
                        msg += _vm.OwsContentVm.ShowWebFrame;
                        break;

                    case nameof(_vm.OwsContentVm.DisplayOrgSelector):
                        if (_vm.OwsContentVm.DisplayOrgSelector)
                        {
                            // PrepareForSegue configures the org selector that this segue
                            // presents.
                            PerformSegue("OrgSelectorSegue", this);
                        }
                        break;

                    case nameof(_vm.OwsContentVm.ShowLoginValueProp):
                        msg += _vm.OwsContentVm.ShowLoginValueProp;
                        // Progress is turned off while the login value-prop page is shown and back
                        // on when it is hidden.
                        Progressing = !_vm.OwsContentVm.ShowLoginValueProp;

                        if (_vm.OwsContentVm.ShowLoginValueProp && _vm.OwsContentVm.ValuePropWebUri != null)
                        {
                            // If we moved OwsWebView to an XIB don't need this here
                            if(_owsWebView == null)
                            {
                                AddSmartWebView();
                            }
                            Wizard.LeftButtonVisible = true;
                            Wizard.LeftButtonText = _owsWebContentResource.GetString("SkipButton/Content");
                            // Subscribed each time the value-prop page is shown with a URL; the
                            // left button then acts as Skip and routes to the cancel handler.
                            Wizard.LeftButtonClickEvent += Wizard_LeftButtonClickEvent;

                            Console.WriteLine("OWS ValueProp URL is " + _vm.OwsContentVm.ValuePropWebUri);
                            _owsWebView.Hidden = false;   // Show the web view when we navigate to new URL
                            _owsWebView.LoadRequest(new NSUrlRequest(new NSUrl(_vm.OwsContentVm.ValuePropWebUri)));
                        }
                        else
                        {
                            Wizard.LeftButtonVisible = false;
                        }
                        break;

                    case nameof(_vm.ShowSmbPrinterModal):
                        msg += _vm.ShowSmbPrinterModal;
                        // The SMB alert offers a single Done button; DoneHandler runs after the
                        // alert is dismissed.
                        if (_vm.ShowSmbPrinterModal)
                        {
                            // Show the dialog to share that it can't be supported
                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Information, _owsWebContentResource.GetString("SmbNotSupportedTitle.Text"), OobeViewController._resourceInstance.GetString("SmbNotSupportedBody.Text"), null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _owsWebContentResource.GetString("DoneBtn.Content"), (int)AlertResultType.Other, true, true);
                            AlertResultCommandArgs args = await DisplayAlert(alertArgs);

                            await _vm.DoneHandler();
                        }
                        break;

                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// For the org selector segue, a grey overlay is added over this page and handed to the
        /// selector, with this controller as presenter, the window frame for positioning, and the
        /// content view model as its data.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            if (segue.Identifier == "OrgSelectorSegue")
            {
                NSView overlay = AddGreyOverlay(null);
                OrgListSelectorViewController orgSelector = (segue.DestinationController as NSWindowController).ContentViewController as OrgListSelectorViewController;
                orgSelector.Presentor = this;
                orgSelector.WindowFrame = View.Window.Frame;
                orgSelector.Overlay = overlay;
                orgSelector.VM = _vm.OwsContentVm;
            }
        }

        /// <summary>
        /// Wired from the value-prop branch, so the left (Skip) button runs the cancel handler.
        /// </summary>
        private void Wizard_LeftButtonClickEvent(object sender, EventArgs e)
        {
            ((CancelPageViewModel)_vm).CancelButtonHandler();
        }

        // Confirm CancelSetup Selection
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms the cancel: if the value-prop page was showing, its skip is handled
            // first, then the confirmed-cancel handler runs.
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                if (_vm.OwsContentVm.ShowLoginValueProp)
                {
                    // They've Cancelled the Login Value Prop page with "Skip for Now"
                    ((CancelPageViewModel)_vm).CancelButtonHandler();
                }
                // Go back to Welcome page.
                ((CancelPageViewModel)_vm).CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                // Stop all the communications
                _vm.StopSession();
                // Not showing any confirmation dialog.
                ((CancelPageViewModel)_vm).ManualInstallHandler();
            }
            else
            {
                // A Cancel response just hides the confirmation dialog when it is showing; any
                // other response does nothing.
                if (args.Value == ConfirmCancelResponse.Cancel)
                {
                    if (((CancelPageViewModel)_vm).ShowCancelConfirmation)
                    {
                        // Remove confirmation dialog.
                        ((CancelPageViewModel)_vm).HideCancelDialog();
                    }
                }
            }
        }

        // Home Button Click
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // On the value-prop page, Home asks for confirmation first; on other pages it cancels
            // at once.
            if (_vm.OwsContentVm.ShowLoginValueProp)
            {
                Wizard.DisplayCancelConfirmation(_vm);
            }
            else
            {
                // Go back to Welcome page.
                ((CancelPageViewModel)_vm).CancelButtonHandler();
            }
        }

        /// <summary>
        /// Declared async void: the field is assigned and hidden right away, but the user-agent
        /// change, cookie clearing, delegates and the addition to the view all run only after the
        /// JavaScript result arrives.
        /// </summary>
        private async void AddSmartWebView()
        {
            _owsWebView = new SmartAppWebView(View.Frame, new WKWebViewConfiguration(), _sysUtils, _appSettings, _logHelper);
            _owsWebView.Hidden = true;
            var result = await _owsWebView.EvaluateJavaScriptAsync("navigator.userAgent");
            // Appends a Safari version token to the web view's own user agent string read just
            // above.
            _owsWebView.CustomUserAgent = result + " Safari Version/8.0.0";
            _owsWebView.UIDelegate = new SmartWebViewUIDelegate();

            // Clear any cookies. Although we did clear out the cookies in theContainer.Initialize(), we need to do this here just because its less risky
            NSHttpCookieStorage cookieStore = NSHttpCookieStorage.SharedStorage;
            // Per posts on MSDN, this is the way to delete all cookies: https://developer.xamarin.com/api/member/Foundation.NSHttpCookieStorage.DeleteCookie/p/Foundation.NSHttpCookie/
            foreach (NSHttpCookie cookie in cookieStore.Cookies)
            {
                // Cookies returns an array, so deleting each entry while iterating does not alter
                // the collection being walked.
                cookieStore.DeleteCookie(cookie);
            }

            // The navigation delegate forwards web view events to this controller's
            // ISmartWebViewHandler methods.
            _owsWebView.NavigationDelegate = new SmartNavigationDelegate(this);
            _owsWebView.TranslatesAutoresizingMaskIntoConstraints = true;
            View.AddSubview(_owsWebView);
            // Lets the web view resize with its superview; ViewDidLayout also resets its frame.
            _owsWebView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            _owsWebView.TranslatesAutoresizingMaskIntoConstraints = true;
        }

        #region ISmartWebViewHandler

        public void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Every branch, server trust included, passes default handling with no credential, so
            // the system makes the decision; the completion handler is invoked exactly once when
            // it is not null.
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                // Let the system validate the server certificate
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
            {
                // Basic authentication is not handled
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }

            _logHelper.LogInfo(LogLevel.Debug, $"HandleAuthenticationChallenge : {webView?.Url}");
        }

        /// <summary>
        /// Any completed navigation clears the header text and turns progress off, regardless of
        /// which page loaded.
        /// </summary>
        public void HandleFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // progress indicator and spinner off
            ProgressHeader.StringValue = "";
            Progressing = false;

            _logHelper.LogInfo(LogLevel.Debug, $"HandleFinishNavigation : {webView?.Url}");
        }

        public void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            NSUrl navUrl = navigationAction.Request.Url;
            Console.WriteLine("Navigation Internal " + navUrl);

            // Every navigation is allowed; the URL is only written to the console and the log.
            decisionHandler(WKNavigationActionPolicy.Allow);
            _logHelper.LogInfo(LogLevel.Debug, $"HandleDecidePolicy : {navUrl}");
        }

        public void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            // Failures are only logged; no alert is shown and progress is left as it was.
            string message = "Failed OWS Navigation = " + webView.Url;
            message += "\n" + error.Description;
            Console.WriteLine(message);
            _logHelper.LogInfo(LogLevel.Debug, message);
        }

        public void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            // Provisional failures, which occur before content begins to arrive, are also only
            // logged.
            string message = "Failed Provisional OWS Navigation = " + webView.Url;
            message += "\n" + error.Description;
            Console.WriteLine(message);
            _logHelper.LogInfo(LogLevel.Debug, message);
        }
        #endregion
    }
}
