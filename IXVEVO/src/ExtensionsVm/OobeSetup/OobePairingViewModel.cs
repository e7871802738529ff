/*
 * Drives the out-of-box setup page that pairs a printer with a cloud service and then hands the
 * user off to a web portal to activate it. Initialize reads the pairing state once with
 * GetIotPairing and picks the starting PairingView. StartPairing requests pairing, polls the state
 * in two bounded loops, and then either prints a pairing-code page and moves to Holding, or runs
 * internet diagnostics and raises one of several error flags. The left, middle and right button
 * handlers dispatch on PairingView, so the current view decides what each button does. When an
 * error dialog is raised, GenericErrorStates records which operation failed, so that a Retry in
 * PrinterFailureHandler reruns that operation. FirstTimeInit must run before the other public
 * methods, since most of them dereference _oobeArgs or _oobeSetupHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.DataCollection;
using IXVEVO.CoreVm;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Page view model registered under PageId.OobePairing. Each bindable property goes through
    /// SetProperty, so the UI is notified when a value changes. IsHpPlus, PairingCodeAvailabilty,
    /// _pairingCodeReportsInfo and _alreadyPaired are written by Initialize and StartPairing and
    /// read by the later button handlers. Their values therefore depend on which of those methods
    /// have already run.
    /// </summary>
    public class OobePairingViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Stays null until FirstTimeInit. Methods read the current device through its
        /// OobeSetupHelper, which is the same object as _oobeSetupHelper after initialization.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs = null;
        /// <summary>
        /// Supplies navigation (GoToPage, NextSeahawkPage), connection checks, coordination
        /// revocation, SkipPairing and internet diagnostics. It is assigned only in FirstTimeInit,
        /// which rejects a null value.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper = null;

        /// <summary>
        /// Every pairing, report and print call goes through DeviceOperationService here. The one
        /// exception is RevokeAfterPairingMaybe, which reaches the service through
        /// _oobeSetupHelper.DeviceManager instead.
        /// </summary>
        private IDeviceManager _deviceManager = null;
        private readonly ILogHelper _logger;

        #region View Model Defined

        /// <summary>
        /// Set only by Initialize, when the first read already reports Paired. While it is true,
        /// the success branch of StartPairing skips printing, the coordination check and the switch
        /// to Holding.
        /// </summary>
        private bool _alreadyPaired;
        /// <summary>
        /// The supported-report entry whose InternalPrintPage equals _pairCodePageType, found
        /// during StartPairing. ReprintPairingCode and the Verify-view reprint buttons reuse it. It
        /// stays null if the lookup fails or StartPairing never printed, and in that case
        /// PrintPairingCode does nothing.
        /// </summary>
        private ReportsInfo _pairingCodeReportsInfo;

        /// <summary>
        /// Set from IsHpPlusPrinter in Initialize. It stays false if that call returns null. It
        /// selects tracking screen names, the portal path suffix, Skip visibility, and which
        /// Verify-view button reprints.
        /// </summary>
        public bool IsHpPlus = false;
        /// <summary>
        /// Copied from the first GetIotPairing result in Initialize. DirectConnect and Printed
        /// change the tracking mode from GetpairingModeForPepto and decide whether the Verify-view
        /// buttons reprint the code.
        /// </summary>
        public CloudPairingCodeAvailability PairingCodeAvailabilty;
        public SecureConfigPushButtonUiType PushButtonType;

        /// <summary>
        /// True for the whole of Initialize, and during the cancel step of RegeneratePairingCode.
        /// Initialize clears it even after an exception, because the catch block does not rethrow.
        /// </summary>
        private bool _waitingForData;
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value, nameof(WaitingForData)); }
        }

        /// <summary>
        /// Set at the start of StartPairing and cleared at its normal end. HelpHandler also clears
        /// it, without waiting for StartPairing to finish.
        /// </summary>
        private bool _pairingInProgress;
        public bool PairingInProgress
        {
            get { return _pairingInProgress; }
            set { SetProperty(ref _pairingInProgress, value, nameof(PairingInProgress)); }
        }

        /// <summary>
        /// Becomes true only in the success branch of StartPairing. Once it is set, the right
        /// button in the Pairing view moves to Holding instead of starting another pairing.
        /// </summary>
        private bool _pairingSucceeded;
        public bool PairingSucceeded
        {
            get { return _pairingSucceeded; }
            set { SetProperty(ref _pairingSucceeded, value, nameof(PairingSucceeded)); }
        }

        /// <summary>
        /// Assigned the alert argument of PrintPairingCode on a successful print. The first print
        /// after pairing passes false, so only reprints raise this notice.
        /// </summary>
        private bool _showPrintJobSubmitted;
        public bool ShowPrintJobSubmitted
        {
            get { return _showPrintJobSubmitted; }
            set { SetProperty(ref _showPrintJobSubmitted, value, nameof(ShowPrintJobSubmitted)); }
        }

        /// <summary>
        /// Raised when the reports lookup fails or returns no pairing-code page, or when the print
        /// job cannot be started.
        /// </summary>
        private bool _showPrintJobFailed;
        public bool ShowPrintJobFailed
        {
            get { return _showPrintJobFailed; }
            set { SetProperty(ref _showPrintJobFailed, value, nameof(ShowPrintJobFailed)); }
        }

        /// <summary>
        /// Holds the text of the most recent failure. Each failing step overwrites it, so it
        /// describes only the last problem seen.
        /// </summary>
        private string _unrecoverableErrorMsg;
        public string UnrecoverableErrorMsg
        {
            get { return _unrecoverableErrorMsg; }
            set { SetProperty(ref _unrecoverableErrorMsg, value, nameof(UnrecoverableErrorMsg)); }
        }

        /// <summary>
        /// RightButtonHandler clears this flag in the Unknown and Pairing views instead of
        /// performing that view's normal action.
        /// </summary>
        private bool _showUnrecoverableError;
        public bool ShowUnrecoverableError
        {
            get { return _showUnrecoverableError; }
            set { SetProperty(ref _showUnrecoverableError, value, nameof(ShowUnrecoverableError)); }
        }

        /// <summary>
        /// Raised by the left button in the Pairing view, and by the middle button in the Verify
        /// view when IsHpPlus is false.
        /// </summary>
        private bool _showPairingSkipModal;
        public bool ShowPairingSkipModal
        {
            get { return _showPairingSkipModal; }
            set { SetProperty(ref _showPairingSkipModal, value, nameof(ShowPairingSkipModal)); }
        }

        /// <summary>
        /// Raised by the left button in the Holding view, and in the Verify view when IsHpPlus is
        /// false and the code was not printed.
        /// </summary>
        private bool _showHoldingSkipModal;
        public bool ShowHoldingSkipModal
        {
            get { return _showHoldingSkipModal; }
            set { SetProperty(ref _showHoldingSkipModal, value, nameof(ShowHoldingSkipModal)); }
        }


        /// <summary>
        /// Records which operation raised the current generic error dialog. PrinterFailureHandler
        /// reads it to choose what a Retry reruns, then resets it to None. Initialize and None both
        /// fall to its default branch, which reruns Initialize.
        /// </summary>
        private GenericErrorState nonICCStates;
        public GenericErrorState GenericErrorStates
        {
            get => nonICCStates;
            set { SetProperty(ref nonICCStates, value, nameof(GenericErrorStates)); }
        }

        /// <summary>
        /// Starts at Unknown. Every button handler branches on this value, so assigning it changes
        /// what the buttons do as well as what is shown.
        /// </summary>
        private PairingView _pairingView = PairingView.Unknown;
        public PairingView PairingView
        {
            get { return _pairingView; }
            set
            {
                SetProperty(ref _pairingView, value, nameof(PairingView));
            }
        }

        /// <summary>
        /// Diagnostic text mirrored from the log messages for each major outcome. It is overwritten
        /// at each step, not accumulated.
        /// </summary>
        private string _statusMessage;
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value, nameof(StatusMessage)); }
        }

        /// <summary>
        /// Set in Initialize to the inverse of IsHpPlus once the printer type is known.
        /// </summary>
        private bool _showSkip;
        public bool ShowSkip
        {
            get { return _showSkip; }
            set { SetProperty(ref _showSkip, value, nameof(ShowSkip)); }
        }

        /// <summary>
        /// Raised by VerifyActivation when the printer still reports WaitingForAuthorization,
        /// meaning the portal activation has not yet taken effect.
        /// </summary>
        private bool _showNotActivated;
        public bool ShowNotActivated
        {
            get { return _showNotActivated; }
            set { SetProperty(ref _showNotActivated, value, nameof(ShowNotActivated)); }
        }

        /// <summary>
        /// Raised when a reprint or verification finds the printer no longer waiting for
        /// authorization, or when the state cannot be read during a reprint.
        /// </summary>
        private bool _showRepairingRequired;
        public bool ShowRepairingRequired
        {
            get { return _showRepairingRequired; }
            set { SetProperty(ref _showRepairingRequired, value, nameof(ShowRepairingRequired)); }
        }

        /// <summary>
        /// Content of the after-diagnostics response from PerformInternetDiagnostics. When that
        /// response is null, it holds a fixed fallback message.
        /// </summary>
        private string _iccContent;
        public string IccContent
        {
            get { return _iccContent; }
            set { SetProperty(ref _iccContent, value, nameof(IccContent)); }
        }

        /// <summary>
        /// Shown when a failed pairing reports ProviderUserNotPaired or PairingCodeInvalid.
        /// DagResponseHandler clears it.
        /// </summary>
        private bool _showDagError1;
        public bool ShowDagError1
        {
            get { return _showDagError1; }
            set { SetProperty(ref _showDagError1, value, nameof(ShowDagError1)); }
        }

        /// <summary>
        /// Shown when a failed pairing reports PairingCodeExpired. DagResponseHandler clears it
        /// together with ShowDagError1.
        /// </summary>
        private bool _showDagError2;
        public bool ShowDagError2
        {
            get { return _showDagError2; }
            set { SetProperty(ref _showDagError2, value, nameof(ShowDagError2)); }
        }

        /// <summary>
        /// Raised when diagnostics report LocalProblemTechSupport or InternetEntireDurationFailed.
        /// IccFailHandler clears it.
        /// </summary>
        private bool _showIccFail;
        public bool ShowIccFail
        {
            get { return _showIccFail; }
            set
            {
                SetProperty(ref _showIccFail, value, nameof(ShowIccFail));
            }
        }

        /// <summary>
        /// The generic printer-failure dialog. PrinterFailureHandler clears it when called with
        /// isLostConnection false, then acts on GenericErrorStates.
        /// </summary>
        private bool _showNonIccFail;
        public bool ShowNonIccFail
        {
            get { return _showNonIccFail; }
            set
            {
                SetProperty(ref _showNonIccFail, value, nameof(ShowNonIccFail));
            }
        }

        /// <summary>
        /// Raised when a printer call fails and the connection check or the diagnostics call also
        /// fails. PrinterFailureHandler clears it when isLostConnection is true.
        /// </summary>
        private bool _showLostConnectionError;
        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set { SetProperty(ref _showLostConnectionError, value, nameof(ShowLostConnectionError)); }
        }

        /// <summary>
        /// StartPairing first sets this from the EnableHiddenLinksMode developer feature. The
        /// second polling loop then forces it on after about sixty seconds of waiting. HelpHandler
        /// hides it again.
        /// </summary>
        private bool _showHelpBtn;
        public bool ShowHelpButton
        {
            get { return _showHelpBtn; }
            set { SetProperty(ref _showHelpBtn, value, nameof(ShowHelpButton)); }
        }


        /// <summary>
        /// StartPairing resets this at its start. If it is true once polling ends, StartPairing
        /// returns true at once, and HandlePairingSkip navigates on even when SkipPairing failed.
        /// </summary>
        private bool _helpBtnClicked;
        public bool HelpButtonClicked
        {
            get { return _helpBtnClicked; }
            set { SetProperty(ref _helpBtnClicked, value, nameof(HelpButtonClicked)); }
        }

        /// <summary>
        /// Set in Initialize for a DirectConnect code with IsHpPlus false while the printer waits
        /// for authorization. PairingView stays at Waiting in that case.
        /// </summary>
        private bool _pairingAlreadyInitiated;
        public bool PairingAlreadyInitiated
        {
            get { return _pairingAlreadyInitiated; }
            set { SetProperty(ref _pairingAlreadyInitiated, value, nameof(PairingAlreadyInitiated)); }
        }

        /// <summary>
        /// Passed as the Valve option to GetSupportedReports, InitiateInternalPrintJob and
        /// GetCdmSetupStatus.
        /// </summary>
        private bool _valve = true;
        /// <summary>
        /// The report type searched for in the supported-reports list. It is also named in the
        /// error message when the list lacks it.
        /// </summary>
        private InternalPrintPageType _pairCodePageType = InternalPrintPageType.PairingCode;
        #endregion

        /// <summary>
        /// Only stores the services; nothing here checks them for null. The page cannot be used
        /// until FirstTimeInit supplies the setup arguments.
        /// </summary>
        public OobePairingViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobePairing)
        {
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// Must run before Initialize or any handler. It throws ArgumentNullException for null
        /// arguments or a null OobeSetupHelper, and in those cases leaves no helper stored. On
        /// success it also hands the helper and arguments to base-class members and copies the
        /// CanCreateOwsSession permission onto the helper.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            _oobeArgs = oobeArgs;

            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;

            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Reads the printer's current pairing state once and chooses the starting view from it. If
        /// the read fails, it revokes client coordination and runs diagnostics to pick an error
        /// dialog. Any exception is logged and swallowed. WaitingForData is still cleared
        /// afterwards, so the page never stays stuck in the waiting state.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();

            // Recording Initialize here means a Retry on any generic error raised below falls into
            // the default branch of PrinterFailureHandler, which reruns this method.
            GenericErrorStates = GenericErrorState.Initialize;
            WaitingForData = true;
            PairingSucceeded = false;
            PairingView = PairingView.Waiting;

            // Read before the try block. Any failure to get the device therefore happens before
            // any state is read.
            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;

            var succeeded = false;
            try
            {
                // Clears the base-class authentication session before any printer call. The call
                // is skipped when DeviceAuthentication is null.
                DeviceAuthentication?.ClearAuthenticationSession();

                // The helper returns a nullable flag. Only a non-null answer overwrites IsHpPlus.
                var hpplusflag = await _oobeSetupHelper.IsHpPlusPrinter();
                if (hpplusflag.HasValue)
                    IsHpPlus = hpplusflag.Value;

                CloudPairingResult result = null;
                // The Skip option is offered only for printers that are not IXVEVO+. IsHpPlus
                // keeps its default of false when the helper returns null.
                ShowSkip = !IsHpPlus;
                // The first GetIotPairing read chooses the starting view. Paired goes to
                // Activated. WaitingForAuthorization goes to Holding, unless the code is
                // DirectConnect on a non-IXVEVO+ printer. NotPaired goes to Pairing.
                succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                    resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                    res => { result = res; });

                // Both a successful call and a non-null result are required. A success with a null
                // result is handled as a failure in the else branch below.
                if (succeeded && result != null)
                {
                    _logger?.LogInfo(() => $"State: {result.State}, PairingCodeAvailabilty: {result.PairingCodeAvailability}");
                    if (result != null)
                        PairingCodeAvailabilty = result.PairingCodeAvailability;
                    if (result.State == CloudPairingState.Paired)
                    {
                        PairingView = PairingView.Activated;
                        // Already paired: the page moves to Activated. _alreadyPaired also makes
                        // any later StartPairing success skip printing and the Holding view.
                        var status = "CDM device was already paired";
                        _logger?.LogInfo(() => status);
                        StatusMessage = status;
                        _alreadyPaired = true;
                    }
                    else if (result.State == CloudPairingState.WaitingForAuthorization)
                    {
                        // For a non-IXVEVO+ printer with a DirectConnect code, pairing already in
                        // progress is only flagged. PairingView stays at Waiting.
                        if (PairingCodeAvailabilty == CloudPairingCodeAvailability.DirectConnect && !IsHpPlus)
                        {
                            PairingAlreadyInitiated = true;
                        }
                        else
                        {
                            PairingView = PairingView.Holding;
                            //Tracking - Screen Display
                            await PairingScreenPeptoTracking();
                        }
                    }
                    else if (result.State == CloudPairingState.NotPaired)
                    {
                        PairingView = PairingView.Pairing;
                        //Tracking - Screen Display
                        await PairingScreenPeptoTracking();
                    }
                    else
                    {
                        // Any state other than Paired, WaitingForAuthorization or NotPaired lands
                        // here, for example Pairing. The connection check then chooses the generic
                        // dialog or the lost-connection dialog.
                        var status = $"GetIotPairing() - succeeded: {succeeded}, but State: {result.State} wasn't handled.";
                        _logger?.LogError(() => status);
                        StatusMessage = status;
                        GenericErrorStates = GenericErrorState.Initialize;
                        if (await _oobeSetupHelper.IsPrinterConnectionAvailable())
                        {
                            ShowNonIccFail = true;
                        }
                        else
                        {
                            ShowLostConnectionError = true;
                        }
                    }
                }
                else
                {
                    // Coordination is revoked before diagnostics run. The message below records
                    // that, and also whether the result was null.
                    await _oobeSetupHelper.RevokeClientCoordination();

                    var resStr = result != null ? $"State: {result.State}" : "result was NULL";
                    var status = $"Initial GetIotPairing() failed, succeeded: {succeeded}, {resStr}. ClientCoordination has been revoked.";
                    UnrecoverableErrorMsg = status;
                    _logger?.LogError(() => status);
                    StatusMessage = status;
                    StringResponseResult responseBefore = null;
                    StringResponseResult responseAfter = null;
                    NetworkDiagnosticsStatus iccStatus = NetworkDiagnosticsStatus.Initialize;
                    // The diagnostics call reports its status and its before and after responses
                    // through callbacks. A false return means the diagnostics themselves could not
                    // run, which is shown as a lost connection.
                    if (await _oobeSetupHelper.SetupUtils.PerformInternetDiagnostics(device,
                        s => { iccStatus = s; },
                        r => { responseBefore = r; },
                        r => { responseAfter = r; }))
                    {
                        IccContent = responseAfter != null ? responseAfter.Content : "Probably because GetInternetDiagnostics() failed";
                        // Only these two statuses count as an internet connectivity fault and get
                        // the dedicated dialog. Every other status gets the generic dialog, with
                        // Initialize recorded for Retry.
                        if (iccStatus == NetworkDiagnosticsStatus.LocalProblemTechSupport || iccStatus == NetworkDiagnosticsStatus.InternetEntireDurationFailed)
                        {
                            ShowIccFail = true;
                        }
                        else
                        {
                            GenericErrorStates = GenericErrorState.Initialize;
                            ShowNonIccFail = true;
                        }
                    }
                    else
                    {
                        GenericErrorStates = GenericErrorState.Initialize;
                        ShowLostConnectionError = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged. The flags set before the throw remain, and no error
                // dialog is raised for the exception itself.
                _logger?.LogException("OobePairingViewModel.Initialize()", e);
            }
            WaitingForData = false;
            _logger?.LogExit(() => $"succeeded: {succeeded}");
        }

        /// <summary>
        /// Picks a tracking screen name from PairingView and IsHpPlus. Holding maps to a hand-off
        /// name and Pairing to a pairing name, each with separate names for IsHpPlus true and
        /// false. Any other view gets no name. The tracker event is sent only when a tracker
        /// instance exists, and the DataCollector event is sent in every case.
        /// </summary>
        private async Task PairingScreenPeptoTracking()
        {
            string trackingScreen = string.Empty;
            if (PairingView == PairingView.Holding)
            {
                if (IsHpPlus)
                    trackingScreen = "SmbHpPlusHandOffToPortal";
                else
                    trackingScreen = "SmbFlexHandOffToPortal";
            }

            if (PairingView == PairingView.Pairing)
            {
                if (IsHpPlus)
                    trackingScreen = "SmbHpPlusPairing";
                else
                    trackingScreen = "SmbFlexPairing";
            }
            // The tracker is optional. The DataCollector call below is made whether or not this
            // branch runs.
            if (TrackerSingleton.Instance != null)
            {
                await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(
                            TrackerSingleton.Instance.AppFlow,
                            null,
                            trackingScreen,
                            null,
                            null,
                            null);
            }

            // DataCollection
            DataCollector.Instance.SendSimpleUiEventAction(
                action: SimpleUiAction.ScreenDisplayed,
                screenName: "OobePairing",
                activity: "HardwareSetup-v01",
                screenPath: "/",
                screenMode: trackingScreen
            );
        }

        /// <summary>
        /// Runs one full pairing attempt and returns whether the printer ended up waiting for
        /// authorization. First it requests pairing. It then polls until the state reaches Pairing
        /// or WaitingForAuthorization (about 4 seconds at most), and polls again until it reaches
        /// WaitingForAuthorization or NotPaired (about 5 minutes at most). On success it prints the
        /// code and moves to Holding. On failure it shows a pairing-error dialog or runs
        /// diagnostics. Exceptions are caught and logged.
        /// </summary>
        public async Task<bool> StartPairing()
        {
            _logger?.LogEnter();

            var resStr = string.Empty;
            var status = string.Empty;
            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;

            // The in-progress indicator stays on for the whole polling period, which can last
            // minutes. It is cleared at the end unless the HelpButtonClicked early return is
            // taken.
            PairingInProgress = true;

            /// Show/hide the Help button based on the Hidden Links Mode setting.
            if (_oobeArgs.DeveloperSettings?.IsCustomFeatureEnabled("EnableHiddenLinksMode") == true)
            {
                ShowHelpButton = true;
            }
            else
            {
                ShowHelpButton = false;
            }
            // Resets the Help flags so that a click from an earlier attempt does not short-circuit
            // this one.
            HelpButtonClicked = false;
            PairingSucceeded = false;

            // Reports the in-progress modal to data collection, using the pairing screen name that
            // matches IsHpPlus.
            DataCollector.Instance.SendSimpleUiEventAction(
                 action: SimpleUiAction.ModalWindowDisplayed,
                 screenName: "PairingInProgressModal",
                 activity: "HardwareSetup-v01",
                 screenPath: "/OobePairing/",
                 screenMode: IsHpPlus ? "SmbHpPlusPairing" : "SmbFlexPairing"
                 );
            var succeeded = false;
            try
            {
                CloudPairingResult result = null;

                // Becomes true only when the final state is NotPaired with LastResult Failed and a
                // FailureReason other than None. It decides between a pairing-error dialog and
                // diagnostics in the failure branch.
                var wasDagError = false;

                _logger?.LogInfo("Setting SetHideSkipPairingOnFrontPanel = true");
                // Hides the printer's front-panel skip option while pairing runs. A failure is
                // only logged, and pairing continues either way.
                if (!await _deviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(device, true))
                {
                    _logger.LogError("SetHideSkipPairingOnFrontPanel(true) failed.");
                }

                // Asks the printer to start pairing. If this request fails, no state is read:
                // coordination is revoked and the method goes straight to the failure branch.
                succeeded = await _deviceManager.DeviceOperationService.InitiateIotPairing(
                    device,
                    resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                    CloudPairingAction.RequestPairing);

                if (succeeded)
                {
                    // First wait: one read, then up to four more reads one second apart. Counting:
                    // retries goes 5 to 4, 3, 2, 1, then 0 breaks the loop, so there are five
                    // reads and four delays in all.
                    var retries = 5;

                    succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                        resp => { _logger?.LogInfo(() => $"{resp.Request} {resp.StatusCode}"); },
                        res => { result = res; });

                    // Keeps looping while a read fails, or while a successful read returns a state
                    // other than Pairing or WaitingForAuthorization. A successful read with a null
                    // result ends the loop.
                    while (!succeeded || (succeeded && result != null && result.State != CloudPairingState.Pairing && result.State != CloudPairingState.WaitingForAuthorization))
                    {
                        resStr = result != null ? $"State: {result.State}, FailureReason: {result.FailureReason}" : "result was NULL";
                        status = $"GetIotPairing(),  {resStr}, succeeded: {succeeded}";
                        _logger?.LogInfo(() => status);

                        if (--retries <= 0) break;
                        await Task.Delay(1000);

                        succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                            resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                            res => { result = res; });

                        if (!succeeded)
                        {
                            // A failed read ends the wait only when the printer connection is
                            // gone. While the connection is available, a failed read just uses up
                            // one retry.
                            if (!await _oobeSetupHelper.IsPrinterConnectionAvailable()) break;
                        }
                    }

                    // Second wait: up to 299 further reads one second apart, about five minutes,
                    // until the state is WaitingForAuthorization or NotPaired. It begins with a
                    // fresh read, so the result from the first loop is not reused.
                    retries = 300;

                    succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                        resp => { _logger?.LogInfo(() => $"{resp.Request} {resp.StatusCode}"); },
                        res => { result = res; });

                    while (!succeeded || (succeeded && result != null && result.State != CloudPairingState.WaitingForAuthorization && result.State != CloudPairingState.NotPaired))
                    {

                        resStr = result != null ? $"State: {result.State}, FailureReason: {result.FailureReason}" : "result was NULL";
                        status = $"GetIotPairing(),  {resStr}, succeeded: {succeeded}";
                        _logger?.LogInfo(() => status);

                        if (--retries <= 0) break;
                        await Task.Delay(1000);
                        // retries reaches 240 after the 60th delay, so the Help button appears
                        // after roughly one minute, even when the developer flag kept it hidden.
                        if (retries == 240)
                            ShowHelpButton = true;
                        succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                            resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                            res => { result = res; });

                        if (!succeeded)
                        {
                            if (!await _oobeSetupHelper.IsPrinterConnectionAvailable()) break;
                        }
                    }

                    resStr = result != null ? $"State: {result.State}, FailureReason: {result.FailureReason}" : "result was NULL";
                    status = $"Out of the while loop, GetIotPairing(),  {resStr}, succeeded: {succeeded}";
                    _logger?.LogInfo(() => status);

                    // A Help click during the wait overrides the pairing outcome. The method
                    // returns true right away and skips the steps below, including clearing
                    // PairingInProgress.
                    if (HelpButtonClicked)
                    {
                        return true;
                    }
                    // Sorts the final state. WaitingForAuthorization keeps succeeded true.
                    // NotPaired and Pairing turn it false with a stored message, and NotPaired may
                    // also mark a pairing-service error.
                    if (succeeded && result != null)
                    {
                        if (result.State != CloudPairingState.WaitingForAuthorization)
                        {
                            if (result.State == CloudPairingState.NotPaired)
                            {
                                resStr = result != null ? $"State: {result.State}, LastResult: {result.LastResult}, FailureReason: {result.FailureReason}" : "result was NULL";

                                status = $"Firmware failed during InitiateIotPairing(), possibly a curl timeout: {resStr}, succeeded: {succeeded}";

                                succeeded = false;
                                // Example: LastResult Failed with FailureReason PairingCodeExpired
                                // sets wasDagError. The failure branch then shows ShowDagError2
                                // instead of running diagnostics.
                                if (result.LastResult == CloudPairingLastResult.Failed && result.FailureReason != CloudPairingFailureReason.None)
                                {
                                    wasDagError = true;
                                }

                                UnrecoverableErrorMsg = status;
                                _logger?.LogError(() => status);
                                StatusMessage = status;
                            }
                            else if (result.State == CloudPairingState.Pairing)
                            {
                                resStr = result != null ? $"State: {result.State}" : "result was NULL";
                                status = $"GetIotPairing() calls timed-out waiting to get out of pairing: {resStr}, succeeded: {succeeded}";

                                succeeded = false;
                                UnrecoverableErrorMsg = status;
                                _logger?.LogError(() => status);
                                StatusMessage = status;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the last read failed or returned null, whether the retries
                        // ran out or the connection was lost.
                        resStr = result != null ? $"State: {result.State}" : "result was NULL";
                        status = $"GetIotPairing() calls failed while waiting for WaitingForAuthorization or NotPaired: {resStr}, succeeded: {succeeded}";

                        succeeded = false;
                        UnrecoverableErrorMsg = status;
                        _logger?.LogError(() => status);
                        StatusMessage = status;
                    }
                }
                else
                {
                    // InitiateIotPairing failed, so no state has been read. result is still null
                    // here, and the message always reports that.
                    await _oobeSetupHelper.RevokeClientCoordination();

                    resStr = result != null ? $"State: {result.State}" : "result was NULL";
                    status = $"InitiateIotPairing() failed. {resStr}";

                    succeeded = false;
                    UnrecoverableErrorMsg = status;
                    _logger?.LogError(() => status);
                    StatusMessage = status;
                }

                // Success branch: prints the code unless it is DirectConnect, checks coordination,
                // then shows the success indicator and the Holding view. It does none of this when
                // Initialize found the printer already paired.
                if (succeeded)
                {
                    // If get to here, it's because result.State == WaitingForAuthorization
                    if (!_alreadyPaired)
                    {
                        // A DirectConnect code is not printed. Any other availability fetches the
                        // supported reports and prints the pairing-code page.
                        if (result != null && result.PairingCodeAvailability != CloudPairingCodeAvailability.DirectConnect)
                        {
                            List<ReportsInfo> reportsContainer = null;
                            JsonResponseResult jsonResponse = null;

                            // The options give this call a one-minute timeout and pass
                            // throwIfTimeout true. Any exception raised here goes to the catch
                            // below, which leaves succeeded true and skips the remaining success
                            // steps.
                            var success = await _deviceManager.DeviceOperationService.GetSupportedReports(
                                device,
                                value => { jsonResponse = value; },
                                value => { reportsContainer = value; },
                                new DeviceOperationOptions { TimeoutOverride = TimeSpan.FromMinutes(1), Valve = _valve }, throwIfTimeout: true);


                            if (success)
                            {
                                if (reportsContainer != null)
                                {
                                    // Find returns the first entry whose page type matches, or
                                    // null. The result is kept for later reprints.
                                    _pairingCodeReportsInfo = reportsContainer?.Find(
                                    info => info.InternalPrintPage == _pairCodePageType);
                                    if (_pairingCodeReportsInfo != null)
                                    {
                                        await PrintPairingCode(_pairingCodeReportsInfo);
                                    }
                                    else
                                    {
                                        UnrecoverableErrorMsg = $"GetSupportedReports() did not return a list that contained {_pairCodePageType}.";
                                        _logger?.LogError(() => UnrecoverableErrorMsg);
                                        ShowPrintJobFailed = true;

                                        // When the pairing-code page is missing, the page types
                                        // the printer does offer are logged to help diagnose the
                                        // mismatch.
                                        foreach (var info in reportsContainer)
                                        {
                                            _logger?.LogInfo(() => $"{info.InternalPrintPage.ToString()}");
                                        }
                                    }
                                }
                                else
                                {
                                    UnrecoverableErrorMsg = $"GetSupportedReports() returned a null reportsContainer";
                                    _logger?.LogError(() => UnrecoverableErrorMsg);
                                    ShowPrintJobFailed = true;
                                }
                            }
                            else
                            {
                                UnrecoverableErrorMsg = $"GetSupportedReports() failed";
                                _logger?.LogError(() => UnrecoverableErrorMsg);
                                ShowPrintJobFailed = true;
                            }


                            _logger?.LogInfo(() => $"GetSupportedReports succeeded: {success}");
                        }

                        // result is non-null here, because succeeded can only still be true after
                        // the earlier check required a non-null result.
                        _logger?.LogInfo(() => $"result: {result}, PairingCodeAvailability: {result.PairingCodeAvailability}");

                        // Only checks and records the coordination state; this call does not
                        // revoke anything.
                        await RevokeAfterPairingMaybe(device, "succeeded");

                        // Setting the success flag before the view change means the Pairing-view
                        // right button will later go straight to Holding.
                        PairingSucceeded = true; // Make the success indicator visible
                        PairingView = PairingView.Holding;
                        //Tracking - Screen Display
                        await PairingScreenPeptoTracking();
                        status = "It appears the Pairing process succeeded.";
                        _logger?.LogInfo(() => status);
                        StatusMessage = status;
                    }
                }
                else
                {
                    // Failure path: restores the front-panel skip option and checks coordination.
                    // It then shows a pairing-error dialog or, if none applies, runs diagnostics.
                    _logger?.LogError("Pairing failed somewhere up above. Performing ICC.");
                    _logger?.LogInfo("Setting SetHideSkipPairingOnFrontPanel = false");
                    if (!await _deviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(device, false))
                    {
                        _logger.LogError("SetHideSkipPairingOnFrontPanel(false) failed.");
                    }
                    await RevokeAfterPairingMaybe(device, "failed");

                    var dagOutput = false;
                    // wasDagError is only set when result was non-null, so reading
                    // result.LastResult here cannot hit a null result.
                    if (wasDagError && result.LastResult == CloudPairingLastResult.Failed)
                    {
                        // ProviderUserNotPaired and PairingCodeInvalid share the first dialog, and
                        // PairingCodeExpired has the second. Any other reason is only logged and
                        // falls through to diagnostics.
                        switch (result.FailureReason)
                        {
                            case CloudPairingFailureReason.ProviderUserNotPaired:
                            case CloudPairingFailureReason.PairingCodeInvalid:
                                {
                                    dagOutput = true;
                                    ShowDagError1 = true;
                                    break;
                                }
                            case CloudPairingFailureReason.PairingCodeExpired:
                                {
                                    dagOutput = true;
                                    ShowDagError2 = true;
                                    break;
                                }
                            default:
                                {
                                    _logger?.LogError(() => $"DAG {result.LastResult} not handled.");
                                    break;
                                }
                        }
                    }
                    // Diagnostics run whenever no pairing-error dialog was shown, including after
                    // a pairing-service error with an unhandled reason.
                    if (!dagOutput)
                    {
                        StringResponseResult responseBefore = null;
                        StringResponseResult responseAfter = null;
                        NetworkDiagnosticsStatus iccStatus = NetworkDiagnosticsStatus.Initialize;
                        if (await _oobeSetupHelper.SetupUtils.PerformInternetDiagnostics(device,
                            s => { iccStatus = s; },
                            r => { responseBefore = r; },
                            r => { responseAfter = r; }))
                        {
                            IccContent = responseAfter != null ? responseAfter.Content : "Probably because GetInternetDiagnostics() failed";
                            if (iccStatus == NetworkDiagnosticsStatus.LocalProblemTechSupport || iccStatus == NetworkDiagnosticsStatus.InternetEntireDurationFailed)
                            {
                                ShowIccFail = true;
                            }
                            else
                            {
                                // Recording Pairing makes a Retry in PrinterFailureHandler rerun
                                // StartPairing.
                                GenericErrorStates = GenericErrorState.Pairing;
                                ShowNonIccFail = true;
                            }
                        }
                        else
                        {
                            GenericErrorStates = GenericErrorState.Pairing;
                            ShowLostConnectionError = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception leaves succeeded as it was when the throw happened, and that value
                // is returned.
                _logger?.LogException($"{nameof(OobePairingViewModel)}.{nameof(StartPairing)}()", e);
            }
            PairingInProgress = false;

            _logger?.LogExit(() => $"succeeded: {succeeded}");
            return succeeded;
        }

        /// <summary>
        /// Rereads the pairing state before reprinting. The code page is printed again only while
        /// the printer is waiting for authorization. A failed read or any other state asks the user
        /// to pair again. The reprint uses the report entry saved by StartPairing and passes alert
        /// true so the submitted notice appears.
        /// </summary>
        public async Task ReprintPairingCode()
        {
            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;

            CloudPairingResult result = null;

            var succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                res => { result = res; });

            if (succeeded && result != null)
            {
                if (result.State == CloudPairingState.WaitingForAuthorization)
                {
                    await PrintPairingCode(_pairingCodeReportsInfo, true);
                }
                else
                {
                    ShowRepairingRequired = true;
                }
            }
            else
            {
                ShowRepairingRequired = true;
            }
        }
        /// <summary>
        /// Starts an internal print job for the given report entry. A null entry does nothing and
        /// logs false. On success, ShowPrintJobSubmitted takes the alert value, and a failed start
        /// raises ShowPrintJobFailed. An exception is only logged and raises no dialog flag.
        /// </summary>
        private async Task PrintPairingCode(ReportsInfo reportInfo, bool alert = false)
        {
            _logger?.LogEnter(() => $"reportInfo: {reportInfo}");

            var succeeded = false;
            if (reportInfo != null)
            {
                string currentPrintJobUri = null;
                var deviceDataContract = _oobeArgs.OobeSetupHelper.CurrentDevice;
                Content state = null;
                JsonResponseResult jsonRes = null;
                try
                {
                    succeeded = await _deviceManager.DeviceOperationService.InitiateInternalPrintJob(
                        deviceDataContract,
                        reportInfo,
                        value => { currentPrintJobUri = value; },
                        s => { state = s; },
                        j => { jsonRes = j; }, new DeviceOperationOptions { Valve = _valve });

                    if (succeeded)
                    {
                        // Example: the first print after pairing passes alert false, which sets
                        // the notice to false. A reprint passes true, which shows it.
                        ShowPrintJobSubmitted = alert;
                    }
                    else
                    {
                        ShowPrintJobFailed = true;
                        _logger?.LogError("InitiateInternalPrintJob (PairingCode) failed to print the PairingCode page.");
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException("InitiateInternalPrintJob (PairingCode) raised an exception. ", e);
                }
            }

            _logger?.LogExit(() => $"succeeded: {succeeded}");
        }

        /// <summary>
        /// Reads the CDM setup status to find the client-coordination state after pairing.
        /// ClientSoftwareActive is only logged. Any other coordination, or a failed status call,
        /// stores a message naming pairingResult in UnrecoverableErrorMsg. No revoke call is made
        /// here.
        /// </summary>
        private async Task RevokeAfterPairingMaybe(SmartAppDeviceDataContract device, string pairingResult)
        {
            JsonResponseResult resp = null;
            ClientCoordination clientCoordination = ClientCoordination.ClientNone;
            var succeeded = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetCdmSetupStatus(
                device,
                jsonResp => { resp = jsonResp; },
                null,
                null,
                coord => { clientCoordination = coord; },
                null, new DeviceOperationOptions { Valve = _valve });

            _logger?.LogInfo(() => $"succeeded={succeeded}, clientCoordination: {clientCoordination}");
            // The call can succeed with a null JSON response. That case is only logged as a device
            // without CDM coordination.
            if (succeeded)
            {
                // This is a CDM device w/ CDM coordination.
                if (resp != null)
                {
                    _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}");
                    // ClientSoftwareActive is the only coordination state accepted without
                    // recording an error.
                    if (clientCoordination == ClientCoordination.ClientSoftwareActive)
                    {
                        _logger?.LogInfo(() => $"Revoking ClientCoordination after pairing {pairingResult}.");
                    }
                    else
                    {
                        UnrecoverableErrorMsg = $"Tried to RevokeCoordination after pairing {pairingResult}, but coordination was NOT ClientSoftwareActive. {clientCoordination}";
                        _logger?.LogError(() => UnrecoverableErrorMsg);
                    }
                }
                // This is a Sapphire (LEDM) device, or maybe something else.
                else
                {
                    _logger?.LogInfo("GetCdmSetupStatus() succeeded, but response was null. Assuming LEDM");
                }
            }
            else
            {
                // Something failed rather severely. Who knows what coordination session we're in now.
                _logger?.LogInfo("GetCdmSetupStatus() failed outright");
                UnrecoverableErrorMsg = "Tried to RevokeCoordination after pairing " + pairingResult + ", but GetCdmSetupStatus() failed.";
                _logger?.LogError(() => UnrecoverableErrorMsg);
            }
        }

        /// <summary>
        /// Handles the user's answer to the pairing-error dialogs. Both dialogs are hidden first.
        /// Retry starts a new pairing attempt, while Skip and Restart navigate to the page that
        /// NextSeahawkPage maps to that answer. Any other answer only hides the dialogs.
        /// </summary>
        public async Task DagResponseHandler(PageSubId resp)
        {
            ShowDagError1 = false;
            ShowDagError2 = false;

            if (resp == PageSubId.Retry)
            {
                //Start the process of pairing again
                await StartPairing();
            }
            else if (resp == PageSubId.Skip || resp == PageSubId.Restart)
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, resp), _oobeArgs);
            }
        }

        /// <summary>
        /// Only hides the dialog. No other action is taken.
        /// </summary>
        public void IccFailHandler(bool retry)
        {
            ShowIccFail = false;
        }

        /// <summary>
        /// Closes the failure dialog named by isLostConnection. On Retry it reruns the operation
        /// recorded in GenericErrorStates, queued on the UI thread and not awaited. Any other
        /// answer navigates to the page that NextSeahawkPage maps to it. GenericErrorStates is
        /// reset to None after the retry is queued.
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
                if (GenericErrorStates == GenericErrorState.CancelPairing)
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () => await CancelHandler());
                }
                else if (GenericErrorStates == GenericErrorState.SkipPairing)
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () => await HandlePairingSkip());
                }
                else if (GenericErrorStates == GenericErrorState.Pairing)
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () => await StartPairing());
                }
                else if (GenericErrorStates == GenericErrorState.VerifyActivation)
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () => await VerifyActivation());
                }
                else
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(async () => await Initialize());
                }
            }
            else
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, resp), _oobeArgs);
            }
            GenericErrorStates = GenericErrorState.None;
        }

        /// <summary>
        /// Cancels any pending pairing, marks pairing as skipped, and leaves the page. A NotPaired
        /// state skips the cancel and counts as success. A failed read still attempts the cancel.
        /// SkipPairing runs in every case and its result is ignored. With recreatePairingCode true,
        /// as from RegeneratePairingCode, the method stays on the page. A failure raises the
        /// generic dialog with CancelPairing recorded for Retry.
        /// </summary>
        public async Task<bool> CancelHandler(bool recreatePairingCode = false)
        {
            _logger?.LogEnter();

            CloudPairingResult result = null;

            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;

            var succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                    resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                    res => { result = res; });

            if (succeeded && result != null)
            {
                if (result.State != CloudPairingState.NotPaired)
                {
                    _logger?.LogInfo(() => $"Calling CancelPairing(), state: {result.State}");
                    succeeded = await CancelPairing();
                }
                else
                {
                    _logger?.LogInfo(() => $"CancelPairing() not called, state: {result.State}");
                }
            }
            else
            {
                _logger?.LogInfo("GetIotPairing() failed, but calling CancelPairing(), anyway");
                succeeded = await CancelPairing();
            }
            // Runs whatever the cancel outcome was. Its return value does not affect succeeded.
            await _oobeSetupHelper.SkipPairing();
            if (succeeded)
            {
                if (!recreatePairingCode)
                {
                    _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.Skip), _oobeArgs);
                }
            }
            else
            {
                GenericErrorStates = GenericErrorState.CancelPairing;
                ShowNonIccFail = true;
            }

            _logger?.LogExit(() => $"succeeded: {succeeded}");
            return succeeded;
        }

        /// <summary>
        /// Opens the activation portal and reports the click. It then switches to Verify, so the
        /// next right-button press checks whether activation happened.
        /// </summary>
        public void LaunchPortal()
        {
            //Launch SMBPortal
            LaunchAdminPortal();


            DataCollector.Instance.SendSimpleUiEventAction(action: SimpleUiAction.ControlButtonClicked,
                                                           screenName: ThisPageId.ToString(),
                                                           activity: "HardwareSetup-v01",
                                                           screenPath: "/",
                                                           screenMode: IsHpPlus ? "SmbHpPlusHandOffToPortal" : "SmbFlexHandOffToPortal",
                                                           controlName: "OpenHpSmartAdmin");
            PairingView = PairingView.Verify;
        }

        /// <summary>
        /// Builds the portal URL from the per-server conventions plus a path chosen by IsHpPlus,
        /// and opens it with a new launcher instance on each call.
        /// </summary>
        private void LaunchAdminPortal()
        {
            // launch portal
            var portalUrl = CommonConventionsPerServer.Singleton.SMB_PORTAL_URL;
            // The path is appended directly to the configured base URL, so the base must end with
            // a separator: activate for IXVEVO+, connect otherwise.
            portalUrl += IsHpPlus ? "activate" : "connect";
            _logger?.LogInfo(() => $"About to launch SMB portal @ {portalUrl}");
            IHPLauncher launcher = new HPLauncher();
            launcher.Launch(portalUrl);
        }

        /// <summary>
        /// async void: exceptions from the awaited calls are not returned to the caller. Dispatches
        /// on PairingView. AlreadyPaired navigates on, Unknown dismisses the unrecoverable error,
        /// and Icc opens a support page. Pairing starts or resumes pairing, Holding opens the
        /// portal, and Verify checks activation.
        /// </summary>
        public async void RightButtonHandler()
        {
            _logger?.LogEnter();
            if (PairingView == PairingView.AlreadyPaired)
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.AlreadyPaired), _oobeArgs);
            }
            else if (PairingView == PairingView.Unknown)
            {
                if (ShowUnrecoverableError)
                {
                    ShowUnrecoverableError = false;
                }
            }
            else if (PairingView == PairingView.Icc)
            {
                IHPLauncher launcher = new HPLauncher();
                launcher.Launch("http://www.printer-vendor.example/support");
            }
            else if (PairingView == PairingView.Pairing)
            {
                //Tracking - Button Clicked | GetPairingCode
                if (TrackerSingleton.Instance != null)
                {
                    await TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(
                                TrackerSingleton.Instance.AppFlow,
                                null,
                                ThisPageId.ToString(),
                                null,
                                GetpairingModeForPepto(),
                                TrackerSingleton.Instance.LocalContext,
                                null);
                }

                DataCollector.Instance.SendSimpleUiEventAction(action: SimpleUiAction.ControlButtonClicked,
                                                           screenName: ThisPageId.ToString(),
                                                           activity: "HardwareSetup-v01",
                                                           screenPath: "/",
                                                           screenMode: IsHpPlus ? "SmbHpPlusPairing" : "SmbFlexPairing",
                                                           controlName: "GetPairingCode",
                                                           controlDetail: "PrinterType=" + GetpairingModeForPepto());

                if (PairingSucceeded)
                {
                    PairingView = PairingView.Holding;
                    //Tracking - Screen Display
                    await PairingScreenPeptoTracking();
                }
                else if (ShowUnrecoverableError)
                {
                    ShowUnrecoverableError = false;
                }
                else
                {
                    await StartPairing();
                }
            }
            else if (PairingView == PairingView.Holding)
            {
                //Launch SMB Portal
                LaunchPortal();
            }
            else if (PairingView == PairingView.Verify)
            {
                await VerifyActivation();
            }
            // Views with no branch, such as Waiting or Activated, leave the state unchanged and
            // only log.
            _logger?.LogInfo(() => $"PairingView: {PairingView}");
            _logger.LogExit();
        }

        /// <summary>
        /// Maps IsHpPlus and code availability to one of four tracking mode names. Example:
        /// IsHpPlus false with availability Printed gives SmbFlexPairingCodePrint, and IsHpPlus
        /// true with DirectConnect gives SmbE2EPairingCodeGenerate. Any availability other than
        /// DirectConnect gets the print variant.
        /// </summary>
        private string GetpairingModeForPepto()
        {
            string pairingMode = string.Empty;
            if (IsHpPlus)
            {
                // E2E 
                pairingMode = "SmbE2EPairingCodePrint";
                if (PairingCodeAvailabilty == CloudPairingCodeAvailability.DirectConnect)
                    pairingMode = "SmbE2EPairingCodeGenerate";
            }
            else
            {
                // Flex
                pairingMode = "SmbFlexPairingCodePrint";
                if (PairingCodeAvailabilty == CloudPairingCodeAvailability.DirectConnect)
                    pairingMode = "SmbFlexPairingCodeGenerate";
            }
            return pairingMode;
        }

        /// <summary>
        /// async void. Only the Icc and Verify views react. Icc navigates to the page that
        /// NextSeahawkPage maps to PageSubId.Icc.
        /// </summary>
        public async void MiddleButtonHandler()
        {
            if (PairingView == PairingView.Icc)
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.Icc), _oobeArgs);
            }
            else if (PairingView == PairingView.Verify)
            {
                // For an IXVEVO+ printer, reprint happens only when the code was printed.
                // Otherwise the middle button opens the skip modal.
                if (IsHpPlus)
                {
                    if (PairingCodeAvailabilty == CloudPairingCodeAvailability.Printed)
                    {
                        await PrintPairingCode(_pairingCodeReportsInfo, true);
                    }
                }
                else
                {
                    ShowPairingSkipModal = true;
                }
            }
        }

        /// <summary>
        /// async void. In Pairing it opens the skip modal, and in Holding it tracks the click and
        /// opens the holding skip modal. In Verify it acts only when IsHpPlus is false, and in Icc
        /// it returns to the Pairing view.
        /// </summary>
        public async void LeftButtonHandler()
        {
            if (PairingView == PairingView.Pairing)
            {
                ShowPairingSkipModal = true;
            }
            else if (PairingView == PairingView.Holding)
            {
                DataCollector.Instance.SendSimpleUiEventAction(action: SimpleUiAction.ControlButtonClicked,
                                                          screenName: ThisPageId.ToString(),
                                                          activity: "HardwareSetup-v01",
                                                          screenPath: "/",
                                                          screenMode: IsHpPlus ? "SmbHpPlusHandOffToPortal" : "SmbFlexHandOffToPortal",
                                                          controlName: "SkipPairing");

                ShowHoldingSkipModal = true;
            }
            else if (PairingView == PairingView.Verify)
            {
                // For a printer that is not IXVEVO+, the left button reprints a printed code and
                // otherwise offers Skip.
                if (!IsHpPlus)
                {
                    if (PairingCodeAvailabilty == CloudPairingCodeAvailability.Printed)
                    {
                        await PrintPairingCode(_pairingCodeReportsInfo, true);
                    }
                    else
                    {
                        ShowHoldingSkipModal = true;
                    }
                }
            }
            else if (PairingView == PairingView.Icc)
            {
                //Go back, pairing view was not started yet
                PairingView = PairingView.Pairing;
            }
        }

        /// <summary>
        /// Restores the front-panel skip option first; a failure is only logged. It then hands off
        /// to the base-class CancelConfirmedHandler. async void, so callers cannot await the
        /// restore.
        /// </summary>
        public async void HandleExitSetup()
        {
            _logger?.LogEnter();

            _logger?.LogInfo("Setting SetHideSkipPairingOnFrontPanel = false");
            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;
            var succeeded = await _deviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(device, false);

            if (!succeeded)
            {
                _logger.LogError("SetHideSkipPairingOnFrontPanel(false) failed.");
            }

            CancelConfirmedHandler();

            _logger.LogExit(() => $"succeeded: {succeeded}");
        }

        /// <summary>
        /// Marks pairing as skipped on the printer and reports the click. It moves on when the skip
        /// succeeded or Help was clicked. Otherwise it raises the generic dialog with SkipPairing
        /// recorded, so that Retry reruns this method. Only OperationCanceledException is caught,
        /// and a connection check then chooses between the two error dialogs.
        /// </summary>
        public async Task HandlePairingSkip()
        {
            try
            {
                _logger?.LogEnter("Skipping IoT Pairing");
                var succeeded = await _oobeArgs.OobeSetupHelper.SkipPairing();
                //Tracking - Button Clicked | SkipPairing
                if (TrackerSingleton.Instance != null)
                {
                    await TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(
                                TrackerSingleton.Instance.AppFlow,
                                null,
                                ThisPageId.ToString(),
                                null,
                                "SmbFlexSkipPairing",
                                TrackerSingleton.Instance.LocalContext,
                                null);
                }

                DataCollector.Instance.SendSimpleUiEventAction(action: SimpleUiAction.ControlButtonClicked,
                                                               screenName: ThisPageId.ToString(),
                                                               activity: "HardwareSetup-v01",
                                                               screenPath: "/",
                                                               screenMode: IsHpPlus ? "SmbHpPlusPairing" : "SmbFlexPairing",
                                                               controlName: "SkipPairing",
                                                               controlDetail: "PrinterType=" + GetpairingModeForPepto());

                if (succeeded || HelpButtonClicked)
                {
                    _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.Skip), _oobeArgs);
                }
                else
                {
                    ShowNonIccFail = true;
                    GenericErrorStates = GenericErrorState.SkipPairing;
                }
                _logger?.LogExit(() => $"Skipping IoT Pairing - succeeded: {succeeded}");
            }
            catch (OperationCanceledException e)
            {
                _logger?.LogException(nameof(HandlePairingSkip), e);
                if (await _oobeSetupHelper.IsPrinterConnectionAvailable())
                {
                    ShowNonIccFail = true;
                }
                else
                {
                    ShowLostConnectionError = true;
                }
            }
        }

        /// <summary>
        /// Cancels the current pairing without leaving the page, then starts a fresh attempt only
        /// if the cancel succeeded. WaitingForData covers just the cancel step, because
        /// StartPairing shows its own progress.
        /// </summary>
        public async Task<bool> RegeneratePairingCode()
        {
            _logger?.LogEnter();

            WaitingForData = true;
            var succeeded = await CancelHandler(true);
            WaitingForData = false;
            if (succeeded)
            {
                succeeded = await StartPairing();
            }

            return succeeded;
        }

        /// <summary>
        /// Sends a cancellation request and waits until the state reads NotPaired. A device without
        /// the CDM firmware-update service then gets the front-panel skip option restored. In that
        /// case the result of the restore becomes the return value and replaces the outcome of the
        /// cancellation.
        /// </summary>
        private async Task<bool> CancelPairing()
        {
            _logger?.LogEnter();

            CloudPairingResult result = null;

            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;

            var succeeded = await _deviceManager.DeviceOperationService.InitiateIotPairing(device,
                    resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                    CloudPairingAction.RequestCancellation);

            if (succeeded)
            {
                succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                    resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                    res => { result = res; });

                // The wait has no retry limit, so it ends only when a read succeeds and the state
                // is NotPaired, the result is null, or a read fails with the printer connection
                // gone. For an IXVEVO+ printer, any successful read ends it. Read failures keep
                // it looping while the printer connection is still available.
                while (!succeeded || (succeeded && result != null && result.State != CloudPairingState.NotPaired && !IsHpPlus))
                {
                    var resStr = result != null ? $"State: {result.State}, FailureReason: {result.FailureReason}" : "result was NULL";
                    var status = $"GetIotPairing() - waiting for state to transition to NotPaired. {resStr}, succeeded: {succeeded} and IsHPPlus: {IsHpPlus}";
                    _logger?.LogInfo(() => status);

                    await Task.Delay(1000);

                    succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                        resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                        res => { result = res; });

                    if (!succeeded)
                    {
                        if (!await _oobeSetupHelper.IsPrinterConnectionAvailable()) break;
                    }
                }
            }
            else
            {
                // No state has been read when the request fails, so result is always null and the
                // message says so.
                var resStr = result != null ? $"FailureReason: {result.FailureReason}" : "result was NULL";
                _logger.LogError(() => "InitiateIotPairing(Cancelling) failed. " + resStr);
            }

            // Only devices without the CDM firmware-update service get the front-panel restore and
            // the exit log here.
            if (!device.IsCdmFirmwareUpdateServiceSupported)
            {
                _logger?.LogInfo("Setting SetHideSkipPairingOnFrontPanel to false");
                succeeded = await _deviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(device, false);

                if (!succeeded)
                {
                    _logger.LogError("SetHideSkipPairingOnFrontPanel(false) failed.");
                }
                _logger.LogExit(() => $"succeeded: {succeeded}");
            }

            return succeeded;
        }

        /// <summary>
        /// Checks whether portal activation completed and returns activated, not whether the read
        /// succeeded. Paired revokes coordination, restores the front-panel skip option and shows
        /// Activated. NotPaired asks for re-pairing, WaitingForAuthorization reports not yet
        /// activated, and other states change nothing. A failed read runs diagnostics.
        /// </summary>
        private async Task<bool> VerifyActivation()
        {
            _logger?.LogEnter();

            var succeeded = false;
            var activated = false;
            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;
            CloudPairingResult result = null;

            succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                res => { result = res; });

            if (succeeded && result != null)
            {
                if (result.State == CloudPairingState.Paired)
                {
                    // Coordination is revoked before the front-panel update. A failure of that
                    // update is only logged and does not change activated.
                    await _oobeSetupHelper.RevokeClientCoordination();

                    activated = true;
                    _logger?.LogInfo("Setting SetHideSkipPairingOnFrontPanel = false");
                    succeeded = await _deviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(device, false);

                    if (!succeeded)
                    {
                        _logger.LogError("SetHideSkipPairingOnFrontPanel(false) failed.");
                    }

                    PairingView = PairingView.Activated;
                }
                else if (result.State == CloudPairingState.NotPaired)
                {
                    ShowRepairingRequired = true;

                    var resStr = result != null ? $"State: {result.State}" : "result was NULL";
                    var status = "Pairing code appears to have expired. " + resStr;

                    UnrecoverableErrorMsg = status;
                    _logger?.LogError(() => status);
                }
                else if (result.State == CloudPairingState.WaitingForAuthorization)
                {
                    ShowNotActivated = true;
                }
            }
            else
            {
                var resStr = result != null ? $"State: {result.State}" : "result was NULL";
                var status = "GetIotPairing() failed. " + resStr;

                UnrecoverableErrorMsg = status;
                _logger?.LogError(() => status);
                StringResponseResult responseBefore = null;
                StringResponseResult responseAfter = null;
                NetworkDiagnosticsStatus iccStatus = NetworkDiagnosticsStatus.Initialize;
                if (await _oobeSetupHelper.SetupUtils.PerformInternetDiagnostics(device,
                    s => { iccStatus = s; },
                    r => { responseBefore = r; },
                    r => { responseAfter = r; }))
                {
                    IccContent = responseAfter != null ? responseAfter.Content : "Probably because GetInternetDiagnostics() failed";
                    if (iccStatus == NetworkDiagnosticsStatus.LocalProblemTechSupport || iccStatus == NetworkDiagnosticsStatus.InternetEntireDurationFailed)
                    {
                        ShowIccFail = true;
                    }
                    else
                    {
                        // Recording VerifyActivation makes a Retry in PrinterFailureHandler rerun
                        // this check instead of Initialize.
                        GenericErrorStates = GenericErrorState.VerifyActivation;
                        ShowNonIccFail = true;
                    }
                }
                else
                {
                    GenericErrorStates = GenericErrorState.VerifyActivation;
                    ShowNonIccFail = true;
                }
            }

            _logger?.LogExit(() => $"succeeded: {succeeded}, activated: {activated}");

            return activated;
        }

        /// <summary>
        /// Navigates straight to the network summary page instead of asking NextSeahawkPage for the
        /// next page.
        /// </summary>
        public void NetworkSettingsHandler()
        {
            _logger?.LogEnter();
            _oobeSetupHelper.GoToPage(PageId.OobeNetworkSummary, _oobeArgs);
            _logger?.LogExit();
        }

        /// <summary>
        /// Called when Help button has been clicked.
        /// Cancels any pending pairing on the printer.
        /// </summary>
        public async Task HelpHandler()
        {
            // Follows the same state check as CancelHandler: cancel unless already NotPaired, and
            // still cancel when the read fails. It does not call SkipPairing or navigate, and the
            // outcome is only logged.
            _logger?.LogEnter();

            /// Disable Help button and reset PairingInProgress
            ShowHelpButton = false;
            // Clears the in-progress indicator right away, without waiting for StartPairing to
            // finish.
            PairingInProgress = false;

            CloudPairingResult result = null;

            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;

            var succeeded = await _deviceManager.DeviceOperationService.GetIotPairing(device,
                    resp => { _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}"); },
                    res => { result = res; });

            if (succeeded && result != null)
            {
                if (result.State != CloudPairingState.NotPaired)
                {
                    _logger?.LogInfo(() => $"Calling CancelPairing(), state: {result.State}");
                    succeeded = await CancelPairing();
                }
                else
                {
                    _logger?.LogInfo(() => $"CancelPairing() not called, state: {result.State}");
                }
            }
            else
            {
                _logger?.LogInfo("GetIotPairing() failed, but calling CancelPairing(), anyway");
                succeeded = await CancelPairing();
            }
            _logger?.LogExit(() => $"succeeded: {succeeded}");
        }

        /// <summary>
        /// Restores the front-panel skip option when leaving the page. It returns true whatever the
        /// restore's result, which is only logged.
        /// </summary>
        public async Task<bool> Cleanup()
        {
            var device = _oobeArgs.OobeSetupHelper.CurrentDevice;
            _logger?.LogInfo("Setting SetHideSkipPairingOnFrontPanel = false");
            if (!await _deviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(device, false))
            {
                _logger.LogError("SetHideSkipPairingOnFrontPanel(false) failed.");
            }
            else
            {
                _logger.LogError("SetHideSkipPairingOnFrontPanel(true) success.");
            }
            return true;
        }
    }
}
