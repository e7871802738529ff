/*
 * Runs the last page of the printer setup wizard, along with the web view delegates used by the
 * wizard's web pages. Every instance of the page shares one static view model. That model is set
 * up again only when the wizard session changes. Its property changes are sent to the main thread,
 * where LoadFirstPrint picks which tab and button text to show. On the first appearance, the page
 * compares a stored list of installed printers with the current one to find the URL of a newly
 * added printer. The buttons make sure a device is selected, then pass the action to the view
 * model.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using Security;
using StandardStyles;
using WebKit;


namespace Oobe.HpcOwsWowPrint
{
    [Register ("OobeCongratsViewController")]
    public class OobeCongratsViewController : OobeViewController
    {
        /// <summary>
        /// Static, so it outlives each controller instance; ViewWillAppear compares it with
        /// Wizard.OobeSession so that FirstTimeInit runs once per wizard session rather than once
        /// per page instance.
        /// </summary>
        static Guid _currentSession;
        NativePrintHelper _nativePrinter;
        /// <summary>
        /// Static and created only by the first Initialize call; every later controller reuses the
        /// same view model and its state.
        /// </summary>
        static OobeCongratsViewModel _vm;
        private const string BONJOUR_PREFIX = "dnssd://";
        private const string AIRPRINT_PREFIX = "ipps://";
        private const string IPPUSB_PREFIX = "ippusb://";
        /// <summary>
        /// Per instance, so the async setup in ViewDidAppear runs at most once for each controller.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Holds the DeviceUrl of the first printer found by GetSelectedDeviceUrl; stays empty when
        /// no new printer is found.
        /// </summary>
        private string _macDevUrl = "";

        /// <summary>
        /// The numeric values are passed to SelectAt as tab indexes, so their order must match the
        /// tab order of FirstPrintExpTab: 0 is the preview tab and 1 is the normal tab.
        /// </summary>
        private enum TabViewSelection
        {
            FirstPrintExp,
            NormalPrintExp
        }

		[Outlet]
        NSTabViewItem CongratsTab { get; set; }

		[Outlet]
        NSImageView DefaultPrinterImage { get; set; }

		[Outlet]
        NSTabView FirstPrintExpTab { get; set; }

		[Outlet]
        NSImageView PreviewImage { get; set; }

		[Outlet]
        NSLayoutConstraint PrinterImageLeadingConstraint { get; set; }

		[Outlet]
        NSLayoutConstraint PrinterNameLeadingConstraint { get; set; }

		[Outlet]
        NSTabViewItem SelectedLanguageTab { get; set; }

		[Outlet]
        NSTextField SetupCompleteHeader { get; set; }

		[Outlet]
        NSTextField SetupCompleteHeader2 { get; set; }

		[Outlet]
        NSImageView SetUpCompleteImageView { get; set; }

		[Outlet]
        NSTextField SetupCompleteMessage1 { get; set; }

		[Outlet]
        SubtitleText SetupCompleteMessage2 { get; set; }

		[Outlet]
        NSTextField SetupCompleteMessageC1 { get; set; }

		[Outlet]
        NSTextField SetupCompleteMessageC2 { get; set; }

		[Outlet]
        BodyText SetupCompletePrinter { get; set; }

		[Outlet]
        NSTextField SetupCompletePrinter2 { get; set; }

		public OobeCongratsViewController(nint handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public OobeCongratsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public OobeCongratsViewController() : base("SetupCompleteView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// All three constructors call this; the null check makes the shared view model be built
        /// only once, using the dependencies of whichever instance comes first.
        /// </summary>
        void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeCongratsViewModel(_deviceManager, _appSettings, _logHelper);
            }
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The wizard gets the shared view model so it can route wizard-level actions to this
            // page's model.
            Wizard.CurrentOobeVm = _vm;
            this.SetupCompleteHeader.StringValue = _resourceInstance.GetString("LetsPrint.Text");
            this.SetupCompleteMessage1.StringValue = _resourceInstance.GetString("SetupCompleteDesc.Text");
            this.SetupCompleteMessage1.Font = NSFont.FromFontName("HPSimplified-Light", 18f);
            this.SetupCompleteMessage2.StringValue = _resourceInstance.GetString("ChooseFileNote.Text");
            this.SetupCompleteMessage2.Font = NSFont.FromFontName("HPSimplified-Light", 18f);
            this.SetupCompleteHeader2.StringValue = _resourceInstance.GetString("LetsPrint.Text");
            this.SetupCompleteMessageC1.StringValue = _resourceInstance.GetString("ChooseFileMessage.Text");
            this.SetupCompleteMessageC1.Font = NSFont.FromFontName("HPSimplified-Light", 18f);
            this.SetupCompleteMessageC2.StringValue = _resourceInstance.GetString("ChooseFileNote.Text");
            this.SetupCompleteMessageC2.Font = NSFont.FromFontName("HPSimplified-Light", 18f);
            SysUtils.GetOsVersion();

            // WantsLayer must be set first so each tab view is layer-backed and has a Layer whose
            // background can be painted white.
            foreach (var tabItem in FirstPrintExpTab.Items)
            {
                tabItem.View.WantsLayer = true;
                tabItem.View.Layer.BackgroundColor = NSColor.White.CGColor;
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // A Guid comparison: a new wizard session gets a new value, so a returning page in the
            // same session skips reinitialising the model and resetting the selected device.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                var oobeArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(oobeArgs);
                _deviceManager.SelectedItem = oobeArgs.OobeSetupHelper.CurrentDevice;
            }
            // Subscribed on every appearance and removed in ViewWillDisappear; this pairing keeps
            // exactly one handler attached while the page is visible.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
                // When the window was last miniaturized the setup is skipped, and because
                // _appeared is already true, later appearances of this instance do not run it
                // either.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize) 
                {
					// The model's Initialize is awaited before the printer URL lookup, so the two
					// steps never overlap.
					await _vm.Initialize();
                    await GetSelectedDeviceUrl();
                }
            }
        }

        /// <summary>
        /// Checks three cases in order. A canned image stream wins, then a preview image path, then
        /// the normal tab when no first-print screen is wanted. If none apply, for example when
        /// ShowFirstPrintScreen is true but no image is ready yet, the tab and button text stay as
        /// they were.
        /// </summary>
        void LoadFirstPrint()
        {
            if (_vm.ShowFirstPrintCannedImage && _vm.FirstPrintCannedImage != null)
            {
                _logHelper?.LogInfo("WowPrint displaying CannedImage");
                // Rewinds the shared stream, because an earlier call may already have read it to
                // the end, and NSImage.FromStream reads from the current position.
                _vm.FirstPrintCannedImage.Seek(0, System.IO.SeekOrigin.Begin);
                PreviewImage.Image = NSImage.FromStream(_vm.FirstPrintCannedImage);
                FirstPrintExpTab.SelectAt((int)TabViewSelection.FirstPrintExp);
                //Continue btn is renamed to Print
                Wizard.RightButtonText = _resourceInstance.GetString("Print.Content");
            }
            else if (!_vm.ShowFirstPrintCannedImage && !string.IsNullOrEmpty(_vm.FirstPrintPreviewImage))
            {
                _logHelper?.LogInfo(() => $"WowPrint displaying FirstPrintPreviewImage - {_vm.FirstPrintPreviewImage}");
                // FirstPrintPreviewImage is treated as a file path here, not as image data.
                PreviewImage.Image = new NSImage(_vm.FirstPrintPreviewImage);
                FirstPrintExpTab.SelectAt((int)TabViewSelection.FirstPrintExp);
                //Continue btn is renamed to Print
                Wizard.RightButtonText = _resourceInstance.GetString("Print.Content");
            }
            else if (!_vm.ShowFirstPrintScreen)
            {
                _logHelper?.LogInfo("Congrats page displaying NormalPrintExp tab");
                // Shown only on this branch; the preview branches above leave its Hidden state
                // untouched.
                DefaultPrinterImage.Hidden = false;

                FirstPrintExpTab.SelectAt((int)TabViewSelection.NormalPrintExp);
                //Print btn is renamed to Continue 
                Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
            }
        }

        /// <summary>
        /// Logs each change. ShowCancelConfirmation becoming true logs "Property
        /// ShowCancelConfirmation : True" and opens the cancel dialog. The four first-print
        /// properties reload the tabs but add nothing to the message. Any other property logs
        /// "unhandled".
        /// </summary>
        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : ";
            // InvokeOnMainThread runs the block on the UI thread before returning, so msg already
            // has its suffix when it is logged below.
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case nameof(_vm.ShowCancelConfirmation):
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case nameof(_vm.ShowFirstPrintCannedImage):
                        LoadFirstPrint();
                        break;
                    case nameof(_vm.ShowFirstPrintScreen):
                        LoadFirstPrint();
                        break;
                    case nameof(_vm.FirstPrintDocument):
                        LoadFirstPrint();
                        break;
                    case nameof(_vm.FirstPrintCannedImage):
                        LoadFirstPrint();
                        break;
                    default:
                        msg += "unhandled";
                        break;
                };
            });
            _logHelper?.LogInfo(msg);
        }

		public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // Ensures the device manager has a device before the model handles the cancel.
            SetSelectedItemIfNull();
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Loads the saved printer list from "InstalledDevicesList.xml" through app storage, reads
        /// the currently installed printers, and logs both lists. It keeps the URL of the first
        /// printer that is not in the saved list.
        /// </summary>
        private async System.Threading.Tasks.Task GetSelectedDeviceUrl()
        {
            List<HPPmPrinter> lastList;
            List<HPPmPrinter> newList;
            _logHelper.LogEnter("Finding newly installed printers.");

            List<SmartAppDeviceDataContract> lastInstalledPrinters = new List<SmartAppDeviceDataContract>();
            var saveTask = _appStorage.Restore<HPPmPrinter>("InstalledDevicesList.xml");

            lastList = await saveTask;
            if (lastList.Count > 0)
            {
                _logHelper?.LogInfo(() => $"Previously installed devices: {lastList.Count}");
                foreach (var lastPrinter in lastList)
                {
                    _logHelper?.LogInfo(() => "==> " + lastPrinter.Name);
                }
            }

            newList = GetCurrentlyInstalledPrinters();
            if (newList.Count > 0)
            {
                _logHelper?.LogInfo(() => $"Currently installed devices: {newList.Count}");
                foreach (var newPrinter in newList)
                {
                    _logHelper?.LogInfo(() => "==> " + newPrinter.Name);
                }
            }

            // Example: saved [A, B] and current [A, B, C] gives [C], so _macDevUrl becomes C's
            // DeviceUrl; if the lists match, the field keeps its old value.
            var newPrinters = GetNewPrinters(lastList, newList);
            if (newPrinters.Count > 0)
            {
                this._macDevUrl = newPrinters[0].DeviceUrl;
            }
            else
            {
                _logHelper?.LogInfo("No newly installed devices found.");
            }
        }

        /// <summary>
        /// A current printer counts as old only if one saved entry matches both DeviceUrl and Name.
        /// A printer renamed at the same URL therefore shows up as new. Duplicate entries in
        /// newList are each added, and the output keeps the order of newList.
        /// </summary>
        List<IXVEVO.ExtensionsVm.OobeSetup.HPPmPrinter> GetNewPrinters(List<HPPmPrinter> lastList, List<HPPmPrinter> newList)
        {
            var outputList = new List<HPPmPrinter>();
            foreach (var newPrinter in newList)
            {
                var lastPrinterEntry = lastList.Find(obj => obj.DeviceUrl.Equals(newPrinter.DeviceUrl) && obj.Name.Equals(newPrinter.Name));
                if (lastPrinterEntry == null)
                {
                    outputList.Add(newPrinter);
                }
            }

            return outputList;
        }

        /// <summary>
        /// With a first-print document ready, this builds a file URL for its path and then calls
        /// the model's skip handler. In every other case it advances through the next handler.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
		{
            SetSelectedItemIfNull();
			if (_vm.ShowFirstPrintScreen && _vm.FirstPrintDocument != null)
			{
				var items = new List<NSUrl>();

				var url = NSUrl.FromFilename(_vm.FirstPrintDocument.Path);

				items.Add(url);
				_vm.SkipButtonHandler();
			}
			else
			{
				_vm.NextButtonHandler();
			}
		}

		public override void HyperLinkMiddleButtonClick(object sender, EventArgs args)
        {
            SetSelectedItemIfNull();
            // The middle link skips the rest through the model, after the same device check as the
            // other buttons.
            _vm.SkipButtonHandler();
        }

        /// <summary>
        /// The device presence may not be detected yet when this page is entered,
        /// hence marking the current device online and assigning it as the selected device
        /// </summary>
        private void SetSelectedItemIfNull()
        {
            if (_deviceManager.SelectedItem == null)
            {
                // The != true test treats a null answer from the null-conditional chain as not
                // online. The flag is set only when the device does not already report itself
                // online.
                if (Wizard?.OobeCommandArgs.OobeSetupHelper.CurrentDevice.IsOnline != true)
                {
                    Wizard.OobeCommandArgs.OobeSetupHelper.CurrentDevice.Discovery.Network.IsOnline = true;
                }
                _deviceManager.SelectedItem = Wizard?.OobeCommandArgs.OobeSetupHelper.CurrentDevice;
            }
        }

		public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			// Any response other than these three does nothing.
			if (args.Value == ConfirmCancelResponse.Ok)
			{
				_vm.CancelConfirmedHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Install)
			{
				_vm.ManualInstallHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Donotshow)
			{
				_vm.HideCancelDialog();
			}
		}

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks let this run safely more than
        /// once and skip outlets the nib never connected.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (CongratsTab != null)
            {
                CongratsTab.Dispose();
                CongratsTab = null;
            }

            if (FirstPrintExpTab != null)
            {
                FirstPrintExpTab.Dispose();
                FirstPrintExpTab = null;
            }

            if (PreviewImage != null)
            {
                PreviewImage.Dispose();
                PreviewImage = null;
            }

            if (PrinterImageLeadingConstraint != null)
            {
                PrinterImageLeadingConstraint.Dispose();
                PrinterImageLeadingConstraint = null;
            }

            if (PrinterNameLeadingConstraint != null)
            {
                PrinterNameLeadingConstraint.Dispose();
                PrinterNameLeadingConstraint = null;
            }

            if (SelectedLanguageTab != null)
            {
                SelectedLanguageTab.Dispose();
                SelectedLanguageTab = null;
            }

            if (SetupCompleteHeader != null)
            {
                SetupCompleteHeader.Dispose();
                SetupCompleteHeader = null;
            }

            if (SetupCompleteHeader2 != null)
            {
                SetupCompleteHeader2.Dispose();
                SetupCompleteHeader2 = null;
            }

            if (SetUpCompleteImageView != null)
            {
                SetUpCompleteImageView.Dispose();
                SetUpCompleteImageView = null;
            }

            if (SetupCompleteMessage1 != null)
            {
                SetupCompleteMessage1.Dispose();
                SetupCompleteMessage1 = null;
            }

            if (SetupCompleteMessage2 != null)
            {
                SetupCompleteMessage2.Dispose();
                SetupCompleteMessage2 = null;
            }

            if (SetupCompleteMessageC1 != null)
            {
                SetupCompleteMessageC1.Dispose();
                SetupCompleteMessageC1 = null;
            }

            if (SetupCompleteMessageC2 != null)
            {
                SetupCompleteMessageC2.Dispose();
                SetupCompleteMessageC2 = null;
            }

            if (SetupCompletePrinter != null)
            {
                SetupCompletePrinter.Dispose();
                SetupCompletePrinter = null;
            }

            if (SetupCompletePrinter2 != null)
            {
                SetupCompletePrinter2.Dispose();
                SetupCompletePrinter2 = null;
            }

            if (DefaultPrinterImage != null)
            {
                DefaultPrinterImage.Dispose();
                DefaultPrinterImage = null;
            }
        }
	}

    /// <summary>
    /// Handles navigation events for the wizard's web view. Finishing, failing and failing early
    /// all call the same completion callback, while starting a load raises OwsLoadingStartedEvent.
    /// It answers server-trust challenges from the trust evaluation. It also catches the OAuth
    /// callback scheme so the view model can finish the sign-in.
    /// </summary>
    public class LenientNavigationDelegate : WKNavigationDelegate
    {
        public delegate void LoginCompleted(bool IsLoggedIn);
        public delegate void OwsLoadingStarted();
        /// <summary>
        /// Both events start with empty handlers, so raising them with no subscribers does not
        /// throw a null reference.
        /// </summary>
        public event LoginCompleted LoginCompletedEvent = (IsLoggedIn) => {};
        public event OwsLoadingStarted OwsLoadingStartedEvent = () => {};

        private IXVEVO.ExtensionsVm.OobeSetup.OobeStartOwsViewModel _vm;
        /// <summary>
        /// Called for success and for both kinds of failure, so the caller cannot tell them apart
        /// from this callback alone.
        /// </summary>
        private Action OnLoadCompleted;

        public LenientNavigationDelegate(IXVEVO.ExtensionsVm.OobeSetup.OobeStartOwsViewModel vm, Action OnLoadComplete)
        {
            _vm = vm;
            OnLoadCompleted = OnLoadComplete;
        }

        /// <summary>
        /// For server trust, only a Proceed or Unspecified evaluation result is answered with a
        /// credential built from the trust; any other result cancels the challenge. Other
        /// authentication methods fall to WebKit's default handling.
        /// </summary>
        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                var trust = challenge.ProtectionSpace.ServerSecTrust;
                if (trust != null)
                {
                    var trustResult = trust.Evaluate();
                    if (trustResult != SecTrustResult.Proceed && trustResult != SecTrustResult.Unspecified)
                    {
                        completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null);
                        return;
                    }
                    // The credential is disposed after the handler returns, so the handler must
                    // use it during the call.
                    using (var cred = new NSUrlCredential(trust))
                    {
                        completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.UseCredential, cred);
                    }
                }
            }
            else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
            {
                // Basic authentication challenges get no credential from the app.
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
        }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            OnLoadCompleted();
        }

        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            OnLoadCompleted();
        }

        public override void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            OwsLoadingStartedEvent();
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            OnLoadCompleted();
        }

        /// <summary>
        /// URLs with the OAuth callback scheme are always cancelled, since they are handed to the
        /// view model instead of loaded. Every other navigation is allowed. The decision handler is
        /// called before any await, so WebKit gets its answer at once.
        /// </summary>
        public override async void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            if (navigationAction?.Request?.Url?.Scheme == "hp-printer-control-app-oauth2")
            {
                if(_vm.OwsContentVm != null) {
                    // HandleCallbackUrl takes in the returned URL; only when it reports success is
                    // the login prompt hidden and the login state checked.
                    bool success = _vm.OwsContentVm.HandleCallbackUrl(navigationAction.Request.Url);
                    decisionHandler(WKNavigationActionPolicy.Cancel);
                    if (success) {
                        _vm.OwsContentVm.ShowLoginValueProp = false;
                        // Raises the event with the logged-in state from the logon service,
                        // checked after the callback was handled, not simply the success flag.
                        LoginCompletedEvent(await _vm.OwsContentVm.LogonService.IsUserLoggedIn());
                    }
                }
                else
                {
                    decisionHandler(WKNavigationActionPolicy.Cancel);
                }
            }
            else
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
                return;
            }
        }
    }

    /// <summary>
    /// Opens links that ask for a new window, such as target="_blank", in the system default
    /// browser through NSWorkspace. Returning null tells WebKit that no new web view was created.
    /// </summary>
    public class WKWebViewUIDelegate : WKUIDelegate
    {
        public WKWebViewUIDelegate()
        {
        }

        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
            return null;
        }
    }

}
