/*
 * Keeps one view model shared by every instance of the page, restarts it with the wizard's command
 * arguments when the wizard's session changes, and starts it on the page's first appearance. While
 * the page is on screen, it listens to the view model's property changes and handles them on the
 * main thread. There they become the status text, the wizard's button labels, visibility and
 * enabling, and alerts whose answers go back to the view model's handlers. Wizard button clicks go
 * the other way, straight to the view model.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// The printer pairing page of the wizard (PairPrinter): runs OobePairingViewModel, shows its
    /// status and answers its error dialogs.
    /// </summary>
    [Register("PairingViewController")]
    public class PairingViewController : OobeViewController
    {
        /// <summary>
        /// Static, so it outlives each controller: a new wizard session id makes ViewWillAppear
        /// call FirstTimeInit, while reappearing within one session keeps the view model's
        /// progress.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Static and made only while still null, so every instance of the page and
        /// Wizard.CurrentOobeVm share one view model.
        /// </summary>
        private static OobePairingViewModel _vm;
        private bool _appeared;

        #region Constructors

        public PairingViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PairingViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public PairingViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if (null == _vm)
            {
                _vm = new OobePairingViewModel(_deviceManager, _logHelper);
            }
        }

        #endregion

        #region View Lifecycle

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
            StatusText.StringValue = string.Empty;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                _vm.FirstTimeInit(Wizard.OobeCommandArgs);
            }

            // Removed again in ViewWillDisappear; because the view model outlives the page,
            // skipping the removal would double every update on the next appearance.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                // Set before the window check, so a first appearance that comes while the window
                // was last miniaturized skips the view model's Initialize, and this controller
                // never runs it later.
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
        }

        #endregion

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;

            // AppKit and wizard controls are updated on the main thread; the lambda is async so it
            // can wait for an alert's answer without blocking the handler.
            InvokeOnMainThread(async () =>
            {
                switch (propName)
                {
                    case nameof(_vm.StatusMessage):
                        StatusText.StringValue = _vm.StatusMessage ?? string.Empty;
                        break;

                    case nameof(_vm.PairingView):
                        // The page shows the buttons of its step: skip, and go on.
                        bool step = _vm.PairingView == PairingView.Pairing || _vm.PairingView == PairingView.Holding || _vm.PairingView == PairingView.Verify;
                        Wizard.LeftButtonText = _resourceInstance.GetString("SkipButton.Content");
                        // Example: Pairing or Holding with ShowSkip shows both skip and continue;
                        // Verify shows only continue; AlreadyPaired is not a step, so only
                        // continue shows; any other view hides both.
                        Wizard.LeftButtonVisible = step && _vm.ShowSkip && _vm.PairingView != PairingView.Verify;
                        Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
                        Wizard.RightButtonVisible = step || _vm.PairingView == PairingView.AlreadyPaired;
                        break;

                    case nameof(_vm.WaitingForData):
                    case nameof(_vm.PairingInProgress):
                        // A change to either flag recomputes one shared state from both, so both
                        // buttons stay disabled until neither waiting nor pairing is true.
                        Wizard.WizardLeftButton.Enabled = Wizard.WizardRightButton.Enabled = !_vm.WaitingForData && !_vm.PairingInProgress;
                        break;

                    case nameof(_vm.ShowPairingSkipModal):
                    case nameof(_vm.ShowHoldingSkipModal):
                        if (_vm.ShowPairingSkipModal || _vm.ShowHoldingSkipModal)
                        {
                            var skip = new AlertArguments(AlertStyle.Warning, _resourceInstance.GetString("SkipButton.Content"), string.Empty);
                            skip.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("SkipButton.Content"), 1);
                            skip.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("Back.Content"), 2);
                            var answer = await DisplayAlert(skip);
                            // Both flags are cleared whatever the answer, and a change back to
                            // false passes the guard above without an alert. Skip answers 1 and
                            // Back answers 2; Back and a null answer only close the alert.
                            _vm.ShowPairingSkipModal = _vm.ShowHoldingSkipModal = false;
                            if (answer?.Value == 1)
                            {
                                await _vm.HandlePairingSkip();
                            }
                        }
                        break;

                    case nameof(_vm.ShowIccFail):
                        if (_vm.ShowIccFail)
                        {
                            bool retry = await ShowIccDialog();
                            _vm.IccFailHandler(retry);
                        }
                        break;

                    case nameof(_vm.ShowNonIccFail):
                        if (_vm.ShowNonIccFail)
                        {
                            // Both failure dialogs return the page to go to and hand it to
                            // PrinterFailureHandler, whose second argument is false here and true
                            // for a lost connection; skip is offered only when ShowSkip allows it.
                            PageSubId subId = await ShowNonIccDialog(null, null, _vm.ShowSkip);
                            _vm.PrinterFailureHandler(subId, false);
                        }
                        break;

                    case nameof(_vm.ShowLostConnectionError):
                        if (_vm.ShowLostConnectionError)
                        {
                            PageSubId subId = await ShowLostConnectionDialog(null, null, PageId.OobePairing);
                            _vm.PrinterFailureHandler(subId, true);
                        }
                        break;
                }
            });
        }

        #region Button Handlers

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            (_vm as CancelPageViewModel).CancelButtonHandler();
        }

        public override void HandleLeftButtonClick(object sender, EventArgs args)
        {
            _vm.LeftButtonHandler();
        }

        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            _vm.MiddleButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.RightButtonHandler();
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms the cancel, Cancel only hides the dialog, and any other response is
            // ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                (_vm as CancelPageViewModel).CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                (_vm as CancelPageViewModel).HideCancelDialog();
            }
        }

        #endregion

        [Outlet]
        StandardStyles.BodyText StatusText { get; set; }
    }
}
