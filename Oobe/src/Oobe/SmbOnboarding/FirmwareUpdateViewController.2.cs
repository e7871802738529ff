/*
 * Runs the firmware update page of the setup wizard on macOS. A view model is created on the first
 * appearance and reports its state through PropertyChanged. The handler moves each change onto the
 * main thread, where it switches the tab view, sets titles, text, progress and wizard buttons, or
 * shows modal alerts and passes their answers back to the view model. Subscriptions are added in
 * ViewWillAppear and removed in ViewWillDisappear, so the view reacts only while it is on screen.
 * The view model's startup work starts from the first ViewDidAppear. Wizard button clicks and
 * cancel-confirmation answers are forwarded to view model handlers, and most pages and modals also
 * send a UI event to the data collector.
 */
using System;
using System.ComponentModel;
using System.Linq;

using AppKit;
using CoreGraphics;
using Foundation;

using Gotham_Common;
using Gotham_CustomControls;
using Gotham_CustomControls.OOBE.ControlFlow;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using OobeSetupResources.OSX;
using StandardStyles;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Class: Oobe Firmware Update View Controller
    /// </summary>
    [Register("FirmwareUpdateViewController")]
    public class FirmwareUpdateViewController : OobeViewController
    {
        #region Member Variables
        /// <summary>
        /// Static, so it is shared by every instance of this controller; each ViewWillAppear
        /// overwrites it with the wizard's current session id.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Guards the one-time startup in ViewDidAppear; nothing in this class resets it, so later
        /// appearances of the same controller do not call the view model's Initialize again.
        /// </summary>
        bool _appeared;
        /// <summary>
        /// Created lazily in ViewWillAppear and then kept for the controller's lifetime, so the
        /// button, cancel and disappear handlers assume ViewWillAppear has already run at least
        /// once.
        /// </summary>
        OobeFirmwareUpdateViewModel _vm;
        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public FirmwareUpdateViewController(IntPtr handle) : base(handle)
        {
            // All three construction paths (native handle, nib decoding, direct creation) call the
            // same Initialize, so shared setup placed there runs however the controller is made;
            // it is currently empty.
            Initialize();
        }
        // Called when created from xib
        [Export("initWithCoder:")]
        public FirmwareUpdateViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Called when created directly
        public FirmwareUpdateViewController() : base("NSView", NSBundle.MainBundle)
        {
            // Direct creation loads the nib named by the first argument from the main bundle.
            Initialize();
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        private void Initialize()
        {
        }
        #endregion

        #region Framework Mehod Overrides
        /// <summary>
        /// View did load event
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Each tab page is made layer-backed before its layer is used, because an AppKit view
            // has no layer until WantsLayer is true; this gives every page a white background.
            foreach(var item in AfuTabView.Items)
            {
                item.View.WantsLayer = true;
                item.View.Layer.BackgroundColor = NSColor.White.CGColor;
            }

            // The title stays blank until the view model reports a page and SetAfuView fills it
            // in.
            AfuTitle.StringValue = string.Empty;
        }
        /// <summary>
        /// View will appear event
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The view model is built only once and reused on later appearances, so its state
            // survives the page being hidden and shown again.
            if(_vm == null)
            {
                _vm = new OobeFirmwareUpdateViewModel(_logHelper);
            }
            _currentSession = Wizard.OobeSession;
            
            var args = Wizard.OobeCommandArgs;
            // Runs on every appearance, not just the first, and is fed the wizard's current
            // command arguments.
            _vm.FirstTimeInit(args);

            // Subscribing after FirstTimeInit means any change the view model raises synchronously
            // inside FirstTimeInit does not reach this view.
            _vm.PropertyChanged += VM_PropertyChanged;
            // Changes on the view model's device authentication object are observed through a
            // separate handler; this subscription is removed together with the one above in
            // ViewWillDisappear.
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
        }
        /// <summary>
        /// View did appear event
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // The flag is set before the await so that another ViewDidAppear arriving while
            // Initialize is still running does not start it a second time.
            if(!_appeared)
            {
                _appeared = true;
                // When the last window state is Did_Miniaturize the view model's Initialize is not
                // called here; the flag is already set, so this controller does not reach that
                // call on a later appearance either.
                if(LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // The method is async void, so the framework does not wait for Initialize; the
                    // view model reports its progress afterwards through PropertyChanged.
                    await _vm.Initialize();
                }
            }
        }
        /// <summary>
        /// View will disappear event
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // These removals mirror the two subscriptions in ViewWillAppear. Without them every
            // reappearance would add another copy of each handler, and each change would be
            // handled several times.
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles VM property changed event
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is read before the hop to the main thread, so the queued work
            // depends only on this captured string and the view model's current values.
            var prop = e.PropertyName;
            string msg = $"Property {prop} : ";

            // AppKit controls must be touched on the main thread, and the view model may raise
            // events from other threads. The lambda is async, so awaiting a dialog here does not
            // block the event source.
            InvokeOnMainThread(async () =>
            {
                switch(prop)
                {
                    case nameof(_vm.AfuView):
                        msg += _vm.AfuView.ToString();
                        // A page change goes through SetAfuView, which fills in that page's
                        // contents and then selects its tab.
                        SetAfuView(_vm.AfuView);
                        break;
                    case nameof(_vm.Installing):
                        msg += _vm.Installing.ToString();
                        // Once installing starts, the bar becomes indeterminate and the percentage
                        // is hidden. From then on the Progress case below no longer moves the bar.
                        AfuTitle.StringValue = "Installing update";
                        DuneProgressBar.Indeterminate = true;
                        DuneProgressPercent.Hidden = true;
                        break;
                    // This state is only added to the diagnostic message and does not change the
                    // UI.
                    case nameof(_vm.WaitingForOnline):
                        msg += _vm.WaitingForOnline.ToString();
                        break;
                    case nameof(_vm.IccCheckingDelayOccured):
                        msg += _vm.IccCheckingDelayOccured.ToString();
                        // The delay text replaces the checking text only while the flag is true.
                        // Setting it back to false leaves the text in place until the Checking
                        // page is set up again.
                        if(_vm.IccCheckingDelayOccured)
                        {
                            CheckingText.StringValue = _resourceInstance.GetString("CheckingFirmwareUpdateErrorText.Text");
                            CheckingIccWarningText.StringValue = _resourceInstance.GetString("CheckingFirmwareUpdateErrorText2.Text");
                        }
                        break;
                    case nameof(_vm.Progress):
                        msg += _vm.Progress.ToString();
                        // Progress is shown only while the bar is determinate; for example, a
                        // Progress of 42 sets the bar to 42 and the label to "42%".
                        if(!DuneProgressBar.Indeterminate)
                        {
                            DuneProgressBar.DoubleValue = _vm.Progress;
                            DuneProgressPercent.StringValue = _vm.Progress.ToString() + "%";
                        }
                        break;
                    case nameof(_vm.ShowIccFail):
                        msg += _vm.ShowIccFail.ToString();
                        if(_vm.ShowIccFail)
                        {
                            // The dialog returns true to retry. On true, RetryButtonHandler runs
                            // before IccFailHandler(true); on false, only IccFailHandler(false)
                            // runs, so the view model always gets the answer after any retry has
                            // started.
                            var retry = await ShowIccDialog();
                            if(retry)
                            {
                                _vm.RetryButtonHandler();
                            }
                            _vm.IccFailHandler(retry);
                        }
                        break;
                    case nameof(_vm.ShowGetSupport):
                        msg += _vm.ShowGetSupport.ToString();
                        if(_vm.ShowGetSupport)
                        {
                            // The modal-shown event is sent before the alert opens, so it is
                            // recorded even if the alert is later dismissed without a click.
                            IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                IXVEVO.DataCollection.SimpleUiAction.ShowModal,
                                "ShowFwGetSupportModal",
                                "HardwareSetup-v01",
                                "/OobeFirmwareUpdate/");

                            var box = new AlertArguments(AlertStyle.Error, _vm.ErrorTitle, _vm.ErrorMsg);
                            // The single button has tag 1. Its callback opens a support page in
                            // the default browser and then re-enables button 1 so it can be
                            // clicked again.
                            box.AddButton(AlertButtonStyle.Tertiary, _resourceInstance.GetString("GetSupport.Content"), 1, true, false,
                                (alert) =>
                                {
                                    // The callback does nothing when it receives a null alert, so
                                    // no page is opened and no click event is sent.
                                    if(alert != null)
                                    {
                                        // If the model is not known for sure (_vm.IsHpPlus is null), default to the general support site.
                                        // Otherwise, if the model is known to be a plus model, go to the plus support site.
                                        if(_vm.IsHpPlus != null && _vm.IsHpPlus == true)
                                        {
                                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.printer-vendor.example/plus-pro-support"));
                                        }
                                        else
                                        {
                                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.printer-vendor.example/support"));
                                        }
                                        alert.EnableButton(1);

                                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                            IXVEVO.DataCollection.SimpleUiAction.ButtonClick,
                                            "ShowFwGetSupportModal",
                                            "HardwareSetup-v01",
                                            "/OobeFirmwareUpdate/",
                                            null,
                                            "GetSupport");
                                    }
                                });
                            // The alert's result is not used, and the view model is not told when
                            // this alert closes.
                            await DisplayAlert(box);
                        }
                        break;
                    case nameof(_vm.ShowRecoverableError):
                        msg += _vm.ShowRecoverableError.ToString();
                        if(_vm.ShowRecoverableError)
                        {
                            IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                IXVEVO.DataCollection.SimpleUiAction.ShowModal,
                                "ShowFWRecoverableErrorModal",
                                "HardwareSetup-v01",
                                "/OobeFirmwareUpdate/");

                            var box = new AlertArguments(AlertStyle.Error, _vm.ErrorTitle, _vm.ErrorMsg);
                            // Retry has tag 1 and Get Support has tag 2. The tag is what comes
                            // back in the alert result checked below.
                            box.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), 1, true);
                            box.AddButton(AlertButtonStyle.Tertiary, _resourceInstance.GetString("GetSupport.Content"), 2, true, false,
                                (alert) =>
                                {
                                    if(alert != null)
                                    {
                                        // Here the click event is sent before the support page
                                        // opens, which is the reverse of the order in the
                                        // get-support alert above.
                                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                            IXVEVO.DataCollection.SimpleUiAction.ButtonClick,
                                            "ShowFWRecoverableErrorModal",
                                            "HardwareSetup-v01",
                                            "/OobeFirmwareUpdate/",
                                            null,
                                            "GetSupport");

                                        // If the model is not known for sure (_vm.IsHpPlus is null), default to the general support site.
                                        // Otherwise, if the model is known to be a plus model, go to the plus support site.
                                        if(_vm.IsHpPlus != null && _vm.IsHpPlus == true)
                                        {
                                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.printer-vendor.example/plus-pro-support"));
                                        }
                                        else
                                        {
                                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.printer-vendor.example/support"));
                                        }
                                        alert.EnableButton(1);
                                    }
                                });
                            var result = await DisplayAlert(box);
                            // Only a result with value 1 (Retry) sends the retry event and calls
                            // RetryButtonHandler. A null result or any other value leaves the view
                            // model unchanged.
                            if(result != null && result.Value == 1)
                            {
                                IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                    IXVEVO.DataCollection.SimpleUiAction.ButtonClick,
                                    "ShowFWRecoverableErrorModal",
                                    "HardwareSetup-v01",
                                    "/OobeFirmwareUpdate/",
                                    null,
                                    "Retry");
                                _vm.RetryButtonHandler();
                            }
                        }
                        break;
                    case nameof(_vm.ShowRetry):
                        msg += _vm.ShowRetry.ToString();
                        if(_vm.ShowRetry)
                        {
                            // This alert has a single Retry button, and RetryButtonHandler runs
                            // after the alert closes whatever its result.
                            var box = new AlertArguments(AlertStyle.Error, _vm.ErrorTitle, _vm.ErrorMsg);
                            box.AddButton(AlertButtonStyle.Primary, "Retry", 1, true);
                            await DisplayAlert(box);

                            _vm.RetryButtonHandler();
                        }
                        break;
                    case nameof(_vm.ShowUnrecoverableError):
                        msg += _vm.ShowUnrecoverableError.ToString();
                        if(_vm.ShowUnrecoverableError)
                        {
                            // No buttons are added and the result is ignored, so closing this
                            // alert does not notify the view model.
                            var box = new AlertArguments(AlertStyle.Error, _vm.ErrorTitle, _vm.ErrorMsg);
                            await DisplayAlert(box);
                        }
                        break;
                    case nameof(CancelPageViewModel.ShowCancelConfirmation):
                        // The flag is declared on CancelPageViewModel, so the view model is cast
                        // to that type to read it. The case label takes its name from that base
                        // property as well.
                        msg += ((CancelPageViewModel)_vm).ShowCancelConfirmation.ToString();
                        if(((CancelPageViewModel)_vm).ShowCancelConfirmation)
                        {
                            // The wizard shows the cancel confirmation; the user's answer comes
                            // back through HandleConfirmCancelClick.
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case nameof(_vm.ShowNonIccFail):
                        msg += _vm.ShowNonIccFail.ToString();
                        if(_vm.ShowNonIccFail)
                        {
                            // The screen-display call to the app tracker is made only when its
                            // singleton exists. It is awaited before the data collector event and
                            // the dialog.
                            if(IXVEVO.AppTracking.Abstractions.TrackerSingleton.Instance != null)
                            {
                                await IXVEVO.AppTracking.Abstractions.TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(IXVEVO.AppTracking.Abstractions.TrackerSingleton.Instance.AppFlow, null, "FirmwareUpdateNonIccAlert", null);
                            }

                            IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                IXVEVO.DataCollection.SimpleUiAction.ShowModal,
                                "FirmwareUpdateNonIccModal",
                                "HardwareSetup-v01",
                                "/OobeFirmwareUpdate/");

                            // The dialog's result is passed on unchanged. The second argument to
                            // PrinterFailureHandler is false here and true in the lost-connection
                            // case, which tells the view model which of the two failures was
                            // answered.
                            var result = await ShowNonIccDialog(failed: false);
                            _vm.PrinterFailureHandler(result, false);
                        }
                        break;
                    case nameof(_vm.ShowLostConnectionError):
                        msg += _vm.ShowLostConnectionError.ToString();
                        if(_vm.ShowLostConnectionError)
                        {
                            var result = await ShowLostConnectionDialog();
                            _vm.PrinterFailureHandler(result, true);
                        }
                        break;
                    default:
                        // Property names not listed above change nothing on screen and are only
                        // marked as unhandled in the message.
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Set the AFU View based on passed in enum
        /// </summary>
        /// <param name="afuView">Afu view.</param>
        void SetAfuView(FirmwareUpdateView afuView)
        {
            // The tab index is the enum's numeric value, so the tab pages in the nib must be in
            // the same order as the FirmwareUpdateView values. A value with no case here still
            // selects the tab at that index.
            var index = (int)afuView;
            var str = string.Empty;
            switch(afuView)
            {
                case FirmwareUpdateView.Default:
                    // The blank page hides all three wizard buttons and clears the title and
                    // checking text.
                    AfuTitle.StringValue = string.Empty;
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;
                    CheckingText.StringValue = string.Empty;
                    break;
                case FirmwareUpdateView.Checking:
                    {
                        AfuTitle.StringValue = _resourceInstance.GetString("CheckingFirmwareUpdateTitle.Text");
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = false;
                        CheckingText.StringValue = _resourceInstance.GetString("CheckingFirmwareUpdateText1.Text");
                        // The warning line is cleared each time checking starts, so a delay
                        // message from an earlier check does not carry over.
                        CheckingIccWarningText.StringValue = string.Empty;
                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                            IXVEVO.DataCollection.SimpleUiAction.PageView,
                            "OobeFirmwareUpdate",
                            "HardwareSetup-v01",
                            "/",
                            "Checking");
                    }
                    break;
                case FirmwareUpdateView.Warning:
                    {
                        AfuTitle.StringValue = _resourceInstance.GetString("FirmwareMitigationTitle.Text");
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = true;
                        Wizard.RightButtonText = _resourceInstance.GetString("FirmwareMitigationUpdatePrinter.Content");

                        // Three resource paragraphs are joined with blank lines between them and
                        // passed to the bold helper, along with the field's current font size.
                        str = _resourceInstance.GetString("FirmwareMitigationText1.Text");
                        str += Environment.NewLine + Environment.NewLine;
                        str += _resourceInstance.GetString("FirmwareMitigationText2.Text");
                        str += Environment.NewLine + Environment.NewLine;
                        str += _resourceInstance.GetString("FirmwareMitigationText3.Text");
                        RequiredText.AttributedStringValue = StringHelper.GetBoldedAttributedString(str, RequiredText.Font.PointSize);
                    }
                    break;
                case FirmwareUpdateView.Downloading:
                    {
                        AfuTitle.StringValue = _resourceInstance.GetString("DownloadingFirmwareUpdateTitle.Text");
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = false;
                        // The right button's text is set even though the button stays hidden on
                        // this page.
                        Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
                        Note1.StringValue = _resourceInstance.GetString("DownloadingFirmwareUpdateText1.Text");
                        Note2.StringValue = _resourceInstance.GetString("DownloadingFirmwareUpdateText2.Text");
                    }
                    break;
                case FirmwareUpdateView.Required:
                    {
                        AfuTitle.StringValue = _resourceInstance.GetString("UpdateFirmwareTitle.Text");
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = true;
                        // Continue on this page reaches the view model through
                        // HandleRightButtonClick and RightButtonHandler.
                        Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");

                        str = _resourceInstance.GetString("UpdateFirmwareText.Text");
                        str += Environment.NewLine + Environment.NewLine;
                        str += _resourceInstance.GetString("UpdateFirmwareText2.Text");
                        // Two resource paragraphs are joined with a blank line and set as plain
                        // text.
                        UpdateText.StringValue = str;

                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                            IXVEVO.DataCollection.SimpleUiAction.PageView,
                            "OobeFirmwareUpdate",
                            "HardwareSetup-v01",
                            "/",
                            "Required");
                    }
                    break;
                case FirmwareUpdateView.Updating:
                    {
                        AfuTitle.StringValue = string.Empty;
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = false;

                        // The updating message is built the same way as the required one: two
                        // resource paragraphs with a blank line between them.
                        str = _resourceInstance.GetString("UpdatingFirmwareText.Text");
                        str += Environment.NewLine + Environment.NewLine;
                        str += _resourceInstance.GetString("UpdatingFirmwareText2.Text");
                        UpdatingText.StringValue = str;

                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                            IXVEVO.DataCollection.SimpleUiAction.PageView,
                            "OobeFirmwareUpdate",
                            "HardwareSetup-v01",
                            "/",
                            "Updating");
                    }
                    break;
                case FirmwareUpdateView.Updated:
                    {
                        // The success page reuses the title field for its message and shows
                        // Continue to move on.
                        AfuTitle.StringValue = _resourceInstance.GetString("UpdatedFirmwareText.Text");
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = true;
                        Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");

                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                            IXVEVO.DataCollection.SimpleUiAction.PageView,
                            "OobeFirmwareUpdate",
                            "HardwareSetup-v01",
                            "/",
                            "Updated");
                    }
                    break;
                case FirmwareUpdateView.UpdateIncomplete:
                    {
                        AfuTitle.StringValue = string.Empty;
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = true;
                        Wizard.RightButtonText = "Try Again";

                        // The body is HTML-style markup with <br> line breaks and an anchor marked
                        // with a link id. The web view renders it with the given font name, size
                        // and line spacing.
                        IncompleteTitle.StringValue = "Printer update incomplete";
                        str = "We couldn't automatically apply the update to your printer. This update must be completed successfully for your printer to work.";
                        str += "<br><br>";
                        str += "Visit the <a id=\"hpSupportId\">IXVEVO support website</a> for assistance and to resolve this issue.";
                        str += "<br><br>";
                        str += $"After the update is complete, return to {BaseViewController.AppName} and finish setup.";
                        IncompleteWebView.SetWebViewContent(str, true, true, "HPSimplified-Light", 15, 1.7);

                        // A click on the anchor raises LinkIdEvent with that anchor's id. Only the
                        // matching id opens the support page; any other id is ignored.
                        IncompleteWebView.LinkIdEvent += (sender, e) =>
                        {
                            if(e.Id.Equals("hpSupportId"))
                            {
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.printer-vendor.example/plus-pro-support"));
                            }
                        };
                    }
                    break;
                case FirmwareUpdateView.NoUpdateNeeded:
                    {
                        AfuTitle.StringValue = _resourceInstance.GetString("UpdateNoNeededTitle.Text");
                        Wizard.LeftButtonVisible = false;
                        Wizard.MiddleButtonVisible = false;
                        Wizard.RightButtonVisible = true;
                        Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");

                        IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                            IXVEVO.DataCollection.SimpleUiAction.PageView,
                            "OobeFirmwareUpdate",
                            "HardwareSetup-v01",
                            "/",
                            "NoMandatory");
                    }
                    break;
            }
            // The tab is selected only after its contents are set, so the page is already filled
            // in when it becomes visible.
            AfuTabView.SelectAt(index);
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Handles the left button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The home (left) button is routed to the view model's cancel handling; the page does
            // not navigate by itself.
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Handles the right button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.RightButtonHandler();
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms cancelling, Install switches to manual install, and Close hides the
            // dialog. Any other response is ignored.
            if(args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else
            if(args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else
            if(args.Value == ConfirmCancelResponse.Close)
            {
                _vm.HideCancelDialog();
            }
        }
        #endregion

        #region Views
        /// <summary>
        /// The outlet properties are connected from the nib when the view loads, so they are null
        /// before ViewDidLoad.
        /// </summary>
        [Outlet]
        NSTabView AfuTabView
        {
            get; set;
        }

        [Outlet]
        TitleText AfuTitle
        {
            get; set;
        }

        [Outlet]
        NSTextField CheckingIccWarningText
        {
            get; set;
        }

        [Outlet]
        ProgressIndicator CheckingProgress
        {
            get; set;
        }

        [Outlet]
        NSTextField CheckingText
        {
            get; set;
        }

        [Outlet]
        NSProgressIndicator DuneProgressBar
        {
            get; set;
        }

        [Outlet]
        NSTextField DuneProgressPercent
        {
            get; set;
        }

        [Outlet]
        NSTextField IncompleteTitle
        {
            get; set;
        }

        [Outlet]
        EmbeddedLinksWKWebView IncompleteWebView
        {
            get; set;
        }

        [Outlet]
        NSTextField NoMandatoryText
        {
            get; set;
        }

        [Outlet]
        NSTextField Note1
        {
            get; set;
        }

        [Outlet]
        NSTextField Note2
        {
            get; set;
        }

        [Outlet]
        NSTextField RequiredText
        {
            get; set;
        }

        [Outlet]
        NSTextField UpdateText
        {
            get; set;
        }

        [Outlet]
        NSTextField UpdatingText
        {
            get; set;
        }

        void ReleaseDesignerOutlets()
        {
            // Each outlet is checked for null before it is disposed and cleared, so this method is
            // harmless for outlets that were never connected or were already released.
            if(AfuTabView != null)
            {
                AfuTabView.Dispose();
                AfuTabView = null;
            }

            if(AfuTitle != null)
            {
                AfuTitle.Dispose();
                AfuTitle = null;
            }

            if(CheckingIccWarningText != null)
            {
                CheckingIccWarningText.Dispose();
                CheckingIccWarningText = null;
            }

            if(CheckingProgress != null)
            {
                CheckingProgress.Dispose();
                CheckingProgress = null;
            }

            if(CheckingText != null)
            {
                CheckingText.Dispose();
                CheckingText = null;
            }

            if(DuneProgressBar != null)
            {
                DuneProgressBar.Dispose();
                DuneProgressBar = null;
            }

            if(DuneProgressPercent != null)
            {
                DuneProgressPercent.Dispose();
                DuneProgressPercent = null;
            }

            if(IncompleteTitle != null)
            {
                IncompleteTitle.Dispose();
                IncompleteTitle = null;
            }

            if(IncompleteWebView != null)
            {
                IncompleteWebView.Dispose();
                IncompleteWebView = null;
            }

            if(NoMandatoryText != null)
            {
                NoMandatoryText.Dispose();
                NoMandatoryText = null;
            }

            if(Note1 != null)
            {
                Note1.Dispose();
                Note1 = null;
            }

            if(Note2 != null)
            {
                Note2.Dispose();
                Note2 = null;
            }

            if(RequiredText != null)
            {
                RequiredText.Dispose();
                RequiredText = null;
            }

            if(UpdateText != null)
            {
                UpdateText.Dispose();
                UpdateText = null;
            }

            if(UpdatingText != null)
            {
                UpdatingText.Dispose();
                UpdatingText = null;
            }
        }
        #endregion
    }
}
