/*
 * Runs one wizard page with a single view model that every instance of this controller shares. The
 * model is created once per process and registered with the wizard on load. It is reinitialized
 * with the wizard's command arguments whenever the wizard reports a new session, and started on a
 * controller's first appearance. While the view is visible, the model's property changes are
 * applied on the main thread to wizard button visibility and text, the header and the help button.
 * Subscriptions are added each time the view is about to appear and removed each time it is about
 * to disappear, so these calls must stay paired. Wizard button clicks and cancel-confirmation
 * answers go straight to the model.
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
	public partial class ConnectionEthernetViewController : OobeViewController
	{
	    /// <summary>
	    /// Static, so the last seen session is shared by all instances. Starting at Guid.Empty
	    /// makes the first appearance in any non-empty session run FirstTimeInit.
	    /// </summary>
	    private static Guid _currentSession = Guid.Empty;
	    /// <summary>
	    /// Static and created lazily, so every instance drives the same model and its state
	    /// outlives any one controller.
	    /// </summary>
	    private static OobeConnectionEthernetViewModel _vm = null;
	    /// <summary>
	    /// Per instance, so each new controller starts the model once, on its own first appearance.
	    /// </summary>
	    private bool _appeared = false;

        #region Constructors

        // Called when created from unmanaged code
        public ConnectionEthernetViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ConnectionEthernetViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public ConnectionEthernetViewController() : base("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
			// Only the first constructed instance builds the model; later instances reuse it with
			// whatever state it already holds.
			if (_vm == null)
			{
				_vm = new OobeConnectionEthernetViewModel(_deviceManager, _logHelper);
			}
		}

		#endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The model is handed to the wizard on load, before any of the appearance callbacks
            // run.
            Wizard.CurrentOobeVm = _vm;
            Wizard.LeftButtonText = _resourceInstance.GetString("Back.Content");

            string text = _resourceInstance.GetString("EthernetClient2Desc.Text");
            // Passes the label's own font size so the bolded text keeps the label's size.
            EthernetClient2Desc.AttributedStringValue = text.GetBoldedAttributedString(EthernetClient2Desc.Font.PointSize, false, true);

            // Stays hidden until the model raises DisplayHelpButton as true.
            HelpButton.Hidden = true;
        }

	    public override void ViewWillAppear()
	    {
	        base.ViewWillAppear();

	        // Example: the first visit in session A runs FirstTimeInit and stores A. Going back
	        // and forward within A skips this block, and a later session B runs it again.
	        if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                var cmdArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(cmdArgs);
            }

	        // Removed in ViewWillDisappear. Without that removal, each reappearance would add
	        // another handler to the long-lived static model, and every update would be applied
	        // several times.
	        _vm.PropertyChanged += VM_PropertyChanged;
	    }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // If the last window state was a miniaturize, the model is not started. _appeared
                // is still set, so this instance will not start it later.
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
        /// Takes the property name before switching to the main thread, then reads current values
        /// from the model rather than from the event.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            // AppKit controls must be changed on the main thread, and the event may be raised on
            // another thread.
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case nameof(_vm.ShowOkButton):
                        msg += _vm.ShowOkButton.ToString();
                        // ShowOkButton and EnableContinueButton both set the right button's
                        // visibility, so whichever is raised last decides it.
                        Wizard.RightButtonVisible = _vm.ShowOkButton;
                        break;

                    case nameof(_vm.ShowBackButton):
                        msg += _vm.ShowBackButton.ToString();
                        Wizard.LeftButtonVisible = _vm.ShowBackButton;
                        break;

                    case nameof(_vm.DisplayHelpButton):
                        msg += _vm.DisplayHelpButton.ToString();
                        HelpButton.Hidden = !_vm.DisplayHelpButton;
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
                        // Only a true value sets the text to Continue; false hides the button and
                        // leaves its text as it was.
                        if(_vm.EnableContinueButton)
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
            // Any response other than these three calls nothing on the model.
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
