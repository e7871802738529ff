/*
 * Drives the firmware-update page of the macOS setup wizard by mirroring an
 * OobeFirmwareUpdateViewModel onto a tabbed view. ViewWillAppear creates the view model once,
 * hands it the wizard's command arguments and subscribes to its change events. ViewDidAppear
 * starts the update process on the first appearance, and ViewWillDisappear removes the
 * subscriptions again. Each property change is moved onto the main thread, where it either
 * switches the visible tab, title and wizard buttons through SetAfuView or shows an alert whose
 * outcome goes back to one of the view model's handler methods. Wizard button clicks and
 * cancel-confirmation answers are passed straight to the view model.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using AppKit;
using CoreAnimation;
using Foundation;

using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

using Gotham_Common;
using Gotham_CustomControls;



namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// The Register attribute exposes the class to the Objective-C runtime under this name, which
    /// is how the XIB refers to it when it instantiates the controller.
    /// </summary>
    [Register("FirmwareUpdateViewController")]
    public class FirmwareUpdateViewController : OobeViewController
    {
        /// <summary>
        /// Static, so the value is shared by every instance of this controller. ViewWillAppear
        /// overwrites it with the wizard's OobeSession on each appearance.
        /// </summary>
        static Guid _currentSession;

        /// <summary>
        /// Set to true on the first ViewDidAppear and never cleared in this class, so
        /// _vm.Initialize is started at most once per controller instance.
        /// </summary>
        bool _appeared;
        /// <summary>
        /// Created lazily in ViewWillAppear and kept for the controller's lifetime, so its state
        /// survives navigating away and back. Every handler below dereferences it, so they assume
        /// ViewWillAppear has already run.
        /// </summary>
        OobeFirmwareUpdateViewModel _vm;

        /// <summary>
        /// SelectAt in SetAfuView picks tabs by the numeric value of FirmwareUpdateView, so the tab
        /// order here has to follow the enum order.
        /// </summary>
        [Outlet]
        NSTabView AfuTabView { get; set; }
        [Outlet]
        StandardStyles.TitleText AfuTitle { get; set; }
        [Outlet]
        NSTextField CheckingIccWarningText { get; set; }
        [Outlet]
        ProgressIndicator CheckingProgress { get; set; }
        [Outlet]
        NSTextField CheckingText { get; set; }
        /// <summary>
        /// Shows determinate progress until an Installing change switches it to indeterminate.
        /// After that, the Progress case stops writing to it.
        /// </summary>
        [Outlet]
        NSProgressIndicator DuneProgressBar { get; set; }
        /// <summary>
        /// Shows the text "N%" for each Progress value and is hidden once installing starts.
        /// </summary>
        [Outlet]
        NSTextField DuneProgressPercent { get; set; }
        [Outlet]
        NSTextField IncompleteTitle { get; set; }
        /// <summary>
        /// Renders the HTML message for the Incomplete view. It raises LinkIdEvent when an anchor
        /// that carries an id is clicked.
        /// </summary>
        [Outlet]
        EmbeddedLinksWKWebView IncompleteWebView { get; set; }
        [Outlet]
        NSTextField NoMandatoryText { get; set; }
        [Outlet]
        NSTextField Note1 { get; set; }
        [Outlet]
        NSTextField Note2 { get; set; }
        [Outlet]
        NSTextField RequiredText { get; set; }
        [Outlet]
        NSTextField UpdateText { get; set; }
        [Outlet]
        NSTextField UpdatingText { get; set; }

        #region Constructors

        // Called when created from unmanaged code
        public FirmwareUpdateViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FirmwareUpdateViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public FirmwareUpdateViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion


        #region View Lifecycle

        /// <summary>
        /// Runs once, when the view loads. It styles the tab pages and clears the title before any
        /// view-model state is shown.
        /// </summary>
        public override void ViewDidLoad()
        {
            // Link's the outlet fields defined above to the form objects defined in Xcode. 
            // MUST be called before bindings are setup!!
            base.ViewDidLoad();

            // Style the tab panels
            foreach (NSTabViewItem item in AfuTabView.Items)
            {
                // Setting WantsLayer first makes AppKit create a backing layer. Without it, Layer
                // would be null and the background colour could not be assigned.
                item.View.WantsLayer = true;
                item.View.Layer.BackgroundColor = NSColor.White.CGColor;
            }

            // Clear labels
            AfuTitle.StringValue = string.Empty;
        }

        /// <summary>
        /// Runs on every appearance, not only the first one. The event subscriptions made here are
        /// paired with the removals in ViewWillDisappear, so each change is handled once.
        /// </summary>
        public override void ViewWillAppear()
        {
            // The base call must come first so the wizard state that is read next (OobeSession,
            // OobeCommandArgs) belongs to the current navigation.
            base.ViewWillAppear();

            // Initialize view model
            if (_vm == null)
            {
                // Only the first appearance constructs the view model. Later appearances reuse it,
                // which keeps update progress and error flags across navigation.
                _vm = new OobeFirmwareUpdateViewModel(_logHelper);
            }

            // Setup bindings
            _currentSession = Wizard.OobeSession;
            OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
            // FirstTimeInit is called on every appearance, and before the handlers are attached.
            // Any property changes it raises synchronously therefore do not reach this controller.
            _vm.FirstTimeInit(args);
            _vm.PropertyChanged += VM_PropertyChanged;
            // DeviceAuth_PropertyChanged receives changes of the view model's DeviceAuthentication
            // object. It is detached in ViewWillDisappear in the same way as VM_PropertyChanged.
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// As an async void override, this returns control to AppKit at the await. Initialize then
        /// continues on the main context while the view is already on screen.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Because _appeared is set before the window-state check, a first appearance while the
            // last state is Did_Miniaturize marks the page as appeared without starting
            // Initialize. Later appearances then skip it as well.
            if (!_appeared)
            {
                // Make sure to not initialize it multiple times when switches views
                _appeared = true;

                // Don't reinitialize if minimized
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Start FW update process
                    await _vm.Initialize();
                }
            }
        }

        /// <summary>
        /// Removes the two handlers added in ViewWillAppear. Without this, every re-appearance
        /// would add another subscription and each change would be handled several times.
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }


        /// <summary>
        /// The view model may raise changes from any thread, so only the property name is captured
        /// here. All reading of view-model values and all UI work happen inside the main-thread
        /// callback.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;
            // Each case appends the new value, for example "Property Progress : 42", and unknown
            // names get "unhandled".
            string message = $"Property {propName} : ";

            // The callback is async, so InvokeOnMainThread returns as soon as the callback reaches
            // its first await. An alert can still be open when the next property change arrives
            // and is handled.
            InvokeOnMainThread(async () =>
            {
                switch (propName)
                {
                    // The AfuView property is the single driver of which tab, title and wizard
                    // buttons are visible.
                    case nameof(_vm.AfuView):
                        message += $"{_vm.AfuView.ToString()}";
                        SetAfuView(_vm.AfuView);
                        break;

                    // The branch does not look at the new value. A change either way sets the
                    // "Installing update" title, makes the bar indeterminate and hides the percent
                    // label.
                    case nameof(_vm.Installing):
                        message += $"{_vm.Installing.ToString()}";
                        AfuTitle.StringValue = "Installing update";
                        DuneProgressBar.Indeterminate = true;
                        DuneProgressPercent.Hidden = true;
                        break;

                    // Only recorded in the message; nothing on screen changes for this property.
                    case nameof(_vm.WaitingForOnline):
                        message += $"{_vm.WaitingForOnline.ToString()}";
                        break;

                    case nameof(_vm.IccCheckingDelayOccured):
                        message += $"{_vm.IccCheckingDelayOccured.ToString()}";
                        // The checking texts switch to the delay wording only when the flag
                        // becomes true. They are reset when SetAfuView next shows the Checking
                        // view, which restores CheckingText and clears the warning.
                        if (_vm.IccCheckingDelayOccured)
                        {
                            CheckingText.StringValue = OobeViewController._resourceInstance.GetString("CheckingFirmwareUpdateErrorText.Text");
                            CheckingIccWarningText.StringValue = OobeViewController._resourceInstance.GetString("CheckingFirmwareUpdateErrorText2.Text");
                        }
                        break;

                    case nameof(_vm.Progress):
                        message += $"{_vm.Progress.ToString()}";
                        // Progress values are dropped once the bar is indeterminate. For example,
                        // Progress 42 on a determinate bar gives a bar value of 42 and the label
                        // "42%".
                        if (!DuneProgressBar.Indeterminate)
                        {
                            DuneProgressBar.DoubleValue = _vm.Progress;
                            DuneProgressPercent.StringValue = $"{_vm.Progress}%";
                        }
                        break;

                    case nameof(_vm.ShowIccFail):
                        message += $"{_vm.ShowIccFail.ToString()}";
                        if (_vm.ShowIccFail)
                        {
                            // ShowIccDialog resolves to true when the user chooses to retry.
                            bool retry = await ShowIccDialog();

                            if (retry)
                            {
                                // On retry, RetryButtonHandler runs before IccFailHandler(true).
                                // Without retry, only IccFailHandler(false) runs, so the view
                                // model learns the choice in both cases.
                                _vm.RetryButtonHandler();
                            }

                            _vm.IccFailHandler(retry);
                        }
                        break;

                    case nameof(_vm.ShowGetSupport):
                        message += $"{_vm.ShowGetSupport.ToString()}";
                        if (_vm.ShowGetSupport)
                        {
                            // Records that the get-support modal was displayed, under the page
                            // path "/OobeFirmwareUpdate/", before the alert is built.
                            DataCollector.Instance.SendSimpleUiEventAction(
                                                  SimpleUiAction.ModalWindowDisplayed,
                                                   "ShowFwGetSupportModal",
                                                   "HardwareSetup-v01",
                                                   "/OobeFirmwareUpdate/",
                                                   null, null, null, null);

                            // Show modal window
                            AlertArguments arg = new AlertArguments(AlertStyle.Error
                                                                    , _vm.ErrorTitle
                                                                    , _vm.ErrorMsg);
                            // This alert's only button has id 1. Its callback opens the support
                            // page and re-enables button 1 through EnableButton(1, true).
                            arg.AddButton(AlertButtonStyle.Primary
                                            , OobeViewController._resourceInstance.GetString("GetSupport.Content")
                                            , 1
                                            , true
                                            , false, (alert) =>
                                            {
                                                if (alert != null)
                                                {
                                                    // A null IsHpPlus is treated the same as false, so
                                                    // the general support page is opened.
                                                    if (_vm.IsHpPlus.HasValue && _vm.IsHpPlus.Value)
                                                    {
                                                        // Launch Support WebPage for Plus or SIPR devices
                                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.support-portal.example/plus-pro-support"));
                                                    }
                                                    else
                                                    {
                                                        // Launch Support WebPage for non Plus or SIPR devices
                                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.support-portal.example/support"));
                                                    }

                                                    alert.EnableButton(1, true);

                                                    // This click event is sent only when the callback
                                                    // receives a non-null alert, and it is tagged with
                                                    // the control name "GetSupport".
                                                    DataCollector.Instance.SendSimpleUiEventAction(
                                                                          SimpleUiAction.ControlButtonClicked,
                                                                          "ShowFwGetSupportModal",
                                                                          "HardwareSetup-v01",
                                                                          "/OobeFirmwareUpdate/",
                                                                          null,
                                                                          "GetSupport",
                                                                          null, null);
                                                }
                                            });

                            // The alert's result is not read here. This path does not notify the
                            // view model when the alert closes.
                            await DisplayAlert(arg);
                        }
                        break;

                    case nameof(_vm.ShowRecoverableError):
                        message += $"{_vm.ShowRecoverableError.ToString()}";
                        if (_vm.ShowRecoverableError)
                        {
                            DataCollector.Instance.SendSimpleUiEventAction(
                                                     SimpleUiAction.ModalWindowDisplayed,
                                                      "ShowFWRecoverableErrorModal",
                                                      "HardwareSetup-v01",
                                                      "/OobeFirmwareUpdate/",
                                                      null, null, null, null);

                            // This alert offers Retry as button id 1 and Get Support as id 2. Only
                            // id 1 leads to a retry.
                            AlertArguments arg = new AlertArguments(AlertStyle.Error
                                                                    , _vm.ErrorTitle
                                                                    , _vm.ErrorMsg);
                            arg.AddButton(AlertButtonStyle.Primary, OobeViewController._resourceInstance.GetString("RetryButton.Content"), 1, true, true);
                            arg.AddButton(AlertButtonStyle.Primary
                                            , OobeViewController._resourceInstance.GetString("GetSupport.Content")
                                            , 2
                                            , true
                                            , false, (alert) =>
                                            {
                                                if (alert != null)
                                                {
                                                    // The Get Support callback sends its click event
                                                    // before it opens the page, whereas the
                                                    // get-support-only alert above opens the page first.
                                                    DataCollector.Instance.SendSimpleUiEventAction(
                                                        SimpleUiAction.ControlButtonClicked,
                                                        "ShowFWRecoverableErrorModal",
                                                        "HardwareSetup-v01",
                                                        "/OobeFirmwareUpdate/",
                                                        null,
                                                        "GetSupport",
                                                        null, null);

                                                    if (_vm.IsHpPlus.HasValue && _vm.IsHpPlus.Value)
                                                    {
                                                        // Launch Support WebPage for Plus or SIPR devices
                                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.support-portal.example/plus-pro-support"));
                                                    }
                                                    else
                                                    {
                                                        // Launch Support WebPage for non Plus or SIPR devices
                                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.support-portal.example/support"));
                                                    }

                                                    alert.EnableButton(1, true);
                                                }
                                            });
                            AlertResultCommandArgs result = await DisplayAlert(arg);

                            // A null result, or the value 2 from Get Support, leaves the view
                            // model untouched. Only a result of 1 records the Retry click and
                            // calls RetryButtonHandler.
                            if (result != null && result.Value == 1)
                            {
                                DataCollector.Instance.SendSimpleUiEventAction(
                                                      SimpleUiAction.ControlButtonClicked,
                                                      "ShowFWRecoverableErrorModal",
                                                      "HardwareSetup-v01",
                                                      "/OobeFirmwareUpdate/",
                                                      null,
                                                      "Retry",
                                                      null, null);

                                _vm.RetryButtonHandler();
                            }
                        }
                        break;

                    case nameof(_vm.ShowRetry):
                        message += $"{_vm.ShowRetry.ToString()}";
                        if (_vm.ShowRetry)
                        {
                            AlertArguments arg = new AlertArguments(AlertStyle.Error
                                                                    , _vm.ErrorTitle
                                                                    , _vm.ErrorMsg);
                            // The single button uses the literal label "Retry" rather than a
                            // resource string.
                            arg.AddButton(AlertButtonStyle.Primary, "Retry", 1, true, true);

                            await DisplayAlert(arg);
                            // Called after the alert closes, whatever its result, because Retry is
                            // the only button the alert offers.
                            _vm.RetryButtonHandler();
                        }
                        break;

                    case nameof(_vm.ShowUnrecoverableError):
                        message += $"{_vm.ShowUnrecoverableError.ToString()}";
                        if (_vm.ShowUnrecoverableError)
                        {
                            AlertArguments arg = new AlertArguments(AlertStyle.Error
                                                                    , _vm.ErrorTitle
                                                                    , _vm.ErrorMsg);

                            // No buttons are added and nothing is reported back to the view model
                            // after this alert closes.
                            await DisplayAlert(arg);
                        }
                        break;

                    case nameof(_vm.ShowCancelConfirmation):
                        message += $"{_vm.ShowCancelConfirmation.ToString()}";
                        if (_vm.ShowCancelConfirmation)
                        {
                            // The wizard shows the cancel confirmation. The user's answer comes
                            // back through HandleConfirmCancelClick.
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    case nameof(_vm.ShowNonIccFail):
                        message += $"{_vm.ShowNonIccFail.ToString()}";
                        if (_vm.ShowNonIccFail)
                        {
                            IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                                     IXVEVO.DataCollection.SimpleUiAction.ModalWindowDisplayed,
                                                     "FirmwareUpdateNonIccModal",
                                                     "HardwareSetup-v01",
                                                     "/OobeFirmwareUpdate/",
                                                     null, null, null, null);
                            // The page sub-id returned by the dialog tells the view model which
                            // choice the user made.
                            PageSubId subId = await ShowNonIccDialog();

                            // The second argument is false for a non-ICC failure and true for the
                            // lost-connection case below. This flag is what tells the view model
                            // which dialog the sub-id came from.
                            _vm.PrinterFailureHandler(subId, false);
                        }
                        break;

                    case nameof(_vm.ShowLostConnectionError):
                        message += $"{_vm.ShowLostConnectionError.ToString()}";
                        if (_vm.ShowLostConnectionError)
                        {
                            // Only the page id is supplied; both other arguments are null.
                            PageSubId subId = await ShowLostConnectionDialog(null, null, PageId.OobeFirmwareUpdate);

                            _vm.PrinterFailureHandler(subId, true);
                        }
                        break;

                    default:
                        // Properties without a case change nothing on screen and are only noted in
                        // the message.
                        message += $"unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Each case sets the title, the three wizard buttons and the texts for that panel, and the
        /// selected tab is switched once at the end. A value with no case keeps its raw numeric
        /// index and changes nothing else.
        /// </summary>
        private void SetAfuView(FirmwareUpdateView afuView)
        {
            // The enum's numeric value is used directly as the tab index. Tabs in the view must
            // stay in the enum's order, or the wrong panel shows. Update is the exception: it shows
            // Required's tab.
            int tab = (int)afuView;
            string msg = string.Empty;

            switch (afuView)
            {
                // None
                case FirmwareUpdateView.None:
                    // Clears the title and checking text and hides all three wizard buttons, so
                    // the user can take no action in this state.
                    AfuTitle.StringValue = string.Empty;
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;
                    CheckingText.StringValue = string.Empty;
                    break;

                // Checking
                case FirmwareUpdateView.Checking:
                    AfuTitle.StringValue = OobeViewController._resourceInstance.GetString("CheckingFirmwareUpdateTitle.Text");
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;
                    CheckingText.StringValue = OobeViewController._resourceInstance.GetString("CheckingFirmwareUpdateText1.Text");
                    // Clearing the warning here removes any delay message that a previous
                    // IccCheckingDelayOccured change wrote.
                    CheckingIccWarningText.StringValue = string.Empty;
                    // Sends a ScreenDisplayed event with the state name "Checking". Update,
                    // Required, Updating, Updated and NoMandatory send the same event with their
                    // own state names.
                    IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                                         IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed,
                                                         "OobeFirmwareUpdate",
                                                         "HardwareSetup-v01",
                                                         "/",
                                                         "Checking",
                                                         null, null, null);
                    break;

                case FirmwareUpdateView.Mitigation:
                    AfuTitle.StringValue = OobeViewController._resourceInstance.GetString("FirmwareMitigationTitle.Text");
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    // Only the right button is shown, with its own resource label; its click
                    // reaches the view model's RightButtonHandler.
                    Wizard.RightButtonVisible = true;
                    Wizard.RightButtonText = OobeViewController._resourceInstance.GetString("FirmwareMitigationUpdatePrinter.Content");

                    // Build update text
                    msg = OobeViewController._resourceInstance.GetString("FirmwareMitigationText1.Text");
                    // The paragraphs are joined with two newlines, so each resource string appears
                    // as a separate paragraph.
                    msg += Environment.NewLine + Environment.NewLine;
                    msg += OobeViewController._resourceInstance.GetString("FirmwareMitigationText2.Text");
                    msg += Environment.NewLine + Environment.NewLine;
                    msg += OobeViewController._resourceInstance.GetString("FirmwareMitigationText3.Text");
                    // The message goes into RequiredText as an attributed string that is built at
                    // RequiredText's current font size.
                    RequiredText.AttributedStringValue = StringHelper.GetBoldedAttributedString(msg, RequiredText.Font.PointSize);
                    break;

                // Download
                case FirmwareUpdateView.Downloading:
                    AfuTitle.StringValue = OobeViewController._resourceInstance.GetString("DownloadingFirmwareUpdateTitle.Text");
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;
                    Wizard.RightButtonText = OobeViewController._resourceInstance.GetString("Continue.Content");
                    // The downloading panel shows two fixed notes and no progress values from this
                    // method.
                    Note1.StringValue = OobeViewController._resourceInstance.GetString("DownloadingFirmwareUpdateText1.Text");
                    Note2.StringValue = OobeViewController._resourceInstance.GetString("DownloadingFirmwareUpdateText2.Text");
                    break;

                // Update (an optional update) and Required: the page that offers the update
                case FirmwareUpdateView.Update:
                case FirmwareUpdateView.Required:
                    // Update and Required share the same tab, title, text and button. Only the
                    // telemetry state name, taken from afuView.ToString(), tells them apart.
                    tab = (int)FirmwareUpdateView.Required;
                    AfuTitle.StringValue = OobeViewController._resourceInstance.GetString("UpdateFirmwareTitle.Text");
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = true;
                    // The Continue click goes to RightButtonHandler through
                    // HandleRightButtonClick.
                    Wizard.RightButtonText = OobeViewController._resourceInstance.GetString("Continue.Content");

                    // Build update text
                    msg = OobeViewController._resourceInstance.GetString("UpdateFirmwareText.Text");
                    msg += Environment.NewLine + Environment.NewLine;
                    msg += OobeViewController._resourceInstance.GetString("UpdateFirmwareText2.Text");
                    UpdateText.StringValue = msg;

                    IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                                         IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed,
                                                         "OobeFirmwareUpdate",
                                                         "HardwareSetup-v01",
                                                         "/",
                                                         afuView.ToString(),
                                                         null, null, null);
                    break;

                // Updating
                case FirmwareUpdateView.Updating:
                    // The title is cleared, and UpdatingText carries the two-paragraph message
                    // built below.
                    AfuTitle.StringValue = string.Empty;
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;

                    msg = OobeViewController._resourceInstance.GetString("UpdatingFirmwareText.Text");
                    msg += Environment.NewLine + Environment.NewLine;
                    msg += OobeViewController._resourceInstance.GetString("UpdatingFirmwareText2.Text");
                    UpdatingText.StringValue = msg;

                    IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                                         IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed,
                                                         "OobeFirmwareUpdate",
                                                         "HardwareSetup-v01",
                                                         "/",
                                                         "Updating",
                                                         null, null, null);
                    break;

                // Updated
                case FirmwareUpdateView.Updated:
                    AfuTitle.StringValue = OobeViewController._resourceInstance.GetString("UpdatedFirmwareText.Text");
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;

                    IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                                         IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed,
                                                         "OobeFirmwareUpdate",
                                                         "HardwareSetup-v01",
                                                         "/",
                                                         "Updated",
                                                         null, null, null);

                    // Move forward after updated message has displayed for awhile
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        InvokeOnMainThread(() =>
                        {
                            _vm.RightButtonHandler();
                        });
                    });
                    break;

                case FirmwareUpdateView.Incomplete:
                    AfuTitle.StringValue = string.Empty;
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = true;
                    // "Try Again" also reaches RightButtonHandler, through HandleRightButtonClick.
                    Wizard.RightButtonText = "Try Again";

                    IncompleteTitle.StringValue = "Printer update incomplete";
                    msg = "We couldn't automatically apply the update to your printer. This update must be completed successfully for your printer to work.";
                    // The content is HTML, so paragraphs are separated with <br><br> rather than
                    // newlines.
                    msg += "<br><br>";
                    // The anchor id hpSupportId must match the id checked in
                    // IncompleteWebView_LinkIdEvent, or clicking the link does nothing.
                    msg += "Visit the <a id=\"hpSupportId\">IXVEVO support website</a> for assistance and to resolve this issue.";
                    msg += "<br><br>";
                    // BaseViewController.AppName puts the running application's name into the last
                    // sentence.
                    msg += $"After the update is complete, return to {BaseViewController.AppName} and finish setup.";

                    IncompleteWebView.SetWebViewContent(msg, true, true, "HPSimplified-Light", 15, 1.7);
                    IncompleteWebView.LinkIdEvent -= IncompleteWebView_LinkIdEvent;
                    // Removing the handler before adding it keeps exactly one subscription, even
                    // when the Incomplete view is shown several times.
                    IncompleteWebView.LinkIdEvent += IncompleteWebView_LinkIdEvent;
                    break;

                case FirmwareUpdateView.NoMandatory:
                    AfuTitle.StringValue = OobeViewController._resourceInstance.GetString("UpdateNoNeededTitle.Text");
                    Wizard.LeftButtonVisible = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.RightButtonVisible = false;

                    IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(
                                                         IXVEVO.DataCollection.SimpleUiAction.ScreenDisplayed,
                                                         "OobeFirmwareUpdate",
                                                         "HardwareSetup-v01",
                                                         "/",
                                                         "NoMandatory",
                                                         null, null, null);

                    // Move forward after updated message has displayed for awhile
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        InvokeOnMainThread(() =>
                        {
                            _vm.RightButtonHandler();
                        });
                    });
                    break;
            }

            // Set active tab item
            AfuTabView.SelectAt(tab);
        }

        /// <summary>
        /// Only the support anchor from the Incomplete message opens a page. Clicks on links with
        /// any other id are ignored.
        /// </summary>
        private void IncompleteWebView_LinkIdEvent(object sender, WKLinkIdEventArgs e)
        {
            if (e.Id.Equals("hpSupportId"))
            {
                // Launch Plus support WebPage
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.support-portal.example/plus-pro-support"));
            }
        }

        #endregion

        /// <summary>
        /// The home button asks the view model to cancel. If the view model then raises
        /// ShowCancelConfirmation, the confirmation dialog appears.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // The right button's meaning changes with the current view (update the printer,
            // continue or try again), but the click always goes to the same handler.
            _vm.RightButtonHandler();
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms the cancel, Install switches to manual install and Cancel closes the
            // dialog. Any other response value is ignored.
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

        /// <summary>
        /// Disposes each designer outlet and sets it to null. The null checks let a second call
        /// skip outlets that were already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AfuTabView != null)
            {
                AfuTabView.Dispose();
                AfuTabView = null;
            }

            if (AfuTitle != null)
            {
                AfuTitle.Dispose();
                AfuTitle = null;
            }

            if (CheckingIccWarningText != null)
            {
                CheckingIccWarningText.Dispose();
                CheckingIccWarningText = null;
            }

            if (CheckingProgress != null)
            {
                CheckingProgress.Dispose();
                CheckingProgress = null;
            }

            if (CheckingText != null)
            {
                CheckingText.Dispose();
                CheckingText = null;
            }

            if (DuneProgressBar != null)
            {
                DuneProgressBar.Dispose();
                DuneProgressBar = null;
            }

            if (DuneProgressPercent != null)
            {
                DuneProgressPercent.Dispose();
                DuneProgressPercent = null;
            }

            if (IncompleteTitle != null)
            {
                IncompleteTitle.Dispose();
                IncompleteTitle = null;
            }

            if (IncompleteWebView != null)
            {
                IncompleteWebView.Dispose();
                IncompleteWebView = null;
            }

            if (NoMandatoryText != null)
            {
                NoMandatoryText.Dispose();
                NoMandatoryText = null;
            }

            if (Note1 != null)
            {
                Note1.Dispose();
                Note1 = null;
            }

            if (Note2 != null)
            {
                Note2.Dispose();
                Note2 = null;
            }

            if (RequiredText != null)
            {
                RequiredText.Dispose();
                RequiredText = null;
            }

            if (UpdateText != null)
            {
                UpdateText.Dispose();
                UpdateText = null;
            }

            if (UpdatingText != null)
            {
                UpdatingText.Dispose();
                UpdatingText = null;
            }
        }
    }
}
