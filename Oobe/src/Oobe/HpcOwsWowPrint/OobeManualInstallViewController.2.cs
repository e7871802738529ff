/*
 * Drives the manual printer-driver step of a setup wizard: it shows three numbered instructions
 * with images and rich text, and exposes wizard buttons that open the system printer settings or
 * move on. The view model is shared statically across instances and re-seeded with the wizard's
 * command arguments once per wizard session. On first appearance it awaits the view model's
 * initialization, then decides from the device's name, identity, association and the OS version
 * whether to show the spinner overlay and empty the toolbar before restoring them. Property
 * changes from the view model are handled on the main thread between ViewWillAppear and
 * ViewWillDisappear.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using IXVEVO.ExtensionsVm.OobeSetup;
using Gotham_Common;
using IXVEVO.AppTracking.Abstractions;
using Gotham_Mac;
using Gotham_CustomControls;
using System.Linq;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace Oobe.HpcOwsWowPrint
{
    [Register("OobeManualInstallViewController")]
    public class OobeManualInstallViewController : OobeViewController
    {
        #region ctors
        public OobeManualInstallViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public OobeManualInstallViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public OobeManualInstallViewController() : base("OobeManualInstallView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        #region Member
        /// <summary>
        /// Toolbar shown while the page is idle: a Home item followed by flexible space; it is
        /// swapped for an empty list while the spinner overlay is up.
        /// </summary>
        private List<ToolbarItem> _toolbarItems = new List<ToolbarItem>();
        /// <summary>
        /// Static, so every instance of this controller drives the same view model and only the
        /// first constructor call creates it.
        /// </summary>
        static OobeManualInstallViewModel _vm;
        /// <summary>
        /// Static session id; when the wizard's OobeSession differs from it, the view model is
        /// re-seeded with FirstTimeInit.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Per-instance guard so the initialization and device checks in ViewDidAppear run on the
        /// first appearance only.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Set while the spinner path is active; HandleHomeButtonClick uses it with the spinner's
        /// visibility to decide whether cancelling is allowed, and ViewWillDisappear clears it.
        /// </summary>
        private bool _isAutoInstallationInvoked;
        #endregion

        #region Outlets
        [Outlet]
        private NSImageView Manual_Install_Step1_ImageView { get; set; }

        [Outlet]
        private NSImageView Manual_Install_Step2_ImageView { get; set; }

        [Outlet]
        private NSImageView Manual_Install_Step3_ImageView { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ManualAddCustomText { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ManualAddSubCustomText { get; set; }

        [Outlet]
        private NSTextFieldCell ManualInstallHeader { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ManualLaunchCustomText { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ManualLaunchSubCustomText { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ManualSelectCustomText { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ManualSelectSubCustomText { get; set; }

        [Outlet]
        private NSView SpinnerBackgroundView { get; set; }

        [Outlet]
        private ProgressIndicator SpinnerView { get; set; }

        /// <summary>
        /// Disposes each outlet and nulls it; the null checks let the method run more than once
        /// without touching a released view.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (Manual_Install_Step1_ImageView != null)
            {
                Manual_Install_Step1_ImageView.Dispose();
                Manual_Install_Step1_ImageView = null;
            }

            if (Manual_Install_Step2_ImageView != null)
            {
                Manual_Install_Step2_ImageView.Dispose();
                Manual_Install_Step2_ImageView = null;
            }

            if (Manual_Install_Step3_ImageView != null)
            {
                Manual_Install_Step3_ImageView.Dispose();
                Manual_Install_Step3_ImageView = null;
            }

            if (ManualAddCustomText != null)
            {
                ManualAddCustomText.Dispose();
                ManualAddCustomText = null;
            }

            if (ManualAddSubCustomText != null)
            {
                ManualAddSubCustomText.Dispose();
                ManualAddSubCustomText = null;
            }

            if (ManualInstallHeader != null)
            {
                ManualInstallHeader.Dispose();
                ManualInstallHeader = null;
            }

            if (ManualLaunchCustomText != null)
            {
                ManualLaunchCustomText.Dispose();
                ManualLaunchCustomText = null;
            }

            if (ManualLaunchSubCustomText != null)
            {
                ManualLaunchSubCustomText.Dispose();
                ManualLaunchSubCustomText = null;
            }

            if (ManualSelectCustomText != null)
            {
                ManualSelectCustomText.Dispose();
                ManualSelectCustomText = null;
            }

            if (ManualSelectSubCustomText != null)
            {
                ManualSelectSubCustomText.Dispose();
                ManualSelectSubCustomText = null;
            }

            if (SpinnerBackgroundView != null)
            {
                SpinnerBackgroundView.Dispose();
                SpinnerBackgroundView = null;
            }

            if (SpinnerView != null)
            {
                SpinnerView.Dispose();
                SpinnerView = null;
            }
        }
        #endregion

        #region private functions

        /// <summary>
        /// Runs from every constructor; the view model is created only if the static field is still
        /// null, so later controllers reuse it, while the toolbar list is rebuilt per instance.
        /// </summary>
        private void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeManualInstallViewModel(
                   _deviceManager, _logHelper);
            }

            _toolbarItems = new List<ToolbarItem> { ToolbarItem.Home, ToolbarItem.NSToolbarFlexibleSpaceItem };
        }
        #endregion

        #region Override Methods
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Registers the shared view model as the wizard's current one before any property
            // handlers are attached.
            Wizard.CurrentOobeVm = _vm;

            ManualInstallHeader.StringValue = _resourceInstance.GetString("InstallPrintDriver.Text");

            // Sub-headings pass 20 and 1 as the last two arguments and descriptions pass 15 and
            // 1.7; the add-step description is not set here because GenerateInstructions builds it
            // from ManualCheck3.
            ManualLaunchCustomText.SetWebViewContent(_resourceInstance.GetString("SubHeadLaunch.Text"), true, false, "HPSimplified-Light", 20, 1);
            ManualLaunchSubCustomText.SetWebViewContent(_resourceInstance.GetString("LaunchDesc.Text"), true, false, "HPSimplified-Light", 15, 1.7);

            ManualSelectCustomText.SetWebViewContent(_resourceInstance.GetString("SubHeadSelect.Text"), true, false, "HPSimplified-Light", 20, 1);
            ManualSelectSubCustomText.SetWebViewContent(_resourceInstance.GetString("SelectDesc_2.Text"), true, false, "HPSimplified-Light", 15, 1.7);

            ManualAddCustomText.SetWebViewContent(_resourceInstance.GetString("SubHeadAdd.Text"), true, false, "HPSimplified-Light", 20, 1);

            // The overlay starts hidden and is shown only on the spinner path in ViewDidAppear;
            // its layer gets rounded corners and a white fill at 0.8 opacity.
            SpinnerBackgroundView.Hidden = true;
            SpinnerBackgroundView.WantsLayer = true;
            SpinnerBackgroundView.Layer.CornerRadius = 8;
            SpinnerBackgroundView.Layer.MasksToBounds = false;
            SpinnerBackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;
            SpinnerBackgroundView.Layer.Opacity = 0.8f;

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // FirstTimeInit runs once per wizard session even though the view model outlives this
            // controller.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs args = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(args);
            }
            Manual_Install_Step1_ImageView.Image = UILayoutUtils.GetLayoutMirrorableImage("oobe_manual_install_image_one.png");
            Manual_Install_Step2_ImageView.Image = UILayoutUtils.GetLayoutMirrorableImage("oobe_manual_install_image_two.png");
            Manual_Install_Step3_ImageView.Image = UILayoutUtils.GetLayoutMirrorableImage("oobe_manual_install_image_three.png");
            // Paired with the unsubscribe in ViewWillDisappear so repeated appearances do not
            // stack handlers on the shared view model.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        /// <summary>
        /// async void, so the awaited steps finish after the framework call has returned, and
        /// exceptions thrown after an await are not passed back to the caller.
        /// </summary>
        public override async void ViewDidAppear()
        {
            _logHelper?.LogEnter();
            base.ViewDidAppear();
            bool justInitialized = false;
            if (!_appeared)
            {
                _appeared = true;
                // When the window was last miniaturized, initialization is skipped and
                // justInitialized stays false, so GenerateInstructions runs below.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                    justInitialized = true;
                    bool autoInstallAttempted = false;
                    var osVersion = SysUtils.GetOsVersion();
                    // Falls back to the current device's model name when the view model has no
                    // display name.
                    string PrinterDisplayName = _vm.PrinterDisplayName;
                    if (string.IsNullOrEmpty(PrinterDisplayName))
                    {
                        PrinterDisplayName = _vm.HelperObject?.CurrentDevice?.ModelName;
                    }
                    // Keeps only the text inside the first parentheses; "Office (Model 100)"
                    // splits into "Office ", "Model 100" and "", so index 1 gives "Model 100", and
                    // index 1 always exists once either separator is present.
                    if (!string.IsNullOrEmpty(PrinterDisplayName) && PrinterDisplayName.Contains("(") && PrinterDisplayName.Contains(")"))
                    {
                        PrinterDisplayName = PrinterDisplayName.Split('(', ')')[1];
                    }

                    _logHelper?.LogInfo(() => "PrinterDisplayName : " + PrinterDisplayName + " PrinterIpAddress : " + _vm.PrinterIpAddress +
                            " Uuid : " + _vm.HelperObject?.CurrentDevice?.Uuid +
                            string.Format(" IsManualInstallNeeded : {0} IsAssociated : {1}", _vm.IsManualInstallNeeded, _vm.HelperObject?.CurrentDevice?.IsAssociated) +
                            string.Format(" osVersion : {0}", osVersion));


                    // The spinner path needs a display name, a device Uuid or IP address, and
                    // either a manual install being needed or a device explicitly not associated;
                    // a null IsAssociated does not count as false.
                    if (!string.IsNullOrEmpty(PrinterDisplayName))
                    {
                        if (!string.IsNullOrEmpty(_vm.HelperObject?.CurrentDevice?.Uuid) || !string.IsNullOrEmpty(_vm.PrinterIpAddress))
                        {
                            if (_vm.IsManualInstallNeeded || (_vm.HelperObject?.CurrentDevice?.IsAssociated == false))
                            {
                                if (osVersion >= 1014)//for now launch driver download for mac 10.14 or higher versions
                                {
                                    // Marking the attempt here keeps the skip branch below from
                                    // running once this path is taken.
                                    autoInstallAttempted = true;
                                    DateTime? t1 = DateTime.Now;

                                    // An empty toolbar removes the Home button while the spinner
                                    // overlay is visible.
                                    RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(new List<ToolbarItem>(), ""));
                                    _isAutoInstallationInvoked = true;
                                    bool isResult = false;
                                    SpinnerBackgroundView.Hidden = false;
                                    // The start is logged only when the
                                    // DoNotAutoInstallPrinterDriver custom feature is off.
                                    if (!_devSettings.IsCustomFeatureEnabled("DoNotAutoInstallPrinterDriver"))
                                    {
                                        _logHelper?.LogInfo("AutomatePrinterInstall Started");
                                    }
                                    if (isResult)
                                    {
                                        if (TrackerSingleton.Instance != null)
                                        {
                                            string result = isResult ? GenericTaskResult.Success.ToString() : GenericTaskResult.Error.ToString();
                                            TimeSpan? elapsedTime = DateTime.Now - t1;
                                            
                                            Dictionary<string, string> installDetails = new Dictionary<string, string>();
                                            installDetails[InstallDetails.LaunchFrom.ToString()] = "oobe";

                                            await TrackerSingleton.Instance.TrackDriverInstall(result, elapsedTime.ToString(), installDetails);
                                            _logHelper.LogInfo(()=> $"TrackDriverInstallResult : LaunchFrom:{installDetails[InstallDetails.LaunchFrom.ToString()]},duration:{elapsedTime}");

                                        }

                                        if (_vm.HelperObject.CurrentDevice != null)
                                        {
                                            UpdateDisplayNameToInstalled(_vm.HelperObject.CurrentDevice);
                                        }

                                        await _vm.HelperObject.CheckAssociatednessSaveDevice();

                                        RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(_toolbarItems, ""));

                                        if (_isAutoInstallationInvoked)
                                        {
                                            var modelName = _vm?.HelperObject?.CurrentDevice?.DisplayName;
                                            SpinnerBackgroundView.Hidden = true;
                                            await DisplayAutoInstallSuccess(modelName ?? "");

                                            _vm.WasOpenSettingsLaunched = true;
                                            _vm.NextButtonHandler();
                                        }
                                    }
                                    else
                                    {
                                        // Puts back the idle toolbar, hides the overlay, shows the
                                        // right button and clears both flags, so Next stays inert
                                        // until the settings pane is opened through the middle
                                        // button.
                                        RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(_toolbarItems, ""));
                                        SpinnerBackgroundView.Hidden = true;
                                        Wizard.RightButtonVisible = true;
                                        _vm.WasOpenSettingsLaunched = false;
                                        _isAutoInstallationInvoked = false;
                                    }
                                }
                            }
                        }
                    }

                    // Reached when any gate above fails; the right button is shown, but
                    // HandleRightButtonClick still requires WasOpenSettingsLaunched.
                    if (!autoInstallAttempted)
                    {
                        _logHelper?.LogInfo("Skipping the AutomatePrinterInstall");
                        Wizard.RightButtonVisible = true;
                        _vm.WasOpenSettingsLaunched = false;
                    }
                }
            }

            // On a first, fully initialized appearance the add-step text is not built here; on
            // later appearances, or after the miniaturized skip, it is rebuilt each time.
            if (!justInitialized)
            {
                GenerateInstructions();
            }

            _logHelper?.LogExit();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Reset so a later Home click on a reappeared page is not blocked by a stale flag.
            _isAutoInstallationInvoked = false;
            _vm.PropertyChanged -= VM_PropertyChanged;
        }
        #endregion

        #region VM handler
        /// <summary>
        /// Marshals every notification to the main thread because the handlers touch AppKit views
        /// and wizard buttons.
        /// </summary>
        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";
            InvokeOnMainThread(() =>
            {
                switch (prop) 
                {
                    case "ManualInstallHeader":
                        break;

                    
                    case "WasOpenSettingsLaunched":
                        // Only enables the button; a change to false does not disable it again.
                        if (_vm.WasOpenSettingsLaunched)
                            Wizard.WizardRightButton.Enabled = true;
                        break;
                        
                    case "ManualCheck3":
                        msg += _vm.ManualCheck3;
                        // The add-step description embeds ManualCheck3, so each change rebuilds
                        // it.
                        GenerateInstructions();
                        break;

                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    default:
                        msg += "unhandled";
                        break;
                }
            });
            // InvokeOnMainThread waits for the block to finish, so the message logged here already
            // includes the value appended inside the switch.
            _logHelper.LogInfo(msg);
        }
        #endregion

        #region private functions
        /// <summary>
        /// Builds the add-step description by taking the text between the first '&lt;' and the
        /// first '&gt;' of ManualCheck3 and putting it in brackets in place of "{0}" in
        /// AddDesc_2.Text.
        /// </summary>
        private void GenerateInstructions()
        {
            _logHelper?.LogEnter();
            try
            {
                var ManualCheck3 = _vm?.ManualCheck3;
                // For "Click <+> here" the start is index 7 and the length is 9 - 6 - 1 = 1,
                // giving "+" and then "[+]"; a null value or a '>' placed before the '<' throws
                // and is caught below, leaving the text unchanged.
                var iconValue = ManualCheck3.Substring(ManualCheck3.IndexOf('<') + 1, (ManualCheck3.IndexOf('>') - ManualCheck3.IndexOf('<') - 1));

                var ManualAddSubCustomText_value = _resourceInstance.GetString("AddDesc_2.Text");
                ManualAddSubCustomText_value = ManualAddSubCustomText_value.Replace("{0}", "[" + iconValue + "]");

                ManualAddSubCustomText.SetWebViewContent(ManualAddSubCustomText_value, true, false, "HPSimplified-Light", 15, 1.7);
            }
            catch (Exception ex)
            {
                // Failures are written to the console only; the exit log below still runs.
                Console.WriteLine(ex.Message);
            }

            _logHelper?.LogExit();

        }
        #endregion

        #region ConfirmCancelViewController Handlers
        /// <summary>
        /// Maps the cancel dialog's answer to the view model: Ok confirms the cancel, Install takes
        /// the manual-install route, NoBut hides the dialog; any other value is ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if(args.Value == ConfirmCancelResponse.NoBut)
            {
                _vm.HideCancelDialog();
            }
        }
        #endregion

        #region nsbutton override event handlers 
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // Cancelling is blocked only while the overlay is visible and the spinner path is
            // active.
            if (SpinnerBackgroundView.Hidden || !_isAutoInstallationInvoked)
            {
                _vm.CancelButtonHandler();
            }
        }

        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            // The flag is set before the settings pane opens, which lets the right button advance
            // afterwards.
            _vm.WasOpenSettingsLaunched = true;
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrintAndScan);

        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // Clicks before the printer settings have been opened do nothing.
            if (_vm.WasOpenSettingsLaunched)
                _vm.NextButtonHandler();
        }
        #endregion
    }
}
