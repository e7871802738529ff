/*
 * Runs a wizard page that guides the user through removing a printer's USB queue in macOS Printers
 * & Scanners. The page shows three illustrated steps whose text comes from resources and from a
 * shared OobeRemoveUSBInstanceViewModel. The view model and session id are static and shared by
 * all instances. ViewDidLoad fills the fixed text, ViewWillAppear reinitializes the view model
 * only for a new wizard session and subscribes to it, and ViewDidAppear starts it once. When the
 * view model supplies printer details and a matching fax queue exists, the title, headings, text
 * and images switch to a fax variant naming that queue. Opening Printers & Scanners, from a button
 * or the failure alert, is what enables Continue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using AppKit;
using Foundation;
using Gotham.DevicePicker.DevicePickerResources;
using Gotham.Resources.Common;
using Gotham.Resources.OobeSetup;
using Gotham_Common;
using Gotham_Common.Resources.OobeSetup;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.HpSysUtils;
using HPResourceInstance.Abstractions;
using Oobe;
using PrintCore;

namespace Oobe.UsbSetupOfWifi
{
    /// <summary>
    /// The Register name binds this class to the Objective-C class the interface file instantiates.
    /// </summary>
    [Register("RemoveUsbInstanceViewController")]
	public class RemoveUsbInstanceViewController : OobeViewController
    {
        /// <summary>
        /// Last wizard session the shared view model was initialized for; a new session triggers
        /// FirstTimeInit, and revisits keep the view model's state.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Created by the first constructor call and reused by every later instance and visit.
        /// </summary>
        static OobeRemoveUSBInstanceViewModel _vm = null;
        /// <summary>
        /// Per-instance flag that limits starting the view model to the first ViewDidAppear.
        /// </summary>
        private bool _appeared = false;
        /// <summary>
        /// Result of the last fax check. It persists across notifications, so a details update
        /// without a PrinterDisplayName reuses the earlier result.
        /// </summary>
        private bool _isFaxInstalled = false;
        /// <summary>
        /// Set by IsFaxInstalled to the matching queue's name and shown in step three; it keeps its
        /// earlier value when no queue matches.
        /// </summary>
        private string _faxQueueName;
        
        /// <summary>
        /// Outlets are connected when the view loads and are null before that.
        /// </summary>
        [Outlet]
        private GreyButtonWithText ConnectedPrintersBtn { get; set; }

        [Outlet]
        private NSImageView RemoveImageStepOne { get; set; }

        [Outlet]
        private NSImageView RemoveImageStepThree { get; set; }

        [Outlet]
        private NSImageView RemoveImageStepTwo { get; set; }

        [Outlet]
        private StandardStyles.TitleText RemoveUsbInstanceTitle { get; set; }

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
        
       
		public RemoveUsbInstanceViewController (IntPtr handle) : base (handle)
		{
            Initialize();
        }

        [Export("initWithCoder:")]
        public RemoveUsbInstanceViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public RemoveUsbInstanceViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The first instance's device manager and log helper stay in the view model for all
            // later instances.
            if (_vm == null)
            {
                _vm = new OobeRemoveUSBInstanceViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }


        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Wizard.CurrentOobeVm = _vm;

            // RemoveUsbInstanceIds keys are used without a suffix, while
            // RemoveUSBInstanceControlIds keys get ".Text". A null title is only written to the
            // console and is still assigned.
            string title = _resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBTitle_Mac));
            if (title == null)
            {
                System.Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
            }
            RemoveUsbInstanceTitle.StringValue = title;

            // Step two is left empty here until LocateUSBPrinterDetailsText arrives. An exception
            // while loading these web views is printed and swallowed, so loading continues and
            // Continue is still disabled.
            try
            {
                RemoveUsbStepOne.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBStep1_Mac)), true, false, "HPSimplified-Light", 15, 1.7);
                RemoveUsbStepThree.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBStep3_Mac)), true, false, "HPSimplified-Light", 15, 1.7);

                RemoveUsbStepOneHead.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUSBInstanceControlIds.SubHeadLaunch) + ".Text"), true, false, "HPSimplified-Light", 20, 1.7);
                RemoveUsbStepTwoHead.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUSBInstanceControlIds.SubHeadSelect) + ".Text"), true, false, "HPSimplified-Light", 20, 1.7);
                RemoveUsbStepThreeHead.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUSBInstanceControlIds.SubHeadRemove) + ".Text"), true, false, "HPSimplified-Light", 20, 1.7);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Stays disabled until WasOpenSettingsLaunched becomes true.
            Wizard.WizardRightButton.Enabled = false;

        }
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // A new wizard session reinitializes the view model with the wizard's command
            // arguments; new instances in the same session skip this because the field is static.
            if (Wizard.OobeSession != _currentSession)
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs commandArgs = Wizard.OobeCommandArgs;
                _vm.FirstTimeInit(commandArgs);
            }

            // Paired with the removal in ViewWillDisappear, so a page that is not shown gets no
            // updates.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        /// <summary>
        /// The override must return void, so it is async void. _appeared is set before the await,
        /// so a reappearance while Initialize runs does not start a second run.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize(); //only if currently not Minimized
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : " ;
            // Control updates are marshalled to the main thread, and the lambda is async so the
            // failure alert can be awaited.
            InvokeOnMainThread(async () =>
            {
                {
                    switch (prop)
                    {

                        case nameof(OobeRemoveUSBInstanceViewModel.ShowCancelConfirmation):
                            msg += _vm.ShowCancelConfirmation.ToString();
                            if (_vm.ShowCancelConfirmation)
                            {
                                Wizard.DisplayCancelConfirmation(_vm);
                            }
                            break;
                           
                        case nameof(OobeRemoveUSBInstanceViewModel.WasOpenSettingsLaunched):
                            // Only enables Continue; nothing here turns it off again.
                            if (_vm.WasOpenSettingsLaunched)
                                Wizard.WizardRightButton.Enabled = true;
                            break;
                        case nameof(OobeRemoveUSBInstanceViewModel.LocateUSBPrinterDetailsText):
                            // Empty details text is ignored. The fax check runs only when a
                            // display name is known; otherwise the previous _isFaxInstalled
                            // decides the layout.
                            if (!string.IsNullOrEmpty(_vm.LocateUSBPrinterDetailsText))
                            {
                                if (!string.IsNullOrEmpty(_vm.PrinterDisplayName))
                                {
                                    _isFaxInstalled = IsFaxInstalled(_vm.PrinterDisplayName);
                                }

                                // Fax layout: step two joins the printer details with the Step3
                                // text. Step three formats the Step2 text with " (queue name)" and
                                // appends Step3. For example, a queue named Lab-Fax gives the
                                // argument " (Lab-Fax)".
                                if (_isFaxInstalled)
                                {
                                    string title = _resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBFaxTitle_Mac));
                                    RemoveUsbInstanceTitle.StringValue = title;

                                    RemoveUsbStepTwoHead.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUSBInstanceControlIds.SubHeadRemovePrinter) + ".Text"), true, false, "HPSimplified-Light", 20, 1.7);
 
                                    string stepTwo = _vm.LocateUSBPrinterDetailsText + _resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBStep3_Mac));
                                    RemoveUsbStepTwo.SetWebViewContent(stepTwo, true, false, "HPSimplified-Light", 15, 1.7);
                                    RemoveImageStepTwo.Image = NSImage.ImageNamed("oobe_delete_usb_fax_instance_two.png");

                                    RemoveUsbStepThreeHead.SetWebViewContent(_resourceInstance.GetString(nameof(RemoveUSBInstanceControlIds.SubHeadRemoveFax) + ".Text"), true, false, "HPSimplified-Light", 20, 1.7);
                                    string stepThree = string.Format(_resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBStep2_Mac)), " (" + _faxQueueName + ")") + _resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBStep3_Mac));
                                    RemoveUsbStepThree.SetWebViewContent(stepThree, true, false, "HPSimplified-Light", 15, 1.7);
                                    RemoveImageStepThree.Image = NSImage.ImageNamed("oobe_delete_usb_fax_instance_three.png");
                                }
                                else
                                {
                                    // The non-fax layout only fills step two; the title, headings
                                    // and images keep their ViewDidLoad values.
                                    RemoveUsbStepTwo.SetWebViewContent(_vm.LocateUSBPrinterDetailsText, true, false, "HPSimplified-Light", 15, 1.7);
                                }
                            }
                            break;


                            
                        case nameof(OobeRemoveUSBInstanceViewModel.ShowRemoveUsbInstanceFailedDialog):
                            msg += _vm.ShowRemoveUsbInstanceFailedDialog.ToString();
                            // The primary button opens Printers & Scanners and marks settings as
                            // launched, which enables Continue through the case above, then
                            // dismisses. Close (id 2) has no callback and is handled after the
                            // awaited result, so each path calls the dismiss handler once.
                            if (_vm.ShowRemoveUsbInstanceFailedDialog)
                 
                            {
                                AlertArguments alert = new AlertArguments(AlertStyle.Warning,
                                                                          _resourceInstance.GetString(nameof(RemoveUsbInstanceIds.RemoveUSBTitle_Mac)),
                                                                          _vm.RemoveUSBInstancesErrorText,
                                                                          null
                                                                          );
                                alert.AddButton(AlertButtonStyle.Primary,
                                      _resourceInstance.GetString("PrintersAndScannersBtn"),
                                      1, true, true,
                                      (alert_result) =>
                                      {
                                          SysPrefsAppUtils.
                                          LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrintAndScan);
                                          _vm.WasOpenSettingsLaunched = true;
                                          _vm.RemoveUsbInstanceFailedDialogDismissHandler();
                                      }
                                     );
                                // The Close label comes from the common UI resource module, not
                                // this page's resources.
                                IResourceInstance resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi);
                                alert.AddButton(AlertButtonStyle.Secondary,
                                       resourceInstance.GetString(nameof(CommonIds.CloseButton) + ".Text"),
                                       2, true, true, null);

                                AlertResultCommandArgs response = await DisplayAlert(alert);
                                // The response may be null; only an explicit id 2 dismisses here,
                                // because the primary button already dismissed in its callback.
                                if (response != null && response.Value == 2)
                                    _vm.RemoveUsbInstanceFailedDialogDismissHandler();

                            }
                            break;


                        default:
                            msg += "unhandled";
                            break;
                    }
                }
            });
        }
        /// <summary>
        /// Lists the system printers through PrintCore and returns true for the first one whose
        /// name contains DeviceName, case-sensitive, and also "fax" in any case; that name is
        /// stored in _faxQueueName. For example, "Lab 200" matches "Lab 200 Fax" but not "lab 200
        /// fax". The local flag shadows the field, which the caller sets from the return value.
        /// </summary>
        private bool IsFaxInstalled(string DeviceName)
        {
            bool _isFaxInstalled = false;
            PrintCore.PMPrinter[] _printerList;
            PrintCore.PMServer.CreatePrinterList(out _printerList);
            foreach (PMPrinter printer in new List<PMPrinter>(_printerList))
            {
                if (printer.Name.Contains(DeviceName) && printer.Name.IndexOf("fax", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    _faxQueueName = printer.Name;
                    _isFaxInstalled = true;
                    break;
                }
            }

            return _isFaxInstalled;
        }

        public override void HandleHomeButtonClick(Object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(Object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }

        /// <summary>
        /// Opens Printers &amp; Scanners and marks settings as launched, which enables Continue
        /// through the property handler while the page is subscribed. It then reports a click
        /// labelled "PrintersAndScanners" to data collection.
        /// </summary>
        public override void HandleMiddleButtonClick(Object sender, EventArgs args)
        {
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrintAndScan);
            _vm.WasOpenSettingsLaunched = true;
            IXVEVO.DataCollection.DataCollector.Instance.SendSimpleUiEventAction(IXVEVO.DataCollection.SimpleUiAction.Click, IXVEVO.DataCollection.DataCollector.Instance.CurrentScreen,
                                                                                "HardwareSetup-v01", "/", null, "PrintersAndScanners", null, null);

        }

        /// <summary>
        /// Maps three dialog answers to view-model handlers; other ConfirmCancelResponse values are
        /// ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(Object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Back)
            {
                _vm.HideCancelDialog();
            }
        }

        /// <summary>
        /// Disposes each outlet's native wrapper and nulls it; the null checks make repeat calls do
        /// nothing.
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

    }
}
