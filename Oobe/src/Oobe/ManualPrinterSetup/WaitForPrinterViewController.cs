/*
 * Shows the waiting page while a shared view model waits for the printer. Its property changes
 * become a modal finding-printer dialog, error alerts and the shared cancel confirmation. The
 * static view model is first-time initialized when the wizard session changes and is listened to
 * only while the page is visible. The dialog is shown through a storyboard segue; PrepareForSegue
 * stores it and sets the app delegate's IsAlertDisplaying flag, and hiding it clears both again.
 * Alert buttons carry tags 1 and 2, which pick the view model handler that runs.
 */
using System;

using AppKit;
using Foundation;
using System.ComponentModel;

using Gotham_CustomControls;
using StandardStyles;
using Gotham_Common;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;

namespace Oobe.ManualPrinterSetup
{
    [Register("WaitForPrinterViewController")]
    public class WaitForPrinterViewController : OobeViewController
    {
        static Guid _currentSession;
        static OobeWaitForPrinterViewModel _vm;
        /// <summary>
        /// Non-null only while the finding-printer dialog is presented. It is set in
        /// PrepareForSegue and cleared whenever the dialog is dismissed, so a dismiss is never
        /// attempted twice.
        /// </summary>
        FindingPrinterDialogViewController _findingPrinterVc;
        bool _appeared;
        /// <summary>
        /// Read once when the controller is created; its IsAlertDisplaying flag mirrors whether the
        /// finding-printer dialog is up.
        /// </summary>
        AppDelegate _appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;


        public WaitForPrinterViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WaitForPrinterViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public WaitForPrinterViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeWaitForPrinterViewModel(BaseViewController._logHelper);
            }

        }

        #region Lifecycle events
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            //
            // There are multiple xibs that can share the same view model, so
            // we manually set the current vm when the view loads.
            //

            Wizard.CurrentOobeVm = _vm;
            string msg = _resourceInstance.GetString("FindPrinterSubheader.Text");
            // A missing resource is only logged; the title is still assigned the returned value.
            if (msg == null)
            {
                Console.WriteLine(($"!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'"));
            }
            WaitingForPrinterTitle.StringValue = msg;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            //
            // The view model is probably going to be shared between multiple
            // XIBs, so a session cookie is used to determine if we are
            // coming into the page fresh - and we hear about
            // an outside session change. If this happens
            // do first time initialization of the VM.
            //
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                _vm.FirstTimeInit(Wizard.OobeCommandArgs);
            }

                
            // Paired with the removal in ViewWillDisappear, so the static view model holds at most
            // one handler from this page while it is visible.
            _vm.PropertyChanged += VM_PropertyChanged;
                
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {                
                _appeared = true;
                // Skipped when the window was last miniaturized. Because _appeared is already true
                // by then, this instance never starts the wait.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Unlike on the help pages, Initialize here returns a task, which is awaited
                    // on the main thread.
                    InvokeOnMainThread(async () =>
                    {
                        await _vm.Initialize();
                    });
                }
            }
            
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
            
        }

        #endregion

        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            String prop = e.PropertyName;

            String msg = "Property " + prop + " : ";

            // Every branch either touches views or presents alerts, so the handling runs on the
            // main thread.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    //
                    // The intermediate dialog signifies we're working on something in the 
                    // background. Usually we're waiting for the printer to report back
                    // that it's joined the wifi network.
                    //
                    case "WaitingForData":
                        msg += _vm.WaitingForData;
                        if (_vm.WaitingForData)
                        {
                            // WaitingForData is true here, so this hides the progress indicator
                            // while the dialog is shown.
                            WaitingForPrinterProgress.Hidden = _vm.WaitingForData;
                            
                            PerformSegue("FindingPrinterSegue", this);
                        }
                        else if (_findingPrinterVc != null)
                        {
                            // Clears the flag before dismissing. This branch runs only when a
                            // dialog was presented, so a false value with no dialog open changes
                            // nothing.
                            _appDelegate.IsAlertDisplaying = false;
                            DismissViewController(_findingPrinterVc);
                            _findingPrinterVc = null;
                        }
                        break;

                    //
                    // We either handle the 'oops' scenarios here or handover to the appropriate
                    // 'side window' xib to provide hints.
                    //
                    case "ShowUsbError":
                        if (_vm.ShowUsbError)
                        {
                            var arg = new AlertArguments(AlertStyle.Error,
                                 _resourceInstance.GetString("UsbErrorTitle.Text"),
                                 _resourceInstance.GetString("UsbErrorDesc.Text"));
                            arg.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), 1);
                            arg.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("ShowMeHow.Content"), 2);

                            // Waits for the user's choice. Tag 1 retries USB and tag 2 calls the
                            // connection-check handler; a null result or any other tag calls no
                            // handler.
                            var alertRes = await DisplayAlert(arg);
                            if (alertRes != null)
                            {
                                switch (alertRes.Value)
                                {
                                    case 1:
                                        _vm.OnErrorUSBRetryHandler();
                                        break;
                                    case 2:
                                        _vm.OnErrorCheckConnHandler();
                                        break;
                                }
                            }
                        }
                        break;
            
                    case "ShowEthernetError":
                        if (_vm.ShowEthernetError)
                        {
                            string title = _resourceInstance.GetString("ErrorConnectToNetworkTitle.Text");
                            // The two newlines leave a blank line between the description and the
                            // keep-USB-plugged-in note.
                            string msgs = _resourceInstance.GetString("ErrorConnectToEthernetDesc1.Text") + Environment.NewLine +
                                Environment.NewLine + _resourceInstance.GetString("KeepUsbPluggedIn.Text");
                            AlertArguments aa = new AlertArguments(AlertStyle.Error, title, msgs);
                            aa.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), 1);
                            aa.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("TryWifi.Content"), 2);

                            // Tag 1 retries Ethernet and tag 2 switches to Wi-Fi; a null result
                            // calls neither.
                            var alertRes = await DisplayAlert(aa);
                            if (alertRes != null)
                            {
                                switch (alertRes.Value)
                                {
                                    case 1:
                                        _vm.OnErrorEthernetRetryHandler();
                                        break;
                                    case 2:
                                        _vm.OnErrorTryWifiHandler();
                                        break;
                                }
                            }
                        }
                        break;

                    case "ShowInternetError":
                        if (_vm.ShowInternetError)
                        {

                            string title = _resourceInstance.GetString("ErrorInternetTitle.Text");
                            string internetMsg = _resourceInstance.GetString("ErrorInternetDesc.Text") + System.Environment.NewLine +
                                    _resourceInstance.GetString("ErrorInternetDesc2.Text");

                            AlertArguments aa = new AlertArguments(AlertStyle.Error, title, internetMsg);
                            aa.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1);
                            // With only one button, the result is not examined; OnErrorOkHandler
                            // runs once the alert closes.
                            await DisplayAlert(aa);
                            _vm.OnErrorOkHandler();

                        }
                        break;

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
        /// Records the dialog before it appears, so the WaitingForData and home-button paths can
        /// dismiss it later. IsAlertDisplaying is set at the same time.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            if (segue.Identifier == "FindingPrinterSegue")
            {
                _appDelegate.IsAlertDisplaying = true;
                var vc = segue.DestinationController as FindingPrinterDialogViewController;
                _findingPrinterVc = vc;
            }

        }

        /// <summary>
        /// Closes any open finding-printer dialog and clears the alert flag first, then passes
        /// cancel to the view model, which may raise ShowCancelConfirmation.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            if (_findingPrinterVc != null)
            {
                _appDelegate.IsAlertDisplaying = false;
                DismissViewController(_findingPrinterVc);
                _findingPrinterVc = null;

            }
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Ok confirms the cancel, Install moves to manual install and Cancel hides the dialog; any
        /// other value does nothing.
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

        #region Outlets
        [Outlet]
        ProgressIndicator WaitingForPrinterProgress { get; set; }

        [Outlet]
        StandardStyles.TitleText WaitingForPrinterTitle { get; set; }

        /// <summary>
        /// Disposes and clears each outlet; the null checks make a repeat call harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (WaitingForPrinterProgress != null)
            {
                WaitingForPrinterProgress.Dispose();
                WaitingForPrinterProgress = null;
            }

            if (WaitingForPrinterTitle != null)
            {
                WaitingForPrinterTitle.Dispose();
                WaitingForPrinterTitle = null;
            }
        }
        #endregion

    }
}
