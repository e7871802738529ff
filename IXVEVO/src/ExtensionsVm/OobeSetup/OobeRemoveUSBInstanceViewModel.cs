/*
 * Runs an out-of-box setup page that asks the user to delete the printer's existing USB print
 * queues before setup goes on. The constructor takes the device manager and logger. FirstTimeInit
 * must run next, to supply the setup helper and string resources, and only then can Initialize
 * fill the page text from the helper's PreviousDevice. NextButtonHandler checks the system printer
 * list and the USB link again. When both are clear it replaces the old device with the current one
 * in the saved device list and moves to the connected page; otherwise it raises the failure
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System.Runtime.CompilerServices;
using CoreFoundation;
using Foundation;
using IXVEVO.Jarvis.Discovery;
using PrintCore;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Class OobeRemoveUSBInstanceViewModel.
    /// </summary>
    public class OobeRemoveUSBInstanceViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Set once in the constructor; NextButtonHandler uses it to swap the previous device for
        /// the current one and save the list.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Assigned in FirstTimeInit; Initialize and IsUSBInstanceRemoved read localized strings
        /// through it, so neither works before FirstTimeInit has run.
        /// </summary>
        private IResourceInstance _resourceInstance;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private string _printerDisplayName;
        private string _locateUSBPrinterDetailsText;
        private string _locateUSBPrinterDetailsNoteText;
        /// <summary>
        /// Reset to false by Initialize and set to true by DeviceSettingsButtonHandler after its
        /// wait.
        /// </summary>
        private bool _wasOpenSettingsLaunched;
        private string _removeUSBInstancesErrorText;
        private bool _showRemoveUSBInstanceFailedDialog;
        private string _selectUSBPrinter;

        /// <summary>
        /// Returns true only when no print queue and no fax queue matching PrinterDisplayName
        /// remain. IsPrinterInstalled matches any name that contains the display name, so a
        /// leftover fax queue alone also counts as a printer. With display name "Office 200" and
        /// only a queue "Office 200 Fax", both flags are true and the error text gets "Office
        /// 200&amp;Office 200 Fax". When nothing is found, RemoveUSBInstancesErrorText keeps its
        /// previous value.
        /// </summary>
        private bool IsUSBInstanceRemoved()
        {
            // Starts empty and is filled only when IsFaxInstalled finds a match.
            string faxInstanceName = "";
            bool IsFaxPresent =  IsFaxInstalled (PrinterDisplayName, ref faxInstanceName);
            bool IsPrinterPresent = IsPrinterInstalled(PrinterDisplayName);

            if (IsFaxPresent && IsPrinterPresent)
            {
                RemoveUSBInstancesErrorText = string.Format(_resourceInstance.GetString("DeleteUSBFaxInstancesErrorText"), PrinterDisplayName + "&" + faxInstanceName);
            }
            else if (IsFaxPresent)
            {
                RemoveUSBInstancesErrorText = string.Format(_resourceInstance.GetString("DeleteUSBFInstancesErrorText"), faxInstanceName);
            }
            else if (IsPrinterPresent)
            {
                RemoveUSBInstancesErrorText = string.Format(_resourceInstance.GetString("DeleteUSBInstancesErrorText"), PrinterDisplayName);
            }
            return !(IsFaxPresent || IsPrinterPresent);
        }

        /// <summary>
        /// Lists the system's printer queues and reports the first one whose name contains
        /// DeviceName (case-sensitive) and also contains "fax" in any letter case. That queue name
        /// is written to FaxQueueName; with no match FaxQueueName is left as passed in. Each call
        /// fetches a fresh list, so the result reflects queues the user has deleted since the last
        /// check.
        /// </summary>
        private bool IsFaxInstalled(string DeviceName, ref string FaxQueueName)
        {
            bool isFound = false;

            PMPrinter[] allPrinters;

            PMServer.CreatePrinterList(out allPrinters);
            foreach (PMPrinter printer in new List<PMPrinter>(allPrinters))
            {
                if (printer.Name.Contains(DeviceName) && printer.Name.IndexOf("fax", StringComparison.OrdinalIgnoreCase) >= 0)

                {
                    isFound = true;
                    FaxQueueName = printer.Name;
                    break;
                }
            }

            return isFound;
        }

        /// <summary>
        /// Same scan as IsFaxInstalled without the fax test, so a fax queue named after the device
        /// also counts. DeviceName must not be null, since string.Contains throws on null. An empty
        /// name would match every queue, but Initialize never produces one, as its fallback is at
        /// least " ()".
        /// </summary>
        private bool IsPrinterInstalled(string DeviceName)
        {
            bool isFound = false;

            PMPrinter[] allPrinters;

            PMServer.CreatePrinterList(out allPrinters);
            foreach (PMPrinter printer in new List<PMPrinter>(allPrinters))
            {
                if (printer.Name.Contains(DeviceName))
                {
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OobeRemoveUSBInstanceViewModel"/> class.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public OobeRemoveUSBInstanceViewModel(
            IDeviceManager deviceManager,
            ILogHelper logger
            )
            : base(PageId.OobeRemoveUsbInstance)
        {
            // The logger is checked first, so when both arguments are null the exception names
            // "logger".
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }

            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// Initializes the ViewModel
        /// </summary>
        public async Task Initialize()
        {
            // Needs FirstTimeInit to have run, since _oobeSetupHelper and _resourceInstance are
            // null before it. These calls clear the cancel title, route cancel to the inherited
            // handler, and hide navigation and the back button.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null,
                PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

            if (_oobeSetupHelper.PreviousDevice != null)
            {
                await Task.Delay(0);

                var serialNumber = "";

                // Toner devices are labeled by ModelName and others by ModelSeriesName; an empty
                // source leaves serialNumber empty, which gives printerName " ()".
                if (_oobeSetupHelper.PreviousDevice.IsTonerDevice)
                {
                    if (!String.IsNullOrEmpty(_oobeSetupHelper.PreviousDevice.ModelName))
                    {
                        serialNumber = _oobeSetupHelper.PreviousDevice.ModelName;
                    }
                }
                else if (!String.IsNullOrEmpty(_oobeSetupHelper.PreviousDevice.ModelSeriesName))
                {
                    serialNumber = _oobeSetupHelper.PreviousDevice.ModelSeriesName;
                }
                // For ModelSeriesName "X 100" this gives " (X 100)"; the leading space and the
                // parentheses are part of the value.
                var printerName = $" ({serialNumber})";

                // When the USB location is empty the note falls back to the literal "(Your Mac
                // name)"; otherwise the location is wrapped in parentheses.
                var printerUrl = PrintCorePrinter.GetUsbLocation(_oobeSetupHelper.PreviousDevice.Discovery);
                printerUrl = String.IsNullOrEmpty(printerUrl)
                    ? "(Your Mac name)"
                    : $"({printerUrl})";

                var displayName = _oobeSetupHelper.PreviousDevice.DisplayName;

                var locateUSBPrinterTextStep2 = _resourceInstance.GetString("RemoveUSBStep2_Mac");

                // A set DisplayName wins: DisplayName "Office" gives PrinterDisplayName "Office"
                // and step text formatted with " (Office)". An empty one uses " (X 100)" for both.
                // PrinterDisplayName is the text the queue checks later search for.
                PrinterDisplayName = String.IsNullOrEmpty(displayName) ? printerName : displayName;
                locateUSBPrinterTextStep2 = string.Format(locateUSBPrinterTextStep2, String.IsNullOrEmpty(displayName) ? printerName : " (" + displayName + ")");
                LocateUSBPrinterDetailsText = locateUSBPrinterTextStep2;

                var locateUSBPrinterTextStep2Note = _resourceInstance.GetString("LocateUSBPrinterDetails2Note_Mac");
                locateUSBPrinterTextStep2Note = string.Format(locateUSBPrinterTextStep2Note, printerUrl);
                LocateUSBPrinterDetailsNoteText = locateUSBPrinterTextStep2Note;
            }
            // Runs whether or not a previous device exists, so every Initialize hides the cancel
            // confirmation and clears the settings flag.
            ShowCancelConfirmation = false;
            _wasOpenSettingsLaunched = false;
        }

        /// <summary>
        /// Firsts the time initialization.
        /// </summary>
        /// <param name="oobeArgs">The oobe arguments.</param>
        /// <exception cref="ArgumentNullException">
        /// oobeArgs
        /// or
        /// _oobeSetupHelper
        /// </exception>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }

            // _oobeArgs is stored before the helper check, so a call that throws on a null helper
            // still replaces the stored arguments.
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }

            // Hands the arguments and helper to the base class, and the helper's
            // CanCreateOwsSession is then copied from the arguments.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartAppPlugin);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the get print wireless_ service discovery text.
        /// </summary>
        /// <value>The locate usb printer details text.</value>
        public string LocateUSBPrinterDetailsText
        {
            get { return _locateUSBPrinterDetailsText; }
            set
            {
                SetProperty(ref _locateUSBPrinterDetailsText, value);
            }
        }

        /// <summary>
        /// Gets or sets the get print wireless_ service discovery text note.
        /// </summary>
        /// <value>The locate usb printer details text note.</value>
        public string LocateUSBPrinterDetailsNoteText
        {
            get { return _locateUSBPrinterDetailsNoteText; }
            set
            {
                SetProperty(ref _locateUSBPrinterDetailsNoteText, value);
            }
        }

        /// <summary>
        /// Changed only by Initialize, through the field, and by DeviceSettingsButtonHandler.
        /// </summary>
        public bool WasOpenSettingsLaunched
        {
            get { return _wasOpenSettingsLaunched; }
            set
            {
                SetProperty(ref _wasOpenSettingsLaunched, value);
            }
        }

        /// <summary>
        /// Set by Initialize and used as the search text by IsFaxInstalled and IsPrinterInstalled.
        /// </summary>
        public string PrinterDisplayName
        {
            get { return _printerDisplayName; }
            set { SetProperty(ref _printerDisplayName, value); }
        }

        /// <summary>
        /// Gets or sets the display error for remove USB Printer instance.
        /// </summary>
        /// <value>The display error for remove USB Printer instance.</value>
        public string RemoveUSBInstancesErrorText
        {
            get
            {
                return _removeUSBInstancesErrorText;
            }

            set
            {
                SetProperty(ref _removeUSBInstancesErrorText, value);
            }
        }

        /// <summary>
        /// Set to true by NextButtonHandler when queues remain or USB is still connected; cleared
        /// on success or by the dismiss handler.
        /// </summary>
        public bool ShowRemoveUsbInstanceFailedDialog
        {
            get
            {
                return _showRemoveUSBInstanceFailedDialog;
            }
            set
            {
                SetProperty(ref _showRemoveUSBInstanceFailedDialog, value);
            }
        }

        /// <summary>
        /// Gets or sets the select USB printer.
        /// </summary>
        /// <value>The select USB printer.</value>
        public string SelectUsbPrinter
        {
            get { return _selectUSBPrinter; }
            set { SetProperty(ref _selectUSBPrinter, value); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Handles the Next Button.
        /// </summary>
        public async void NextButtonHandler()
        {
            // Does nothing while the helper's ExitOobeSetup flag is set.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                // The USB check is awaited first. The page advances only if it reports no active
                // connection and IsUSBInstanceRemoved finds no queue left; either failure shows
                // the dialog instead.
                var isUsbConnectionStillActive = await _oobeSetupHelper.ConnectionHelper
                    .VerifyUsbConnection(_oobeSetupHelper.PreviousDevice);

                //It will check whether the printer instances are deleted or not, if deleted it will move to next page else it will show the dialog
                if (IsUSBInstanceRemoved() && !isUsbConnectionStillActive)
                {
                    ShowRemoveUsbInstanceFailedDialog = false;
                    //Save the new printer
                    if (_deviceManager.AppUserDevices.Contains(_oobeSetupHelper.PreviousDevice))
                    {
                        // The swap happens only when the previous device is in AppUserDevices. It
                        // is dropped from both lists, but CurrentDevice is added only to
                        // AppUserDevices and made the selection before the list is saved.
                        _deviceManager.AppUserDevices.Remove(_oobeSetupHelper.PreviousDevice);
                        _deviceManager.AllUserDevices.Remove(_oobeSetupHelper.PreviousDevice);
                        _deviceManager.AppUserDevices.Add(_oobeSetupHelper.CurrentDevice);
                        _deviceManager.SelectedItem = _oobeSetupHelper.CurrentDevice;
                        await _deviceManager.SaveApplicationDevicesAsync();
                    }

                    // Records a "Continue" button click for data collection before leaving the
                    // page.
                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/",
                        null, "Continue", null, null);

                    // The same helper is put back on the arguments and the base class before
                    // GoToPage, so the connected page receives it.
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;

                    _oobeSetupHelper.GoToPage(PageId.OobePrinterConnected, _oobeArgs);
                }
                else
                {
                    ShowRemoveUsbInstanceFailedDialog = true;
                }
            }
        }

        /// <summary>
        /// Records a "PrintersAndScanners" click, then waits 5000 ms before setting
        /// WasOpenSettingsLaunched, so the flag turns true about five seconds after the tap.
        /// </summary>
        public async Task DeviceSettingsButtonHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/",
                null, "PrintersAndScanners", null, null);
            await Task.Delay(5000);
            WasOpenSettingsLaunched = true;
        }

        /// <summary>
        /// Removes the USB instance failed dialog dismiss handler.
        /// </summary>
        public void RemoveUsbInstanceFailedDialogDismissHandler()
        {
            ShowRemoveUsbInstanceFailedDialog = false;
        }

        #endregion
    }
}
