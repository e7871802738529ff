/*
 * Drives a printer head-cleaning session as two nested state machines that share the CurrentState
 * property inherited from MaintenanceBaseHelper. Run first turns the device's internal-print
 * capabilities into an ordered list of cleaning pages. It then polls every 100 ms, checking device
 * status, printing each level through RunOneLevelPage, printing a verification page and prompting
 * before the next level. RunOneLevelPage runs its own loop on the same CurrentState to check
 * idleness, start one internal print job, monitor it and react to errors, and returns true only on
 * reaching Done. States that show a dialog leave CurrentState unchanged, so they repeat until
 * another caller or the base class's status callback sets a new state.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    /// <summary>
    /// Cleaning workflow built on the shared state, status queries and print-job helpers of
    /// MaintenanceBaseHelper; Run is the entry point, and RunOneLevelPage is also public for
    /// printing a single page.
    /// </summary>
    public class CleaningHelper: MaintenanceBaseHelper, IMaintenanceHelper
    {
        /// <summary>
        /// View model that every dialog call goes to; it also supplies the maintenance type and
        /// whether pen cleaning is supported.
        /// </summary>
        private readonly IProductMaintenanceViewModel _pmVm;

        /// <summary>
        /// Set only when the view model reports pen cleaning support and the device lists
        /// CleaningVerificationPage; it is the first choice of verification page.
        /// </summary>
        private bool _cleaningVerificationPageSupported;
        /// <summary>
        /// Second-choice verification page (PenDiagnoticPage), read from the capability list
        /// whether or not pen cleaning is supported.
        /// </summary>
        private bool _printQualityPageSupported;
        /// <summary>
        /// Last-choice verification page (Demo); if all three flags are false, verification counts
        /// as passed without printing.
        /// </summary>
        private bool _diagnosticsPageSupported;

        /// <summary>
        /// Raw capability list from the device, filled by GetDeviceCleaningInfo; null if the query
        /// returned nothing.
        /// </summary>
        System.Collections.Generic.List<InternalPrintPageType> _internalPrintCapabliltiesList;

        /// <summary>
        /// Pages still to print, consumed from the front: CleaningLevelSelect always comes first,
        /// then PenCleaningLevel1 and PenCleaningLevel2 when supported. Example: with both pen
        /// levels, the list goes [Select, L1, L2] -&gt; [L1, L2] -&gt; [L2] -&gt; [].
        /// </summary>
        readonly System.Collections.Generic.List<InternalPrintPageType> _cleaningPagesList =
            new System.Collections.Generic.List<InternalPrintPageType>();

        /// <summary>
        /// Separate reference to the print service, because the base class keeps its own copy
        /// private; it is used here for the device error-condition check.
        /// </summary>
        private readonly IInternalPrintService _intPrintServiceProvider;

        public CleaningHelper(IProductMaintenanceViewModel pmVm,
            IResourceInstance resourceInstance,
            IDeviceManager deviceManager,
            IInternalPrintService intPrintServiceProvider,
            IDeviceStatus status,
            ILogHelper logger = null) : base(resourceInstance, deviceManager, intPrintServiceProvider, status, logger)
        {
            if (pmVm == null)
            {
                throw new ArgumentNullException(nameof(pmVm));
            }
            _pmVm = pmVm;

            if (intPrintServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(intPrintServiceProvider));
            }
            _intPrintServiceProvider = intPrintServiceProvider;

            // Starts from "no error known"; GetDeviceStatus resets both values the same way before
            // every query.
            CurrentError = StatusType.UnknownCondition;
            CurrentStatus = StatusType.UnknownCondition;
        }

        public async Task Run()
        {
            // Holds the level most recently printed, which is what the next-level dialog is given.
            InternalPrintPageType currentCleaningLevel = InternalPrintPageType.Unknown;

            PreviousState = MaintenanceState.Unknown;
            CurrentState = MaintenanceState.CheckDeviceStatus;

            // Builds _cleaningPagesList; if the device is missing CleaningLevelSelect or returns
            // no capabilities, the loop never runs and Run returns at once.
            bool running = await GetDeviceCleaningInfo();
            MaintenanceState prevLoopState = MaintenanceState.Unknown;

            while (running)
            {
                // The 100 ms pause is the polling period, and it lets the status callback and
                // dialog handlers change CurrentState between passes.
                await Task.Delay(100);
                if (CurrentState != prevLoopState)
                {
                    Logger?.LogInfo(LogLevel.LogVerbose, $"Run State Transition: {prevLoopState} -> {CurrentState}");
                    prevLoopState = CurrentState;
                }

                switch (CurrentState)
                {
                    case MaintenanceState.CheckDeviceStatus:
                        // Clears any error dialog left from an earlier pass before the status is
                        // queried again.
                        await _pmVm.HideErrorDialog(true);

                        // determine if FW ready
                        await GetDeviceStatus();
                        // UnknownCondition here means the query found no error, since
                        // GetDeviceStatus only overwrites CurrentError when the device reports
                        // one. A failed query sets InitializationFailed, which falls to the
                        // default branch.
                        switch (CurrentError)
                        {
                            case StatusType.PowerCyclingEngine:
                            case StatusType.PowerSaveSleepMode:
                                CurrentState = MaintenanceState.FrontPanelPrompt;
                                break;

                            case StatusType.UnknownCondition:
                                CurrentState = MaintenanceState.InitiateCleanningLevel;
                                break;

                            default:
                                CurrentState = MaintenanceState.DisplayStatusError;
                                break;
                        }
                        break;

                    case MaintenanceState.DisplayStatusError:
                        // Shown on every pass while the state stays DisplayStatusError; only an
                        // outside change to CurrentState leaves this state.
                        await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit, CurrentJobUri);
                        break;

                    case MaintenanceState.UserCancel:
                        CurrentState = MaintenanceState.ExitCleaning;
                        break;

                    case MaintenanceState.FrontPanelPrompt:
                        // Sleep or engine power-cycle needs action at the printer; like the error
                        // dialog, this repeats until CurrentState is changed from outside.
                        await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("Cleaning_FrontPanelPrompt"), ButtonType.Close, CurrentJobUri);
                        break;

                    case MaintenanceState.InitiateCleanningLevel:
                        // print initial cleaning job for given level
                        currentCleaningLevel = _cleaningPagesList[0];

                        await _pmVm.HideCleanLevelDialog(false);
                        // RunOneLevelPage drives CurrentState through its own states and leaves it
                        // at Done or Exit, so the assignments below must overwrite it before the
                        // next pass of this loop.
                        if (await RunOneLevelPage(_cleaningPagesList[0]))
                        {
                            // The page is removed only after it printed successfully; a failure
                            // ends Run with the page still queued.
                            _cleaningPagesList.RemoveAt(0);
                            // Laser cleaning prints one page and skips verification and further
                            // levels.
                            if (_pmVm.CurrentMaintenanceType == MaintenanceType.LaserCleaning)
                            {
                                CurrentState = MaintenanceState.DoneCleaning;
                            }
                            else
                            {
                                CurrentState = MaintenanceState.InitiateCleanningLevelVerification;
                            }
                        }
                        else
                        {
                            running = false;
                        }
                        break;

                    case MaintenanceState.InitiateCleanningLevelVerification:
                        // print level verification job
                        bool verifySuccess = true;
                        // Mark as success if page not supported. 
                        if (_cleaningVerificationPageSupported)
                        {
                            verifySuccess = await RunOneLevelPage(InternalPrintPageType.CleaningVerificationPage);
                        }
                        else if (_printQualityPageSupported)
                        {
                            verifySuccess = await RunOneLevelPage(InternalPrintPageType.PenDiagnoticPage);
                        }
                        else if (_diagnosticsPageSupported)
                        {
                            verifySuccess = await RunOneLevelPage(InternalPrintPageType.Demo);
                        }

                        // Example: with [Select, L1] queued and no verification page supported,
                        // Select prints, verifySuccess stays true, one page remains, so the next
                        // state is PromptForNextCleaningLevel.
                        if (!verifySuccess)
                        {
                            running = false;
                        }
                        else if (_cleaningPagesList.Count > 0)
                        {
                            CurrentState = MaintenanceState.PromptForNextCleaningLevel;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.DoneCleaning;
                            await _pmVm.HideCleanLevelDialog(false);
                        }
                        break;

                    case MaintenanceState.PromptForNextCleaningLevel:
                        //Hides previous cleaning information dialog
                        await _pmVm.HideInformationDialog(true);
                        // Displays next cleaning procedure confirmation dialoge
                        await _pmVm.DisplayCleanLevelDialog(currentCleaningLevel);

                        // With the 100 ms loop delay, each pass in this state takes about 350 ms
                        // (100 + MonitorDelayMsecs 250).
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.DoneCleaning:
                        // hide clean dialogs
                        await _pmVm.HideCleanLevelDialog(false);
                        // Repeats every pass until CurrentState is changed from outside, usually
                        // to ExitCleaning.
                        await _pmVm.DisplayInformationDialog(false, CurrentJobUri, false);

                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.ExitCleaning:
                        // close all dialogs
                        await _pmVm.HideErrorDialog(true);
                        // All three dialog kinds are closed before the loop ends, so none stays on
                        // screen after Run returns.
                        await _pmVm.HideCleanLevelDialog(true);
                        await _pmVm.HideInformationDialog(true);

                        running = false;
                        break; 

                    #region internalStateMachineNotImplementedHere
                    // The states in this region belong to RunOneLevelPage; if CurrentState holds
                    // one of them here, Run idles until it is changed.
                    case MaintenanceState.StartCleaning: //Internal state machine state not used here
                        break;

                    case MaintenanceState.StartMonitorPrintPage: //Internal state machine state not used here
                        break;

                    case MaintenanceState.PrintingPenCleanigPage: //Internal state machine state not used here
                        break;

                    case MaintenanceState.FrontPanelInterventionNeeded: //Internal state machine state not used here
                        break;
                        #endregion
                }
            }
        }

        /// <summary>
        /// Prints one internal page and follows it to completion with a polling state machine on
        /// the shared CurrentState. It returns true only when the Done state is reached; every path
        /// through Exit, including cancel and device errors, returns false. Run calls it once per
        /// cleaning level and once per verification page.
        /// </summary>
        public async Task<bool> RunOneLevelPage(InternalPrintPageType internalPrintPage)
        {
            bool succeeded = false;
            bool running = true;

            PreviousState = MaintenanceState.Unknown;

            // For laser cleaning, Run's CheckDeviceStatus pass just before this is the only device
            // check.
            if (_pmVm.CurrentMaintenanceType == MaintenanceType.LaserCleaning)
            {
                CurrentState = MaintenanceState.StartCleaning; // bypasse device evaluation, the check was done on previous step
            }
            else
            {
                CurrentState = MaintenanceState.CheckDeviceState;
            }
            MaintenanceState prevLoopState = MaintenanceState.Unknown;

            while (running)
            {
                await Task.Delay(100);
                if (CurrentState != prevLoopState)
                {
                    Logger?.LogInfo(LogLevel.LogVerbose,
                        $"RunOneLevelPage State Transition: {prevLoopState} -> {CurrentState}");
                    prevLoopState = CurrentState;
                }

                switch (CurrentState)
                {
                    case MaintenanceState.CheckDeviceState:
                        bool isIdle = false;
                        // IsDeviceIdle returns whether the query worked and reports idleness
                        // through the callback. A failed query goes straight to StartCleaning,
                        // while a working query that finds the device busy depends on the page
                        // type.
                        if (await IsDeviceIdle(value => { isIdle = value; }))
                        {
                            if (isIdle)
                            {
                                CurrentState = MaintenanceState.StartCleaning;
                            }
                            else if (internalPrintPage == InternalPrintPageType.CleaningLevelSelect ||
                                     internalPrintPage == InternalPrintPageType.PenCleaningLevel1 ||
                                     internalPrintPage == InternalPrintPageType.PenCleaningLevel2 ||
                                     internalPrintPage == InternalPrintPageType.PenCleaningLevel3)
                            {
                                CurrentState = MaintenanceState.PrinterBusy;
                            }
                            else
                            {
                                CurrentState = MaintenanceState.StartMonitorJob;
                            }
                        }
                        else
                        {
                            CurrentState = MaintenanceState.StartCleaning;
                        }
                        break;

                    case MaintenanceState.PrinterBusy:
                        // Repeats every pass; only an outside change to CurrentState leaves
                        // PrinterBusy.
                        await _pmVm.DisplayErrorDialog(ResourceInstance.GetString("PrinterBusyTitle"),
                            ResourceInstance.GetString("PrinterBusyBody"),
                            ButtonType.Exit, CurrentJobUri);
                        break;

                    case MaintenanceState.StartCleaning:
                        try
                        {
                            // On success the base class stores the new job's URI in CurrentJobUri,
                            // which monitoring and cancel use next.
                            if (await StartInternalPrintJob(internalPrintPage))
                            {
                                CurrentState = MaintenanceState.StartMonitorJob;
                            }
                            else
                            {
                                // A verification page that fails to start goes to Exit rather than
                                // the error path, so no error dialog is shown, but the method
                                // still returns false.
                                if (internalPrintPage == InternalPrintPageType.CleaningVerificationPage)
                                {
                                    CurrentState = MaintenanceState.Exit; // ignore verify page failures
                                }
                                else
                                {
                                    CurrentState = MaintenanceState.FailGetDeviceStatus;
                                }
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // The state is left at StartCleaning, so the next pass tries to start
                            // the job again.
                            Logger?.LogException("", ex);
                        }
                        break;

                    case MaintenanceState.StartMonitorJob:
                        // The state is set before monitoring begins because the status callback
                        // only acts while the state is WaitingOnJobDone. A callback that came in
                        // first would otherwise be ignored and unsubscribed.
                        CurrentState = MaintenanceState.WaitingOnJobDone;
                        // Polls every 2 seconds for up to 5 * 60 * 1000 = 300,000, five minutes in
                        // milliseconds, waiting for the printing-to-idle transition.
                        BeginMonitorDeviceStatus(StatusTransition.FromPrintingToIdle, TimeSpan.FromSeconds(2), 5 * 60 * 1000);
                        break;

                    case MaintenanceState.WaitingOnJobDone:
                        // The third argument is true for the report-style pages (Demo,
                        // verification, diagnostic) and false for cleaning levels. The dialog is
                        // refreshed on every pass until the callback moves the state on.
                        if (internalPrintPage == InternalPrintPageType.Demo ||
                            internalPrintPage == InternalPrintPageType.CleaningVerificationPage ||
                            internalPrintPage == InternalPrintPageType.PenDiagnoticPage)
                        {
                            await _pmVm.DisplayInformationDialog(true, CurrentJobUri, true);
                        }
                        else
                        {
                            await _pmVm.DisplayInformationDialog(true, CurrentJobUri, false);
                        }
                        break;

                    case MaintenanceState.UserCancel:
                        // Cancels the device job only if one was started; clearing the URI stops
                        // later dialogs from referring to it.
                        if (CurrentJobUri != null)
                        {
                            try
                            {
                                await DeviceManager.DeviceOperationService.CancelPrintJob(DeviceManager.SelectedItem, CurrentJobUri);
                            }
                            catch (OperationCanceledException ex)
                            {
                                Logger?.LogException("", ex);
                            }
                            CurrentJobUri = null;
                        }
                        CurrentState = MaintenanceState.Exit;
                        break;

                    case MaintenanceState.FailDisplayError:
                        await _pmVm.HideInformationDialog(false);

                        bool idle = false;
                        // Shows the busy dialog only when the idle query worked and found the
                        // device busy; a failed query falls back to the generic status error.
                        if (await IsDeviceIdle(value => { idle = value; }) && !idle)
                        {
                            await _pmVm.DisplayErrorDialog(ResourceInstance.GetString("PrinterBusyTitle"), ResourceInstance.GetString("PrinterBusyBody"),
                            ButtonType.Exit, CurrentJobUri);
                        }
                        else
                        {
                            await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit, CurrentJobUri);
                        }

                        break;

                    case MaintenanceState.WaitingOnJobDisplayError:
                        // Power states set by the monitor go to the front-panel prompt. The next
                        // check re-queries the status, which resets CurrentError and refreshes
                        // Status for the dialog.
                        if (CurrentError == StatusType.PowerCyclingEngine || CurrentError == StatusType.PowerSaveSleepMode)
                        {
                            CurrentState = MaintenanceState.FrontPanelInterventionNeeded;
                        }
                        else if (!await GetDeviceStatus())
                        {
                            // A failed re-query is treated as the printer being offline rather
                            // than as the monitored error.
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else
                        {
                            // hide cleaning info dialog
                            await _pmVm.HideInformationDialog(false);

                            // display error dialog
                            await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("FixAndTryAgain"),
                                ButtonType.Back, CurrentJobUri);
                        }
                        break;

                    case MaintenanceState.FrontPanelInterventionNeeded:
                        // hide information dialog
                        await _pmVm.HideInformationDialog(false);
                        await _pmVm.DisplayErrorDialog(ResourceInstance.GetString("Clean"), ResourceInstance.GetString("CleaningHasStarted"), ButtonType.Back, CurrentJobUri);
                        break;

                    case MaintenanceState.WaitingOnJobGetDeviceStatus:
                        if (!await GetDeviceStatus())
                        {
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else
                        {
                            // Monitoring stops on any reported error, any status other than
                            // ServiceStation, or a device error condition reported by the print
                            // service. Otherwise the state goes back to waiting on the job.
                            bool exitMonitoring = (CurrentError != StatusType.UnknownCondition) ||
                                (CurrentStatus != StatusType.ServiceStation);
                            if (!exitMonitoring)
                            {
                                exitMonitoring = await _intPrintServiceProvider.IsDeviceInErrorCondition(DeviceManager.SelectedItem);
                            }

                            if (exitMonitoring)
                            {
                                CurrentState = MaintenanceState.Exit;
                            }
                            else if (CurrentStatus != StatusType.Done)
                            {
                                CurrentState = MaintenanceState.WaitingOnJobDone;
                            }
                            else
                            {
                                CurrentState = MaintenanceState.Done;
                            }
                        }
                        break;

                    case MaintenanceState.FailGetDeviceStatus:
                        await _pmVm.HideErrorDialog(true);
                        // A failed status query means the device could not be reached, so the
                        // offline dialog is shown instead of a status error.
                        if (!await GetDeviceStatus())
                        {
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.FailDisplayError;
                        }
                        break;

                    case MaintenanceState.FailPrinterOffLine:
                        // hide information dialog
                        await _pmVm.HideInformationDialog(false);

                        // display error dialog
                        await _pmVm.DisplayErrorDialog(_pmVm.GetErrorString(StatusType.PrinterOffline), ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit, CurrentJobUri);
                        break;

                    case MaintenanceState.Done:
                        await _pmVm.HideErrorDialog(true);

                        // Done is the only state that sets succeeded.
                        succeeded = true;
                        running = false;
                        break;

                    case MaintenanceState.Exit:
                        await _pmVm.HideErrorDialog(true);
                        await _pmVm.HideInformationDialog(true);

                        // close all dialogs
                        await _pmVm.HideErrorDialog(true);

                        running = false;
                        break;

                    #region internalStateMachineNotImplementedHere
                    case MaintenanceState.StartMonitorPrintPage: //Internal state machine state not used here
                        break;

                    case MaintenanceState.PrintingPenCleanigPage: //Internal state machine state not used here
                        break;

                    case MaintenanceState.InitiateCleanningLevel: //Internal state machine state not used here
                        break;

                    case MaintenanceState.InitiateCleanningLevelVerification: //Internal state machine state not used here
                        break;

                    case MaintenanceState.PromptForNextCleaningLevel: //Internal state machine state not used here
                        break;

                    case MaintenanceState.DoneCleaning: //Internal state machine state not used here
                        break;

                    case MaintenanceState.ExitCleaning: //Internal state machine state not used here
                        break;

                    case MaintenanceState.DisplayStatusError: //Internal state machine state not used here
                        break;

                    case MaintenanceState.CheckDeviceStatus: //Internal state machine state not used here
                        break;

                    case MaintenanceState.SuccessMonitorStatusUntilErrorOrDone: //Internal state machine state not used here
                        break;
                        #endregion
                }
            }
            // False on every path except Done, so Run ends its session whenever a page does not
            // complete.
            return succeeded;
        }

        /// <summary>
        /// Fills _cleaningPagesList and the verification flags from the device's capability list,
        /// and returns true only when CleaningLevelSelect is supported. Example: capabilities
        /// {CleaningLevelSelect, PenCleaningLevel1, PenDiagnoticPage} with pen cleaning supported
        /// give the list [Select, L1], verification false, print-quality true. The list is appended
        /// to, not cleared.
        /// </summary>
        private async Task<bool> GetDeviceCleaningInfo()
        {
            bool succeeded = false;

            _internalPrintCapabliltiesList =
                await DeviceManager.DeviceOperationService.GetInternalPrintCapabilities(DeviceManager.SelectedItem, false);

            if (_internalPrintCapabliltiesList != null)
            {
                // Without CleaningLevelSelect nothing is queued and all flags stay false, even if
                // other pages are listed.
                if (_internalPrintCapabliltiesList.Contains(InternalPrintPageType.CleaningLevelSelect))
                {
                    _cleaningPagesList.Add(InternalPrintPageType.CleaningLevelSelect);

                    // Above this line are the requirements for HEAD_CLEANING
                    succeeded = true;

                    // Optional Cleaning Validation page (support differs by model - choose support in order)
                    if (_pmVm.PenCleaningSupported)
                    {
                        // Pen levels are added in fixed order after the select page;
                        // PenCleaningLevel3 is never queued here.
                        if (_internalPrintCapabliltiesList.Contains(InternalPrintPageType.PenCleaningLevel1))
                        {
                            _cleaningPagesList.Add(InternalPrintPageType.PenCleaningLevel1);
                        }

                        if (_internalPrintCapabliltiesList.Contains(InternalPrintPageType.PenCleaningLevel2))
                        {
                            _cleaningPagesList.Add(InternalPrintPageType.PenCleaningLevel2);
                        }

                        _cleaningVerificationPageSupported = _internalPrintCapabliltiesList.Contains(InternalPrintPageType.CleaningVerificationPage);
                    }

                    _printQualityPageSupported = _internalPrintCapabliltiesList.Contains(InternalPrintPageType.PenDiagnoticPage);
                    _diagnosticsPageSupported = _internalPrintCapabliltiesList.Contains(InternalPrintPageType.Demo);
                }
            }
            return succeeded;
        }
    }
}
