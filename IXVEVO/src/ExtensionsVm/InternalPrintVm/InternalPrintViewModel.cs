/*
 * Lists the internal reports a connected printer can print, and takes one print request through a
 * small state machine. CheckConnectionGetReports verifies the link, asks the device for its
 * reports through GetSupportedReports, and fills ItemCollection with titled, illustrated items.
 * The print command then calls PrintSelectedReport, which sets _currentState and calls
 * RunPrintFlowStateMachine. TriggerPrintReport, GetDeviceStatus, NotifyDeviceStatus, NotifyCaller
 * and SetCancelState each write a new _currentState and then call the machine again. The fields
 * _currentState, _currentPrintJobUri and _selectedDevice carry the flow between these calls. Each
 * state shows up in the view through the bound Show… flags and error texts.
 */
using System;
using IXVEVO.CoreVm;
using IXVEVO.CoreVm.Converters;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using System.Collections.Generic;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.ProductMaintenanceVm;

using AppTracking = IXVEVO.AppTracking.Abstractions;


namespace IXVEVO.ExtensionsVm.InternalPrintVm
{
    /// <summary>
    /// Handles a page's worth of view-model logic.
    /// </summary>
    public class InternalPrintViewModel : BindableBase
    {
		/// <summary>
		/// constructor for VM
		/// </summary>
		public InternalPrintViewModel(IDeviceManager deviceManager, IDeviceStatus status, ILogHelper logger, IShellTitleBar shellTitleBar =null)
			   : base(PageId.InternalPrint, PageId.PrinterInfoMaster)
		{

            // status is required because the print flow reads and writes it in GetDeviceStatus,
            // GetErrorString and NotifyDeviceStatus.
            if (status == null)
            {
                throw new ArgumentNullException("status");
            }

            _status = status;
			_logger = logger;
            // The print service is cached once. BeginMonitorDeviceStatus subscribes to its
            // StatusMonitorCallBackEvent, and NotifyDeviceStatus unsubscribes from the same
            // instance.
            _internalPrintServiceProvider = deviceManager.InternalPrintService;
            _deviceManager = deviceManager;
			// Two resource sets are used: this module's strings for titles and report names, and
			// the device-status set read by GetStatusHelperLibraryString(string). That lookup
			// returns an empty string when the device-status set is null.
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.InternalPrint);
            _statusResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.DeviceStatus);
            // ModelName is preset from the current selection. CheckConnectionGetReports overwrites
            // it with the name of the device it checks.
            if (_deviceManager.SelectedItem != null)
            {
                this.ModelName = _deviceManager.SelectedItem.ModelName;
            }
		    // May be null, in which case DisableBackNavigation does nothing.
		    _shellTitleBar = shellTitleBar;
			// Must run after _resourceInstance is assigned, since it reads the title and
			// print-complete texts from it.
			InitializeStrings();
		}

        /// <summary>
        /// Says whether a reports can be printed from this printer.
        /// </summary>
		public bool DeviceSupportsPrint { get; set; }

        /// <summary>
        /// Chosen report to print
        /// </summary>
        public ReportItem SelectedReport { get; set; }

        /// <summary>
        /// Collection of reports to be displayed in the xaml
        /// </summary>
        public ObservableCollection<ReportItem> ItemCollection
        {
            get
            {
                // Returns the same collection instance for the whole life of the view model.
                // Initialize and CheckConnectionGetReports clear and refill it in place, so a
                // bound list sees item changes rather than a replaced collection.
                return _collection;
            }
        }

        /// <summary>
        /// Selected report type
        /// </summary>
        public InternalPrintPageType SelectedReportType
        {
            get
            {
                return _selectedReportType;
            }

            set
            {
                // Going through SetProperty notifies the view. PrintSelectedReport writes the
                // backing field directly, which skips this setter and its notification.
                SetProperty(ref _selectedReportType, value);
            }
        }

        /// <summary>
        /// flag which should display an error dialog
        /// </summary>
        public bool ShowErrorDialog
        {
            get
            {
                return _showErrorDialog;
            }

            set
            {
                // Set by DisplayErrorDialog and DisplayError. It is cleared by Initialize,
                // DisplayProgress and the error cancel command.
                SetProperty(ref _showErrorDialog, value);
            }
        }

        /// <summary>
        /// flag that shows that this report cannot be canceled
        /// </summary>
        public bool ShowNoCancelProgressDialog
        {
            get
            {
                return _showNoCancelProgressDialog;
            }

            set
            {
                // Shown instead of ShowProgressDialog when no job URI came back, because without a
                // URI CancelPrintJob has nothing to cancel. DisplayProgress keeps exactly one of
                // the two visible.
                SetProperty(ref _showNoCancelProgressDialog, value);
            }
        }

        /// <summary>
        /// flag which should display the dialog for currently printing
        /// </summary>
        public bool ShowProgressDialog
        {
            get
            {
                return _showProgressDialog;
            }

            set
            {
                // Cleared by HideProgressDialog, DisplayPrintComplete and the cancel command, and
                // set only by DisplayProgress.
                SetProperty(ref _showProgressDialog, value);
            }
        }

        /// <summary>
        /// flag that shows that print is compelte
        /// </summary>
        public bool ShowPrintCompleteDialog
        {
            get
            {
                return _showPrintCompleteDialog;
            }

            set
            {
                // Set by DisplayPrintComplete and cleared again after five seconds or earlier by
                // the close command.
                SetProperty(ref _showPrintCompleteDialog, value);
            }
        }

        /// <summary>
        /// flag that shows we are currently printing a certain report
        /// </summary>
        public string PrintingReportTitle
        {
            get
            {
                return _printingReportTitle;
            }

            set
            {
                // Filled by DisplayProgress from the localized printing template and the name of
                // the selected report type.
                SetProperty(ref _printingReportTitle, value);
            }
        }

        /// <summary>
        /// Error message to display
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        /// <summary>
        /// Error title to display
        /// </summary>
        public string ErrorTitle
        {
            get
            {
                return _errorTitle;
            }

            set
            {
                SetProperty(ref _errorTitle, value);
            }
        }

        /// <summary>
        /// Text to display for the close button --needed for automationID
        /// </summary>
        public string ErrorCloseButtonText
        {
            get
            {
                return _errorCloseButtonText;
            }

            set
            {
                SetProperty(ref _errorCloseButtonText, value);
            }
        }

        /// <summary>
        /// Should the close button be displayed
        /// </summary>
        public bool ShowErrorCloseButton
        {
            get
            {
                return _showErrorCloseButton;
            }
            set
            {
                // DisplayErrorDialog shows it for Cancel|Close dialogs and hides it for
                // Cancel|Retry dialogs. DisplayError leaves it as it was.
                SetProperty(ref _showErrorCloseButton, value);
            }
        }

        /// <summary>
        /// Controls displaying the cancel button on an error page
        /// </summary>
        public bool ShowErrorCancelButton
        {
            get
            {
                return _showErrorCancelButton;
            }

            set
            {
                // Driven through DiplayErrorCancelButton, which for Close dialogs shows it only
                // while a print job URI is held. DisplayError hides it.
                SetProperty(ref _showErrorCancelButton, value);
            }
        }

        /// <summary>
        /// Should the prints button be displayed
        /// </summary>
        public bool ShowPrintButton
        {
            get
            {
                return _showPrintButton;
            }

            set
            {
                // Hidden at the start of CheckConnectionGetReports, and shown again only after the
                // device returned at least one supported report.
                SetProperty(ref _showPrintButton, value);
            }
        }

        /// <summary>
        /// Determines if the print button is enabled
        /// </summary>
        public bool EnablePrintButton
        {
            get
            {
                return _enablePrintButton;
            }
            set
            {
                // Cleared by Initialize, DisplayProgress and Retry error dialogs. It is set again
                // when printing completes, when the user cancels or closes the completion dialog,
                // and in the Exit state.
                SetProperty(ref _enablePrintButton, value);
            }
        }

        /// <summary>
        /// Shows ring while we check if we are getting reports
        /// </summary>
        public bool ShowProgressRing
        {
            get
            {
                return _showProgressRing;
            }
            set
            {
                // True only while CheckConnectionGetReports runs; that method clears it again at
                // its end.
                SetProperty(ref _showProgressRing, value);
            }
        }

        /// <summary>
        /// Determines if the page is unsupported
        /// </summary>
        public bool ShowUnSupportedPage
        {
            get
            {
                return _showUnSupportedPage;
            }

            set
            {
                // Set by DisplayUnsupportedPage when the device offers no reports or is neither
                // network- nor USB-connected.
                SetProperty(ref _showUnSupportedPage, value);
            }
        }

        #region Localization

        /// <summary>
        /// These are plain auto-properties, so later assignments raise no change notification.
        /// TitleText is filled once by InitializeStrings.
        /// </summary>
        public string CancelText { get; set; }
        public string CloseText { get; set; }
        public string ErrorText { get; set; }
        public string TitleText { get; set; }

        public string UnSupportedMessage
        {
            get
            {
                return _unSupportedMessage;
            }
            set
            {
                // Written by DisplayUnsupportedPage just before ShowUnSupportedPage is raised, so
                // the text is in place when the page appears.
                SetProperty(ref _unSupportedMessage, value);
            }
        }

        /// <summary>
        /// localized string to displa
        /// </summary>
        public string PrintDoneText
        {
            get
            {
                // Read-only to the view. The text is loaded once in InitializeStrings from the
                // module's print-complete string.
                return _printDoneText; // print Complete
            }
        }

        /// <summary>
        /// Device's name
        /// </summary>
        public string ModelName { get; set; }

        #endregion
        /// <summary>
        /// Returns the reports supported by the  device
        /// </summary>
        /// <returns> List of reports</returns>
        public async Task<List<ReportsInfo>> GetSupportedReports()
        {
            // Starts empty, so a failed device call returns an empty list rather than null.
            // CheckConnectionGetReports treats an empty list as "no reports".
            List<ReportsInfo> listOfSupportedReports = new List<ReportsInfo>();
            List<ReportsInfo> listReports = null;
            JsonResponseResult json = null;

            // The service reports success through its return value, and hands back the JSON
            // response and the report list through the two callbacks. The JSON result is not used
            // further here. _valve goes into the options, and the last argument is passed as true.
            if (await _deviceManager.DeviceOperationService.GetSupportedReports(
                _deviceManager.SelectedItem, 
                value => json = value, 
                value => listReports = value, 
                new DeviceOperationOptions { Valve = _valve }, true))
            {
                // return list of supported reports in current device
                if (listOfSupportedReports != null)
                {
                    // The connection type decides which reports are offered: the network-only
                    // types are dropped for a USB-connected device.
                    bool isdeviceConnectByUSB = _deviceManager.SelectedItem.IsUsbConnected;
                    // A report is kept only if its type is in the allowed set below. Any other
                    // type, including the InternalPrintPage placeholder, is dropped.
                    foreach (ReportsInfo report in listReports)
                    {
                        InternalPrintPageType reportsType = report.InternalPrintPage;
                        //Filter the reports based on how the device is connected and if the report is support only over network 
                        if (reportsType == InternalPrintPageType.DemoPage
                            || reportsType == InternalPrintPageType.PrinterStatus
                            || (reportsType == InternalPrintPageType.NetworkConfiguration && !isdeviceConnectByUSB)
                            || reportsType == InternalPrintPageType.PrintQuality
                            || (reportsType == InternalPrintPageType.WirelessTest && !isdeviceConnectByUSB)
                            || reportsType == InternalPrintPageType.Diagnostic
                            || (reportsType == InternalPrintPageType.WebAccessReport && !isdeviceConnectByUSB))
                        {
                            // Example: a USB-connected device returning DemoPage,
                            // NetworkConfiguration and WirelessTest yields only DemoPage. The same
                            // device connected over a network keeps all three.
                            listOfSupportedReports.Add(report);
                        }
                    }
                }
            }

            return listOfSupportedReports;
        }

        /// <summary>
        /// button pressed in UI
        /// set current state to cancel state
        /// </summary>
        public void SetCancelState()
        {
            // The Cancel state hides the progress dialog, asks the device to cancel if a job URI
            // is held, and re-enables back navigation.
            this._currentState = PrintFlowState.Cancel;
            this.RunPrintFlowStateMachine();
        }

        /// <summary>
        /// print the report selected
        /// </summary>
        /// <param name="report">report to print</param>
        public void PrintSelectedReport(ReportItem report)
        {
            // The device is captured here, so monitoring, status reads, retry and cancel all act
            // on the same printer even if the selection changes later.
            this._selectedDevice = _deviceManager.SelectedItem;
            // This writes the field rather than SelectedReportType, so no change notification is
            // raised. TriggerPrintReport prints SelectedReport, not this parameter;
            // PrintCommandHandler passes SelectedReport, so the two agree.
            this._selectedReportType = report.Info.InternalPrintPage;
            this._currentState = PrintFlowState.TriggerPrint;
            // Runs the TriggerPrint state, which locks back navigation and starts the job.
            this.RunPrintFlowStateMachine();
        }

        /// <summary>
        /// Verifies the printer connection and loads the reports it supports
        /// </summary>
        /// <param name="device">Printer</param>
        /// <param name="connectionHelper">helper used to verify the connection</param>
        public async Task CheckConnectionGetReports(DeviceDataContract device, IConnectionHelper connectionHelper)
        {
            // Resets the flow state, report list and dialog flags, but only when the device
            // manager has a selection; otherwise the previous values stay.
            Initialize();
            // The ring covers the whole check, including the awaited connection verification and
            // report query.
            this.ShowProgressRing = true;
            this.ShowPrintButton = false;

            // A null or offline device skips verification and goes straight to the offline error
            // dialog in the last else branch.
            if (device != null
                && device.IsOnline)
            {
                this.ModelName = device.ModelName;
                bool canTryToUseLedm = false;
                // A network device has its network link verified. Any other device has its USB
                // link verified, even one that is not USB-connected; the result is written into
                // the matching discovery entry.
                if (device.IsNetworkConnected)
                {
                    canTryToUseLedm = true;
                    device.Discovery.Network.IsOnline = await DeviceDataContractExtensions.VerifyNetworkConnection(connectionHelper, device, true);
                }
                else
                {
                    if (device.IsUsbConnected)
                    {
                        canTryToUseLedm = true;
                    }

                    device.Discovery.Usb.IsOnline = await DeviceDataContractExtensions.VerifyUsbConnection(connectionHelper, device);
                }

                // canTryToUseLedm is true for network and USB devices. A device with neither
                // connection gets the USB-not-supported page after the USB check.
                if (canTryToUseLedm)
                {
                    // IsOnline is read again after the verify call above has written its result,
                    // so a device that failed verification takes the offline branch.
                    if (device.IsOnline)
                    {
                        // The log message is a fixed string, so it is passed directly rather than
                        // as a delegate.
                        _logger.LogInfo(LogLevel.Information, "device is online - use LEDM", false);
                        // Cleared here as well as in Initialize, because Initialize skips clearing
                        // when no device is selected.
                        this._collection.Clear();
                        // GetSupportedReports queries _deviceManager.SelectedItem, not the device
                        // parameter, so the two are expected to be the same printer.
                        List<ReportsInfo> supportedReportsInfo = await this.GetSupportedReports();
                        if (supportedReportsInfo != null && supportedReportsInfo.Count > 0)
                        {
                            // Set only on this path. The failure paths do not clear it, and
                            // Initialize does not reset it.
                            this.DeviceSupportsPrint = true;
                            // Each known type gets a localized title and a normal/hover image
                            // pair. A type with no branch below is not added, so the collection
                            // can be shorter than the returned list.
                            foreach (var report in supportedReportsInfo)
                            {
                                InternalPrintPageType reportType = report.InternalPrintPage;
                                if (reportType == InternalPrintPageType.DemoPage) //DemoPage
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Demo_page_main.png", "../Assets/Demo_page_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                                else if (reportType == InternalPrintPageType.NetworkConfiguration)
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Network_configuration_main.png", "../Assets/Network_configuration_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                                else if (reportType == InternalPrintPageType.PrinterStatus)
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Printer_status_main.png", "../Assets/Printer_status_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                                else if (reportType == InternalPrintPageType.PrintQuality)
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Print_quality_main.png", "../Assets/Print_quality_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                                else if (reportType == InternalPrintPageType.Diagnostic)
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Diagnostics_page_main.png", "../Assets/Diagnostics_page_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                                else if (reportType == InternalPrintPageType.WirelessTest)
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Wireless_test_report_main.png", "../Assets/Wireless_test_report_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                                else if (reportType == InternalPrintPageType.WebAccessReport)
                                {
                                    ReportItem reportItem = new ReportItem((GetReportString(reportType)), "../Assets/Web_access_report_main.png", "../Assets/Web_access_report_hover.png", report);
                                    this._collection.Add(reportItem);
                                }
                            }

                            // Shown only when the device returned at least one supported report.
                            this.ShowPrintButton = true;
                        }
                        else //Report Print Not supported
                        {
                            // An empty report list shows the unsupported page rather than an error
                            // dialog.
                            this.DisplayUnsupportedPage(_resourceInstance.GetString("InternalPrint_NoReports"));
                        }
                    }
                    else//device offline
                    {
                        // The device went offline during verification: an error dialog with the
                        // offline title and a check-connection message.
                        this.DisplayError(_resourceInstance.GetString("InternalPrint_ErrorPrinterOffline"), _resourceInstance.GetString("InternalPrint_CheckPrinterConnection"));
                    }
                }
                else
                {
                    // Reached for a device that is neither network- nor USB-connected.
                    this.DisplayUnsupportedPage(_resourceInstance.GetString("InternalPrint_UsbNotSupported"));
                }
            }
            else
            {
                _logger.LogInfo(LogLevel.Information, "device is offline", false);
                // Same dialog as the offline-after-verification case, so the user sees one message
                // for both.
                this.DisplayError(_resourceInstance.GetString("InternalPrint_ErrorPrinterOffline"), _resourceInstance.GetString("InternalPrint_CheckPrinterConnection"));
            }

            // Cleared on every path that returns normally, since no branch above returns early.
            this.ShowProgressRing = false;
        }
        /// <summary>
        /// CommandOperation Related to Print
        /// </summary>
        public BindableCommand PrintCommand
        {
            get
            {
                // Created on first read and reused, so the view always binds to the same command
                // instance. The other commands below follow the same pattern.
                if (_printCommand == null)
                {
                    _printCommand = new BindableCommand(PrintCommandHandler);
                }

                return _printCommand;
            }
        }

        /// <summary>
        /// CommandOperation Related to Close
        /// </summary>
        public BindableCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new BindableCommand(CloseCommandHandler);
                }

                return _closeCommand;
            }
        }

        /// <summary>
        /// CommandOperation Related to Cancel
        /// </summary>
        public BindableCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new BindableCommand(CancelCommandHandler);
                }

                return _cancelCommand;
            }
        }

        /// <summary>
        /// CommandOperation Related to ErrorCancel
        /// </summary>
        public BindableCommand ErrorCancelCommand
        {
            get
            {
                if (_errorcancelCommand == null)
                {
                    _errorcancelCommand = new BindableCommand(ErrorCancelCommandHandler);
                }

                return _errorcancelCommand;
            }
        }


        /// <summary>
        /// Indicates what the current state is in the flow state machine
        /// </summary>
        public PrintFlowState CurrentState
        {
            get
            {
                return this._currentState;
            }

            // Subclasses may set the state directly. Doing so does not run the state machine;
            // callers must call RunPrintFlowStateMachine themselves.
            protected set
            {
                this._currentState = value;
            }
        }
        #region Private_Fields
		private bool _showErrorDialog; //show the error 
        private bool _showUnSupportedPage;
        private bool _showPrintCompleteDialog; //displays print complete dialog
        private bool _showProgressDialog;// dispay in progress dialog
        private string _printingReportTitle;// Report title for the printing report dialog
        private string _printDoneText;
        private string _errorCloseButtonText; //string used for the close button errors --needed for Automation testing
        private string _errorMessage; // error message in the error dialog
        private string _errorTitle; //title of the error dialog
        private string _unSupportedMessage;
        /// <summary>
        /// Starts at InternalPrintPage, a placeholder type that GetReportString maps to an empty
        /// string and GetSupportedReports never keeps.
        /// </summary>
        private InternalPrintPageType _selectedReportType = InternalPrintPageType.InternalPrintPage; //selected report
        private readonly IInternalPrintService _internalPrintServiceProvider;
        private readonly IDeviceStatus _status;
        private readonly IDeviceManager _deviceManager;
        private bool _enablePrintButton;
        /// <summary>
        /// These defaults make the error dialog offer both Close and Cancel until
        /// DisplayErrorDialog or DisplayError change them.
        /// </summary>
        private bool _showErrorCancelButton = true;
        private bool _showNoCancelProgressDialog = false;
        private bool _showErrorCloseButton = true; //shows the close button on the screen
        private bool _showProgressRing = false; // dispay in progress ring dialog
        /// <summary>
        /// Captured in PrintSelectedReport. Every later device call in the print flow uses it
        /// rather than the live selection.
        /// </summary>
        private DeviceDataContract _selectedDevice; //device printing
        private bool _showPrintButton; //Show print button or not
        private readonly IResourceInstance _resourceInstance; //resource strings for this module
        private readonly IResourceInstance _statusResourceInstance; //resource strings for device status
        /// <summary>
        /// Unknown has no case in RunPrintFlowStateMachine, so running the machine in this state
        /// only logs.
        /// </summary>
        private PrintFlowState _currentState = PrintFlowState.Unknown; //current state in the state machine
        private ObservableCollection<ReportItem> _collection = new ObservableCollection<ReportItem>();
        /// <summary>
        /// Set through the InitiateInternalPrintJob callback. It is cleared before each print
        /// attempt, after a confirmed cancel, and when the device reports the job cancelled.
        /// Whether it is set decides if a cancellable progress dialog and an error Cancel button
        /// are offered.
        /// </summary>
        private string _currentPrintJobUri; // current print job uri, null if no print job is active
        private readonly ILogHelper _logger;
        /// <summary>
        /// 300000 ms = 5 × 60 × 1000, the time limit passed to BeginMonitorStatus while waiting for
        /// the job to finish.
        /// </summary>
        private const int DURATION_5_MIN = 300000; // in milliseconds
        private readonly IShellTitleBar _shellTitleBar; //used to disable and ebnable the back button
        /// <summary>
        /// Never reassigned in this class, so every DeviceOperationOptions built here carries Valve
        /// = true.
        /// </summary>
        private bool _valve = true;

        #endregion


        #region Commands
        /// <summary>
        /// Backing fields for the lazily created commands; each stays null until its property is
        /// first read.
        /// </summary>
        private BindableCommand _printCommand;
        private BindableCommand _closeCommand;
        private BindableCommand _cancelCommand;
        private BindableCommand _errorcancelCommand;
        #endregion


        #region StateMachine
        /// <summary>
        /// This is the only method that should handle transitions out of a state
        /// </summary>
        protected void RunPrintFlowStateMachine()
        {
            // The message is passed as a delegate rather than as a built string.
            this._logger.LogInfo(LogLevel.Information, () => { return "RunPrintFlowStateMachine: state = " + this._currentState.ToString(); }, false);
            // Each case acts on entering a state. The methods it calls choose the next state and
            // call back in, so the machine moves one state per call. Cases with no action wait for
            // an outside event or a user button.
            switch (this._currentState)
            {
                case PrintFlowState.TriggerPrint:
                    // Back navigation is locked for the length of the job, and unlocked again in
                    // the Done, Cancel and Exit states.
                    this.DisableBackNavigation(true);
                    // Uses SelectedReport. TriggerPrintReport is async void, so this returns
                    // before the device answers, and the next state is run from its continuation.
                    this.TriggerPrintReport(SelectedReport);                   
                    break;
                case PrintFlowState.SuccessMonitorStatusUntilErrorOrDone:
                    this.DisplayProgress();
                    // Waits for JobCompleteStatus, polling every 2 seconds for up to 300000 ms,
                    // which leaves room for about 150 polls. The result arrives through
                    // NotifyDeviceStatus.
                    this.BeginMonitorDeviceStatus(StatusTransition.JobCompleteStatus, TimeSpan.FromSeconds(2), DURATION_5_MIN);
                    break;
                case PrintFlowState.PrintingDisplayEror:
                    // Hides the progress dialog but keeps the print button disabled, since the job
                    // may still be on the device.
                    this.HideProgressDialog(false);
                    string errorString;
                    // Prefers the device-specific text from the status helper, and falls back to
                    // the offline title when that text is empty. When the text is non-empty,
                    // GetErrorString is evaluated twice.
                    if (!string.IsNullOrEmpty(this.GetErrorString(this._status)))
                    {
                        errorString = this.GetErrorString(this._status);
                    }
                    else
                    {
                        errorString = this._resourceInstance.GetString("InternalPrint_ErrorPrinterOffline");
                    }

                    // Close goes to NotifyCaller, which re-reads the device status. Cancel goes to
                    // the Cancel state. The Cancel button appears only while a job URI is held.
                    this.DisplayErrorDialog(errorString, this._resourceInstance.GetString("InternalPrint_FixIssue"), ButtonType.Cancel | ButtonType.Close);
                    break;
                case PrintFlowState.PrintingGetDeviceStatus:
                    // GetDeviceStatus reads the current status and then picks Exit or
                    // PrintingMonintorStatusUntilReady.
                    this.GetDeviceStatus();
                    break;
                // No action in these waiting states: the machine stays here until another call
                // changes _currentState.
                case PrintFlowState.PrintingMonintorStatusUntilReady:
                    break;
                case PrintFlowState.PrintingMoninotorStatusUntilProcessing:
                    break;
                case PrintFlowState.FailDisplayError:
                    // The Retry button reaches NotifyCaller, which re-enters TriggerPrint with the
                    // same captured device and the current SelectedReport.
                    this.DisplayErrorDialog(GetErrorString(_status), this._resourceInstance.GetString("InternalPrint_FixIssueAndRetry"), ButtonType.Cancel | ButtonType.Retry);
                    break;
                case PrintFlowState.FailGetDeviceStatus:
                    // Reads the device status after a failed start to choose between
                    // FailDisplayError and FailPrinterOffLine.
                    this.GetDeviceStatus();
                    break;
                case PrintFlowState.FailMonitorStatusUntilReady:
                    break;
                case PrintFlowState.FailPrinterOffLine:
                    // Shown when the status read failed or returned no product status entries.
                    this.DisplayErrorDialog(this._resourceInstance.GetString("InternalPrint_ErrorPrinterOffline"), this._resourceInstance.GetString("InternalPrint_FixIssueAndRetry"), ButtonType.Cancel | ButtonType.Retry);
                    break;
                case PrintFlowState.Done:
                    // DisplayPrintComplete is async void, so back navigation below is re-enabled
                    // at once, not after its five-second delay.
                    this.DisplayPrintComplete();
                    this.DisableBackNavigation(false);
                    break;
                case PrintFlowState.Cancel:
                    // The default argument re-enables the print button.
                    this.HideProgressDialog();
                    // Without a job URI there is nothing on the device to cancel, for example
                    // after the device itself reported the job cancelled.
                    if (this._currentPrintJobUri != null)
                    {
                        this.CancelPrintJob();
                    }

                    this.DisableBackNavigation(false);
                    break;
                case PrintFlowState.Exit:
                    //at a minimum enable button
                    _enablePrintButton = false;
                    this.EnablePrintButton = true;
                    this.DisableBackNavigation(false);
                    break;
            }

        }

        #endregion
        #region Presentation Methods
        /// <summary>
        /// initialize the fields
        /// </summary>
        private void Initialize()
        {
            // Resets only when a device is selected. It puts _currentState back to Unknown without
            // running the machine.
            if (this._deviceManager.SelectedItem != null)
            {
                _currentState = PrintFlowState.Unknown;
                _collection.Clear();
                SelectedReportType = InternalPrintPageType.InternalPrintPage;
                ShowErrorDialog = false;
                ShowProgressRing = false;
                ShowNoCancelProgressDialog = false;
                ShowPrintCompleteDialog = false;                
                this.ShowUnSupportedPage = false;
                this.EnablePrintButton = false;
            }
        }



        /// <summary>
        /// Trigger a "Print Complete" dialog
        /// </summary>
        private async void DisplayPrintComplete()
        {
            // Hides both progress variants before showing the completion dialog. After 5000 ms it
            // hides that dialog and re-enables printing.
            this.ShowProgressDialog = false;
            ShowNoCancelProgressDialog = false;
            this.ShowPrintCompleteDialog = true;
            // CloseCommandHandler can hide the dialog before this delay ends, and the later
            // assignment then finds it already hidden.
            await Task.Delay(5000);
            this.ShowPrintCompleteDialog = false;
            this.EnablePrintButton = true;
        }

        /// <summary>
        /// Hides the progress dialog.
        /// </summary>
        private void HideProgressDialog(bool enablePrintButton = true)
        {
            // Defaults to true. The PrintingDisplayEror state passes false so the button stays
            // disabled while the error is shown.
            this.EnablePrintButton = enablePrintButton;
            this.ShowProgressDialog = false;
            this.ShowNoCancelProgressDialog = false;
        }

        /// <summary>
        /// Display an error
        /// </summary>
        /// <param name="errorTitle">Error title</param>
        /// <param name="errorMsg">Error message</param>
        /// <param name="buttons">Buttons to display</param>
        public void DisplayErrorDialog(string errorTitle, string errorMsg, ButtonType buttons)
        {
            // Set the error title and status received from printer
            this.ErrorTitle = errorTitle;
            this.ErrorMessage = errorMsg;
            
            // Buttons are matched only as these exact flag combinations. Any other value sets the
            // texts but leaves the close, cancel and print-button flags as they were.
            if (buttons == (ButtonType.Cancel | ButtonType.Close))
            {
                ShowErrorCloseButton = true;
                //show the cancel button unless there is no valid print job id
                this.DiplayErrorCancelButton(!string.IsNullOrEmpty(_currentPrintJobUri));
            }
            else if (buttons == (ButtonType.Cancel | ButtonType.Retry))
            {
                ShowErrorCloseButton = false;
                // Retry dialogs always offer Cancel and keep printing disabled until the user
                // picks Retry or Cancel.
                this.DiplayErrorCancelButton(true);
                this.EnablePrintButton = false;
            }

            // Raised last, so the title, message and button flags are already set when the dialog
            // appears.
            this.ShowErrorDialog = true;
        }

        /// <summary>
        /// Triggers a report to print
        /// </summary>
        /// <param name="report">report to print</param>
        private async void TriggerPrintReport(ReportItem report )
        {
            // The null-conditional access keeps this log line working when report or its Info is
            // null.
            this._logger.LogInfo(LogLevel.Information, () => { return "TriggerPrintReport: report type = " + report?.Info?.InternalPrintPage.ToString(); }, false);
            // Passes when a device was captured or the report is not the InternalPrintPage
            // placeholder. When it fails, the state stays TriggerPrint and the machine is not run
            // again.
            if (this._selectedDevice != null || report?.Info?.InternalPrintPage != InternalPrintPageType.InternalPrintPage)
            {
                Content state = null;
                JsonResponseResult jsonRes = null;
                bool bRet = false;
                // Cleared before the call so a URI from an earlier job cannot be taken for this
                // one. The callback sets it if the device returns one.
                this._currentPrintJobUri = null;
                try
                {
                    // The results come back through callbacks: the job URI, a Content state and
                    // the raw JSON. The return value says whether the job started.
                    bool internalPrintInitiate = await _deviceManager.DeviceOperationService.InitiateInternalPrintJob(
                        this._selectedDevice, 
                        report.Info, 
                        value => this._currentPrintJobUri = value, 
                        s => state = s, 
                        j=>jsonRes = j, 
                        new DeviceOperationOptions { Valve = _valve });

                    if (internalPrintInitiate)
                    {
                        bRet = true;
                        // state can be null even when the job started, so both log forms are
                        // needed.
                        if (state != null)
                        {
                            this._logger.LogInfo(LogLevel.Information, () => { return $"TriggerPrintReport: successfully trigger print report uri:{this._currentPrintJobUri} jobId:{state.ReportId} state:{state.State}"; }, false);
                        }
                        else
                        {
                            this._logger.LogInfo(LogLevel.Information, () => { return "TriggerPrintReport: successfully trigger print report uri:" + this._currentPrintJobUri + " state:null"; }, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception is logged and treated as a failed start, because bRet stays
                    // false.
                    this._logger.LogException("InitiateInternalPrintJob raised an exception. ", e);
                }

                // A successful start goes to progress and monitoring. A failed start goes to
                // FailGetDeviceStatus, which reads the device status to choose an error message.
                if (bRet)
                {
                    this._logger.LogInfo(LogLevel.Information, "TriggerPrintReport: successfully trigger print report", false);
                    this._currentState = PrintFlowState.SuccessMonitorStatusUntilErrorOrDone;
                }
                else
                {
                    this._logger.LogInfo(LogLevel.Information, "TriggerPrintReport: fail trigger print report", false);
                    this._currentState = PrintFlowState.FailGetDeviceStatus;
                }

                this.RunPrintFlowStateMachine();
            }
        }

        /// <summary>
        /// Controls showing the cancel button on an error page
        /// </summary>
        /// <param name="displayButton">True displays button, false blocks button</param>
        private void DiplayErrorCancelButton(bool displayButton)
        {
            // The backing field is first set to the opposite value, so the property assignment
            // always compares against a different value.
            if (displayButton == true)
            {
                this._showErrorCancelButton = false;
                this.ShowErrorCancelButton = true;
            }
            else
            {
                this._showErrorCancelButton = true;
                this.ShowErrorCancelButton = false;
            }
        }

        /// <summary>
        /// Displays a progress dialog when printing
        /// </summary>
        private void DisplayProgress()
        {
            this.EnablePrintButton = false;
            this.ShowPrintCompleteDialog = false;
            this.ShowErrorDialog = false;
            // String.Format puts the localized report name into the printing template's {0} slot.
            // A type that GetReportString does not list gives an empty name.
            this.PrintingReportTitle = String.Format(this._resourceInstance.GetString("InternalPrint_Printing"), this.GetReportString(this._selectedReportType));

            // A job URI means the job can be cancelled, so the cancellable progress dialog is
            // shown; without one the no-cancel variant is used.
            if (this._currentPrintJobUri != null)
            {
                this.ShowNoCancelProgressDialog = false;
                this.ShowProgressDialog = true;
            }
            else
            {
                this.ShowProgressDialog = false;
                this.ShowNoCancelProgressDialog = true;
            }
        }
       

        /// <summary>
        /// Call this method when we expect the printer to go to a particular state
        /// Upon the transition this class will send out an event
        /// </summary>
        /// <param name="toState">This is the state we want to be transitioned to </param>
        /// <param name="pollingInterval">time to wait between status calls</param>
        /// <param name="duration"> time in Milliseconds to wait for this types transition</param>
        private void BeginMonitorDeviceStatus(StatusTransition toState, TimeSpan pollingInterval, int duration)
        {
            // Subscribes before starting the monitor, so an outcome raised early still reaches the
            // handler. NotifyDeviceStatus removes this handler on its first event, so each call
            // handles one outcome.
            this._internalPrintServiceProvider.StatusMonitorCallBackEvent += this.NotifyDeviceStatus;
            // Passes the captured device, the shared status object and the job URI, which may be
            // null if the device returned none.
            this._internalPrintServiceProvider.BeginMonitorStatus(this._selectedDevice, _status, this._currentPrintJobUri, toState, pollingInterval, duration);
        }

        /// <summary>
        /// Get Current Device Status
        /// </summary>
        private async void GetDeviceStatus()
        {
            // Wait for the device Status
            _logger.LogInfo(LogLevel.Information, "GetDeviceStatus: Enter", false);
            // Queries the status over LEDM. A false result and an empty or null product status
            // list both lead to FailPrinterOffLine.
            if (await _status.GetDeviceStatus(_selectedDevice, ProtocolType.Ledm))
            {
                if (this._status.ProductStatusList != null && this._status.ProductStatusList.Count > 0)
                {
                    // A device error moves FailGetDeviceStatus to FailDisplayError and
                    // PrintingGetDeviceStatus to Exit. In any other state _currentState is left
                    // unchanged, and the machine re-runs it.
                    if (this._status.IsError == true)
                    {
                        this._logger.LogInfo(LogLevel.Information, () =>
                        {
                            return "GetDeviceStatus: Error = " + this._status.CurrentError.ToString();
                        }, false);
                        if (this._currentState == PrintFlowState.FailGetDeviceStatus)
                        {
                            this._currentState = PrintFlowState.FailDisplayError;
                        }
                        else if (this._currentState == PrintFlowState.PrintingGetDeviceStatus)
                        {
                            this._currentState = PrintFlowState.Exit;
                        }

                        this._logger.LogInfo(LogLevel.Information, () =>
                        {
                            return "GetDeviceStatus: Set state to  = " + this._currentState.ToString();
                        }, false);
                    }
                    else if (this._currentPrintJobUri != null)
                    {
                        // check if this status is error associated with print job
                        this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: print job exist", false);
                        // IsDeviceInErrorCondition is always awaited here, as the left operand.
                        // Both outcomes set Exit; the check only decides which message is logged.
                        if (await this.IsDeviceInErrorCondition(this._selectedDevice) && this._currentState == PrintFlowState.PrintingGetDeviceStatus)
                        {
                            this._currentState = PrintFlowState.Exit;
                            this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: device with job state is in error", false);
                        }
                        else
                        {
                            this._currentState = PrintFlowState.Exit;
                            this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: device with job state no error", false);
                        }
                    }
                    else if (this._currentState == PrintFlowState.FailGetDeviceStatus)
                    {
                        this._currentState = PrintFlowState.FailDisplayError;
                        this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: device has error display error message", false);
                    }
                    else if (this._currentState == PrintFlowState.PrintingGetDeviceStatus)
                    {
                        this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: No error", false);
                        IXVEVO.Jarvis.DeviceSvcs.Definitions.StatusType statusType = this._status.CurrentStatus;
                        // Ready means the printer is idle, so the flow exits. Any other status
                        // moves to PrintingMonintorStatusUntilReady, which has no action in the
                        // machine.
                        if (statusType == StatusType.Ready)
                        {
                            this._currentState = PrintFlowState.Exit;
                        }
                        else
                        {
                            this._currentState = PrintFlowState.PrintingMonintorStatusUntilReady;
                        }

                        this._logger.LogInfo(LogLevel.Information, () =>
                        {
                            return "GetDeviceStatus: Current state = " + this._currentState.ToString();
                        }, false);
                    }
                }
                else
                {
                    // Status entries are present but empty: treated the same as an unreachable
                    // printer.
                    this._currentState = PrintFlowState.FailPrinterOffLine;
                    this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: Set currentState to FailPrinterOffLine ", false);
                }
            }
            else
            {
                this._currentState = PrintFlowState.FailPrinterOffLine;
                this._logger.LogInfo(LogLevel.Information, "GetDeviceStatus: Set currentState to FailPrinterOffLine ", false);
            }

            // Always runs the machine with the chosen state, including a state left unchanged by
            // the branches above.
            this.RunPrintFlowStateMachine();
        }

        /// <summary>
        /// Check if current printer is in error condition
        /// </summary>
        /// <param name="device">DeviceDataContract</param>
        /// <returns>true if printer is in error condition, false otherwise</returns>
        private async Task<bool> IsDeviceInErrorCondition(DeviceDataContract device)
        {
            bool bRet = false;
            // Passes the current job URI. The value callback discards its argument, and the last
            // two arguments are null.
            FWJobState jobState = await _deviceManager.DeviceOperationService.GetJobState(device, this._currentPrintJobUri, value=>{}, null, null);
            this._logger.LogInfo(LogLevel.Information, () => { return "IsDeviceInErrorCondition: Jobstate = " + jobState.ToString(); }, false);
            // Only the media-missing, media-incorrect and job-failed states count as errors; every
            // other job state returns false.
            switch (jobState)
            {
                case FWJobState.InputMediaMissingError:
                case FWJobState.InputMediaIncorrectError:
                case FWJobState.JobFailedError:
                    bRet = true;
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Call back method for device status.
        /// </summary>
        /// <param name="sender">Context obj</param>
        /// <param name="e">Event Args</param>
        private void NotifyDeviceStatus(object sender, EventArgs e)
        {
            // The handling is queued onto the UI thread, because it sets bound properties and
            // moves the state machine.
            AsyncUiContext.Default.ExecuteOnUiThread(
                () =>
                {                    
                    // Unsubscribes first, so this handler runs once per BeginMonitorDeviceStatus
                    // call, even if the service raises the event again.
                    this._internalPrintServiceProvider.StatusMonitorCallBackEvent -= this.NotifyDeviceStatus;

                    // A null argument skips the status checks and just re-runs the current state.
                    if (e != null)
                    {
                        IXVEVO.Jarvis.DeviceSvcs.Definitions.StatusType error = (e as StatusMonitorEventArgs).Status;
                        IXVEVO.Jarvis.DeviceSvcs.Definitions.StatusType ledmStatus = (e as StatusMonitorEventArgs).LedmStatus;
                        bool errorStatus = (e as StatusMonitorEventArgs).IsErrorStatus;
                        string ioRef = (e as StatusMonitorEventArgs).IoRef;
                        IXVEVO.Jarvis.DeviceSvcs.Definitions.ProductAlertDetails alertDetails = (e as StatusMonitorEventArgs).AlertDetails;

                        // The error is copied into the shared _status so GetErrorString can build
                        // the message in PrintingDisplayEror. ioRef and alert details are replaced
                        // only when supplied, so earlier values stay otherwise.
                        if (errorStatus)
                        {
                            this._status.CurrentError = error;
                            this._status.CurrentError = error;
                            if (ioRef != null)
                            {
                                this._status.IoRef = ioRef;
                            }

                            if (alertDetails != null)
                            {
                                this._status.AlertDetails = alertDetails;
                            }

                            // The state changes only from SuccessMonitorStatusUntilErrorOrDone. If
                            // the user has already moved the flow, for example to Cancel, that
                            // state is re-run instead.
                            if (_currentState == PrintFlowState.SuccessMonitorStatusUntilErrorOrDone)
                            {
                                this._currentState = PrintFlowState.PrintingDisplayEror;
                            }
                        }
                        else if (ledmStatus == StatusType.Ready) // done
                        {
                            if (this._currentState == PrintFlowState.SuccessMonitorStatusUntilErrorOrDone)
                            {
                                this._currentState = PrintFlowState.Done;
                            }
                        }
                        else if (ledmStatus == StatusType.Cancel) // print job cancel
                        {
                            if (this._currentState == PrintFlowState.SuccessMonitorStatusUntilErrorOrDone)
                            {
                                // The device itself cancelled the job, so the URI is cleared and
                                // the Cancel state sends no cancel request.
                                this._currentPrintJobUri = null; //since job was canceled not PCL
                                this._currentState = PrintFlowState.Cancel;
                            }
                        }
                    }

                    // Runs whatever state results, including an unchanged one when the event
                    // matched no branch.
                    this.RunPrintFlowStateMachine();
                });
        }

        /// <summary>
        /// Relays information to the caller of this ViewModel
        /// </summary>
        /// <param name="buttonPressed">Which button sent the data to the viewmodel</param>
        public void NotifyCaller(ButtonType buttonPressed)
        {
            // Close from a print error re-reads the device status instead of running the machine
            // directly. GetDeviceStatus runs the machine itself after choosing Exit or
            // PrintingMonintorStatusUntilReady.
            if (buttonPressed == ButtonType.Close)
            {
                if (this._currentState == PrintFlowState.PrintingDisplayEror)
                {
                    this._currentState = PrintFlowState.PrintingGetDeviceStatus;
                    this.GetDeviceStatus();
                    // Returns so the machine is not run a second time on top of GetDeviceStatus's
                    // own call.
                    return;
                }
                else if (this._currentState == PrintFlowState.FailDisplayError)
                {
                    // Closing a failed-start error or the completion dialog both end in Exit.
                    // Close in any other state leaves the state unchanged, and the machine below
                    // re-runs it.
                    this._currentState = PrintFlowState.Exit;
                }
                else if (this._currentState == PrintFlowState.Done)
                {
                    this._currentState = PrintFlowState.Exit;
                }
            }
            else if (buttonPressed == ButtonType.Cancel)
            {
                // Cancel from any state goes to the Cancel state.
                this._currentState = PrintFlowState.Cancel;
            }
            else if (buttonPressed == ButtonType.Retry)
            {
                // Retry restarts the print with the captured device and the current
                // SelectedReport.
                this._currentState = PrintFlowState.TriggerPrint;
            }
            
            this.RunPrintFlowStateMachine();
        }

        /// <summary>
        /// Cancel the current print job!
        /// There should always be a printJobUriString for it to cancel in this app
        /// </summary>
        private async void CancelPrintJob()
        {
            // A null or empty URI means no request is sent.
            if (!string.IsNullOrEmpty(_currentPrintJobUri))
            {
                try
                {
                    // The URI is cleared only when the device confirms the cancel; a false result
                    // keeps it.
                    if(await _deviceManager.DeviceOperationService.CancelPrintJob(this._selectedDevice, this._currentPrintJobUri))
                    {
                        this._currentPrintJobUri = null;
                    }
                }
                catch (OperationCanceledException e)
                {
                    // Only OperationCanceledException is caught here, and the logger is
                    // null-checked before use.
                    this._logger?.LogException(string.Empty, e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns error string based on the device status
        /// </summary>
        /// <returns>error string based on the device status</returns>
        public string GetErrorString(IDeviceStatus status)
        {           
            // The text comes from the status helper, using CurrentError, IoRef and AlertDetails
            // from the given status. It is empty when nothing matches.
            return GetStatusHelperLibraryString(status);
        }

        /// <summary>
        /// Gets error string based on error status
        /// </summary>
        /// <param name="errorStatus">enum showing the error status</param>
        /// <returns>error string based on the error status</returns>
        protected string GetErrorString(StatusType errorStatus)
        {
            // Any status not listed below gets the generic printer-problem text. Several statuses
            // share one key; for example OutOfPaper, TrayEmpty, AlternateTrayOut and
            // EmbeddedjetfaxIsOutOfPaper all map to DeviceStatus_OutOfPaper.
            string error = GetStatusHelperLibraryString("DeviceStatus_PrinterProblem");
            switch (errorStatus)
            {
                case StatusType.AntiTheft:
                    error = GetStatusHelperLibraryString("DeviceStatus_AntiTheft");
                    break;
                case StatusType.BadDuplexConnection:
                case StatusType.BadFrontSensorConnection:
                case StatusType.BadRearSensorConnection:
                    error = GetStatusHelperLibraryString("DeviceStatus_BadDuplexConnection");
                    break;
                case StatusType.Calibrating:
                    error = GetStatusHelperLibraryString("DeviceStatus_Calibrating");
                    break;
                case StatusType.CalibrationRequired:
                    error = GetStatusHelperLibraryString("DeviceStatus_UserInterventionRequired");
                    break;
                case StatusType.BlackCartridgeMissing:
                case StatusType.CartridgeMissing:
                    error = GetStatusHelperLibraryString("DeviceStatus_CartridgeMissing");
                    break;
                case StatusType.CartridgeAlmostEmpty:
                    error = GetStatusHelperLibraryString("DeviceStatus_SingleCartridgeMode");
                    break;
                case StatusType.BlackPrintcartridgeFailure:
                case StatusType.CartridgeFailure:
                    error = GetStatusHelperLibraryString("DeviceStatus_CartridgeFailure");
                    break;
                case StatusType.CyanCartridgeCartridgeEmpty:
                case StatusType.CyanDyeCartridgeEmpty:
                    error = GetStatusHelperLibraryString("DeviceStatus_OutOfSupplies");
                    break;
                case StatusType.CartridgeExpired:
                    error = GetStatusHelperLibraryString("DeviceStatus_CartridgeExpired");
                    break;
                case StatusType.BlackPrintcartidgeMissing:
                case StatusType.ColorPrintcartridgeMissing:
                case StatusType.MultiCartridgeMissing:
                    error = GetStatusHelperLibraryString("DeviceStatus_UserInterventionRequired");
                    break;
                case StatusType.CartridgeMisinstalled:
                    error = GetStatusHelperLibraryString("DeviceStatus_CartridgeMisinstalled");
                    break;
                case StatusType.ColorPrintcartridgeIncorrect:
                case StatusType.IncorrectCartridge:
                case StatusType.IncorrectSecondCartridge:
                    error = GetStatusHelperLibraryString("DeviceStatus_IncompatibleCartridge");
                    break;
                case StatusType.IncorrectCartridge2:
                case StatusType.IncorrectCartridge3:
                case StatusType.IncorrectCartridge4:
                    error = GetStatusHelperLibraryString("DeviceStatus_IncompatibleCartridge");
                    break;
                case StatusType.IncorrectDocumentHandlerCartridge:
                   error = GetStatusHelperLibraryString("InternalPrint_UserInterventionRequired");
                    break;
                case StatusType.LoadingCart:
                case StatusType.UnauthorizedInkAdf:
                    error = GetStatusHelperLibraryString("DeviceStatus_IncompatibleCartridge");
                    break;
                case StatusType.CyanPrintheadFailure:
                case StatusType.MissingBlackOrColorPrinthead:
                case StatusType.MissingPrinthead:
                    error = GetStatusHelperLibraryString("DeviceStatus_FailedOrMissingPrinthead");
                    break;
                case StatusType.MultiPrintheadFailure:
                    error = GetStatusHelperLibraryString("DeviceStatus_FailedOrMissingPrinthead");
                    break;
                case StatusType.NonOriginalHpCartridgeDetected:
                    error = GetStatusHelperLibraryString("DeviceStatus_NonHPSupplyDetected");
                    break;
                case StatusType.WrongPrintheadInstalled:
                    error = GetStatusHelperLibraryString("DeviceStatus_FailedOrMissingPrinthead");
                    break;
                case StatusType.PrintheadBarStall:
                    error = GetStatusHelperLibraryString("DeviceStatus_PrintheadBarStall");
                    break;
                case StatusType.InkVeryLowCartridgeReplaceRequired:
                    error = GetStatusHelperLibraryString("DeviceStatus_InkTooLowToPrime");
                    break;
                case StatusType.InkCartridgeError:
                    error = GetStatusHelperLibraryString("DeviceStatus_InkSystemFailed");
                    break;
                case StatusType.DoorOpen:
                    error = GetStatusHelperLibraryString("DeviceStatus_DoorOpen");
                    break;
                case StatusType.AlternateTrayOut:
                case StatusType.EmbeddedjetfaxIsOutOfPaper:
                case StatusType.OutOfPaper:
                case StatusType.TrayEmpty:  
                    error = GetStatusHelperLibraryString("DeviceStatus_OutOfPaper");
                    break;
                case StatusType.TrayMissing:
                    error = GetStatusHelperLibraryString("DeviceStatus_TrayMissing");
                    break;
                case StatusType.Tray2Missing: 
                    error = GetStatusHelperLibraryString("DeviceStatus_Tray2Missing");
                    break;
                case StatusType.InputTrayOverLoaded:
                    error = GetStatusHelperLibraryString("DeviceStatus_InputTrayOverLoaded");
                    break;
                case StatusType.OutputBinIsFull:
                    error = GetStatusHelperLibraryString("DeviceStatus_OutputBinFull");
                    break;
                case StatusType.OutputBinClosed:
                    error = GetStatusHelperLibraryString("DeviceStatus_OutputBinClosed");
                    break;
                case StatusType.CarriageStall:
                    error = GetStatusHelperLibraryString("DeviceStatus_CarriageStall");
                    break;
                case StatusType.PaperMispick:
                    error = GetStatusHelperLibraryString("DeviceStatus_PrinterJam");
                    break;
                case StatusType.MediaInternalMotorStall:
                case StatusType.MediaTakenInDuplexSensorJam:
                    error = GetStatusHelperLibraryString("DeviceStatus_PrinterError");
                    break;
                case StatusType.ManualFeed:
                    error = GetStatusHelperLibraryString("DeviceStatus_UserInterventionRequired");
                    break;
                case StatusType.ReplaceLabelRoll:
                    error = GetStatusHelperLibraryString("DeviceStatus_UserInterventionRequired");
                    break;
                case StatusType.OutOfLabelRoll:
                    error = GetStatusHelperLibraryString("DeviceStatus_UserInterventionRequired");
                    break;
                case StatusType.OutOfCutters:
                    error = GetStatusHelperLibraryString("DeviceStatus_UserInterventionRequired");
                    break;
                case StatusType.MediaDryTimeRequired:
                    error = GetStatusHelperLibraryString("DeviceStatus_MediaDryTimeWait");
                    break;
                case StatusType.LoadTray1:
                case StatusType.LoadTray1MediaMisMatch:
                case StatusType.LoadTray2:
                case StatusType.LoadTray3:
                case StatusType.Tray1MisMatch:
                case StatusType.Tray2MisMatch:
                    error = GetStatusHelperLibraryString("DeviceStatus_PaperMismatch");
                    break;
                case StatusType.PaperTooShortToAutoDuplex:
                    error = GetStatusHelperLibraryString("DeviceStatus_PaperTooShortToPrint");
                    break;
                case StatusType.EmbeddedJetFaxMediaTooLong:
                    error = GetStatusHelperLibraryString("DeviceStatus_MediaTooLongToDuplex");
                    break;
                case StatusType.SourceImageTooSmallForSelectedCopyMode:
                    error = GetStatusHelperLibraryString("DeviceStatus_OriginalToShort");
                    break;
                case StatusType.MediaUpsideDown:
                    error = GetStatusHelperLibraryString("DeviceStatus_MediaUpsideDown");
                    break;
                case StatusType.UnsupportedPaper:
                    error = GetStatusHelperLibraryString("DeviceStatus_PrinterError");
                    break;
                case StatusType.AdfPaperJam:
                    error = GetStatusHelperLibraryString("DeviceStatus_ADPaperJam");
                    break;
                case StatusType.AdfDoorOpen:
                    error = GetStatusHelperLibraryString("DeviceStatus_ADDoorOpen");
                    break;
                case StatusType.InvalidEconomodeRecharge:
                    error = GetStatusHelperLibraryString("DeviceStatus_TonerInvalidRecharge");
                    break;
                case StatusType.TonerLevelError:
                    error = GetStatusHelperLibraryString("DeviceStatus_TonerLevelError");
                    break;
                case StatusType.TonerMonitoringError:
                    error = GetStatusHelperLibraryString("DeviceStatus_TonerLevelSensorError");
                    break;
                case StatusType.TonerMonitoringMechanismError:
                    error = GetStatusHelperLibraryString("DeviceStatus_TonerRechargeMotorError");
                    break;
                case StatusType.TonerPlasticSealInPlace:
                    error = GetStatusHelperLibraryString("DeviceStatus_TonerSealInPlace");
                    break;
                case StatusType.UnexpectedEconomodeRecharge:
                    error = GetStatusHelperLibraryString("DeviceStatus_TonerUnexpectedRecharge");
                    break;
                case StatusType.Unknown:
                    error = GetStatusHelperLibraryString("DeviceStatus_Unknown");
                    break;
            }
            // Every lookup goes through GetStatusHelperLibraryString(string), so all results are
            // empty when the device-status resources are missing.
            return error;
        }
               
        /// <summary>
        /// Gets the report String ID used to get the report type string
        /// </summary>
        /// <param name="rptType">report type</param>
        /// <returns>string of report type</returns> 
        private string GetReportString(InternalPrintPageType rptType)
        {
            // The InternalPrintPage placeholder and any other type not listed get an empty string.
            string value = "";
            switch (rptType)
            {

                case InternalPrintPageType.PrinterStatus:
                    value = this._resourceInstance.GetString("InternalPrint_PrinterStatusReport");
                    break;
                case InternalPrintPageType.DemoPage:
                    value = this._resourceInstance.GetString("InternalPrint_DemoPage");
                    break;
                case InternalPrintPageType.NetworkConfiguration:
                    value = this._resourceInstance.GetString("InternalPrint_NetConfigReport");
                    break;
                case InternalPrintPageType.PrintQuality:
                    value = this._resourceInstance.GetString("InternalPrint_PrintQualityReport");
                    break;
                case InternalPrintPageType.Diagnostic:
                    value = this._resourceInstance.GetString("InternalPrint_DiagnosticsPage");
                    break;
                case InternalPrintPageType.WirelessTest:
                    value = this._resourceInstance.GetString("InternalPrint_WirelessTestReport");
                    break;
                case InternalPrintPageType.WebAccessReport:
                    value = this._resourceInstance.GetString("InternalPrint_WebAccessReport");
                    break;
                default:
                    value = "";
                    break;
            }

            return value;
        }

        /// <summary>
        /// Displays the error screen
        /// </summary>
        private void DisplayError(string title, string errorMsg)
        {
            // Set the error title and status received from printer
            ShowErrorCancelButton = false;
            // Used outside the print flow, before any job exists. It hides Cancel, as the line
            // above does, and leaves the Close button as it was.
            this.ErrorTitle = title;
            this.ErrorMessage = errorMsg;
            this.ShowErrorDialog = true;
        }

        /// <summary>
        /// Update the message on unsupported page
        /// </summary>
        /// <param name="errorMsg">Error message</param>
        private void DisplayUnsupportedPage(string errorMsg)
        {
            // The message is set before the flag, so the page shows the new text when it appears.
            this.UnSupportedMessage = errorMsg;
            this.ShowUnSupportedPage = true;
        }

        /// <summary>
        /// This will return the internal print enumeration based on the string from the 
        /// panel
        /// </summary>
        /// <param name="rptString">string selected within the panel to print</param>
        /// <returns>internal print enumeration value of the string in the panel</returns>
        private InternalPrintPageType GetReportEnumTypeFromString(string rptString)
        {
            InternalPrintPageType enumValue;
            // Compares against the localized titles, so it matches only text produced by
            // GetReportString in the current language. A string that matches none of them,
            // including an empty one, maps to WirelessTest.
            if (rptString == this._resourceInstance.GetString("InternalPrint_PrinterStatusReport"))
            {
                enumValue = InternalPrintPageType.PrinterStatus;
            }
            else if (rptString == this._resourceInstance.GetString("InternalPrint_DemoPage"))
            {
                enumValue = InternalPrintPageType.DemoPage;
            }
            else if (rptString == this._resourceInstance.GetString("InternalPrint_NetConfigReport"))
            {
                enumValue = InternalPrintPageType.NetworkConfiguration;
            }
            else if (rptString == this._resourceInstance.GetString("InternalPrint_PrintQualityReport"))
            {
                enumValue = InternalPrintPageType.PrintQuality;
            }
            else if (rptString == this._resourceInstance.GetString("InternalPrint_DiagnosticsPage"))
            {
                enumValue = InternalPrintPageType.Diagnostic;
            }
            else if (rptString == this._resourceInstance.GetString("InternalPrint_WebAccessReport"))
            {
                enumValue = InternalPrintPageType.WebAccessReport;
            }
            else
            {
                enumValue = InternalPrintPageType.WirelessTest;
            }

            return enumValue;
        }

        /// <summary>
        /// Initialize strings during class construction
        /// Since this is a constructor it can't really throw an exception
        /// this should be called before any method that would throw an exception
        /// </summary>
        private void InitializeStrings()
        {
            // Loads the title and print-complete texts once; later language changes are not picked
            // up.
            this.TitleText = this._resourceInstance.GetString("InternalPrint_TileName");
            this._printDoneText = this._resourceInstance.GetString("InternalPrint_PrintComplete");
        }

        /// <summary>
        /// Get status string from the status helper library
        /// </summary>
        /// <param name="status">IDeviceStatus</param>
        /// <returns>string. Empty string if nothing found</returns>
        private string GetStatusHelperLibraryString(IDeviceStatus status)
        {
            // A new StatusHelper is built on every call, with a null argument.
            var statusHelper = new StatusHelper(null);
            // SupplyType is passed only when the selection is a SmartAppDeviceDataContract;
            // otherwise it is null.
            var smartAppDevice = this._deviceManager?.SelectedItem as SmartAppDeviceDataContract;
            return statusHelper.GetString(status.CurrentError, status.IoRef, status.AlertDetails, smartAppDevice?.SupplyType);
        }

        /// <summary>
        /// Get String lobrary for device status
        /// </summary>
        /// <param name="id">id of string</param>
        /// <returns>string</returns>
        private string GetStatusHelperLibraryString(string id)
        {
            // A missing device-status resource set gives an empty string instead of a lookup.
            if (this._statusResourceInstance == null)
            {
                return string.Empty;
            }
            else
            {
                return this._statusResourceInstance.GetString(id);
            }
        }

        private void PrintCommandHandler()
        {
            // Needs a selected report with a non-empty description; otherwise the command does
            // nothing.
            if (SelectedReport != null && !string.IsNullOrEmpty(SelectedReport.Description))
            {
                PrintSelectedReport(SelectedReport);
                // Tracking is skipped when no tracker instance exists. SelectedReportType was just
                // written by PrintSelectedReport, so it names the report being printed.
                AppTracking::TrackerSingleton.Instance?.PdsmqApi.ButtonClickedAsync(AppTracking::TrackerSingleton.Instance.AppFlow, null, "PrintSelectedReport", null, SelectedReportType.ToString());
            }
        }

        private void CloseCommandHandler()
        {
            // Closes the completion dialog early, and re-enables printing before
            // DisplayPrintComplete's delay ends.
            this.ShowPrintCompleteDialog = false;
            this.EnablePrintButton = true;
        }

        private void CancelCommandHandler()
        {
            // Runs the Cancel state, which may send a cancel request to the device and re-enables
            // back navigation.
            this.SetCancelState();
            this.ShowProgressDialog = false;
        }

        private void ErrorCancelCommandHandler()
        {
            // Hides the error dialog before NotifyCaller moves the flow to Cancel.
            this.ShowErrorDialog = false;
            this.NotifyCaller(ButtonType.Cancel);
        }

        private void DisableBackNavigation(bool disable)
        {
            // With no title bar supplied, back navigation is never locked.
            if (_shellTitleBar != null)
            {
                this._shellTitleBar.DisableNavigation(disable);
            }
        }        
    }
}
