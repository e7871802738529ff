/*
 * Drives an automatic pen alignment as a polling state machine. Run first checks that no automatic
 * calibration is already running and reads the device status. It then starts the calibration job
 * through the device operation service and shows progress while a status monitor watches the job.
 * The states, CurrentJobUri, CurrentError, CurrentStatus and Status all belong to
 * MaintenanceBaseHelper and are shared with its monitoring code, and the view model _pmVm shows or
 * hides every dialog. Several states only redisplay a dialog, and the loop ends only in Exit,
 * which Run itself enters only from UserCancel or WaitingOnJobGetDeviceStatus.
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
    /// Class PenAlignmentAuto provides advanced support for doing auto alignment for printers
    /// and has overrides to support each state machine for manual and auto alignments.
    /// This state machine controls operations when VM.Core auto sets alignment states
    /// for a device or product when not setting them manually.
    /// </summary>
    /// <seealso cref="IXVEVO.ExtensionsVm.ProductMaintenanceVm.MaintenanceBaseHelper" />
    public class PenAlignmentAutoHelper : MaintenanceBaseHelper, IMaintenanceHelper
    {
        /// <summary>
        /// Supplies the current device and strings and shows or hides the alignment dialogs; it is
        /// required, so the constructor rejects null.
        /// </summary>
        private readonly IProductMaintenanceViewModel _pmVm;
        /// <summary>
        /// Used in WaitingOnJobGetDeviceStatus to ask whether the selected device is in an internal
        /// error condition, which ends the run even when CurrentError reports success.
        /// </summary>
        private readonly IInternalPrintService _intPrintServiceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="PenAlignmentAutoHelper"/> class.
        /// </summary>
        /// <param name="pmVm">The pm vm.</param>
        /// <param name="resourceInstance">The resource instance.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="intPrintServiceProvider">The device internal print service. Needed to detect internal errors.</param>
        /// <param name="status">The status.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">
        /// pmVm or intPrintServiceProvider
        /// </exception>
        public PenAlignmentAutoHelper(IProductMaintenanceViewModel pmVm, IResourceInstance resourceInstance, IDeviceManager deviceManager, IInternalPrintService intPrintServiceProvider, IDeviceStatus status, ILogHelper logger = null)
            : base(resourceInstance, deviceManager, intPrintServiceProvider, status, logger)
        {
            if (pmVm == null)
            {
                throw new ArgumentNullException(nameof(pmVm));
            }

            _pmVm = pmVm;
            // Both start at SuccessStatus, so the error comparisons in Run see success until a
            // status read changes them.
            CurrentError = (StatusType)SuccessStatus;
            CurrentStatus = (StatusType)SuccessStatus;

            if (intPrintServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(intPrintServiceProvider));
            }

            _intPrintServiceProvider = intPrintServiceProvider;
        }

        /// <summary>
        /// Runs this Auto Alignment state machine.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Run()
        {
            // The loop's only exit flag, cleared only in the Exit state.
            bool running = true;
            // Run always restarts at the calibration check, whatever state an earlier run left
            // behind.
            PreviousState = MaintenanceState.Unknown;
            CurrentState = MaintenanceState.CheckPenAlignmentCalibrationState;

            while (running)
            {
                switch (CurrentState)
                {
                    case MaintenanceState.CheckPenAlignmentCalibrationState:
                        // Only InProgressAuto counts as a clash here; any other calibration state,
                        // including the manual ones, lets the run go on to the status check.
                        if (await DeviceManager.DeviceOperationService.GetCalibrationState((DeviceDataContract)_pmVm.CurrentDevice) == PenCalibrationState.InProgressAuto)
                        {
                            CurrentState = MaintenanceState.AnotherCalibrationInProgress;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.CheckDeviceStatus;
                        }

                        break;

                    case MaintenanceState.AnotherCalibrationInProgress:
                        // Nothing in Run moves on from this state, so the error dialog is shown
                        // again on every pass until CurrentState is changed outside this loop.
                        await _pmVm.DisplayErrorDialog(
                            _pmVm.GetString("AlignmentProgress_Title"), // no region api
                            ResourceInstance.GetString("AlignmentError_AnotherAlignmentInProgress"),
                            ButtonType.Back,
                            CurrentJobUri);
                        break;

                    case MaintenanceState.CheckDeviceStatus:
                        await GetDeviceStatus();
                        // The branch rests on CurrentError, not on the bool that GetDeviceStatus
                        // returns; any value other than SuccessStatus leads to the failure dialog.
                        if ((int)CurrentError == SuccessStatus)
                        {
                            CurrentState = MaintenanceState.StartPenAlingnmentPage;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.FailDisplayError;
                        }

                        break;

                    case MaintenanceState.StartPenAlingnmentPage:
                        try
                        {
                            // The returned job URI marks the started calibration, and null is
                            // passed as the session URI. A canceled call is only logged and leaves
                            // CurrentJobUri at its earlier value, so the check below picks the
                            // next state; any other exception leaves Run.
                            CurrentJobUri = await DeviceManager.DeviceOperationService.SetCalibrationState((DeviceDataContract)_pmVm.CurrentDevice, PenCalibrationState.InProgressAuto, null);
                        }
                        catch (OperationCanceledException oce)
                        {
                            Logger?.LogException(string.Empty, oce);
                        }

                        // A null or empty job URI means no job was started, so the status is read
                        // again to choose between the offline dialog and the generic failure
                        // dialog.
                        if (string.IsNullOrEmpty(CurrentJobUri))
                        {
                            CurrentState = MaintenanceState.FailGetDeviceStatus;
                        }
                        else
                        {
                            await _pmVm.HideErrorDialog(true); // close any activeInformation dialogs
                            CurrentState = MaintenanceState.StartMonitorJob;
                        }

                        break;

                    case MaintenanceState.StartMonitorJob:
                        // The state is set before monitoring starts, so any state the monitor
                        // writes afterwards is not overwritten by this assignment. The monitor
                        // watches for a printer error or completion and polls every two seconds.
                        CurrentState = MaintenanceState.WaitingOnJobDone;
                        BeginMonitorDeviceStatus(StatusTransition.PrinterError | StatusTransition.Done, TimeSpan.FromSeconds(2), 300000); // wait up to 5 minutes
                        break;

                    case MaintenanceState.WaitingOnJobDone:
                        // Run never leaves this state itself; each pass redisplays the in-progress
                        // dialog and sleeps MonitorDelayMsecs until CurrentState is changed.
                        await _pmVm.DisplayInformationDialog(true, CurrentJobUri, false);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.UserCancel:
                        // The job is canceled and forgotten only when one was recorded; either way
                        // the run then exits.
                        if (CurrentJobUri != null)
                        {
                            await DeviceManager.DeviceOperationService.CancelPrintJob((DeviceDataContract)_pmVm.CurrentDevice, CurrentJobUri);
                            CurrentJobUri = null;
                        }

                        CurrentState = MaintenanceState.Exit;
                        break;

                    case MaintenanceState.FailDisplayError:
                        await _pmVm.HideInformationDialog(true);
                        // Paper out gets its own message; every other error gets the generic retry
                        // text, with Status as the dialog title.
                        if (CurrentError == StatusType.WarningPaperOut)
                        {
                            await _pmVm.DisplayErrorDialog(
                                Status,
                                ResourceInstance.GetString("AlignmentError_UnableToPerform"),
                                ButtonType.Exit,
                                CurrentJobUri);
                        }
                        else
                        {
                            await _pmVm.DisplayErrorDialog(
                                Status,
                                ResourceInstance.GetString("FixProblemAndRetry"),
                                ButtonType.Exit,
                                CurrentJobUri);
                        }

                        break;

                    // This state and WaitingOnJobGetDeviceStatus are never assigned inside Run, so
                    // they are entered only when CurrentState is set from outside the loop; this
                    // one repeats its dialog every MonitorDelayMsecs.
                    case MaintenanceState.WaitingOnJobDisplayError:
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                                Status,
                                ResourceInstance.GetString("FixAndTryAgain"),
                                ButtonType.Back,
                                CurrentJobUri);

                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.WaitingOnJobGetDeviceStatus:
                        // A failed status read means the printer is treated as offline. A reported
                        // error, or an internal error on DeviceManager.SelectedItem, ends the run
                        // without an error dialog. A test page that is still printing sends the
                        // loop back to waiting, and anything else counts as done.
                        if (!await GetDeviceStatus())
                        {
                            CurrentState = MaintenanceState.FailPrinterOffLine;
                        }
                        else if ((int)CurrentError != SuccessStatus || (await _intPrintServiceProvider.IsDeviceInErrorCondition(DeviceManager.SelectedItem)))
                        {
                            CurrentState = MaintenanceState.Exit;
                        }
                        else if (CurrentStatus == StatusType.PrintTestPageRunning)
                        {
                            CurrentState = MaintenanceState.WaitingOnJobDone;
                        }
                        else
                        {
                            CurrentState = MaintenanceState.Done;
                        }

                        break;

                    case MaintenanceState.FailGetDeviceStatus:
                        // Reached when no job URI came back: an unreadable status leads to the
                        // offline dialog, and a readable one leads to FailDisplayError, which
                        // shows the status text.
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
                        // The offline state stays put, redisplaying its dialog and waiting
                        // MonitorDelayMsecs on every pass until CurrentState changes.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.DisplayErrorDialog(
                            Status,
                            ResourceInstance.GetString("FixProblemAndRetryy"),
                            ButtonType.Exit,
                            CurrentJobUri);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.Done:
                        // Done redisplays the information dialog with false where the waiting
                        // state passes true, again on every pass, and never leaves by itself.
                        await _pmVm.DisplayInformationDialog(false, CurrentJobUri, false);
                        await Task.Delay(MonitorDelayMsecs);
                        break;

                    case MaintenanceState.Exit:
                        // Exit is the only state that clears running, and it hides both dialogs so
                        // none stays open after Run returns.
                        await _pmVm.HideInformationDialog(true);
                        await _pmVm.HideErrorDialog(true);
                        running = false;
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
