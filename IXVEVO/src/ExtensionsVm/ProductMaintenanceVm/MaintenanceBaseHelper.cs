/*
 * Holds the state and device plumbing shared by maintenance helpers: a CurrentState property that
 * records its previous value, the last queried status and error, and the current job's URI. Its
 * protected methods start an internal print job, check whether firmware jobs are idle and refresh
 * device status. A one-shot status monitor moves CurrentState when a watched job finishes, fails,
 * is canceled or the device sleeps. That callback runs on the UI thread and acts only while the
 * state is WaitingOnJobDone.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    public class MaintenanceBaseHelper
    {
        MaintenanceState _currentState;
        private readonly IInternalPrintService _intPrintServiceProvider;

        public IResourceInstance ResourceInstance { get; set; }
        public ILogHelper Logger { get; set; }
        public IDeviceManager DeviceManager { get; set; }
        public DeviceDataContract Device { get; set; }

        public MaintenanceState CurrentState
        {
            get { return _currentState; }
            // Every assignment, even of the same value, copies the old state into PreviousState.
            set
            {
                PreviousState = _currentState;
                _currentState = value;
            }
        }

        public MaintenanceState PreviousState { get; set; }

        public StatusType CurrentError { get; set; }

        public StatusType CurrentStatus { get; set; }

        public string CurrentJobUri { get; set; }

        public IDeviceStatus Status { get; set; }

        public string CurrentSessionUri { get; set; }

        public PenAlignmentMode CurrentPenAlignmentMode { get; set; }

        /// <summary>
        /// CurrentError when a status query found no error: GetDeviceStatus leaves UnknownCondition.
        /// </summary>
        protected const int SuccessStatus = (int)StatusType.UnknownCondition;

        /// <summary>
        /// Pause of a state machine between two passes while a job runs.
        /// </summary>
        protected const int MonitorDelayMsecs = 250;

        public MaintenanceBaseHelper(IResourceInstance resourceInstance, IDeviceManager deviceManager, IInternalPrintService internalPrintServiceProvider, IDeviceStatus status, ILogHelper logger = null)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            DeviceManager = deviceManager;
            // Device keeps the item selected at construction; print-job and idle calls use it,
            // while monitoring and error checks read DeviceManager.SelectedItem each time.
            Device = DeviceManager.SelectedItem;
            Logger = logger;

            // A null resource instance is accepted and leaves ResourceInstance unset.
            if (resourceInstance != null)
            {
                ResourceInstance = resourceInstance;
            }

            if (internalPrintServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(internalPrintServiceProvider));
            }
            _intPrintServiceProvider = internalPrintServiceProvider;

            if (status == null)
            {
                throw new ArgumentNullException(nameof(status));
            }
            Status = status;

            CurrentError = StatusType.UnknownCondition;
            CurrentStatus = StatusType.UnknownCondition;
        }

        protected async Task<bool> StartInternalPrintJob(InternalPrintPageType internalPrintJobType)
        {
            // The job id is the page type's enum name.
            var reportInfo = new ReportsInfo { Id = internalPrintJobType.ToString(), InternalPrintPage = internalPrintJobType };

            // The callback stores the job URI that monitoring and cancel later read; the returned
            // bool says whether the job was started.
            return await DeviceManager.DeviceOperationService.InitiateInternalPrintJob(Device, reportInfo, value => { CurrentJobUri = value; }, null, null);
        }

        /// <summary>
        /// The result says whether the query worked; idleness comes only through setIsIdle, so
        /// callers must check both.
        /// </summary>
        protected async Task<bool> IsDeviceIdle(Action<bool> setIsIdle)
        {
            return await DeviceManager.DeviceOperationService.AreAllJobsInJobCategoryIdle(Device, FWJobCategory.Id, setIsIdle);
        }

        protected async Task<bool> GetDeviceStatus()
        {
            bool success = false;

            // ensure that we toss any cached status details
            CurrentStatus = StatusType.UnknownCondition;
            CurrentError = StatusType.UnknownCondition;

            if (await Status.GetDeviceStatus(Device,ProtocolType.V3))
            {
                // A reply with an empty product status list returns false but leaves both values
                // at UnknownCondition, unlike a failed query.
                if (Status.ProductStatusList != null && Status.ProductStatusList.Count > 0)
                {
                    success = true;
                    CurrentStatus = Status.CurrentStatus;

                    if (Status.IsError)
                    {
                        CurrentError = Status.CurrentError;
                    }
                    else if (CurrentJobUri != null)
                    {
                        if (await _intPrintServiceProvider.IsDeviceInErrorCondition(DeviceManager.SelectedItem)  &&
                            CurrentState == MaintenanceState.WaitingOnJobGetDeviceStatus)
                        {
                            CurrentState = MaintenanceState.Exit;
                        }
                    }
                }
            }
            else
            {
                // A failed query shows up as InitializationFailed, so callers that switch on
                // CurrentError treat it as an error.
                CurrentError = StatusType.InitializationFailed;
            }
            return success;
        }

        protected void BeginMonitorDeviceStatus(StatusTransition toState, TimeSpan pollingInterval, int duration)
        {
            // Subscribing before monitoring starts ensures no early callback is missed; the
            // handler removes itself on its first call.
            _intPrintServiceProvider.StatusMonitorCallBackEvent += NotifyDeviceStatus;
            _intPrintServiceProvider.BeginMonitorStatus(DeviceManager.SelectedItem, Status, CurrentJobUri, toState, pollingInterval, duration);
        }

        /// <summary>
        /// Runs on the UI thread so its state changes do not race the state-machine loops. Only the
        /// first event of each monitoring run is handled; if the state is not WaitingOnJobDone
        /// then, the event is ignored and no more arrive.
        /// </summary>
        private async void NotifyDeviceStatus(object sender, EventArgs e)
        {
            await AsyncUiContext.Default.ExecuteOnUiThread(() => {
            _intPrintServiceProvider.StatusMonitorCallBackEvent -= NotifyDeviceStatus;

            if (e != null)
            {
                StatusType status = ((StatusMonitorEventArgs)e).Status;
                StatusType ledmStatus = ((StatusMonitorEventArgs)e).LedmStatus;
                bool isErrorStatus = ((StatusMonitorEventArgs)e).IsErrorStatus;
                string ioRef = ((StatusMonitorEventArgs)e).IoRef;
                var alertDetailsRefference = ((StatusMonitorEventArgs)e).AlertDetails;
                // An error outranks the LEDM status; the error, and the I/O reference and alert
                // details when present, are copied into Status for the error dialog.
                if (isErrorStatus)
                {
                    if (CurrentState == MaintenanceState.WaitingOnJobDone)
                    {
                        CurrentError = status;
                        Status.CurrentError = status;
                        if (ioRef != null)
                        {
                            Status.IoRef = ioRef;
                        }
                        if (alertDetailsRefference != null)
                        {
                            Status.AlertDetails = alertDetailsRefference;
                        }
                        CurrentState = MaintenanceState.WaitingOnJobDisplayError;
                        return;
                    }
                }
                else if (ledmStatus == StatusType.PowerSaveSleepMode)
                {
                    if (CurrentState == MaintenanceState.WaitingOnJobDone)
                    {
                        CurrentState = MaintenanceState.FrontPanelInterventionNeeded;
                        return;
                    }
                }
                else if (ledmStatus == StatusType.Done)
                {
                    if (CurrentState == MaintenanceState.WaitingOnJobDone)
                    {
                        CurrentState = MaintenanceState.Done;
                        return;
                    }
                }
                else if (ledmStatus == StatusType.CanceledStatus)
                {
                    if (_currentState == MaintenanceState.WaitingOnJobDone)
                    {
                        CurrentState = MaintenanceState.UserCancel;
                    }
                }
            }
            });
        }
    }
}
