/*
 * Runs one wizard page with a view model that every instance of this controller shares. The model
 * is created once per process and reinitialized with the wizard's command arguments when a new
 * session starts. It is started on a controller's first appearance and watched for property
 * changes only while the view is visible. Each change is applied on the main thread to wizard
 * buttons, the header or the help button. A help button click goes to the model, which can request
 * an information alert. That alert is awaited, and the chosen button is routed back to the model.
 * Wizard button clicks and cancel-confirmation answers are forwarded to the model unchanged.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using System.ComponentModel;
using IXVEVO.ExtensionViewModels.CommonUi;
using Gotham_Common;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_CustomControls;

namespace Oobe.ManualPrinterSetup
{
	public partial class ConnectionTempUsbViewController : OobeViewController
	{
	    /// <summary>
	    /// Static and shared by all instances; compared with the wizard's session to decide whether
	    /// FirstTimeInit runs.
	    /// </summary>
	    private static Guid _currentSession = Guid.Empty;
	    /// <summary>
	    /// Created by the first instance and reused by every later one, so model state persists
	    /// across controller instances.
	    /// </summary>
	    private static OobeConnectionTempUsbViewModel _vm = null;
	    /// <summary>
	    /// Guards both the help-button subscription and the model start, so each happens at most
	    /// once per instance.
	    /// </summary>
	    private bool _appeared = false;

        #region Constructors

        // Called when created from unmanaged code
        public ConnectionTempUsbViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ConnectionTempUsbViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public ConnectionTempUsbViewController() : base("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
			// Later instances skip construction and keep the existing model and its state.
			if (_vm == null)
			{
				_vm = new OobeConnectionTempUsbViewModel(_deviceManager, _logHelper);
			}
		}

		#endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
            Wizard.LeftButtonText = _resourceInstance.GetString("Back.Content");

            // Both descriptions are plain resource strings, set once when the view loads.
            USbSowDesc.StringValue = _resourceInstance.GetString("USbSowDesc.Text");
            UsbConnectionDesc.StringValue = _resourceInstance.GetString("UsbConnectionDesc.Text");
            // Hidden until the model raises DisplayHelpButton as true.
            HelpButton.Hidden = true;
        }

	    public override void ViewWillAppear()
	    {
	        base.ViewWillAppear();

	        // FirstTimeInit runs once per distinct session. The first visit records the session,
	        // and later visits in the same session skip this block.
	        if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                var cmdArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(cmdArgs);
            }

	        // Paired with the removal in ViewWillDisappear; because the model is static, an
	        // unpaired add would stack handlers across appearances.
	        _vm.PropertyChanged += VM_PropertyChanged;
	    }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // After a miniaturize, neither the click handler nor the model start happens.
                // _appeared stays true, so this instance never does them.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Attached inside the once-only block so repeated appearances do not add
                    // duplicate click handlers.
                    HelpButton.Activated += (sender, e) => { _vm.UsbInfoButtonHandler(); };
                    _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            // The lambda is async so the alert can be awaited; as an async void delegate, it
            // returns to InvokeOnMainThread at the first await without waiting for the user's
            // choice.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(_vm.ShowOkButton):
                        msg += _vm.ShowOkButton.ToString();
                        Wizard.RightButtonVisible = _vm.ShowOkButton;
                        break;

                    case nameof(_vm.ShowBackButton):
                        msg += _vm.ShowBackButton.ToString();
                        Wizard.LeftButtonVisible = _vm.ShowBackButton;
                        break;

                    case nameof(_vm.ShowCancelConfirmation):
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    case nameof(_vm.TextHeader):
                        msg += _vm.TextHeader;
                        HowToConnectHeader.StringValue = _vm.TextHeader;
                        break;

                    case nameof(_vm.DisplayHelpButton):
                        msg += _vm.DisplayHelpButton.ToString();
                        HelpButton.Hidden = !_vm.DisplayHelpButton;
                        break;

                    case nameof(_vm.ShowUsbInfoHelpOverlay):
                        msg += _vm.ShowUsbInfoHelpOverlay.ToString();
                        // Only a true value shows the alert; a false notification does nothing
                        // here.
                        if (_vm.ShowUsbInfoHelpOverlay)
                        {
                            // The alert reuses ConfirmCancelResponse values as button results:
                            // Done returns Ok and More Help returns Install.
                            AlertArguments args = new AlertArguments(
                            AlertStyle.Information,
                            _resourceInstance.GetString("NoUSB_Title.Text"),
                            _resourceInstance.GetString("NoUSB_Body.Text"),
                            null);

                            args.AddButton(
                            AlertButtonStyle.Primary,
                            _resourceInstance.GetString("Done.Content"),
                            (int) ConfirmCancelResponse.Ok,
                            true, true, null);

                            args.AddButton(
                            AlertButtonStyle.Secondary,
                            _resourceInstance.GetString("MoreHelp.Content"),
                            (int) ConfirmCancelResponse.Install,
                            true, true, null);

                            AlertResultCommandArgs result = await DisplayAlert(args);

                            // A null result calls nothing on the model, and the overlay flag is
                            // left for the model to handle.
                            if (result != null)
                            {
                                int response = result.Value;

                                // Example: clicking Done yields (int)Ok, so UsbInfoDismissHandler
                                // runs. Clicking More Help yields (int)Install, so
                                // MoreHelpButtonHandler runs. Any other value is ignored.
                                if (response == (int) ConfirmCancelResponse.Ok)
                                {
                                    _vm.UsbInfoDismissHandler();
                                } 
                                else if (response == (int) ConfirmCancelResponse.Install)
                                {
                                    _vm.MoreHelpButtonHandler();
                                }
                            }
                        }
                        break;

                    case nameof(_vm.WaitingForSomeTime):
                        msg += _vm.WaitingForSomeTime.ToString();
                        if (_vm.WaitingForSomeTime)
                        {
                        }
                        break;

                        case nameof(_vm.EnableContinueButton):
                        msg += _vm.EnableContinueButton.ToString();
                        // Shares RightButtonVisible with ShowOkButton, so the later notification
                        // wins.
                        Wizard.RightButtonVisible = _vm.EnableContinueButton;
                        // False hides the button without resetting its text.
                        if (_vm.EnableContinueButton)
                        {
                            Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
                        }
                        break;

                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        #region Event Handlers

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleLeftButtonClick(object sender, EventArgs args)
        {
            _vm.BackButtonHandler();
        }
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Only Ok, Install and Cancel reach the model; other responses are ignored.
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

    }
}
