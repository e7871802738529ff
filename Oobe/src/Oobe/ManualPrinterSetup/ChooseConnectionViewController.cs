/*
 * Shows a setup step where the user picks Wi‑Fi, Ethernet or USB, storing the choice in one view
 * model held in a static field and shared by every instance of this controller. The first
 * constructor call builds the view model, ViewDidLoad makes it the wizard's current one,
 * ViewWillAppear gives it the wizard's command arguments once per wizard session, and
 * ViewDidAppear initializes it on first appearance. Radio clicks and wizard button clicks are
 * passed to it. Its PropertyChanged events drive the wizard's right button, a help alert and the
 * cancel confirmation while the view is on screen.
 */
using System;
using System.ComponentModel;

using Foundation;
using AppKit;

using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using Gotham_CustomControls;
using ActionCenterResources.OSX;
using Gotham.CustomControls;
using Gotham_Mac;
using DryIoc;

namespace Oobe.ManualPrinterSetup
{
	[Register ("ChooseConnectionViewController")]
	public class ChooseConnectionViewController : OobeViewController
	{
		#region Variables

		/// <summary>
		/// Session whose arguments the shared view model last received; it is static, so a new
		/// controller in the same session does not repeat FirstTimeInit.
		/// </summary>
		static Guid _currentSession;
		private static OobeChooseConnectionViewModel _vm;

		/// <summary>
		/// Kept per instance, so each new controller runs the view model's Initialize on its own
		/// first appearance.
		/// </summary>
		bool _appeared;

		#endregion

		#region Constructors

		public ChooseConnectionViewController (IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export ("initWithCoder:")]
		public ChooseConnectionViewController (NSCoder coder) : base(coder)
		{
			Initialize();
		}

		public ChooseConnectionViewController() : base ("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		void Initialize()
		{
			// Only the first construction creates the view model. Later instances reuse it along
			// with its state, so the services it holds come from that first instance.
			if (_vm == null)
			{
				_vm = new OobeChooseConnectionViewModel(_deviceManager, _logHelper);
			}
		}

		#endregion

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			Wizard.CurrentOobeVm = _vm;

			HowtoConnectTitleText.StringValue = _resourceInstance.GetString("ChooseConnectionHeader_v2.Text");

			ChooseConnectionDesc.StringValue = _resourceInstance.GetString("ChooseConnectionHeader.Text");

			WirelessNetworkRadio.Title = _resourceInstance.GetString("ChooseConnectionRadioWifi.Content");
			WirelessText.StringValue = _resourceInstance.GetString("ChooseConnectionWifiDesc.Text");

			EthernetCableRadio.Title = _resourceInstance.GetString("ChooseConnectionRadioEthernet.Content");
			EthernetText.StringValue = _resourceInstance.GetString("ChooseConnectionEthernetDesc.Text");

			UsbCableRadio.Title = _resourceInstance.GetString("ChooseConnectionRadioUsb.Content");
			UsbText.StringValue = _resourceInstance.GetString("ChooseConnectionUsbDesc.Text");

			// All radios start cleared and the right button starts disabled; the button then
			// follows ShowOkButton whenever the view model raises that change.
			WirelessNetworkRadio.State = NSCellStateValue.Off;
			EthernetCableRadio.State = NSCellStateValue.Off;
			UsbCableRadio.State = NSCellStateValue.Off;

			Wizard.RightButtonVisible = true;
			Wizard.WizardRightButton.Enabled = false;
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			// A new wizard session reseeds the view model from the wizard's command arguments,
			// while reappearing in the same session keeps earlier selections.
			if (!Wizard.OobeSession.Equals(_currentSession))
			{
				_currentSession = Wizard.OobeSession;
				OobeExtCommandEventArgs args = Wizard?.OobeCommandArgs;
				_vm.FirstTimeInit(args);
			}

			// Subscribed on each appearance and removed in ViewWillDisappear; without that
			// pairing, the static view model would call this controller once per subscription for
			// each change, and also after it leaves the screen.
			_vm.PropertyChanged += VM_PropertyChanged;
		}

		public override async void ViewDidAppear()
		{
			base.ViewDidAppear();

			if (!_appeared)
			{
				_appeared = true;
				// Skipped when the window was last miniaturized; _appeared is already set, so this
				// instance does not retry Initialize later.
				if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					await _vm.Initialize();
				}
			}
		}

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();

			_vm.PropertyChanged -= VM_PropertyChanged;
		}

		void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var prop = e.PropertyName;
			var msg = $"Property {prop} : ";

			// UI work is marshalled to the main thread, and the property is read when the block
			// runs, not when the event fired.
			InvokeOnMainThread(async () =>
			{
				switch (prop)
				{
					case "WifiSelected":
						msg += _vm.WifiSelected.ToString();
						break;

					case "EthernetSelected":
						msg += _vm.EthernetSelected.ToString();
						break;

					case "UsbSelected":
						msg += _vm.UsbSelected.ToString();
						break;

					case "ShowOkButton":
						msg += _vm.ShowOkButton.ToString();
						Wizard.WizardRightButton.Enabled = _vm.ShowOkButton;
						break;

					case "DisplayInfoHelpOverlay":
						msg += _vm.DisplayInfoHelpOverlay.ToString();
						if (_vm.DisplayInfoHelpOverlay)
						{
							// The help text joins the Wi‑Fi, Ethernet and USB descriptions and a
							// closing note, with a blank line between each part.
							string content = $"{_resourceInstance.GetString("ChooseConnectionWifiDesc.Text")}";
							content += Environment.NewLine + Environment.NewLine;
							content += $"{_resourceInstance.GetString("ChooseConnectionEthernetDesc.Text")}";
							content += Environment.NewLine + Environment.NewLine;
							content += $"{_resourceInstance.GetString("ChooseConnectionUsbDesc.Text")}";
							content += Environment.NewLine + Environment.NewLine;
							content += $"{_resourceInstance.GetString("ChooseConnectionConvert.Text")}";

							AlertArguments args = new AlertArguments(AlertStyle.Information,
								_resourceInstance.GetString("ChooseConnectionInfoHeader.Text"),
								content);
							args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Done.Content"),
								1, true, true);

							await DisplayAlert(args);

							// Runs only after the awaited alert closes, so the view model hears of
							// the dismissal after the user presses Done.
							_vm.InfoDismissHandler();
						}
						break;

					case "ShowCancelConfirmation":
						msg += _vm.ShowCancelConfirmation.ToString();
						if (_vm.ShowCancelConfirmation)
						{
							Wizard.DisplayCancelConfirmation(_vm);
						}
						break;

					default:
						msg += "unhandled";
						break;
				}
			});
		}

		#region OobeViewController

		public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			// Maps the dialog's answer: OK confirms the cancel, Install calls ManualInstallHandler
			// and Cancel hides the dialog; any other value does nothing.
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

		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			_vm.CancelButtonHandler();
		}

		public override async void HandleRightButtonClick(object sender, EventArgs args)
		{
			await _vm.NextButtonHandler();
		}

		public override void HandleLeftButtonClick(object sender, EventArgs args)
		{
			_vm.BackButtonHandler();
		}

		#endregion

		#region Actions

		[Action ("OnHelp_Clicked:")]
		void OnHelp_Clicked (Foundation.NSObject sender)
		{
			_vm.InfoButtonHandler();
		}

		[Action ("OnRadio_Checked:")]
		void OnRadio_Checked (Foundation.NSObject sender)
		{
			// Each radio's Tag selects a flag: 0 Wi‑Fi, 1 Ethernet, 2 USB. Other tags set no flag
			// but still reach RadioButtonCheckedHandler.
			var radio = sender as NSButton;
			var check = radio.State==NSCellStateValue.On;

			if (radio.Tag == 0)
			{
				_vm.WifiSelected = check;
				_vm.EthernetSelected = !_vm.WifiSelected;
				_vm.UsbSelected = !_vm.WifiSelected;
			}
			else if (radio.Tag == 1)
			{
				// For example, clicking the Ethernet radio (Tag 1) so that it is On makes
				// EthernetSelected true and both WifiSelected and UsbSelected false.
				_vm.EthernetSelected = check;
				_vm.WifiSelected = !_vm.EthernetSelected;
				_vm.UsbSelected = !_vm.EthernetSelected;
			}
			else if (radio.Tag == 2)
			{
				_vm.UsbSelected = check;
				_vm.WifiSelected = !_vm.UsbSelected;
				_vm.EthernetSelected = !_vm.UsbSelected;
			}

			_vm.RadioButtonCheckedHandler();
		}

		#endregion

		#region Outlets

		[Outlet]
		NSTextField ChooseConnectionDesc { get; set; }

		[Outlet]
		NSButton EthernetCableRadio { get; set; }

		[Outlet]
		NSTextField EthernetText { get; set; }

		[Outlet]
		NSTextField HowtoConnectTitleText { get; set; }

		[Outlet]
		NSButton UsbCableRadio { get; set; }

		[Outlet]
		NSTextField UsbText { get; set; }

		[Outlet]
		NSButton WirelessNetworkRadio { get; set; }

		[Outlet]
		NSTextField WirelessText { get; set; }

		/// <summary>
		/// Disposes each outlet and clears its reference; the null checks let a repeated call skip
		/// outlets that were already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ChooseConnectionDesc != null)
			{
				ChooseConnectionDesc.Dispose();
				ChooseConnectionDesc = null;
			}

			if (EthernetCableRadio != null)
			{
				EthernetCableRadio.Dispose();
				EthernetCableRadio = null;
			}

			if (HowtoConnectTitleText != null)
			{
				HowtoConnectTitleText.Dispose();
				HowtoConnectTitleText = null;
			}

			if (UsbCableRadio != null)
			{
				UsbCableRadio.Dispose();
				UsbCableRadio = null;
			}

			if (WirelessNetworkRadio != null)
			{
				WirelessNetworkRadio.Dispose();
				WirelessNetworkRadio = null;
			}

			if (WirelessText != null)
			{
				WirelessText.Dispose();
				WirelessText = null;
			}

			if (EthernetText != null)
			{
				EthernetText.Dispose();
				EthernetText = null;
			}

			if (UsbText != null)
			{
				UsbText.Dispose();
				UsbText = null;
			}
		}

		#endregion
	}
}
