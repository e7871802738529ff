/*
 * Shows a setup step with two side‑by‑side option boxes. A USB button calls UsbSelectedHandler,
 * and a recommended box's button calls EthernetSelectedHandler. Both act on one view model held in
 * a static field and shared by every instance of this controller. ViewDidLoad fills the labels
 * from resources, gives both boxes a shadow and a border, adds a banner to the recommended box,
 * wires the buttons and swaps the boxes for right‑to‑left layouts. The view model gets the
 * wizard's arguments once per session and is initialized on first appearance. Its PropertyChanged
 * events raise internet, network and cancel dialogs while the view is on screen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using Gotham;
using StandardStyles;
using IXVEVO.SetupUtils.Abstractions;
using Gotham.CustomControls;
using DryIoc;

namespace Oobe.UsbSetupOfWifi
{
	[Register ("FlexUsbToEthernetViewController")]
	public class FlexUsbToEthernetViewController : OobeViewController
	{
		#region Variables

		/// <summary>
		/// Session whose command arguments the shared view model last received; a new controller in
		/// the same session skips FirstTimeInit.
		/// </summary>
		static Guid _currentSession;
		private static OobeFlexUsbToEthernetViewModel _vm;

		/// <summary>
		/// Kept per instance, so Initialize runs on each controller's first appearance.
		/// </summary>
		bool _appeared;

		#endregion

		#region Accessors

		/// <summary>
		/// Resolved from the container on every read instead of being cached; Initialize reads it
		/// once to build the view model.
		/// </summary>
		ISetupUtils _setupUtils { get { return TheContainer.Resolve<ISetupUtils>(); } }

		#endregion

		#region Constructors

		public FlexUsbToEthernetViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public FlexUsbToEthernetViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		public FlexUsbToEthernetViewController() : base("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		void Initialize()
		{
			// Only the first constructed instance builds the view model, so the setup utilities
			// and other services it holds come from that instance.
			if (_vm == null)
			{
				_vm = new OobeFlexUsbToEthernetViewModel(_deviceManager, _setupUtils, _logHelper);
			}
		}

		#endregion

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			Wizard.CurrentOobeVm = _vm;

			string forceUsbTitle = _resourceInstance.GetString("FlexUsb2NetworkTitle.Text");
			// A missing string is logged to the console but still assigned, so loading continues
			// and the title has no text.
			if (forceUsbTitle == null)
			{
				Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
			}
			ForceUsbTitle.StringValue = forceUsbTitle;

			UsbContentBox.BorderColor = HpGray;

			// The content view needs a layer for the shadow to be drawn. A zero offset with a blur
			// radius of 5 spreads the shadow evenly on all sides; the Wi‑Fi box below is styled
			// the same way.
			var contentView = UsbBox.ContentView as NSView;
			contentView.WantsLayer = true;
			NSShadow shadow = new NSShadow();
			shadow.ShadowColor = HpGray;
			shadow.ShadowOffset = new CGSize(0, 0);
			shadow.ShadowBlurRadius = 5f;
			contentView.Shadow = shadow;

			ConnectUsbBtn.Title = _resourceInstance.GetString("FlexUsb2NetworkUsbBtn.Content");
			// Attached in ViewDidLoad, so each load adds one handler to each button.
			ConnectUsbBtn.Activated += (sender, e) =>
			{
				_vm.UsbSelectedHandler();
			};

			int lineSpacing = 1;

			// The check‑mark labels switch to the glyph font at their existing point size, so only
			// the typeface changes. Each text line below gets a line spacing of 1.
			UsbCheck1.Font = NSFont.FromFontName("HPGlyph-Regular", UsbCheck1.Font.PointSize);
			UsbText1.StringValue = _resourceInstance.GetString("FlexUsb2NetworkUsb1.Text");
			UiHelper.SetLineSpacing(UsbText1, lineSpacing);

			UsbCheck2.Font = NSFont.FromFontName("HPGlyph-Regular", UsbCheck2.Font.PointSize);
			UsbText2.StringValue = _resourceInstance.GetString("FlexUsb2NetworkUsb2.Text");
			UiHelper.SetLineSpacing(UsbText2, lineSpacing);

			var wifiContent = WifiBox.ContentView as NSView;
			wifiContent.WantsLayer = true;
			NSShadow wifiShadow = new NSShadow();
			wifiShadow.ShadowColor = HpGray;
			wifiShadow.ShadowOffset = new CGSize(0, 0);
			wifiShadow.ShadowBlurRadius = 5f;
			wifiContent.Shadow = wifiShadow;

			// The recommended box differs from the USB box: it has a blue border instead of gray
			// and a banner that carries the recommendation label.
			WifiContentBox.BorderColor = HpBlue;
			UiHelper.AddBannerToBox(WifiContentBox, 28f);
			RecommendLbl.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifiHdr.Text");

			// This title is a literal, not a resource string; a click calls
			// EthernetSelectedHandler.
			ConnectWifiBtn.Title = "Connect to Ethernet";
			ConnectWifiBtn.Activated += (sender, e) =>
			{
				_vm.EthernetSelectedHandler();
			};

			WifiCheck1.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck1.Font.PointSize);
			WifiText1.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi1.Text");
			UiHelper.SetLineSpacing(WifiText1, lineSpacing);

			WifiCheck2.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck2.Font.PointSize);
			WifiText2.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi2.Text");
			UiHelper.SetLineSpacing(WifiText2, lineSpacing);

			WifiCheck3.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck3.Font.PointSize);
			WifiText3.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi3.Text");
			UiHelper.SetLineSpacing(WifiText3, lineSpacing);

			WifiCheck4.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck4.Font.PointSize);
			WifiText4.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi4.Text");
			UiHelper.SetLineSpacing(WifiText4, lineSpacing);

			WifiText5.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi5.Text");
			UiHelper.SetLineSpacing(WifiText5, lineSpacing);

			// In a right‑to‑left layout the two boxes swap frames. If UsbBox sat on the left and
			// WifiBox on the right, they end up reversed, which follows the reading order.
			if (UILayoutUtils.UILayoutIsRTL())
			{
				var temp = UsbBox.Frame;
				UsbBox.Frame = WifiBox.Frame;
				WifiBox.Frame = temp;
			}
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			// A new wizard session reseeds the view model from the wizard's command arguments,
			// while reappearing in the same session keeps its state.
			if (!Wizard.OobeSession.Equals(_currentSession))
			{
				_currentSession = Wizard.OobeSession;
				OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
				_vm.FirstTimeInit(args);
			}

			// Paired with the removal in ViewWillDisappear. The static view model outlives this
			// controller, so the pairing makes each change reach it once and stop once the view
			// leaves the screen.
			_vm.PropertyChanged += VM_PropertyChanged;
		}

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();

			if (!_appeared)
			{
				_appeared = true;
				// Skipped when the window was last miniaturized; _appeared is already true, so
				// this instance does not call Initialize later.
				if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					_vm.Initialize();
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

			// UI work is marshalled to the main thread. The flag is read when the block runs, so
			// its value at that moment decides whether a dialog appears.
			InvokeOnMainThread(async () =>
			{
				switch (prop)
				{
					case "ShowInternetError":
						msg += _vm.ShowInternetError.ToString();
						if (_vm.ShowInternetError)
						{
							// The internet error text is two resource strings separated by a blank
							// line, shown in an error alert with a single primary Continue button.
							string content = $"{_resourceInstance.GetString("ErrorInternetDesc.Text")}";
							content += Environment.NewLine + Environment.NewLine;
							content += $"{_resourceInstance.GetString("ErrorInternetDesc2.Text")}";

							AlertArguments args = new AlertArguments(AlertStyle.Error,
								_resourceInstance.GetString("ErrorInternetTitle.Text"),
								content);
							args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"),
								1, true, true);

							await DisplayAlert(args);
						}

						break;
					case "ShowNetworkError":
						msg += _vm.ShowNetworkError.ToString();
						if (_vm.ShowNetworkError)
						{
							string content = $"{_resourceInstance.GetString("SameNetworkDesc.Text")}";
							content += Environment.NewLine + Environment.NewLine;
							content += $"{_resourceInstance.GetString("SameNetworkDesc2.Text")}";

							AlertArguments args = new AlertArguments(AlertStyle.Error,
								_resourceInstance.GetString("SameNetworkHeader.Text"),
								content);
							args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"),
								1, true, true);
							// Besides Continue, this alert has a secondary button whose callback
							// opens the Network pane of System Preferences.
							args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("OpenSettingsButton.Content"),
								2, true, false, (alert) =>
								{
									SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
								});

							await DisplayAlert(args);
						}
						break;

					case "ShowCancelConfirmation":
						msg += _vm.ShowCancelConfirmation.ToString();
						// Only a true value opens the wizard's cancel confirmation, which is
						// handed the view model.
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

		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			_vm.CancelButtonHandler();
		}

		/// <summary>
		/// Maps the dialog's answer: OK confirms the cancel, Install calls ManualInstallHandler and
		/// Cancel hides the dialog; any other value does nothing.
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

		#endregion

		#region Outlets

		[Outlet]
		SecondaryButton ConnectUsbBtn { get; set; }

		[Outlet]
		SecondaryButton ConnectWifiBtn { get; set; }

		[Outlet]
		TitleText ForceUsbTitle { get; set; }

		[Outlet]
		NSTextField RecommendLbl { get; set; }

		[Outlet]
		NSBox UsbBox { get; set; }

		[Outlet]
		NSTextField UsbCheck1 { get; set; }

		[Outlet]
		NSTextField UsbCheck2 { get; set; }

		[Outlet]
		NSBox UsbContentBox { get; set; }

		[Outlet]
		NSTextField UsbText1 { get; set; }

		[Outlet]
		NSTextField UsbText2 { get; set; }

		[Outlet]
		NSBox WifiBox { get; set; }

		[Outlet]
		NSTextField WifiCheck1 { get; set; }

		[Outlet]
		NSTextField WifiCheck2 { get; set; }

		[Outlet]
		NSTextField WifiCheck3 { get; set; }

		[Outlet]
		NSTextField WifiCheck4 { get; set; }

		[Outlet]
		NSBox WifiContentBox { get; set; }

		[Outlet]
		NSTextField WifiText1 { get; set; }

		[Outlet]
		NSTextField WifiText2 { get; set; }

		[Outlet]
		NSTextField WifiText3 { get; set; }

		[Outlet]
		NSTextField WifiText4 { get; set; }

		[Outlet]
		NSTextField WifiText5 { get; set; }

		/// <summary>
		/// Disposes each outlet and clears its reference; the null checks let a second call skip
		/// outlets that were already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ConnectUsbBtn != null)
			{
				ConnectUsbBtn.Dispose();
				ConnectUsbBtn = null;
			}

			if (ConnectWifiBtn != null)
			{
				ConnectWifiBtn.Dispose();
				ConnectWifiBtn = null;
			}

			if (ForceUsbTitle != null)
			{
				ForceUsbTitle.Dispose();
				ForceUsbTitle = null;
			}

			if (RecommendLbl != null)
			{
				RecommendLbl.Dispose();
				RecommendLbl = null;
			}

			if (UsbBox != null)
			{
				UsbBox.Dispose();
				UsbBox = null;
			}

			if (UsbCheck1 != null)
			{
				UsbCheck1.Dispose();
				UsbCheck1 = null;
			}

			if (UsbCheck2 != null)
			{
				UsbCheck2.Dispose();
				UsbCheck2 = null;
			}

			if (UsbContentBox != null)
			{
				UsbContentBox.Dispose();
				UsbContentBox = null;
			}

			if (UsbText1 != null)
			{
				UsbText1.Dispose();
				UsbText1 = null;
			}

			if (UsbText2 != null)
			{
				UsbText2.Dispose();
				UsbText2 = null;
			}

			if (WifiBox != null)
			{
				WifiBox.Dispose();
				WifiBox = null;
			}

			if (WifiCheck1 != null)
			{
				WifiCheck1.Dispose();
				WifiCheck1 = null;
			}

			if (WifiCheck2 != null)
			{
				WifiCheck2.Dispose();
				WifiCheck2 = null;
			}

			if (WifiCheck3 != null)
			{
				WifiCheck3.Dispose();
				WifiCheck3 = null;
			}

			if (WifiCheck4 != null)
			{
				WifiCheck4.Dispose();
				WifiCheck4 = null;
			}

			if (WifiContentBox != null)
			{
				WifiContentBox.Dispose();
				WifiContentBox = null;
			}

			if (WifiText1 != null)
			{
				WifiText1.Dispose();
				WifiText1 = null;
			}

			if (WifiText2 != null)
			{
				WifiText2.Dispose();
				WifiText2 = null;
			}

			if (WifiText3 != null)
			{
				WifiText3.Dispose();
				WifiText3 = null;
			}

			if (WifiText4 != null)
			{
				WifiText4.Dispose();
				WifiText4 = null;
			}

			if (WifiText5 != null)
			{
				WifiText5.Dispose();
				WifiText5 = null;
			}
		}

		#endregion
	}
}
