/*
 * Runs a wizard page that asks whether a USB printer should be moved to Wi-Fi or Ethernet. It
 * fills the page with localized text and keeps its controls in step with a shared
 * OobeForceUsbToNetworkViewModel. The view model and the session id are static, so every instance
 * of the controller reuses one view model and reruns FirstTimeInit only when Wizard.OobeSession
 * changes. ViewWillAppear fills the page and wires the radio buttons on the first appearance, and
 * ViewDidAppear starts the view model. After that the page reacts only to PropertyChanged events,
 * subscribed on appear and removed on disappear. Wizard button clicks and cancel-dialog answers go
 * straight to view-model handlers.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Gotham.Resources.OobeSetup;
using Gotham_Common.Resources.OobeSetup;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.DataCollection;
using HPResourceInstance.Abstractions;

using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.HpSysUtils;
using Oobe;
using Gotham_Common;

namespace Oobe.UsbSetupOfWifi
{
    /// <summary>
    /// The Register name binds this managed class to the Objective-C class of the same name, which
    /// is how the interface file instantiates it; renaming either side breaks that link.
    /// </summary>
    [Register("ForceUsbToNetworkViewController")]
	public class ForceUsbToNetworkViewController : OobeViewController
	{
        /// <summary>
        /// Wizard session this page last initialized the view model for. A new session triggers
        /// FirstTimeInit, while revisits in the same session keep the view model's state. Being
        /// static, it also covers new controller instances.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Created by the first constructor call, then shared by every instance and every later
        /// visit, so selections and flags carry across those visits.
        /// </summary>
        static OobeForceUsbToNetworkViewModel _vm = null;
        /// <summary>
        /// Per-instance flag, set only in ViewDidAppear. It limits ViewWillAppear's setup and radio
        /// wiring, and ViewDidAppear's start of the view model, to this instance's first
        /// appearance.
        /// </summary>
        private bool _appeared = false;
        /// <summary>
        /// The outlets below are connected from the interface file when the view loads and are null
        /// before that; ReleaseDesignerOutlets disposes and clears them.
        /// </summary>
        [Outlet]
        private NSButton EthernetRadio { get; set; }

        [Outlet]
        private NSTextField ForceNote { get; set; }

        [Outlet]
        private StandardStyles.TitleText ForceUsbTitle { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ForceUseWebView { get; set; }

        [Outlet]
        private NSImageView ImageView { get; set; }

        [Outlet]
        private NSProgressIndicator spinner { get; set; }

        [Outlet]
        private NSButton WifiRadio { get; set; }
		
		public ForceUsbToNetworkViewController(IntPtr handle) : base(handle)
		{
            Initialize();
        }

        /// <summary>
        /// Used when the controller is unarchived from a nib or storyboard; Export binds it to the
        /// Objective-C initializer.
        /// </summary>
        [Export("initWithCoder:")]
        public ForceUsbToNetworkViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Every constructor ends in Initialize, so _vm exists before any lifecycle override
        /// touches it.
        /// </summary>
        public ForceUsbToNetworkViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Because the view model is built only while _vm is null, the device manager and log
            // helper seen by the first instance stay in use for all later instances.
            if (_vm == null)
            {
                _vm = new OobeForceUsbToNetworkViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Logs on every appearance, not just the first; the null-conditional skips logging
            // when no log helper is set.
            BaseViewController._logHelper?.LogEnter("ForceUSBToNetwork");
            if( !_appeared )
            {
                // Resource keys are an enum member's name plus a suffix, for example
                // "ForceUsbToNetworkTitle.Text"; the radio titles below use ".Content" instead.
                string title = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkTitle) + ".Text");
                ForceUsbTitle.StringValue = title;
 
                spinner.Hidden = false;
                spinner.StartAnimation(this);

                // Only a new wizard session reinitializes the view model with the wizard's command
                // arguments. A fresh controller instance in the same session skips this because
                // the field is static.
                if (Wizard.OobeSession != _currentSession)
                {
                    _currentSession = Wizard.OobeSession;
                    OobeExtCommandEventArgs commandArgs = Wizard.OobeCommandArgs;
                    _vm.FirstTimeInit(commandArgs);
                }

                Wizard.CurrentOobeVm = _vm;

                // The body is HTML, so the body text and the radio prompt are joined with <br> to
                // render on separate lines in the web view.
                String bodyString = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkBody) + ".Text") + "<br>";
                bodyString += _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkRadioSelect) + ".Text");
                ForceUseWebView.SetWebViewContent(bodyString, true, false, "HPSimplified-Light", 18, 1.7);

                ForceNote.StringValue = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkNote) + ".Text");
                // ForceNote reads WifiRadio's point size before WifiRadio's own font is replaced,
                // and that replacement keeps the size. As a result the note and both radios share
                // the radio's original size.
                ForceNote.Font = NSFont.FromFontName("HPSimplified-Regular", WifiRadio.Font.PointSize);

                WifiRadio.Title = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkRadioWifi) + ".Content");
                WifiRadio.Font = NSFont.FromFontName("HPSimplified-Regular", WifiRadio.Font.PointSize);
                // Each radio handler sets its own flag and clears the other before calling
                // RadioButtonHandler, so a click never leaves both flags true. The handlers sit
                // inside the first-appearance block, so later visits do not add them again.
                WifiRadio.Activated += (sender, arg) =>
                {
                    _vm.WifiSelected = true;
                    _vm.EthernetSelected = false;
                    _vm.RadioButtonHandler();
                };

                EthernetRadio.Title = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkRadioEthernet) + ".Content");
                EthernetRadio.Font = NSFont.FromFontName("HPSimplified-Regular", WifiRadio.Font.PointSize);
                EthernetRadio.Activated += (sender, arg) =>
                {
                    _vm.EthernetSelected = true;
                    _vm.WifiSelected = false;
                    _vm.RadioButtonHandler();
                };

                // Continue stays disabled until the view model raises EnableContinueButton as true
                // or a single-connection case sets it.
                Wizard.WizardRightButton.Enabled = false;


                spinner.Hidden = true;

                // Clears both selections and runs RadioButtonHandler, so the view model starts
                // this instance's first showing from an unselected state.
                _vm.WifiSelected = false;
                _vm.EthernetSelected = false;
                _vm.RadioButtonHandler();
            }
            // Subscribed on every appearance, outside the first-appearance block, and removed in
            // ViewWillDisappear, so a page that is not shown gets no updates.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
                // When the window was last minimized, Initialize is skipped, yet _appeared is
                // still set, so this instance does not try again on a later appearance.
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    _vm.Initialize(); //only if currently not Minimized
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        /// <summary>
        /// Reads the property name first so the main-thread lambda works on a captured string. All
        /// control updates run through InvokeOnMainThread because AppKit controls must be touched
        /// on the main thread. The lambda is async so the alerts can be awaited inside it.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : " ;
            InvokeOnMainThread(async () =>
            {
                {
                    switch (prop)
                    {
                        // ShowWifi and ShowEthernet each toggle only their own radio and refresh
                        // the title from _vm.Title.
                        case nameof(OobeForceUsbToNetworkViewModel.ShowWifi):
                            msg += _vm.ShowWifi.ToString();
                            WifiRadio.Hidden = !_vm.ShowWifi;
                            ForceUsbTitle.StringValue = _vm.Title;
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.ShowEthernet):
                            msg += _vm.ShowEthernet.ToString();
                            EthernetRadio.Hidden = !_vm.ShowEthernet;
                            ForceUsbTitle.StringValue = _vm.Title;
                            break;
                        // This case only hides: a true value leaves both radios as they are, so
                        // showing them again depends on ShowWifi or ShowEthernet.
                        case nameof(OobeForceUsbToNetworkViewModel.ShowRadioButtons):
                            msg += _vm.ShowRadioButtons.ToString();
                            if (!_vm.ShowRadioButtons)
                            {
                                WifiRadio.Hidden = true;
                                EthernetRadio.Hidden = true;
                                ForceUsbTitle.StringValue = _vm.Title;
                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.WifiSelected):
                            msg += _vm.WifiSelected.ToString();
                            // A selection from the view model is applied by clicking the radio, so
                            // it runs the same Activated handler as a user click. The Off check
                            // stops a loop: if that handler raises WifiSelected again, the button
                            // is already On and is not clicked twice. The ternary always yields On
                            // because of the guard.
                            if (_vm.WifiSelected && WifiRadio.State == NSCellStateValue.Off)
                            {
                                WifiRadio.State = _vm.WifiSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                                WifiRadio.PerformClick(this);
                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.EthernetSelected):
                            msg += _vm.EthernetSelected.ToString();
                            // Same click-through pattern as WifiSelected, for the Ethernet radio.
                            if (_vm.EthernetSelected && EthernetRadio.State == NSCellStateValue.Off)
                            {
                                EthernetRadio.State = _vm.EthernetSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                                EthernetRadio.PerformClick(this);
                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.EnableContinueButton):
                            msg += _vm.EnableContinueButton.ToString();
                            // The only place the view model's flag reaches the wizard's right
                            // button.
                            Wizard.WizardRightButton.Enabled = _vm.EnableContinueButton;
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.ShowInternetError):
                            msg += _vm.ShowInternetError.ToString();
                            // The message is two resource strings separated by a blank line (two
                            // newlines). The single Continue button has id 1 and no callback, so
                            // pressing it just closes the alert.
                            if (_vm.ShowInternetError)
                            { 
                                string errorMessage = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ErrorInternetDesc) + ".Text");
                                errorMessage = errorMessage + System.Environment.NewLine + System.Environment.NewLine;
                                errorMessage += _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ErrorInternetDesc2) + ".Text");
                                AlertArguments alertA = new AlertArguments(AlertStyle.Error,
                                                                          _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ErrorInternetTitle) + ".Text"),
                                                                           errorMessage,
                                                                           null
                                                                          );
                                   alertA.AddButton(AlertButtonStyle.Primary,
                                      _resourceInstance.GetString("Continue.Content"),
                                      1,
                                      true, true, null);

                                await DisplayAlert(alertA);
                            }
                                break;
                        case nameof(OobeForceUsbToNetworkViewModel.ShowNetworkError):
                            msg += _vm.ShowNetworkError.ToString();
                            // Same layout as the internet error, plus a secondary button (id 2)
                            // whose callback opens the macOS Network settings pane; nothing here
                            // reports the chosen button back to the view model.
                            if (_vm.ShowNetworkError)
                            {
                                string errorNetworkMessage = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.SameNetworkDesc) + ".Text");
                                errorNetworkMessage = errorNetworkMessage + System.Environment.NewLine + System.Environment.NewLine;
                                errorNetworkMessage += _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.SameNetworkDesc2) + ".Text");
                                AlertArguments alertB = new AlertArguments(AlertStyle.Error,
                                                                          _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.SameNetworkHeader) + ".Text"),
                                                                          errorNetworkMessage,
                                                                          null
                                                                          );
                                alertB.AddButton(AlertButtonStyle.Primary,
                                      _resourceInstance.GetString("Continue.Content"),
                                      1, true, true, null);
                                alertB.AddButton(AlertButtonStyle.Secondary,
                                      _resourceInstance.GetString("OpenSettingsButton.Content"),
                                      2, true, false,
                                      (alert) =>
                                      {
                                          SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
                                      }
                                     );

                                await DisplayAlert(alertB);
                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.ShowCancelConfirmation):
                            msg += _vm.ShowCancelConfirmation.ToString();
                            // The wizard shows the confirmation, and its answer returns through
                            // HandleConfirmCancelClick.
                            if (_vm.ShowCancelConfirmation)
                            {
                                Wizard.DisplayCancelConfirmation(_vm);
                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.IsPrinterWifiOnly):
                            msg += _vm.IsPrinterWifiOnly.ToString();
                            // The body key is the enum name with a variant suffix, giving
                            // "ForceUsbToNetworkBody-wifiOnly.Text". Continue is enabled through
                            // the view model's property rather than the button, so the
                            // EnableContinueButton case above applies it if the view model raises
                            // the change.
                            if (_vm.IsPrinterWifiOnly)
                            {
                                BaseViewController._logHelper?.LogEnter("IsPrinterWifiOnly");

                                String bodyString = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkBody) + "-wifiOnly.Text") + "<br>";
                                bodyString += _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ContinueUsbOnlySearch) + ".Text");
                                ForceUseWebView.SetWebViewContent(bodyString, true, false, "HPSimplified-Light", 18, 1.7);

                                ForceNote.StringValue = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkNote) + ".Text");
                                ImageView.Image = NSImage.ImageNamed("WifiConnecting.png");
                                _vm.EnableContinueButton = true;

                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.IsPrinterEthernetOnly):
                            msg += _vm.IsPrinterEthernetOnly.ToString();
                            // Mirrors the Wi-Fi-only branch with the "-ethOnly" body, the Ethernet
                            // search prompt and the Ethernet image.
                            if (_vm.IsPrinterEthernetOnly)
                            {
                                BaseViewController._logHelper?.LogEnter("IsPrinterEthernetOnly");

                                String bodyString2 = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkBody) + "-ethOnly.Text") + "<br>";
                                bodyString2 += _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ContinueEthernetOnlySearch) + ".Text");
                                ForceUseWebView.SetWebViewContent(bodyString2, true, false, "HPSimplified-Light", 18, 1.7);

                                ForceNote.StringValue = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkNote) + ".Text");
                                ImageView.Image = NSImage.ImageNamed("ConnEthernet.png");
                                _vm.EnableContinueButton = true;

                            }
                            break;
                        case nameof(OobeForceUsbToNetworkViewModel.IsPrinterWifiAndEthernet):
                            msg += _vm.IsPrinterWifiAndEthernet.ToString();
                            // Restores the same body as ViewWillAppear and, unlike the
                            // single-connection cases, turns Continue off.
                            if (_vm.IsPrinterWifiAndEthernet)
                            {
                                BaseViewController._logHelper?.LogEnter("IsPrinterWifiAndEthernet");
                                
                                String bodyString3 = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkBody) + ".Text") + "<br>";
                                bodyString3 += _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkRadioSelect) + ".Text");
                                ForceUseWebView.SetWebViewContent(bodyString3, true, false, "HPSimplified-Light", 18, 1.7);

                                ForceNote.StringValue = _resourceInstance.GetString(nameof(ForceUsbToNetworkControlIds.ForceUsbToNetworkNote) + ".Text");
                                ImageView.Image = NSImage.ImageNamed("ConnEthernetWifi.png");
                                _vm.EnableContinueButton = false;

                            }
                            break;
                        // Any other property change leaves the page unchanged.
                        default:
                            msg += "unhandled";
                            break;
                    }
                }
            });
        }

        public override void HandleHomeButtonClick(Object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(Object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }

        /// <summary>
        /// Maps three dialog answers to view-model handlers; any other ConfirmCancelResponse value
        /// does nothing.
        /// </summary>
        public override void HandleConfirmCancelClick(Object sender, ConfirmCancelArgs args)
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

        /// <summary>
        /// Disposes each outlet's native wrapper and nulls the property; the null checks make a
        /// second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (EthernetRadio != null)
            {
                EthernetRadio.Dispose();
                EthernetRadio = null;
            }

            if (ForceNote != null)
            {
                ForceNote.Dispose();
                ForceNote = null;
            }

            if (ForceUsbTitle != null)
            {
                ForceUsbTitle.Dispose();
                ForceUsbTitle = null;
            }

            if (ForceUseWebView != null)
            {
                ForceUseWebView.Dispose();
                ForceUseWebView = null;
            }

            if (ImageView != null)
            {
                ImageView.Dispose();
                ImageView = null;
            }

            if (spinner != null)
            {
                spinner.Dispose();
                spinner = null;
            }

            if (WifiRadio != null)
            {
                WifiRadio.Dispose();
                WifiRadio = null;
            }
        }

    }
}
