/*
 * Runs a manual pen alignment as a polling state machine that pauses 100 ms on each pass. Run
 * checks that no calibration is already active and that the device reports no error, then calls
 * RunOneLevel to print the alignment patterns. When that succeeds, Run fetches the supported
 * patterns into _pmVm.ManualPatterns and shows the choices dialog, and after a selection it sends
 * the chosen patterns back to the device. RunOneLevel is a second state machine over the same
 * CurrentState, PreviousState, CurrentJobUri and CurrentSessionUri from MaintenanceBaseHelper, so
 * it overwrites Run's state and Run sets CurrentState again as soon as it returns. The re-prompt,
 * pattern-selection and cancel states are never assigned here and are entered only when
 * CurrentState is changed from outside the loops.
 */
namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    using System;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.Jarvis.DeviceSvcs.Definitions;
    using IXVEVO.Jarvis.DeviceSvcs.Services;
    using IXVEVO.Jarvis.Logger;
    using HPResourceInstance.Abstractions;

    /// <summary>
    /// Class PenAlignmentManualHelper implements manual alignment on printers by deriving
    /// from MaintenanceBaseHelper and implementing the supportive state transistion logic
    /// for doing manual alignments and handling any errors that occur.
    /// </summary>
    /// <seealso cref="IXVEVO.ExtensionsVm.ProductMaintenanceVm.MaintenanceBaseHelper" />
    public class PenAlignmentManualHelper : MaintenanceBaseHelper, IMaintenanceHelper
    {
        /// <summary>
        /// Supplies the device strings, holds ManualPatterns and shows or hides every dialog; the
        /// constructor rejects null.
        /// </summary>
        private readonly IProductMaintenanceViewModel _pmVm;
        /// <summary>
        /// Required by the constructor, which rejects null, and passed on to the base helper.
        /// </summary>
        private readonly IInternalPrintService _intPrintServiceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="PenAlignmentManualHelper"/> class.
        /// </summary>
        /// <param name="pmVm">The pm vm.</param>
        /// <param name="resourceInstance">The resource instance.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="intPrintServiceProvider">The device internal service.</param>
        /// <param name="status">The status.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">
        /// pmVm or intPrintServiceProvider
        /// </exception>
        public PenAlignmentManualHelper(IProductMaintenanceViewModel pmVm, IResourceInstance resourceInstance, IDeviceManager deviceManager, IInternalPrintService intPrintServiceProvider, IDeviceStatus status, ILogHelper logger = null)
            : base(resourceInstance, deviceManager, intPrintServiceProvider, status, logger)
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

            // Both start at SuccessStatus, so the status checks see success until a status read
            // changes them.
            CurrentError = (StatusType)SuccessStatus;
            CurrentStatus = (StatusType)SuccessStatus;
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Run()
        {
            // Each call restarts at the calibration check, whatever state an earlier run or
            // RunOneLevel left behind.
            PreviousState = MaintenanceState.Unknown;
            CurrentState = MaintenanceState.CheckPenAlignmentCalibrationState;
            bool running = true;

            while (running)
            {
                // Every pass waits 100 ms, including passes that only redisplay a dialog, so
                // dialog-only states repeat at most about ten times a second.
                await Task.Delay(100);

                switch (CurrentState)
                {
                    case MaintenanceState.CheckPenAlignmentCalibrationState:
                        PenCalibrationState calEndState = await DeviceManager.DeviceOperationService.GetCalibrationState(Device);
                        // InProgressAuto, WaitingForPattern and WaitingForSelection all count as
                        // another calibration in progress; any other state, such as Idle, lets the
                        // run continue.
                        switch (calEndState)
                        {
                            case PenCalibrationState.InProgressAuto:
                            case PenCalibrationState.WaitingForPattern:
                            case PenCalibrationState.WaitingForSelection:
                                CurrentState = MaintenanceState.AnotherCalibrationInProgress;
                                break;

                            default:
                                CurrentState = MaintenanceState.CheckDeviceStatus;
                                break;
                        }

                        break;

                    case MaintenanceState.AnotherCalibrationInProgress:
                        // Nothing in Run leaves this state, so the dialog is shown again on every
                        // pass until CurrentState is changed outside the loop.
                        await _pmVm.DisplayErrorDialog(
                            _pmVm.GetString("AlignmentProgress_Title"), // no region api
                            ResourceInstance.GetString("AlignmentError_AnotherAlignmentInProgress"),
                            ButtonType.Back,
                            CurrentJobUri);
                        break;

                    case MaintenanceState.CheckDeviceStatus:
                        // Any error dialog left from an earlier pass is closed before the status
                        // is read.
                        await _pmVm.HideErrorDialog(true);  // close any activeInformation dialogs
                        await GetDeviceStatus();

                        if ((int)CurrentError == SuccessStatus)
                        {
                            // A device without errors goes on to print patterns only when
                            // PreviousState is CheckPenAlignmentCalibrationState; any other
                            // PreviousState, including the Unknown that Run and RunOneLevel
                            // assign, leads to ManualAlignmentFailed.
                            if (PreviousState == MaintenanceState.CheckPenAlignmentCalibrationState)
                            {
                                CurrentState = MaintenanceState.TransitionToManualPatternsPrint;
                            }
                            else
                            {
                                CurrentState = MaintenanceState.ManualAlignmentFailed;
                            }
                        }
                        else
                        {
                            // A reported error shows the status dialog, which Run then redisplays
                            // on every pass without moving on.
                            CurrentState = MaintenanceState.DisplayStatusError;
                        }

                        break;

                    case MaintenanceState.DisplayStatusError:
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        break;

                    case MaintenanceState.TransitionToManualPatternsPrint:
                        await _pmVm.HideErrorDialog(true);  // close any activeInformation dialogs
                        CurrentState = MaintenanceState.StartManualPatternsPrint;
                        break;

                    case MaintenanceState.StartManualPatternsPrint:
                        // RunOneLevel prints the pattern pages at the InProgressAuto level and
                        // returns true only through its Done state. It reuses CurrentJobUri when
                        // one is already set, and it always leaves CurrentState at Done or Exit,
                        // which is why both branches here replace it.
                        if (await RunOneLevel(PenCalibrationState.InProgressAuto))
                        {
                            CurrentState = MaintenanceState.TransitionToChoosePatternPrompt;
                        }
                        else
                        {
                            // A failed or canceled pattern print goes to ExitManual, which closes
                            // the dialogs and cancels any job still recorded.
                            CurrentState = MaintenanceState.ExitManual;
                        }

                        break;

                    case MaintenanceState.TransitionToChoosePatternPrompt:
                        // GetManualSupportedPatterns uses the CurrentSessionUri captured by
                        // RunOneLevel's job-state callback and stores the patterns through its own
                        // callback. CopyManualPatterns runs only when that fetch returns true; a
                        // false result sends the run back to the status check.
                        await _pmVm.HideErrorDialog(true);   // close any activeInformation dialogs

                        // copy the set of pages and columns into the PrinterProps
                        if (await DeviceManager.DeviceOperationService.GetManualSupportedPatterns(Device, CurrentSessionUri, val => _pmVm.ManualPatterns = val))
                        {
                            await _pmVm.CopyManualPatterns();

                            CurrentState = MaintenanceState.PromptForPatternChoices;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.CheckDeviceStatus;
                        }

                        break;

                    case MaintenanceState.PromptForPatternChoices:
                        // The choices dialog is shown again on every pass, and this state changes
                        // only when CurrentState is set outside the loop.
                        await _pmVm.HideErrorDialog(false); // close any activeInformation dialogs

                        await _pmVm.DisplayManualAlignmentChoicesDialog(_pmVm.ManualPatterns);
                        break;

                    case MaintenanceState.RePromptForPatternChoices:
                        // Shows a "make a row selection" error over the closed choices dialog,
                        // repeated on every pass until CurrentState is changed.
                        await _pmVm.HideManualAlignmentChoicesDialog(false); // make sure it is gone, in case an okay triggered this.

                        await _pmVm.DisplayErrorDialog(
                            ResourceInstance.GetString("AlignmentChoices_Title"),
                            ResourceInstance.GetString("MakeRowSelection"),
                            ButtonType.Close,
                            CurrentJobUri);
                        break;

                    case MaintenanceState.TransitionToSetManualPattern:
                        // Both dialogs are closed before the chosen patterns are sent.
                        await _pmVm.HideErrorDialog(false);  // close any activeInformation dialogs
                        await _pmVm.HideManualAlignmentChoicesDialog(false);

                        try
                        {
                            // True sends the run to DoneManual and false back to the status check.
                            // A canceled call is only logged and leaves CurrentState at
                            // TransitionToSetManualPattern, so the next pass sends the same
                            // ManualPatterns again.
                            if (await DeviceManager.DeviceOperationService.SetManualSelectedPatterns(Device, CurrentSessionUri, _pmVm.ManualPatterns))
                            {
                                CurrentState = MaintenanceState.DoneManual;
                            }
                            else
                            {
                                CurrentState = MaintenanceState.CheckDeviceStatus;
                            }
                        }
                        catch (OperationCanceledException oce)
                        {
                            Logger?.LogException(string.Empty, oce);
                        }

                        break;

                    case MaintenanceState.ManualAlignmentFailed:
                        // Stays here, redisplaying the failure dialog on every pass, until
                        // CurrentState is changed outside the loop.
                        await _pmVm.DisplayErrorDialog(
                            ResourceInstance.GetString("AlignmentChoices_Title"),
                            ResourceInstance.GetString("AlignmentError_UnableToAlign"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        break;

                    case MaintenanceState.UserCancel:
                        await _pmVm.HideErrorDialog(true);

                        // The calibration is reset to Idle only when a job URI was recorded and a
                        // session URI exists, and the session is cleared even when that reset is
                        // canceled. CurrentJobUri is cleared first, so ExitManual does not cancel
                        // the job a second time.
                        if (CurrentJobUri != null)
                        {
                            await DeviceManager.DeviceOperationService.CancelPrintJob(Device, CurrentJobUri);
                            CurrentJobUri = null;

                            // try to restore user state back to idle state
                            if (!string.IsNullOrEmpty(CurrentSessionUri))
                            {
                                try
                                {
                                    await DeviceManager.DeviceOperationService.SetCalibrationState(Device, PenCalibrationState.Idle, CurrentSessionUri);
                                }
                                catch (OperationCanceledException oce)
                                {
                                    Logger?.LogException(string.Empty, oce);
                                }

                                CurrentSessionUri = string.Empty;
                            }
                        }

                        CurrentState = MaintenanceState.ExitManual;
                        break;

                    case MaintenanceState.DoneManual:
                        // Clearing CurrentJobUri keeps ExitManual from canceling the finished job.
                        // The state then redisplays the information dialog every MonitorDelayMsecs
                        // until CurrentState changes.
                        await _pmVm.HideManualAlignmentChoicesDialog(false);
                        await _pmVm.DisplayInformationDialog(false, CurrentJobUri, false);

                        CurrentJobUri = null;
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.ExitManual:
                        // Closes all three dialogs and cancels any job still recorded;
                        // CurrentJobUri itself is left unchanged when the loop ends.
                        await _pmVm.HideManualAlignmentChoicesDialog(true);
                        await _pmVm.HideErrorDialog(true);
                        await _pmVm.HideInformationDialog(true);

                        if (!string.IsNullOrEmpty(CurrentJobUri))
                        {
                            await DeviceManager.DeviceOperationService.CancelPrintJob(Device, CurrentJobUri);
                        }

                        running = false;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs this instance for one level as needed by PQS, PSS and document print.
        /// This method should only be called when we are in supported levels and we want to print
        /// the  requested level pel strips.
        /// </summary>
        /// <param name="calibrationState">The calibration state that indicates which pel strips to print (PSS or PQS)</param>
        /// <returns>Task before completion.</returns>
        public async Task<bool> RunOneLevel(PenCalibrationState calibrationState = PenCalibrationState.InProgressManual)
        {
            // succeeded becomes true only in Done; the only other way out, through Exit, returns
            // false.
            bool succeeded = false;
            bool running = true;
            // Resets the shared state fields, so any state Run held before the call is lost.
            PreviousState = MaintenanceState.Unknown;
            CurrentState = MaintenanceState.StartPenAlingnmentPage;
            // Holds the level that was actually started. Until a job URI exists it stays
            // InProgressManual, and then the calibration-state check in
            // WaitingOnCalibrationStateChange never fires.
            PenCalibrationState startCalibrationState = PenCalibrationState.InProgressManual;

            while (running)
            {
                await Task.Delay(100);

                switch (CurrentState)
                {
                    case MaintenanceState.StartPenAlingnmentPage:
                        try
                        {
                            // A new calibration job is requested only when none is recorded, so a
                            // call made with an existing CurrentJobUri reuses that job and skips
                            // SetCalibrationState.
                            if (string.IsNullOrEmpty(CurrentJobUri))
                            {
                                CurrentJobUri = await DeviceManager.DeviceOperationService.SetCalibrationState(Device, calibrationState, CurrentSessionUri);
                            }
                        }
                        catch (OperationCanceledException oce)
                        {
                            Logger?.LogException(string.Empty, oce);
                        }

                        // With no job URI, whether because the call returned none or was canceled,
                        // the status read decides between the offline dialog and the generic
                        // failure dialog.
                        if (string.IsNullOrEmpty(CurrentJobUri))
                        {
                            CurrentState = MaintenanceState.FailGetDeviceStatus;
                        }
                        else
                        {
                            startCalibrationState = calibrationState;
                            await _pmVm.HideErrorDialog(true); // close any activeInformation dialogs
                            CurrentState = MaintenanceState.WaitingOnJobDone;
                        }

                        break;

                    case MaintenanceState.WaitingOnJobDone:
                        // The information dialog is shown once here, and from then on the loop
                        // polls in WaitingOnCalibrationStateChange.
                        await _pmVm.HideErrorDialog(true); // close any activeInformation dialogs

                        // if printing the system pel strips, give special instructions
                        if (calibrationState == PenCalibrationState.InProgressAuto)
                        {
                            await _pmVm.DisplayInformationDialog(true, CurrentJobUri, true);
                        }
                        else
                        {
                            await _pmVm.DisplayInformationDialog(true, CurrentJobUri, false);
                        }

                        CurrentState = MaintenanceState.WaitingOnCalibrationStateChange;

                        break;

                    case MaintenanceState.WaitingOnCalibrationStateChange:
                        // Each pass reads both the calibration state and the job state. The
                        // job-state callback may replace CurrentSessionUri, which Run later uses
                        // to fetch and send the patterns.
                        PenCalibrationState currentCalibrationState = await DeviceManager.DeviceOperationService.GetCalibrationState(Device);
                        FWJobState fws = await DeviceManager.DeviceOperationService.GetJobState(Device, CurrentJobUri, (val) => CurrentSessionUri = val);
                        bool doGetDeviceStatus = false;

                        // An aborted or canceled job takes priority: doGetDeviceStatus turns off
                        // the calibration-state check below, so the device status decides what
                        // follows.
                        switch (fws)
                        {
                            case FWJobState.Incomplete: // no longer monitor the print job
                                CurrentSessionUri = null;
                                break;

                            case FWJobState.Aborted:
                            case FWJobState.Canceled:
                                doGetDeviceStatus = true;
                                CurrentState = MaintenanceState.WaitingOnJobGetDeviceStatus;
                                break;

                            default:
                                break;
                        }

                        // A calibration change counts only when the started level was
                        // InProgressAuto. For example, starting at InProgressAuto and now reading
                        // WaitingForSelection gives Done and a true result, while still reading
                        // InProgressAuto keeps polling. Error or any state not listed goes to the
                        // device status check. At any other started level, only an aborted or
                        // canceled job moves the loop on.
                        if (currentCalibrationState != startCalibrationState && doGetDeviceStatus == false &&
                            startCalibrationState == PenCalibrationState.InProgressAuto)
                        {
                            switch (currentCalibrationState)
                            {
                                case PenCalibrationState.Idle:
                                case PenCalibrationState.Finalized:
                                case PenCalibrationState.WaitingForSelection:
                                case PenCalibrationState.OutOfCalibration:
                                    CurrentState = MaintenanceState.Done;
                                    break;

                                case PenCalibrationState.Error:
                                default:
                                    CurrentState = MaintenanceState.WaitingOnJobGetDeviceStatus;
                                    break;
                            }
                        }
                        else
                        {
                            // With no change, the loop keeps polling every 100 ms.
                            break;
                        }

                        break;

                    case MaintenanceState.UserCancel:
                        // Cancels and forgets any recorded job, then leaves through Exit, so
                        // RunOneLevel returns false.
                        if (CurrentJobUri != null)
                        {
                            await DeviceManager.DeviceOperationService.CancelPrintJob(Device, CurrentJobUri);
                            CurrentJobUri = null;
                        }

                        CurrentState = MaintenanceState.Exit;
                        break;

                    case MaintenanceState.FailDisplayError:
                        // This state, WaitingOnJobDisplayError and FailPrinterOffLine only
                        // redisplay an error dialog, so once the loop reaches them RunOneLevel
                        // returns only after CurrentState is changed outside the loop.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        break;

                    case MaintenanceState.WaitingOnJobDisplayError:
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                                Status,
                                ResourceInstance.GetString("FixProblemAndRetry"),
                                ButtonType.Exit,
                                CurrentJobUri);

                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.WaitingOnJobGetDeviceStatus:
                        // After an aborted or canceled job, the status read only chooses which
                        // error dialog follows: offline if the read fails, otherwise the retry
                        // dialog.
                        await _pmVm.HideErrorDialog(true);  // close any activeInformation dialogs
                        if (!await GetDeviceStatus())
                        {
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.WaitingOnJobDisplayError;
                        }

                        break;

                    case MaintenanceState.FailGetDeviceStatus:
                        // Reached when no job URI was obtained; it makes the same split between
                        // the offline dialog and the generic failure dialog.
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
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetry"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.Done:
                        // The only success exit: it closes both dialogs so Run starts its next
                        // state with none open.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.HideErrorDialog(true);
                        succeeded = true;
                        running = false;
                        break;

                    case MaintenanceState.Exit:
                        // Closes both dialogs and ends the loop with succeeded still false.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.HideErrorDialog(true);
                        running = false;
                        break;
                    default:
                        break;
                }
            }

            return succeeded;
        }
    }
}
