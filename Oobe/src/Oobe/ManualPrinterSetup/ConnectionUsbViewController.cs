/*
 * Runs one wizard page with a single view model that every instance of this controller shares. The
 * model is built once per process and registered with the wizard on load. It is reinitialized with
 * command arguments when the wizard's session changes, and started on a controller's first
 * appearance. While the view is visible, model property changes are applied on the main thread to
 * wizard button visibility and text and to the header. Wizard button clicks and
 * cancel-confirmation answers are forwarded to the model.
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

namespace Oobe.ManualPrinterSetup
{
	public partial class ConnectionUsbViewController : OobeViewController
	{
	    /// <summary>
	    /// Static, so all instances compare against the same last seen session; Guid.Empty makes
	    /// the first visit in a non-empty session run FirstTimeInit.
	    /// </summary>
	    private static Guid _currentSession = Guid.Empty;
	    /// <summary>
	    /// Static and created lazily by the first instance, so model state survives across
	    /// controller instances.
	    /// </summary>
	    private static OobeConnectionUsbViewModel _vm = null;
	    /// <summary>
	    /// Per instance; limits the model start to the first appearance of each controller.
	    /// </summary>
	    private bool _appeared = false;

        #region Constructors

        // Called when created from unmanaged code
        public ConnectionUsbViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ConnectionUsbViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public ConnectionUsbViewController() : base("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
			// Later instances keep the existing model instead of building a new one.
			if (_vm == null)
			{
				_vm = new OobeConnectionUsbViewModel(_deviceManager, _logHelper);
			}
		}

		#endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
            Wizard.LeftButtonText = _resourceInstance.GetString("Back.Content");
            // The label UsbConnectionDesc2 is filled from the UsbConnectionDesc.Text resource.
            UsbConnectionDesc2.StringValue = _resourceInstance.GetString("UsbConnectionDesc.Text");

            // Hidden from load onward, because no property case here changes it.
            HelpButton.Hidden = true;
        }

	    public override void ViewWillAppear()
	    {
	        base.ViewWillAppear();

	        // Example: the first visit in session A runs FirstTimeInit. Revisits within A skip it,
	        // and a new session B runs it again.
	        if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                var cmdArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(cmdArgs);
            }

	        // Must stay paired with the removal in ViewWillDisappear; the static model would
	        // otherwise collect one extra handler per appearance.
	        _vm.PropertyChanged += VM_PropertyChanged;
	    }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // After a miniaturize, the model is not started, and _appeared remains set, so
                // this instance will not start it later.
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

        /// <summary>
        /// Captures the property name, then reads current values from the model on the main thread
        /// rather than from the event.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            // AppKit controls may only be changed on the main thread, and the event may arrive on
            // another thread.
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case nameof(_vm.ShowOkButton):
                        msg += _vm.ShowOkButton.ToString();
                        // ShowOkButton and EnableContinueButton both control the right button's
                        // visibility, so the last one raised decides it.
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

                    case nameof(_vm.WaitingForSomeTime):
                        msg += _vm.WaitingForSomeTime.ToString();
                        if (_vm.WaitingForSomeTime)
                        {
                        }
                        break;

                    case nameof(_vm.EnableContinueButton):
                        msg += _vm.EnableContinueButton.ToString();
                        Wizard.RightButtonVisible = _vm.EnableContinueButton;
                        // Only true sets the text to Continue; false hides the button and keeps
                        // its previous text.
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
            // Responses other than Ok, Install and Cancel make no call on the model.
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
