/*
 * Drives one macOS setup-wizard page that asks whether a printer should move from USB to Wi-Fi or
 * Ethernet, binding AppKit outlets to a view model kept in a static field that every instance
 * shares. Construction creates that view model once. ViewWillAppear fills the texts, wires the
 * radios and, when the wizard session has changed, runs FirstTimeInit before handing the view
 * model to the wizard; ViewDidAppear then starts it. From then on the view model drives the page
 * through PropertyChanged, which is subscribed while the view is shown and dropped when it
 * disappears. Wizard button clicks and the cancel dialog's answer are forwarded to view model
 * handlers.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using HPResourceInstance.Abstractions;
using Oobe;
using StandardStyles;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.DataCollection;

namespace Oobe.UsbSetupOfWifi
{
	/// <summary>
	/// The Register name exposes the class to the Objective-C runtime, so a nib or storyboard can
	/// create it by that name.
	/// </summary>
	[Register("ForceUsbToNetworkViewController")]
	public class ForceUsbToNetworkViewController : OobeViewController
    {
		#region Object Members

		#region Static Fields

        /// <summary>
        /// Session last seen by any instance, starting as Guid.Empty; a different wizard session
        /// value triggers FirstTimeInit, and later appearances within the same session skip it.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Static, so every instance of this controller uses one view model, and whatever state it
        /// holds carries over between appearances and instances.
        /// </summary>
        private static OobeForceUsbToNetworkViewModel _vm;

		#endregion


		#region Instance Fields

		#pragma warning disable 169

		/// <summary>
		/// Per-instance flag set in ViewDidAppear; because ViewWillAppear runs before it, the page
		/// setup in ViewWillAppear happens on this instance's first appearance only.
		/// </summary>
		private bool _appeared;

		#pragma warning restore 169

		#endregion

		#endregion


		#region Constructors

        /// <summary>
        /// Used by the runtime when it wraps an existing native object.
        /// </summary>
        public ForceUsbToNetworkViewController( IntPtr handle ) : base( handle ) 
        {
            Initialize();
        }

        /// <summary>
        /// Called when the controller is loaded from an archived nib or storyboard.
        /// </summary>
        [Export("initWithCoder:")]
        public ForceUsbToNetworkViewController( NSCoder coder ) : base( coder ) 
        {
            Initialize();
        }

        /// <summary>
        /// Creates the controller in code, passing "NSView" and the main bundle to the base
        /// constructor.
        /// </summary>
        public ForceUsbToNetworkViewController() : base( "NSView", NSBundle.MainBundle ) 
        {
            Initialize();
        }

        /// <summary>
        /// Every constructor ends here, and only the first one to run builds the view model, using
        /// the device manager and log helper from BaseViewController.
        /// </summary>
        private void Initialize() { 
            if ( null == _vm ) {
                _vm = new OobeForceUsbToNetworkViewModel( BaseViewController._deviceManager, BaseViewController._logHelper );
            }
        }


		#endregion


		#region Methods

		#region Protected Methods

		public override void ViewDidLoad() {
			base.ViewDidLoad();
		}

		/// <summary>
		/// Page setup runs only while _appeared is false, but the PropertyChanged subscription at
		/// the end runs on every appearance and pairs with the removal in ViewWillDisappear, so the
		/// handler is attached only while the page is shown.
		/// </summary>
		public override void ViewWillAppear() {
			base.ViewWillAppear();

            var logHelper = BaseViewController._logHelper;
            logHelper?.LogEnter( "ForceUSBToNetwork" );
			if ( !_appeared ) {
                string title = _resourceInstance.GetString("ForceUsbToNetworkTitle.Text");
                this.ForceUsbTitle.StringValue = title;

                this.spinner.Hidden = false;
				this.spinner.StartAnimation( this );

                // FirstTimeInit runs once per wizard session with that session's command
                // arguments, even when a new controller instance is created within the same
                // session.
                if (!Wizard.OobeSession.Equals(_currentSession))
                {
                    _currentSession = Wizard.OobeSession;
                    var cmdArgs = Wizard.OobeCommandArgs;
                   _vm.FirstTimeInit(cmdArgs);
                }

                // Hands the shared view model to the wizard as the current page's view model.
                Wizard.CurrentOobeVm = _vm;

                // The body is HTML for the web view, so "<br>" puts the two resource strings on
                // separate lines.
                string body = _resourceInstance.GetString("ForceUsbToNetworkBody.Text") + "<br>";
                body += _resourceInstance.GetString("ForceUsbToNetworkRadioSelect.Text");

                ForceUseWebView.SetWebViewContent(body, true, false, "HPSimplified-Light", 18, 1.7);

                ForceNote.StringValue = _resourceInstance.GetString("ForceUsbToNetworkNote.Text");
                // The note and both radios take their size from WifiRadio's current point size, so
                // all three keep one size while switching to the named font.
                ForceNote.Font = NSFont.FromFontName("HPSimplified-Regular", WifiRadio.Font.PointSize);

                WifiRadio.Title = _resourceInstance.GetString("ForceUsbToNetworkRadioWifi.Content");
                WifiRadio.Font = NSFont.FromFontName("HPSimplified-Regular", WifiRadio.Font.PointSize);

                // Each click makes the choice exclusive in the view model (Wi-Fi true, Ethernet
                // false) before RadioButtonHandler acts on it; these handlers sit inside the
                // first-appearance block, so they are attached once per instance.
                WifiRadio.Activated += (sender, arg) =>
                {
                    _vm.WifiSelected = true;
                    _vm.EthernetSelected = false;
                    _vm.RadioButtonHandler();
                };

                EthernetRadio.Title = _resourceInstance.GetString("ForceUsbToNetworkRadioEthernet.Content");
                EthernetRadio.Font = NSFont.FromFontName("HPSimplified-Regular", WifiRadio.Font.PointSize);

                EthernetRadio.Activated += (sender, arg) =>
                {
                    _vm.EthernetSelected = true;
                    _vm.WifiSelected = false;
                    _vm.RadioButtonHandler();
                };

                // Continue stays disabled until the EnableContinueButton case below changes it.
                Wizard.WizardRightButton.Enabled = false;

				spinner.Hidden = true;

				// Clears both choices in the view model; this runs before the PropertyChanged
				// subscription below, so these changes do not reach this controller's
				// VM_PropertyChanged on the first appearance.
				_vm.WifiSelected = false;
				_vm.EthernetSelected = false;
				_vm.RadioButtonHandler();
			}
			(_vm as INotifyPropertyChanged).PropertyChanged += VM_PropertyChanged;
		}

		/// <summary>
		/// Starts the view model once the page is on screen. The start is skipped when the window
		/// was last miniaturized, and because _appeared is set first, this instance does not try
		/// the start again.
		/// </summary>
		public override void ViewDidAppear() {
			base.ViewDidAppear();

			if ( !_appeared ) {
				_appeared = true;
				if(LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
					_vm.Initialize();
			}
		}

		public override void ViewWillDisappear() {
			base.ViewWillDisappear();

			(_vm as INotifyPropertyChanged).PropertyChanged -= VM_PropertyChanged;
		}

		#endregion


		#region Private Methods

		// Event handlers
		private void VM_PropertyChanged( object sender, PropertyChangedEventArgs e) {
			// Changes may be raised on any thread, so the property name is captured here and the
			// switch runs on the main thread, where outlets may be changed; names not listed fall
			// to default and change nothing on screen.
			string prop = e.PropertyName;
			string msg = $"Property {prop} : ";

			InvokeOnMainThread( async () => {

				switch ( prop ) {
				// ShowWifi and ShowEthernet each toggle only their own radio, and both refresh the
				// title from the view model.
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

				case nameof(OobeForceUsbToNetworkViewModel.ShowRadioButtons):
					msg += _vm.ShowRadioButtons.ToString();
					// Only hiding is handled here; a true ShowRadioButtons leaves each radio's
					// visibility to the ShowWifi and ShowEthernet cases.
					if ( !_vm.ShowRadioButtons ) {
						WifiRadio.Hidden = true;
					    EthernetRadio.Hidden = true;
                        ForceUsbTitle.StringValue = _vm.Title;
                    }
					break;

				case nameof(OobeForceUsbToNetworkViewModel.WifiSelected):
					msg += _vm.WifiSelected.ToString();
					// Carries a selection made in the view model over to the radio. The radio is
					// turned on, and PerformClick fires its Activated handler, which writes the
					// exclusive choice back and calls RadioButtonHandler; radios that are already
					// on are skipped by the Off check.
					if ( _vm.WifiSelected && WifiRadio.State == NSCellStateValue.Off ) {
						WifiRadio.State = _vm.WifiSelected ? NSCellStateValue.On : NSCellStateValue.Off;
						WifiRadio.PerformClick( this );
					}
					break;

				case nameof(OobeForceUsbToNetworkViewModel.EthernetSelected):
					msg += _vm.EthernetSelected.ToString();
					// Same carry-over as for WifiSelected, applied to the Ethernet radio.
					if ( _vm.EthernetSelected && EthernetRadio.State == NSCellStateValue.Off ) {
                        EthernetRadio.State = _vm.EthernetSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                        EthernetRadio.PerformClick( this );
					}
					break;

                case nameof(OobeForceUsbToNetworkViewModel.EnableContinueButton):
                    msg += $"{_vm.EnableContinueButton}";
                    // The wizard's Continue button follows the view model here; the only other
                    // write is the disable during the first-appearance setup.
                    Wizard.WizardRightButton.Enabled = _vm.EnableContinueButton;
                    break;

                case nameof(OobeForceUsbToNetworkViewModel.ShowInternetError):
                    msg += _vm.ShowInternetError;
                    // Shows an error alert with a single Continue button (id 1); the await holds
                    // this callback until the alert returns, and the result is not read.
                    if ( _vm.ShowInternetError ) {
                        string bodyText = _resourceInstance.GetString("ErrorInternetDesc.Text");
                        bodyText += $"{Environment.NewLine}{Environment.NewLine}";
                        bodyText += _resourceInstance.GetString("ErrorInternetDesc2.Text");

                        AlertArguments alertArgtemp = new AlertArguments(
                            AlertStyle.Error,
                            _resourceInstance.GetString("ErrorInternetTitle.Text"),
                            bodyText);

                         alertArgtemp.AddButton(
                                    AlertButtonStyle.Primary,
                                    _resourceInstance.GetString("Continue.Content"),
                                    1,
                                    true,
                                    true,
                                    null);

                        await DisplayAlert(alertArgtemp);
                    }
                    break;


                case nameof(OobeForceUsbToNetworkViewModel.ShowNetworkError):
                    msg += _vm.ShowNetworkError;
                    // Same kind of alert as the internet error, plus a secondary button (id 2)
                    // whose callback opens the Network pane of System Preferences.
                    if ( _vm.ShowNetworkError ) {
                        string bodyText = _resourceInstance.GetString("SameNetworkDesc.Text");
                        bodyText += $"{Environment.NewLine}{Environment.NewLine}";
                        bodyText += _resourceInstance.GetString("SameNetworkDesc2.Text");
                        AlertArguments alertArgtemp = new AlertArguments(
                            AlertStyle.Error,
                            _resourceInstance.GetString("SameNetworkHeader.Text"),
                            bodyText);

                        alertArgtemp.AddButton(
                                        AlertButtonStyle.Primary,
                                        _resourceInstance.GetString("Continue.Content"),
                                        1,
                                        true,
                                        true,
                                        null);

                        alertArgtemp.AddButton(
                            AlertButtonStyle.Secondary,
                            _resourceInstance.GetString("OpenSettingsButton.Content"),
                            2,
                            true,
                            false,
                            (alert) => SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network));

                        await DisplayAlert(alertArgtemp);
                    }
                    break;

                case nameof(OobeForceUsbToNetworkViewModel.ShowCancelConfirmation):
				    msg += _vm.ShowCancelConfirmation;
                    // The wizard shows its cancel dialog, and the user's answer comes back through
                    // HandleConfirmCancelClick.
                    if(_vm.ShowCancelConfirmation)
                        Wizard.DisplayCancelConfirmation(_vm);

                    break;

                case nameof(OobeForceUsbToNetworkViewModel.IsPrinterWifiOnly):
                    msg += $"{_vm.IsPrinterWifiOnly}";
                    // A Wi-Fi-only printer gets its own body text and image, and Continue is
                    // enabled through the view model without any radio selection.
                    if (_vm.IsPrinterWifiOnly)
                    {
                        BaseViewController._logHelper?.LogEnter( nameof(OobeForceUsbToNetworkViewModel.IsPrinterWifiOnly) );

                        string body = _resourceInstance.GetString("ForceUsbToNetworkBody-wifiOnly.Text") + "<br>";
                        body += _resourceInstance.GetString("ContinueUsbOnlySearch.Text");

                        ForceUseWebView.SetWebViewContent(body, true, false, "HPSimplified-Light", 18, 1.7);

                        ForceNote.StringValue = _resourceInstance.GetString("ForceUsbToNetworkNote.Text");

                        ImageView.Image = NSImage.ImageNamed("WifiConnecting.png");

                        _vm.EnableContinueButton = true;
                    }
                    break;

                case nameof(OobeForceUsbToNetworkViewModel.IsPrinterEthernetOnly):
                    msg += $"{_vm.IsPrinterEthernetOnly}";
                    // Same as the Wi-Fi-only case, using the Ethernet texts and image.
                    if (_vm.IsPrinterEthernetOnly)
                    {
                        BaseViewController._logHelper?.LogEnter( nameof(OobeForceUsbToNetworkViewModel.IsPrinterEthernetOnly) );

                        string body = _resourceInstance.GetString("ForceUsbToNetworkBody-ethOnly.Text") + "<br>";
                        body += _resourceInstance.GetString("ContinueEthernetOnlySearch.Text");

                        ForceUseWebView.SetWebViewContent(body, true, false, "HPSimplified-Light", 18, 1.7);

                        ForceNote.StringValue = _resourceInstance.GetString("ForceUsbToNetworkNote.Text");

                        ImageView.Image = NSImage.ImageNamed("ConnEthernet.png");

                        _vm.EnableContinueButton = true;
                    }
                    break;

                case nameof(OobeForceUsbToNetworkViewModel.IsPrinterWifiAndEthernet):
                    msg += $"{_vm.IsPrinterWifiAndEthernet}";
                    // A printer with both links restores the default body text and gets the
                    // combined image, and Continue is disabled through the view model.
                    if (_vm.IsPrinterWifiAndEthernet)
                    {
                        BaseViewController._logHelper?.LogEnter( nameof(OobeForceUsbToNetworkViewModel.IsPrinterWifiAndEthernet) );

                        string body = _resourceInstance.GetString("ForceUsbToNetworkBody.Text") + "<br>";
                        body += _resourceInstance.GetString("ForceUsbToNetworkRadioSelect.Text");
                        
                        ForceUseWebView.SetWebViewContent(body, true, false, "HPSimplified-Light", 18, 1.7);

                        ForceNote.StringValue = _resourceInstance.GetString("ForceUsbToNetworkNote.Text");

                        ImageView.Image = NSImage.ImageNamed("ConnEthernetWifi.png");

                        _vm.EnableContinueButton = false;
                    }
                    break;

                default:
					msg += "unhandled";
					break;
				}
			});
		}

        /// <summary>
        /// The Home button asks the view model to start cancelling.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// The wizard's right button moves on through the view model.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }

        /// <summary>
        /// Maps the cancel dialog's answer to a view model handler; any other response value is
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
            else if (args.Value == ConfirmCancelResponse.None)
            {
                _vm.HideCancelDialog();
            }
        }
		#endregion

		#endregion


		#region Outlets

        [Outlet]
        private NSButton EthernetRadio { get; set; }

        [Outlet]
        private NSTextField ForceNote { get; set; }

        [Outlet]
        private TitleText ForceUsbTitle { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ForceUseWebView { get; set; }

        [Outlet]
        private NSImageView ImageView { get; set; }

        [Outlet]
        private NSProgressIndicator spinner { get; set; }

        [Outlet]
        private NSButton WifiRadio { get; set; }

        /// <summary>
        /// Disposes each designer outlet that is set and clears its property; the null checks let
        /// the method run again without disposing anything twice.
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

		#endregion
	}
}
