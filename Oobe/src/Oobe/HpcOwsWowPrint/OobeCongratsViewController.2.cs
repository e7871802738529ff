/*
 * Ends the printer setup wizard with a page that either previews a first print or shows a normal
 * finish, and adds two WebKit delegates for an embedded web view. A view model shared across
 * controller instances drives the page. ViewWillAppear re-initializes it once per wizard session
 * and subscribes to its property changes, and those changes pick the tab to show. ViewDidAppear
 * initializes the model and compares saved and current installed printer lists to find a new
 * printer's URL. Button handlers make sure a device is selected, then pass the action to the view
 * model. The navigation delegate reports load start, completion and OAuth login callbacks through
 * events and an action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Gotham_Common;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Abstractions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.Jarvis.WebViewCore;
using IXVEVO.Mac.Jarvis.Proxy.Services;
using IXVEVO.Suez.MonitorControl.Services;
using StandardStyles;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.SmartApp.Common.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using Gotham_CustomControls;
using WebKit;

namespace Oobe.HpcOwsWowPrint
{
    /// <summary>
    /// Register exposes this class to the Objective-C runtime under this name, so the nib and
    /// storyboard can create it through the IntPtr or NSCoder constructors.
    /// </summary>
    [Register("OobeCongratsViewController")]
    public class OobeCongratsViewController : OobeViewController
    {
        /// <summary>
        /// Static, so it outlives controller instances; ViewWillAppear compares it with the
        /// wizard's session to run first-time setup once per session and not on every appearance.
        /// </summary>
        static Guid _currentSession = Guid.Empty;

        NativePrintHelper _nativePrinter = null;
        /// <summary>
        /// Static and created lazily by Initialize, so every controller instance and every wizard
        /// session share one view model; per-session reset happens through FirstTimeInit, not by
        /// replacing it.
        /// </summary>
        static OobeCongratsViewModel _vm = null;

        const string BONJOUR_PREFIX = "dnssd://";
        const string AIRPRINT_PREFIX = "ipps://";
        const string IPPUSB_PREFIX = "ippusb://";

        /// <summary>
        /// Per instance, so ViewDidAppear's initialization and printer lookup run at most once for
        /// each controller object.
        /// </summary>
        bool _appeared = false;
        /// <summary>
        /// Set by GetSelectedDeviceUrl to the device URL of the first printer found installed since
        /// the saved list was taken; it stays empty if no new printer is found.
        /// </summary>
        string _macDevUrl = "";

        /// <summary>
        /// The values must match the tab order in FirstPrintExpTab, because they are passed
        /// straight to SelectAt as indices.
        /// </summary>
        private enum TabViewSelection : int
        {
            FirstPrintExp = 0,
            NormalPrintExp = 1,
        }

        /// <summary>
        /// Outlets are bound from the nib when the view loads; ReleaseDesignerOutlets disposes and
        /// clears them.
        /// </summary>
        [Outlet]
        AppKit.NSTabViewItem CongratsTab { get; set; }

        [Outlet]
        AppKit.NSImageView DefaultPrinterImage { get; set; }

        [Outlet]
        AppKit.NSTabView FirstPrintExpTab { get; set; }

        [Outlet]
        AppKit.NSImageView PreviewImage { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint PrinterImageLeadingConstraint { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint PrinterNameLeadingConstraint { get; set; }

        [Outlet]
        AppKit.NSTabViewItem SelectedLanguageTab { get; set; }

        [Outlet]
        AppKit.NSTextField SetupCompleteHeader { get; set; }

        [Outlet]
        AppKit.NSTextField SetupCompleteHeader2 { get; set; }

        [Outlet]
        AppKit.NSImageView SetUpCompleteImageView { get; set; }

        [Outlet]
        AppKit.NSTextField SetupCompleteMessage1 { get; set; }

        [Outlet]
        StandardStyles.SubtitleText SetupCompleteMessage2 { get; set; }

        [Outlet]
        AppKit.NSTextField SetupCompleteMessageC1 { get; set; }

        [Outlet]
        AppKit.NSTextField SetupCompleteMessageC2 { get; set; }

        [Outlet]
        StandardStyles.BodyText SetupCompletePrinter { get; set; }

        [Outlet]
        AppKit.NSTextField SetupCompletePrinter2 { get; set; }

        /// <summary>
        /// Each constructor path calls Initialize, so the shared view model exists whether the
        /// controller comes from native code, a coder, or code.
        /// </summary>
        public OobeCongratsViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public OobeCongratsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads its view from the "SetupCompleteView" nib in the main bundle.
        /// </summary>
        public OobeCongratsViewController() : base("SetupCompleteView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Builds the view model only when none exists yet. Later instances reuse the first one
        /// with the device manager, settings and logger it was built with.
        /// </summary>
        private void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeCongratsViewModel(BaseViewController._deviceManager,
                                           BaseViewController._appSettings,
                                           BaseViewController._logHelper);
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Registers the shared view model as the wizard's current model, so wizard-level
            // actions go to this page.
            Wizard.CurrentOobeVm = _vm;

            SetupCompleteHeader.StringValue = _resourceInstance.GetString("LetsPrint.Text");
            SetupCompleteMessage1.StringValue = _resourceInstance.GetString("SetupCompleteDesc.Text");
            SetupCompleteMessage1.Font = NSFont.FromFontName("HPSimplified-Light", 18);

            SetupCompleteMessage2.StringValue = _resourceInstance.GetString("ChooseFileNote.Text");
            SetupCompleteMessage2.Font = NSFont.FromFontName("HPSimplified-Light", 18);

            SetupCompleteHeader2.StringValue = _resourceInstance.GetString("LetsPrint.Text");
            SetupCompleteMessageC1.StringValue = _resourceInstance.GetString("ChooseFileMessage.Text");
            SetupCompleteMessageC1.Font = NSFont.FromFontName("HPSimplified-Light", 18);
            SetupCompleteMessageC2.StringValue = _resourceInstance.GetString("ChooseFileNote.Text");
            SetupCompleteMessageC2.Font = NSFont.FromFontName("HPSimplified-Light", 18);

            int osVersionNum = Gotham_Mac.SysUtils.GetOsVersion();

            // WantsLayer must be set first, because it gives the view a backing layer; without it
            // Layer is null and setting the background would fail.
            foreach (NSTabViewItem tab in FirstPrintExpTab.Items)
            {
                tab.View.WantsLayer = true;
                tab.View.Layer.BackgroundColor = NSColor.White.CGColor;
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Runs setup only when the wizard has started a new session. Returning to this page in
            // the same session keeps the view model's state.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs cmdEventArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(cmdEventArgs);
                // Selects the device being set up so later device operations target it.
                _deviceManager.SelectedItem = (DeviceDataContract)cmdEventArgs.OobeSetupHelper.CurrentDevice;
            }
            // Subscribes on every appearance and ViewWillDisappear unsubscribes, so the pair stays
            // balanced and hidden pages get no tab updates.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        /// <summary>
        /// async void, so callers don't wait for it and exceptions are not returned to them. The
        /// work runs only on the first appearance of this instance. If the last window state was
        /// miniaturize, _appeared is still set, so this instance never initializes later.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                    // Runs after the view model has initialized, because the awaits are in
                    // sequence.
                    await GetSelectedDeviceUrl();
                }
            }
        }

        /// <summary>
        /// Picks the tab from view model state in priority order: the canned image, then a preview
        /// image path when the canned image is off, then the normal finish tab when no first-print
        /// screen is wanted. If the first-print screen is wanted but no image is ready, nothing
        /// changes until a later property change calls this again.
        /// </summary>
        private void LoadFirstPrint()
        {
            if (_vm.ShowFirstPrintCannedImage && _vm.FirstPrintCannedImage != null)
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, "WowPrint displaying CannedImage");
                // The stream is reused each time this runs, so it is rewound before reading;
                // otherwise a second load would start at the end and get no image.
                _vm.FirstPrintCannedImage.Seek(0, System.IO.SeekOrigin.Begin);
                PreviewImage.Image = NSImage.FromStream(_vm.FirstPrintCannedImage);
                FirstPrintExpTab.SelectAt((int)TabViewSelection.FirstPrintExp);
                Wizard.RightButtonText = _resourceInstance.GetString("Print.Content");
            }

            else if (!_vm.ShowFirstPrintCannedImage && !String.IsNullOrEmpty(_vm.FirstPrintPreviewImage))
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, () => { return $"WowPrint displaying FirstPrintPreviewImage - {_vm.FirstPrintPreviewImage}"; });
                // FirstPrintPreviewImage is a file path; NSImage loads the image from that file.
                PreviewImage.Image = new NSImage(_vm.FirstPrintPreviewImage);
                FirstPrintExpTab.SelectAt((int)TabViewSelection.FirstPrintExp);
                Wizard.RightButtonText = _resourceInstance.GetString("Print.Content");
            }
            else if (!_vm.ShowFirstPrintScreen)
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, "Congrats page displaying NormalPrintExp tab");
                DefaultPrinterImage.Hidden = false;
                FirstPrintExpTab.SelectAt((int)TabViewSelection.NormalPrintExp);
                Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
            }
        }

        /// <summary>
        /// Handler for the shared view model's PropertyChanged; it may be raised off the main
        /// thread, so UI work is sent to the main thread.
        /// </summary>
        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            // InvokeOnMainThread waits for the callback, so text added to msg inside it is there
            // when msg is logged below.
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    // All four first-print properties feed into LoadFirstPrint, so any of them
                    // changing reselects the tab from current state.
                    case "ShowFirstPrintCannedImage":
                        LoadFirstPrint();
                        break;
                    case "ShowFirstPrintScreen":
                        LoadFirstPrint();
                        break;
                    case "FirstPrintDocument":
                        LoadFirstPrint();
                        break;
                    case "FirstPrintCannedImage":
                        LoadFirstPrint();
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });

            _logHelper?.LogInfo(LogLevel.DEBUG, msg);
        }

        /// <summary>
        /// Leaving through the home button is handled as a cancel by the view model.
        /// </summary>
        public override void HandleHomeButtonClick(Object sender, System.EventArgs args)
        {
            // Workaround where user may have changed panel to another 
            // printer before reaching Done page. Set CurrentDevice as SelectedItem
            SetSelectedItemIfNull();

            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Finds the printer added by this setup by comparing the list saved under
        /// "InstalledDevicesList.xml" with the printers installed now, and stores the first new
        /// one's device URL in _macDevUrl.
        /// </summary>
        private async Task GetSelectedDeviceUrl()
        {
            _logHelper.LogEnter("Finding newly installed printers.");
            List<HPPmPrinter> lastList = new List<HPPmPrinter>();

            // The empty list made above is replaced by whatever Restore returns, so the Count
            // check below relies on that result.
            lastList = await BaseViewController._appStorage.Restore<HPPmPrinter>("InstalledDevicesList.xml");
            if (lastList.Count > 0)
            {
                // Lambda overloads build the message only when the logger evaluates it, so lists
                // are logged without formatting cost when the level is off.
                _logHelper?.LogInfo(LogLevel.DEBUG, () => { return $"Previously installed devices: {lastList.Count}"; });
                foreach (HPPmPrinter lastPrinter in lastList)
                {
                    _logHelper?.LogInfo(LogLevel.DEBUG, () => { return $"==> {lastPrinter.Name}"; });
                }
            }

            List<HPPmPrinter> newList = GetCurrentlyInstalledPrinters();
            if (newList.Count > 0)
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, () => { return $"Currently installed devices: {newList.Count}"; });
                foreach (HPPmPrinter newPrinter in newList)
                {
                    _logHelper?.LogInfo(LogLevel.DEBUG, () => { return $"==> {newPrinter.Name}"; });
                }
            }

            // Example: saved [A at url1], current [A at url1, B at url2] gives [B], so _macDevUrl
            // becomes url2.
            var newlyInstalledPrinters = GetNewPrinters(lastList, newList);

            if (newlyInstalledPrinters.Count > 0)
            {
                _macDevUrl =  newlyInstalledPrinters[0].DeviceUrl;
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, "No newly installed devices found.");
            }
        }

        /// <summary>
        /// Returns printers in newList with no entry in lastList that has both the same DeviceUrl
        /// and the same Name, keeping newList's order. A printer whose name changed at the same URL
        /// counts as new. The scan is linear for each printer, so the cost grows with the product
        /// of the two list sizes.
        /// </summary>
        private List<HPPmPrinter> GetNewPrinters(List<HPPmPrinter> lastList, List<HPPmPrinter> newList)
        {
            List<HPPmPrinter> printersOnlyInNewList = new List<HPPmPrinter>();
            foreach (HPPmPrinter newPrinter in newList)
            {
                HPPmPrinter foundPrinter = lastList.Find(obj => obj.DeviceUrl.Equals(newPrinter.DeviceUrl) && obj.Name.Equals(newPrinter.Name));
                if (foundPrinter == null)
                {
                    printersOnlyInNewList.Add(newPrinter);
                }
            }

            return printersOnlyInNewList;
        }

        /// <summary>
        /// The main button prints the first document only when the first-print screen is active and
        /// a document exists; otherwise it advances the wizard.
        /// </summary>
        public override void HandleRightButtonClick(Object sender, System.EventArgs args)
        {
            SetSelectedItemIfNull();

            if (_vm.ShowFirstPrintScreen && _vm.FirstPrintDocument != null)
            {
                List<NSUrl> toPrintDocuments = new List<NSUrl>();
                NSUrl documentUrl = NSUrl.FromFilename(_vm.FirstPrintDocument.Path);

                toPrintDocuments.Add(documentUrl);

                _vm.SkipButtonHandler();
            }
            else
            {
                _vm.NextButtonHandler();
            }
        }

        /// <summary>
        /// Middle hyperlink skips the rest of the page through the view model.
        /// </summary>
        public override void HyperLinkMiddleButtonClick(Object sender, System.EventArgs args)
        {
            // Workaround where user may have changed panel to another 
            // printer before reaching Done page. Set CurrentDevice as SelectedItem
            SetSelectedItemIfNull();

            _vm.SkipButtonHandler();
        }

        /// <summary>
        /// Only fills SelectedItem when it is empty, so a selection made elsewhere is not
        /// overwritten. The wizard's current device is marked online on its network discovery entry
        /// before it becomes the selection.
        /// </summary>
        private void SetSelectedItemIfNull()
        {
            if (_deviceManager.SelectedItem == null)
            {
                if (Wizard == null || !((DeviceDataContract)Wizard.OobeCommandArgs.OobeSetupHelper.CurrentDevice).IsOnline)
                {
                    ((DeviceDataContract)Wizard.OobeCommandArgs.OobeSetupHelper.CurrentDevice).Discovery.Network.IsOnline = true;
                }
                _deviceManager.SelectedItem = (DeviceDataContract)Wizard?.OobeCommandArgs.OobeSetupHelper.CurrentDevice;
            }
        }

        /// <summary>
        /// Maps the confirm-cancel dialog's three responses to view model actions; any other value
        /// does nothing.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok) // "Yes"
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

        /// <summary>
        /// Disposes each outlet's native wrapper and sets the property to null; the null checks
        /// allow repeat calls without disposing twice.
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
    /// Navigation delegate for a web view driven by OobeStartOwsViewModel. Finish, failure and most
    /// provisional failures all call the completion action. Start raises OwsLoadingStartedEvent,
    /// and the custom OAuth callback scheme ends in login handling instead of loading.
    /// </summary>
    public class LenientNavigationDelegate : WKNavigationDelegate
    {
        public delegate void LoginCompleted(bool IsLoggedIn);
        /// <summary>
        /// Both events start with an empty handler, so raising them with no subscribers does not
        /// throw a null reference.
        /// </summary>
        public event LoginCompleted LoginCompletedEvent = (bool IsLoggedIn) => { return; };

        public delegate void OwsLoadingStarted();
        public event OwsLoadingStarted OwsLoadingStartedEvent = () => { return; };

        OobeStartOwsViewModel _vm;
        /// <summary>
        /// Called on finish and failure, and on every provisional failure except a secure
        /// connection failure.
        /// </summary>
        Action OnLoadCompleted;
        public LenientNavigationDelegate(OobeStartOwsViewModel vm, Action OnLoadComplete)
        {
            _vm = vm;
            OnLoadCompleted = OnLoadComplete;
        }

        /// <summary>
        /// Every branch gives the same answer: default handling with no credential. The system
        /// decides on server trust and basic auth, and this delegate supplies no credential of its
        /// own.
        /// </summary>
        public override void DidReceiveAuthenticationChallenge(WKWebView
                                            webView,
                                            NSUrlAuthenticationChallenge challenge,
                                            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                // server certificates are evaluated by the system's trust policy
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else  // if we get some other challenge that we might not be expecting, we'll use default handling
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
        }

        public override void DidFinishNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation)
        {
            OnLoadCompleted();
        }

        public override void DidFailNavigation(WebKit.WKWebView webView,
                                              WebKit.WKNavigation navigation,
                                              Foundation.NSError error)
        {
            OnLoadCompleted();
        }

        public override void DidStartProvisionalNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation)
        {
            OwsLoadingStartedEvent();
        }

        /// <summary>
        /// A provisional failure in the URL error domain with SecureConnectionFailed returns before
        /// OnLoadCompleted, so the load is not reported as complete for that case.
        /// </summary>
        public override void DidFailProvisionalNavigation(WebKit.WKWebView webView,
                                                         WebKit.WKNavigation navigation,
                                                         Foundation.NSError error)
        {
            // A provisional failure reports completion, except for a secure connection failure.
            if (error.Domain == NSError.NSUrlErrorDomain)
            {
                if (error.Code == (int)NSUrlError.SecureConnectionFailed)
                {
                    return;
                }
            }
            OnLoadCompleted();
        }

        /// <summary>
        /// async void so it can await the login check. The navigation decision is made before any
        /// await, and each path calls decisionHandler once.
        /// </summary>
        public override async void DecidePolicy(WKWebView webView,
                                               WKNavigationAction navigationAction,
                                               Action<WKNavigationActionPolicy> decisionHandler)
        {
            // Navigation to the custom OAuth callback scheme is always cancelled; the web view
            // never loads it. The URL goes to the content view model when one exists.
            if (navigationAction?.Request?.Url?.Scheme == "hp-printer-control-app-oauth2")
            {
                // When user clicks Log in button on PIE, will be routed here
                if (_vm.OwsContentVm != null)
                {
                    bool uriHandled = _vm.OwsContentVm.HandleCallbackUrl(navigationAction.Request.Url);
                    decisionHandler(WKNavigationActionPolicy.Cancel);
                    if (uriHandled)
                    {
                        _vm.OwsContentVm.ShowLoginValueProp = false;
                        // Raised only after the callback URL is handled and the login prompt is
                        // hidden; subscribers receive the logon service's login state.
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
            }
        }
    }

    /// <summary>
    /// Makes requests for a new web view window, such as target=_blank links, open in the default
    /// browser.
    /// </summary>
    public class WKWebViewUIDelegate : WKUIDelegate
    {
        public WKWebViewUIDelegate() : base()
        {
        }

        public override WKWebView CreateWebView(WKWebView webView,
            WKWebViewConfiguration configuration, 
            WKNavigationAction navigationAction, 
            WKWindowFeatures windowFeatures)
        {
            // Returning null tells WebKit not to create a new web view; the URL opens through
            // NSWorkspace instead.
            NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
            return null;
        }
    }
}
