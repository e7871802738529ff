/*
 * Runs the proxy setup page of the setup wizard: it fills localized labels and the device image,
 * wires popup, checkbox and text field events, and passes button clicks to an
 * OobeProxySetupViewModel. Data flows both ways. User edits clear the view model's invalid flags
 * and re-evaluate the right (Apply) button. The view model's PropertyChanged events come back
 * through VM_PropertyChanged on the main thread, where they set KVO-exported flags, red borders,
 * error texts and modal dialogs. ViewWillAppear must run before any other handler because it
 * creates the view model. It also subscribes to view model events, which ViewWillDisappear
 * removes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Gotham_Common;
using Gotham_CustomControls;

namespace Oobe.SmbOnboarding

{
    /// <summary>
    /// ProxySetupViewController is the proxy setup page of the OOBE wizard.
    /// </summary>
    [Register("ProxySetupViewController")]

    public partial class ProxySetupViewController : OobeViewController
    {
        /// <summary>
        /// Static, so every instance shares it. It is set to Wizard.OobeSession each time the page
        /// is set up, except when the window is being restored from a miniaturize.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Guards ViewDidAppear so that the view model's async Initialize and the checkbox handler
        /// run once per controller instance, not on every reappearance.
        /// </summary>
        private bool _appeared = false;
        /// <summary>
        /// Set to ten asterisks only by the coder constructor. GetProxyInfo shows it in the secure
        /// password field in place of a stored password. With the other constructors it stays null,
        /// and GetProxyInfo then falls back to an empty string.
        /// </summary>
        private readonly string Default;

        /// <summary>
        /// Created lazily in ViewWillAppear and kept for the controller's lifetime. Nearly every
        /// handler below dereferences it, so none of them may run before the first ViewWillAppear.
        /// </summary>
        private OobeProxySetupViewModel _vm;
        /// <summary>
        /// Stays null when the wizard arguments carry no setup helper or no current device. The
        /// image and name code below checks for that.
        /// </summary>
        private DeviceDataContract _currentDevice;

        /// <summary>
        /// Holds the ProxyInfo last read from the view model by GetProxyInfo.
        /// </summary>
        NetAppsInfoContainer _setProxyInfo = null; // only set in this page

        #region *** Data Binding-Related Properties ***

        private bool _isManualProxy = false;
        /// <summary>
        /// Gets or sets the IsManualProxy - Data bound to the ShowManualProxy property on the ViewModel but updates the UI on KVO.
        /// </summary>
        /// <value><c>true</c> if IsManualProxy; otherwise, <c>false</c>.</value>
        [Export("IsManualProxy")]
        public bool IsManualProxy
        {
            get
            {
                return this._isManualProxy;
            }
            set
            {
                // WillChangeValue and DidChangeValue bracket the store so that KVO observers of
                // the exported key see the change. Assigning the field directly would update the
                // value without notifying the UI.
                this.WillChangeValue("IsManualProxy");
                this._isManualProxy = value;
                this.DidChangeValue("IsManualProxy");
            }
        }

        private bool _isAutoProxy = false;
        /// <summary>
        /// Gets or sets the IsAutoProxy - Data bound to the ShowAutoProxy property on the ViewModel but updates the UI on KVO.
        /// </summary>
        /// <value><c>true</c> if IsAutoProxy; otherwise, <c>false</c>.</value>
        [Export("IsAutoProxy")]
        public bool IsAutoProxy
        {
            get
            {
                return this._isAutoProxy;
            }
            set
            {
                this.WillChangeValue("IsAutoProxy");
                this._isAutoProxy = value;
                this.DidChangeValue("IsAutoProxy");
            }
        }

        private bool _addressInvalid = false;
        /// <summary>
        /// Gets or sets the AddressInvalid - Data bound to the IsAddressInvalid property on the ViewModel but updates the UI on KVO.
        /// </summary>
        /// <value><c>true</c> if AddressInvalid; otherwise, <c>false</c>.</value>
        [Export("AddressInvalid")]
        public bool AddressInvalid
        {
            get
            {
                return this._addressInvalid;
            }
            set
            {
                this.WillChangeValue("AddressInvalid");
                this._addressInvalid = value;
                this.DidChangeValue("AddressInvalid");
            }
        }

        private bool _portInvalid = false;
        /// <summary>
        /// Gets or sets the PortInvalid - Data bound to the IsPortInvalid property on the ViewModel but updates the UI on KVO.
        /// </summary>
        /// <value><c>true</c> if PortInvalid; otherwise, <c>false</c>.</value>
        [Export("PortInvalid")]
        public bool PortInvalid
        {
            get
            {
                return this._portInvalid;
            }
            set
            {
                this.WillChangeValue("PortInvalid");
                this._portInvalid = value;
                this.DidChangeValue("PortInvalid");
            }
        }

        private bool _userNameErrorMsg = false;
        /// <summary>
        /// Gets or sets the UserNameErrorMsg - Data bound to the IsUsernameErrorMsg property on the ViewModel but updates the UI on KVO.
        /// </summary>
        /// <value><c>true</c> if IsUserNameErrorMsg; otherwise, <c>false</c>.</value>
        [Export("IsUserNameErrorMsg")]
        public bool IsUserNameErrorMsg
        {
            get
            {
                return this._userNameErrorMsg;
            }
            set
            {
                // The exported key is IsUserNameErrorMsg, matching the property name rather than
                // the backing field, so bindings must use this key.
                this.WillChangeValue("IsUserNameErrorMsg");
                this._userNameErrorMsg = value;
                this.DidChangeValue("IsUserNameErrorMsg");
            }
        }

        private bool _passwordErrorMsg = false;
        /// <summary>
        /// Gets or sets the PasswordErrorMsg - Data bound to the IsPasswordErrorMsg property on the ViewModel but updates the UI on KVO.
        /// </summary>
        /// <value><c>true</c> if IsPasswordErrorMsg; otherwise, <c>false</c>.</value>
        [Export("IsPasswordErrorMsg")]
        public bool IsPasswordErrorMsg
        {
            get
            {
                return this._passwordErrorMsg;
            }
            set
            {
                this.WillChangeValue("IsPasswordErrorMsg");
                this._passwordErrorMsg = value;
                this.DidChangeValue("IsPasswordErrorMsg");
            }
        }
        #endregion

        #region Constructor

        public ProxySetupViewController(nint handle) : base(handle)
        {
            // Initialize does nothing, so this constructor leaves Default null.
            this.Initialize();
        }


        [Export("initWithCoder:")]
        public ProxySetupViewController(NSCoder coder) : base(coder)
        {
            //---- initialize page
            this.Initialize();

            // Only the coder path, used when the controller is loaded from a storyboard or nib,
            // fills the password placeholder.
            Default = Generateplaceholder(10);
        }

        private string Generateplaceholder(int length)
        {
            var placeholder = new StringBuilder(length);


            // Appends one asterisk per step. For example, length 10 yields "**********".
            for (int i = 0; i < length; i++)
            {
                placeholder.Append("*");
            }

            return placeholder.ToString();
        }

        /// <summary>
        /// Like the handle constructor, this leaves Default null.
        /// </summary>
        public ProxySetupViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }
        #endregion

        private void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            BaseViewController._logHelper?.LogEnter();
            base.ViewWillAppear();

            try
            {
                // The view model is created once and reused on every later appearance, so its
                // state survives Back and forward navigation within this controller.
                if (_vm == null)
                {
                    _vm = new OobeProxySetupViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
                }

                // A restore after the window was miniaturized skips this whole block, so labels,
                // popup items, handlers and field contents keep their state. Only the two event
                // subscriptions after the block run again.
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    _currentSession = Wizard.OobeSession;

                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, "About to setup the Wizard buttons.");

                    // Apply starts disabled and is enabled later by UpdateWizardRightButtonState
                    // once a field has text. The left button acts as Back.
                    Wizard.WizardRightButton.Enabled = false;
                    Wizard.MiddleButtonVisible = false;
                    Wizard.LeftButtonVisible = true;
                    Wizard.LeftButtonText = _resourceInstance.GetString("Back.Content");
                    Wizard.RightButtonText = _resourceInstance.GetString("ApplyBtn.Content");

                    var oobeArgs = Wizard.OobeCommandArgs;

                    // Logs only whether the arguments are null, not their contents.
                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, () => $"About to call FirstTimeInit(). oobeArgs = { (oobeArgs != null ? "non-null)" : "null") }");

                    _vm.FirstTimeInit(oobeArgs);

                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, "About to set _currentDevice.");
                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, () => $"About to set _currentDevice. OobeSetupHelper = { (oobeArgs?.OobeSetupHelper != null ? "non-null)" : "null") }");
                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, () => $"About to set _currentDevice. CurrentDevice = { (oobeArgs?.OobeSetupHelper?.CurrentDevice != null ? "non-null)" : "null") }");

                    // The null-conditional chain leaves _currentDevice null if the arguments, the
                    // helper or the device is missing.
                    _currentDevice = oobeArgs?.OobeSetupHelper?.CurrentDevice;

                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, "About to setup the StringValues.");

                    ProxyTitle.StringValue = _resourceInstance.GetString("ProxyHeader.Text");
                    ProxySubtitle.StringValue = _resourceInstance.GetString("ProxyBody.Text");
                    ProxyLbl.StringValue = _resourceInstance.GetString("ProxyLabel.Text");
                    // The appended asterisk marks a required field. The same is done for port,
                    // username and password.
                    AddressLbl.StringValue = _resourceInstance.GetString("ProxyAddressLabel.Text") + "*";
                    InvalidAddressMsg.StringValue = _resourceInstance.GetString("ProxyInvalidError.Text");
                    PortLbl.StringValue = _resourceInstance.GetString("ProxyPortLabel.Text") + "*";
                    InvalidPortMsg.StringValue = _resourceInstance.GetString("ProxyNumericError.Text");
                    PasswordRequiredCheckbox.Title = _resourceInstance.GetString("ProxyRequirePassword.Text");
                    UsernameLbl.StringValue = _resourceInstance.GetString("ProxyUsernameLabel.Text") + "*";
                    PasswordLbl.StringValue = _resourceInstance.GetString("ProxyPasswordLabel.Text") + "*";
                    // The username and password error labels both start with the maximum-length
                    // text.
                    InvalidUserName.StringValue = _resourceInstance.GetString("ProxyErrorMaximumLengithText.Text");
                    InvalidPasswordMsg.StringValue = _resourceInstance.GetString("ProxyErrorMaximumLengithText.Text");

                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, () => $"About to setup the DeviceImage.Image. DeviceImageLarge: {_currentDevice?.DeviceImageLarge}");

                    // The image fallback order is: the current device's large image, then the
                    // device manager's selected item, then the bundled generic image.
                    if (!string.IsNullOrEmpty(_currentDevice?.DeviceImageLarge))
                    {
                        DeviceImage.Image = new NSImage(_currentDevice.DeviceImageLarge);
                    }
                    else if (!string.IsNullOrEmpty(BaseViewController._deviceManager.SelectedItem?.DeviceImageLarge))
                    {
                        DeviceImage.Image = new NSImage(BaseViewController._deviceManager.SelectedItem.DeviceImageLarge);
                    }
                    else
                    {
                        DeviceImage.Image = NSImage.ImageNamed("GenericLarge.png");
                    }

                    DeviceName.StringValue = _currentDevice?.DisplayName ?? string.Empty;

                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, "About to setup the vm delegates.");

                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, "About to setup the proxy control delegates.");
                    // Item order matters. Index 0 is Off and index 1 is On, and
                    // HandleProxySelection, GetProxyInfo and CreateProxyHandler all rely on it.
                    string toggleOff = _resourceInstance.GetString("Off.Text");
                    string toggleOn = _resourceInstance.GetString("On.Text");
                    ProxyPopup.AddItems(new[] { toggleOff, toggleOn });

                    // Switching the popup clears all four error flags before fields are shown or
                    // hidden, so errors from the previous mode do not stay on screen.
                    ProxyPopup.Activated += (sender, e) =>
                    {
                        _vm.IsAddressInvalid = false;
                        _vm.IsPortInvalid = false;
                        _vm.IsPasswordErrorMsg = false;
                        _vm.IsUsernameErrorMsg = false;
                        HandleProxySelection(ProxyPopup.IndexOfSelectedItem);
                    };

                    // Gives these views backing layers. The border code in VM_PropertyChanged sets
                    // Layer.BorderWidth and Layer.BorderColor on the address and port fields, and
                    // the button's layer background is set next.
                    ProxyAddressTextField.WantsLayer = true;
                    ProxyPortTextField.WantsLayer = true;
                    PasswordVisibleButton.WantsLayer = true;
                    PasswordVisibleButton.Layer.BackgroundColor = NSColor.White.CGColor;
                    
                    // syncs text when the hidden non-secure text field updates due to the password eye being clicked
                    ManualPasswordVisibleTextField.Changed += (sender, e) =>
                    {
                        // Copies plain-text edits back into the secure field so that
                        // CreateProxyHandler, which reads the secure field, sends what the user
                        // typed while the password was revealed.
                        ManualPasswordTextField.StringValue = ManualPasswordVisibleTextField.StringValue;
                        UpdateWizardRightButtonState();
                    };

                    // this attachment maintains our 'Set Proxy' button switches state on proxy changes
                    ProxyPopup.Activated += (sender, e) =>
                    {
                        // EnableSetProxyButton flips the button, and UpdateWizardRightButtonState
                        // then sets it again from the four text fields. The enabled state left
                        // afterwards therefore follows field content.
                        EnableSetProxyButton();
                        UpdateWizardRightButtonState();
                    };
                    
                    // Handle Wizard enabled state with user input to text fields
                    ProxyAddressTextField.Changed += (sender, e) =>
                    {
                        // Typing clears the address flag, so VM_PropertyChanged removes the red
                        // border as soon as the user edits.
                        _vm.IsAddressInvalid = false;
                        UpdateWizardRightButtonState();
                    };

                    ProxyPortTextField.Changed += (sender, e) =>
                    {
                        _vm.IsPortInvalid = false;
                        UpdateWizardRightButtonState();
                    };

                    ManualUsernameTextField.Changed += (sender, e) =>
                    {
                        // Username edits clear both the border flag and the error-label flag,
                        // which the view model keeps separately.
                        _vm.IsUserNameInvalid = false;
                        _vm.IsUsernameErrorMsg = false;
                        UpdateWizardRightButtonState();
                    };

                    ManualPasswordTextField.Changed += (sender, e) =>
                    {
                        // Mirrors the secure field into the plain field so that revealing the
                        // password with the eye button shows the current text.
                        ManualPasswordVisibleTextField.StringValue = ManualPasswordTextField.StringValue;
                        _vm.IsPasswordInvalid = false;
                        _vm.IsPasswordErrorMsg = false;
                        UpdateWizardRightButtonState();
                    };
                }

                // Runs on every appearance, including miniaturize restores. ViewWillDisappear
                // removes the same handlers, so each visible period has one subscription.
                _vm.PropertyChanged += VM_PropertyChanged;
                _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, which can leave the page partly set up.
                // LogExit still runs.
                BaseViewController._logHelper?.LogException("ProxySetupViewController-ViewWillAppear", ex);
            }

            BaseViewController._logHelper?.LogExit();
        }

        // This method will check whether the enable state of the right Wizard button should change state
        private void UpdateWizardRightButtonState()
        {
            // check whether any values are input on text fields
            bool wizEnabled = !string.IsNullOrEmpty(ProxyAddressTextField.StringValue) ||
                              !string.IsNullOrEmpty(ProxyPortTextField.StringValue) ||
                              !string.IsNullOrEmpty(ManualUsernameTextField.StringValue) ||
                              !string.IsNullOrEmpty(ManualPasswordTextField.StringValue);
            
            // update Wizard state
            Wizard.WizardRightButton.Enabled = wizEnabled;
        }

        private void GetProxyInfo()
        {
            BaseViewController._logHelper?.LogEnter();
            try
            {
                // If ProxyInfo is null, the next line throws and the catch below only logs it.
                _setProxyInfo = _vm.ProxyInfo;

                // When proxy support is off, the popup and fields are left as they are.
                if (_setProxyInfo.ProxySupportOn)
                {
                    ProxyPopup.SelectItem(1); // sets popup to ON position
                    // Calling HandleProxySelection directly is needed to show the manual fields
                    // for the selection made in code.
                    HandleProxySelection(ProxyPopup.IndexOfSelectedItem);

                    ProxyAddressTextField.StringValue = _setProxyInfo.ProxyServer ?? string.Empty;
                    // The numeric port is shown as text; for example, 8080 becomes "8080".
                    ProxyPortTextField.StringValue = _setProxyInfo.Port.ToString();

                    // Credentials are shown only when a username is stored. A stored proxy without
                    // a username leaves the checkbox and credential fields unchanged.
                    if (!string.IsNullOrEmpty(_setProxyInfo.UserName))
                    {
                        PasswordRequiredCheckbox.State = NSCellStateValue.On;
                        TogglePasswordUi(true);

                        //show credentials
                        ManualUsernameTextField.StringValue = _setProxyInfo.UserName ?? string.Empty;
                        // The secure field gets the asterisk placeholder, not a stored password.
                        // An Apply without retyping therefore sends the placeholder text as the
                        // password.
                        ManualPasswordTextField.StringValue = Default ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {

                BaseViewController._logHelper?.LogException("ProxySetupViewController-GetProxyInfo", ex);
            }

            BaseViewController._logHelper?.LogExit();
        }

        /// <summary>
        /// Because the checkbox handler is attached after the await, checkbox clicks before
        /// Initialize completes do not toggle the credential fields.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Skipped when the first appearance is a miniaturize restore. The _appeared
                    // flag is set regardless, so Initialize is not retried later.
                    await _vm.Initialize();
                }

                PasswordRequiredCheckbox.Activated += (sender, e) =>
                {
                    TogglePasswordUi(PasswordRequiredCheckbox.State == NSCellStateValue.On);
                };
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Pairs with the subscriptions at the end of ViewWillAppear.
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// Primary Gotham view model event handler
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is captured before the handler moves to the main thread. Each case
            // reads the current value back from the view model rather than from the event.
            string prop = e.PropertyName;
            string msg = $"Property {prop} : ";

            // Every case touches AppKit views or shows dialogs, so the work is moved to the main
            // thread. The lambda is async because some cases await dialogs.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            // Passes the view model to the wizard's confirmation dialog. The
                            // user's choice comes back through HandleConfirmCancelClick.
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    
                    case "ShowManualProxy":
                        msg += _vm.ShowManualProxy.ToString();
                        this.IsManualProxy = _vm.ShowManualProxy;
                        break;
                    
                    case "ShowAutoProxy":
                        msg += _vm.ShowAutoProxy.ToString();
                        this.IsAutoProxy = _vm.ShowAutoProxy;
                        break;

                    case "IsAddressInvalid":
                        msg += _vm.IsAddressInvalid.ToString();
                        this.AddressInvalid = _vm.IsAddressInvalid;
                        // An invalid address gets a 2-point red border. A valid one gets width 0,
                        // so the gray colour is not drawn.
                        ProxyAddressTextField.Layer.BorderWidth = this.AddressInvalid ? 2 : 0;
                        ProxyAddressTextField.Layer.BorderColor = this.AddressInvalid
                            ? NSColor.Red.CGColor
                            : NSColor.Gray.CGColor;
                        InvalidAddressMsg.StringValue =
                            _resourceInstance.GetString("ProxyInvalidError.Text");

                        // Switches to the maximum-length text when the address is invalid and
                        // longer than 127 characters. For example, 128 characters gives the length
                        // message, while 127 invalid characters keep the generic invalid text.
                        if (_vm.IsAddressInvalid &&
                            !string.IsNullOrEmpty(InvalidAddressMsg.StringValue) &&
                            ProxyAddressTextField.StringValue.Length > 127)
                        {
                            InvalidAddressMsg.StringValue =
                                _resourceInstance.GetString("ProxyErrorMaximumLengithText.Text");
                        }
                        break;
                    
                    case "IsPortInvalid":
                        msg += _vm.IsPortInvalid.ToString();
                        PortInvalid = _vm.IsPortInvalid;
                        
                        // The message is picked from the field text. "0" or "-5" parse but are
                        // below 1, giving the too-small text. "70000" parses and is not below 1,
                        // giving the maximum-value text. "abc" does not parse, giving the numeric
                        // text. The text is picked even when the flag turns false.
                        if (long.TryParse(ProxyPortTextField.StringValue, out long port))
                        {
                            if (port < 1)
                            {
                                InvalidPortMsg.StringValue =
                                    _resourceInstance.GetString("ProxyErrorTooSmallText.Text");
                            }
                            else
                            {
                                InvalidPortMsg.StringValue =
                                    _resourceInstance.GetString("ProxyErrorMaximumdValueText.Text");
                            }
                        }
                        else
                        {
                            InvalidPortMsg.StringValue =
                                _resourceInstance.GetString("ProxyNumericError.Text");
                        }

                        ProxyPortTextField.Layer.BorderWidth = PortInvalid ? 2 : 0;
                        ProxyPortTextField.Layer.BorderColor = PortInvalid
                            ? NSColor.Red.CGColor
                            : NSColor.Gray.CGColor;
                        break;

                    case "IsUserNameInvalid":
                        msg += _vm.IsUserNameInvalid.ToString();
                        // The username border follows IsUserNameInvalid, while the username error
                        // label follows IsUsernameErrorMsg, a separate view model flag.
                        ManualUsernameTextField.Layer.BorderWidth = _vm.IsUserNameInvalid ? 2 : 0;
                        ManualUsernameTextField.Layer.BorderColor = _vm.IsUserNameInvalid
                            ? NSColor.Red.CGColor
                            : NSColor.Gray.CGColor;
                        break;
                    
                    case "IsPasswordInvalid":
                        msg += _vm.IsPasswordInvalid.ToString();
                        ManualPasswordTextField.Layer.BorderWidth = _vm.IsPasswordInvalid ? 2 : 0;
                        ManualPasswordTextField.Layer.BorderColor = _vm.IsPasswordInvalid
                            ? NSColor.Red.CGColor
                            : NSColor.Gray.CGColor;
                        // The plain password field gets the same border so the error stays visible
                        // after the eye button swaps fields.
                        ManualPasswordVisibleTextField.Layer.BorderWidth = _vm.IsPasswordInvalid ? 2 : 0;
                        ManualPasswordVisibleTextField.Layer.BorderColor = _vm.IsPasswordInvalid
                            ? NSColor.Red.CGColor
                            : NSColor.Gray.CGColor;
                        break;
                    
                    case "IsUsernameErrorMsg":
                        msg += _vm.IsUsernameErrorMsg.ToString();
                        this.IsUserNameErrorMsg = _vm.IsUsernameErrorMsg;
                        break;
                    
                    case "IsPasswordErrorMsg":
                        msg += _vm.IsPasswordErrorMsg.ToString();
                        this.IsPasswordErrorMsg = _vm.IsPasswordErrorMsg;
                        break;

                    case "ShowErrorModal":
                        msg += _vm.ShowErrorModal.ToString();
                        if (_vm.ShowErrorModal)
                        {
                            // The body is the intro text and a blank line, then an address line
                            // and/or a port line, with a newline between them only when both are
                            // present.
                            var errorText = _resourceInstance.GetString("ProxyErrorModalBody.Text");
                            errorText += System.Environment.NewLine + System.Environment.NewLine;
                            if (_vm.IsAddressInvalid)
                            {
                                errorText += _resourceInstance.GetString("ProxyModalAddressError.Text");
                            }
                            if (_vm.IsPortInvalid)
                            {
                                if (_vm.IsAddressInvalid)
                                {
                                    errorText += System.Environment.NewLine;
                                }
                                // A port that parses as a number but was still flagged gets the
                                // range message. Non-numeric text gets the port format message.
                                errorText += long.TryParse(ProxyPortTextField.StringValue, out _) 
                                    ? _resourceInstance.GetString("ProxyRangeErrorModel.Text") 
                                    : _resourceInstance.GetString("ProxyModalPortError.Text");
                            }
                            AlertArguments args = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("ProxyErrorModalHeader.Text"), errorText);
                            args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("OKButton.Content"), 1, true, true);

                            // A telemetry event is sent before the alert is shown.
                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed, "InvalidProxyFieldsModal", "HardwareSetup-v01", "/OobeProxySetup/");

                            await DisplayAlert(args);

                            // The flag is cleared only after the user dismisses the alert, because
                            // the await holds this case until then.
                            _vm.ShowErrorModal = false;
                        }
                        break;

                    case "ShowNonIccFail":
                        msg += _vm.ShowNonIccFail.ToString();
                        
                        if (_vm.ShowNonIccFail)
                        {
                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed, "ProxySetupNonIccModal", "HardwareSetup-v01", "/OobeProxySetup/");

                            var pageSubId = await ShowNonIccDialog();

                            // Sends the dialog's result and the current field values to the view
                            // model. The false here differs from the lost-connection path, which
                            // passes true.
                            _vm.PrinterFailureHandler(pageSubId, CreateProxyHandler(), false);
                        }
                        break;

                    case "ShowLostConnectionError":
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            // The lost-connection dialog is given the computer-information page id
                            // and no extra arguments.
                            var pageSubId = await ShowLostConnectionDialog(null, null, PageId.SMBComputerInformation);

                            _vm.PrinterFailureHandler(pageSubId, CreateProxyHandler(), true);
                        }
                        break;

                    case "ProxyInfo":
                        msg += _vm.ProxyInfo?.ToString();
                        // A new ProxyInfo repopulates the popup and fields from it.
                        GetProxyInfo();
                        break;

                    default:
                        msg += "unhandled";
                        break;
                }

            });
        }

        private void HandleProxySelection(nint index)
        {
            // Index 0 hides every proxy field. Any other index forces manual mode, because the On
            // item does not offer auto proxy.
            if(index == 0) // 0 is selection for "off"
            {
                // proxy turned off, so hide it all
                _vm.ShowAutoProxy = false;
                _vm.ShowManualProxy = false;
                TogglePasswordUi(false);
            }
            else // manual or auto is enabled
            {
                // Clears auto mode first so that manual and auto are not both shown.
                if (_vm.ShowAutoProxy) // reset back to manual
                {
                    _vm.ShowAutoProxy = false;
                }

                _vm.ShowManualProxy = true;
                // Credential fields appear only if the password checkbox is already checked.
                TogglePasswordUi(PasswordRequiredCheckbox.State == NSCellStateValue.On);
            }
        }

        private void TogglePasswordUi(bool toggle)
        {
            // Hides or shows the credential labels, both credential inputs and the eye button
            // together.
            UsernameLbl.Hidden = !toggle;
            PasswordLbl.Hidden = !toggle;
            ManualPasswordTextField.Hidden = !toggle;
            ManualUsernameTextField.Hidden = !toggle;
            PasswordVisibleButton.Hidden = !toggle;

            // Maintains password visibility between different password requirement toggle toggles by the user
            if (ManualPasswordTextField.Hidden && PasswordRequiredCheckbox.State == NSCellStateValue.On && _vm.ShowManualProxy)
            {
                PasswordVisibleButton.Image = NSImage.ImageNamed("password_invisible");
                ManualPasswordVisibleTextField.Hidden = false;
            }
            else
            {
                // Showing credentials always lands here, because the secure field was just
                // unhidden. This resets the view to the masked password with the reveal icon.
                PasswordVisibleButton.Image = NSImage.ImageNamed("password_visible");
                ManualPasswordVisibleTextField.Hidden = true;
            }
        }

        /// <summary>
        /// Flips the right button's current state. The caller then overrides it through
        /// UpdateWizardRightButtonState.
        /// </summary>
        private void EnableSetProxyButton()
        {
            if (!Wizard.WizardRightButton.Enabled)
            {
                Wizard.WizardRightButton.Enabled = true; 
            }
            else
            {
                Wizard.WizardRightButton.Enabled = false;
            }
        }

        /// <summary>
        /// The tuple returned contains the values in the order specified by the argument index of the Tuple declaration:
        /// 1. NetAppsInfoContainer.Address; 2. NetAppsInfoContainer.Port; 3. NetAppsInfoContainer.ProxySupportOn;
        /// 4. NetAppsInfoContainer.ProxyRequireAuth; 5. NetAppsInfoContainer.UserName; and 6. NetAppsInfoContainer.Password.
        /// </summary>
        Tuple<string, string, bool, bool, string, string> CreateProxyHandler()
        {
            bool proxySupportOn = true;
            // Any popup index other than 0 counts as proxy on.
            if (ProxyPopup.IndexOfSelectedItem == 0)
                proxySupportOn = false;

            string proxyServerAddress = ProxyAddressTextField.StringValue;
            string userName = ManualUsernameTextField.StringValue;
            string password = ManualPasswordTextField.StringValue;

            // The port is passed as the raw field text, so non-numeric or out-of-range input
            // reaches the view model unchanged. The password is always read from the secure field,
            // which the Changed handlers keep in sync with the plain field.
            return Tuple.Create(proxyServerAddress, ProxyPortTextField.StringValue, proxySupportOn, PasswordRequiredCheckbox.State == NSCellStateValue.On, userName, password);
        }

        partial void PasswordVisibleClick(NSObject sender)
        {
            // If the secure field is hidden, the password is currently revealed, so this branch
            // masks it again.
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
                // Copies the secure text into the plain field before it is shown, so the revealed
                // text matches what was typed.
                ManualPasswordVisibleTextField.StringValue = ManualPasswordTextField.StringValue ?? string.Empty;
            }
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The home button starts the cancel flow. Confirmation returns through
            // VM_PropertyChanged and HandleConfirmCancelClick.
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // The right button is Apply. It sends the current field values as the tuple described
            // on CreateProxyHandler.
            _vm.SetProxyButtonHandler( CreateProxyHandler() );
        }

        public override void HandleLeftButtonClick(object sender, EventArgs args)
        {
            try
            {
                // The left button is Back. The view model is notified first with true.
                _vm.NextButtonHandler(true);
            }
            catch (Exception ex)
            {
                BaseViewController._logHelper?.LogException(() => "ProxySetupViewController-HandleMiddleButtonClick" + ex.Message, ex, true);
            }

            // Because the exception is caught, base navigation runs even when the view model
            // throws.
            base.HandleLeftButtonClick(sender, args);
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Maps the three confirmation responses to view model handlers. Any other response
            // value does nothing.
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
    }
}
