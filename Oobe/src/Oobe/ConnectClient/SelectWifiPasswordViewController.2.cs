/*
 * Runs the wizard step where the user picks or types a Wi-Fi network name and enters its password,
 * backed by an OobeSelectWifiPasswordViewModel. ViewDidLoad fills localized texts and wires the
 * field, combo box and embedded-link handlers. ViewWillAppear creates the view model once and
 * subscribes to its PropertyChanged, which ViewWillDisappear undoes. ViewDidAppear awaits the view
 * model's Initialize before LoadWirelessInfo fills the combo box, so _vm must exist before most
 * handlers run. Combo rows skip networks with empty SSIDs, and SourceIndexForComboIndex maps a row
 * back to the source list. View model notifications drive label visibility, the continue button
 * and dialogs, and the right button copies the SSID and key into the view model before
 * NextButtonHandler.
 */
using System;

using AppKit;
using Foundation;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionsVm.OobeSetup;
using Gotham_Mac;
using CoreGraphics;
using Gotham_CustomControls;
using Gotham_Common;
using Gotham_CustomControls.EmbeddedLinksWkWebViewDelegate;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;

namespace Oobe.ConnectClient
{
    [Register("SelectWifiPasswordViewController")]
    public partial class SelectWifiPasswordViewController : OobeViewController
    {
        /// <summary>
        /// Set on the first ViewDidAppear that is not a return from a miniaturized window, so view
        /// model initialization and the network list load run only once per controller.
        /// </summary>
        bool _appeared;
        /// <summary>
        /// Created in ViewWillAppear and dereferenced without null checks by nearly every handler
        /// here, so those handlers rely on ViewWillAppear having run first.
        /// </summary>
        OobeSelectWifiPasswordViewModel _vm;
        /// <summary>
        /// Sheet shown while DisplayRefreshingDialog is true; it is created from the storyboard on
        /// demand and set back to null on dismissal, so each refresh gets a new instance.
        /// </summary>
        BusyModalWithTextViewController _busyViewController;
        /// <summary>
        /// Only assigned in HandleRightButtonClick, from the wizard's command arguments.
        /// </summary>
        IOobeSetupHelper _oobeSetupHelper;

        /// <summary>
        /// Used by the runtime when the native object already exists; like the other constructors
        /// it calls the empty Initialize, so real setup happens in the view lifecycle methods.
        /// </summary>
        public SelectWifiPasswordViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        /// <summary>
        /// This constructor can be used when instantiating the controller from the storyboard.
        /// </summary>
        /// <param name="coder"></param>
        [Export("initWithCoder:")]
        public SelectWifiPasswordViewController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        /// <summary>
        /// This constructor can be used when instantiating the controller programmatically.
        /// </summary>
        public SelectWifiPasswordViewController () : base ("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        #region Binding variables

        /// <summary>
        /// Says which of the two password fields is shown, the secure pwdText or the plain
        /// pwdVisibleText; onEyeClick toggles it and HandleRightButtonClick reads the key from the
        /// matching field.
        /// </summary>
        bool _showPassword;
        /// <summary>
        /// Exported for Cocoa bindings; the WillChangeValue/DidChangeValue pair in each setter is
        /// what lets bound views see the new value.
        /// </summary>
        [Export("ShowPassword")]
        public bool ShowPassword
        {
            get { return _showPassword; }
            set
            {
                WillChangeValue("ShowPassword");
                _showPassword = value;
                DidChangeValue("ShowPassword");
            }
        }

        /// <summary>
        /// Mirrors _vm.EnterWifiSsid, the manual network-name mode, and is set in the EnterWifiSsid
        /// notification case.
        /// </summary>
        bool _showEnterWifiSsid;
        [Export("ShowEnterWifiSsid")]
        public bool ShowEnterWifiSsid
        {
            get { return _showEnterWifiSsid; }
            set
            {
                WillChangeValue("ShowEnterWifiSsid");
                _showEnterWifiSsid = value;
                DidChangeValue("ShowEnterWifiSsid");
            }
        }

        /// <summary>
        /// Visible only when the view model reports Display5GHzText and the page is in manual SSID
        /// mode.
        /// </summary>
        bool _showEnterWifiHeader;
        [Export("ShowEnterWifiHeader")]
        public bool ShowEnterWifiHeader
        {
            get { return _showEnterWifiHeader; }
            set
            {
                WillChangeValue("ShowEnterWifiHeader");
                _showEnterWifiHeader = value;
                DidChangeValue("ShowEnterWifiHeader");
            }
        }

        /// <summary>
        /// Visible only when the view model reports Display5GHzText and the page is in
        /// list-selection mode.
        /// </summary>
        bool _showSelectWifiSubHead;
        [Export("ShowSelectWifiSubHead")]
        public bool ShowSelectWifiSubHead
        {
            get { return _showSelectWifiSubHead; }
            set
            {
                WillChangeValue("ShowSelectWifiSubHead");
                _showSelectWifiSubHead = value;
                DidChangeValue("ShowSelectWifiSubHead");
            }
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Set up UI components.
            Wizard.WizardRightButton.Enabled = false;

            // The combo box only accepts a pick from the scanned list; a typed network name goes
            // through EnteredClientNetworkSsidText instead.
            cmbBox.Editable = false;
            // Fetched once here and reused later by the property-changed handler for dialog and
            // progress texts.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            lblTitle.StringValue = _resourceInstance.GetString("ConnectToWifiTitle.Text");
            lblChoseWifi.StringValue = _resourceInstance.GetString("WifiAdapterHead.Text");
            lblPwd.StringValue = _resourceInstance.GetString("EnterPassword.Text");
            lblPwd.ToolTip = lblPwd.StringValue;              // Set the native tooltip on this label
            pwdText.PlaceholderString = _resourceInstance.GetString("NetworkNamePlaceholder.Text");
            pwdVisibleText.PlaceholderString = _resourceInstance.GetString("NetworkNamePlaceholder.Text");
            lblWrongPwd.StringValue = _resourceInstance.GetString("PasswordError.Text");
            btnRefresh.Title = _resourceInstance.GetString("RefreshLink.Content");

            EnteredClientNetworkSsidText.PlaceholderString = _resourceInstance.GetString("BleAdapterPlaceholder.Text");
            LabelEnterWifiSsid.StringValue = _resourceInstance.GetString("BleAdapterHead1.Text");
            LabelNetworkNameError.StringValue = _resourceInstance.GetString("NetworkNameError.Text");

            // Set up control event handlers.
            pwdText.EditingBegan += (object sender, EventArgs e) => { _vm.EnableContinueButton = true; };

            // Any edit clears the wrong-password flag. In manual SSID mode a non-empty password is
            // enough; otherwise a combo selection or a typed SSID is also needed. Example: nothing
            // selected (index -1), empty SSID field and password "abc" gives false.
            pwdText.Changed += (object sender, EventArgs e) =>
            {
                _vm.DisplaySecurityError = false;

                if (_vm.EnterWifiSsid)
                {
                    _vm.EnableContinueButton = pwdText.StringValue.Length > 0;
                }
                else
                {
                    _vm.EnableContinueButton = (cmbBox.SelectedIndex >= 0 || !string.IsNullOrEmpty(EnteredClientNetworkSsidText.StringValue)) && pwdText.StringValue.Length > 0;
                }
            };

            // Unlike the secure field, which enables continue on any edit start, the plain field
            // only does so when a network is selected.
            pwdVisibleText.EditingBegan += (object sender, EventArgs e) =>
            {
                if (cmbBox.SelectedIndex >= 0)
                {
                    _vm.EnableContinueButton = true;
                }
            };

            // Same rule as the secure field's Changed handler, applied to the plain-text copy of
            // the password.
            pwdVisibleText.Changed += (object sender, EventArgs e) =>
            {
                _vm.DisplaySecurityError = false;

                if (_vm.EnterWifiSsid)
                {
                    _vm.EnableContinueButton = pwdVisibleText.StringValue.Length > 0;
                }
                else
                {
                    _vm.EnableContinueButton = (cmbBox.SelectedIndex >= 0 || !string.IsNullOrEmpty(EnteredClientNetworkSsidText.StringValue)) && pwdVisibleText.StringValue.Length > 0;
                }
            };

            btnRefresh.HyperLink_Click += Refresh_HyperLink_Click;
            cmbBox.SelectionChanged += CmbBox_SelectionChanged;

            // Editing the typed SSID hides the name error and sets the continue state from the
            // SSID length alone, overwriting whatever the password handlers last set.
            EnteredClientNetworkSsidText.Changed += (object sender, EventArgs e) =>
            {
                LabelNetworkNameError.Hidden = true;
                _vm.EnableContinueButton = EnteredClientNetworkSsidText.StringValue.Length > 0;
            };

            // Set up content for subheadings and such which contain hyper links.
            // *****************************************
            // Header for "enter wifi ssid"
            // *****************************************
            string wifiHeaderAsString = _resourceInstance.GetString("EnterWifiHeader.Text");
            // Rewrites the link attribute so the web view reports the link through LinkIdEvent
            // with the id LearnMore, which the handler below matches.
            wifiHeaderAsString = wifiHeaderAsString.Replace("NavigateUri='#LearnMore'", "Id=LearnMore");
            WifiHeaderCustom.SetWebViewContent(wifiHeaderAsString, true, false, "HPSimplified-Light", 16, 1.7);
            // Scrolling is off; instead, the height constraint is sized to the loaded content in
            // the finished-load handler.
            WifiHeaderCustom.DisableScrolling = true;
            WifiHeaderCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
            {
                if (e.Id.Equals("LearnMore"))
                {
                    PerformSegue("LearnMoreSegue", this);
                }
            };
            WifiHeaderCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            // After loading, the height constraint takes the reported content height so the whole
            // header shows without scrolling.
            WifiHeaderCustom.WebViewFinishedLoadEvent += (object sender, WKWebViewLoadedEventArgs e) =>
            {
                WifiHeaderCustomConstraint.Constant = e.ContentHeight;
                WifiHeaderCustom.UpdateConstraints();
            };
            // *****************************************
            // Header for "select the wifi"
            // *****************************************
            string wifiSubHeadAsString = _resourceInstance.GetString("SelectWifiSubHead.Text");
            // Same rewrite for the Manual link, whose handler switches the view model to manual
            // SSID entry through ManualHandler.
            wifiSubHeadAsString = wifiSubHeadAsString.Replace("NavigateUri='#Manual'", "Id=Manual");
            WifiSubCustom.SetWebViewContent(wifiSubHeadAsString, true, false, "HPSimplified-Light", 16, 1.7);
            WifiSubCustom.DisableScrolling = true;
            WifiSubCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
            {
                if (e.Id.Equals("Manual"))
                {
                    _vm.ManualHandler();
                }
            };
            WifiSubCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            WifiSubCustom.WebViewFinishedLoadEvent += (object sender, WKWebViewLoadedEventArgs e) =>
            {
                WifiSubCustomConstraint.Constant = e.ContentHeight;
                WifiSubCustom.UpdateConstraints();
            };


            // This header uses the same LearnMore rewrite and segue as the enter-SSID header, so
            // both links open the same dialog.
            string selectWifiHeaderAsString = _resourceInstance.GetString("SelectWifiHeader.Text");
            selectWifiHeaderAsString = selectWifiHeaderAsString.Replace("NavigateUri='#LearnMore'", "Id=LearnMore");
            SelectWifiHeaderCustom.SetWebViewContent(selectWifiHeaderAsString, true, false, "HPSimplified-Light", 16, 1.7);
            SelectWifiHeaderCustom.DisableScrolling = true;
            SelectWifiHeaderCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
            {
                if (e.Id.Equals("LearnMore"))
                {
                    PerformSegue("LearnMoreSegue", this);
                }
            };
            SelectWifiHeaderCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            SelectWifiHeaderCustom.WebViewFinishedLoadEvent += (object sender, WKWebViewLoadedEventArgs e) =>
            {
                SelectWifiHeaderCustomConstraint.Constant = e.ContentHeight;
                SelectWifiHeaderCustom.UpdateConstraints();
            };
        }

        /// <summary>
        /// Runs on every appearance. A helper state of SelectWifiPassword shows the wrong-password
        /// label and prefills any stored key; any other state hides the label.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (Wizard.OobeCommandArgs.OobeSetupHelper.CurrentState == OobeProgressStates.SelectWifiPassword)
            {
                if (!string.IsNullOrEmpty(Wizard.OobeCommandArgs.OobeSetupHelper.ConnectedWifiNetworkSecurityKey))
                {
                    pwdText.StringValue = Wizard.OobeCommandArgs.OobeSetupHelper.ConnectedWifiNetworkSecurityKey;
                }
                lblWrongPwd.Hidden = false; // Set the incorrect password text visible...
            }
            else
            {
                lblWrongPwd.Hidden = true; // Set the incorrect password text hidden...
            }

            // The view model is built only once: before the first appearance, not on a restore
            // from miniaturize, and only while _vm is still null.
            if (_appeared == false && (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize) && _vm == null)
            {
                var deviceMgr = TheContainer.Resolve<IXVEVO.Jarvis.DeviceSvcs.IDeviceManager>();
                var log = TheContainer.Resolve<IXVEVO.Jarvis.Logger.ILogHelper>();

                // This creates and initializes the Gotham wifi adapter
                if (this.Wizard?.OobeCommandArgs.OobeSetupHelper.WifiAdapter == null)
                {
                    // A Wi-Fi adapter is taken from the system utilities only when the helper has
                    // none, and the resolved logger is attached to it first.
                    var system = TheContainer.Resolve<IXVEVO.Jarvis.SysUtils.IHPSystemUtilities>();
                    system.WifiAdapter.Logger = log;
                    Wizard.OobeCommandArgs.OobeSetupHelper.WifiAdapter = system.WifiAdapter;
                }

                // FirstTimeInit receives the wizard's shared command arguments before any
                // PropertyChanged subscription exists, so notifications it raises do not reach
                // this controller.
                _vm = new OobeSelectWifiPasswordViewModel(deviceMgr, log);
                _vm.FirstTimeInit(Wizard.OobeCommandArgs);
            }

            // Created in ViewWillAppear and Released in ViewWillDisappear
            if (_vm != null)
            {
                // Subscribed on every appearance and removed in ViewWillDisappear, so repeated
                // appear/disappear cycles keep a single handler attached.
                _vm.PropertyChanged += Vm_PropertyChanged;
            }
        }

        /// <summary>
        /// async void lifecycle override; the await lets the view model finish Initialize before
        /// its SSID, error flag and network list are read below.
        /// </summary>
        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (_appeared == false && (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize))
            {
                _appeared = true;

                await _vm.Initialize();

                // Restores a previously typed network name when the page is in manual SSID mode.
                if (_vm.EnterWifiSsid && !string.IsNullOrEmpty(_vm.EnteredClientNetworkSsid))
                {
                    EnteredClientNetworkSsidText.StringValue = _vm.EnteredClientNetworkSsid;
                }
                _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () =>
                {
                    return $"CurrentState: {Wizard.OobeCommandArgs.OobeSetupHelper.CurrentState}";
                });

                // The wrong-password label can be raised by the view model's flag or by the helper
                // state; ViewWillAppear may already have shown it for the state case.
                if (_vm.DisplaySecurityError || Wizard.OobeCommandArgs.OobeSetupHelper.CurrentState == OobeProgressStates.SelectWifiPassword)
                {
                    lblWrongPwd.Hidden = false;
                }
                // Runs after Initialize so WirelessNetworksSource is populated before the combo
                // box is filled.
                LoadWirelessInfo();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= Vm_PropertyChanged;
        }

        /// <summary>
        /// After the view model refreshes its list, the combo box is emptied before refilling,
        /// because LoadWirelessInfo only inserts and would otherwise append duplicates.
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

        /// <summary>
        /// Fills the combo box from WirelessNetworksSource and preselects a row. The previous SSID
        /// is the typed name if any, else the connected network's SSID. Entries with empty SSIDs
        /// are skipped, so displayIndex can lag i: source ["A","","B"] gives rows ["A","B"], with B
        /// at row 1 but source index 2.
        /// </summary>
        void LoadWirelessInfo()
        {
            var prevSsid = !string.IsNullOrEmpty(_vm.EnteredClientNetworkSsid) ?
                _vm.EnteredClientNetworkSsid : _vm.HelperObject.ConnectedWifiNetworkInfo?.SSID;
            _logHelper?.LogEnter(() => "prevSsid: " + prevSsid);
            // An empty source returns early and leaves the combo box as it was.
            if (_vm.WirelessNetworksSource.Count < 1)
            {
                _logHelper?.LogExit("_vm.WirelessNetworksSource[] was empty.");
                return;
            }
            int displayIndex = 0;
            for (int i = 0; i < _vm.WirelessNetworksSource.Count; i++)
            {
                if (!string.IsNullOrEmpty(_vm.WirelessNetworksSource[i].SSID))
                {
                    _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"_vm.WirelessNetworksSource[{i}].SSID = {_vm.WirelessNetworksSource[i].SSID}");
                    cmbBox.Insert(new NSString(_vm.WirelessNetworksSource[i].SSID), displayIndex++);
                }
                else
                {
                    _logHelper?.LogError(() => $"_vm.WirelessNetworksSource[{i}].SSID was null or empty.");
                }
            }

            // Preselects the row matching the previous SSID, or row 0 when there is no previous
            // SSID or it is not in the list.
            if (cmbBox.Count > 0)
            {
                int selectedNdx = 0;
                if (!string.IsNullOrEmpty(prevSsid))
                {
                    var ndx = (int)cmbBox.IndexOf(new NSString(prevSsid));
                    selectedNdx = (ndx >= 0) ? ndx : 0;
                    // The wrong-password message stays raised only when the earlier network is
                    // still in the list, so it points at the network the failed key belonged to.
                    _vm.DisplaySecurityError = _vm.DisplaySecurityError && ndx >= 0;
                }
                _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"Going to preSelect selectedNdx: {selectedNdx}");
                cmbBox.SelectItem(selectedNdx);
            }
            _logHelper?.LogExit();
        }

        /// <summary>
        /// Ok confirms the cancel through the view model, Cancel only hides the dialog; any other
        /// response does nothing.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (ConfirmCancelResponse.Ok == args.Value)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (ConfirmCancelResponse.Cancel == args.Value)
            {
                _vm.HideCancelDialog();
            }
        }

        /// <summary>
        /// Dispatches view model notifications by property name. The case labels are plain strings
        /// and must match the view model's property names exactly, or the update is silently
        /// skipped.
        /// </summary>
        async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string pname = e.PropertyName;
            string strLog = $"Property {pname} : ";
            Console.WriteLine(strLog);

            switch (pname)
            {
                // All four password controls are hidden or shown together.
                case "HidePasswordField":
                    pwdVisibleText.Hidden = _vm.HidePasswordField;
                    pwdText.Hidden = _vm.HidePasswordField;
                    eyeBtn.Hidden = _vm.HidePasswordField;
                    lblPwd.Hidden = _vm.HidePasswordField;
                    break;

                case "EnableContinueButton":
                    Wizard.WizardRightButton.Enabled = _vm.EnableContinueButton;
                    break;

                // Only a true value opens the confirmation; a false value does nothing here.
                case "ShowCancelConfirmation":
                    strLog = $"Property {pname} : {_vm.ShowCancelConfirmation.ToString()}";
                    if (_vm.ShowCancelConfirmation)
                    {
                        Wizard.DisplayCancelConfirmation(_vm);
                    }
                    break;

                // Shows the busy sheet while refreshing and marks the app delegate as displaying
                // an alert; on false it clears that mark, dismisses the sheet, drops the reference
                // and brings the app to the front.
                case "DisplayRefreshingDialog":
                    strLog += "DisplayRefreshingDialog";

                    var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;

                    if (_vm.DisplayRefreshingDialog)
                    {
                        if (_busyViewController == null)
                        {
                            var sb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                            _busyViewController = sb.InstantiateControllerWithIdentifier("BusyModalWithTextId") as BusyModalWithTextViewController;
                        }

                        var processMsg = _resourceInstance.GetString("RefreshProgress.Text");
                        _busyViewController.ProgressText = processMsg;

                        appDelegate.IsAlertDisplaying = true;
                        PresentViewControllerAsSheet(_busyViewController);
                    }
                    else   // e.g. not DialogRefreshingDialog
                    {
                        if (_busyViewController != null)
                        {
                            appDelegate.IsAlertDisplaying = false;
                            DismissViewController(_busyViewController);
                            _busyViewController = null;

                            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                        }
                    }
                    break;

                // Shows an error alert with Try Again (value 1, primary) and Back (value 2,
                // secondary); a null result takes no action, 2 goes back, and any other value
                // retries.
                case "DisplayNoNetworksError":
                    strLog += "DisplayRefreshingDialog";

                    string title = _resourceInstance.GetString("ObtainIPSubheader.Text");
                    string message = _resourceInstance.GetString("NoWirelessNetworkFound.Text");
                    AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, title, message, null);
                    string cancelLabel = _resourceInstance.GetString("Back.Content");
                    string okLabel = _resourceInstance.GetString("TryAgainButton.Content");
                    alertArgs.AddButton(AlertButtonStyle.Primary, okLabel, 1, true, true);
                    alertArgs.AddButton(AlertButtonStyle.Secondary, cancelLabel, 2, true, true);
                    var alertResult = await DisplayAlert(alertArgs);

                    if (alertResult != null)
                    {
                        // Host has responded... We can perform the action
                        if (alertResult.Value == 2) // User is cancelling...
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
                    lblWrongPwd.Hidden = !_vm.DisplaySecurityError; // Set the incorrect password text visible...
                    break;

                // Headers show only with Display5GHzText, and then exactly one is visible:
                // EnterWifiHeader in manual mode, SelectWifiSubHead in list mode. Example:
                // Display5GHzText true and EnterWifiSsid false gives the subhead only.
                case "EnterWifiSsid":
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

                // When true, only the header for the current mode is switched on and the other is
                // left as it was; when false, both are hidden.
                case "Display5GHzText":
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
                    LabelNetworkNameError.Hidden = !_vm.DisplayNetworkNameError;
                    break;
            }
        }

        /// <summary>
        /// Maps the chosen row to its source entry, hands it and the current secure-field password
        /// to the view model, then clears both password fields. The key is stored before the
        /// clearing, so that order matters.
        /// </summary>
        void CmbBox_SelectionChanged(object sender, EventArgs e)
        {
            var prevSsid = !string.IsNullOrEmpty(_vm.EnteredClientNetworkSsid) ?
                _vm.EnteredClientNetworkSsid : _vm.HelperObject.ConnectedWifiNetworkInfo?.SSID;
            _logHelper?.LogEnter(() => "prevSsid: " + prevSsid);
            if (cmbBox.SelectedValue != null) // Is there a item selected?
            {
                // The combo index is mapped back to a source index, accounting for entries that
                // were skipped while filling the list.
                _vm.SelectedWifiNetwork = _vm.WirelessNetworksSource[SourceIndexForComboIndex((int)cmbBox.SelectedIndex)];
                _vm.ClientNetworkSecurityKey = pwdText.StringValue;
                _vm.SelectionChangedHandler(_vm.SelectedWifiNetwork);
                pwdText.StringValue = "";
                pwdVisibleText.StringValue = "";

                // The wrong-password flag is cleared only when the previous network is still
                // listed and the user picked a different row.
                if (!string.IsNullOrEmpty(prevSsid))
                {
                    var ndx = cmbBox.IndexOf(new NSString(prevSsid));
                    if (ndx >= 0 && ndx != cmbBox.SelectedIndex)
                    {
                        _vm.DisplaySecurityError = false;
                    }
                }
            }
            _logHelper?.LogExit();
        }

        /// <summary>
        /// Counts down over entries with non-empty SSIDs only, matching the skipping in
        /// LoadWirelessInfo; both must change together. Example: source ["A","","B"], row 1: A
        /// decrements to 0, the empty entry is skipped without decrementing thanks to
        /// short-circuit, and B returns 2. A row past the end yields -1.
        /// </summary>
        int SourceIndexForComboIndex(int comboIndex)
        {
            for (int i = 0; i < _vm.WirelessNetworksSource.Count; i++)
            {
                if (!string.IsNullOrEmpty(_vm.WirelessNetworksSource[i].SSID) && comboIndex-- == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Records the mode in the shared helper, copies the typed SSID only in manual mode, takes
        /// the key from the visible password field, and calls NextButtonHandler last so it sees all
        /// these values.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            OobeExtCommandEventArgs cmdArgs = Wizard.OobeCommandArgs;
            _oobeSetupHelper = cmdArgs.OobeSetupHelper;
            _oobeSetupHelper.IsUserEnteredWifiSsid = _vm.EnterWifiSsid;

            if (_vm.EnterWifiSsid)
            {
                _vm.EnteredClientNetworkSsid = EnteredClientNetworkSsidText.StringValue;
            }
            // The key is read from whichever password field is currently shown.
            _vm.ClientNetworkSecurityKey = ShowPassword ? pwdVisibleText.StringValue : pwdText.StringValue;
            _vm.NextButtonHandler();
        }

        /// <summary>
        /// The home button goes to the view model's cancel handling; any confirmation comes back
        /// through ShowCancelConfirmation.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Both headers' LearnMore links use this segue; the dialog receives the same wizard
        /// instance.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            if (segue.Identifier == "LearnMoreSegue")
            {
                var destViewController = segue.DestinationController as LearnMoreDialogueViewController;
                destViewController.Wizard = Wizard;
            }
        }

        /// <summary>
        /// After toggling, the text of the field being hidden is copied into the one being shown,
        /// so the typed key carries across, and the eye image switches to match.
        /// </summary>
        partial void onEyeClick(NSObject sender)
        {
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
    }
}
