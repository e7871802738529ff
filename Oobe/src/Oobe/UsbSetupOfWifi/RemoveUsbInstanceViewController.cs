/*
 * Runs a macOS setup-wizard page that walks the user through removing a USB print queue, filling
 * three steps of HTML text from resources and from a view model kept in a static field that all
 * instances share. ViewDidLoad sets the fixed texts and hands the view model to the wizard.
 * ViewWillAppear runs FirstTimeInit once per wizard session and subscribes to PropertyChanged,
 * which ViewWillDisappear drops, and ViewDidAppear starts the view model once per instance.
 * Property changes then rewrite steps two and three when a fax queue for the same printer exists,
 * enable Continue once the Print & Scan pane has been opened, and show a failure alert. Wizard
 * buttons and the cancel dialog's answer go back to view model handlers.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using HPResourceInstance.Abstractions;
using Oobe;
using StandardStyles;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.DataCollection;

namespace Oobe.UsbSetupOfWifi
{
    /// <summary>
    /// Registered under this name with the Objective-C runtime, so a nib or storyboard can create
    /// the class.
    /// </summary>
    [Register("RemoveUsbInstanceViewController")]
    public class RemoveUsbInstanceViewController : OobeViewController
    {
        #region Object Members

        #region Static Fields

        /// <summary>
        /// Session last seen across all instances, initially Guid.Empty; a different wizard session
        /// value triggers FirstTimeInit once.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// One view model for every instance of this controller, created by the first constructor
        /// to run.
        /// </summary>
        private static OobeRemoveUSBInstanceViewModel _vm;

        #endregion


        #region Instance Fields

        #pragma warning disable 169

        /// <summary>
        /// Set on the first ViewDidAppear of this instance, so that instance starts the view model
        /// only once.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Result of the last fax queue lookup; it keeps its previous value when no printer display
        /// name is available.
        /// </summary>
        private Boolean _isFaxInstalled;
        /// <summary>
        /// Name of the fax queue found by IsFaxInstalled, used in the step-three text; it is left
        /// unchanged when no queue matches.
        /// </summary>
        private string _faxQueueName;

        #pragma warning restore 169

        #endregion

        #endregion


        #region Constructors

        /// <summary>
        /// Used by the runtime when it wraps an existing native object.
        /// </summary>
        public RemoveUsbInstanceViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Called when the controller is loaded from an archived nib or storyboard.
        /// </summary>
        [Export("initWithCoder:")]
        public RemoveUsbInstanceViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Creates the controller in code, passing "NSView" and the main bundle to the base
        /// constructor.
        /// </summary>
        public RemoveUsbInstanceViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Shared by all constructors; only the first call builds the view model, using the device
        /// manager and log helper from BaseViewController.
        /// </summary>
        private void Initialize()
        {
            if (null == _vm)
            {
                _vm = new OobeRemoveUSBInstanceViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }
        }


        #endregion


        #region Methods

        #region Protected Methods

        /// <summary>
        /// Fills the parts of the page that do not depend on the printer; step two's body is left
        /// for the LocateUSBPrinterDetailsText change.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Wizard.CurrentOobeVm = _vm;

            string title = _resourceInstance.GetString("RemoveUSBTitle_Mac");
            // A null title is only logged, and the assignment below still runs with it.
            if (title == null)
            {
                // To handle any possible condition where the resource strings are not available in design time
                Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
            }

            RemoveUsbInstanceTitle.StringValue = title;

             // An exception from any step stops the remaining SetWebViewContent calls in this
             // block and is written to the console; the right button is disabled either way.
             try
             {
                RemoveUsbStepOne.SetWebViewContent(_resourceInstance.GetString("RemoveUSBStep1_Mac"), true, false, "HPSimplified-Light", 15, 1.7);
                RemoveUsbStepThree.SetWebViewContent(_resourceInstance.GetString("RemoveUSBStep3_Mac"), true, false, "HPSimplified-Light", 15, 1.7);

                // Step headings use size 20 and step bodies size 15.
                RemoveUsbStepOneHead.SetWebViewContent(_resourceInstance.GetString("SubHeadLaunch.Text"), true, false, "HPSimplified-Light", 20, 1.7);
                RemoveUsbStepTwoHead.SetWebViewContent(_resourceInstance.GetString("SubHeadSelect.Text"), true, false, "HPSimplified-Light", 20, 1.7);
                RemoveUsbStepThreeHead.SetWebViewContent(_resourceInstance.GetString("SubHeadRemove.Text"), true, false, "HPSimplified-Light", 20, 1.7);

             }catch(Exception ex){
                Console.WriteLine(ex.Message);
            }

            // Continue stays disabled until the WasOpenSettingsLaunched case turns it on.
            Wizard.WizardRightButton.Enabled = false;
        }

        /// <summary>
        /// Unlike the first-appearance work, the subscription runs on every appearance and pairs
        /// with the removal in ViewWillDisappear.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Runs FirstTimeInit with the wizard's command arguments only when the session differs
            // from the one last stored.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                var cmdArgs = Wizard.OobeCommandArgs;
                _vm.FirstTimeInit(cmdArgs);
            }


            _vm.PropertyChanged += VM_PropertyChanged;
        }

        /// <summary>
        /// Declared async void because the override returns nothing. Initialize is awaited and
        /// skipped if the window was last miniaturized, and since _appeared is set first, this
        /// instance does not try it again.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                    await _vm.Initialize();

            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        #endregion


        #region Private Methods

        // Event handlers
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is captured here and handled on the main thread, where outlets may
            // be changed; names not listed change nothing on screen.
            string prop = e.PropertyName;
            string msg = $"Property {prop} : ";

            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(OobeRemoveUSBInstanceViewModel.ShowCancelConfirmation):

                        msg += $"{_vm.ShowCancelConfirmation}";

                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);

                        break;

                    // Only enables Continue; a false value leaves the button as it is.
                    case nameof(OobeRemoveUSBInstanceViewModel.WasOpenSettingsLaunched):
                        if (_vm.WasOpenSettingsLaunched)
                        {
                            Wizard.WizardRightButton.Enabled = true;
                        }
                        break;


                    case nameof(OobeRemoveUSBInstanceViewModel.LocateUSBPrinterDetailsText):

                        // Null or empty details text is ignored. With a display name, the print
                        // queues are searched for a fax queue of the same printer. Example:
                        // display name "Office 1" with queues "Office 1" and "Office 1 Fax" finds
                        // "Office 1 Fax", and the page switches to the fax variant.
                        if (!string.IsNullOrEmpty(_vm.LocateUSBPrinterDetailsText))
                        {
                            if (!string.IsNullOrEmpty(_vm.PrinterDisplayName))
                            {
                                _isFaxInstalled = IsFaxInstalled(_vm.PrinterDisplayName);
                            }
                            if (_isFaxInstalled)
                            {
                                string title = _resourceInstance.GetString("RemoveUSBFaxTitle_Mac");
                                RemoveUsbInstanceTitle.StringValue = title;

                                RemoveUsbStepTwoHead.SetWebViewContent(_resourceInstance.GetString("SubHeadRemovePrinter.Text"), true, false, "HPSimplified-Light", 20, 1.7);

                                // In the fax variant, step two holds the details text followed by
                                // the step-three resource string. Step three is the step-two
                                // format string with " (queue name)" filled in, followed by the
                                // step-three string again.
                                string bodytext = _vm.LocateUSBPrinterDetailsText +  _resourceInstance.GetString("RemoveUSBStep3_Mac");
                                RemoveUsbStepTwo.SetWebViewContent(bodytext, true, false, "HPSimplified-Light", 15, 1.7);
                                RemoveImageStepTwo.Image = NSImage.ImageNamed("oobe_delete_usb_fax_instance_two.png");

                                RemoveUsbStepThreeHead.SetWebViewContent(_resourceInstance.GetString("SubHeadRemoveFax.Text"), true, false, "HPSimplified-Light", 20, 1.7);
                                string bodytext2 = string.Format(_resourceInstance.GetString("RemoveUSBStep2_Mac"), " (" + _faxQueueName + ")") + _resourceInstance.GetString("RemoveUSBStep3_Mac");
                                RemoveUsbStepThree.SetWebViewContent(bodytext2, true, false, "HPSimplified-Light", 15, 1.7);
                                RemoveImageStepThree.Image = NSImage.ImageNamed("oobe_delete_usb_fax_instance_three.png");

                                // Leaves the switch; the else branch puts the details text alone
                                // in step two.
                                break;
                            }
                            else
                            {
                                RemoveUsbStepTwo.SetWebViewContent(_vm.LocateUSBPrinterDetailsText, true, false, "HPSimplified-Light", 15, 1.7);
                            }
                        }

                        break;

                    case nameof(OobeRemoveUSBInstanceViewModel.ShowRemoveUsbInstanceFailedDialog):
                        msg += $"{_vm.ShowRemoveUsbInstanceFailedDialog}";

                        // Warning alert with the view model's error text. The primary button opens
                        // Print & Scan, sets WasOpenSettingsLaunched, and calls the dismiss
                        // handler; the Close button (id 2) is handled after the await.
                        if (_vm.ShowRemoveUsbInstanceFailedDialog)
                        {
                            AlertArguments alertArgInstallFailed = new AlertArguments(
                            AlertStyle.Warning,
                            _resourceInstance.GetString("RemoveUSBTitle_Mac"),
                            _vm.RemoveUSBInstancesErrorText);

                            alertArgInstallFailed.AddButton(AlertButtonStyle.Primary,
                            _resourceInstance.GetString("PrintersAndScannersBtn"),
                            1,
                            true,
                            true,
                                (alert) => {
                                    SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrintAndScan);

                                    _vm.WasOpenSettingsLaunched = true;
                                    _vm.RemoveUsbInstanceFailedDialogDismissHandler();

                                });

                            // The Close label comes from the common UI resource module rather than
                            // from this page's resources.
                            IResourceInstance commonUiResources = ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi);
                            alertArgInstallFailed.AddButton(AlertButtonStyle.Secondary,
                                                                commonUiResources.GetString("CloseButton.Text"),
                                                                2,
                                                                true,
                                                                true,
                                                                null);

                            var result = await DisplayAlert(alertArgInstallFailed);
                            // A null result or any other id leaves the dismiss handler uncalled
                            // here; the primary button calls it in its own callback.
                            if (result != null && result.Value == 2)
                            {
                                _vm.RemoveUsbInstanceFailedDialogDismissHandler();
                            }

                        }
                        break;


                    default:
                        msg += "unhandled";
                        break;


                }
            });
         }

        /// <summary>
        /// Lists the local print queues through PrintCore and returns true at the first queue whose
        /// name contains DeviceName (case-sensitive) and also contains "fax" in any case, storing
        /// that queue's name in _faxQueueName.
        /// </summary>
        private Boolean IsFaxInstalled(string DeviceName)
        {
            Boolean hasFaxInstance = false;

            PrintCore.PMPrinter[] printerList;
            PrintCore.PMServer.CreatePrinterList(out printerList);
            var printerQueueList = new System.Collections.Generic.List<PrintCore.PMPrinter>(printerList);

            foreach (var instance in printerQueueList)
            {
                if (instance.Name.Contains(DeviceName) && instance.Name.IndexOf("fax", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    hasFaxInstance = true;
                    _faxQueueName = instance.Name;
                    break;
                }

            }

            return hasFaxInstance;
        }

        /// <summary>
        /// The Home button asks the view model to start cancelling.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// The wizard's right button moves on through the view model.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }

        /// <summary>
        /// Opens Print &amp; Scan directly, marks settings as launched so the
        /// WasOpenSettingsLaunched case can enable Continue, and sends a button-click UI event for
        /// the current screen to DataCollector.
        /// </summary>
        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrintAndScan);

            _vm.WasOpenSettingsLaunched = true;
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen
                                                                , "HardwareSetup-v01", "/", null, "PrintersAndScanners", null, null);

        }

        /// <summary>
        /// Maps the cancel dialog's answer to a view model handler; any other response value is
        /// ignored.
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
            else if (args.Value == ConfirmCancelResponse.None)
            {
                _vm.HideCancelDialog();
            }
        }
        #endregion

        #endregion


        #region Outlets

        [Outlet]
        private GreyButtonWithText ConnectedPrintersBtn { get; set; }

        [Outlet]
        private NSImageView RemoveImageStepOne { get; set; }

        [Outlet]
        private NSImageView RemoveImageStepThree { get; set; }

        [Outlet]
        private NSImageView RemoveImageStepTwo { get; set; }

        [Outlet]
        private TitleText RemoveUsbInstanceTitle { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView RemoveUsbStepOne { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView RemoveUsbStepOneHead { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView RemoveUsbStepThree { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView RemoveUsbStepThreeHead { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView RemoveUsbStepTwo { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView RemoveUsbStepTwoHead { get; set; }

        /// <summary>
        /// Disposes every outlet that is set and clears its property; the null checks prevent a
        /// second dispose.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ConnectedPrintersBtn != null)
            {
                ConnectedPrintersBtn.Dispose();
                ConnectedPrintersBtn = null;
            }

            if (RemoveImageStepOne != null)
            {
                RemoveImageStepOne.Dispose();
                RemoveImageStepOne = null;
            }

            if (RemoveImageStepThree != null)
            {
                RemoveImageStepThree.Dispose();
                RemoveImageStepThree = null;
            }

            if (RemoveImageStepTwo != null)
            {
                RemoveImageStepTwo.Dispose();
                RemoveImageStepTwo = null;
            }

            if (RemoveUsbInstanceTitle != null)
            {
                RemoveUsbInstanceTitle.Dispose();
                RemoveUsbInstanceTitle = null;
            }

            if (RemoveUsbStepOne != null)
            {
                RemoveUsbStepOne.Dispose();
                RemoveUsbStepOne = null;
            }

            if (RemoveUsbStepOneHead != null)
            {
                RemoveUsbStepOneHead.Dispose();
                RemoveUsbStepOneHead = null;
            }

            if (RemoveUsbStepThree != null)
            {
                RemoveUsbStepThree.Dispose();
                RemoveUsbStepThree = null;
            }

            if (RemoveUsbStepThreeHead != null)
            {
                RemoveUsbStepThreeHead.Dispose();
                RemoveUsbStepThreeHead = null;
            }

            if (RemoveUsbStepTwo != null)
            {
                RemoveUsbStepTwo.Dispose();
                RemoveUsbStepTwo = null;
            }

            if (RemoveUsbStepTwoHead != null)
            {
                RemoveUsbStepTwoHead.Dispose();
                RemoveUsbStepTwoHead = null;
            }
        }

        #endregion
    }
}
