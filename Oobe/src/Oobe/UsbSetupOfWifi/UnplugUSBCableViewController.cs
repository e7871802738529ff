/*
 * Runs one wizard page that shows an unplug image and text, and reacts to a view model shared by
 * every instance of this controller. The first constructor call creates that view model. A static
 * session Guid makes FirstTimeInit run once per wizard session rather than once per controller.
 * Between ViewWillAppear and ViewWillDisappear the page listens to the view model's property
 * changes and maps them, on the main thread, onto the wizard's buttons, the title and alerts.
 * Wizard button clicks and cancel-confirmation answers go straight to the view model's handlers.
 */
using System;
using AppKit;
using Foundation;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System.ComponentModel;
using Gotham_CustomControls;
using Gotham_Common;
using Gotham_Mac;

namespace Oobe.UsbSetupOfWifi
{
	public partial class UnplugUSBCableViewController : OobeViewController
	{
		
		public UnplugUSBCableViewController (IntPtr handle) : base (handle)
		{
			Initialize();
		}
		
		[Foundation.Export ("initWithCoder:")]
		public UnplugUSBCableViewController (NSCoder coder) : base (coder)
		{
			Initialize();
		}
		
		public UnplugUSBCableViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}
		
		private void Initialize()
		{
			// Because _vm is static, only the first controller built creates it. Later instances
			// share it, along with its state and the device manager and log helper captured at
			// that first call.
			if (_vm == null)
			{
				_vm = new OobeUnplugUsbCableViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
			}
		}
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad();
			Wizard.CurrentOobeVm = _vm;
			string content1 = _resourceInstance.GetString("OobeUnplugUSBCableTitle.Text");
			if (content1 == null)
			{
				Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
			}
			
			string content2 = _resourceInstance.GetString("OobeUnplugUSBCableDest.Text");
			UnplugUSBCableDes.SetWebViewContent(content2, true, false, "HPSimplified-Light", 16, 1.25);
		}
		
		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			// _currentSession is static, so only the first instance to appear in a new session
			// runs FirstTimeInit and resets its own _appeared. Another instance that appeared
			// earlier keeps _appeared true and will not call Initialize again.
			if (!Wizard.OobeSession.Equals(_currentSession))
			{
				_currentSession = Wizard.OobeSession;
				_appeared = false;
				OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
				_vm.FirstTimeInit(args);
			}
			// Removed again in ViewWillDisappear, so only a visible page updates the wizard from
			// the shared view model.
			_vm.PropertyChanged += VM_PropertyChanged;
		}
		
		public override void ViewDidAppear ()
		{
			base.ViewDidAppear();
			// Initialize runs once per controller instance and session; a window restored from the Dock must
			// not restart the unplug check.
			if (!_appeared)
			{
				if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					// _appeared is set only when the window is not miniaturized, so an appearance
					// while miniaturized leaves it false and a later appearance still runs
					// Initialize.
					_appeared = true;
					UsbConnectedImageView.Image = UILayoutUtils.GetLayoutMirrorableImage(@"Unplug_USB_Connection.png");
					_vm.Initialize();
				}
			}
		}
		
		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear();
			_vm.PropertyChanged -= VM_PropertyChanged;
		}

		private void VM_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			string prop = e.PropertyName;
			string msg = "Property " + prop + " : ";
			// AppKit views and the wizard are touched only on the main thread; the lambda is async
			// so it can wait on the alert below.
			InvokeOnMainThread(async () =>
			{
				switch (prop)
				{
					case "ShowOkButton":
						msg += _vm.ShowOkButton.ToString();
						Wizard.RightButtonVisible = _vm.ShowOkButton;
						break;
					
					case "ShowSkip":
						msg += _vm.ShowSkip.ToString();
						Wizard.MiddleButtonText = _resourceInstance.GetString("SkipButton.Content");
						Wizard.MiddleButtonVisible = _vm.ShowSkip;
						break;

					case "TextHeader":
						msg += _vm.TextHeader;
						UnplugTitle.StringValue = _vm.TextHeader;
						break;
					
					case "ShowUnplugUsbCableDialog":
						msg += _vm.ShowUnplugUsbCableDialog.ToString();
						if (_vm.ShowUnplugUsbCableDialog)
						{
							string title = _resourceInstance.GetString("OobeUnplugUSBCableErrorTitle.Text");
							string message = _resourceInstance.GetString("OobeUnplugUSBCableError.Text");
							AlertArguments alertArgs = new AlertArguments(AlertStyle.Information, title, message, null);
							// The single button reuses the wizard's right-button text and reports
							// Ok. The view model is told of the dismissal only after the awaited
							// alert closes.
							alertArgs.AddButton(AlertButtonStyle.Primary, Wizard.RightButtonText, (int)ConfirmCancelResponse.Ok, true, true, null);
							await DisplayAlert(alertArgs);
							_vm.UnplugUsbDialogDismissHandler();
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
		
		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			_vm.CancelButtonHandler();
		}

		public override async void HandleMiddleButtonClick(object sender, EventArgs args)
		{
			await _vm.SkipHandler();
		}

		public override async void HandleRightButtonClick(object sender, EventArgs args)
		{
			await _vm.NextButtonHandler();
		}
		
		public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			// Ok calls the cancel-confirmed handler, Install calls the manual-install handler and
			// Cancel just hides the dialog; any other response is ignored.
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

		static Guid _currentSession;
		static OobeUnplugUsbCableViewModel _vm;
		bool _appeared;
	}
}
