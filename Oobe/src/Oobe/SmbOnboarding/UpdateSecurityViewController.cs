/*
 * Drives an onboarding step on macOS that asks the user to turn on a newer security protocol,
 * showing fixed title and body text over a view model that does the work. On each appearance the
 * controller reuses or creates the view model, hands it the wizard's command arguments and
 * subscribes to its change events, then removes those subscriptions when the view goes away. The
 * view model's asynchronous setup runs on the first appearance only. Property changes are moved to
 * the main thread to show a cancel confirmation or a success alert, and button clicks go straight
 * to view model handlers.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using static Gotham_Common.BaseViewController;
using System.Timers;
using System.Linq;
using Security;
using IXVEVO.ExtensionViewModels.CommonUi;
namespace Oobe.SmbOnboarding
{
    public partial class UpdateSecurityViewController : OobeViewController
    {
        private bool _appeared = false;

        OobeUpdateSecurityViewModel _vm;

        /// <summary>
        /// Static, so the most recent wizard session is shared by every instance of this
        /// controller.
        /// </summary>
        static Guid _currentSession;

        public UpdateSecurityViewController(nint handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public UpdateSecurityViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public UpdateSecurityViewController() : base("NSView", NSBundle.MainBundle ) 
        {
            Initialize();
        }

        void Initialize()
        {
            
        }
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Created once and kept, so view model state carries over when the view appears again.
            if (_vm == null)
                _vm = new OobeUpdateSecurityViewModel(_logHelper);
            Title.StringValue = "You must enable the latest security for your printer";

            Text.StringValue = "We noticed an older security protocol is on your computer. To access key steps of our guided setup and all available printer features and benefits, enable the latest security protocol (TLS 1.2)." + Environment.NewLine + Environment.NewLine +
                    "If you don't enable this protocol, some features will be unavailable or restricted. Select Enable to get the latest protocol and secure your experience";
            
            // Taken from the wizard before FirstTimeInit so the stored session matches the
            // arguments passed in.
            _currentSession = Wizard.OobeSession;
            OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
            _vm.FirstTimeInit(args);
            // These subscriptions are removed in ViewWillDisappear; without that, each
            // reappearance would add another handler and every change would be handled more than
            // once.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
        }

        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                // Set before the miniaturize check, so if the window is miniaturized on first
                // appearance, Initialize is skipped and this path never calls it later.
                _appeared = true;

                if (LastNSWinState == LAST_NSWIN_STATE.Did_Miniaturize)
                    return;

                await _vm.Initialize();
            }
        }


        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Note: the follwoing code is excuted in a seperate thread hence need to use invokeonmainthread
            string prop = e.PropertyName;
            // prop is copied here so the main-thread block below reads the name that was raised.
            string msg = "Property " + prop + " : ";
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation;
                        // The dialog opens only when the flag turns true; a change to false does
                        // nothing here.
                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);
                        break;
                    case "ShowUpdateSuccess":
                        msg += _vm.ShowUpdateSuccess;
                        if (_vm.ShowUpdateSuccess)
                        {
                            AlertArguments args = new AlertArguments(AlertStyle.Success, "","Security Enabled!");
                            args.AddButton(AlertButtonStyle.Primary, "Continue", (int)Gotham_Common.AlertResult.OK);
                            // Awaiting the alert means the continue handler runs only after the
                            // user dismisses it.
                            await DisplayAlert(args);
                            _vm.ContinueButtonHandler();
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

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // Exceptions from the update handler are logged and swallowed so the click does not
            // fail.
            try
            {
                _vm.UpdateButtonHandler();
            }
            catch (Exception ex)
            {
                _logHelper?.LogException(() => "UpdateSecurityViewController-HandleRightButtonClick" + ex.Message, ex);
            }
        }

        //called back when user clicks from cancel confirmation dialog
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // A response other than these three values is ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
                _vm.CancelConfirmedHandler();
            else if (args.Value == ConfirmCancelResponse.Install)
                _vm.ManualInstallHandler();
            else if (args.Value == ConfirmCancelResponse.Cancel)
                _vm.HideCancelDialog();
        }
    }
}
