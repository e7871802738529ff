/*
 * Runs a wizard page that shows a printer's network settings (name, Auto or Manual IP, address,
 * gateway, DNS, MAC, proxy) and lets the user switch to manual IP values before going on.
 * ViewWillAppear creates the OobeNetworkSummaryViewModel on first use, subscribes to its
 * PropertyChanged events and fills the static labels. ViewDidAppear then awaits the view model's
 * Initialize and product info once, and clears WaitingForData, which reaches PopulateData through
 * VM_PropertyChanged. View-model flags are turned into alerts on the main thread, and the alert
 * results are handed back to the view model. With Manual selected, the right wizard button first
 * pushes the edited fields through ManualEditNetworkSettings and moves on only when that reports
 * success and a connection.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_CustomControls;

using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.DataCollection;

using HPResourceInstance.Abstractions;
using Gotham_Common;

namespace Oobe.SmbOnboarding
{
    [Register("NetworkSummaryViewController")]
    public partial class NetworkSummaryViewController : OobeViewController
    {
        /// <summary>
        /// Static, so it is shared by every instance of this controller; it is overwritten with
        /// Wizard.OobeSession each time the view is about to appear.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Makes ViewDidAppear load data only once per controller instance; later appearances skip
        /// the load.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Created in ViewWillAppear and kept for the controller's lifetime; the event handlers and
        /// button handlers all dereference it, so they depend on the view having appeared first.
        /// </summary>
        private OobeNetworkSummaryViewModel _vm;
        /// <summary>
        /// Read from the wizard's command arguments through null-conditional access, so it is null
        /// when any link in that chain is null; it supplies the device image and the printer name.
        /// </summary>
        private DeviceDataContract _currentDevice;

        private int _regionNdx = 0;
        private int _languageNdx = 0;
        /// <summary>
        /// Static cache, fetched the first time any instance appears and reused afterwards.
        /// </summary>
        private static IResourceInstance _infoResourceInstance = null;

        #region bindable
        private bool _detailsLoaded;
        /// <summary>
        /// Exported for key-value observing, with the write bracketed by
        /// WillChangeValue/DidChangeValue so bound views see it. Once true, PopulateData stops
        /// overwriting the fields; a cancelled non-ICC dialog sets it back to false so the next
        /// data arrival fills them again.
        /// </summary>
        [Export("DetailsLoaded")]
        public bool DetailsLoaded
        {
            get { return _detailsLoaded; }
            set
            {
                WillChangeValue("DetailsLoaded");
                _detailsLoaded = value;
                DidChangeValue("DetailsLoaded");
            }
        }

        string _alertTitle = string.Empty;
        string _alertText = string.Empty;

        private bool _waitingForDataProgress;
        /// <summary>
        /// Mirrors _vm.WaitingForData, set in VM_PropertyChanged, so a view bound to this key can
        /// show progress while the view model is busy.
        /// </summary>
        [Export("WaitingForDataProgress")]
        public bool WaitingForDataProgress
        {
            get { return _waitingForDataProgress; }
            set
            {
                WillChangeValue("WaitingForDataProgress");
                _waitingForDataProgress = value;
                DidChangeValue("WaitingForDataProgress");
            }
        }
        #endregion

        /// <summary>
        /// All three constructors only call Initialize; this one wraps an existing native object by
        /// its handle.
        /// </summary>
        public NetworkSummaryViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public NetworkSummaryViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Programmatic construction, loading the nib named "NSView" from the main bundle.
        /// </summary>
        public NetworkSummaryViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }


        void Initialize()
        {
        }

        /// <summary>
        /// Wires control events once per view load. The handlers read _vm, which only
        /// ViewWillAppear creates.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            DhcpPopup.Activated += (sender, arg) =>
            {
                // Index 0 is Auto; any other index unlocks the three address fields and shows the
                // manual-setup note. Switching mode also clears a stale IP error.
                ChangeNetworkSettingsEditable(DhcpPopup.IndexOfSelectedItem != 0);
                ManualNote.Hidden = DhcpPopup.IndexOfSelectedItem == 0;
                _vm.ShowIpError = false;
            };

            IpAddress.Changed += (sender, args) =>
            {
                // Any edit to the IP field hides the IP error until the view model raises it
                // again.
                _vm.ShowIpError = false;
            };

            EditProxyBtn.HyperLink_Click += (sender, arg) =>
            {
                _vm.ProxyButtonHandler();
            };
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (_infoResourceInstance == null)
                _infoResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ContentIcon);

            // Fetched only when null, so the first appearance decides which instance every later
            // call uses.
            if (_resourceInstance == null)
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            // Later appearances reuse this view model together with the data it already loaded.
            if (_vm == null)
                _vm = new OobeNetworkSummaryViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);

            // Subscribed on every appearance and removed in ViewWillDisappear; without that
            // removal the handlers would pile up and run several times per change.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

            _currentSession = Wizard.OobeSession;
            var cmdArgs = Wizard.OobeCommandArgs;
            // Called on every appearance, not only the first, with the wizard's current command
            // arguments.
            _vm.FirstTimeInit(cmdArgs);
            _currentDevice = cmdArgs?.OobeSetupHelper?.CurrentDevice;

            NetworkSummaryTitle.StringValue = _resourceInstance.GetString("NetworkSettingsHeader.Text");

            //Network Name
            NetworkNameLbl.StringValue = _resourceInstance.GetString("NetworkSettingsNameLabel.Text");

            //DHCP Select Label
            DhcpLbl.StringValue = _resourceInstance.GetString("NetworkSettingsConfigureIpLabel.Text");

            // The order of these items sets the indexes used elsewhere: 0 is Auto (DHCP) and 1 is
            // Manual. Refilled on each appearance, the popup keeps Manual if it was chosen before.
            var dhcpSelection = DhcpPopup.IndexOfSelectedItem;
            // RemoveAllItems discards the selection, which is why it is read beforehand; after the
            // refill the popup shows the first item, so only index 1 has to be restored.
            DhcpPopup.RemoveAllItems();
            DhcpPopup.AddItem(new NSString(_resourceInstance.GetString("NetworkSettingsAuto.Text")));
            DhcpPopup.AddItem(new NSString(_resourceInstance.GetString("NetworkSettingsManual.Text")));
            if (dhcpSelection == 1)
                DhcpPopup.SelectItem(1);

            ManualNote.StringValue = _resourceInstance.GetString("NetworkSettingsError.Text");

            //IP Address Label
            IpAddressLbl.StringValue = _resourceInstance.GetString("NetworkSettingsIpLabel.Text");

            IpErrorText.StringValue = _resourceInstance.GetString("ProxyInvalidError.Text");
            // The IP error row starts hidden and collapsed to zero height; VM_PropertyChanged sets
            // it to 22 points when ShowIpError becomes true.
            IpErrorBox.Hidden = true;
            IpErrorBoxHeightConstraint.Constant = 0;

            //Gateway
            GatewayLbl.StringValue = _resourceInstance.GetString("NetworkSettingsGatewayLabel.Text");

            //Dns Resolvers
            DnsResolversLbl.StringValue = _resourceInstance.GetString("NetworkSettingsDnsLabel.Text");

            //Mac Address
            MacAddressLbl.StringValue = _resourceInstance.GetString("NetworkSettingsMacAddressLabel.Text");

            //Proxy
            ProxySettingLbl.StringValue = _resourceInstance.GetString("NetworkSettingsProxySettingsLabel.Text");
            EditProxyBtn.Title = _resourceInstance.GetString("EditProxyButton.Content");

            // Image fallback order: the current device's large image, then the device manager's
            // selected item, then the bundled generic image.
            if (!string.IsNullOrEmpty(_currentDevice?.DeviceImageLarge))
            {
                DeviceImage.Image = new NSImage(_currentDevice.DeviceImageLarge);
            }
            else
            {
                //Set default image if invalid DeviceImageLarge
                if (!string.IsNullOrEmpty(BaseViewController._deviceManager.SelectedItem?.DeviceImageLarge))
                {
                    DeviceImage.Image = new NSImage(BaseViewController._deviceManager.SelectedItem.DeviceImageLarge);
                }
                else
                {
                    DeviceImage.Image = AppKit.NSImage.ImageNamed("GenericLarge.png");
                }
            }
        }

        /// <summary>
        /// async void, so exceptions from Initialize or GetProductinfo don't reach the caller.
        /// _appeared is set before the window-state check, so a first appearance after
        /// miniaturizing skips the load and no later appearance retries it.
        /// </summary>
        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();

                    var pInfoContainer = await _vm.GetProductinfo();
                    UpdateProductInfoInUI(pInfoContainer);

                    // Raises PropertyChanged, which VM_PropertyChanged routes to PopulateData and
                    // to showing the right button.
                    _vm.WaitingForData = false;
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // Mirrors the two subscriptions made in ViewWillAppear.
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// The event may be raised off the main thread, so all UI work is marshalled to it. The
        /// lambda is async, so this method returns before any awaited alert is closed.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propName = e.PropertyName;
            var keyMsg  = $"Property {propName} : ";

            InvokeOnMainThread(async () => {
                switch (e.PropertyName)
                {
                    case "WaitingForData":
                        keyMsg += _vm.WaitingForData.ToString();
                        WaitingForDataProgress = _vm.WaitingForData;

                        if (!_vm.WaitingForData)
                        {

                            PopulateData();

                            // The right button is shown only while no non-ICC failure is being
                            // reported.
                            if (!_vm.ShowNonIccFail)
                            {
                                Wizard.RightButtonVisible = true;
                            }
                        }

                        break;
                    case "AlreadyPaired":
                        keyMsg += _vm.AlreadyPaired.ToString();
                        // Proxy editing is disabled once the view model reports the device as
                        // already paired.
                        EditProxyBtn.Enabled = !(_vm.AlreadyPaired);
                        break;
                    case "ShowRecoverableError":
                        keyMsg += _vm.ShowRecoverableError.ToString();
                        if (_vm.ShowRecoverableError)
                        {
                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("NetworkSettingsHeader.Text"), _vm.ErrorMsg);

                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("CloseBtn.Content"), 1, true, true);

                            await DisplayAlert(alertArgs);

                            // The flag is cleared only after the user has dismissed the alert.
                            _vm.ShowRecoverableError = false;
                        }
                        break;
                    case "ShowIpError":
                        keyMsg += _vm.ShowIpError.ToString();
                        IpErrorBox.Hidden = !_vm.ShowIpError;
                        // 22 points when shown and 0 when hidden, so the hidden box takes no
                        // vertical space.
                        IpErrorBoxHeightConstraint.Constant = _vm.ShowIpError ? 22 : 0;
                        break;
                    case "ShowIccFail":
                        keyMsg += _vm.ShowIccFail.ToString();
                        if (_vm.ShowIccFail)
                        {
                            var result = await ShowIccDialog();
                            // The dialog's result is passed back to the view model, which decides
                            // what happens next.
                            _vm.IccFailHandler(result);
                        }
                        break;
                    case "ShowNonIccFail":
                        keyMsg += _vm.ShowNonIccFail.ToString();
                        if (_vm.ShowNonIccFail)
                        {
                            // Screen tracking runs only when the tracker singleton exists; the
                            // DataCollector event below is sent in either case.
                            if (TrackerSingleton.Instance != null)
                            {
                                await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "NetworkSummaryNonIccAlert"); }

                            DataCollector.Instance.SendSimpleUiEventAction(
                                SimpleUiAction.Show,
                                "NetworkSummaryNonIccModal",
                                "HardwareSetup-v01",
                                "/OobeNetworkSummary/");

                            var result = await ShowNonIccDialog();
                            // Clearing DetailsLoaded lets the next PopulateData fill the fields
                            // again.
                            if (result == PageSubId.Cancelled)
                                DetailsLoaded = false;

                            // Same handler as the lost-connection case, called with false here and
                            // true there.
                            _vm.PrinterFailureHandler(result, false);
                        }
                        break;
                    case "ShowCancelConfirmation":
                        keyMsg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);
                        break;
                    case "ShowInfoNotAvailable":
                        keyMsg += _vm.ShowInfoNotAvailable.ToString();
                        if (_vm.ShowInfoNotAvailable)
                        {
                            // Title and button text here are fixed English strings, not resource
                            // lookups.
                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, "Network info not available", _vm.ErrorMsg);

                            alertArgs.AddButton(AlertButtonStyle.Primary, "Close", 1, true, true);

                            await DisplayAlert(alertArgs);

                            _vm.ShowInfoNotAvailable = false;
                        }
                        break;
                    case "ShowLostConnectionError":
                        keyMsg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            var result = await ShowLostConnectionDialog();
                            _vm.PrinterFailureHandler(result, true);

                            // After a lost connection is handled, the right button stays hidden
                            // until a later WaitingForData change shows it again.
                            Wizard.RightButtonVisible = false;
                        }
                        break;
                    default:
                        keyMsg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Uses Wi-Fi data when it has entries, otherwise Ethernet data; if both are empty, or
        /// details are already loaded, no field changes. Runs each time WaitingForData turns false.
        /// </summary>
        private void PopulateData()
        {
            BaseViewController._logHelper.LogEnter($"WifiData.Count: {_vm.WifiData.Count} EthernetData.Count: {_vm.EthernetData.Count}");

            Dictionary<string, string> currentData = null;
            if (_vm.WifiData.Count > 0)
            {
                currentData = _vm.WifiData;
            }
            else if (_vm.EthernetData.Count > 0)
            {
                currentData = _vm.EthernetData;
            }

            // This guard keeps the user's manual entries: ManualEditNetworkSettings toggles
            // WaitingForData, which calls here again, and the fields are not reset.
            if (!DetailsLoaded &&  currentData != null)
            {
                // Name fallback: the network name, then the domain name; with neither, the row is
                // hidden and its height constraint collapsed to 0.
                if (_vm.NetworkName != null)
                {
                    NetworkName.StringValue = _vm.NetworkName;
                }
                else
                {
                    //No network name and no domain name, so hide the network name row
                    if (string.IsNullOrEmpty(_vm.DomainName))
                    {
                        NetworkName.Hidden = true;
                        NetworkNameLbl.Hidden = true;
                        NetworkNameLblHeightConstraints.Constant = 0;
                    }
                    else
                    {
                        NetworkName.StringValue = _vm.DomainName;
                    }
                }


                // Dhcp Ap-Pop
                // if true, Auto(dhcp) is selected and edit's disallowed
                DhcpPopup.SelectItem(_vm.DhcpEnabled ? 0 : 1);
                ManualNote.Hidden = _vm.DhcpEnabled;

                // Manual mode unlocks the fields and moves focus to the IP field; Auto locks them
                // with the view model's values.
                ChangeNetworkSettingsEditable(!_vm.DhcpEnabled);

                IpAddress.StringValue = _vm.IpAddress;
                Gateway.StringValue = _vm.Gateway;
                DnsResolvers.StringValue = _vm.DnsResolvers;


                // Splits the first twelve characters into pairs joined by colons, e.g.
                // "A1B2C3D4E5F6" becomes "A1:B2:C3:D4:E5:F6"; a value shorter than twelve
                // characters doesn't match and is shown unchanged.
                var regex = "(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
                var replace = "$1:$2:$3:$4:$5:$6";
                MacAddress.StringValue = Regex.Replace(_vm.MacAddress, regex, replace);

                ProxySetting.StringValue = _vm.ProxyEnabled ? _resourceInstance.GetString("On.Text") : _resourceInstance.GetString("Off.Text");

                DetailsLoaded = true;
            }

            BaseViewController._logHelper.LogExit();
        }

        /// <summary>
        /// Toggles editable, selectable and bordered together, so locked fields look like plain
        /// labels. Locking discards the user's changes by restoring the view model's values, with
        /// empty text for null; unlocking focuses the IP field.
        /// </summary>
        private void ChangeNetworkSettingsEditable(bool value)
        {
            if (!value)
            {
                // Editing is aborted first so an active field editor doesn't keep the typed text
                // over the restored value.
                IpAddress.AbortEditing();
                Gateway.AbortEditing();
                DnsResolvers.AbortEditing();
                IpAddress.StringValue = _vm.IpAddress ?? string.Empty;
                Gateway.StringValue = _vm.Gateway ?? string.Empty;
                DnsResolvers.StringValue = _vm.DnsResolvers ?? string.Empty;
            }
            else
            {
                IpAddress.BecomeFirstResponder();
            }

            IpAddress.Editable = value;
            Gateway.Editable = value;
            DnsResolvers.Editable = value;
            IpAddress.Selectable = value;
            Gateway.Selectable = value;
            DnsResolvers.Selectable = value;
            IpAddress.Bordered = value;
            Gateway.Bordered = value;
            DnsResolvers.Bordered = value;
        }

        /// <summary>
        /// Sends the three field values to the view model, which returns whether applying worked
        /// and reports reachability through the callback. If applying worked but the device isn't
        /// reachable, a Reconnect/Support alert repeats until VerifyNewSettings reports a
        /// connection. Returns true only when both hold.
        /// </summary>
        private async Task<bool> ManualEditNetworkSettings()
        {
            // WaitingForData shows progress through VM_PropertyChanged and makes
            // AllowNavigationHome refuse; disabling the right button prevents a second submit.
            _vm.WaitingForData = true;
            Wizard.WizardRightButton.Enabled = false;

            var connected = false;
            // The callback is the only place connected is set before the loop.
            var success = await _vm.SetNetworkButtonHandler(IpAddress.StringValue, Gateway.StringValue, DnsResolvers.StringValue, (val) => connected = val); ;

            Wizard.WizardRightButton.Enabled = true;
            _vm.WaitingForData = false;

            if (success)
            {
                if (!connected && TrackerSingleton.Instance != null)
                {
                    await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "ManualNetworkIpLostConnectionAlert"); }

                DataCollector.Instance.SendSimpleUiEventAction(
                    SimpleUiAction.Show,
                    "ManualNetworkIpLostConnectionModal",
                    "HardwareSetup-v01",
                    "/OobeNetworkSummary/");

                //proxy server error...
                while (!connected)
                {
                    string title = _resourceInstance.GetString("ProxyLostConnectionModelTitle.Text");
                    string text = _resourceInstance.GetString("ProxyLostConnectionModelText.Text") + "\n\n" + _resourceInstance.GetString("ProxyLostConnectionModelText1.Text");

                    AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, title, text);

                    alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("ReconnectBtn.Content"), 1, true, true);
                    // Opens one of two support pages, chosen by a view-model flag. This button
                    // leaves connected unchanged, so the alert shows again.
                    alertArgs.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("VisitSupportBtn.Content"), 2, true, false, alert =>
                    {
                        if (_vm.IsHpPlus)  
                        {
                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://support.printer-vendor.example/printplus"));
                        }
                        else
                        {
                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.printer-vendor.example/support"));
                        }
                    });

                    var alertResults = await DisplayAlert(alertArgs);
                    // Id 1 is Reconnect; only that choice rechecks the device, with progress shown
                    // and the right button disabled until the loop ends.
                    if (alertResults.Button.Id == 1)
                    {
                        Wizard.WizardRightButton.Enabled = false;
                        _vm.WaitingForData = true;

                        connected = await _vm.VerifyNewSettings();
                    }
                }

                Wizard.WizardRightButton.Enabled = true; ;
                _vm.WaitingForData = false;
            }

            return success && connected;
        }

        /// <summary>
        /// Task.Delay(0) only makes the method asynchronous; going home is refused while the view
        /// model is waiting for data.
        /// </summary>
        public async override Task<bool> AllowNavigationHome()
        {
            await Task.Delay(0);

            if (_vm.WaitingForData)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the three description lines without gaps. With description and location:
        /// description, location, printer name. With only a description: description, printer name.
        /// With only a location: printer name, location. With neither: printer name alone, and the
        /// info icon is hidden. A null productInfo leaves the lines unchanged. A tracking area for
        /// the hover tooltip is added either way.
        /// </summary>
        void UpdateProductInfoInUI(ProductInfoContainer productInfo)
        {
            BaseViewController._logHelper?.LogEnter();

            this.DeviceDescFieldOne.Font = NSFont.FromFontName("HPSimplified-Bold", DeviceDescFieldOne.Font.PointSize);
            this.DeviceDescFieldTwo.Font = NSFont.FromFontName("HPSimplified-Regular", DeviceDescFieldTwo.Font.PointSize);
            this.DeviceDescFieldThree.Font = NSFont.FromFontName("HPSimplified-Regular", DeviceDescFieldThree.Font.PointSize);

            DescToolTipCustomView.WantsLayer = true;
            DescToolTipCustomView.Layer.BackgroundColor = NSColor.Black.CGColor;
            DescToolTipCustomView.Layer.CornerRadius = 5f;

            DescTooltipLabel.StringValue = _resourceInstance.GetString("NetworkScreenFriendlyNameToolTip.Text");
            DescTooltipLabel.Font = NSFont.FromFontName("HPSimplified-Regular", DescTooltipLabel.Font.PointSize);
            // Falls back to the display name when the model name is null or empty.
            var printerName = !string.IsNullOrEmpty(_currentDevice.ModelName) ? _currentDevice.ModelName : _currentDevice.DisplayName;

            BaseViewController._logHelper?.LogInfo($"Printer Name - {printerName } ModelName - {_currentDevice.ModelName} DisplayName - {_currentDevice.DisplayName}");

            DescToolTipCustomView.TranslatesAutoresizingMaskIntoConstraints = false;

            if (productInfo != null)
            {

                if (!string.IsNullOrEmpty(productInfo.DeviceDescription) && !string.IsNullOrEmpty(productInfo.DeviceLocation))
                {
                    DeviceDescFieldOne.StringValue = productInfo.DeviceDescription;
                    DeviceDescFieldTwo.StringValue = productInfo.DeviceLocation;
                    DeviceDescFieldThree.StringValue = printerName;
                }
                else if (!string.IsNullOrEmpty(productInfo.DeviceDescription) && string.IsNullOrEmpty(productInfo.DeviceLocation))
                {
                    DeviceDescFieldOne.StringValue = productInfo.DeviceDescription;
                    DeviceDescFieldTwo.StringValue = printerName;
                    DeviceDescFieldThree.StringValue = "";
                }
                else if (string.IsNullOrEmpty(productInfo.DeviceDescription) && !string.IsNullOrEmpty(productInfo.DeviceLocation))
                {
                    DeviceDescFieldOne.StringValue = printerName;
                    DeviceDescFieldTwo.StringValue = productInfo.DeviceLocation;
                    DeviceDescFieldThree.StringValue = "";
                }
                else
                {
                    DeviceDescFieldOne.StringValue = printerName;
                    DeviceDescFieldTwo.StringValue = "";
                    DeviceDescFieldThree.StringValue = "";
                    DescInfoImage.Hidden = true;
                }
            }
            var options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp;
            // The user-info dictionary tags the area with view=imageView, which MouseEntered and
            // MouseExited check so they react only to this area; its rect is the icon's bounds at
            // the time of this call.
            var tracker = new NSTrackingArea(DescInfoImage.Bounds, options, this, new NSDictionary("view", "imageView"));
            DescInfoImage.AddTrackingArea(tracker);
        }

        /// <summary>
        /// Swaps the icon image and fades the tooltip view in over one second.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent.TrackingArea?.UserInfo != null)
            {
                var str = (theEvent.TrackingArea.UserInfo.ValueForKey(new NSString("view")) as NSString);
                if (str == "imageView")
                {
                    DescInfoImage.Image = AppKit.NSImage.ImageNamed("info_black.png");
                    NSAnimationContext.RunAnimation((context) =>
                    {
                        context.Duration = 1.0;
                        DescToolTipCustomView.Animator.Hidden = false;
                    }, () => { });
                }
            }

            base.MouseEntered(theEvent);
        }
        /// <summary>
        /// Reverses MouseEntered: restores the bordered icon and fades the tooltip out over one
        /// second.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            if (theEvent.TrackingArea?.UserInfo != null)
            {
                NSString str = (theEvent.TrackingArea.UserInfo.ValueForKey(new NSString("view")) as NSString);
                if (str == "imageView")
                {
                    DescInfoImage.Image = AppKit.NSImage.ImageNamed("info_black_bordered.png");
                    NSAnimationContext.RunAnimation((context) =>
                    {
                        context.Duration = 1.0;
                        DescToolTipCustomView.Animator.Hidden = true;
                    }, () => { });
                }
            }
        }

        /// <summary>
        /// The cancel handler may raise ShowCancelConfirmation, which shows the wizard's
        /// confirmation dialog.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Same action as the Edit Proxy link wired in ViewDidLoad.
        /// </summary>
        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            _vm.ProxyButtonHandler();
        }

        /// <summary>
        /// async void. With Manual selected (index 1) the settings are applied first, and the page
        /// advances only if that returns true; Auto advances directly. The try covers only
        /// NextButtonHandler, and its exceptions are logged while the page stays.
        /// </summary>
        public override async void HandleRightButtonClick(object sender, EventArgs args)
        {
            var success = true;
            if (DhcpPopup.IndexOfSelectedItem == 1)
            {
                success = await ManualEditNetworkSettings();
            }

            try
            {
                if (success)
                {
                    _vm.NextButtonHandler();
                }
            }
            catch (Exception exc)
            {
                BaseViewController._logHelper?.LogException($"NetworkSummaryViewController-HandleRightButtonClick{exc.Message}", exc);
            }
        }

        /// <summary>
        /// Maps the three confirmation responses to view-model handlers; any other value is
        /// ignored.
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
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }
    }
}
