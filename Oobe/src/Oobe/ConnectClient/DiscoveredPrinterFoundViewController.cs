/*
 * Shows the printer-found step of the setup wizard and copies a shared view model into properties
 * that the interface binds to. ViewWillAppear either starts the view model fresh when the wizard's
 * session id has changed or re-inits it on return, then subscribes to its changes. ViewDidAppear
 * runs the one-time initialization and copies the title flag and model name, and ViewWillDisappear
 * unsubscribes. Change notifications are handled on the main thread and can open or dismiss the
 * no-online-printer sheet or show the cancel confirmation. Wizard buttons and sheet events go to
 * the view model's handlers.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using IXVEVO.ExtensionsVm.Abstractions;
using Gotham_CustomControls;
using StandardStyles;
using IXVEVO.Jarvis.DeviceSvcs;
using System.ComponentModel;

namespace Oobe.ConnectClient
{
    [Register("DiscoveredPrinterFoundViewController")]
    public class DiscoveredPrinterFoundViewController : OobeViewController
    {
        /// <summary>
        /// Guards ViewDidAppear so its setup, including hooking up the click handler, runs at most
        /// once per controller instance.
        /// </summary>
        private bool _appeared = false;
        private bool _hideFoundTitle = false;
        /// <summary>
        /// Set while the no-online-printer sheet is up, so that backing out of the cancel
        /// confirmation can bring the sheet back.
        /// </summary>
        private bool _noOnlinePrinterShown = false;
        private bool _hideChangePrinter;

        /// <summary>
        /// Static, so it outlives this controller: a later controller in the same session takes the
        /// InitOnBack path.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Created by the first controller instance with that instance's device manager and log
        /// helper; later instances share the same view model.
        /// </summary>
        private static OobeDiscoveredPrinterFoundViewModel _vm;
        private NoOnlinePrinterDialogViewController _noOnlineDialog;

        /// <summary>
        /// Raises the change notifications by hand, so anything bound to this exported key sees
        /// each change.
        /// </summary>
        [Export("HideFoundTitle")]
        public bool HideFoundTitle
        {
            get { return _hideFoundTitle; }
            set
            {
                WillChangeValue("HideFoundTitle");
                _hideFoundTitle = value;
                DidChangeValue("HideFoundTitle");
            }
        }

        private string _printerModelName;

        /// <summary>
        /// Exported with manual change notifications, like HideFoundTitle, so the bound model-name
        /// field updates.
        /// </summary>
        [Export("PrinterModelName")]
        public string PrinterModelName
        {
            get { return _printerModelName;  }
            set
            {
                WillChangeValue("PrinterModelName");
                _printerModelName = value;
                DidChangeValue("PrinterModelName");
            }
        }

        public DiscoveredPrinterFoundViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public DiscoveredPrinterFoundViewController (NSCoder coder) : base (coder)
        {
            Initialize();   
        }

        private void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeDiscoveredPrinterFoundViewModel(_deviceManager, _logHelper);
            }
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            PrinterFoundTitle.Font = NSFont.FromFontName("HPSimplified-Regular", 32);
            PrinterFoundTitle.StringValue = _resourceInstance.GetString("PrinterFoundTitle.Text");

            PrinterFoundDesc_v2.Font = NSFont.FromFontName("HPSimplified-Light", 22);
            PrinterFoundDesc_v2.StringValue = _resourceInstance.GetString("DiscoveredPrinterFoundDesc.Text");

            ChangePrinter.Title = _resourceInstance.GetString("PrinterFoundChange.Content");
            ChangePrinter.Font = NSFont.FromFontName("HPSimplified-Regular", 16);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The first appearance in a new session runs FirstTimeInit with the wizard's command
            // arguments, while any later appearance in the same session runs InitOnBack.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs e = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(e);
            }
            else
            {
                _vm.InitOnBack();
            }
            // Paired with the removal in ViewWillDisappear, so the shared view model reports only
            // to a visible controller.
            _vm.PropertyChanged += VM_PropertyChanged;


        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // Initialization is skipped if the window's last recorded state is
                // Did_Miniaturize; _appeared is already true, so it is not retried later.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {

                    _vm.Initialize();
                    // A device with an empty IP address that reports a USB connection always shows
                    // the found title; in every other case the view model's flag decides.
                    if (_vm.CurrentDevice != null && _vm.CurrentDevice.IpAddress.Length <= 0 && _vm.CurrentDevice.Discovery.IsUsbConnected)
                    {
                        HideFoundTitle = false;
                    }
                    else
                    {
                        HideFoundTitle = _vm.HideFoundTitle;
                    }

                    PrinterModelName = _vm.PrinterModelName;
                    // Subscribed only inside the _appeared guard, so one click calls the handler
                    // once for this instance.
                    ChangePrinter.HyperlinkTextButton_Click += (sender, args) => { _vm.ChangePrinterButtonHandler(); };
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }


        /// <summary>
        /// Applies each change on the main thread through InvokeOnMainThread; the property name and
        /// the value that was handled build up msg, which is written to the console.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            this.InvokeOnMainThread(() => 
           {
                switch (prop)
                {
                case "HideFoundTitle":
                {
                    msg += _vm.HideFoundTitle.ToString();
                            // Same USB rule as in ViewDidAppear, so a USB-only device keeps its
                            // title when the view model changes the flag.
                            if (_vm.CurrentDevice != null && _vm.CurrentDevice.IpAddress.Length <= 0 && _vm.CurrentDevice.Discovery.IsUsbConnected)
                            {
                                HideFoundTitle = false;
                            }
                            else
                            {
                                HideFoundTitle = _vm.HideFoundTitle;
                            }
                    
                    break;
                }
                case "PrinterModelName":
                {
                    msg += _vm.PrinterModelName;
                    PrinterModelName = _vm.PrinterModelName;
                    break;
                }
                case "NoOnlinePrinter":
                {
                    msg += _vm.NoOnlinePrinter.ToString();
                            // True opens the sheet through the segue, which PrepareForSegue
                            // captures; false dismisses the sheet only if one was captured, then
                            // forgets it.
                            if (_vm.NoOnlinePrinter)
                            {
                                PerformSegue("NoOnlinePrinterDialogSegue", this);
                            }
                            else if (_noOnlineDialog != null)
                            {
                                DismissViewController(_noOnlineDialog);
                                _noOnlineDialog = null;
                            }
                            break;
                    }
                case "ShowCancelConfirmation":
                    {
                        msg += _vm.ShowCancelConfirmation.ToString();
                            if (_vm.ShowCancelConfirmation)
                            {
                                // Passes the view model, so the confirmation's answer comes back
                                // through HandleConfirmCancelClick.
                                Wizard.DisplayCancelConfirmation(_vm);
                            }
                            break;
                    }
                default:
                    msg += "unhandled";
                        break;

                   }
                


            });
            Console.WriteLine(msg);
        }


        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // Captures the sheet so the property handler can dismiss it later, and sends the
            // sheet's buttons to the view model.
            if (segue.Identifier == "NoOnlinePrinterDialogSegue")
            {
                _noOnlinePrinterShown = true;
                _noOnlineDialog = segue.DestinationController as NoOnlinePrinterDialogViewController;
                _noOnlineDialog.ResourceInstance = _resourceInstance;
                _noOnlineDialog.ExitSetupEvent += (sheet, e) =>
                {
                    // NoOnlinePrinter is cleared before cancelling; _noOnlinePrinterShown stays
                    // true, so backing out of the confirmation can show the sheet again.
                    _vm.NoOnlinePrinter = false;
                       _vm.CancelButtonHandler();
                };

                _noOnlineDialog.TryAgainEvent += (sheet, e) =>
                {
                    // Cleared so that backing out of a later confirmation does not reopen this
                    // sheet.
                    _noOnlinePrinterShown = false;
                       _vm.TryAgainHandler();
                };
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

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
                // Ok confirms the cancel, Install switches to manual install and Cancel hides the
                // dialog; any other value does nothing.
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

                    // If the sheet had been up, NoOnlinePrinter is set false and then true, so a
                    // change is reported even though its final value is true.
                    if (_noOnlinePrinterShown)
                    {
                        _noOnlinePrinterShown = false;
                        _vm.NoOnlinePrinter = false;
                        _vm.NoOnlinePrinter = true;
                    }
                }
            
        }

        [Outlet]
        HyperlinkTextButton ChangePrinter { get; set; }

        [Outlet]
        BodyText PrinterFoundDesc_v2 { get; set; }

        [Outlet]
        TitleText PrinterFoundTitle { get; set; }

        [Outlet]
        SubtitleText PrinterName { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and then clears it, so a repeat call skips
        /// outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ChangePrinter != null)
            {
                ChangePrinter.Dispose();
                ChangePrinter = null;
            }
            if (PrinterFoundDesc_v2 != null)
            {
                PrinterFoundDesc_v2.Dispose();
                PrinterFoundDesc_v2 = null;
            }
            if (PrinterFoundTitle != null)
            {
                PrinterFoundTitle.Dispose();
                PrinterFoundTitle = null;
            }
            if (PrinterName != null)
            {
                PrinterName.Dispose();
                PrinterName = null;
            }
        }
    }
}
