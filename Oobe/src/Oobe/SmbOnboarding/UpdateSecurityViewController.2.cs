/*
 * Shows a wizard screen asking the user to enable a newer security protocol, and passes the user's
 * choices to an OobeUpdateSecurityViewModel. ViewWillAppear creates the view model on first use,
 * fills the text, initializes it with the wizard's arguments and subscribes to its events;
 * ViewWillDisappear removes those same subscriptions. ViewDidAppear starts the view model's
 * asynchronous Initialize on the first appearance only. Button handlers forward to the view model,
 * and its property changes come back through VM_PropertyChanged to show dialogs on the main
 * thread.
 */
using System;
using System.ComponentModel;

using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;

using IXVEVO.ExtensionsVm.OobeSetup;
using StandardStyles;

namespace Oobe.SmbOnboarding
{
    [Register("UpdateSecurityViewController")]
    public class UpdateSecurityViewController : OobeViewController
    {
        [Outlet] NSTextField Text { get; set; }
        [Outlet] TitleText Title { get; set; }
        /// <summary>
        /// Static, so one value is shared by every instance of this controller; it is overwritten
        /// with the wizard's session on each appearance.
        /// </summary>
        static Guid _currentSession;

        private bool _appeared;
        private OobeUpdateSecurityViewModel _vm;

        public UpdateSecurityViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public UpdateSecurityViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public UpdateSecurityViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The view model is created once and kept across appearances, but FirstTimeInit below
            // still runs on every ViewWillAppear.
            if (_vm == null)
            {
                _vm = new OobeUpdateSecurityViewModel(_logHelper);
            }
            Title.StringValue = "You must enable the latest security for your printer";
            // The newline argument is used twice, so the two sentences are separated by a blank
            // line.
            Text.StringValue = string.Format("{0}{1}{1}{2}", "We noticed an older security protocol is on your computer. To access key steps of our guided setup and all available printer features and benefits, enable the latest security protocol (TLS 1.2).", Environment.NewLine, "If you don't enable this protocol, some features will be unavailable or restricted. Select Enable to get the latest protocol and secure your experience");

            _currentSession = Wizard.OobeSession;
            var args = Wizard.OobeCommandArgs;
            _vm.FirstTimeInit(args);

            // These subscriptions are added on every appearance and removed in ViewWillDisappear;
            // without that removal, each handler would run once per past appearance.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            // The flag is set before the state check, so if the window was last miniaturized on
            // the first appearance, Initialize is not run on any later appearance.
            if (!_appeared)
            {
                _appeared = true;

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
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = $"Property {prop} : ";
            // The switch runs on the main thread, so the dialogs and alerts it opens are shown
            // there.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(_vm.ShowCancelConfirmation):
                        msg += _vm.ShowCancelConfirmation.ToString();
                        // Only a true value opens the dialog; a change back to false does nothing
                        // here.
                        if (_vm.ShowCancelConfirmation == true)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case nameof(_vm.ShowUpdateSuccess):
                        msg += _vm.ShowUpdateSuccess.ToString();
                        if (_vm.ShowUpdateSuccess == true)
                        {
                            var alertMessage = new AlertArguments(AlertStyle.Success, string.Empty, "Security Enabled!");
                            alertMessage.AddButton(AlertButtonStyle.Primary, "Continue", 1, true, true);
                            // ContinueButtonHandler runs only after the awaited alert completes.
                            await DisplayAlert(alertMessage);
                            _vm.ContinueButtonHandler();
                        }
                        break;

                    default:
                        // Any other property name only adds to the message text and triggers no UI
                        // change.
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
            try
            {
                // Exceptions from the view model are logged here and do not propagate out of the
                // button event.
                _vm.UpdateButtonHandler();
            }
            catch (Exception ex)
            {
                _logHelper?.LogException(() => { return "UpdateSecurityViewController-HandleRightButtonClick" + ex.Message; }, ex);
            }
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Only these three responses are handled; any other value is ignored.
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

        void ReleaseDesignerOutlets()
        {
            // Each outlet is disposed and then set to null, so a repeated call skips it.
            if (Title != null)
            {
                Title.Dispose();
                Title = null;
            }

            if (Text != null)
            {
                Text.Dispose();
                Text = null;
            }
        }

    }
}
