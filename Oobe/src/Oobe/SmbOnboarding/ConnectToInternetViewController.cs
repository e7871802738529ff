/*
 * Drives the onboarding page that asks the user to connect the device to the internet. On each
 * appearance it fills its two text fields from localized strings, creates the view model once and
 * subscribes to its change events, and it unsubscribes on disappearance. View model changes are
 * handled on the main thread, where they enable or disable wizard buttons, open the cancel
 * confirmation, or show a lost-connection dialog whose result goes back to the view model. Button
 * and dialog handlers pass the user's choice (opt in, skip, cancel, manual install) on to the view
 * model.
 */
using System;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace Oobe.SmbOnboarding {
	[Register("ConnectToInternetViewController")]
	public class ConnectToInternetViewController : OobeViewController {
		/// <summary>
		/// Static, so all instances share it, and it is overwritten from the wizard on every
		/// appearance.
		/// </summary>
		static Guid _currentSession;
		/// <summary>
		/// Makes FirstTimeInit run only on the first appearance of this instance.
		/// </summary>
		bool _appeared;
		OobeConnectToInternetViewModel _vm;
		/// <summary>
		/// Static and loaded lazily on first appearance, then reused by later instances.
		/// </summary>
		static IResourceInstance _infoResourceInstance;

		bool _waitingForData;
		/// <summary>
		/// Exported for key-value coding, and the Will/DidChangeValue calls around the assignment
		/// let Cocoa bindings see the change.
		/// </summary>
		[Export("WaitingForData")]
		public bool WaitingForData {
			get { return _waitingForData; }
			set {
				WillChangeValue("WaitingForData");
				_waitingForData = value;
				DidChangeValue("WaitingForData");
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public ConnectToInternetViewController (nint handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ConnectToInternetViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Called when created from XIB file using "Constructor-less view in nib".
		public ConnectToInternetViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			ConnectTitle.StringValue = _resourceInstance.GetString ("ConnectInternetTitle.Text");
			ConnectText.StringValue = _resourceInstance.GetString ("ConnectInternetText.Text");

			if (_infoResourceInstance == null) {
				_infoResourceInstance = ResourceModule.GetRegisteredInstance (ResourceModuleId.PrinterInformation);
			}

			if (_vm == null) {
				_vm = new OobeConnectToInternetViewModel (_deviceManager, _logHelper);
			}

			// Handlers are added on every appearance and removed in ViewWillDisappear. Without
			// that pairing, a page shown twice would attach duplicate handlers and handle each
			// change twice.
			_vm.PropertyChanged += VM_PropertyChanged;
			_vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

			_currentSession = Wizard.OobeSession;

			if (!_appeared) {
				_appeared = true;
				var cmdArgs = Wizard.OobeCommandArgs;

				_vm.FirstTimeInit (cmdArgs);
			}
		}

		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear ();
			_vm.PropertyChanged -= VM_PropertyChanged;
			_vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
		}

		void VM_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			string prop = e.PropertyName;
			string msg = "Property " + prop + " : ";

			// AppKit controls must be changed on the main thread, so the handling is posted there.
			InvokeOnMainThread (async () => {
				
				switch (prop) {

				case nameof (OobeConnectToInternetViewModel.WaitingForData):
					msg += _vm.WaitingForData.ToString ();
					WaitingForData = _vm.WaitingForData;
					// While data is loading, both the opt-in and learn-more buttons are disabled,
					// so neither handler can fire during the wait.
					Wizard.WizardRightButton.Enabled = !WaitingForData;
					Wizard.WizardMiddleButton.Enabled = !WaitingForData;
					break;

				case nameof (CancelPageViewModel.ShowCancelConfirmation):
					msg += _vm.ShowCancelConfirmation.ToString ();
					if (_vm.ShowCancelConfirmation == true) {
						Wizard.DisplayCancelConfirmation (_vm);
					}
					break;

				case nameof (OobeConnectToInternetViewModel.ShowLostConnectionError):
					msg += _vm.ShowLostConnectionError.ToString ();
					if (_vm.ShowLostConnectionError == true) {
						// The dialog's result is passed back to the view model, which decides the
						// next step.
						var subId = await ShowLostConnectionDialog (null, null);
						_vm.LostConnectionHandler (subId);
					}
					break;

				default:
					msg += "unhandled";
					break;
				}
			});
		}

		public override void HandleHomeButtonClick (object sender, EventArgs args)
		{
			_vm.CancelButtonHandler ();
		}

		public override async void HandleRightButtonClick (object sender, EventArgs args)
		{
			await _vm.SetInternetConnectionOptin (true);
		}

		public override async void HandleMiddleButtonClick (object sender, EventArgs args)
		{
			var ab = new AlertArguments (AlertStyle.Information, _resourceInstance.GetString ("LearnMoreTitle.Text"), _resourceInstance.GetString ("LearnMoreText.Text"), null);
			ab.AddButton (AlertButtonStyle.Primary, _resourceInstance.GetString ("Connect.Content"), 1, true, true, null);
			ab.AddButton (AlertButtonStyle.Secondary, _resourceInstance.GetString ("SkipInternet.Content"), 2, true, true, null);
			// Button ids map to actions: 1 opts in like the right button, and 2 skips. A null
			// response does nothing.
			var response = await DisplayAlert (ab);

			if (response != null) {
				switch (response.Value) {
				case 1:
					await _vm.SetInternetConnectionOptin (true);
					break;
				case 2:
					await _vm.HandleSkip ();
					break;
				}
			}
		}

		public override void HandleConfirmCancelClick (object sender, ConfirmCancelArgs args)
		{
			// Ok confirms the cancel, Install switches to manual install, and Close only hides the
			// dialog. Any other value is ignored.
			switch (args.Value) {
			case ConfirmCancelResponse.Ok:
				_vm.CancelConfirmedHandler ();
				break;
			case ConfirmCancelResponse.Install:
				_vm.ManualInstallHandler ();
				break;
			case ConfirmCancelResponse.Close:
				_vm.HideCancelDialog ();
				break;
			}
		}

		[Outlet]
		NSTextField ConnectText { get; set; }

		[Outlet]
		NSTextField ConnectTitle { get; set; }

		void ReleaseDesignerOutlets ()
		{
			// Each native field is disposed and its reference cleared, so later access sees null
			// instead of a released object.
			if (ConnectTitle != null) {
				ConnectTitle.Dispose ();
				ConnectTitle = null;
			}

			if (ConnectText != null) {
				ConnectText.Dispose ();
				ConnectText = null;
			}
		}
	}
}
