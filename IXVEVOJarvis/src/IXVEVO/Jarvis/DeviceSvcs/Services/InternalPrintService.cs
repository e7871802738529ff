/*
 * Watches a printer until a requested status transition occurs and reports the outcome through an
 * event. BeginMonitorStatus returns at once and runs MonitorStatus on the thread pool.
 * MonitorStatus polls the caller's IDeviceStatus over LEDM and, when a job URI is given, the job
 * state through the device operation. On each read it checks for an error first, then for sleep
 * mode, then for the condition that toState asks for. Its single result, or an UnknownCondition
 * error if it throws, is raised once on the pool thread.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs.Services
{
    public class InternalPrintService : IInternalPrintService
    {
        private readonly IDeviceOperation _deviceOperation;
        private readonly ILogHelper _logger;

        public InternalPrintService(IDeviceOperation deviceOperation, ILogHelper logger)
        {
            _deviceOperation = deviceOperation;
            _logger = logger;
        }

        public event EventHandler StatusMonitorCallBackEvent;

        /// <summary>
        /// The event fires on a thread-pool thread, not on the caller's thread.
        /// </summary>
        public void BeginMonitorStatus(DeviceDataContract device, IDeviceStatus status, string jobUri, StatusTransition toState, TimeSpan pollingInterval, int duration)
        {
            Task.Run(async () =>
            {
                StatusMonitorEventArgs result;
                try
                {
                    result = await MonitorStatus(device, status, jobUri, toState, pollingInterval, duration).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogException("BeginMonitorStatus", ex);
                    result = new StatusMonitorEventArgs { IsErrorStatus = true, Status = StatusType.UnknownCondition, LedmStatus = StatusType.UnknownCondition };
                }
                // Only handlers subscribed at this moment receive the result.
                StatusMonitorCallBackEvent?.Invoke(this, result);
            });
        }

        public async Task<bool> IsDeviceInErrorCondition(DeviceDataContract device)
        {
            // Each call creates a fresh DeviceStatus, so nothing is shared with running monitors;
            // a failed read counts as no error.
            var status = new DeviceStatus(_deviceOperation);
            return await status.GetDeviceStatus(device, ProtocolType.Ledm).ConfigureAwait(false) && status.IsError;
        }

        private async Task<StatusMonitorEventArgs> MonitorStatus(DeviceDataContract device, IDeviceStatus status, string jobUri, StatusTransition toState, TimeSpan pollingInterval, int duration)
        {
            var watch = Stopwatch.StartNew();
            bool wasBusy = false;
            // last is the most recent status read successfully; it stays Unknown if no read
            // succeeds before the timeout.
            StatusType last = StatusType.Unknown;
            while (true)
            {
                // A failed read ends nothing; the loop goes straight to the timeout check and
                // waits.
                if (await status.GetDeviceStatus(device, ProtocolType.Ledm).ConfigureAwait(false))
                {
                    last = status.CurrentStatus;
                    // An error ends a monitor whatever toState is.
                    if (status.IsError)
                    {
                        return new StatusMonitorEventArgs
                        {
                            IsErrorStatus = true,
                            Status = status.CurrentError,
                            LedmStatus = status.CurrentStatus,
                            IoRef = status.IoRef,
                            AlertDetails = status.AlertDetails,
                        };
                    }
                    // Sleep mode ends the watch for every target except PrinterError, which has no
                    // case below and so ends only on an error or a timeout.
                    if (status.CurrentStatus == StatusType.PowerSaveSleepMode && toState != StatusTransition.PrinterError)
                    {
                        return new StatusMonitorEventArgs { Status = status.CurrentStatus, LedmStatus = status.CurrentStatus };
                    }
                    bool ready = status.CurrentStatus == StatusType.Ready;
                    // Without a job URI the job state is not queried and stays Unknown.
                    FWJobState job = string.IsNullOrEmpty(jobUri) ? FWJobState.Unknown
                        : await _deviceOperation.GetJobState(device, jobUri, null).ConfigureAwait(false);
                    // All three states count as canceled; a canceled job ends every target below
                    // and is reported as CanceledStatus.
                    bool canceled = job == FWJobState.Canceled || job == FWJobState.Cancelled || job == FWJobState.Aborted;
                    switch (toState)
                    {
                        case StatusTransition.JobCompleteStatus:
                            // A Complete job with a printer not yet Ready keeps polling; once
                            // Ready, the printer's own status is returned.
                            if (canceled || ((job == FWJobState.Complete || string.IsNullOrEmpty(jobUri)) && ready))
                            {
                                return new StatusMonitorEventArgs { Status = status.CurrentStatus, LedmStatus = canceled ? StatusType.CanceledStatus : status.CurrentStatus };
                            }
                            break;
                        case StatusTransition.JobEnd:
                        case StatusTransition.Done:
                            // Here a Complete job ends the wait whether or not the printer is
                            // ready; Ready alone counts only when no job is tracked.
                            if (canceled || job == FWJobState.Complete || (string.IsNullOrEmpty(jobUri) && ready))
                            {
                                return new StatusMonitorEventArgs { Status = status.CurrentStatus, LedmStatus = canceled ? StatusType.CanceledStatus : StatusType.Done };
                            }
                            break;
                        case StatusTransition.FromPrintingToIdle:
                            // wasBusy latches on the first successful non-Ready read, so only a
                            // Ready after some non-Ready read ends the wait; a printer that is
                            // Ready from the start never ends it this way.
                            wasBusy |= !ready;
                            if (canceled || (wasBusy && ready))
                            {
                                return new StatusMonitorEventArgs { Status = status.CurrentStatus, LedmStatus = canceled ? StatusType.CanceledStatus : StatusType.Done };
                            }
                            break;
                    }
                }
                // Stops before a poll that would overshoot: with duration 10000 and an interval of
                // 2000 ms, a check at 8500 ms gives 10500 > 10000 and ends now. A duration shorter
                // than the interval allows a single read.
                if (watch.ElapsedMilliseconds + pollingInterval.TotalMilliseconds > duration)
                {
                    _logger?.LogInfo(LogLevel.Info, $"status monitor for {toState} ended after {duration} ms");
                    // A timeout is not marked as an error; it carries the last status read.
                    return new StatusMonitorEventArgs { Status = last, LedmStatus = last };
                }
                await Task.Delay(pollingInterval).ConfigureAwait(false);
            }
        }
    }
}
