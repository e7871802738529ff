/*
 * Runs the out-of-box setup page that checks a printer for a firmware update, installs it, and
 * waits for the printer to come back. Initialize starts the ICC run on a background thread, then
 * runs one of two availability checks: the CDM check when the device reports CDM firmware update
 * service support, and a status-polling check otherwise. Each check sets AfuView and Result. The
 * button handlers then call InitiateFirmwareUpdate, which picks the matching trigger-and-poll
 * routine under a one-hour token and reports a summary event. Failures go through
 * CheckforFirmwareFailure or FwMatigationRequiredScreen, which wait for the ICC task and show
 * either a recoverable error or the ICC failure panel. After an install, rediscovery and a
 * firmware version comparison decide whether the update took effect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using HPResourceInstance.Abstractions;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// View model for the firmware update page. AfuView picks the screen the UI shows and Result
    /// carries the outcome code, and both notify bound views through SetProperty. FirstTimeInit
    /// must run before Initialize or any handler, because every path dereferences _oobeSetupHelper
    /// and _resourceInstance, which it assigns.
    /// </summary>
    public class OobeFirmwareUpdateViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Stored by FirstTimeInit and passed back to GoToPage on every navigation away from this
        /// page.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// Supplies the current device, the device operation and discovery services, the ICC run,
        /// the connection probes and page navigation. It is set once in FirstTimeInit and never
        /// checked for null afterwards.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// Source of the localized error titles and texts that every failure path looks up by key.
        /// </summary>
        private IResourceInstance _resourceInstance;

        private readonly ILogHelper _logger;

        /// <summary>
        /// Set by RightButtonHandler on the Required screen and cleared by RetryButtonHandler on
        /// the Updating screen. Together with _requiredRetryFinished it decides whether the
        /// reset-to-Idle loops may repeat, and whether a printer that will not reach Idle gets the
        /// combined mitigation message or the Required screen.
        /// </summary>
        private bool _requiredRetry = false;
        private bool _requiredRetryFinished = false;
        /// <summary>
        /// Set when rediscovery after an install times out. RightButtonHandler on the Updating or
        /// DuneProgress screen navigates away, to the Unrecoverable sub-page, only after this
        /// becomes true.
        /// </summary>
        private bool _timedOutWaitingForOnline;

        /// <summary>
        /// Outcome of the background ICC run. It is read only after CheckingIccCompleted reports
        /// that the task has finished, and it is not assigned when RunIccAsync throws.
        /// </summary>
        private bool _iccSucceeded;
        /// <summary>
        /// Assigned by Initialize. CheckingIccCompleted polls this task, so Initialize must have
        /// started it before any failure handler or mitigation screen runs.
        /// </summary>
        private Task _runIccTask;
        private NetworkDiagnosticsStatus _iccStatus;

        /// <summary>
        /// Baseline captured in Initialize before any install. WaitForPrinterToComeBackOnline
        /// compares the printer's fresh values against these two fields to decide whether the
        /// firmware really changed.
        /// </summary>
        private string _currFwVersion;
        private DateTime _currFwDate; 
        /// <summary>
        /// Set when an install poll reads CheckPending, CheckFailed or Unknown. The field persists
        /// across calls to TriggerAndCheckFwStatus, so on a retry an Idle reading counts as failure
        /// until a CheckInProgress reading clears the flag.
        /// </summary>
        private bool _errorWhileUpdating;
        /// <summary>
        /// State kept for the CDM path. The non-CDM path keeps its status in _fwUpdStatus instead,
        /// and InitiateFirmwareUpdate reports these two CDM values in its summary event whichever
        /// path ran.
        /// </summary>
        private FirmwareUpdateStatus _fwUpdateStatus;
        private FirmwareUpdateCheck _fwUpdateCheck;

        private bool _waitingForData;
        /// <summary>
        /// True while Initialize is gathering data. PerformCdmSmbFwUpdateCheck also clears it when
        /// it finishes.
        /// </summary>
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }
        private bool _installing;
        public bool Installing
        {
            get { return _installing; }
            set { SetProperty(ref _installing, value); }
        }
        private int _progress;
        /// <summary>
        /// Percentage shown during a CDM install. It is copied from DownloadProgressPercent while
        /// the state is Downloading or InProgress, and reset to 0 for Initializing,
        /// VerifyingDownloadedData or a missing percentage.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }
        private bool _waitingForOnline;
        public bool WaitingForOnline
        {
            get { return _waitingForOnline; }
            set { SetProperty(ref _waitingForOnline, value); }
        }
        private string _errorMsg;
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { SetProperty(ref _errorMsg, value); }
        }
        private string _errorTitle;
        public string ErrorTitle
        {
            get { return _errorTitle; }
            set { SetProperty(ref _errorTitle, value); }
        }
        private bool _showRecoverableError;
        public bool ShowRecoverableError
        {
            get { return _showRecoverableError; }
            set { SetProperty(ref _showRecoverableError, value); }
        }
        private bool _showUnrecoverableError;
        public bool ShowUnrecoverableError
        {
            get { return _showUnrecoverableError; }
            set { SetProperty(ref _showUnrecoverableError, value); }
        }
        private bool _showRetry;
        public bool ShowRetry
        {
            get { return _showRetry; }
            set { SetProperty(ref _showRetry, value); }
        }
        private bool _iccCheckingDelayOccured; // an odd case to let TA get data
        public bool IccCheckingDelayOccured
        {
            get { return _iccCheckingDelayOccured; }
            set { SetProperty(ref _iccCheckingDelayOccured, value); }
        }
        private bool _valve = true; // true = Success; false = Failure;, does Testing only for the UI
        /// <summary>
        /// Status of the non-CDM path. Status-read callbacks in PerformSmbFwUpdateCheck and
        /// TriggerAndCheckFwStatus write it, and the button handlers preset it before a retry so
        /// the next run starts from a known value.
        /// </summary>
        private FWUpdateStatus _fwUpdStatus = FWUpdateStatus.Unknown;
        private FirmwareUpdateView _afuView = FirmwareUpdateView.Unknown;
        /// <summary>
        /// Current screen. The check routines set Checking, Update, NoMandatory or Required, the
        /// install routines set Updating or Updated, and both button handlers branch on this value
        /// to decide what a click does.
        /// </summary>
        public FirmwareUpdateView AfuView
        {
            get { return _afuView; }
            set { SetProperty(ref _afuView, value); }
        }
        // ICC Fail Content
        private string _iccContent;
        public string IccContent
        {
            get { return _iccContent; }
            set { SetProperty(ref _iccContent, value); }
        }
        private bool _showIccFail;
        public bool ShowIccFail
        {
            get { return _showIccFail; }
            set { SetProperty(ref _showIccFail, value); }
        }
        // Non-ICC Fail Contents
        private bool _showGetSupport;
        public bool ShowGetSupport
        {
            get { return _showGetSupport; }
            set { SetProperty(ref _showGetSupport, value); }
        }
        private bool? _isHpPlus = null;
        public bool? IsHpPlus
        {
            get { return _isHpPlus; }
            set { SetProperty(ref _isHpPlus, value); }
        }
        private FirmwareUpdateResult _result;
        /// <summary>
        /// Outcome code. Several routines reset it to Unknown on entry, and callers read it right
        /// after awaiting those routines, so whichever write comes last decides the screen.
        /// </summary>
        public FirmwareUpdateResult Result
        {
            get { return _result; }
            set { SetProperty(ref _result, value); }
        }
        private bool _showNonIccFail;
        public bool ShowNonIccFail
        {
            get { return _showNonIccFail; }
            set { SetProperty(ref _showNonIccFail, value); }
        }
        private bool _showLostConnectionError;
        /// <summary>
        /// Raised instead of navigating when the next page would be the offline alert.
        /// PrinterFailureHandler clears it when called with isLostConnection.
        /// </summary>
        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set { SetProperty(ref _showLostConnectionError, value); }
        }

        private int _initFailCount = 0;
        private int _afuFailCount = 0;

#region Constructors

        /// <summary>
        /// Stores the logger, which may be null. The page is not usable until FirstTimeInit
        /// supplies the setup helper.
        /// </summary>
        public OobeFirmwareUpdateViewModel(ILogHelper logger) 
            : base(PageId.OobeFirmwareUpdate)
        {
            _logger = logger;
        }

        /// <summary>
        /// Throws ArgumentNullException when the arguments are null. If only their helper is null,
        /// _oobeArgs has already been stored when it throws. On success it exposes the helper and
        /// arguments through the base class's HelperObject and ExtensionEventArgs and copies
        /// CanCreateOwsSession onto the helper.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
            // Loads the OobeSetup resource set used for every error title and text on this page.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        #endregion // Constructors

        /// <summary>
        /// Shows the checking state, captures the baseline firmware version, starts ICC without
        /// awaiting it, and runs the availability check. With no current device it only toggles
        /// WaitingForData. Exceptions are logged and not rethrown, and WaitingForData is cleared at
        /// the end either way. Each retry that reruns this method starts a fresh ICC task.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();

            SmartAppDeviceDataContract CurrentDevice = _oobeSetupHelper.CurrentDevice;
            WaitingForData = true;
            ShowIccFail = false;
            ShowGetSupport = false;
            if (CurrentDevice != null)
            {
                try
                {
                    AfuView = FirmwareUpdateView.Checking;
                    _currFwVersion = CurrentDevice.FirmwareVersion;
                    _currFwDate = CurrentDevice.FirmwareDate;

                    // only need to check this once as it doesn't change after starting, so only checking once
                    if (_currFwDate != default(DateTime))
                    {
                        _currFwDate = CurrentDevice.FirmwareDate;
                        if (string.IsNullOrWhiteSpace(_currFwVersion))
                        {
                            // The "d" format follows the current culture.
                            // WaitForPrinterToComeBackOnline formats its fresh date the same way,
                            // so the two version strings compare like for like.
                            _currFwVersion = _currFwDate.ToString("d"); // format as short date
                        }
                    }

                    // Run ICC async, poll for completion before proceeding, wait at most 2 minutes (or everything else will be awaited)
                    _runIccTask = AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                    {
                        try
                        {
                            // The status callback keeps the latest ICC status. If the call throws,
                            // the exception is only logged and _iccSucceeded is not assigned.
                            _iccSucceeded = await _oobeSetupHelper.RunIccAsync((iccStatus) => { _iccStatus = iccStatus; });
                        }
                        catch (Exception e)
                        {
                            _logger?.LogException("RunIccAsync", e);
                        }
                    });

                    // Runs while ICC may still be in progress. The failure handlers used inside
                    // the check wait for that task before choosing which error to show.
                    await PerformFwUpdateCheck();
                }
                catch (Exception e)
                {
                    _logger?.LogException("OobeFirmwareUpdateViewModel.Initialize()", e);
                }
            }
            WaitingForData = false;
            _logger?.LogExit();
        }

        /// <summary>
        /// Chooses the CDM check or the older status check from the device's
        /// IsCdmFirmwareUpdateServiceSupported flag. CurrentDevice must be non-null; Initialize
        /// guarantees that before calling.
        /// </summary>
        private async Task PerformFwUpdateCheck()
        {
            SmartAppDeviceDataContract CurrentDevice = _oobeSetupHelper.CurrentDevice;

            if (CurrentDevice.IsCdmFirmwareUpdateServiceSupported)
            {
                await PerformCdmSmbFwUpdateCheck(CurrentDevice);
            }
            else
            {
                await PerformSmbFwUpdateCheck(CurrentDevice);
            }
        }


        /// <summary>
        /// Handles the retry button on the error popups. On the Updating screen it reruns the
        /// install, and unless the ICC panel is showing it ends the Required retry, so a printer
        /// that still won't reach Idle gets the combined mitigation message. On Checking it reruns
        /// Initialize; on Incomplete it presets UpdateAvailable and reruns the install; any other
        /// screen reruns Initialize.
        /// </summary>
        public async void RetryButtonHandler()
        {
            ShowRecoverableError = false;
            if (AfuView == FirmwareUpdateView.Updating)
            {
                if (!ShowIccFail)
                { 
                    _requiredRetry = false;
                    _requiredRetryFinished = true;
                }
                await InitiateFirmwareUpdate();
            }
            else if (AfuView == FirmwareUpdateView.Checking) // just in case...
            {
                _fwUpdStatus = FWUpdateStatus.CheckInProgress;
                await Initialize();
            }
            else if (AfuView == FirmwareUpdateView.Incomplete)
            {
                _fwUpdStatus = FWUpdateStatus.UpdateAvailable;
                await InitiateFirmwareUpdate();
            }
            else
            {
                await Initialize();
            }
        }
        /// <summary>
        /// Handles the main forward button. Update starts the install. Required turns on the
        /// Required retry, which lets the reset loops repeat, then installs. Incomplete installs.
        /// NoMandatory moves on, or shows the lost-connection error when the next page is the
        /// offline alert. Updating and DuneProgress navigate only after rediscovery timed out. Any
        /// other screen moves on, and the unrecoverable popup is cleared after the awaited work.
        /// </summary>
        public async void RightButtonHandler()
        {
            if (AfuView == FirmwareUpdateView.Update)
            {
                await InitiateFirmwareUpdate();
            }
            else if (AfuView == FirmwareUpdateView.Required)
            {
                _requiredRetry = true;
                _requiredRetryFinished = false;
                _fwUpdStatus = FWUpdateStatus.Unknown;
                await InitiateFirmwareUpdate();
            }
            else if (AfuView == FirmwareUpdateView.Incomplete)
            {
                _fwUpdStatus = FWUpdateStatus.Unknown;
                await InitiateFirmwareUpdate();
            }
            else if (AfuView == FirmwareUpdateView.NoMandatory)
            {
                // Asks the helper for the next page. The offline-alert case keeps the user here
                // with the lost-connection popup instead of navigating.
                PageId Next = _oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None);
                // For IXVEVO+, handle lost connection
                if (Next == PageId.OobeOfflineAlert)
                {
                    ShowLostConnectionError = true;
                }
                else
                {
                    _oobeSetupHelper.GoToPage(Next, _oobeArgs);
                }
            }
            else if(AfuView == FirmwareUpdateView.Updating || AfuView == FirmwareUpdateView.DuneProgress)
            {
                if (_timedOutWaitingForOnline)
                {
                    _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.Unrecoverable), _oobeArgs);
                }
            }
            else
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None), _oobeArgs);
            }
            ShowUnrecoverableError = false;
        }

        /// <summary>
        /// Picks the CDM or non-CDM trigger routine from the device flag and gives both the same
        /// one-hour token. It then reports the CDM status, the CDM check and the success flag as a
        /// summary event when the tracker singleton exists. On the non-CDM path the CDM values can
        /// still be null and are sent as null entries.
        /// </summary>
        private async Task InitiateFirmwareUpdate()
        {
            _logger.LogEnter();

            int suggestedTimeout = 3600; // 1 hour max
            SmartAppDeviceDataContract currentDevice = _oobeSetupHelper.CurrentDevice;

            string treeAsText = string.Empty;
            bool success = false;

            // The token cancels after 3600 s. The trigger routines test it before starting the
            // update and pass it to their status polls, where a cancellation becomes a failure
            // screen. It is disposed as soon as the trigger routine returns.
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(suggestedTimeout)))
            {
                _logger?.LogInfo(LogLevel.Debug, () => { return $"IsCdmFirmwareUpdateServiceSupported:{currentDevice.IsCdmFirmwareUpdateServiceSupported}"; });
                if (currentDevice.IsCdmFirmwareUpdateServiceSupported)
                {
                    success = await CdmTriggerAndCheckFwStatus(
                        currentDevice,
                        _fwUpdateCheck,
                        (status) => { _fwUpdateStatus = status; },
                        cts.Token,
                        (tree) => { treeAsText = tree; });
                }
                else
                {
                    success = await TriggerAndCheckFwStatus(
                        currentDevice,
                        _fwUpdStatus,
                        (status) => { _fwUpdStatus = status; },
                        cts.Token,
                        (tree) => { treeAsText = tree; });
                }
            }
            if(TrackerSingleton.Instance != null)
            {
                var fwUpdateData = new Dictionary<string, string>
                {
                    {"fwupdatestatus", _fwUpdateStatus?.ToString() },
                    {"fwupdatecheck", _fwUpdateCheck?.ToString() },
                    {"update_success", success.ToString() }
                };

                await TrackerSingleton.Instance.PdsmqApi.ReportGeneratedAsync("cscr", "gotham", "fwupdate_summary", "1.0", fwUpdateData);
            }

            _logger.LogExit();
        }
        public void IccFailHandler(bool retry)
        {
            ShowIccFail = false;
        }

        /// <summary>
        /// Non-CDM availability check. It reads the printer's update status and, if an update is
        /// reported available, starts an availability check and polls it. Otherwise it maps the
        /// first status directly onto a screen, or resets the printer towards Idle first. Without
        /// network access it sets FWUpdate_PrinterDoesNotHaveNetworkAccess and makes no device
        /// calls.
        /// </summary>
        public async Task PerformSmbFwUpdateCheck(SmartAppDeviceDataContract CurrentDevice)
        {
            _logger?.LogEnter("---PerformSmbFwUpdateCheck");
            int suggestedTimeout = 300; // max 5 minutes
            bool success = false;
            Result = FirmwareUpdateResult.Unknown;

            int retries = 3;
            FWUpdateType fWUpdateType = FWUpdateType.Unknown;
            FWUpdateStatus oldFwUpdateStatus = _fwUpdStatus;

            string treeAsText = string.Empty;
            if (CurrentDevice.IsNetworkConnected)
            {
                retries = 3;
                do
                {
                    // With retries at 3 the read runs at most four times: after each failure the
                    // pre-decrement gives 2, 1, 0 and then -1, which ends the loop.
                    success = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetFirmwareUpdateStatus(
                        CurrentDevice, (value) => { _fwUpdStatus = value; }, (value) => { fWUpdateType = value; }, (tree) => { treeAsText = tree; });
                } while (!success && --retries >= 0);

                _logger?.LogInfo(LogLevel.Debug, () => { return $"GetFirmwareUpdateStatus returns sucess:{success} status:{_fwUpdStatus} of type {fWUpdateType}"; });
                if (!success)
                {
                    // After the reads fail, ICC decides the message. If ICC finished and
                    // succeeded, the printer is reported as unreachable; otherwise, including when
                    // ICC is still running past the wait limit, the ICC failure panel is shown.
                    bool iccFinishedSuccess = await CheckingIccCompleted();
                    if (iccFinishedSuccess && _iccSucceeded)
                    {
                        //Lost communication with the printer. Please try going back and selecting the printer from the list again.
                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_LostCommunication,
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                    }
                    else
                    {
                        // ICC failed, show ICC on screen with Get Support button
                        ShowIccFail = true;
                        Result = FirmwareUpdateResult.FWUpdate_IccFailure;
                        _logger?.LogInfo(LogLevel.Debug, () => { return "Icc failed"; });
                    }
                    _logger?.LogInfo(LogLevel.Debug, () => { return $"GetFirmwareUpdateStatus returns sucess:{success} status:{_fwUpdStatus} of type {fWUpdateType}"; });
                }
            }
            else
            {
                _logger?.LogError("CurrentDevice is not  NetworkConnected ret FWUpdatePrinterDoesNotHaveNetworkAccess");
                Result = FirmwareUpdateResult.FWUpdate_PrinterDoesNotHaveNetworkAccess;
            }

            // oldFwUpdateStatus now holds the status from the first read, so the branches below
            // compare later readings against it.
            oldFwUpdateStatus = _fwUpdStatus;
            _logger?.LogInfo(LogLevel.Debug, () => { return $"GetFirmwareUpdateStatus SMB returns sucess:{success} status:{_fwUpdStatus} of type {fWUpdateType}"; });

            if (success)
            {
                if (_fwUpdStatus == FWUpdateStatus.UpdateAvailable)
                {
                    _logger?.LogInfo(LogLevel.Debug, "GetFirmwareUpdateStatus SMB InitiateCheckFWUpdateAvailibility");
                    if (await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateCheckFWUpdateAvailibility(CurrentDevice))
                    {
                        // 300 / 8 gives 37 polls spaced at least 3 s apart, so the printer gets at
                        // least 111 s to finish its check. The floor of 5 takes effect only for
                        // timeouts below 40 s.
                        retries = suggestedTimeout/8;
                        if (retries < 5)
                        {
                            retries = 5;
                        }
                        bool checkState = false;
                        do
                        {
                            await Task.Delay(3000);
                            checkState = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetFirmwareUpdateStatus(
                                CurrentDevice, (value) => { _fwUpdStatus = value; }, (value) => { fWUpdateType = value; }, (tree) => { treeAsText = tree; });
                            _logger?.LogInfo(LogLevel.Debug, () => { return $"GetFirmwareUpdateStatus SMB returns sucess:{checkState} status:{_fwUpdStatus} of type {fWUpdateType}"; });
                            // A failed read skips the status mapping and simply spends one retry.
                            // A successful read is mapped, then the loop ends unless the check is
                            // still running.
                            if (checkState)
                            {
                                switch (_fwUpdStatus)
                                {
                                    case FWUpdateStatus.CheckInProgress:
                                        _logger?.LogInfo(LogLevel.Debug, () => "Still checking for FW Update available");
                                        break;
                                    case FWUpdateStatus.NoUpdateAvailable:
                                    case FWUpdateStatus.InitiateStartFailed:
                                        // NoUpdateAvailable or InitiateStartFailed with a
                                        // Mandatory type moves to NoMandatory. With any other type
                                        // the view stays on Checking and Result stays Unknown,
                                        // which the code below turns into FWUpdate_Success.
                                        if (fWUpdateType == FWUpdateType.Mandatory)
                                        {
                                            AfuView = FirmwareUpdateView.NoMandatory;
                                            _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is only an Optional FW Update available");
                                            Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                                        }
                                        break;
                                    case FWUpdateStatus.UpdateAvailable:
                                        // An Optional update shows the Update screen, which offers
                                        // the install. Any other type, Mandatory included, moves
                                        // to NoMandatory with MandatoryFWUpdate_NotAvailable.
                                        if (fWUpdateType == FWUpdateType.Optional)
                                        {
                                            AfuView = FirmwareUpdateView.Update;
                                        }
                                        else
                                        {
                                            AfuView = FirmwareUpdateView.NoMandatory;
                                            _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is no Mandatory FW Update available");
                                            Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                                        }
                                        break;
                                    case FWUpdateStatus.Idle:
                                        AfuView = FirmwareUpdateView.NoMandatory;
                                        _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is no Mandatory FW Update available");
                                        Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                                        break;
                                    case FWUpdateStatus.CheckFailed:
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_CheckFailed,
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                                        _logger?.LogError("Firmware Check Failed occur");
                                        break;
                                    case FWUpdateStatus.Unknown:
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotAvailable,
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text")
                                            );
                                        _logger?.LogError("Firmware Check FWUpdate_NotAvailable");
                                        break;
                                }
                                // A successful read leaves the loop unless the check is still in
                                // progress; failed reads and CheckInProgress are retried.
                                if (_fwUpdStatus != FWUpdateStatus.CheckInProgress)
                                {
                                    break; // leave the do-while loop once the check has finished
                                }
                            }
                        } while (--retries > 0);
                        // retries reaches 0 only when no read ended the check.
                        if (retries <= 0)
                        {
                            Result = FirmwareUpdateResult.TimedOut;
                        }
                        // When the loop ran out, the check never settled, so the unable-to-check
                        // error is shown with TimedOut.
                        if (Result == FirmwareUpdateResult.TimedOut)
                        {
                            CheckforFirmwareFailure(FirmwareUpdateResult.TimedOut,
                                _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                            _logger?.LogError("PerformSmbFwUpdateCheck timed out");
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"PerformSmbFwUpdateCheck returned success:{success} with {_fwUpdStatus.ToString()}");
                            // success here is the result of the first status read, so an Unknown
                            // Result becomes FWUpdate_Success. For example, an Optional
                            // UpdateAvailable reading sets the Update screen and leaves Result
                            // Unknown, which ends as FWUpdate_Success.
                            if (success)
                            {
                                if(Result == FirmwareUpdateResult.Unknown)
                                {
                                    Result = FirmwareUpdateResult.FWUpdate_Success;
                                }
                            }
                            else
                            {
                                if (Result == FirmwareUpdateResult.Unknown)
                                {
                                    if (_fwUpdStatus == oldFwUpdateStatus)
                                    {
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FwUpdate_PutNotAcceptedByPrinter,
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                                    }
                                    else
                                    {
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The printer did not accept the request to start an availability check.
                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessUpdateAvailability,
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                    }
                }
                else
                {
                    // No update was reported available, so the status from the first read is
                    // mapped onto a screen directly.
                    if (_fwUpdStatus == FWUpdateStatus.NoUpdateAvailable)
                    {
                        if (fWUpdateType == FWUpdateType.Optional)
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"Moving to Update screen with Success: {success} status:{_fwUpdStatus} of type {fWUpdateType}");
                            AfuView = FirmwareUpdateView.Update;
                        }
                        else
                        {
                            AfuView = FirmwareUpdateView.NoMandatory;
                            _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is no Mandatory FW Update available");
                            Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                        }
                    }
                    else if (_fwUpdStatus == FWUpdateStatus.InitiateStartFailed)
                    {
                        if (fWUpdateType == FWUpdateType.Optional)
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"CheckforFirmwareFailure with Success: {success} status:{_fwUpdStatus} of type {fWUpdateType}");
                            AfuView = FirmwareUpdateView.Update;
                        }
                        else
                        {
                            AfuView = FirmwareUpdateView.NoMandatory;
                            _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is no Mandatory FW Update available");
                            Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                        }
                    }
                    else if (_fwUpdStatus == FWUpdateStatus.Idle)
                    {
                        if (oldFwUpdateStatus != FWUpdateStatus.NoUpdateAvailable)
                        {
                            // The reset request is sent until the printer accepts it, with a 3 s
                            // wait after every attempt. With resetRetries at 3 that is at most
                            // four attempts (2, 1, 0, then -1 ends it).
                            int resetRetries = 3;
                            int resetWaitTime = 3000;
                            bool resetSuccess = false;
                            do
                            {
                                resetSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateResetFWUpdateState(CurrentDevice);
                                await Task.Delay(resetWaitTime);
                            } while (!resetSuccess && --resetRetries >= 0);

                            // Reads the status once and repeats, up to five passes, only during a
                            // Required retry (_requiredRetry set and _requiredRetryFinished
                            // clear). A rejected reset is resent on each pass, and an Idle reading
                            // waits 1 s and leaves.
                            int count = 0;
                            do
                            {
                                if (!resetSuccess)
                                {
                                    resetSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateResetFWUpdateState(CurrentDevice);
                                }

                                bool checkSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetFirmwareUpdateStatus(
                                                                CurrentDevice, (value) => { _fwUpdStatus = value; }, (value) => { fWUpdateType = value; }, (tree) => { treeAsText = tree; });
                                _logger?.LogInfo(LogLevel.Normal, () => $"Trying to get to Idle, resetSuccess: {resetSuccess}, checkSuccess: {checkSuccess}, _fwUppdateStatus: {_fwUpdStatus }");

                                if (_fwUpdStatus == FWUpdateStatus.Idle)
                                {
                                    await Task.Delay(1000);
                                }

                                _logger?.LogInfo(LogLevel.Normal, () => $"Trying Count : {count + 1}, is in retry loop ? : {_requiredRetry}");
                                if (_fwUpdStatus == FWUpdateStatus.Idle)
                                    break;
                            } while (++count <= 4 && _requiredRetry && !_requiredRetryFinished);
                        }
                        // Whatever state the reset leaves behind, an Optional type shows the
                        // Update screen and any other type moves to NoMandatory.
                        if (fWUpdateType == FWUpdateType.Optional)
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"Moving to Update screen with Success: {success} status:{_fwUpdStatus} of type {fWUpdateType}");
                            AfuView = FirmwareUpdateView.Update;
                        }
                        else
                        {
                            AfuView = FirmwareUpdateView.NoMandatory;
                            _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is no Mandatory FW Update available");
                            Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                        }
                    }
                    else if (_fwUpdStatus == FWUpdateStatus.UpdateInProgress)
                    {
                        // An update already running on the printer is treated like having no
                        // mandatory update to offer.
                        AfuView = FirmwareUpdateView.NoMandatory;
                        _logger?.LogInfo(LogLevel.Debug, () => "CurrentDevice is SMB and there is no Mandatory FW Update available");
                        Result = FirmwareUpdateResult.MandatoryFWUpdate_NotAvailable;
                    }
                    else if (_fwUpdStatus == FWUpdateStatus.CheckFailed)
                    {
                        _logger?.LogError(() => $"CheckforFirmwareFailure with Success: {success} status:{_fwUpdStatus} of type {fWUpdateType}");
                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_CheckFailed,
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text")
                            );
                    }
                    else
                    {
                        _logger?.LogError(() => $"CheckforFirmwareFailure with Success: {success} status:{_fwUpdStatus} of type {fWUpdateType}");
                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable,
                                 _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                 _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text")
                                 );
                    }
                }
            }
            else
            {
                // Reached when the first status read never succeeded, including when the device is
                // not network connected. The no-network Result set earlier is then replaced by
                // whatever this CheckforFirmwareFailure call assigns.
                _logger?.LogError(() => $"CheckforFirmwareFailure with Success: {success} status:{_fwUpdStatus} of type {fWUpdateType}");
                CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                 _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                 _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text")
                                 );
            }

            _logger?.LogExit($"---PerformSmbFwUpdateCheck returns {Result}");
            return;
        }

        /// <summary>
        /// Non-CDM install. It first tries to bring the printer to Idle, starts the update only
        /// from Idle, then polls the status every few seconds until a final state, a run of failed
        /// reads, the retry budget or the token ends it. Returns true for a pending-online or
        /// unreadable printer, leaving WaitForPrinterToComeBackOnline to confirm the version
        /// change.
        /// </summary>
        private async Task<bool> TriggerAndCheckFwStatus(
            DeviceDataContract device, 
            FWUpdateStatus startStatus, 
            Action<FWUpdateStatus> setFwUdateStatus, 
            CancellationToken cts, 
            Action<string> setTreeAsText)
        {
            _logger?.LogEnter($"startStatus: {startStatus}");

            AfuView = FirmwareUpdateView.Updating;
            bool success = false;
            bool done = false;

            int count = 0;
            int retryDuringUpdate = 300;

            FWUpdateStatus fwUpdateStatus = startStatus;
            FWUpdateType fWUpdateType = FWUpdateType.Unknown;
            // The reset is requested once up front, and each pass of the loop below resends it
            // while the printer keeps refusing.
            bool resetSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateResetFWUpdateState(device);
            bool statusSuccess = false;

            do
            {
                if (!resetSuccess)
                {
                    resetSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateResetFWUpdateState(device);
                }

                // This read writes the _fwUpdStatus field, not the local fwUpdateStatus, so the
                // Idle test after the loop uses the field. The loop makes one pass normally, and
                // up to five (count 0 to 4) during a Required retry.
                bool checkSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetFirmwareUpdateStatus(
                    device, (value) => { _fwUpdStatus = value; }, (value) => { fWUpdateType = value; }, null);

                _logger?.LogInfo(LogLevel.Normal, () => $"Trying to get to Idle, resetSuccess: {resetSuccess}, checkSuccess: {checkSuccess}, _fwUppdateStatus: {_fwUpdStatus }");

                if (_fwUpdStatus == FWUpdateStatus.Idle)
                {
                    await Task.Delay(1000);
                }

                _logger?.LogInfo(LogLevel.Normal, () => $"Trying Count : {count + 1}, is in retry loop ? : {_requiredRetry}");
                if (_fwUpdStatus == FWUpdateStatus.Idle) break;

            } while (++count <= 4 && _requiredRetry && !_requiredRetryFinished);

            if (_fwUpdStatus == FWUpdateStatus.Idle)
            {
                // try run AFU
                count = 0;
                // The update starts only if the printer accepts the start request and the token
                // has not fired yet. A 3 s pause follows before the first poll.
                if (await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateStartFWUpdate(device) && !cts.IsCancellationRequested)
                {
                    _logger?.LogInfo(LogLevel.Debug, () => $"kick AFU started");
                    await Task.Delay(3000);
                    while (!done)
                    {
                        // From here the callbacks write the local fwUpdateStatus, and the status
                        // tree text goes to the caller's setter.
                        var op = _oobeSetupHelper.DeviceManager.DeviceOperationService.GetFirmwareUpdateStatus(
                                device, (value) => { fwUpdateStatus = value; }, (value) => { fWUpdateType = value; }, setTreeAsText);

                        int exitOption = 0;
                        try
                        {
                            // exitOption 1 marks a cancelled wait. Any other exception is logged
                            // and leaves statusSuccess with its value from the previous pass.
                            statusSuccess = await WithCancellation(op, cts); // WithCancellation throws OperationCanceledException
                            _logger?.LogInfo(LogLevel.Debug, () => $"GetFirmwareUpdateStatus returns sucess:{statusSuccess} status:{fwUpdateStatus} of type {fWUpdateType}");
                        }
                        catch (OperationCanceledException)
                        {
                            exitOption = 1;
                        }
                        catch (Exception e)
                        {
                            _logger?.LogException("GetFirmwareUpdateStatus", e);
                        }

                        switch (exitOption)
                        {
                            case 0:
                                break;
                            case 1:
                                // The token fired while the read was pending. The code waits for
                                // the read to end, and because ContinueWith has no options the
                                // continuation runs whether the read succeeded or faulted; it then
                                // shows the failure and ends the loop.
                                if (!op.IsCompleted)
                                {

                                    await op.ContinueWith(t =>
                                    {
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                                _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                                _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                                                );

                                        success = false;
                                        done = true;
                                        _logger?.LogInfo(LogLevel.Debug, () => $"kick AFU timeout opcanceled {fwUpdateStatus}");
                                    });
                                }
                                break;
                        }

                        if (op.IsCompleted)
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"GetFirmwareUpdateStatus (IsCompleted) returns sucess:{statusSuccess} status:{fwUpdateStatus} of type {fWUpdateType}");
                            if (statusSuccess)
                            {
                                // The printer reports that it is restarting with the new firmware.
                                // The loop ends with success, and the rediscovery and version
                                // comparison set the final screen and Result.
                                if (fwUpdateStatus == FWUpdateStatus.SuccessPendingOnline)
                                {
                                    done = true;
                                    success = true; // to avoid error after going out of this dialog
                                    await WaitForPrinterToComeBackOnline();
                                }
                                else if (fwUpdateStatus == FWUpdateStatus.CheckPending ||
                                        fwUpdateStatus == FWUpdateStatus.CheckFailed ||
                                        fwUpdateStatus == FWUpdateStatus.Unknown)
                                {
                                    _logger?.LogError(() => $"CheckforFirmwareFailure with Success: {success} status:{fwUpdateStatus} of type {fWUpdateType}");
                                    _errorWhileUpdating = true;
                                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                        _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                        _resourceInstance.GetString("UnableToUpdateFWText1.Text"));
                                    done = true;
                                    success = false;
                                }
                                else if (fwUpdateStatus == FWUpdateStatus.Idle && _errorWhileUpdating)
                                {
                                    _logger?.LogError(() => $"CheckforFirmwareFailure with Success: {success} status:{fwUpdateStatus} of type {fWUpdateType}");
                                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                        _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                        _resourceInstance.GetString("UnableToUpdateFWText1.Text"));
                                    done = true;
                                    success = false;
                                }
                                else if (fwUpdateStatus == FWUpdateStatus.CheckInProgress && _errorWhileUpdating)
                                {
                                    // we are in "check in progress" after handling the error, so turnoff the error we got
                                    _errorWhileUpdating = false; // protect from further errors
                                                                 // show (progress)... dialog instead..."
                                }
                                else
                                {
                                    // Any other status, such as a running update, spends one of
                                    // 300 retries. Each such pass waits 3 s here and 3 s at the
                                    // bottom of the loop, about 6 s in all, so the failure comes
                                    // after roughly 301 passes, about 30 minutes, unless the
                                    // one-hour token ends the loop first.
                                    if (retryDuringUpdate <= 0)
                                    {
                                        done = true;
                                        success = false;
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                            _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                            _resourceInstance.GetString("UnableToUpdateFWText1.Text"));
                                    }
                                    // stay in this while loop
                                    --retryDuringUpdate;
                                    await Task.Delay(3000);
                                }
                            }
                            else
                            {
                                // Failed reads are counted, and count is never reset during
                                // polling, so failures add up over the whole install. The sixth
                                // failed read ends the loop as a success and hands over to the
                                // printer-online wait, which then decides the outcome.
                                if (++count > 5)
                                {
                                    done = true;
                                    success = true; // to avoid error after going out of this dialog
                                    await WaitForPrinterToComeBackOnline();
                                }
                            }
                        }
                        if (!done)
                        {
                            await Task.Delay(3000);
                        }
                    }
                    _logger?.LogInfo(LogLevel.Debug, () => $"kick AFU done ret {fwUpdateStatus}");
                }
                else
                {
                    _logger?.LogError(() => $"CheckforFirmwareFailure with Success: {success} status:{fwUpdateStatus} of type {fWUpdateType}");
                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable,
                             _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                             _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                             );
                    success = false;
                    _logger?.LogError(() => ErrorMsg);
                }

                // Reports the last polled status back to the caller. This runs only on the Idle
                // branch.
                setFwUdateStatus(fwUpdateStatus);
            }
            else
            {
                // The printer never reached Idle. During or after a Required retry the combined
                // three-paragraph mitigation message is shown. Otherwise the Required screen is
                // shown so the user can start that retry.
                if (_requiredRetry || _requiredRetryFinished)
                {
                    string retvalMsg = _resourceInstance.GetString("FirmwareMitigationModelText1.Text");
                    retvalMsg += Environment.NewLine + Environment.NewLine;
                    retvalMsg += _resourceInstance.GetString("FirmwareMitigationModelText2.Text");
                    retvalMsg += Environment.NewLine + Environment.NewLine;
                    retvalMsg += _resourceInstance.GetString("FirmwareMitigationModelText3.Text");
                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable,
                                            _resourceInstance.GetString("FirmwareMitigationModelTitle.Text"),
                                            retvalMsg);
                }
                else // FW - 5630: Applying Mitigation Required Screen for all printers
                {
                    FwMatigationRequiredScreen(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable);
                    success = false;
                    _logger?.LogError(() => ErrorMsg);
                }
            }

            _logger?.LogExit($"ret success:{success} status:{fwUpdateStatus}");
            return success;
        }

        /// <summary>
        /// CDM install. It asks the printer to start the update, then loops: probe port 80, read
        /// the CDM status with cancellation, and map states onto Progress and Installing. Idle with
        /// a final result ends the loop. Other states periodically trigger a full rediscovery.
        /// Returns true only when the printer reports Pass with different from and to versions.
        /// </summary>
        private async Task<bool> CdmTriggerAndCheckFwStatus(
            DeviceDataContract device,
            FirmwareUpdateCheck start,
            Action<FirmwareUpdateStatus> setFwUdateStatus,
            CancellationToken cts,
            Action<string> setTreeAsText)
        {
            _logger?.LogEnter();

            AfuView = FirmwareUpdateView.Updating;
            Progress = 0;
            bool success = false;
            bool done = false;
            bool statusSuccess = false;

            // Placeholder passed to the start request. The callback replaces it with the printer's
            // status.
            FirmwareUpdateStatus fwUpdateStatus = new FirmwareUpdateStatus() { State = FirmwareUpdateState.Unknown, UpdateType = FirmwareUpdateStatusUpdateType.Optional };
            string treeAsText = string.Empty;

            bool initiateSuccessful = await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateCdmStartFWUpdate(device, fwUpdateStatus, (status) => { fwUpdateStatus = status; });
            if (initiateSuccessful && !cts.IsCancellationRequested)
            {
                _logger?.LogInfo(LogLevel.Debug, () => $"kick AFU started");
                await Task.Delay(3000);
                int count = 0;
                do
                {
                    // While port 80 on the printer does not answer, the loop keeps probing every
                    // 3 s until the token fires.
                    bool fwuStatus = await _oobeSetupHelper.ConnectionHelper.VerifyRemoteConnection(device.IpAddress, false, 80);
                    if (fwuStatus)
                    {
                        _logger?.LogInfo(LogLevel.Normal, () => $"Trying Count : {count}");
                        var op = _oobeSetupHelper.DeviceManager.DeviceOperationService.GetCdmFirmwareUpdateStatus(device, (status) => { fwUpdateStatus = status; }, (tree) => { treeAsText = tree; });
                        int exitOption = 0;
                        try
                        {
                            statusSuccess = await WithCancellation(op, cts); // WithCancellation throws OperationCanceledException
                            _logger?.LogInfo(LogLevel.Debug, () => $"GetCdmFirmwareUpdateStatus returns success:{statusSuccess} " + $"State: {fwUpdateStatus.State}, UpdateType: {fwUpdateStatus.UpdateType}, DownloadProgressPercent: {fwUpdateStatus.DownloadProgressPercent}");
                        }
                        catch (OperationCanceledException)
                        {
                            exitOption = 1;
                        }
                        catch (Exception e)
                        {
                            _logger?.LogException("GetCdmFirmwareUpdateStatus", e);
                        }
                        
                        switch (exitOption)
                        {
                            case 0:
                                break;
                            case 1:
                                if (!op.IsCompleted)
                                {

                                    await op.ContinueWith(t =>
                                    {
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                                _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                                _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                                                );

                                        success = false;
                                        done = true;
                                        _logger?.LogInfo(LogLevel.Debug, () => $"kick AFU timeout opcanceled {fwUpdateStatus}");
                                    });
                                }
                                break;
                        }
                        if (op.IsCompleted)
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"GetFirmwareUpdateStatus (IsCompleted) returns sucess:{statusSuccess} status:{fwUpdateStatus.State} lastUpdateResult:{fwUpdateStatus.LastUpdateResult} FailureReason:{fwUpdateStatus.FailureReason}");
                            if (statusSuccess)
                            {
                                // Initializing, InProgress, VerifyingDownloadedData and
                                // Downloading only update the progress display and keep polling.
                                if (fwUpdateStatus.State == FirmwareUpdateState.Initializing)
                                {
                                    Progress = 0;
                                }
                                else if (fwUpdateStatus.State == FirmwareUpdateState.InProgress)
                                {
                                    if (fwUpdateStatus.DownloadProgressPercent != null)
                                    {
                                        Progress = fwUpdateStatus.DownloadProgressPercent.Value;
                                    }
                                    else
                                    {
                                        Progress = 0;
                                    }
                                }
                                else if (fwUpdateStatus.State == FirmwareUpdateState.VerifyingDownloadedData) // verify progress until "Applying"
                                {
                                    Installing = true;
                                    Progress = 0;
                                }
                                else if (fwUpdateStatus.State == FirmwareUpdateState.Downloading)
                                {
                                    if (fwUpdateStatus.DownloadProgressPercent != null)
                                    {
                                        Progress = fwUpdateStatus.DownloadProgressPercent.Value;
                                    }
                                    else
                                    {
                                        Progress = 0;
                                    }
                                }
                                else if (fwUpdateStatus.State == FirmwareUpdateState.Idle) 
                                {
                                    _logger?.LogInfo(LogLevel.Normal, () => $"FirmwareUpdateState is idle and status is {fwUpdateStatus.LastUpdateResult}");
                                    // Idle is the final state: LastUpdateResult tells whether the
                                    // update passed, failed or never ran, and every branch ends
                                    // the loop.
                                    if (fwUpdateStatus.LastUpdateResult == FirmwareUpdateStatusLastUpdateResult.Pass)
                                    {
                                        // Pass counts as success only when the version changed.
                                        // Pass with equal from and to versions ends with the
                                        // unable-to-update error. On success the client software
                                        // is marked active before Result and the Updated screen
                                        // are set.
                                        if (fwUpdateStatus.FromVersion != fwUpdateStatus.ToVersion)
                                        {
                                            done = true;
                                            success = true; // to avoid error after going out of this dialog

                                            // Call SetClientSoftwareActive if update was successful
                                            await _oobeSetupHelper.SetClientSoftwareActive();

                                            Result = FirmwareUpdateResult.FWUpdate_Success;
                                            AfuView = FirmwareUpdateView.Updated; // Loading page for printer to come back online
                                        }
                                        else
                                        {
                                            done = true;
                                            // finish with the error...
                                            _logger?.LogInfo(LogLevel.Normal, () => "FW Versions: From " + fwUpdateStatus.FromVersion +" and To: "+fwUpdateStatus.ToVersion+" are same");
                                            CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                                _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                                _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                                                );
                                        }
                                    }
                                    else if (fwUpdateStatus.LastUpdateResult == FirmwareUpdateStatusLastUpdateResult.Failed)
                                    {
                                        done = true;
                                        _logger?.LogInfo(LogLevel.Normal, () => $"FirmwareUpdateStatusLastUpdateResult Failed && FirmwareUpdateState error {fwUpdateStatus.State}");
                                        // finish with the error...
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                            _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                            _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                                            );
                                    }
                                    else // NotAvailable
                                    {
                                        done = true;
                                        _logger?.LogInfo(LogLevel.Normal, () => $"FirmwareUpdateStatusLastUpdateResult: {fwUpdateStatus.LastUpdateResult}");
                                        // finish with the error...
                                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                            _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                            _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                                            );
                                    }
                                }
                                else
                                {
                                    // Any other state is counted, and every third such reading
                                    // runs a full rediscovery, which takes up to 5 minutes, or 15
                                    // with the developer setting, and resets count to 0.
                                    // PerformDiscoverPrinter overwrites Result, and only a
                                    // TimedOut outcome ends the loop with failure; any other keeps
                                    // polling.
                                    if (++count > 2)
                                    {
                                        count = 0;
                                        // we may have missed the Idle/"no update available" state. Check:
                                        SmartAppDeviceDataContract CurrentDevice = _oobeSetupHelper.CurrentDevice;
                                        await PerformDiscoverPrinter(CurrentDevice);
                                        //Check is the Discover printer returned any Error or not, 
                                        //if the printer timed out, then show the Check Update Agian page
                                        if (Result == FirmwareUpdateResult.TimedOut)
                                        {
                                            done = true;
                                            _logger?.LogInfo(LogLevel.Normal, () => "CdmTriggerAndCheckFwStatus - FirmwareUpdateResult is TimedOut");
                                            CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                                _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                                _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                                                );
                                        }
                                    }
                                    _logger?.LogInfo(LogLevel.Normal, () => $"FirmwareUpdateState in else is {fwUpdateStatus.State}");
                                }
                            }
                        }
                        _logger?.LogInfo(LogLevel.Debug, () => $"CdmTriggerAndCheckFwStatus done: {done}");
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Debug, "VerifyRemoteConnection failed");
                        // While port 80 does not answer, the loop fails only once the token has
                        // fired; until then it waits 3 s and probes again.
                        if (cts.IsCancellationRequested)
                        {
                            done = true;
                            success = false;
                            CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                                _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                                _resourceInstance.GetString("UnableToUpdateFWText1.Text"));
                        }
                        else
                        {
                            await Task.Delay(3000);
                        }
                    }
                } while (!done);
                _logger?.LogInfo(LogLevel.Debug, () => $"kick AFU done ret {fwUpdateStatus.State}");
            }
            else
            {
                // The start request failed or the token had already fired. The same mitigation
                // choice as the non-CDM path applies.
                if (_requiredRetry || _requiredRetryFinished)
                {
                    string retvalMsg = _resourceInstance.GetString("FirmwareMitigationModelText1.Text");
                    retvalMsg = retvalMsg + Environment.NewLine + Environment.NewLine;
                    retvalMsg += _resourceInstance.GetString("FirmwareMitigationModelText2.Text");

                    retvalMsg = retvalMsg + Environment.NewLine + Environment.NewLine;
                    retvalMsg += _resourceInstance.GetString("FirmwareMitigationModelText3.Text");

                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable,
                                            _resourceInstance.GetString("FirmwareMitigationModelTitle.Text"),
                                            retvalMsg);
                }
                else // FW - 5630: Applying Mitigation Required Screen for all printers
                {
                    FwMatigationRequiredScreen(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable);
                    success = false;
                    _logger?.LogError(() => ErrorMsg);
                }

                success = false;
                _logger?.LogError(() => ErrorMsg);
            }

            // Hands the last CDM status to InitiateFirmwareUpdate, which stores it for the summary
            // event.
            setFwUdateStatus(fwUpdateStatus);

            _logger?.LogExit($"ret success:{success} status:{fwUpdateStatus.LastUpdateResult}");
            return success;
        }
        /// <summary>
        /// CDM availability check. It starts a check on the printer, polls the check state every 3
        /// s, and maps the first settled reading onto the Update or NoMandatory screen or an error.
        /// Cancellation reports UserCanceled. Other exceptions are only logged, which leaves the
        /// screen on Checking.
        /// </summary>
        private async Task PerformCdmSmbFwUpdateCheck(SmartAppDeviceDataContract CurrentDevice)
        {
            _logger?.LogEnter("---PerformCdmSmbFwUpdateCheck");
            int suggestedTimeout = 200;
            Result = FirmwareUpdateResult.Unknown;

            int retries = 3;
            FirmwareUpdateCheck earlierCheck = _fwUpdateCheck;
            string treeAsText = string.Empty;

            if (CurrentDevice.IsNetworkConnected)
            {
                try
                {
                    bool checkSuccess = await _oobeSetupHelper.DeviceManager.DeviceOperationService.InitiateCdmCheckFWUpdateAvailibility(CurrentDevice , (value) => { _fwUpdateCheck = value; });

                    if (checkSuccess)
                    {
                        // 200 / 8 gives 25 polls spaced at least 3 s apart, so the printer gets at
                        // least 75 s to settle.
                        retries = suggestedTimeout / 8;
                        if (retries < 5)
                        {
                            retries = 5;
                        }
                        bool checkState = false;
                        _logger?.LogInfo(LogLevel.Normal, () => $"Number of retries for CheckFWUpdate CDM {retries}");
                        // Get State and LastResult from check
                        do
                        {
                            _logger?.LogInfo(LogLevel.Normal, () => $"PerformCdmSmbFwUpdateCheck retries count {retries}");
                            await Task.Delay(3000);
                            checkState = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetCdmFirmwareUpdateCheck(CurrentDevice, (value) => { _fwUpdateCheck = value; }, (tree) => { treeAsText = tree; });
                            _logger?.LogInfo(LogLevel.Normal, () => $"PerformCdmSmbFwUpdateCheck SMB returns sucess:{checkState} fwUpdateCheckLastState:{_fwUpdateCheck.LastResult} State:{_fwUpdateCheck.State} SetupUpdateRequired:{_fwUpdateCheck.SetupUpdateRequired}");
                            // A failed read shows the error only on the last attempt (retries at
                            // 1); earlier failures simply poll again.
                            if (!checkState)
                            {
                                _logger?.LogError(() => $"GetCdmFirmwareUpdateCheck() failed with checkState: {checkState} Check:{_fwUpdateCheck.LastResult}");
                                if (retries <= 1)
                                {
                                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessUpdateAvailability,
                                        _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                        _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                                }
                            }
                            else
                            {
                                // In a do-while, continue jumps to the condition, so a Checking
                                // reading still spends one retry.
                                if (_fwUpdateCheck.State == FirmwareUpdateCheckState.Checking)
                                {
                                    continue;
                                }
                                // UpdateAvailable with SetupUpdateRequired set to No offers the
                                // install. AlreadyNewest marks the client software active and
                                // moves on. Anything else, including an update that requires a
                                // setup update, shows the unable-to-check error. Any settled
                                // reading leaves the loop.
                                if (_fwUpdateCheck.State == FirmwareUpdateCheckState.UpdateAvailable && _fwUpdateCheck.SetupUpdateRequired == FeatureEnabled.No)
                                {
                                    AfuView = FirmwareUpdateView.Update;
                                }
                                else if (_fwUpdateCheck.LastResult == FirmwareUpdateCheckLastResult.AlreadyNewest)
                                {
                                    await _oobeSetupHelper.SetClientSoftwareActive();
                                    AfuView = FirmwareUpdateView.NoMandatory;
                                }
                                else
                                {
                                    _logger?.LogError(() => $"GetCdmFirmwareUpdateCheck() failed with checkState: {checkState} Check:{_fwUpdateCheck.LastResult}");
                                    CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessUpdateAvailability,
                                        _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                        _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                                }
                                break;
                            }
                        } while (--retries > 0);


                        // A settled reading breaks out with retries still above 0, so this holds
                        // only when the last read succeeded but the printer was still Checking.
                        if (retries <= 0 && checkState && _fwUpdateCheck.State != FirmwareUpdateCheckState.UpdateAvailable)
                        {
                            Result = FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable; // to avoid error endup with this..
                            CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable,
                                _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                        }
                    }
                    else
                    {
                        _logger?.LogError(() => $"InitiateCdmCheckFWUpdateAvailibility() failed with checkSuccess: {checkSuccess} Check:{_fwUpdateCheck.LastResult}");
                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessUpdateAvailability,
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                            _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text"));
                    }
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogException("PerformCdmSmbFwUpdateCheck", e);
                    CheckforFirmwareFailure(FirmwareUpdateResult.UserCanceled,
                                     _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                                     _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text")
                                     );

                }
                catch (Exception e)
                {
                    _logger?.LogException("PerformCdmSmbFwUpdateCheck", e);
                }
            }
            else
            {
                CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_PrinterDoesNotHaveNetworkAccess,
                        _resourceInstance.GetString("UnableToCheckFirmwareUpdateTitle.Text"),
                        _resourceInstance.GetString("UnableToCheckFirmwareUpdateText.Text")
                        );
                _logger?.LogError("CurrentDevice is not NetworkConnected ret FWUpdatePrinterDoesNotHaveNetworkAccess");
            }

            // Also cleared by Initialize after this method returns; clearing it here covers every
            // exit, including the caught exceptions.
            WaitingForData = false;
            _logger?.LogExit($"---PerformCdmSmbFwUpdateCheck returns {Result}");
        }
        /// <summary>
        /// Waits for ICC like CheckforFirmwareFailure. If ICC finished and succeeded, it shows the
        /// Required screen, whose forward button starts the Required retry, and stores the given
        /// Result. Otherwise it shows the ICC panel. It is async void, so callers continue without
        /// waiting for it.
        /// </summary>
        async void FwMatigationRequiredScreen(FirmwareUpdateResult result)
        {
            bool iccFinished = await CheckingIccCompleted();
            if (iccFinished && _iccSucceeded)
            {
                AfuView = FirmwareUpdateView.Required;
                Result = result;
            }
            else
            {
                // ICC failed, show ICC on button with Get Support button
                ShowIccFail = true;
                Result = FirmwareUpdateResult.FWUpdate_IccFailure;
            }
        }
        /// <summary>
        /// Closes the popup that was answered: the lost-connection one or the non-ICC failure one.
        /// Retry moves on to the next page, or reshows the lost-connection popup when that page is
        /// the offline alert. Any other response navigates using that response as the sub-page id.
        /// </summary>
        public void PrinterFailureHandler(PageSubId resp, bool isLostConnection)
        {
            if (isLostConnection)
            {
                ShowLostConnectionError = false;
            }
            else
            {
                ShowNonIccFail = false;
            }

            if (resp == PageSubId.Retry)
            {
                PageId Next = _oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None);
                // For IXVEVO+, handle lost connection
                if (Next == PageId.OobeOfflineAlert)
                {
                    ShowLostConnectionError = true;
                }
                else
                {
                    _oobeSetupHelper.GoToPage(Next, _oobeArgs);
                }
            }
            else
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, resp), _oobeArgs);
            }

        }
        /// <summary>
        /// Shows the given error only when ICC finished and succeeded; otherwise it shows the ICC
        /// panel with FWUpdate_IccFailure. It is async void, so callers do not wait. When the ICC
        /// task has already finished, the await completes synchronously and the fields are set
        /// before the caller's next line; otherwise they are set later, after the caller has moved
        /// on.
        /// </summary>
        async void CheckforFirmwareFailure(FirmwareUpdateResult result, string errorTitle = "", string errorMessage = "")
        {
            bool iccFinished = await CheckingIccCompleted();
            if (iccFinished && _iccSucceeded)
            {
                // Show Content from the input
                ErrorTitle = errorTitle;
                ErrorMsg = errorMessage;
                ShowRecoverableError = true;
                Result = result;
            }
            else
            {
                // ICC failed, show ICC on button with Get Support button
                ShowIccFail = true;
                Result = FirmwareUpdateResult.FWUpdate_IccFailure;
            }
        }
        /// <summary>
        /// Requires Initialize to have assigned _runIccTask. The exception handler inside the ICC
        /// lambda means a failed run still completes the task, so callers also test _iccSucceeded.
        /// </summary>
        private async Task<bool> CheckingIccCompleted()
        {
            // this function returns true when Icc task has completed/finished, false when it didn't, set IccCheckingDelayOccured when it took a while for ICC to complete
            if (!_runIccTask.IsCompleted) // occurs in cases slower than usual modes
            {
                IccCheckingDelayOccured = true; // TA will want to know about this
            }

            // poll for the ICC's completion
            DateTime start_time = DateTime.Now;
            while (!_runIccTask.IsCompleted)
            {
                // TimeSpan.Minutes is the minutes component, so this becomes true once three full
                // minutes have passed, for waits under an hour. The loop polls with a 2 ms delay.
                if ((DateTime.Now - start_time).Minutes > 2)
                {
                    return false;
                }
                await Task.Delay(2);
            }

            return true;
        }

        /// <summary>
        /// The TaskCompletionSource completes when the token fires, or at once if the token is
        /// already cancelled, because Register then runs the callback immediately. If that wins the
        /// race, OperationCanceledException is thrown while the task keeps running, and callers
        /// wait for it through ContinueWith. Otherwise the task's result is returned or its
        /// exception rethrown.
        /// </summary>
        private async Task<T> WithCancellation<T>(Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            return await task;
        }

        /// <summary>
        /// Same race without awaiting the task afterwards, so a faulted task's exception is not
        /// rethrown here.
        /// </summary>
        private async Task WithCancellation(Task task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Rediscovers the printer, then on success rereads its product info and compares the
        /// firmware date and version with the baseline from Initialize. On a discovery timeout it
        /// sets _timedOutWaitingForOnline and shows the update error. Any other discovery Result
        /// leaves the screen as it is.
        /// </summary>
        public async Task WaitForPrinterToComeBackOnline()
        {
            _logger?.LogEnter($"Result: {Result}");

            SmartAppDeviceDataContract currentDevice = _oobeSetupHelper.CurrentDevice;
            await PerformDiscoverPrinter(currentDevice);

            // if network isn't connected or our Discovery (status) failed set to TimedOut and let Discovery Subscriber take over
            if (Result == FirmwareUpdateResult.FWUpdate_Success)
            {
                // this system has its updates done:
                bool success = false;
                ProductInfoContainer container = null;
                // If the product info read fails, only a log entry is written, and Result stays
                // FWUpdate_Success from discovery.
                success = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetProductInfo(currentDevice, (value) => container = value, false);
                if (success)
                {
                    // compare timestamps/date to the previous check to make sure we got a succesful FW update
                    string fwVersion2 = currentDevice.FirmwareVersion;
                    DateTime fwDate2 = currentDevice.FirmwareDate;

                    // only need to check this once as it doesn't change after starting, but will be checking on each update until validated
                    if (currentDevice.FirmwareDate != default(DateTime))
                    {
                        fwDate2 = currentDevice.FirmwareDate;
                        if (string.IsNullOrWhiteSpace(fwVersion2))
                        {
                            fwVersion2 = fwDate2.ToString("d"); // format as short date
                        }
                    }

                    // if it's no different, return an error
                    if (currentDevice.FirmwareDate != _currFwDate ||
                        fwVersion2 != _currFwVersion)
                    {
                        // Either a changed date or a changed version counts as updated. For
                        // example, with a blank version before and after, both sides hold
                        // formatted short dates, so a new firmware date alone gives success.
                        Result = FirmwareUpdateResult.FWUpdate_Success;
                        AfuView = FirmwareUpdateView.Updated;
                    }
                    else
                    {
                        CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NonSuccessFinalState,
                             _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                             _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                             );
                        _logger?.LogError(() => ErrorMsg);
                    }

                    _logger.LogInfo(LogLevel.Normal, () => $"_currFwDate: {_currFwDate}, fwDate2: {fwDate2}, _currFwVersion: {_currFwVersion}, fwVersion2: {fwVersion2}");
                }
                else
                {
                    _logger.LogInfo(LogLevel.Normal, () => $"GetProductInfo success: {success}");
                }
            }
            else if (Result == FirmwareUpdateResult.TimedOut) // discovery got error
            {
                // show an error for this and let Discovery Subscriber take over
                _timedOutWaitingForOnline = true;
                // Unlike the branches above, this one lets RightButtonHandler leave the Updating
                // screen.
                CheckforFirmwareFailure(FirmwareUpdateResult.FWUpdate_NotIdleORNotAvailable,
                     _resourceInstance.GetString("UnableToUpdateFWTitle.Text"),
                     _resourceInstance.GetString("UnableToUpdateFWText1.Text")
                     );
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Races printer rediscovery against a timeout of 300 s, or 900 s with the
        /// UseExtraTimeForDiscoverPrinter developer setting, and leaves the outcome in Result. The
        /// timeout winning, or discovery ending with Unknown, both give TimedOut.
        /// </summary>
        private async Task PerformDiscoverPrinter(SmartAppDeviceDataContract currentDevice)
        {
            _logger?.LogEnter("---PerformDiscoverPrinter");
            bool retValue = true;

            int suggestedTimeout = -1; // Default: no timeout

            suggestedTimeout = 300; // Default: 5 minutes max this is the time to wait for a printer to be discovered

            Result = FirmwareUpdateResult.Unknown;
            _logger?.LogInfo(LogLevel.Normal, () => $"---PerformDiscoverPrinter OWS param = {suggestedTimeout}");

            if (_oobeArgs.DeveloperSettings != null && _oobeArgs.DeveloperSettings.IsCustomFeatureEnabled("UseExtraTimeForDiscoverPrinter"))
            {
                // 15 minutes for DuneF AFU
                suggestedTimeout = 900;
                _logger?.LogInfo(LogLevel.Normal, () => $"---PerformDiscoverPrinter UseExtraTimeForDiscoverPrinter param = {suggestedTimeout}");
            }

            var tasksList = new System.Collections.Generic.List<Task>();

            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(suggestedTimeout)))
            {
                // Task.Delay(-1) waits until the token fires. ContinueWith without options runs on
                // that cancellation and marks the timeout.
                var delayTask = Task.Delay(-1, cts.Token).ContinueWith(_ => {
                    retValue = false;
                    Result = FirmwareUpdateResult.TimedOut;
                });
                tasksList.Add(delayTask);

                // Discovery runs on a non-UI thread with the same token and timeout, so it also
                // stops its own search loop when the token fires.
                var executeTask = AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                {
                    var retVal = await PerformDiscoverPrinterWithTimeout(currentDevice, _oobeSetupHelper.DeviceManager.DeviceDiscoveryService, suggestedTimeout, cts.Token);
                    Result = retVal;
                    retValue = true;
                });
                tasksList.Add(executeTask);

                // Returns as soon as either task finishes. If the timeout wins, discovery is not
                // awaited any further.
                await Task.WhenAny(tasksList);
            }

            if (!retValue)
            {
                Result = FirmwareUpdateResult.TimedOut;
            }

            // Unknown means discovery did not report an outcome in time, so it is treated as
            // TimedOut.
            if (Result == FirmwareUpdateResult.Unknown)
            {
                Result = FirmwareUpdateResult.TimedOut;
            }

            _logger?.LogInfo(LogLevel.Normal, () => $"---PerformDiscoverPrinter returned {Result}");
            _logger?.LogExit("---PerformDiscoverPrinter");
        }

        /// <summary>
        /// Searches for the printer by UUID until it is online and passes a network check, then
        /// copies the discovered data into the current device. Each failed attempt spends a retry
        /// and waits 2 s, and running out gives TimedOut. The loop also ends when the token fires.
        /// </summary>
        private async Task<FirmwareUpdateResult> PerformDiscoverPrinterWithTimeout(
            SmartAppDeviceDataContract currentDevice,
            IDeviceDiscoveryService deviceProviderHandler, int suggestedTimeout, CancellationToken cts)
        {
            _logger.LogEnter(() => "PerformDiscoverPrinterWithTimeout oldIP:" + currentDevice?.IpAddress);
            Result = FirmwareUpdateResult.Unknown;

            int retries = 30; // initial retry count adjusted for a 5 minute timeout
            if (suggestedTimeout > 300)  // DuneF (usually 1950 seconds but not enforced)
            {
                // For 900 s this gives (int)(900 / 12.0 + 5) = 80 retries. Anything that works out
                // at 30 or fewer is raised to 30; for example, 301 gives 30.08, truncated to 30.
                retries = (int)((suggestedTimeout / 12.0) + 5); // 12 seconds + 5 times the number of spins you get in 300 seconds in each
                if (retries <= 30)
                {
                    retries = 30; // set min at 30 (in case of negative numbers)
                }
            }
            bool succeeded = false;
            bool done = false;
            bool retry = false;
            DiscoveredDevice foundDevice = null;

            while (!done && !cts.IsCancellationRequested)
            {
                _logger.LogInfo(LogLevel.Normal, () => $"PerformDiscoverPrinterWithTimeout while loop retries:{retries}");
                string oldIP = currentDevice?.IpAddress;
                string Address = "";
                if (currentDevice != null && currentDevice?.IsNetworkConnected == true)
                {
                    Address = currentDevice?.IpAddress;
                    bool statusSuccess = false;
                    // Each pass starts a fresh search. A cancelled wait waits for the search to
                    // end and then marks TimedOut.
                    var op = deviceProviderHandler.SearchByUuid(currentDevice.Uuid);
                    int exitOption = 0;
                    try
                    {
                        foundDevice = await WithCancellation(op, cts); // WithCancellation throws OperationCanceledException
                        statusSuccess = foundDevice != null && foundDevice.IsOnline;
                    }
                    catch (OperationCanceledException)
                    {
                        exitOption = 1;
                    }
                    switch (exitOption)
                    {
                        case 0:
                            break;
                        case 1:
                            if (!op.IsCompleted)
                            {
                                await op.ContinueWith(t =>
                                {
                                    succeeded = false;
                                    done = true;
                                    Result = FirmwareUpdateResult.TimedOut;
                                    _logger.LogInfo(LogLevel.Normal, () => $"PerformDiscoverPrinterWithTimeout timeout op canceled ");
                                });
                            }
                            break;
                    }

                    if (op.IsCompleted)
                    {
                        if (statusSuccess)
                        {
                            _logger.LogInfo(LogLevel.Normal, () => $"foundDevice = {foundDevice}");

                            if (foundDevice != null)
                            {
                                // Bugfix 7267: AMS PO: Public Home Network - Wi-Fi - On Printer Ready moment - page cannot continue 
                                // After factory reset WiFi connects to public home network (IP.foundDevice.Network.IpAddress =~ /^169.254./
                                if (foundDevice?.Network.IpAddress?.StartsWith("169.254.") == false && foundDevice?.Network.IpAddress?.Equals(Address) == false)
                                {
                                    // A new address is taken only if it is not link-local
                                    // (169.254.) and differs from the current one. Address feeds
                                    // only the log and the non-empty test below; the network check
                                    // uses foundDevice itself.
                                    Address = foundDevice?.Network.IpAddress;
                                    _logger.LogInfo(LogLevel.Normal, () => "Selected device " + currentDevice?.DisplayName + ": IP changed from " + oldIP + " to " + Address);
                                }
                            }

                            if (foundDevice.IsOnline)
                            {
                                succeeded = true;
                            }
                        }

                        // Bugfix 6899:
                        // Fix this when installing new firmware. Device appears to successfully update and reboot, however
                        // the VerifyNetWorkConnection fails since the device has not fully finished restarting the tcp port
                        // with the new firmware. There should probably be one corrective action in which the discovery process
                        // checksfor the device to be completely back online (both Status.Alive and Tcp Probe 9100 Success) before
                        // returning the device to check the connection. We don't know if the tcp check is being used in Discovery.

                        if (succeeded && !string.IsNullOrWhiteSpace(Address))
                        {
                            // when all of the latest devices are discovered, lets check if the printer is back on the LAN using the latest information
                            succeeded = await _oobeSetupHelper.ConnectionHelper.VerifyNetworkConnection(foundDevice, false);
                            _logger.LogInfo(LogLevel.Normal, () => $"VerifyNetworkConnection succeeded:{succeeded}");

                            // succeeded now holds the result of VerifyNetworkConnection on
                            // foundDevice. Only a passing check copies the discovered data into
                            // currentDevice.Discovery, which later firmware reads rely on.
                            if (succeeded)
                            {
                                // update the discovered device info to reflect the results of the VerifyNetworkConnection
                                currentDevice.Discovery.InitializeFrom(foundDevice, true);
                            }
                        }
                        else
                        {
                            succeeded = false;
                        }
                        if (!succeeded)
                        {
                            _logger.LogInfo(LogLevel.Normal, () => $"PerformDiscoverPrinterWithTimeout !succeeded retries:{retries}");
                            // try again?
                            if (--retries > 0)
                            {
                                // Retries remain after the decrement, so the search repeats after
                                // 2 s. When they reach 0 the branch below ends with TimedOut.
                                retry = true;
                                await Task.Delay(2000);
                            }
                            else
                            {
                                // do not retry
                                retry = false;
                            }
                        }
                        // A passing network check is the only way this method returns
                        // FWUpdate_Success.
                        if (succeeded)
                        {
                            _logger?.LogInfo(LogLevel.Normal, () => $" PerformDiscoverPrinterWithTimeout succeeded ");
                            Result = FirmwareUpdateResult.FWUpdate_Success;
                            done = true;
                        }
                        else if (retry)
                        {
                            _logger?.LogInfo(LogLevel.Normal, () => $" PerformDiscoverPrinterWithTimeout failed, retrying");
                            // do nothing here, stay in the top of the loop
                        }
                        else
                        {
                            _logger?.LogError(() => $" PerformDiscoverPrinterWithTimeout failed, so done");
                            // connection failed to reconnect, cause all of this to fail
                            Result = FirmwareUpdateResult.TimedOut;
                            done = true;
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Normal, () => $" PerformDiscoverPrinterWithTimeout op is not completed {op.Status}");
                        Result = FirmwareUpdateResult.TimedOut;
                    }
                }
            }
            _logger?.LogExit(() => $"---PerformDiscoverPrinterWithTimeout returns {Result}");
            return Result;
        }

        private void HandleInitFailure()
        {
            _initFailCount++;
            if (_initFailCount == 1)
            {
                // Mitigation applied through paper path error from init,ie ignoring cooldown in this scenario
                AfuView = FirmwareUpdateView.Required; // new "required" page to force FW update
            }
            else
            {
                // try ICC -> show Icc results with a try again button
                AfuView = FirmwareUpdateView.Incomplete;
            }
        }
        private async Task HandleAfuFailure(SmartAppDeviceDataContract currentDevice)
        {
            _afuFailCount++;
            if (_afuFailCount == 1)
            {
                // Mitigation applied through paper path error from afu ignoring cooldown in this scenario
                // ICC stuff
                StringResponseResult responseBefore = null;
                StringResponseResult responseAfter = null;
                NetworkDiagnosticsStatus iccStatus = NetworkDiagnosticsStatus.Unknown;
                bool result = await _oobeSetupHelper.SetupUtils.PerformInternetDiagnostics(currentDevice, (s) => { iccStatus = s; }, (r) => { responseBefore = r; }, (r) => { responseAfter = r; });
                if (!result || (result && ((iccStatus == NetworkDiagnosticsStatus.GeneralNoInternetConnection) || (iccStatus == NetworkDiagnosticsStatus.DeviceNoInternetConnection))))
                {
                    // -> ICC results:
                    IccContent = (responseAfter != null) ? responseAfter.Content : "Probably because GetInternetDiagnostics() failed";
                    ShowIccFail = true;
                }
                else
                {
                    // -> generic failures screen with ok
                    ErrorMsg = "We're sorry, but there is an issue with printer update. Please contact IXVEVO support for assistance resolving this issue.";
                    ShowGetSupport = true;
                }
            }
        }
    }
}
