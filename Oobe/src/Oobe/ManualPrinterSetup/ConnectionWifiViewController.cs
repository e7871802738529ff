/*
 * Runs one wizard page built around a Yes/No choice. Radio clicks and wizard button clicks go to a
 * view model, and the model's property changes are copied back onto the controls. The view model
 * and the last seen session Guid are static, so the model is built once and FirstTimeInit runs
 * only when the wizard's session changes. The PropertyChanged subscription is added in
 * ViewWillAppear and removed in ViewWillDisappear. Choosing Yes hides the radio buttons and shows
 * four HTML notes, one of which has a link that opens a laser help alert through the model.
 */
using System;
using AppKit;
using Foundation;
using System.ComponentModel;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using CoreGraphics;
using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
    [Register("ConnectionWifiViewController")]
    public partial class ConnectionWifiViewController : OobeViewController
    {
        /// <summary>
        /// Session Guid last seen by any instance of this page; ViewWillAppear compares the
        /// wizard's session against it to decide whether the shared model needs FirstTimeInit.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// A single view model shared by every instance of this page, so its state carries over
        /// when a new controller is created for the same page.
        /// </summary>
        static OobeConnectionWifiViewModel _vm;
        /// <summary>
        /// Per instance, so the setup in ViewDidAppear runs at most once for each controller.
        /// </summary>
        bool _appeared;

        public ConnectionWifiViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConnectionWifiViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ConnectionWifiViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Only the first instance to be constructed creates the model; later instances reuse
            // it together with the state it already holds.
            if (_vm is null)
                _vm = new OobeConnectionWifiViewModel(_deviceManager, _logHelper);
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;

            Wizard.LeftButtonText = _resourceInstance.GetString("Back.Content");

            WifiClientConnection2.StringValue = _resourceInstance.GetString("WifiClientConnection2.Text");
            YesRB.Title = _resourceInstance.GetString("Yes.Content");
            NoRB.Title = _resourceInstance.GetString("No.Content");
            var webText = _resourceInstance.GetString("WifiConnTouch1Note.Text");
            // Each note is rendered as HTML in an embedded web view, and all four use the same
            // font arguments.
            WifiConnTouch1Note.SetWebViewContent(webText, true, false, @"HPSimplified-Light", 15, 1.7);

            webText = _resourceInstance.GetString("WifiYesTouch2.Text");
            WifiYesTouch2.SetWebViewContent(webText, true, false, @"HPSimplified-Light", 15, 1.7);

            webText = _resourceInstance.GetString("WifiYesAfter.Text");
            WifiYesAfter.SetWebViewContent(webText, true, false, @"HPSimplified-Light", 15, 1.7);

            webText = _resourceInstance.GetString("WifiConnLaser.Text");
            // Rewrites the link's NavigateUri attribute into an Id, so the LinkIdEvent handler
            // below can match it by the Id LaserHelp.
            webText = webText.Replace("NavigateUri='#LaserHelp'", "Id=LaserHelp");
            WifiConnLaser.SetWebViewContent(webText, true, false, @"HPSimplified-Light", 15, 1.7);
            // Setting the flag raises a property change, and VM_PropertyChanged answers it by
            // building and showing the laser help alert.
            WifiConnLaser.LinkIdEvent += (sender, e) =>
            {
                if (e.Id.Equals("LaserHelp"))
                    _vm.DisplayLaserHelpOverlay = true;
            };

            // Starts hidden and is shown only when the model reports DisplayHelpButton as true.
            HelpButton.Hidden = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            
            // A new wizard session, meaning a Guid different from the stored one, resets the
            // shared model through FirstTimeInit; coming back to this page within the same session
            // keeps the model's state.
            if (!this.Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = this.Wizard.OobeSession;
                OobeExtCommandEventArgs args = this.Wizard?.OobeCommandArgs;

                _vm.FirstTimeInit(args);
            }

            // Paired with the removal in ViewWillDisappear, so the static model holds this handler
            // only while the page is visible and each appearance adds exactly one subscription.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;

                // _appeared is already set at this point, so if the window was last miniaturized,
                // this instance skips the rest of the one-time setup, including the help button
                // handler and _vm.Initialize.
                if (LastNSWinState == LAST_NSWIN_STATE.Did_Miniaturize)
                    return;

                // The page starts with the radio buttons showing and the Yes instructions hidden.
                ShowBottomText(false);

                // Attached inside the once-only block, so later appearances of the same controller
                // do not add the handler a second time.
                HelpButton.Activated += (sender, e) => { _vm.MoreHelpButtonHandler(); };
                _vm.Initialize();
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
            string msg = $"Property {prop} : ";
            // Controls are updated on the main thread whichever thread raised the change; the
            // lambda is async only so the laser help alert can be awaited.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "EnableContinueButton":
                        msg += _vm.EnableContinueButton.ToString();
                        Wizard.WizardRightButton.Enabled = _vm.EnableContinueButton;
                        break;
                    case "ShowBackButton":
                        msg += _vm.ShowBackButton.ToString();
                        Wizard.LeftButtonVisible = _vm.ShowBackButton;
                        break;
                    case "DisplayHelpButton":
                        msg += _vm.DisplayHelpButton.ToString();
                        HelpButton.Hidden = !_vm.DisplayHelpButton;
                        break;
                    case "YesSelected":
                        msg += _vm.YesSelected.ToString();
                        // Copies the model's value into the button and, when Yes is true, switches
                        // the page to the instruction view.
                        YesRB.State = (_vm.YesSelected ? NSCellStateValue.On : NSCellStateValue.Off);
                        ShowBottomText(_vm.YesSelected);
                        break;
                    case "NoSelected":
                        msg += _vm.NoSelected.ToString();
                        NoRB.State = (_vm.NoSelected ? NSCellStateValue.On : NSCellStateValue.Off);
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();

                        // Only a true value opens the dialog; a false value does nothing here.
                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);
                        break;
                    case "DisplayLaserHelpOverlay":
                        msg += _vm.DisplayLaserHelpOverlay.ToString();
                        // Clearing the flag further down raises this case again, and that second
                        // pass leaves here without showing another alert.
                        if (!_vm.DisplayLaserHelpOverlay)
                            break;

                        string laserHelpBody = _resourceInstance.GetString("WifiLaserHelpStep1.Text");
                        // The four step strings are joined with a blank line between each pair:
                        // step 1, blank line, step 2, blank line, and so on up to step 4.
                        laserHelpBody += Environment.NewLine + Environment.NewLine;
                        laserHelpBody += _resourceInstance.GetString("WifiLaserHelpStep2.Text");
                        laserHelpBody += Environment.NewLine + Environment.NewLine;
                        laserHelpBody += _resourceInstance.GetString("WifiLaserHelpStep3.Text");
                        laserHelpBody += Environment.NewLine + Environment.NewLine;
                        laserHelpBody += _resourceInstance.GetString("WifiLaserHelpStep4.Text");

                        AlertArguments alertArgs = new AlertArguments(Gotham_CustomControls.AlertStyle.Information,
                                                                    _resourceInstance.GetString("WifiConnLaserHelpHeader.Text"),
                                                                    laserHelpBody,
                                                                    null);
                        alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"),
                                                                            1, true, true);

                        // The flag stays true while the alert is open and is set back to false
                        // only after it closes, so a later link click can raise it again.
                        await DisplayAlert(alertArgs);

                        _vm.DisplayLaserHelpOverlay = false;
                        break;
                    case "TextHeader":
                        msg += _vm.TextHeader;
                        HowToConnectHeader.StringValue = _vm.TextHeader;
                        break;
                    case "IsYesSelection":
                        msg += _vm.IsYesSelection.ToString();
                        if (!_vm.IsYesSelection)
                            break;
                        break;
                    case "WaitingForSomeTime":
                        msg += _vm.WaitingForSomeTime.ToString();
                        if (!_vm.WaitingForSomeTime)
                            break;
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Shows or hides the body text below based on user selection
        /// </summary>
        /// <param name="ShowIt">True if the user selected 'Yes'</param>
        private void ShowBottomText(bool ShowIt)
        {
            // When ShowIt is true, the body text is replaced by the Yes text, both radio buttons
            // are hidden and the four HTML notes are shown; when false, the question text and
            // radio buttons come back and the notes are hidden.
            WifiClientConnection2.StringValue = ShowIt ? _resourceInstance.GetString("WifiConnYes_v2.Text") :
                                                         _resourceInstance.GetString("WifiClientConnection2.Text");
            YesRB.Hidden = ShowIt;
            NoRB.Hidden = ShowIt;
            WifiConnTouch1Note.Hidden = !ShowIt;
            WifiYesTouch2.Hidden = !ShowIt;
            WifiYesAfter.Hidden = !ShowIt;
            WifiConnLaser.Hidden = !ShowIt;
        }

        #region cancel and back button handlers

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
            // Three responses map to model handlers; any other value is ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
                _vm.CancelConfirmedHandler();
            else if (args.Value == ConfirmCancelResponse.Install)
                _vm.ManualInstallHandler();
            else if (args.Value == ConfirmCancelResponse.Back)
                _vm.HideCancelDialog();
        }

        #endregion

        #region radio button handler

        [Action("OnRadio_Checked:")]
        private void OnRadio_Checked(NSObject sender)
        {
            var radioButton = sender as NSButton;

            // The two buttons are told apart by Tag, so YesRB and NoRB must carry different tags.
            // The clicked button's state sets its own flag and the other flag gets the opposite;
            // for example, clicking No so it turns On gives NoSelected true and YesSelected false.
            // A sender with any other tag changes neither flag but still reaches
            // RadioButtonHandler.
            if (radioButton.Tag == YesRB.Tag)
            {
                _vm.YesSelected = radioButton.State == NSCellStateValue.On;
                _vm.NoSelected = !_vm.YesSelected;
            }
            else if (radioButton.Tag == NoRB.Tag)
            {
                _vm.NoSelected = radioButton.State == NSCellStateValue.On;
                _vm.YesSelected = !_vm.NoSelected;
            }
            _vm.RadioButtonHandler();
        }
        #endregion
    }
}
