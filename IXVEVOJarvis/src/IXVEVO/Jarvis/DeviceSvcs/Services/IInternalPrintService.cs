using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs.Services
{
    /// <summary>
    /// What a status monitor waits for.
    /// </summary>
    public enum StatusTransition
    {
        /// <summary>The job completed and the printer is ready again.</summary>
        JobCompleteStatus,
        /// <summary>The job ended, done or canceled.</summary>
        JobEnd,
        /// <summary>As JobEnd.</summary>
        Done,
        /// <summary>The printer was busy and is ready again.</summary>
        FromPrintingToIdle,
        /// <summary>The printer reports an error.</summary>
        PrinterError,
    }

    /// <summary>
    /// The outcome of a status monitor. IsErrorStatus tells an error (Status, IoRef and
    /// AlertDetails describe it); otherwise LedmStatus is Done, CanceledStatus, or the printer's status.
    /// </summary>
    public class StatusMonitorEventArgs : EventArgs
    {
        public StatusType Status { get; set; }

        public StatusType LedmStatus { get; set; }

        public bool IsErrorStatus { get; set; }

        public string IoRef { get; set; }

        public ProductAlertDetails AlertDetails { get; set; }
    }

    /// <summary>
    /// Follows a printer while it prints one of its own pages.
    /// </summary>
    public interface IInternalPrintService
    {
        /// <summary>
        /// Raised once for each BeginMonitorStatus, with StatusMonitorEventArgs.
        /// </summary>
        event EventHandler StatusMonitorCallBackEvent;

        /// <summary>
        /// Reads the printer's status (into status) and the job's state every pollingInterval until
        /// toState is reached, the printer reports an error, or duration milliseconds passed.
        /// </summary>
        void BeginMonitorStatus(DeviceDataContract device, IDeviceStatus status, string jobUri, StatusTransition toState, TimeSpan pollingInterval, int duration);

        Task<bool> IsDeviceInErrorCondition(DeviceDataContract device);
    }
}
