/*
 * Runs one step of a setup wizard where the user picks how a printer connects: Wi-Fi, Ethernet,
 * Ethernet only or USB. ViewDidLoad fills the labels from resource strings, hides the three option
 * cards and wires each radio button to set selection flags on the view model and call its
 * RadioButtonHandler. While the view is on screen, VM_PropertyChanged receives the view model's
 * changes and applies them on the main thread as radio states, card visibility, the title or
 * alerts. Wizard button clicks and cancel-dialog answers go straight to view model handlers. The
 * view model and the session id are static, so all instances share them.
 */
using AppKit;
using System;
using System.ComponentModel;
using CoreGraphics;
using Foundation;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs.Abstractions;
using StandardStyles;
using Gotham_CustomControls;
using Gotham_Common;
using Gotham_Mac;

namespace Oobe.UsbSetupOfWifi
{
	/// <summary>
	/// Exposes the class to the Objective-C runtime under this name, so a storyboard or nib can
	/// create it by that name.
	/// </summary>
	[Register("USBToWifiRecommendViewController")]
	public class USBToWifiRecommendViewController : OobeViewController
	{
		/// <summary>
		/// All three constructors end in Initialize, so the shared view model exists before
		/// ViewDidLoad, whichever way the controller is built.
		/// </summary>
		public USBToWifiRecommendViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		/// <summary>
		/// Used when the controller is unarchived from a storyboard or nib.
		/// </summary>
		[Export ("initWithCoder:")]
		public USBToWifiRecommendViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public USBToWifiRecommendViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		/// <summary>
		/// Creates the view model only while the static field is null, so a later instance reuses
		/// the first one's view model, with its selection state and the services it was given then.
		/// </summary>
		private void Initialize ()
		{
			if (_vm == null) {
				_vm = new OobeUSBToWifiRecommendViewModel (_deviceManager, _logHelper);
			}
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			Wizard.CurrentOobeVm = _vm;

			// Probes one known key. A null result is treated as a sign that the string resources
			// did not load, but only a console line is written and the assignments below still
			// run.
			if (_resourceInstance.GetString ("PrinterConnectionTitle.Text") == null) {
				Console.WriteLine (
					"!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
			}

			USBToWifiRecommendText.StringValue = _resourceInstance.GetString("UsbToNetworkSubhead.Text");
			// The chained assignments give the Ethernet-only card and the USB-to-network card the
			// same body and first four bullets from one lookup each.
			EthOnlyBodyTxt.StringValue = UsbtoNetworkBodyTxt.StringValue = _resourceInstance.GetString ("UsbToNetworkBody.Text");
			EthOnlybullet1.StringValue = UsbToNetworkBullet1.StringValue = _resourceInstance.GetString ("UsbToNetworkBullet1.Text");
			EthOnlybullet2.StringValue = UsbToNetworkBullet2.StringValue = _resourceInstance.GetString ("UsbToNetworkBullet2.Text");
			EthOnlybullet3.StringValue = UsbToNetworkBullet3.StringValue = _resourceInstance.GetString ("UsbToNetworkBullet3.Text");
			EthOnlybullet4.StringValue = UsbToNetworkBullet4.StringValue = _resourceInstance.GetString ("UsbToNetworkBullet4.Text");
			WifiRadioBtn.Title = _resourceInstance.GetString ("UsbToNetworkRadio-wifi.Content");
			EthernetRadioBtn.Title = _resourceInstance.GetString ("UsbToNetworkRadio-eth.Content");
			USBRadioBtn.Title = _resourceInstance.GetString ("UsbToNetworkRadio-usb.Content");
			// The Ethernet-only radio reuses the Ethernet radio's label.
			EthernetOnlyRadio.Title = _resourceInstance.GetString ("UsbToNetworkRadio-eth.Content");
			USBBulletTxt1.StringValue = _resourceInstance.GetString ("UsbToNetworkBullet5.Text");
			USBBulletTxt2.StringValue = _resourceInstance.GetString ("UsbToNetworkBullet6.Text");
			EthernetBulletTxt.StringValue = _resourceInstance.GetString ("UsbToNetworkBulletEth.Text");

			Wizard.RightButtonText = _resourceInstance.GetString ("Continue.Content");

			// The cards stay hidden until the view model reports ShowWifi,
			// IsPrinterWifiAndEthernet or IsPrinterEthernetOnly as true.
			WifiCard.Hidden = true;
			EthernetCard.Hidden = true;
			EthernetOnlyCard.Hidden = true;

			// Each button sets its own flag and clears others before RadioButtonHandler runs. The
			// cleared sets differ: Wi-Fi and Ethernet leave ShowEthernet as it is, Ethernet-only
			// leaves EthernetSelected as it is, and only USB clears ShowEthernet.
			WifiRadioBtn.Activated += (object sender, EventArgs arg) => {
				_vm.WifiSelected = true;
				_vm.EthernetSelected = false;
				_vm.UsbSelected = false;
				_vm.RadioButtonHandler ();
			};
			EthernetOnlyRadio.Activated += (object sender, EventArgs arg) => {
				_vm.ShowEthernet = true;
				_vm.WifiSelected = false;
				_vm.UsbSelected = false;
				_vm.RadioButtonHandler ();
			};
			EthernetRadioBtn.Activated += (object sender, EventArgs arg) => {
				_vm.EthernetSelected = true;
				_vm.WifiSelected = false;
				_vm.UsbSelected = false;
				_vm.RadioButtonHandler ();
			};
			USBRadioBtn.Activated += (object sender, EventArgs arg) => {
				_vm.UsbSelected = true;
				_vm.WifiSelected = false;
				_vm.EthernetSelected = false;
                _vm.ShowEthernet = false;
				_vm.RadioButtonHandler ();
			};

			// Falls back to a resource title when the view model has none yet. A later Title
			// change still updates the label through VM_PropertyChanged.
			if (_vm.Title != null) {
				USBToWifiRecommendTitle.StringValue = _vm.Title;
			} else {
				USBToWifiRecommendTitle.StringValue = _resourceInstance.GetString ("UsbToNetworkTitle-ethOnly/Text");
			}
		}

		/// <summary>
		/// Static: the wizard session for which FirstTimeInit last ran. Because it is shared, a new
		/// controller created in the same session skips FirstTimeInit.
		/// </summary>
		private static Guid _currentSession;

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			// FirstTimeInit gets the wizard's command args only when the session id differs from
			// the stored one. Coming back to this step in the same session keeps the view model's
			// earlier state.
			if (!Wizard.OobeSession.Equals (_currentSession)) {
				_currentSession = Wizard.OobeSession;

				var e = Wizard.OobeCommandArgs;
				_vm.FirstTimeInit (e);
			}
			// Subscribed here and removed in ViewWillDisappear, so the handler only receives
			// changes while the view is showing.
			_vm.PropertyChanged += VM_PropertyChanged;
		}

		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();

			// _appeared belongs to each instance, so the view model's Initialize is tried only on
			// this controller's first appearance. If the last window state was Did_Miniaturize,
			// the call is skipped and, with _appeared already set, it is not retried.
			if (!_appeared) {
				_appeared = true;
				if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize) {
					_vm.Initialize ();
				}
			}
		}

		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear ();
			_vm.PropertyChanged -= VM_PropertyChanged;
		}

		/// <summary>
		/// The property name is read before dispatch. The async lambda lets the alert cases await
		/// DisplayAlert on the main thread, where the AppKit controls are updated.
		/// </summary>
		void VM_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			var prop = e.PropertyName;

			string msg = $"Property {prop} : ";
			_logHelper.LogInfo (() => {
				return "VM_PropertyChanged:" + msg;
			});

			InvokeOnMainThread (async () => {
				switch (prop) {
				// Only a true value opens the dialog. A false value changes nothing here.
				case nameof (_vm.ShowCancelConfirmation):
					msg += _vm.ShowCancelConfirmation.ToString ();
					if (_vm.ShowCancelConfirmation) {
						Wizard.DisplayCancelConfirmation(_vm);
					}
					break;
				case nameof (_vm.ShowInternetError):
					msg += _vm.ShowInternetError.ToString ();
					if (_vm.ShowInternetError) {
						var inetBody = _resourceInstance.GetString ("ErrorInternetDesc.Text");
						// The alert body is two resource strings separated by one blank line.
						inetBody = inetBody + Environment.NewLine + Environment.NewLine;
						inetBody += _resourceInstance.GetString ("ErrorInternetDesc2.Text");

						var args = new AlertArguments (AlertStyle.Error, _resourceInstance.GetString ("ErrorInternetTitle.Text"),
									inetBody);
						args.AddButton (AlertButtonStyle.Primary, _resourceInstance.GetString ("Continue.Content"), 1, enable:true, shouldDismiss:true);
						await DisplayAlert (args);
					}
					break;
				case nameof (_vm.ShowNetworkError):
					msg += _vm.ShowNetworkError.ToString ();
					if (_vm.ShowNetworkError) {
						var sameInetBody = _resourceInstance.GetString ("SameNetworkDesc.Text");
						sameInetBody = sameInetBody + Environment.NewLine + Environment.NewLine;
						sameInetBody += _resourceInstance.GetString ("SameNetworkDesc2.Text");

						var args = new AlertArguments (AlertStyle.Error, _resourceInstance.GetString ("SameNetworkHeader.Text"),
									sameInetBody);
						args.AddButton (AlertButtonStyle.Primary, _resourceInstance.GetString ("Continue.Content"), 1, enable:true, shouldDismiss:true);
						// The second button, id 2, opens the Network pane of System Preferences
						// through its callback.
						args.AddButton (AlertButtonStyle.Secondary, _resourceInstance.GetString ("OpenSettingsButton.Content"), 2, 
							true, false, 
							(alert) => {
								SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane (SysPrefsAppUtils.SysPrefsPanes.Network);
							});
						await DisplayAlert(args);
					}
					break;
				case nameof (_vm.Title):
					USBToWifiRecommendTitle.StringValue = _vm.Title;
					break;
				case nameof (_vm.WifiSelected):
					// The boolean maps to a cell state of 1 for on and 0 for off. IsWifiSelection
					// is set true on any WifiSelected change, including a change to false.
					WifiRadioBtn.State = (NSCellStateValue)(_vm.WifiSelected ? 1 : 0);
					_vm.IsWifiSelection = true;
					break;
				case nameof (_vm.EthernetSelected):
					EthernetRadioBtn.State = (NSCellStateValue)(_vm.EthernetSelected ? 1 : 0);
					_vm.IsEthernetSelection = true;
					break;
				case nameof (_vm.UsbSelected):
					USBRadioBtn.State = (NSCellStateValue)(_vm.UsbSelected ? 1 : 0);
					break;
				case nameof (_vm.ShowWifi):
					// Each card's visibility follows its flag inversely: a true flag shows the
					// card.
					WifiCard.Hidden = !_vm.ShowWifi;
					break;
				case nameof (_vm.IsPrinterWifiAndEthernet):
					EthernetCard.Hidden = !_vm.IsPrinterWifiAndEthernet;
					break;
				case nameof (_vm.IsPrinterEthernetOnly):
					EthernetOnlyCard.Hidden = !_vm.IsPrinterEthernetOnly;
					break;
				// ShowEthernet drives the Ethernet-only radio, and it also marks
				// IsEthernetSelection, as EthernetSelected does.
				case nameof (_vm.ShowEthernet):
					EthernetOnlyRadio.State = (NSCellStateValue)(_vm.ShowEthernet ? 1 : 0);
					_vm.IsEthernetSelection = true;
					break;
				

				// Other property names change nothing on screen.
				default:
					msg += "unhandled";
					break;
				}
			});
		}
		/// <summary>
		/// The home, middle and right wizard buttons map to the cancel, not-now and continue
		/// handlers. The right button's text was set to the Continue string in ViewDidLoad.
		/// </summary>
		public override void HandleHomeButtonClick (object sender, EventArgs args)
		{
			_vm.CancelButtonHandler ();
		}

		public override void HandleMiddleButtonClick (object sender, EventArgs args)
		{
			_vm.NotNowButtonHandler ();
		}

		public override void HandleRightButtonClick (object sender, EventArgs args)
		{
			_vm.ContinueButtonHandler ();
		}

		/// <summary>
		/// Maps the three known dialog answers to view model handlers. Any other value is ignored.
		/// </summary>
		public override void HandleConfirmCancelClick (object sender, ConfirmCancelArgs args)
		{
			if (args.Value == ConfirmCancelResponse.Ok) {
				_vm.CancelConfirmedHandler ();
			} else if (args.Value == ConfirmCancelResponse.Install) {
				_vm.ManualInstallHandler ();
			} else if (args.Value == ConfirmCancelResponse.Cancel) {
				_vm.HideCancelDialog ();
			}
		}


		/// <summary>
		/// Static, so every instance of this controller shares one view model. See Initialize.
		/// </summary>
		private static OobeUSBToWifiRecommendViewModel _vm;
		/// <summary>
		/// Set on first ViewDidAppear so that view model initialization is attempted once per
		/// instance.
		/// </summary>
		private bool _appeared = false;
		/// <summary>
		/// Outlets are filled by the designer when the view loads. They are null before that.
		/// </summary>
		[Outlet]
		StandardStyles.BodyText EthernetBulletTxt { get; set; }

		[Outlet]
		AppKit.NSView EthernetCard { get; set; }

		[Outlet]
		AppKit.NSView EthernetOnlyCard { get; set; }

		[Outlet]
		AppKit.NSButton EthernetOnlyRadio { get; set; }

		[Outlet]
		AppKit.NSButton EthernetRadioBtn { get; set; }

		[Outlet]
		StandardStyles.BodyText EthOnlyBodyTxt { get; set; }

		[Outlet]
		StandardStyles.BodyText EthOnlybullet1 { get; set; }

		[Outlet]
		StandardStyles.BodyText EthOnlybullet2 { get; set; }

		[Outlet]
		StandardStyles.BodyText EthOnlybullet3 { get; set; }

		[Outlet]
		StandardStyles.BodyText EthOnlybullet4 { get; set; }

		[Outlet]
		StandardStyles.BodyText USBBulletTxt1 { get; set; }

		[Outlet]
		StandardStyles.BodyText USBBulletTxt2 { get; set; }

		[Outlet]
		AppKit.NSButton USBRadioBtn { get; set; }

		[Outlet]
		StandardStyles.BodyText UsbtoNetworkBodyTxt { get; set; }

		[Outlet]
		StandardStyles.BodyText UsbToNetworkBullet1 { get; set; }

		[Outlet]
		StandardStyles.BodyText UsbToNetworkBullet2 { get; set; }

		[Outlet]
		StandardStyles.BodyText UsbToNetworkBullet3 { get; set; }

		[Outlet]
		StandardStyles.BodyText UsbToNetworkBullet4 { get; set; }

		[Outlet]
		StandardStyles.BodyText USBToWifiRecommendText { get; set; }

		[Outlet]
		StandardStyles.TitleText USBToWifiRecommendTitle { get; set; }

		[Outlet]
		AppKit.NSView WifiCard { get; set; }

		[Outlet]
		AppKit.NSButton WifiRadioBtn { get; set; }

		[Outlet]
		AppKit.NSTextField YouCan1 { get; set; }

		[Outlet]
		AppKit.NSTextField YouCan2 { get; set; }

		/// <summary>
		/// Disposes each outlet and clears the reference. The null checks let it skip unconnected
		/// outlets and run again safely.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (EthOnlybullet4 != null) {
				EthOnlybullet4.Dispose ();
				EthOnlybullet4 = null;
			}

			if (EthOnlybullet3 != null) {
				EthOnlybullet3.Dispose ();
				EthOnlybullet3 = null;
			}

			if (EthOnlybullet2 != null) {
				EthOnlybullet2.Dispose ();
				EthOnlybullet2 = null;
			}

			if (EthOnlyBodyTxt != null) {
				EthOnlyBodyTxt.Dispose ();
				EthOnlyBodyTxt = null;
			}

			if (EthOnlybullet1 != null) {
				EthOnlybullet1.Dispose ();
				EthOnlybullet1 = null;
			}

			if (EthernetOnlyRadio != null) {
				EthernetOnlyRadio.Dispose ();
				EthernetOnlyRadio = null;
			}

			if (EthernetOnlyCard != null) {
				EthernetOnlyCard.Dispose ();
				EthernetOnlyCard = null;
			}

			if (EthernetBulletTxt != null) {
				EthernetBulletTxt.Dispose ();
				EthernetBulletTxt = null;
			}

			if (EthernetCard != null) {
				EthernetCard.Dispose ();
				EthernetCard = null;
			}

			if (EthernetRadioBtn != null) {
				EthernetRadioBtn.Dispose ();
				EthernetRadioBtn = null;
			}

			if (USBBulletTxt1 != null) {
				USBBulletTxt1.Dispose ();
				USBBulletTxt1 = null;
			}

			if (USBBulletTxt2 != null) {
				USBBulletTxt2.Dispose ();
				USBBulletTxt2 = null;
			}

			if (USBRadioBtn != null) {
				USBRadioBtn.Dispose ();
				USBRadioBtn = null;
			}

			if (UsbtoNetworkBodyTxt != null) {
				UsbtoNetworkBodyTxt.Dispose ();
				UsbtoNetworkBodyTxt = null;
			}

			if (UsbToNetworkBullet1 != null) {
				UsbToNetworkBullet1.Dispose ();
				UsbToNetworkBullet1 = null;
			}

			if (UsbToNetworkBullet2 != null) {
				UsbToNetworkBullet2.Dispose ();
				UsbToNetworkBullet2 = null;
			}

			if (UsbToNetworkBullet3 != null) {
				UsbToNetworkBullet3.Dispose ();
				UsbToNetworkBullet3 = null;
			}

			if (UsbToNetworkBullet4 != null) {
				UsbToNetworkBullet4.Dispose ();
				UsbToNetworkBullet4 = null;
			}

			if (USBToWifiRecommendText != null) {
				USBToWifiRecommendText.Dispose ();
				USBToWifiRecommendText = null;
			}

			if (USBToWifiRecommendTitle != null) {
				USBToWifiRecommendTitle.Dispose ();
				USBToWifiRecommendTitle = null;
			}

			if (WifiCard != null) {
				WifiCard.Dispose ();
				WifiCard = null;
			}

			if (WifiRadioBtn != null) {
				WifiRadioBtn.Dispose ();
				WifiRadioBtn = null;
			}

			if (YouCan1 != null) {
				YouCan1.Dispose ();
				YouCan1 = null;
			}

			if (YouCan2 != null) {
				YouCan2.Dispose ();
				YouCan2 = null;
			}
		}
	}
}
