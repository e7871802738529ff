/*
 * Runs a two-step semi-automatic pen alignment on a device. The first pass at
 * PenCalibrationState.Level1 prints an alignment page, and the second at Level3_Scan scans it. Run
 * is the outer state machine: it checks for a calibration already under way and for device errors,
 * shows prompts through the maintenance view model, and calls RunOneLevel once per step.
 * RunOneLevel is an inner state machine that starts the step, through SetCalibrationState, an
 * internal print or a CDM alignment call, and then polls calibration and job state until it
 * reaches Done or Exit. Both loops read and write CurrentState, CurrentJobUri, CurrentSessionUri
 * and CurrentError, so Run must set CurrentState again after each RunOneLevel call, and a job URI
 * kept from the first step decides how the second one starts. Several prompt and error states
 * never change CurrentState themselves, so leaving them relies on CurrentState being set from
 * outside these loops.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Services;            // IInternalPrintService
using IXVEVO.Jarvis.Logger;


namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    /// <summary>
    /// Device access, GetDeviceStatus, the delay value and the state properties used below are not
    /// declared in this class and come through MaintenanceBaseHelper; each step reached depends on
    /// what the device reports for calibration and job state.
    /// </summary>
    public class PenAlignmentSemiAutoHelper: MaintenanceBaseHelper, IMaintenanceHelper
    {
        /// <summary>
        /// View model through which both loops show and hide every dialog and read localized
        /// strings.
        /// </summary>
        private readonly IProductMaintenanceViewModel _pmVm;
        private readonly IInternalPrintService _intPrintServiceProvider;

        /// <summary>
        /// pmVm and intPrintServiceProvider are rejected with ArgumentNullException when null,
        /// though the print service is checked only after it has already been handed to the base
        /// constructor; logger may be null, and every logging call below tests for that.
        /// </summary>
        public PenAlignmentSemiAutoHelper(
            IProductMaintenanceViewModel pmVm,
            IResourceInstance resourceInstance,
            IDeviceManager deviceManager,
            IInternalPrintService intPrintServiceProvider,
            IDeviceStatus status,
            ILogHelper logger = null) : base(resourceInstance, deviceManager, intPrintServiceProvider, status, logger)
        {
            if (null == pmVm) throw new ArgumentNullException("pmVm");
            _pmVm = pmVm;

            if (null == intPrintServiceProvider) throw new ArgumentNullException("intPrintServiceProvider");
            _intPrintServiceProvider = intPrintServiceProvider;

            // CurrentError must start at StatusType.Unknown because Run reads Unknown after
            // GetDeviceStatus as "no error"; any other value sends the flow to the status error
            // dialog.
            CurrentError = StatusType.Unknown;
            CurrentStatus = StatusType.Unknown;
        }
         
        /// <summary>
        /// Returns only from ExitSemiAuto, which is reached when a step fails for any reason other
        /// than a scanner error; a finished alignment stays in DoneSemiAuto instead of returning.
        /// </summary>
        public async Task Run()
        {
            // Each call starts from the check for a calibration already in progress, whatever
            // state an earlier run left behind.
            PreviousState = MaintenanceState.Unknown;
            CurrentState = MaintenanceState.CheckPenAlignmentCalibrationState;
            bool running = true;

            while (running)
            {
                // Declared inside the loop, so it keeps no value between passes; each prompt case
                // assigns it before use.
                PenCalibrationState semiAutoCalibrationLevel;

                switch (CurrentState)
                {
                    case MaintenanceState.CheckPenAlignmentCalibrationState:
                        // A device already at Level1 or Level3_Scan means another alignment is
                        // running, so no new one is started; any other reported state goes on to
                        // the device status check.
                        var calState = await DeviceManager.DeviceOperationService.GetCalibrationState(Device);
                        if (PenCalibrationState.Level1 == calState || PenCalibrationState.Level3_Scan == calState)
                        {
                            CurrentState = MaintenanceState.AnotherCalibrationInProgress;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.CheckDeviceStatus;
                        }
                        break;

                    case MaintenanceState.AnotherCalibrationInProgress:
                        // This case leaves CurrentState unchanged, so the same dialog with a Back
                        // button is shown again after every MonitorDelayMsecs pause until
                        // CurrentState is changed outside this loop.
                        await _pmVm.DisplayErrorDialog(
                            _pmVm.GetString("AlignmentProgress_Title"),
                            ResourceInstance.GetString("AlignmentError_AnotherAlignmentInProgress"),
                            ButtonType.Back,
                            CurrentJobUri);

                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.CheckDeviceStatus:
                        // Hides any error dialog left by an earlier state before reading device
                        // status.
                        await _pmVm.HideErrorDialog(true);
                        await GetDeviceStatus();
                        // A CurrentError still at Unknown after GetDeviceStatus counts as no error
                        // and leads straight to the first print prompt.
                        if (StatusType.Unknown == CurrentError)
                        {
                            CurrentState = MaintenanceState.PromptForSemiAutoPrint;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.DisplayStatusError;
                        }
                        break;

                    case MaintenanceState.DisplayStatusError:
                        // Like AnotherCalibrationInProgress, this repeats the dialog, here with an
                        // Exit button, every MonitorDelayMsecs and never moves on by itself.
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    //
                    // First PrintPen Step
                    // 
                    case MaintenanceState.TransitionToPromptForSemiAutoPrint:
                        // The transition states hide both the error and the semi-auto dialog
                        // before re-entering a prompt; no case in Run sets
                        // TransitionToPromptForSemiAutoPrint.
                        await _pmVm.HideErrorDialog(true);
                        await _pmVm.HideSemiAutoLevelDialog();
                        CurrentState = MaintenanceState.PromptForSemiAutoPrint;
                        break;

                    case MaintenanceState.PromptForSemiAutoPrint:
                        // No case in Run moves from here to StartPrintAlingmentPage, so the prompt
                        // is refreshed every MonitorDelayMsecs until that state is set from
                        // outside.
                        semiAutoCalibrationLevel = PenCalibrationState.Level1;

                        // ensure no errors..
                        await _pmVm.HideErrorDialog(true);

                        // display the prompt for the current semiauto calibration step
                        await _pmVm.DisplaySemiAutoDialog(semiAutoCalibrationLevel);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.StartPrintAlingmentPage:

                        // wipe out the semiauto dialog
                        await _pmVm.HideSemiAutoLevelDialog();

                        // RunOneLevel rewrites CurrentState while it runs, so the assignment after
                        // it is what returns Run to its own states. true leads to the scan step;
                        // false, which RunOneLevel returns only after its Exit state, ends the
                        // whole procedure.
                        if (await RunOneLevel(PenCalibrationState.Level1))
                        {
                            CurrentState = MaintenanceState.PromptForSemiAutoScan;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.ExitSemiAuto;
                        }
                        break;

                    //
                    // Scan Calibration Step
                    //
                    case MaintenanceState.TransitionToPromptForSemiAutoScan:
                        await _pmVm.HideErrorDialog(true);
                        await _pmVm.HideSemiAutoLevelDialog();
                        CurrentState = MaintenanceState.PromptForSemiAutoScan;
                        break;

                    case MaintenanceState.PromptForSemiAutoScan:
                        semiAutoCalibrationLevel = PenCalibrationState.Level3_Scan;
                        // When the prompt is shown, the state stays unchanged and this case has no
                        // delay, so every pass reads the calibration state again and the scan
                        // starts as soon as the device reports Level3_Scan. For example, after a
                        // scanner error sends the flow back through
                        // TransitionToPromptForSemiAutoScan, a device still at Level3_Scan skips
                        // the prompt entirely.
                        var state = await DeviceManager.DeviceOperationService.GetCalibrationState(Device);

                        // is it already at the right state? many times for retry
                        if (PenCalibrationState.Level3_Scan == state)
                        {
                            CurrentState = MaintenanceState.StartScanAlingmentPage;
                        }
                        else
                        {
                            // display the prompt for the current semiauto calibration step
                            await _pmVm.DisplaySemiAutoDialog(semiAutoCalibrationLevel);
                        }
                        break;

                    case MaintenanceState.StartScanAlingmentPage:

                        // wipe out the semiauto dialog
                        await _pmVm.HideSemiAutoLevelDialog();

                        // On failure, only a CurrentError of StatusType.Scanner sends the user
                        // back to the scan prompt; RunOneLevel sets that value when the device
                        // reports Level3_ScanError. Every other failure ends in ExitSemiAuto.
                        if (await RunOneLevel(PenCalibrationState.Level3_Scan))
                        {
                            CurrentState = MaintenanceState.DoneSemiAuto;
                        }
                        else
                        {
                            if (CurrentError == StatusType.Scanner)
                            {
                                // just loop and give them another try
                                CurrentState = MaintenanceState.TransitionToPromptForSemiAutoScan;
                            }
                            else
                            {
                                CurrentState = MaintenanceState.ExitSemiAuto;
                            }
                        }
                        break;

                    case MaintenanceState.DoneSemiAuto:
                        // Success state: the information dialog is shown with both flags false and
                        // refreshed every MonitorDelayMsecs, and Run does not return from here on
                        // its own.
                        await _pmVm.HideSemiAutoLevelDialog();
                        await _pmVm.DisplayInformationDialog(false, CurrentJobUri, false);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    //
                    // Force a way out of semi auto
                    //
                    case MaintenanceState.ExitSemiAuto:

                        // ensure all dialogs are ... hidden 
                        await _pmVm.HideScanErrorDialog();
                        await _pmVm.HideErrorDialog(true);
                        await _pmVm.HideSemiAutoLevelDialog();
                        await _pmVm.HideInformationDialog(true);

                        // this is for clean up in the event of job being in review
                        if (!string.IsNullOrEmpty(CurrentJobUri))
                        {
                            // Cancels whatever job the last step left in CurrentJobUri, such as
                            // one started before RunOneLevel failed; the URI itself is not cleared
                            // here.
                            await DeviceManager.DeviceOperationService.CancelPrintJob(Device, CurrentJobUri);
                        }
                        // This is the only place in Run that sets running to false.
                        running = false;
                        break;

                    #region UnusedStates

                    case MaintenanceState.StartLaserCalibration:
                        break;

                    case MaintenanceState.WaitingOnCalibrationStateChange:
                        break;

                    case MaintenanceState.StartCdmPrintAlignmentPage:
                        break;

                    case MaintenanceState.StartCdmCalibrartion:
                        break;

                    case MaintenanceState.FailDisplayScanError:
                        break;

                        #endregion
                }
            }
        }     

        /// <summary>
        /// Runs one calibration step and returns true only if its loop ends in Done and false only
        /// if it ends in Exit; the values the start states assign to succeeded are overwritten
        /// before the return. It overwrites PreviousState and CurrentState on entry but keeps
        /// CurrentJobUri and CurrentSessionUri from the caller. As a result, a job URI left by the
        /// Level1 step changes how the Level3_Scan step starts.
        /// </summary>
        public async Task<bool> RunOneLevel(PenCalibrationState calibrationState)
        {
            bool succeeded = false;
            bool running = true;
            // Compared with the device's calibration state in WaitingOnCalibrationStateChange,
            // which is reached only after a start state has replaced Done with calibrationState.
            PenCalibrationState startCalibrationState = PenCalibrationState.Done;

            PreviousState = MaintenanceState.Unknown;
            CurrentState = MaintenanceState.StartPenAlingnmentPage;

            // executing state machine
            while (running)
            {
                switch (CurrentState)
                {
                    #region InternalPrintOperations

                    case MaintenanceState.StartPenAlingnmentPage:

                        // START THE PENALIGNMENT PAGE INTERNAL PRINT
                        if (string.IsNullOrEmpty(CurrentJobUri))
                        {
                            try
                            {
                                // With no job yet, SetCalibrationState starts the step and its
                                // return value becomes the job URI; an existing URI, such as one
                                // kept from the Level1 step, takes the else branch instead.
                                CurrentJobUri = await DeviceManager.DeviceOperationService.SetCalibrationState(Device, calibrationState, CurrentSessionUri);

                                // HACK 654004
                                // Due to a issue in the FW it will some times
                                // return immidate and return "AlignmentPage" as it is still printing from a previous operational setting.
                                // we sue that as a sign ti intiate the internal print
                                if (CurrentJobUri.Equals("AlignmentPage"))
                                {
                                    // Level1 is sent to an internal pen alignment print and
                                    // Level3_Scan to a CDM Level3 alignment.
                                    if (PenCalibrationState.Level1 == calibrationState)
                                    {
                                        CurrentState = MaintenanceState.StartCdmPrintAlignmentPage;
                                    }
                                    else if (PenCalibrationState.Level3_Scan == calibrationState)
                                    {
                                        CurrentState = MaintenanceState.StartCdmCalibrartion;
                                    }
                                    // This break leaves the switch, so the empty-URI check below
                                    // is skipped on this path.
                                    break;
                                }
                            }

                            catch (OperationCanceledException oce)
                            {
                                // A cancelled call is only logged; CurrentJobUri then stays empty
                                // and the check below routes to FailGetDeviceStatus.
                                if (null != Logger) Logger.LogException("", oce);
                            }
                        }
                        else
                        {
                            // shoud have a url from this point...
                            // There is a esoteric bug with the printer and for some some it will return a appurl less than 10 char some times,
                            // this seems to happen only for some jobs, and seems to be fixed as soon as the jobs runs again
                            await DeviceManager.DeviceOperationService.GetJobState(
                                Device,
                                CurrentJobUri,
                                    (String value) => { CurrentSessionUri = value; });              // The Action on Update Session Uri

                            // START THE CALIBRATAION WITH WITH SESSIONURI..
                            try
                            {
                                // The job state returned just above is ignored; only the
                                // callback's update of CurrentSessionUri is used, so calibration
                                // starts against that session. The value returned here is
                                // discarded, so CurrentJobUri keeps the earlier job.
                                await DeviceManager.DeviceOperationService.SetCalibrationState(Device, calibrationState, CurrentSessionUri);
                            }

                            catch (OperationCanceledException oce)
                            {
                                if (null != Logger) Logger.LogException("", oce);
                            }
                        }

                        // Handle Errors...
                        if (string.IsNullOrEmpty(CurrentJobUri))
                        {
                            // An empty URI means nothing was started, so the status check decides
                            // between the offline and the general error dialog.
                            CurrentState = MaintenanceState.FailGetDeviceStatus;
                        }
                        else
                        {
                            // Recording the requested level here is what lets
                            // WaitingOnCalibrationStateChange notice when the device moves off it.
                            startCalibrationState = calibrationState;
                            await _pmVm.HideErrorDialog(true);
                            CurrentState = MaintenanceState.WaitingOnJobDone;
                        }
                        break;

                    case MaintenanceState.StartCdmPrintAlignmentPage:

                        // START THE LEVEL1 INTERNAL PRINT
                        try
                        {
                            // Uses the fixed "AlignmentPage" id and the pen alignment page type;
                            // the callback overwrites CurrentJobUri with whatever job URI the
                            // print service reports.
                            var report = new ReportsInfo()
                            {
                                Id = "AlignmentPage",
                                InternalPrintPage = InternalPrintPageType.PenAlignment
                            };
                            succeeded = await DeviceManager.DeviceOperationService.InitiateInternalPrintJob(
                                Device,
                                report,
                                    (String value) => { CurrentJobUri = value; });  // The Action on Update Session Uri
                        }

                        catch (OperationCanceledException oce)
                        {
                            if (null != Logger) Logger.LogException("", oce);
                        }

                        // Handle Errors...
                        if (!succeeded && string.IsNullOrEmpty(CurrentJobUri))
                        {
                            // Failure needs both a false result and an empty URI. Coming from
                            // StartPenAlingnmentPage, CurrentJobUri already holds "AlignmentPage",
                            // so even a false result moves on to WaitingOnJobDone unless the
                            // callback replaces it with an empty value.
                            CurrentState = MaintenanceState.FailGetDeviceStatus;
                        }
                        else
                        {
                            startCalibrationState = calibrationState;
                            await _pmVm.HideErrorDialog(true);
                            CurrentState = MaintenanceState.WaitingOnJobDone;
                        }
                        break;

                    // Support states for above..
                    case MaintenanceState.WaitingOnJobDone:

                        // Manual CDM bypass hack (FW849986)
                        // making sure there is no error.
                        await _pmVm.HideErrorDialog(true);

                        // For Level1, the information dialog gets true as its last argument, plus
                        // a fixed 4000 ms pause when the URI is "AlignmentPage"; the scan step
                        // passes false and does not pause.
                        if (calibrationState == PenCalibrationState.Level1)
                        {
                            await _pmVm.DisplayInformationDialog(true, CurrentJobUri, true);

                            // Firware hack to let the user have time to enter auto mode..
                            if (CurrentJobUri.Equals("AlignmentPage"))
                            {
                                await Task.Delay(4000);
                            }
                        }
                        else
                        {
                            await _pmVm.DisplayInformationDialog(true, CurrentJobUri, false);
                        }

                        CurrentState = MaintenanceState.WaitingOnCalibrationStateChange;
                        break;

                    #endregion

                    #region CdmOperations

                    case MaintenanceState.StartCdmCalibrartion:

                        // No error... just starting..
                        await _pmVm.HideErrorDialog(true);

                        // Only Level3_Scan is handled here. A successful PerfromCdmPenAlignment
                        // call goes on to WaitingOnJobDone, like a started print, and a failed one
                        // goes to the status check.
                        if (calibrationState == PenCalibrationState.Level3_Scan)
                        {
                            succeeded = await DeviceManager.DeviceOperationService.PerfromCdmPenAlignment(
                                Device, CalibrationType.Level3);

                            // Handle Errors...
                            if (!succeeded)
                            {
                                CurrentState = MaintenanceState.FailGetDeviceStatus;
                            }
                            else
                            {
                                startCalibrationState = calibrationState;
                                await _pmVm.HideErrorDialog(true);
                                CurrentState = MaintenanceState.WaitingOnJobDone;
                            }
                        }
                        break;

                    #endregion

                    case MaintenanceState.WaitingOnCalibrationStateChange:
                        // Each pass reads both the calibration state and the job state. This case
                        // has no delay of its own, so it repeats as fast as those calls return
                        // until a check below moves it.
                        var currentCalibrationState = await DeviceManager.DeviceOperationService.GetCalibrationState(Device);

                        var jobState = await DeviceManager.DeviceOperationService.GetJobState(
                            Device,
                            CurrentJobUri,
                                (String value) => { CurrentSessionUri = value; });              // The Action on Update Session Uri

                        bool finished = false;
                        // Cancelled and Complete only clear CurrentSessionUri and leave the
                        // decision to the calibration check; Paused and ServiceRequested set
                        // finished, which skips that check so the move to
                        // WaitingOnJobGetDeviceStatus stands.
                        switch (jobState)
                        {
                            // Scan sometime return done early before the calbstate changes..
                            // clear out to make sure we run the calib state change correctly
                            case FWJobState.Cancelled:
                            case FWJobState.Complete:
                                CurrentSessionUri = null;
                                break;

                            case FWJobState.Paused:
                            case FWJobState.ServiceRequested:
                                // bad things happened
                                // transition to get device status to do a better diag
                                finished = true;
                                CurrentState = MaintenanceState.WaitingOnJobGetDeviceStatus;
                                break;

                            default:
                                // done nothing user needs to follow instructions
                                break;
                        }

                        // No state CHANGE, just stay here..
                        if (currentCalibrationState != startCalibrationState && false == finished)
                        {

                            //
                            // FIX FW849987
                            // Possible Bug in the FW, done appears after being in level4 (first calib) 
                            // we are forced to wait on the human to continue with the auto calq
                            // a human only has 4 seconds, so we need to tell the devssvs to not die..
                            //
                            if (startCalibrationState == PenCalibrationState.Level1)
                            {
                                // Level1 started through the internal print: while the device
                                // reports a state other than Level1, the step keeps waiting until
                                // the job is Complete, then clears the URI so the scan step starts
                                // afresh through SetCalibrationState. For example, InCalQ with any
                                // job state but Complete keeps waiting; InCalQ with Complete
                                // returns true.
                                if (CurrentJobUri.Equals("AlignmentPage"))
                                {
                                    // Things are fine... continue waiting..
                                    if (jobState != FWJobState.Complete)
                                    {
                                        CurrentState = MaintenanceState.WaitingOnCalibrationStateChange;
                                    }

                                        // Level1 Internal Print, user canceled, assume the operation was done 
                                        // to get into auto mode 
                                    else if (jobState == FWJobState.Complete)
                                    {
                                        CurrentJobUri = null;
                                        CurrentState = MaintenanceState.Done;
                                    }
                                }
                                else
                                {
                                    // Level1 started with a real job URI: Zero, ReadyForLevel2,
                                    // InProgress_Level2 or InCalQ counts as success (Level1 to
                                    // ReadyForLevel2 returns true), and any other new state goes
                                    // to the device status check.
                                    switch (currentCalibrationState)
                                    {
                                        //
                                        // FW BUG WORK-AROUND, "ProcessCalibration" dies.. 
                                        // cant trust job state stay in auot mode for awhile..
                                        //
                                        case PenCalibrationState.Zero:
                                        case PenCalibrationState.ReadyForLevel2:
                                        case PenCalibrationState.InProgress_Level2:
                                        case PenCalibrationState.InCalQ:
                                            CurrentState = MaintenanceState.Done;
                                            break;

                                        default:
                                            CurrentState = MaintenanceState.WaitingOnJobGetDeviceStatus;
                                            break;
                                    }
                                }
                            }
                            else if (startCalibrationState == PenCalibrationState.Level3_Scan)
                            {
                                // Scan step: Level3_ScanError records a scanner error, which is
                                // what lets Run offer the scan again; Zero or InCalQ counts as
                                // success; any other new state keeps waiting on the
                                // "AlignmentPage" path and goes to the device status check
                                // otherwise.
                                switch (currentCalibrationState)
                                {
                                    case PenCalibrationState.Level3_ScanError:
                                        CurrentError = StatusType.Scanner;
                                        CurrentState = MaintenanceState.FailDisplayScanError;
                                        break;

                                    // Fw bug: Out of sequence: cal is done and state updated fast
                                    case PenCalibrationState.Zero:
                                    case PenCalibrationState.InCalQ:
                                        CurrentState = MaintenanceState.Done;
                                        break;

                                    default:
                                        if (CurrentJobUri.Equals("AlignmentPage"))
                                        {
                                            CurrentState = MaintenanceState.WaitingOnCalibrationStateChange;
                                        }
                                        else
                                        {
                                            CurrentState = MaintenanceState.WaitingOnJobGetDeviceStatus;
                                        }
                                        break;
                                }
                            }
                        }
                        break;

                        #region DeviceStatusCheckAndErrorHandling

                    case MaintenanceState.CheckDeviceStatus:
                        await _pmVm.HideErrorDialog(true);
                        // No case in this method moves to this state. When it is entered, a good
                        // status read restarts the step at StartPenAlingnmentPage, and a failed
                        // read goes on to the fuller diagnosis.
                        if (!await GetDeviceStatus())
                        {

                            // some error happed in getting device status,
                            // then we transition to more diag states..
                            CurrentState = MaintenanceState.FailGetDeviceStatus;
                        }
                        else
                        {

                            // Device status is normal ( OK, On, Ready )
                            CurrentState = MaintenanceState.StartPenAlingnmentPage;
                        }
                        break;

                    case MaintenanceState.UserCancel:
                        // Cancel lets the human cancel the job prior to STARTING the job / not get into auto mode
                        if (CurrentJobUri != null)
                        {
                            await DeviceManager.DeviceOperationService.CancelPrintJob(Device, CurrentJobUri);
                            CurrentJobUri = null;
                        }
                        CurrentState = MaintenanceState.Exit;
                        break;

                    case MaintenanceState.FailDisplayScanError:
                        // Repeats the scan error dialog every MonitorDelayMsecs and has no
                        // transition of its own. CurrentError stays Scanner, so once the loop ends
                        // through Exit, Run sends the user back to the scan prompt.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayScanErrorDialog();
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.FailDisplayError:
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.WaitingOnJobDisplayError:
                        // Shows the same dialog as FailDisplayError; the two differ only in which
                        // status check leads to them.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.WaitingOnJobGetDeviceStatus:
                        // Reached when the job paused or needed service, or when the calibration
                        // moved to an unexpected state. A failed status read is shown as the
                        // printer being offline, and a good one shows the current status error.
                        if (!await GetDeviceStatus())
                        {

                            // device status returned with error
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else
                        {

                            // device status returned, and shows no error
                            CurrentState = MaintenanceState.WaitingOnJobDisplayError;
                        }
                        break;

                    case MaintenanceState.FailGetDeviceStatus:
                        // Same decision as WaitingOnJobGetDeviceStatus, but reached when a step
                        // could not start; a good read ends in FailDisplayError.
                        if (!await GetDeviceStatus())
                        {

                            // device status returned with error
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else
                        {

                            // device status returned, and shows no error
                            CurrentState = MaintenanceState.FailDisplayError;
                        }
                        break;

                    case MaintenanceState.FailPrinterOffLine:
                        // Shows the offline message from the view model's error strings instead of
                        // the current Status, repeating every MonitorDelayMsecs.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                        _pmVm.GetErrorString(StatusType.OTFMaintenance_Printer_Offline),
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    #endregion

                    case MaintenanceState.Done:
                        // CurrentJobUri is left as it is, except on the "AlignmentPage" completion
                        // path, which cleared it before arriving here.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.HideErrorDialog(true);
                        // Only this state sets success. Exit clears it.
                        succeeded = true;
                        running = false;
                        break;

                    case MaintenanceState.Exit:

                        // ensure all dialogs are ... hidden 
                        await _pmVm.HideScanErrorDialog();
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.HideErrorDialog(true);
                        succeeded = false;
                        running = false;
                        break;
                }
            }
            return succeeded;
        }
    }
}
