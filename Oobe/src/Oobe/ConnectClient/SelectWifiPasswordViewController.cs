/*
 * Runs a setup-wizard page where the user picks a wireless network from a combo box, or types a
 * network name by hand, and enters its password; every choice is passed to an
 * OobeSelectWifiPasswordViewModel. ViewDidLoad localizes the text and wires the edit and link
 * handlers. ViewWillAppear creates the view model once and subscribes to its PropertyChanged, and
 * ViewDidAppear initializes it once and fills the combo box. Vm_PropertyChanged turns view-model
 * flags into control visibility, the wizard's continue button, a busy sheet and an error alert,
 * while the field and combo handlers push typed values back. The combo box lists only networks
 * with a non-empty SSID, so combo positions are mapped back to the view model's list by skipping
 * the same entries.
 */
using System;
using AppKit;
using Foundation;
using Gotham_Common;

using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using DryIoc;
using System.ComponentModel;
using static Gotham_CustomControls.EmbeddedLinksWkWebViewDelegate;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Logger;
            
namespace Oobe.ConnectClient
{
    /// <summary>
    /// The Register name lets the Objective-C runtime, and so the storyboard, create this
    /// controller by class name.
    /// </summary>
    [Register("SelectWifiPasswordViewController")]
    public class SelectWifiPasswordViewController : OobeViewController
    {
        /// <summary>
        /// Set in ViewDidAppear so that view-model creation, initialization and combo filling run
        /// once, not on every appearance.
        /// </summary>
        bool _appeared = false;
        /// <summary>
        /// Created lazily in ViewWillAppear and kept for the life of the controller.
        /// </summary>
        OobeSelectWifiPasswordViewModel _vm = null;
        /// <summary>
        /// Built on demand when DisplayRefreshingDialog turns true, and set back to null after
        /// dismissal so the next refresh builds a fresh sheet.
        /// </summary>
        BusyModalWithTextViewController _busyViewController;
        /// <summary>
        /// Taken from the wizard's command args on each right-button click.
        /// </summary>
        IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// Backing for ShowPassword; when true the plain-text field pwdVisibleText is the one whose
        /// text is sent as the password.
        /// </summary>
        private bool _showPassword;
        /// <summary>
        /// Backing for ShowEnterWifiSsid, copied from the view model's EnterWifiSsid.
        /// </summary>
        private bool _showEnterWifiSsid;
        /// <summary>
        /// Backing flags for the two header views; their values are set together from
        /// Display5GHzText and EnterWifiSsid.
        /// </summary>
        private bool _showEnterWifiHeader;
        private bool _showSelectWifiSubHead;

        #region Constructors
        // Called when created from unmanaged code
        public SelectWifiPasswordViewController(IntPtr handle) : base(handle)
        {
            // Initialize is empty; all three constructors still call it, so shared setup added
            // there runs however the controller is created.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SelectWifiPasswordViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {

        }

        // Call to load from the XIB/NIB file 
        public SelectWifiPasswordViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Exported and wrapped in WillChangeValue/DidChangeValue so that Cocoa bindings observing
        /// the "ShowPassword" key are told of each change.
        /// </summary>
        [Export("ShowPassword")]
        public bool ShowPassword
        {
            get
            {
                return _showPassword;
            }
            set
            {
                WillChangeValue("ShowPassword");
                _showPassword = value;
                DidChangeValue("ShowPassword");
            }
        }

        /// <summary>
        /// Key-value observable in the same way as ShowPassword; set from the view model's
        /// EnterWifiSsid in Vm_PropertyChanged.
        /// </summary>
        [Export("ShowEnterWifiSsid")]
        public bool ShowEnterWifiSsid
        {
            get => _showEnterWifiSsid;
            set
            {
                WillChangeValue("ShowEnterWifiSsid");
                _showEnterWifiSsid = value;
                DidChangeValue("ShowEnterWifiSsid");
            }
        }

        /// <summary>
        /// Key-value observable flag; true only when both Display5GHzText and EnterWifiSsid are
        /// true.
        /// </summary>
        [Export("ShowEnterWifiHeader")]
        public bool ShowEnterWifiHeader
        {
            get
            {
                return _showEnterWifiHeader;
            }
            set
            {
                WillChangeValue("ShowEnterWifiHeader");
                _showEnterWifiHeader = value;
                DidChangeValue("ShowEnterWifiHeader");
            }
        }

        /// <summary>
        /// Key-value observable flag; set true when Display5GHzText is true and EnterWifiSsid is
        /// false.
        /// </summary>
        [Export("ShowSelectWifiSubHead")]
        public bool ShowSelectWifiSubHead
        {
            get => _showSelectWifiSubHead;
            set
            {
                WillChangeValue("ShowSelectWifiSubHead");
                _showSelectWifiSubHead = value;
                DidChangeValue("ShowSelectWifiSubHead");
            }
        }
        #endregion
        #region Override Methods
        /// <summary>
        /// Runs when the view loads: starts with the continue button disabled, fills localized
        /// text, and wires field, combo and link handlers that feed the view model.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Do any additional setup after loading the view.
            Wizard.WizardRightButton.Enabled = false;
            // Not editable, so the combo only holds listed networks; a hand-typed name goes
            // through EnteredClientNetworkSsidText.
            cmbBox.Editable = false;

            // Localized strings for the whole page come from this resource instance, which
            // Vm_PropertyChanged also uses later.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            lblTitle.StringValue = _resourceInstance.GetString("ConnectToWifiTitle.Text");
            lblChoseWifi.StringValue = _resourceInstance.GetString("WifiAdapterHead.Text");
            lblPwd.StringValue = _resourceInstance.GetString("EnterPassword.Text");

            // The tooltip repeats the label text so it can still be read if the label is cut
            // short.
            lblPwd.ToolTip = lblPwd.StringValue;
            // Both password fields get the same placeholder, since only one of them is shown at a
            // time.
            pwdText.PlaceholderString = _resourceInstance.GetString("NetworkNamePlaceholder.Text");
            pwdVisibleText.PlaceholderString = _resourceInstance.GetString("NetworkNamePlaceholder.Text");

            lblWrongPwd.StringValue = _resourceInstance.GetString("PasswordError.Text");

            btnRefresh.Title = _resourceInstance.GetString("RefreshLink.Content");

            EnteredClientNetworkSsidText.PlaceholderString = _resourceInstance.GetString("BleAdapterPlaceholder.Text");

            LabelEnterWifiSsid.StringValue = _resourceInstance.GetString("BleAdapterHead1.Text");
            LabelNetworkNameError.StringValue = _resourceInstance.GetString("NetworkNameError.Text");

            // Starting to edit the secure field enables continue at once, before any character is
            // typed; the Changed handler below then recomputes it.
            pwdText.EditingBegan += delegate {
                _vm.EnableContinueButton = true;
            };
            // Each edit clears the wrong-password flag. In manual-name mode a non-empty password
            // is enough; otherwise a selected network or typed name is also needed. Example:
            // nothing selected, name field empty, "abc" typed gives false.
            pwdText.Changed += delegate {
                _vm.DisplaySecurityError = false;
                if (_vm.EnterWifiSsid) {
                    _vm.EnableContinueButton = (pwdText.StringValue.Length > 0);
                } else {
                    _vm.EnableContinueButton =
                        ((cmbBox.SelectedIndex >= 0 || !string.IsNullOrEmpty(EnteredClientNetworkSsidText.StringValue)) && pwdText.StringValue.Length > 0);
                }
            };

            // Unlike the secure field, starting to edit the plain-text field enables continue only
            // when a combo entry is selected.
            pwdVisibleText.EditingBegan += delegate {
                if (cmbBox.SelectedIndex >= 0) {
                    _vm.EnableContinueButton = true;
                }
            };
            // Same enabling rule as the secure field's Changed handler, read from the plain-text
            // field.
            pwdVisibleText.Changed += delegate {
                _vm.DisplaySecurityError = false;
                if (_vm.EnterWifiSsid) {
                    _vm.EnableContinueButton = (pwdVisibleText.StringValue.Length > 0);
                } else {
                    _vm.EnableContinueButton =
                        ((cmbBox.SelectedIndex >= 0 || !string.IsNullOrEmpty(EnteredClientNetworkSsidText.StringValue)) && pwdVisibleText.StringValue.Length > 0);
                }
            };

            btnRefresh.HyperLink_Click += Refresh_HyperLink_Click;
            cmbBox.SelectionChanged += CmbBox_SelectionChanged;

            // Typing a network name hides the name error and enables continue from the name alone,
            // whatever the password fields hold.
            EnteredClientNetworkSsidText.Changed += delegate {
                LabelNetworkNameError.Hidden = true;
                _vm.EnableContinueButton = (EnteredClientNetworkSsidText.StringValue.Length > 0);
            };

            // The resource text marks its link with a NavigateUri attribute; rewriting it to
            // Id=LearnMore lets LinkIdEvent below report the id "LearnMore".
            var customContent = _resourceInstance.GetString("EnterWifiHeader.Text");
            customContent = customContent.Replace("NavigateUri='#LearnMore'", "Id=LearnMore");
            WifiHeaderCustom.SetWebViewContent(customContent, true, false, "HPSimplified-Light", 16, 1.7);
            WifiHeaderCustom.DisableScrolling = true;
            // Clicking the LearnMore link opens the Learn More dialog; PrepareForSegue hands it
            // the wizard.
            WifiHeaderCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) => {
                if (e.Id.Equals("LearnMore")) {
                    PerformSegue("LearnMoreSegue", this);
                }
            };
            WifiHeaderCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            // Scrolling is off, so once the content loads the height constraint is set to the
            // rendered content height and the view grows to fit it.
            WifiHeaderCustom.WebViewFinishedLoadEvent += (sender, e) => {
                WifiHeaderCustomConstraint.Constant = (nfloat)e.ContentHeight;
                WifiHeaderCustom.UpdateConstraints();
            };

            // Second embedded-link view, built the same way; its Manual link is handed to the view
            // model's ManualHandler.
            var customContent2 = _resourceInstance.GetString("SelectWifiSubHead.Text");
            customContent2 = customContent2.Replace("NavigateUri='#Manual'", "Id=Manual");
            WifiSubCustom.SetWebViewContent(customContent2, true, false, "HPSimplified-Light", 16, 1.7);
            WifiSubCustom.DisableScrolling = true;
            WifiSubCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) => {
                if (e.Id.Equals("Manual")) {
                    _vm.ManualHandler();
                }
            };
            WifiSubCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            WifiSubCustom.WebViewFinishedLoadEvent += (sender, e) => {
                WifiSubCustomConstraint.Constant = (nfloat)e.ContentHeight;
                WifiSubCustom.UpdateConstraints();
            };

            // Third embedded-link view; its LearnMore link takes the same segue as the first
            // header.
            var customContent3 = _resourceInstance.GetString("SelectWifiHeader.Text");
            customContent3 = customContent3.Replace("NavigateUri='#LearnMore'", "Id=LearnMore");
            SelectWifiHeaderCustom.SetWebViewContent(customContent3, true, false, "HPSimplified-Light", 16, 1.7);
            SelectWifiHeaderCustom.DisableScrolling = true;
            SelectWifiHeaderCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
            {                if (e.Id.Equals("LearnMore"))
                {
                    PerformSegue("LearnMoreSegue", this);
                }
            };
            SelectWifiHeaderCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            SelectWifiHeaderCustom.WebViewFinishedLoadEvent += (sender, e) =>
            {                SelectWifiHeaderCustomConstraint.Constant = (nfloat)e.ContentHeight;
                SelectWifiHeaderCustom.UpdateConstraints();
            };
        }

        /// <summary>
        /// Runs on every appearance, before the view model exists on the first one, so the state
        /// checks read the wizard's shared setup helper directly.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // In the UseWifiSsidAndSecurityKey state, the helper's stored security key is put back
            // into the secure field and the wrong-password label is shown.
            if (Wizard.OobeCommandArgs.OobeSetupHelper.CurrentState == OobeProgressStates.UseWifiSsidAndSecurityKey)
            {
                if (!string.IsNullOrEmpty(Wizard.OobeCommandArgs.OobeSetupHelper.ConnectedWifiNetworkSecurityKey))
                {
                    pwdText.StringValue = Wizard.OobeCommandArgs.OobeSetupHelper.ConnectedWifiNetworkSecurityKey;
                }
                lblWrongPwd.Hidden = false;
            }
            else
            {
                lblWrongPwd.Hidden = true;
            }

            // Skipped once the page has appeared, and when the window is only coming back from
            // being minimized, so the view model is not rebuilt.
            if ((!_appeared) && (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize))
            {
                if (_vm == null)
                {
                    IDeviceManager deviceManager = TheContainer.Resolve<IDeviceManager>();
                    var logHelper = TheContainer.Resolve<ILogHelper>();

                    // Gives the shared helper a wifi adapter, with the logger attached, when it
                    // has none, before the view model is handed the command args.
                    if (Wizard?.OobeCommandArgs.OobeSetupHelper.WifiAdapter == null)
                    {
                        var _sysUtils = TheContainer.Resolve<IXVEVO.Jarvis.SysUtils.IHPSystemUtilities>();
                        _sysUtils.WifiAdapter.Logger = logHelper;
                        Wizard.OobeCommandArgs.OobeSetupHelper.WifiAdapter = _sysUtils.WifiAdapter;
                    }

                    // FirstTimeInit receives the wizard's command args, including the helper whose
                    // adapter was set just above.
                    _vm = new OobeSelectWifiPasswordViewModel(deviceManager, logHelper);
                    _vm.FirstTimeInit(Wizard.OobeCommandArgs);
                }
            }
            // Do view setup here.
            if (_vm != null)
            {
                // Subscribed on every appearance and removed in ViewWillDisappear, so one
                // subscription is active while the page is visible.
                _vm.PropertyChanged += Vm_PropertyChanged;
            }
        }

        /// <summary>
        /// async void override: the first real appearance waits for the view model's Initialize,
        /// then fills the combo box.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if ((!_appeared) && (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize))
            {
                // we only want to do this one time
                _appeared = true;

                // Initialize has to finish before EnteredClientNetworkSsid, DisplaySecurityError
                // and the network list are read below.
                await _vm.Initialize();

                // In manual-name mode a name the view model already holds is put back into the
                // name field.
                if (_vm.EnterWifiSsid && !string.IsNullOrEmpty(_vm.EnteredClientNetworkSsid))
                {
                    EnteredClientNetworkSsidText.StringValue = _vm.EnteredClientNetworkSsid;
                }

                _logHelper?.LogInfo(LogLevel.Verbose, () => $"CurrentState: {Wizard.OobeCommandArgs.OobeSetupHelper.CurrentState}");

                // The wrong-password label is shown when the view model reports a security error
                // or the helper is in the state ViewWillAppear also checks.
                if (_vm.DisplaySecurityError || (Wizard.OobeCommandArgs.OobeSetupHelper.CurrentState == OobeProgressStates.UseWifiSsidAndSecurityKey))
                {
                    lblWrongPwd.Hidden = false;
                }

                // The combo box is filled only after Initialize, so the network list is complete.
                LoadWirelessInfo();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Removes the handler added in ViewWillAppear.
            _vm.PropertyChanged -= Vm_PropertyChanged;
        }

        /// <summary>
        /// Waits for the view model's refresh, then empties and refills the combo box so entries
        /// from the earlier list are not kept.
        /// </summary>
        async void Refresh_HyperLink_Click(object sender, EventArgs e)
        {
            await _vm.RefreshButtonHandler();
            if (cmbBox.Count > 0)
            {
                cmbBox.RemoveAll();
            }

            LoadWirelessInfo();
        }

        private void LoadWirelessInfo()
        {
            // Preferred network to preselect: the typed name if any, else the SSID of the network
            // the helper reports as connected; it can be null.
            string prevSsid = !string.IsNullOrEmpty(_vm.EnteredClientNetworkSsid) ? _vm.EnteredClientNetworkSsid : _vm.HelperObject.ConnectedWifiNetworkInfo?.SSID;
            _logHelper?.LogEnter(() => "prevSsid: " + prevSsid);

            // With an empty list the combo box is left as it is and nothing is preselected.
            if (_vm.WirelessNetworksSource.Count < 1)
            {
                _logHelper?.LogExit("_vm.WirelessNetworksSource[] was empty.");
                return;
            }

            // j counts inserted entries, so combo positions stay contiguous when empty SSIDs are
            // skipped. Example: source [A, "", B] gives combo [A, B], with B at combo 1 but source
            // 2; SourceIndexForComboIndex reverses this.
            int j = 0;
            for (int i = 0; i < _vm.WirelessNetworksSource.Count; i++)
            {
                string ssid = _vm.WirelessNetworksSource[i].SSID;
                if (!string.IsNullOrEmpty(ssid))
                {
                    _logHelper?.LogInfo(LogLevel.Verbose, () => $"_vm.WirelessNetworksSource[{i}].SSID = {ssid}");

                    // Inserting at j appends each entry, keeping source order.
                    cmbBox.Insert(new NSString(ssid), j);
                    j++;
                }
                else
                {
                    _logHelper?.LogError(() => $"_vm.WirelessNetworksSource[{i}].SSID was null or empty.");
                }
            }
            // Preselection defaults to the first entry and moves to the preferred network's
            // position when it is listed.
            if (cmbBox.Count > 0)
            {
                int selectedNdx = 0;

                if (!string.IsNullOrEmpty(prevSsid))
                {
                    // Example: prevSsid "B" in combo [A, B] gives ndx 1, which is selected; if "B"
                    // is not listed, ndx is negative and entry 0 is selected.
                    nint ndx = cmbBox.IndexOf(new NSString(prevSsid));
                    selectedNdx = ndx >= 0 ? (int)ndx : 0;
                    // A pending security error is kept only if the preferred network is still
                    // listed; otherwise the selection moved to a different network and the error
                    // is cleared.
                    _vm.DisplaySecurityError = _vm.DisplaySecurityError && ndx >= 0;
                }

                _logHelper?.LogInfo(LogLevel.Verbose, () => $"Going to preSelect selectedNdx: {selectedNdx}");
                cmbBox.SelectItem(selectedNdx);
            }

            _logHelper?.LogExit();
        }

        /// <summary>
        /// Ok goes on with the cancel through the view model, Cancel just hides the dialog; other
        /// responses are ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }

        /// <summary>
        /// async void so it can await the no-networks alert; maps view-model property names to the
        /// UI, and names not listed here are ignored.
        /// </summary>
        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string PropertyName = e.PropertyName;
            string Message = "Property " + PropertyName + " : ";
            Console.WriteLine(Message);

            AppDelegate appDelegate;

            switch (PropertyName)
            {
                // All password controls, the eye button and the label are hidden or shown
                // together.
                case "HidePasswordField":
                    pwdVisibleText.Hidden = _vm.HidePasswordField;
                    pwdText.Hidden = _vm.HidePasswordField;
                    eyeBtn.Hidden = _vm.HidePasswordField;
                    lblPwd.Hidden = _vm.HidePasswordField;
                    break;
                case "EnableContinueButton":
                    // The wizard's continue button follows the view model flag that the text-field
                    // handlers set.
                    Wizard.WizardRightButton.Enabled = _vm.EnableContinueButton;
                    break;
                case "ShowCancelConfirmation":
                    // ShowCancelConfirmation is read through a CancelPageViewModel cast; the
                    // dialog is shown only when the flag becomes true, and
                    // HandleConfirmCancelClick handles the answer.
                    Message += ((CancelPageViewModel)_vm).ShowCancelConfirmation.ToString();
                    if (((CancelPageViewModel)_vm).ShowCancelConfirmation)
                    {
                        Wizard.DisplayCancelConfirmation(_vm);
                    }
                    break;
                case "DisplayRefreshingDialog":
                    Message += "DisplayRefreshingDialog";

                    // The app delegate's IsAlertDisplaying is set true while the busy sheet is up
                    // and false when it is dismissed.
                    appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;

                    if (_vm.DisplayRefreshingDialog)
                    {
                        // The sheet controller comes from the ConnectClient storyboard and is
                        // reused if one is still held.
                        if (_busyViewController == null)
                        {
                            _busyViewController = (BusyModalWithTextViewController)NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle)
                                    .InstantiateControllerWithIdentifier("BusyModalWithTextId");
                        }

                        string progressText = _resourceInstance.GetString("RefreshProgress.Text");
                        _busyViewController.ProgressText = progressText;

                        appDelegate.IsAlertDisplaying = true;

                        PresentViewControllerAsSheet(_busyViewController);
                    }
                    else if (_busyViewController != null)
                    {
                        appDelegate.IsAlertDisplaying = false;

                        DismissViewController(_busyViewController);
                        // Cleared so the next true flag creates a new sheet controller.
                        _busyViewController = null;

                        // Brings the application to the front after the sheet goes away.
                        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                    }

                    break;
                case "DisplayNoNetworksError":
                    Message += "DisplayRefreshingDialog";

                    // Alert buttons carry ids: 1 for Try Again (primary) and 2 for Back
                    // (secondary).
                    var heading = _resourceInstance.GetString("ObtainIPSubheader.Text");
                    var message = _resourceInstance.GetString("NoWirelessNetworkFound.Text");
                    var alertBoxArgs = new AlertArguments(AlertStyle.Error, heading, message);
                    var backText = _resourceInstance.GetString("Back.Content");
                    var tryAgainText = _resourceInstance.GetString("TryAgainButton.Content");
                    alertBoxArgs.AddButton(AlertButtonStyle.Primary, tryAgainText, 1, true, true);
                    alertBoxArgs.AddButton(AlertButtonStyle.Secondary, backText, 2, true, true);

                    var alertResultArgs = await DisplayAlert(alertBoxArgs);

                    // A null result does nothing; id 2 goes back, and any other returned id is
                    // treated as Try Again.
                    if (alertResultArgs != null)
                    {
                        if (alertResultArgs.Value == 2)
                        {
                            _vm.BackHandler();
                        }
                        else
                        {
                            _vm.TryAgainHandler();
                        }
                    }
                    break;
                case "DisplaySecurityError":
                    // The wrong-password label follows the view model flag.
                    lblWrongPwd.Hidden = !_vm.DisplaySecurityError;
                    break;
                case "EnterWifiSsid":
                    // Shows or hides the manual-name controls. With Display5GHzText true, manual
                    // mode shows EnterWifiHeader and list mode shows SelectWifiSubHead; with it
                    // false both headers are hidden.
                    ShowEnterWifiSsid = _vm.EnterWifiSsid;
                    if (_vm.Display5GHzText)
                    {
                        if (_vm.EnterWifiSsid)
                        {
                            ShowEnterWifiHeader = true;
                            ShowSelectWifiSubHead = false;
                        }
                        else
                        {
                            ShowEnterWifiHeader = false;
                            ShowSelectWifiSubHead = true;
                        }
                    }
                    else
                    {
                        ShowEnterWifiHeader = false;
                        ShowSelectWifiSubHead = false;
                    }
                    break;
                case "Display5GHzText":
                    // When true, only the header for the current mode is switched on and the other
                    // is left as it was; when false both are hidden.
                    if (_vm.Display5GHzText)
                    {
                        if (_vm.EnterWifiSsid)
                        {
                            ShowEnterWifiHeader = true;
                        }
                        else
                        {
                            ShowSelectWifiSubHead = true;
                        }
                    }
                    else
                    {
                        ShowEnterWifiHeader = false;
                        ShowSelectWifiSubHead = false;
                    }
                    break;
                case "DisplayNetworkNameError":
                    // The network-name error label follows the view model flag.
                    LabelNetworkNameError.Hidden = !_vm.DisplayNetworkNameError;
                    break;

            }
        }

        // Maps a combo position to its source index, skipping entries with an empty SSID as
        // LoadWirelessInfo does.
        private int SourceIndexForComboIndex(nint comboIndex)
        {
            int j = 0;
            for (int i = 0; i < _vm.WirelessNetworksSource.Count; i++)
            {
                if (string.IsNullOrEmpty(_vm.WirelessNetworksSource[i].SSID))
                {
                    continue;
                }
                // Example: source [A, "", B], comboIndex 1: A has j 0 so j becomes 1, "" is
                // skipped, B matches j 1 and 2 is returned; -1 comes back when comboIndex is past
                // the listed entries.
                if (j == comboIndex)
                {
                    return i;
                }
                j++;
            }
            return -1;
        }

        /// <summary>
        /// Records the newly selected network in the view model and resets the password fields for
        /// it.
        /// </summary>
        private void CmbBox_SelectionChanged(object sender, EventArgs e)
        {
            // Worked out before the view model hears of the new selection, the same way
            // LoadWirelessInfo does it.
            string prevSsid = !string.IsNullOrEmpty(_vm.EnteredClientNetworkSsid) ? _vm.EnteredClientNetworkSsid : _vm.HelperObject.ConnectedWifiNetworkInfo?.SSID;
            _logHelper?.LogEnter(() => "prevSsid: " + prevSsid);

            // Nothing happens when the combo has no selected value.
            if (cmbBox.SelectedValue != null)
            {
                // cmbBox.SelectedIndex is mapped to the matching index in WirelessNetworksSource.
                _vm.SelectedWifiNetwork = _vm.WirelessNetworksSource[SourceIndexForComboIndex(cmbBox.SelectedIndex)];
                // The password typed so far reaches the view model before SelectionChangedHandler
                // runs; both fields are then cleared so it does not carry over to the new network.
                _vm.ClientNetworkSecurityKey = pwdText.StringValue;
                _vm.SelectionChangedHandler(_vm.SelectedWifiNetwork);
                pwdText.StringValue = "";
                pwdVisibleText.StringValue = "";

                // Moving to a different listed network than the preferred one clears the security
                // error; reselecting the same one keeps it.
                if (!string.IsNullOrEmpty(prevSsid))
                {
                    nint ndx = cmbBox.IndexOf(new NSString(prevSsid));
                    if (ndx >= 0 && ndx != cmbBox.SelectedIndex)
                    {
                        _vm.DisplaySecurityError = false;
                    }
                }
            }

            _logHelper?.LogExit();
        }
        #endregion
        #region Custom Event Methods
        /// <summary>
        /// Wizard right button: copies the mode, the typed name in manual mode, and the password
        /// into the view model and the shared helper, then calls NextButtonHandler.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            var extCommandEventArgs = Wizard.OobeCommandArgs;
            _oobeSetupHelper = extCommandEventArgs.OobeSetupHelper;
            // The typed SSID is copied into the view model only in manual entry mode. The password
            // is read from whichever password field is currently shown.
            _oobeSetupHelper.IsUserEnteredWifiSsid = _vm.EnterWifiSsid;
            if (_vm.EnterWifiSsid)
            {
                _vm.EnteredClientNetworkSsid = EnteredClientNetworkSsidText.StringValue;
            }
            // The password is read from the field that is currently shown, matching the eye-button
            // state.
            _vm.ClientNetworkSecurityKey = ShowPassword ? pwdVisibleText.StringValue : pwdText.StringValue;
            _vm.NextButtonHandler();
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The home button goes through the view model's cancel handler.
            _vm.CancelButtonHandler();
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // The Learn More dialog gets this page's wizard.
            if (segue.Identifier == "LearnMoreSegue")
            {
                var learnMorecontroller = segue.DestinationController as LearnMoreDialogueViewController;
                learnMorecontroller.Wizard = Wizard;
            }
        }

        [Action("onEyeClick:")]
        void onEyeClick(NSObject sender)
        {
            // Text is copied from the field being hidden to the one being shown so both hold the
            // same password, and the eye image is swapped to match.
            ShowPassword = !ShowPassword;
            if (ShowPassword)
            {
                pwdVisibleText.StringValue = pwdText.StringValue;
                eyeBtn.Image = NSImage.ImageNamed("password_invisible.png");
            }
            else
            {
                pwdText.StringValue = pwdVisibleText.StringValue;
                eyeBtn.Image = NSImage.ImageNamed("password_visible.png");
            }

        }
        #endregion
        #region Outlets
        /// <summary>
        /// Outlets are connected from the storyboard.
        /// </summary>
        [Outlet]
        HyperLinkButton btnRefresh { get; set; }

        [Outlet]
        NSComboBox cmbBox { get; set; }

        [Outlet]
        NSTextField EnteredClientNetworkSsidText { get; set; }

        [Outlet]
        NSButton eyeBtn { get; set; }

        [Outlet]
        NSLayoutConstraint ImageViewTopConstraint { get; set; }

        [Outlet]
        NSImageView imgV { get; set; }

        [Outlet]
        NSTextField LabelEnterWifiSsid { get; set; }

        [Outlet]
        NSTextField LabelNetworkNameError { get; set; }

        [Outlet]
        NSTextField lblChoseWifi { get; set; }

        [Outlet]
        NSTextField lblPwd { get; set; }

        [Outlet]
        StandardStyles.TitleText lblTitle { get; set; }

        [Outlet]
        NSTextField lblWrongPwd { get; set; }

        [Outlet]
        NSSecureTextField pwdText { get; set; }

        [Outlet]
        NSTextField pwdVisibleText { get; set; }

        [Outlet]
        EmbeddedLinksWKWebView SelectWifiHeaderCustom { get; set; }

        [Outlet]
        NSLayoutConstraint SelectWifiHeaderCustomConstraint { get; set; }

        [Outlet]
        EmbeddedLinksWKWebView WifiHeaderCustom { get; set; }

        [Outlet]
        NSLayoutConstraint WifiHeaderCustomConstraint { get; set; }

        [Outlet]
        EmbeddedLinksWKWebView WifiSubCustom { get; set; }

        [Outlet]
        NSLayoutConstraint WifiSubCustomConstraint { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks make a second call skip
        /// outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnRefresh != null)
            {
                btnRefresh.Dispose();
                btnRefresh = null;
            }

            if (cmbBox != null)
            {
                cmbBox.Dispose();
                cmbBox = null;
            }

            if (EnteredClientNetworkSsidText != null)
            {
                EnteredClientNetworkSsidText.Dispose();
                EnteredClientNetworkSsidText = null;
            }

            if (eyeBtn != null)
            {
                eyeBtn.Dispose();
                eyeBtn = null;
            }

            if (ImageViewTopConstraint != null)
            {
                ImageViewTopConstraint.Dispose();
                ImageViewTopConstraint = null;
            }

            if (imgV != null)
            {
                imgV.Dispose();
                imgV = null;
            }

            if (LabelEnterWifiSsid != null)
            {
                LabelEnterWifiSsid.Dispose();
                LabelEnterWifiSsid = null;
            }

            if (LabelNetworkNameError != null)
            {
                LabelNetworkNameError.Dispose();
                LabelNetworkNameError = null;
            }

            if (lblChoseWifi != null)
            {
                lblChoseWifi.Dispose();
                lblChoseWifi = null;
            }

            if (lblPwd != null)
            {
                lblPwd.Dispose();
                lblPwd = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (lblWrongPwd != null)
            {
                lblWrongPwd.Dispose();
                lblWrongPwd = null;
            }

            if (pwdText != null)
            {
                pwdText.Dispose();
                pwdText = null;
            }

            if (pwdVisibleText != null)
            {
                pwdVisibleText.Dispose();
                pwdVisibleText = null;
            }

            if (SelectWifiHeaderCustom != null)
            {
                SelectWifiHeaderCustom.Dispose();
                SelectWifiHeaderCustom = null;
            }

            if (SelectWifiHeaderCustomConstraint != null)
            {
                SelectWifiHeaderCustomConstraint.Dispose();
                SelectWifiHeaderCustomConstraint = null;
            }

            if (WifiHeaderCustom != null)
            {
                WifiHeaderCustom.Dispose();
                WifiHeaderCustom = null;
            }

            if (WifiHeaderCustomConstraint != null)
            {
                WifiHeaderCustomConstraint.Dispose();
                WifiHeaderCustomConstraint = null;
            }

            if (WifiSubCustom != null)
            {
                WifiSubCustom.Dispose();
                WifiSubCustom = null;
            }

            if (WifiSubCustomConstraint != null)
            {
                WifiSubCustomConstraint.Dispose();
                WifiSubCustomConstraint = null;
            }
        }
        #endregion
    }
}
