/*
 * Lets the user pick how a printer connects (Wi‑Fi, Ethernet, Ethernet-only or USB) inside a macOS
 * setup wizard, and keeps AppKit controls in step with a view model. ViewDidLoad fills the labels
 * from resource strings and wires the four radio buttons to set the view model's selection flags
 * and call RadioButtonHandler. The view model answers through PropertyChanged, and
 * VM_PropertyChanged applies each change on the main thread: radio states, card visibility, title
 * and error alerts. The view model and session id are static, so every instance of this controller
 * shares them. FirstTimeInit runs once per wizard session, and the PropertyChanged subscription
 * exists only between ViewWillAppear and ViewWillDisappear.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using StandardStyles;
using Gotham_Common;
using static Gotham_Common.BaseViewController;
using Gotham_Core;
using Gotham_CustomControls;
using Gotham_Utilities;
using Foundation;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Abstractions;
using IXVEVO.Jarvis.Logger;
using AppKit;
using Gotham_Mac;

namespace Oobe.UsbSetupOfWifi
{
    [Register("USBToWifiRecommendViewController")]
    public partial class USBToWifiRecommendViewController : OobeViewController
    {
        /// <summary>
        /// Starts as Guid.Empty, so the first ViewWillAppear with a real session runs
        /// FirstTimeInit. A session equal to Guid.Empty would compare equal and skip it.
        /// </summary>
        static Guid _currentSession = Guid.Empty;
        /// <summary>
        /// Static, so the view model outlives any one controller. A controller recreated later
        /// picks up the same selections and flags.
        /// </summary>
        static OobeUSBToWifiRecommendViewModel _vm;
        /// <summary>
        /// Per instance, unlike the view model, so each new controller resets the view model on its
        /// own first appearance.
        /// </summary>
        private bool _appeared;
        #region Constructors

        // Called when created from unmanaged code
        public USBToWifiRecommendViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public USBToWifiRecommendViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public USBToWifiRecommendViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            // Only the first controller to reach this creates the view model, with its
            // _deviceManager and _logHelper. Later instances reuse that object and ignore their
            // own dependencies.
            if (_vm == null)
            {
                _vm = new OobeUSBToWifiRecommendViewModel(_deviceManager, _logHelper);
            }
        }

        #endregion

        #region android-methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Hands the shared view model to the wizard before any notifications are wired up.
            Wizard.CurrentOobeVm = _vm;
            // This probe only logs when resources fail to load. It does not stop the label
            // assignments below.
            if (_resourceInstance.GetString("PrinterConnectionTitle.Text") == null)
            {
                Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
            }
            USBToWifiRecommendText.StringValue = _resourceInstance.GetString("UsbToNetworkSubhead.Text");
            // The chained assignments give the Ethernet-only card and the USB-to-network card the
            // same body and bullet strings.
            EthOnlyBodyTxt.StringValue = UsbtoNetworkBodyTxt.StringValue = _resourceInstance.GetString("UsbToNetworkBody.Text");
            EthOnlybullet1.StringValue = UsbToNetworkBullet1.StringValue = _resourceInstance.GetString("UsbToNetworkBullet1.Text");
            EthOnlybullet2.StringValue = UsbToNetworkBullet2.StringValue = _resourceInstance.GetString("UsbToNetworkBullet2.Text");
            EthOnlybullet3.StringValue = UsbToNetworkBullet3.StringValue = _resourceInstance.GetString("UsbToNetworkBullet3.Text");
            EthOnlybullet4.StringValue = UsbToNetworkBullet4.StringValue = _resourceInstance.GetString("UsbToNetworkBullet4.Text");

            WifiRadioBtn.Title = _resourceInstance.GetString("UsbToNetworkRadio-wifi.Content");
            EthernetRadioBtn.Title = _resourceInstance.GetString("UsbToNetworkRadio-eth.Content");
            USBRadioBtn.Title = _resourceInstance.GetString("UsbToNetworkRadio-usb.Content");
            // The Ethernet-only radio reuses the Ethernet radio's caption.
            EthernetOnlyRadio.Title = _resourceInstance.GetString("UsbToNetworkRadio-eth.Content");

            USBBulletTxt1.StringValue = _resourceInstance.GetString("UsbToNetworkBullet5.Text");
            USBBulletTxt2.StringValue = _resourceInstance.GetString("UsbToNetworkBullet6.Text");

            EthernetBulletTxt.StringValue = _resourceInstance.GetString("UsbToNetworkBulletEth.Text");

            Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");

            // All three cards start hidden. They are shown later only through the ShowWifi,
            // IsPrinterWifiAndEthernet and IsPrinterEthernetOnly notifications.
            WifiCard.Hidden = true;
            EthernetCard.Hidden = true;
            EthernetOnlyCard.Hidden = true;

            // Each radio handler sets the flags first and then calls RadioButtonHandler. The flag
            // changes come back as notifications that set the NSButton states in
            // VM_PropertyChanged.
            WifiRadioBtn.Activated += (sender, arg) =>
            {
                _vm.WifiSelected = true;
                _vm.EthernetSelected = false;
                _vm.UsbSelected = false;
                _vm.RadioButtonHandler();
            };

            // The Ethernet-only radio sets ShowEthernet instead of EthernetSelected and leaves
            // EthernetSelected as it was. The USB handler below is the only one that clears
            // ShowEthernet.
            EthernetOnlyRadio.Activated += (sender, arg) =>
            {
                _vm.ShowEthernet = true;
                _vm.WifiSelected = false;
                _vm.UsbSelected = false;
                _vm.RadioButtonHandler();
            };
            
            EthernetRadioBtn.Activated += (sender, arg) =>
            {
                _vm.EthernetSelected = true;
                _vm.WifiSelected = false;
                _vm.UsbSelected = false;
                _vm.RadioButtonHandler();
            };

            USBRadioBtn.Activated += (sender, arg) =>
            {
                _vm.UsbSelected = true;
                _vm.WifiSelected = false;
                _vm.EthernetSelected = false;
                _vm.ShowEthernet = false;
                _vm.RadioButtonHandler();
            };
            
            // Falls back to the Ethernet-only title when the view model has none yet. A later
            // Title notification overwrites whichever was used.
            if (_vm.Title != null)
            {
                USBToWifiRecommendTitle.StringValue = _vm.Title;
            }
            else
            {
                USBToWifiRecommendTitle.StringValue = _resourceInstance.GetString("UsbToNetworkTitle-ethOnly/Text");
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Restricts FirstTimeInit to a new wizard session. Example: first visit in session A
            // initialises, returning within A skips it, and a new session B initialises again.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;

                var e = Wizard.OobeCommandArgs;
                _vm.FirstTimeInit(e);
            }

            // Paired with the unsubscribe in ViewWillDisappear so one handler is attached per
            // appearance. Without that pairing, each return to this screen would add another
            // handler, and every notification would be applied several times.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Ignore messages such as "DidActivate" unless they indicate the view is active because otherwise
            // expensive rendering is done execessively

            if (!_appeared)
            {
                _appeared = true;

                // RND-113873 fix: don't reset if coming back from miniaturize
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // _appeared is already true at this point. So when the reset is skipped after
                    // a miniaturize, it is not retried on a later appearance of this instance.
                    _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        #endregion
        #region Control, Service and VM event handlers

        /// <summary>
        /// Can be raised from any thread. The property name is captured up front, and all control
        /// updates are marshalled to the main thread because AppKit views must be changed there.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            _logHelper.LogInfo(LogLevel.Trace, () => { return "VM_PropertyChanged:" + msg; });
            // The lambda is async so the alert cases can await DisplayAlert without blocking the
            // main thread.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    // nameof(_vm.X) evaluates to "X", which matches the PropertyName string the
                    // view model raises. Renaming a view-model property therefore keeps these
                    // cases in step.
                    case nameof(_vm.ShowCancelConfirmation):
                        msg += _vm.ShowCancelConfirmation.ToString();

                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);

                        break;

                    case nameof(_vm.ShowInternetError):
                        msg += _vm.ShowInternetError.ToString();

                        if (_vm.ShowInternetError)
                        {
                            string message = _resourceInstance.GetString("ErrorInternetDesc.Text");

                            // Two line breaks separate the two description resources into
                            // paragraphs within one alert body.
                            message += Environment.NewLine + Environment.NewLine;

                            message +=_resourceInstance.GetString("ErrorInternetDesc2.Text");
                            var inetErrorArgs = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("ErrorInternetTitle.Text"),
                                message,
                                null);

                            inetErrorArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"),1 , true, true);
                            
                            await DisplayAlert(inetErrorArgs);

                        }
                        break;

                    case nameof(_vm.ShowNetworkError):
                        msg += _vm.ShowNetworkError.ToString();

                        if (_vm.ShowNetworkError)
                        {
                            string message = _resourceInstance.GetString("SameNetworkDesc.Text");

                            message += Environment.NewLine + Environment.NewLine;

                            message += _resourceInstance.GetString("SameNetworkDesc2.Text");
                            var networkErrorArgs = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("SameNetworkHeader.Text"),
                                message,
                                null);

                            networkErrorArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1, true, true);
                            // Button id 2 runs a callback that opens the Network pane of System
                            // Preferences. Button id 1 only continues.
                            networkErrorArgs.AddButton(AlertButtonStyle.Secondary,
                                _resourceInstance.GetString("OpenSettingsButton.Content"), 2, true, false,
                                alert =>
                                {
                                    SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(
                                        SysPrefsAppUtils.SysPrefsPanes.Network);
                                });

                            await DisplayAlert(networkErrorArgs);
                        }
                        break;

                    case nameof(_vm.Title):
                        {
                            USBToWifiRecommendTitle.StringValue = _vm.Title;
                            break;
                        }

                    case nameof(_vm.WifiSelected):
                        {
                            WifiRadioBtn.State = _vm.WifiSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                            // IsWifiSelection is set to true whenever this notification arrives,
                            // whether WifiSelected turned on or off. For example, choosing
                            // Ethernet clears WifiSelected and still sets it.
                            _vm.IsWifiSelection = true;
                            break;
                        }
                
                    case nameof(_vm.EthernetSelected):
                        {
                            // Same pattern as Wi‑Fi: IsEthernetSelection is set for either value
                            // of EthernetSelected.
                            EthernetRadioBtn.State = _vm.EthernetSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                            _vm.IsEthernetSelection = true;
                            break;
                        }
                
                    case nameof(_vm.UsbSelected):
                        {
                            USBRadioBtn.State = _vm.UsbSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                            break;
                        }
                
                
                    case nameof(_vm.ShowWifi):
                        {
                            WifiCard.Hidden = !_vm.ShowWifi;
                            break;
                        }

                    case nameof(_vm.IsPrinterWifiAndEthernet):
                        {
                            EthernetCard.Hidden = !_vm.IsPrinterWifiAndEthernet;
                            break;
                        }

                    case nameof(_vm.IsPrinterEthernetOnly):
                        {
                            EthernetOnlyCard.Hidden = !_vm.IsPrinterEthernetOnly;
                            break;
                        }

                    // ShowEthernet drives the Ethernet-only radio's state, and it also sets
                    // IsEthernetSelection, just as EthernetSelected does.
                    case nameof(_vm.ShowEthernet):
                        {
                            EthernetOnlyRadio.State = _vm.ShowEthernet ? NSCellStateValue.On : NSCellStateValue.Off;
                            _vm.IsEthernetSelection = true;
                            break;
                        }

                    // Properties not listed here change nothing on screen. They only mark the
                    // trace text.
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// The three wizard buttons only forward to the view model. This controller keeps no state
        /// of its own for them.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            _vm.NotNowButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.ContinueButtonHandler();
        }

        /// <summary>
        /// Maps the cancel dialog's answer to a view model handler. Any response other than Ok,
        /// Install or No is ignored.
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
            else if (args.Value == ConfirmCancelResponse.No)
            {
                _vm.HideCancelDialog();
            }
        }
        #endregion
    }
}
