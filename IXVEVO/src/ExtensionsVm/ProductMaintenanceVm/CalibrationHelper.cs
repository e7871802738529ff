/*
 * Runs a printer calibration as a state machine: it checks device status, starts an internal
 * calibration-page print job, monitors it, and shows information or error dialogs through the
 * product-maintenance view model. Run loops on CurrentState, which is kept in the base class along
 * with CurrentError, CurrentStatus, Status and CurrentJobUri, and each case reads or writes that
 * shared state. Several cases only show a dialog and leave CurrentState as it is, so the loop
 * keeps re-entering them until CurrentState is set outside the switch. The loop ends only when the
 * Exit case runs.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using IXVEVO.SmartAppChimera.Definitions;

namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
        /// <summary>
        /// Adds a view model for dialogs and an internal print service to the shared maintenance
        /// base, and exposes the calibration flow through Run.
        /// </summary>
        public class CalibrationHelper : MaintenanceBaseHelper, IMaintenanceHelper
        {
                /// <summary>
                /// View model that every dialog call in Run goes through.
                /// </summary>
                private readonly IProductMaintenanceViewModel _pmVm;
                /// <summary>
                /// Held here as well as passed to the base, so that Run can ask it whether the
                /// device is in an error condition.
                /// </summary>
                private readonly IInternalPrintService _intPrintServiceProvider;

                /// <summary>
                /// The logger is optional; Run reaches it with ?. so a null logger only skips
                /// logging.
                /// </summary>
                public CalibrationHelper(IProductMaintenanceViewModel pmVm, IResourceInstance resourceInstance, IDeviceManager deviceManager, IInternalPrintService intPrintServiceProvider, IDeviceStatus status, ILogHelper logger = null)
                    : base(resourceInstance, deviceManager, intPrintServiceProvider, status, logger)
                {
                        // The base constructor has already run at this point, so these checks
                        // happen after the base has received its arguments.
                        if (pmVm == null)
                        {
                                throw new ArgumentNullException("pmVm");
                        }
                        _pmVm = pmVm;
                        if (intPrintServiceProvider == null)
                        {
                                throw new ArgumentNullException("intPrintServiceProvider");
                        }
                        _intPrintServiceProvider = intPrintServiceProvider;
                }

                public async Task Run()
                {
                        bool running = true;
                        // Each call to Run starts from CheckDeviceStatus, whatever state an
                        // earlier run ended in.
                        PreviousState = MaintenanceState.Unknown;
                        CurrentState = MaintenanceState.CheckDeviceStatus;
                        // Only the Exit case clears running, so every path out of the loop goes
                        // through Exit and hides both dialogs.
                        while (running)
                        {
                                switch (CurrentState)
                                {
                                        case MaintenanceState.CheckDeviceStatus:
                                                await GetDeviceStatus();
                                                // Only a device with no current error goes on to
                                                // print; any error goes straight to the exit-style
                                                // error dialog.
                                                if (CurrentError == DeviceErrorsEnum.NONE)
                                                {
                                                        CurrentState = MaintenanceState.StartLaserCalibration;
                                                }
                                                else
                                                {
                                                        CurrentState = MaintenanceState.FailDisplayError;
                                                }
                                                break;

                                        case MaintenanceState.StartLaserCalibration:
                                                // Any error dialog from a previous attempt is hidden
                                                // before the print job is started.
                                                await _pmVm.HideErrorDialog(true);
                                                try
                                                {
                                                        // A false result means the job could not be started;
                                                        // the device status is then checked again to tell an
                                                        // offline printer apart from other failures.
                                                        if (await StartInternalPrintJob(InternalPrintPageType.CalibrationPage))
                                                        {
                                                                CurrentState = MaintenanceState.StartMonitorJob;
                                                        }
                                                        else
                                                        {
                                                                CurrentState = MaintenanceState.FailGetDeviceStatus;
                                                        }
                                                }
                                                catch (OperationCanceledException e)
                                                {
                                                        Logger?.LogException("", e);
                                                }
                                                break;

                                        case MaintenanceState.StartMonitorJob:
                                                // The state is set before monitoring starts, so this
                                                // case writes nothing to CurrentState once the
                                                // monitor is running.
                                                CurrentState = MaintenanceState.WaitingOnJobDone;
                                                BeginMonitorDeviceStatus(StatusTransition.JobEnd, TimeSpan.FromSeconds(2), 300000);
                                                break;

                                        case MaintenanceState.WaitingOnJobDone:
                                                // CurrentState is not changed here, so the
                                                // in-progress information dialog is shown again on
                                                // each pass until something outside this case moves
                                                // the state on.
                                                await _pmVm.DisplayInformationDialog(true, CurrentJobUri, false);
                                                break;

                                        case MaintenanceState.UserCancel:
                                                // A cancel request with no job started skips the
                                                // device call and goes straight to Exit.
                                                if (CurrentJobUri != null)
                                                {
                                                        try
                                                        {
                                                                await DeviceManager.DeviceOperationService.CancelPrintJob(DeviceManager.SelectedItem, CurrentJobUri);
                                                        }
                                                        catch (OperationCanceledException e)
                                                        {
                                                                Logger?.LogException("", e);
                                                        }
                                                        // The job URI is cleared even when the cancel call
                                                        // was cancelled, so later dialogs are not given a
                                                        // job that was abandoned.
                                                        CurrentJobUri = null;
                                                }
                                                CurrentState = MaintenanceState.Exit;
                                                break;

                                        case MaintenanceState.FailDisplayError:
                                                await _pmVm.HideInformationDialog(true);
                                                // Uses the Exit button and the "FixProblemAndRetry"
                                                // text, unlike the in-job error below, which offers
                                                // Back with "FixAndTryAgain".
                                                await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("FixProblemAndRetry"), ButtonType.Exit, CurrentJobUri);
                                                break;

                                        case MaintenanceState.WaitingOnJobDisplayError:
                                                await _pmVm.HideInformationDialog(true);
                                                await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("FixAndTryAgain"), ButtonType.Back, CurrentJobUri);
                                                break;

                                        case MaintenanceState.WaitingOnJobGetDeviceStatus:
                                                // The checks run in order: an unreachable device
                                                // first, then any error, then completion. For
                                                // example, if the status read works, CurrentError is
                                                // NONE, the print service reports no error condition
                                                // and the status is PrintingCompleted, the state
                                                // becomes Done.
                                                if (!await GetDeviceStatus())
                                                {
                                                        CurrentState = MaintenanceState.FailPrinterOffLine;
                                                }
                                                else if (CurrentError != DeviceErrorsEnum.NONE || await _intPrintServiceProvider.IsDeviceInErrorCondition(DeviceManager.SelectedItem))
                                                {
                                                        CurrentState = MaintenanceState.Exit;
                                                }
                                                else if (CurrentStatus == DeviceStatus.PrintingCompleted)
                                                {
                                                        CurrentState = MaintenanceState.Done;
                                                }
                                                else
                                                {
                                                        // Anything short of completion without an error
                                                        // returns to waiting, so the job keeps being
                                                        // watched.
                                                        CurrentState = MaintenanceState.WaitingOnJobDone;
                                                }
                                                break;

                                        case MaintenanceState.FailGetDeviceStatus:
                                                // Reached when a print job could not be started. A
                                                // failed status read means the printer is offline; a
                                                // successful one shows the general error dialog.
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
                                                await _pmVm.DisplayErrorDialog(Status, ResourceInstance.GetString("FixProblemAndRetry"), ButtonType.Exit, CurrentJobUri);
                                                break;

                                        case MaintenanceState.Done:
                                                // Passing false in place of the true used while
                                                // waiting switches the information dialog to its
                                                // finished form. CurrentState is left unchanged
                                                // here.
                                                await _pmVm.DisplayInformationDialog(false, CurrentJobUri, false);
                                                break;

                                        case MaintenanceState.Exit:
                                                await _pmVm.HideInformationDialog(true);
                                                await _pmVm.HideErrorDialog(true);
                                                // Clearing this flag ends the while loop once the
                                                // break runs, which completes the Task returned by
                                                // Run.
                                                running = false;
                                                break;

                                        // A state with no case here changes nothing, so the loop
                                        // keeps passing through it until CurrentState is changed
                                        // elsewhere.
                                        default:
                                                break;
                                }
                        }
                }
        }
}
