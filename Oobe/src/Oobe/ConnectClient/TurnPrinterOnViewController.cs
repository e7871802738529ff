/*
 * Drives a wizard page that fills four text views from localized resources and passes its button
 * clicks and cancel-confirmation choices to one view model shared by every instance of the page.
 * The view model's per-session setup runs in ViewWillAppear whenever the wizard's session
 * identifier differs from the last one seen. Its Initialize runs at most once per controller
 * instance, on first appearance. PropertyChanged is attached in ViewWillAppear and detached in
 * ViewWillDisappear, so one handler is attached while the page is shown, and only
 * ShowCancelConfirmation changes are acted on.
 */
using AppKit;
using Foundation;
using System;
using System.Text;
using Gotham_Common;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using System.ComponentModel;

namespace Oobe.ConnectClient
{
    [Register("TurnPrinterOnViewController")]
    public partial class TurnPrinterOnViewController : OobeViewController
    {
        /// <summary>
        /// Static, so every instance of this controller and every session reuse the same view
        /// model; the first Initialize call creates it and later calls keep it.
        /// </summary>
        private static OobeTurnPrinterOnViewModel _vm;

        /// <summary>
        /// The last wizard session the shared view model was set up for; it is static like _vm, so
        /// a new controller instance in the same session skips FirstTimeInit.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Per instance: this limits ViewDidAppear to attempting _vm.Initialize only on this
        /// controller's first appearance.
        /// </summary>
        private bool _appeared;

        public TurnPrinterOnViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TurnPrinterOnViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public TurnPrinterOnViewController() : base("TurnPrinterOnView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeTurnPrinterOnViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Set Views
            NoBeaconingHeaderText.StringValue = _resourceInstance.GetString("NoBeaconingHeader.Text");
            NoBeaconingHelp1Text.SetWebViewContent(_resourceInstance.GetString("TurnOnPrinter.Text"),true,false);
            // The two resource strings are joined with two HTML line breaks because the target is
            // a web view that renders markup, which puts a blank line between them.
            string noBeaconingOnWifiDesc = _resourceInstance.GetString("NoBeaconingHelp1.Text") + "<br><br>" + _resourceInstance.GetString("NoBeaconingOnWifiDesc.Text");
            NoBeaconingOnWifiDescText.SetWebViewContent(noBeaconingOnWifiDesc, true, false);
            NoBeaconingHelp3Text.SetWebViewContent(_resourceInstance.GetString("NoBeaconingHelp3.Text"),true,false);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Example: showing the page twice in session A runs FirstTimeInit once; a later switch
            // to session B runs it again with the current command arguments, before the handler is
            // attached.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                _vm.FirstTimeInit(Wizard.OobeCommandArgs);
            }
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // If the window was last miniaturized, the first appearance is treated as a
                // restore and Initialize is skipped; _appeared is already set, so it is not
                // retried on a later appearance.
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

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            var msg = $"Property {prop} : ";

            // The work is moved to the main thread because it may open a dialog through the
            // wizard, and AppKit UI must be touched there.
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation;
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

        /// <summary>
        /// Ok confirms cancelling, Install switches to manual install, and Cancel only hides the
        /// dialog; any other response does nothing.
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

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }
    }
}
