/*
 * Runs the proxy settings page of a macOS out-of-box setup wizard, with a view model holding the
 * proxy state and validation flags. ViewWillAppear creates the view model once, sets up the wizard
 * buttons, localized labels and device image, and wires the control events that clear errors and
 * enable Apply. ViewDidAppear awaits the view model's Initialize on first appearance. From then
 * on, VM_PropertyChanged turns view model property changes into UI updates on the main thread.
 * User input leaves the page as a positional tuple built by CreateProxyHandler, which is handed to
 * the view model on Apply and after printer failure dialogs.
 */
using System;
using Foundation;
using AppKit;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using IXVEVO.Jarvis.ServiceRouting.AppTracking;
using IXVEVO.Jarvis.Storage.Interface;
using IXVEVO.Jarvis.Storage.PCL;
using IXVEVO.Jarvis.Definitions;
using System.ComponentModel;
using System.Text;
using Gotham_CustomControls;
using IXVEVO.Jarvis.HpSysUtils;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.LogHelper;
using StandardStyles;
using HP.Devices.SupportClasses.Pal;
using IXVEVO.DataCollection;
using HP.Devices.CapabilityRefactor;
using ApiHandlers;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.NotificationService;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name so a storyboard or nib can
    /// create it by class name.
    /// </summary>
    [Register("ProxySetupViewController")]

    /// <summary>
    /// This is the Oobe "proxy setup" page.  It collects Proxy settings and presents the UI needed for users 
    /// to provide proxy authentication if needed.
    /// </summary>
    public class ProxySetupViewController : OobeViewController
    {
        /// <summary>
        /// Static, so every instance shares one value; it is overwritten with the wizard's session
        /// on each appearance that is not a restore from the Dock.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Makes the first-appearance work in ViewDidAppear run only once per controller.
        /// </summary>
        private bool _appeared = false;
        /// <summary>
        /// Text that GetProxyInfo writes into the secure password field when stored settings
        /// include a username.
        /// </summary>
        private readonly string Default;

        /// <summary>
        /// Created lazily in ViewWillAppear and kept for the controller's life; the later lifecycle
        /// and event methods dereference it without a null check.
        /// </summary>
        private OobeProxySetupViewModel _vm;
        /// <summary>
        /// Taken from the wizard's command arguments; it may stay null, and the image and name
        /// setup fall back when it does.
        /// </summary>
        private DeviceDataContract _currentDevice;

        /// <summary>
        /// Snapshot of the view model's ProxyInfo, refreshed each time GetProxyInfo runs.
        /// </summary>
        private NetAppsInfoContainer _setProxyInfo;

        private bool _isManualProxy = false;
        /// <summary>
        /// Exported under a key so Cocoa bindings in the view can observe it; VM_PropertyChanged
        /// copies the view model's ShowManualProxy into it.
        /// </summary>
        [Export("IsManualProxy")]
        public bool IsManualProxy
        {
            get
            {
                return _isManualProxy;
            }
            set
            {
                // The Will/Did pair must bracket the assignment and use the exact exported key, or
                // bound views never see the new value.
                WillChangeValue("IsManualProxy");
                _isManualProxy = value;
                DidChangeValue("IsManualProxy");
            }
        }

        private bool _isAutoProxy = false;
        /// <summary>
        /// Exported mirror of the view model's ShowAutoProxy, set from VM_PropertyChanged.
        /// </summary>
        [Export("IsAutoProxy")]
        public bool IsAutoProxy
        {
            get
            {
                return _isAutoProxy;
            }
            set
            {
                WillChangeValue("IsAutoProxy");
                _isAutoProxy = value;
                DidChangeValue("IsAutoProxy");
            }
        }

        private bool _addressInvalid = false;
        /// <summary>
        /// Exported mirror of the view model's IsAddressInvalid; VM_PropertyChanged also uses it to
        /// choose the address field's border.
        /// </summary>
        [Export("AddressInvalid")]
        public bool AddressInvalid
        {
            get
            {
                return _addressInvalid;
            }
            set
            {
                WillChangeValue("AddressInvalid");
                _addressInvalid = value;
                DidChangeValue("AddressInvalid");
            }
        }

        private bool _portInvalid = false;
        /// <summary>
        /// Exported mirror of the view model's IsPortInvalid; VM_PropertyChanged also uses it to
        /// choose the port field's border.
        /// </summary>
        [Export("PortInvalid")]
        public bool PortInvalid
        {
            get
            {
                return _portInvalid;
            }
            set
            {
                WillChangeValue("PortInvalid");
                _portInvalid = value;
                DidChangeValue("PortInvalid");
            }
        }

        private bool _userNameErrorMsg = false;
        /// <summary>
        /// The exported key differs in case from the view model's IsUsernameErrorMsg; bindings must
        /// use this key, and VM_PropertyChanged copies the value across.
        /// </summary>
        [Export("IsUserNameErrorMsg")]
        public bool IsUserNameErrorMsg
        {
            get
            {
                return _userNameErrorMsg;
            }
            set
            {
                WillChangeValue("IsUserNameErrorMsg");
                _userNameErrorMsg = value;
                DidChangeValue("IsUserNameErrorMsg");
            }
        }

        private bool _passwordErrorMsg = false;
        /// <summary>
        /// Exported mirror of the view model's IsPasswordErrorMsg, set from VM_PropertyChanged.
        /// </summary>
        [Export("IsPasswordErrorMsg")]
        public bool IsPasswordErrorMsg
        {
            get
            {
                return _passwordErrorMsg;
            }
            set
            {
                WillChangeValue("IsPasswordErrorMsg");
                _passwordErrorMsg = value;
                DidChangeValue("IsPasswordErrorMsg");
            }
        }

        #region Constructors

        /// <summary>
        /// Used when the runtime wraps an existing native object by its handle.
        /// </summary>
        public ProxySetupViewController(nint handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Used when the controller is loaded from a storyboard or nib; it also assigns Default.
        /// </summary>
        [Export("initWithCoder:")]
        public ProxySetupViewController(NSCoder coder) : base(coder)
        {
            Initialize();
            Default = "**********";
        }

        /// <summary>
        /// Creates the controller in code, loading from the main bundle.
        /// </summary>
        public ProxySetupViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Common initialization point called by all three constructors.
        /// </summary>
        void Initialize()
        {

        }
        #endregion
        /// <summary>
        /// Each appearance ensures the view model exists and subscribes its PropertyChanged
        /// handlers, which ViewWillDisappear removes again. Labels, popup items and control
        /// handlers are set up only when the window is not coming back from being minimized.
        /// </summary>
        public override void ViewWillAppear()
        {
            _logHelper?.LogEnter();
            base.ViewWillAppear();

            try
            {
                // Only the first appearance creates the view model, so its state survives leaving
                // and returning to the page.
                if (_vm == null)
                {
                    _vm = new OobeProxySetupViewModel(_deviceManager, _logHelper);
                }

                // Skips re-initialization on a Dock restore, so the popup items and event handlers
                // are not added a second time and the fields are not reset.
                if(LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    _currentSession = Wizard.OobeSession;

                    OobeExtCommandEventArgs oobeArgs = null;

                    _logHelper?.LogInfo(LogLevel.Log2, "About to setup the Wizard buttons.");

                    // Apply stays disabled until the first edit, when EnableSetProxyButton turns
                    // it on.
                    Wizard.WizardRightButton.Enabled = false;
                    Wizard.MiddleButtonVisible = false;

                    Wizard.LeftButtonVisible = true;
                    // The left button acts as Back, and the right button as Apply (see
                    // HandleRightButtonClick).
                    Wizard.LeftButtonText = OobeViewController._resourceInstance.GetString("Back.Content");
                    Wizard.RightButtonText = OobeViewController._resourceInstance.GetString("ApplyBtn.Content");

                    // May be null; FirstTimeInit receives it unchanged, and the null-conditional
                    // chain below then leaves _currentDevice null.
                    oobeArgs = Wizard.OobeCommandArgs;

                    _logHelper?.LogInfo(LogLevel.Log2, () => $"About to call FirstTimeInit(). oobeArgs = { ((oobeArgs != null) ? "non-null)" : "null")}");
                    _vm.FirstTimeInit(oobeArgs);

                    _logHelper?.LogInfo(LogLevel.Log2, "About to set _currentDevice.");
                    _logHelper?.LogInfo(LogLevel.Log2, () => $"About to set _currentDevice. OobeSetupHelper = { ((oobeArgs?.OobeSetupHelper != null) ? "non-null)" : "null")}");
                    _logHelper?.LogInfo(LogLevel.Log2, () => $"About to set _currentDevice. CurrentDevice = { ((oobeArgs?.OobeSetupHelper?.CurrentDevice != null) ? "non-null)" : "null")}");
                    _currentDevice = oobeArgs?.OobeSetupHelper?.CurrentDevice;

                    _logHelper?.LogInfo(LogLevel.Log2, "About to setup the StringValues.");
                    ProxyTitle.StringValue = OobeViewController._resourceInstance.GetString("ProxyHeader.Text");
                    ProxySubtitle.StringValue = OobeViewController._resourceInstance.GetString("ProxyBody.Text");
                    ProxyLbl.StringValue = OobeViewController._resourceInstance.GetString("ProxyLabel.Text");
                    // The appended asterisk marks address, port, username and password as
                    // required.
                    AddressLbl.StringValue = OobeViewController._resourceInstance.GetString("ProxyAddressLabel.Text") + "*";
                    InvalidAddressMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyInvalidError.Text");
                    PortLbl.StringValue = OobeViewController._resourceInstance.GetString("ProxyPortLabel.Text") + "*";
                    InvalidPortMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyNumericError.Text");
                    PasswordRequiredCheckbox.Title = OobeViewController._resourceInstance.GetString("ProxyRequirePassword.Text");
                    UsernameLbl.StringValue = OobeViewController._resourceInstance.GetString("ProxyUsernameLabel.Text") + "*";
                    PasswordLbl.StringValue = OobeViewController._resourceInstance.GetString("ProxyPasswordLabel.Text") + "*";
                    // The username and password error labels both use the maximum-length text;
                    // these are the only messages they show.
                    InvalidUserName.StringValue = OobeViewController._resourceInstance.GetString("ProxyErrorMaximumLengithText.Text");
                    InvalidPasswordMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyErrorMaximumLengithText.Text");

                    _logHelper?.LogInfo(LogLevel.Log2, () => $"About to setup the DeviceImage.Image. DeviceImageLarge: {_currentDevice?.DeviceImageLarge}");
                    // Image fallback order: the current device's large image, then the device
                    // manager's selected item, then the bundled generic image. For example, with a
                    // null _currentDevice but a selected item that has an image path, the selected
                    // item's image is used.
                    if (!String.IsNullOrEmpty(_currentDevice?.DeviceImageLarge))
                    {
                        DeviceImage.Image = new NSImage(_currentDevice.DeviceImageLarge);
                    }
                    else if (!String.IsNullOrEmpty(_deviceManager.SelectedItem?.DeviceImageLarge))
                    {
                        DeviceImage.Image = new NSImage(_deviceManager.SelectedItem.DeviceImageLarge);
                    }
                    else
                    {
                        DeviceImage.Image = NSImage.ImageNamed("GenericLarge.png");
                    }

                    // Falls back to an empty name when no device is known.
                    DeviceName.StringValue = _currentDevice?.DisplayName ?? string.Empty;

                    _logHelper?.LogInfo(LogLevel.Log2, "About to setup the vm delegates.");

                    _logHelper?.LogInfo(LogLevel.Log2, "About to setup the proxy control delegates.");
                    string offString  = OobeViewController._resourceInstance.GetString("Off.Text");
                    string onString   = OobeViewController._resourceInstance.GetString("On.Text");
                    // Index 0 is Off and index 1 is On. HandleProxySelection, GetProxyInfo and
                    // CreateProxyHandler all rely on this order.
                    ProxyPopup.AddItems(new string[] { offString, onString });

                    // Clears all four error flags before applying the new selection, so turning
                    // the proxy on or off drops messages left from earlier input.
                    ProxyPopup.Activated += (object sender, EventArgs e) =>
                    {
                        _vm.IsAddressInvalid = false;
                        _vm.IsPortInvalid = false;
                        _vm.IsPasswordErrorMsg = false;
                        _vm.IsUsernameErrorMsg = false;

                        HandleProxySelection(ProxyPopup.IndexOfSelectedItem);

                    };

                    //This applies borders to the Proxy Textfields.
                    ProxyAddressTextField.WantsLayer = true;
                    // The fields need layer backing so VM_PropertyChanged can set BorderWidth and
                    // BorderColor on their Layer.
                    ProxyPortTextField.WantsLayer = true;

                    PasswordVisibleButton.WantsLayer = true;
                    // The button is layer backed so its background can be painted white.
                    PasswordVisibleButton.Layer.BackgroundColor = NSColor.White.CGColor;

                    // Text typed while the password is revealed goes into the plain field. This
                    // copy, together with the reverse copy in the secure field's handler, keeps
                    // both fields equal, so CreateProxyHandler can read the secure field either
                    // way.
                    ManualPasswordVisibleTextField.Changed += (ojbect, e) =>
                    {
                        ManualPasswordTextField.StringValue = ManualPasswordVisibleTextField.StringValue;
                    };
                    
                    //Subscribe any additional textbox notifications to also enable the Set Proxy button

                    /*** Proxy drop down*/
                    ProxyPopup.Activated += (sender, e) =>
                    {
                        // Any proxy selection, including choosing the current one again, makes
                        // Apply available.
                        EnableSetProxyButton();
                    };

                    /*** Proxy address text box*/
                    ProxyAddressTextField.Changed += (sender, e) =>
                    {
                        // Editing the address enables Apply and removes the address error until
                        // the next validation.
                        EnableSetProxyButton();
                        _vm.IsAddressInvalid = false;
                    };

                    /*** Proxy port text box*/
                    ProxyPortTextField.Changed += (sender, e) =>
                    {
                        // Editing the port enables Apply and removes the port error until the next
                        // validation.
                        EnableSetProxyButton();
                        _vm.IsPortInvalid = false;
                    };

                    /*** Manual Username text box*/
                    ManualUsernameTextField.Changed += (sender, e) =>
                    {
                        // Editing the username clears both its invalid border flag and its error
                        // message flag.
                        EnableSetProxyButton();
                        _vm.IsUserNameInvalid = false;
                        _vm.IsUsernameErrorMsg = false;
                    };

                    /*** Manual Password text box*/
                    ManualPasswordTextField.Changed += (sender, e) =>
                    {
                        //Copy the password to the visible text box
                        ManualPasswordVisibleTextField.StringValue = ManualPasswordTextField.StringValue;
                        // Editing the password enables Apply and clears both its invalid border
                        // flag and its error message flag.
                        EnableSetProxyButton();
                        _vm.IsPasswordInvalid = false;
                        _vm.IsPasswordErrorMsg = false;
                    };
                }

                // Runs on every appearance, including Dock restores, and pairs with the removal in
                // ViewWillDisappear so each handler is attached once while the page is visible.
                _vm.PropertyChanged += VM_PropertyChanged;
                _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and swallowed, so the page can appear partly
                // configured rather than crash.
                _logHelper?.LogException("ProxySetupViewController-ViewWillAppear", ex);
            }
            _logHelper?.LogExit();
        }

        /// <summary>
        /// Called when the view model reports ProxyInfo. Controls are filled only when the stored
        /// settings have proxy support on; otherwise they keep their current contents.
        /// </summary>
        private void GetProxyInfo()
        {
            _logHelper?.LogEnter();

            try
            {
                _setProxyInfo = _vm.ProxyInfo;

                //Should only populate the values if ProxySupportOn value is true
                if (_setProxyInfo.ProxySupportOn)
                {
                    // Selecting an item in code does not send the popup's action, so
                    // HandleProxySelection is called directly to show the manual entry UI the same
                    // way a user selection would.
                    ProxyPopup.SelectItem(1);
                    HandleProxySelection(ProxyPopup.IndexOfSelectedItem);

                    ProxyAddressTextField.StringValue = _setProxyInfo.ProxyServer ?? string.Empty;
                    // The numeric port becomes text, e.g. 8080 becomes "8080".
                    ProxyPortTextField.StringValue = _setProxyInfo.Port.ToString();

                    //check the username
                    if (!string.IsNullOrEmpty(_setProxyInfo.UserName))
                    {
                        // A non-empty stored username means authentication is in use, so the
                        // checkbox is turned on and the credential fields are shown before they
                        // are filled.
                        PasswordRequiredCheckbox.State = NSCellStateValue.On;
                        TogglePasswordUi(true);
                        ManualUsernameTextField.StringValue = _setProxyInfo.UserName ?? string.Empty;
                        // The secure field gets Default, not a value from ProxyInfo. If the user
                        // applies without retyping, CreateProxyHandler passes Default as the
                        // password element.
                        ManualPasswordTextField.StringValue = Default;
                    }
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("ProxySetupViewController-GetProxyInfo", ex);
            }

            _logHelper?.LogExit();
        }

        /// <summary>
        /// On first appearance only, this awaits the view model's Initialize (skipped on a Dock
        /// restore) and then attaches the checkbox handler. Attaching it after the await adds it
        /// once per controller.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                if(LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                }

                PasswordRequiredCheckbox.Activated += (sender, e) =>
                {
                    // Credential fields are shown exactly when the checkbox is on.
                    TogglePasswordUi(PasswordRequiredCheckbox.State == NSCellStateValue.On);
                };
            }
        }

        /// <summary>
        /// Detaches the view model handlers added in ViewWillAppear, so view model changes made
        /// while the page is hidden do not touch its controls.
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// View model changes may arrive on any thread, so all UI work runs inside
        /// InvokeOnMainThread. Cases match on property name strings, which must equal the view
        /// model's names exactly; unknown names fall to the default case and change nothing.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = $"Property {prop} : ";
            InvokeOnMainThread(async () =>
            {
                long port;

                //Display the cancel confirmation dialog
                switch (prop)
                {
                    // Only a change to true opens the wizard's cancel confirmation; a change to
                    // false does nothing here.
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case "ShowManualProxy":
                        msg += _vm.ShowManualProxy.ToString();
                        IsManualProxy = _vm.ShowManualProxy;
                        break;
                    case "ShowAutoProxy":
                        msg += _vm.ShowAutoProxy.ToString();
                        IsAutoProxy = _vm.ShowAutoProxy;
                        break;
                    // An invalid address gets a 2-point red border; a valid one gets no border,
                    // with the color reset to gray.
                    case "IsAddressInvalid":
                        msg += _vm.IsAddressInvalid.ToString();
                        AddressInvalid = _vm.IsAddressInvalid;
                        ProxyAddressTextField.Layer.BorderWidth = AddressInvalid ? 2 : 0;
                        ProxyAddressTextField.Layer.BorderColor = AddressInvalid ? NSColor.Red.CGColor : NSColor.Gray.CGColor;
                        InvalidAddressMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyInvalidError.Text");
                        // The generic invalid text is restored first and replaced only for long
                        // input. For example, a 128-character address shows the maximum-length
                        // text, while a 127-character address shows the generic text.
                        if (_vm.IsAddressInvalid && !string.IsNullOrEmpty(InvalidAddressMsg.StringValue) && ProxyAddressTextField.StringValue.Length > 127)
                        {
                            InvalidAddressMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyErrorMaximumLengithText.Text");
                        }
                        break;
                    // The message follows the port text. Unparsable text such as "abc", an empty
                    // field, or a number beyond the long range gives the numeric error; a parsed
                    // value below 1, such as 0 or -5, gives the too-small text; any other parsed
                    // value, such as 70000, gives the maximum-value text.
                    case "IsPortInvalid":
                        msg += _vm.IsPortInvalid.ToString();
                        PortInvalid = _vm.IsPortInvalid;
                        if (long.TryParse(ProxyPortTextField.StringValue, out port))
                        {
                            if (port < 1)
                            {
                               InvalidPortMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyErrorTooSmallText.Text");
                            }
                            else
                            {
                               InvalidPortMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyErrorMaximumdValueText.Text");
                            }
                        }
                        else
                        {
                           InvalidPortMsg.StringValue = OobeViewController._resourceInstance.GetString("ProxyNumericError.Text");
                        }
                        ProxyPortTextField.Layer.BorderWidth = PortInvalid ? 2 : 0;
                        ProxyPortTextField.Layer.BorderColor = PortInvalid ? NSColor.Red.CGColor : NSColor.Gray.CGColor;
                        break;
                    // Username and password errors only change borders; their messages are driven
                    // by the separate ErrorMsg properties.
                    case "IsUserNameInvalid":
                        msg += _vm.IsUserNameInvalid.ToString();
                        ManualUsernameTextField.Layer.BorderWidth = _vm.IsUserNameInvalid ? 2 : 0;
                        ManualUsernameTextField.Layer.BorderColor = _vm.IsUserNameInvalid ? NSColor.Red.CGColor : NSColor.Gray.CGColor;
                        break;
                    case "IsPasswordInvalid":
                        msg += _vm.IsPasswordInvalid.ToString();
                        ManualPasswordTextField.Layer.BorderWidth = _vm.IsPasswordInvalid ? 2 : 0;
                        ManualPasswordTextField.Layer.BorderColor = _vm.IsPasswordInvalid ? NSColor.Red.CGColor : NSColor.Gray.CGColor;

                        // Both password fields share the highlight, so the error stays visible
                        // whether the password is masked or revealed.
                        ManualPasswordVisibleTextField.Layer.BorderWidth = _vm.IsPasswordInvalid ? 2 : 0;
                        ManualPasswordVisibleTextField.Layer.BorderColor = _vm.IsPasswordInvalid ? NSColor.Red.CGColor : NSColor.Gray.CGColor;
                        break;
                    case "IsUsernameErrorMsg":
                        msg += _vm.IsUsernameErrorMsg.ToString();
                        IsUserNameErrorMsg = _vm.IsUsernameErrorMsg;                        
                        break;
                    case "IsPasswordErrorMsg":
                        msg += _vm.IsPasswordErrorMsg.ToString();
                        IsPasswordErrorMsg = _vm.IsPasswordErrorMsg;                        
                        break;
                    // The alert body is the base text, a blank line, then an address line, a port
                    // line, or both separated by a newline. For example, with both invalid and
                    // port text "abc", it ends with the address error, a newline and the
                    // non-numeric port error.
                    case "ShowErrorModal":
                        msg += _vm.ShowErrorModal.ToString();
                        if (_vm.ShowErrorModal)
                        {
                            var alertString = OobeViewController._resourceInstance.GetString("ProxyErrorModalBody.Text");
                            alertString += Environment.NewLine + Environment.NewLine; // adding line break for modal

                            //Adding appropriate custom error strings based on address/port field
                            if (_vm.IsAddressInvalid)
                            {
                                alertString += OobeViewController._resourceInstance.GetString("ProxyModalAddressError.Text");
                            }

                            if (_vm.IsPortInvalid)
                            {
                                if (_vm.IsAddressInvalid)
                                {
                                    alertString += Environment.NewLine; //line break for port error if errors present in address field
                                }
                                // A port that parses gets the range message; text that does not
                                // parse gets the format message.
                                alertString += long.TryParse(ProxyPortTextField.StringValue, out port) ? OobeViewController._resourceInstance.GetString("ProxyRangeErrorModel.Text") : OobeViewController._resourceInstance.GetString("ProxyModalPortError.Text");
                            }

                            var alertArgs = new AlertArguments(AlertStyle.Error, OobeViewController._resourceInstance.GetString("ProxyErrorModalHeader.Text"), alertString);
                            // The alert offers a single OK button.
                            alertArgs.AddButton(AlertButtonStyle.Primary, OobeViewController._resourceInstance.GetString("OKButton.Content"), (int)ModalButton.OK, true, true);

                            // Screen tracking is sent only when the tracker singleton exists; the
                            // data collector event is sent regardless.
                            if (TrackerSingleton.Instance != null)
                            {
                                await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "InvalidProxyFieldsAlert");
                            }

                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.Displayed, "InvalidProxyFieldsModal", "HardwareSetup-v01", "/OobeProxySetup/");

                            await DisplayAlert(alertArgs);
                            // Resetting the flag after the alert closes lets a later change back
                            // to true show the alert again.
                            _vm.ShowErrorModal = false;
                        }
                        break;
                    case "ShowNonIccFail":
                        msg += _vm.ShowNonIccFail.ToString();
                        if (_vm.ShowNonIccFail)
                        {
                            if (TrackerSingleton.Instance != null)
                            {
                                await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "ProxySetupNonIccAlert");
                            }

                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.Displayed, "ProxySetupNonIccModal", "HardwareSetup-v01", "/OobeProxySetup/");

                            // Waits for the user's choice in the dialog, then passes it to the
                            // view model with a fresh snapshot of the form.
                            var subpage = await ShowNonIccDialog();
                            _vm.PrinterFailureHandler(subpage, CreateProxyHandler());
                        }
                        break;
                    case "ShowLostConnectionError":
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            // Follows the same flow as the non-ICC case, but passes true as the
                            // third argument.
                            var subpage = await ShowLostConnectionDialog();
                            _vm.PrinterFailureHandler(subpage, CreateProxyHandler(), true);
                        }
                        break;
					// Refreshes the controls from the stored settings whenever ProxyInfo changes.
					case "ProxyInfo":
                        msg += _vm.ProxyInfo?.ToString();
                        // Updating UI when Proxy info is provided
                        GetProxyInfo();                        
						break;
					default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Index 0 turns both auto and manual modes off and hides the credentials. Any other index
        /// turns auto off and manual on, with the credentials following the checkbox.
        /// ShowManualProxy must be set before TogglePasswordUi, because TogglePasswordUi reads it.
        /// </summary>
        private void HandleProxySelection(nint index)
        {
            if (index == 0) // Off
            {
                //hide password elements
                _vm.ShowAutoProxy = false;
                _vm.ShowManualProxy = false;
                TogglePasswordUi(false);               
            }
            else // On
            {
                if (_vm.ShowAutoProxy)
                {
                    //hide auto discover address;
                    _vm.ShowAutoProxy = false;
                }

                //show manual proxy entry
                _vm.ShowManualProxy = true;
                TogglePasswordUi(PasswordRequiredCheckbox.State == NSCellStateValue.On);
            }
        }

        /// <summary>
        /// Shows or hides the credential labels, fields and reveal button together. The plain-text
        /// password field is shown only when the secure field is hidden, the checkbox is on and
        /// manual mode is on. When toggle is true the secure field is visible, so the else branch
        /// hides the plain field and the page returns to masked.
        /// </summary>
        private void TogglePasswordUi(bool toggle)
        {
            UsernameLbl.Hidden = !toggle;
            PasswordLbl.Hidden = !toggle;
            ManualPasswordTextField.Hidden = !toggle;
            ManualUsernameTextField.Hidden = !toggle;
            PasswordVisibleButton.Hidden = !toggle;

            if (ManualPasswordTextField.Hidden && PasswordRequiredCheckbox.State == NSCellStateValue.On && _vm.ShowManualProxy)
            {
                PasswordVisibleButton.Image = NSImage.ImageNamed("password_invisible");
                ManualPasswordVisibleTextField.Hidden = false;
            }
            else
            {
                PasswordVisibleButton.Image = NSImage.ImageNamed("password_visible");
                ManualPasswordVisibleTextField.Hidden = true;
            }
        }

        /// <summary>
        /// Swaps which password field is visible and switches the eye icon to match. Going back to
        /// masked relies on the plain field's Changed handler having already copied any edits into
        /// the secure field.
        /// </summary>
        [Action("PasswordVisibleClick:")]
        private void PasswordVisibleClick(NSObject sender)
        {
            if (ManualPasswordTextField.Hidden)
            {
                PasswordVisibleButton.Image = NSImage.ImageNamed("password_visible");
                ManualPasswordTextField.Hidden = false;
                ManualPasswordVisibleTextField.Hidden = true;
            }
            else
            {
                PasswordVisibleButton.Image = NSImage.ImageNamed("password_invisible");
                ManualPasswordTextField.Hidden = true;
                ManualPasswordVisibleTextField.Hidden = false;
                // Revealing the password copies the text currently held by the secure field, or an
                // empty string if it holds nothing.
                ManualPasswordVisibleTextField.StringValue = ManualPasswordTextField.StringValue ?? string.Empty;
            }

        }
        /// <summary>
        /// Only ever enables Apply and never disables it; calling it again is harmless.
        /// </summary>
        private void EnableSetProxyButton()
        {
            if (Wizard.WizardRightButton.Enabled == false)
            {
                Wizard.WizardRightButton.Enabled = true;
            }
        }

        /// <summary>
        /// Snapshots the form as (address, port text, proxy on, password required, username,
        /// password). Consumers depend on this positional order. Values are raw text and are not
        /// validated here. Username and password are read even when the credential fields are
        /// hidden. Proxy on is false only for popup index 0.
        /// </summary>
        Tuple<string, string, bool, bool, string, string> CreateProxyHandler()
        {

            //Determine whether the proxy is turned on
            var enabled = true;

            if (ProxyPopup.IndexOfSelectedItem == 0) // Off
            {
                enabled = false;
            }


            return Tuple.Create<string, string, bool, bool, string, string>
            (
                ProxyAddressTextField.StringValue,
                ProxyPortTextField.StringValue,
                enabled,
                PasswordRequiredCheckbox.State == NSCellStateValue.On,
                ManualUsernameTextField.StringValue,
                ManualPasswordTextField.StringValue
            );
        }

        /// <summary>
        /// Home hands cancellation to the view model; any confirmation returns through
        /// ShowCancelConfirmation.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// The right button is Apply. The page reacts to the result only through the validation and
        /// dialog properties handled in VM_PropertyChanged.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.SetProxyButtonHandler(CreateProxyHandler());
        }

        /// <summary>
        /// Back first tells the view model, logging and swallowing any exception, and then always
        /// runs the base navigation.
        /// </summary>
        public override void HandleLeftButtonClick(object sender, EventArgs args)
        {
            try
            {
                _vm.NextButtonHandler(true);
            }
            catch (Exception e)
            {
                _logHelper?.LogException(() => $"ProxySetupViewController-HandleMiddleButtonClick{e.Message}", e, true);
            }

            base.HandleLeftButtonClick(sender, args);
        }

        /// <summary>
        /// Maps each of the three confirmation responses to its view model handler; any other
        /// response is ignored.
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
            else if (args.Value == ConfirmCancelResponse.Back)
            {
                _vm.HideCancelDialog();
            }
        }

        #region Outlets

        /// <summary>
        /// Outlets are connected from Interface Builder and stay null until the view loads;
        /// ViewWillAppear and the event handlers use them without null checks.
        /// </summary>
        [Outlet]
        private NSTextField AddressLbl { get; set; }

        [Outlet]
        private NSImageView DeviceImage { get; set; }

        [Outlet]
        private NSTextField DeviceName { get; set; }

        [Outlet]
        private NSImageView InvalidAddressErrorIcon { get; set; }

        [Outlet]
        private NSTextField InvalidAddressMsg { get; set; }

        [Outlet]
        private NSLayoutConstraint InvalidAddressMsgHeightConstraints { get; set; }

        [Outlet]
        private NSImageView InvalidPasswordIcon { get; set; }

        [Outlet]
        private NSTextField InvalidPasswordMsg { get; set; }

        [Outlet]
        private NSTextField InvalidPortMsg { get; set; }

        [Outlet]
        private NSTextField InvalidPwdErrorMsg { get; set; }

        [Outlet]
        private NSTextField InvalidUserName { get; set; }

        [Outlet]
        private NSImageView InvalidUserNameErrorIcon { get; set; }

        [Outlet]
        private NSSecureTextField ManualPasswordTextField { get; set; }

        [Outlet]
        private NSTextField ManualPasswordVisibleTextField { get; set; }

        [Outlet]
        private NSTextField ManualUsernameTextField { get; set; }

        [Outlet]
        private NSTextField PasswordLbl { get; set; }

        [Outlet]
        private NSButton PasswordRequiredCheckbox { get; set; }

        [Outlet]
        private NSButton PasswordVisibleButton { get; set; }

        [Outlet]
        private NSTextField PortLbl { get; set; }

        [Outlet]
        private NSTextField ProxyAddressTextField { get; set; }

        [Outlet]
        private NSTextField ProxyLbl { get; set; }

        [Outlet]
        private PopupButtonWithBorder ProxyPopup { get; set; }

        [Outlet]
        private NSTextField ProxyPortTextField { get; set; }

        [Outlet]
        private NSTextField ProxySubtitle { get; set; }

        [Outlet]
        private TitleText ProxyTitle { get; set; }

        [Outlet]
        private NSTextField UsernameLbl { get; set; }

        /// <summary>
        /// Disposes each connected outlet's native wrapper and sets the property to null. Any
        /// handler that touches an outlet after this would find it null.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AddressLbl != null)
            {
                AddressLbl.Dispose();
                AddressLbl = null;
            }

            if (DeviceImage != null)
            {
                DeviceImage.Dispose();
                DeviceImage = null;
            }

            if (DeviceName != null)
            {
                DeviceName.Dispose();
                DeviceName = null;
            }

            if (InvalidAddressErrorIcon != null)
            {
                InvalidAddressErrorIcon.Dispose();
                InvalidAddressErrorIcon = null;
            }

            if (InvalidAddressMsg != null)
            {
                InvalidAddressMsg.Dispose();
                InvalidAddressMsg = null;
            }

            if (InvalidAddressMsgHeightConstraints != null)
            {
                InvalidAddressMsgHeightConstraints.Dispose();
                InvalidAddressMsgHeightConstraints = null;
            }

            if (InvalidPortMsg != null)
            {
                InvalidPortMsg.Dispose();
                InvalidPortMsg = null;
            }

            if (ManualPasswordTextField != null)
            {
                ManualPasswordTextField.Dispose();
                ManualPasswordTextField = null;
            }

            if (ManualPasswordVisibleTextField != null)
            {
                ManualPasswordVisibleTextField.Dispose();
                ManualPasswordVisibleTextField = null;
            }

            if (ManualUsernameTextField != null)
            {
                ManualUsernameTextField.Dispose();
                ManualUsernameTextField = null;
            }

            if (PasswordLbl != null)
            {
                PasswordLbl.Dispose();
                PasswordLbl = null;
            }

            if (PasswordRequiredCheckbox != null)
            {
                PasswordRequiredCheckbox.Dispose();
                PasswordRequiredCheckbox = null;
            }

            if (PasswordVisibleButton != null)
            {
                PasswordVisibleButton.Dispose();
                PasswordVisibleButton = null;
            }

            if (PortLbl != null)
            {
                PortLbl.Dispose();
                PortLbl = null;
            }

            if (ProxyAddressTextField != null)
            {
                ProxyAddressTextField.Dispose();
                ProxyAddressTextField = null;
            }

            if (ProxyLbl != null)
            {
                ProxyLbl.Dispose();
                ProxyLbl = null;
            }

            if (ProxyPopup != null)
            {
                ProxyPopup.Dispose();
                ProxyPopup = null;
            }

            if (ProxyPortTextField != null)
            {
                ProxyPortTextField.Dispose();
                ProxyPortTextField = null;
            }

            if (ProxySubtitle != null)
            {
                ProxySubtitle.Dispose();
                ProxySubtitle = null;
            }

            if (InvalidPasswordMsg != null)
            {
                InvalidPasswordMsg.Dispose();
                InvalidPasswordMsg = null;
            }

            if (ProxyTitle != null)
            {
                ProxyTitle.Dispose();
                ProxyTitle = null;
            }

            if (InvalidUserNameErrorIcon != null)
            {
                InvalidUserNameErrorIcon.Dispose();
                InvalidUserNameErrorIcon = null;
            }

            if (InvalidPwdErrorMsg != null)
            {
                InvalidPwdErrorMsg.Dispose();
                InvalidPwdErrorMsg = null;
            }

            if (UsernameLbl != null)
            {
                UsernameLbl.Dispose();
                UsernameLbl = null;
            }

            if (InvalidUserName != null)
            {
                InvalidUserName.Dispose();
                InvalidUserName = null;
            }

            if (InvalidPasswordIcon != null)
            {
                InvalidPasswordIcon.Dispose();
                InvalidPasswordIcon = null;
            }
        }

        #endregion
    }

}
