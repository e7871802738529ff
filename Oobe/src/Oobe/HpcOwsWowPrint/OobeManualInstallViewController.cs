/*
 * Drives the manual printer-driver install page of the setup wizard through one
 * OobeManualInstallViewModel, which is static and so shared by every instance. The constructors
 * create the view model once, and ViewDidLoad fills the instruction texts and styles the spinner
 * overlay. ViewWillAppear reruns FirstTimeInit when the wizard session changes and subscribes to
 * property changes, which ViewWillDisappear undoes. On the first appearance only, ViewDidAppear
 * awaits the view model's Initialize and decides whether to try an automatic install. Property
 * changes are handled on the main thread, and toolbar buttons forward to view model handlers, with
 * Next held until WasOpenSettingsLaunched is true.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using Gotham_Common;
using Gotham_Mac;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Definitions;

namespace Oobe.HpcOwsWowPrint
{
    public partial class OobeManualInstallViewController : OobeViewController
    {
        #region Private Variables

        /// <summary>
        /// Static, so it outlives each controller instance; it starts as the default Guid, and
        /// ViewWillAppear compares it with Wizard.OobeSession to run FirstTimeInit once per
        /// session.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Static, so every instance and the Wizard (through CurrentOobeVm) share one view model;
        /// the first Initialize call creates it and nothing here replaces it.
        /// </summary>
        private static OobeManualInstallViewModel _vm;
        private bool _appeared;
        /// <summary>
        /// True while the automatic install is under way; together with a visible spinner it makes
        /// HandleHomeButtonClick ignore clicks, and ViewWillDisappear clears it.
        /// </summary>
        private bool _isAutoInstallationInvoked;
        private List<ToolbarItem> _toolbarItems = new List<ToolbarItem>();
        #endregion

        #region Constructors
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

        /// <summary>
        /// Shared by all three constructors; the toolbar list of Home plus a flexible space is what
        /// ViewDidAppear puts back after emptying the toolbar for the automatic install.
        /// </summary>
        void Initialize()
        {
            // Lazy Instantiate ViewModel
            if (_vm == null)
            {
                _vm = new OobeManualInstallViewModel(_deviceManager, _logHelper);
            }
            _toolbarItems = new List<ToolbarItem>()
            {
                ToolbarItem.Home,
                ToolbarItem.NSToolbarFlexibleSpaceItem
            };
        }
        #endregion

        #region Override Methods
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Make the ViewModel available to others (i.e, Wizard)
            Wizard.CurrentOobeVm = _vm;
            ManualInstallHeader.StringValue = _resourceInstance.GetString("InstallPrintDriver.Text");
            
            // Headings pass 20 and 1 and descriptions pass 15 and 1.7 with the same font; the
            // add-step description is filled later by GenerateInstructions with the description
            // values.
            ManualLaunchCustomText.SetWebViewContent(_resourceInstance.GetString("SubHeadLaunch.Text"), true, false, "HPSimplified-Light", 20, 1);
            ManualLaunchSubCustomText.SetWebViewContent(_resourceInstance.GetString("LaunchDesc.Text"), true, false, "HPSimplified-Light", 15, 1.7);
            ManualSelectCustomText.SetWebViewContent(_resourceInstance.GetString("SubHeadSelect.Text"), true, false, "HPSimplified-Light", 20, 1);
            ManualSelectSubCustomText.SetWebViewContent(_resourceInstance.GetString("SelectDesc_2.Text"), true, false, "HPSimplified-Light", 15, 1.7);
            ManualAddCustomText.SetWebViewContent(_resourceInstance.GetString("SubHeadAdd.Text"), true, false, "HPSimplified-Light", 20, 1);
            // The overlay behind the spinner starts hidden and is shown only while the automatic
            // install runs; it gets a layer so the corner radius, white background and 0.8 opacity
            // can be set.
            SpinnerBackgroundView.Hidden = true;
            SpinnerBackgroundView.WantsLayer = true;
            SpinnerBackgroundView.Layer.CornerRadius = 8f;
            SpinnerBackgroundView.Layer.MasksToBounds = false;
            SpinnerBackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;
            SpinnerBackgroundView.Layer.Opacity = 0.8f;
            
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // If this is the first for this session, initialize the ViewModel
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                // The static view model outlives a wizard session, so a new session reinitializes
                // it with the wizard's command arguments before anything else uses it.
                _currentSession = Wizard.OobeSession;
                var args = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(args);
            }

            // Assign Image at runtime, as the image will get changed to flip for RTL language mac machine.
            Manual_Install_Step1_ImageView.Image = UILayoutUtils.GetLayoutMirrorableImage("oobe_manual_install_image_one.png");
            Manual_Install_Step2_ImageView.Image = UILayoutUtils.GetLayoutMirrorableImage("oobe_manual_install_image_two.png");
            Manual_Install_Step3_ImageView.Image = UILayoutUtils.GetLayoutMirrorableImage("oobe_manual_install_image_three.png");

            // Subscribe to the VM Property Changed events
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public async override void ViewDidAppear()
        {
            _logHelper?.LogEnter();
            base.ViewDidAppear();

            bool justInitialized = false;

            // Only do stuff here if we did not already do it at first
            if (!_appeared)
            {
                _appeared = true;
                // When LastNSWinState is Did_Miniaturize the setup is skipped, yet _appeared stays
                // set, so a later appearance does not retry it.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                    justInitialized = true;
                    int osVersion = SysUtils.GetOsVersion();
                    var PrinterDisplayName = _vm.PrinterDisplayName;

                    if (string.IsNullOrEmpty(PrinterDisplayName))
                    {
                        PrinterDisplayName = _vm?.HelperObject?.CurrentDevice?.ModelName;
                    }

                    if (!string.IsNullOrEmpty(PrinterDisplayName) && PrinterDisplayName.Contains("(") && PrinterDisplayName.Contains(")"))
                    {
                        // Keeps only the text inside the parentheses: "Office (Model X)" splits
                        // into "Office ", "Model X" and "", and element 1 is "Model X".
                        PrinterDisplayName = PrinterDisplayName.Split(new char[] { '(', ')' })[1];
                    }

                    _logHelper?.LogInfo(()=>"PrinterDisplayName : " + PrinterDisplayName + " PrinterIpAddress : " + _vm.PrinterIpAddress + " Uuid : " + _vm?.HelperObject?.CurrentDevice?.Uuid +
                        $" IsManualInstallNeeded : {_vm.IsManualInstallNeeded} IsAssociated : {_vm?.HelperObject?.CurrentDevice?.IsAssociated}" + $" osVersion : {osVersion}");

                    //
                    // Try the automatic install when a manual install is needed or the device is not yet associated.
                    //
                    if ((!string.IsNullOrEmpty(PrinterDisplayName)) &&
                        (!string.IsNullOrEmpty(_vm?.HelperObject?.CurrentDevice?.Uuid) || !string.IsNullOrEmpty(_vm.PrinterIpAddress)) &&
                        (_vm.IsManualInstallNeeded || _vm?.HelperObject?.CurrentDevice?.IsAssociated == false) &&
                        osVersion >= 1014)
                    {
                        // Reached only with a display name, a Uuid or an IP address,
                        // IsManualInstallNeeded true or IsAssociated exactly false (a missing
                        // device does not count), and GetOsVersion at least 1014.
                        var autoInstallStartTime = DateTime.Now;
                        //6840 - Gather Manual and Auto Install attempts
                        RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(new List<ToolbarItem>(), string.Empty, ""));
                        _isAutoInstallationInvoked = true;
                        var err = false;
                        SpinnerBackgroundView.Hidden = false;
                        if (!_devSettings.IsCustomFeatureEnabled("DoNotAutoInstallPrinterDriver"))
                        {
                            _logHelper?.LogInfo("AutomatePrinterInstall Started");
                        }
                        if (err == true)
                        {
                            if (TrackerSingleton.Instance != null)
                            {
                                //6840 - Track Auto Install
                                var result = err == true ? GenericTaskResult.error.ToString() : GenericTaskResult.success.ToString();
                                var elapsedTime = DateTime.Now - autoInstallStartTime;
                                Dictionary<string, string> installDetails = new Dictionary<string, string>();
                                installDetails[InstallDetails.launch_from.ToString()] = "oobe";
                                await TrackerSingleton.Instance.TrackDriverInstall(result, elapsedTime.ToString(), installDetails);
                                _logHelper.LogInfo(() => string.Format("TrackDriverInstallResult : LaunchFrom:{0},duration:{1}", installDetails[InstallDetails.launch_from.ToString()], elapsedTime));
                            }
                            if (_vm.HelperObject.CurrentDevice != null) {
                                UpdateDisplayNameToInstalled(_vm.HelperObject.CurrentDevice, false);
                            }
                            await _vm.HelperObject.CheckAssociatednessSaveDevice();
                            RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(_toolbarItems, string.Empty, ""));
                            if (_isAutoInstallationInvoked)
                            {
                                var deviceName = _vm?.HelperObject?.CurrentDevice?.DisplayName;
                                SpinnerBackgroundView.Hidden = true;
                                await DisplayAutoInstallSuccess(deviceName ?? "");
                                _vm.WasOpenSettingsLaunched = true;
                                _vm.NextButtonHandler();
                            }
                            
                        }
                        else
                        {
                            // Restores the toolbar, hides the spinner, shows the right button and
                            // clears both flags, so Next stays held until the user opens the
                            // printer settings with the middle button.
                            RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(_toolbarItems, string.Empty, ""));
                            SpinnerBackgroundView.Hidden = true;
                            Wizard.RightButtonVisible = true;
                            _vm.WasOpenSettingsLaunched = false;
                            _isAutoInstallationInvoked = false;
                        }
                    }
                    else
                    {
                        // The right button is shown, but with WasOpenSettingsLaunched false,
                        // HandleRightButtonClick does nothing until the middle button has been
                        // used.
                        _logHelper?.LogInfo("Skipping the AutomatePrinterInstall");
                        Wizard.RightButtonVisible = true;
                        _vm.WasOpenSettingsLaunched = false;

                    }
                }
            }
            
            // Runs on every appearance except the one that just awaited Initialize, including when
            // the first-time setup was skipped because the window had been miniaturized.
            if (!justInitialized)
            {
                GenerateInstructions();
            }
            _logHelper?.LogExit();

        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Detach event subscriptions
            _isAutoInstallationInvoked = false;
            // Balances the subscription made in each ViewWillAppear, so handlers do not pile up on
            // the shared view model across appearances; clearing the flag first lets Home work
            // again.
            _vm.PropertyChanged -= VM_PropertyChanged;
        }
        #endregion Override Methods

        #region VM Event Handlers

        /// <summary>
        /// The UI work runs on the main thread; every change is logged by property name, and names
        /// the switch does not handle are marked unhandled.
        /// </summary>
        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            var msg = "Property " + prop + " : ";
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    // ManualCheck3 carries the printer name used in the add-step description, so
                    // each change rebuilds that text.
                    case "ManualCheck3":
                        msg += _vm.ManualCheck3;
                        GenerateInstructions();
                        break;
                    case "WasOpenSettingsLaunched":
                        if (_vm.WasOpenSettingsLaunched)
                        {
                            Wizard.WizardRightButton.Enabled = true;
                        }
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case "ManualInstallHeader":
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
            _logHelper.LogInfo(msg);
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Takes the text between the first '&lt;' and the first '&gt;' of ManualCheck3 as the
        /// printer name, e.g. "Add &lt;HP X&gt; here" gives "HP X", and puts "[HP X]" in place of
        /// {0} in the AddDesc_2 text. A null value, a missing '&gt;' or a '&gt;' before the '&lt;'
        /// throws, and the message is only written to the console.
        /// </summary>
        private void GenerateInstructions()
        {
            _logHelper?.LogEnter();
            try
            {
                string addDesc = _vm?.ManualCheck3;
                string printerDisplayName = addDesc.Substring(addDesc.IndexOf('<') + 1, addDesc.IndexOf('>') - addDesc.IndexOf('<') - 1);
                string AddDesc = _resourceInstance.GetString("AddDesc_2.Text");
                AddDesc = AddDesc.Replace("{0}", "[" + printerDisplayName + "]");
                ManualAddSubCustomText.SetWebViewContent(AddDesc, true, false, "HPSimplified-Light", 15, 1.7);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            _logHelper?.LogExit();
        }

        #endregion Helper Methods

        #region Handlers

        /// <summary>
        /// Ok confirms the cancel, Install switches to the manual install handler, Close hides the
        /// dialog, and any other answer is ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Close)
            {
                _vm.HideCancelDialog();
            }
        }

        /// <summary>
        /// While the automatic install runs with its spinner showing, Home is ignored so the wizard
        /// cannot be cancelled mid-install.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            if (!SpinnerBackgroundView.Hidden && (_isAutoInstallationInvoked))
            {
                return;
            }
            _vm.CancelButtonHandler();
        }

        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            // Setting the flag before opening Print & Scan is what later lets
            // HandleRightButtonClick advance, and VM_PropertyChanged enables the right button when
            // the view model reports it.
            _vm.WasOpenSettingsLaunched = true;
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrintAndScan);
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // Next is passed on only after the settings were opened or the automatic install set
            // the flag.
            if (_vm.WasOpenSettingsLaunched)
            {
                _vm.NextButtonHandler();
            }
        }

        #endregion
    }
}
