using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The last status read from a printer: its statuses, alerts, and the current status and error.
    /// </summary>
    public interface IDeviceStatus
    {
        List<ProductStatus> ProductStatusList { get; }

        ProductAlertTable AlertTable { get; }

        StatusType CurrentStatus { get; set; }

        /// <summary>
        /// The status last read, or NotConnected when the printer could not be read.
        /// </summary>
        StatusType SupportedCurrentStatus { get; }

        StatusType CurrentError { get; set; }

        bool IsError { get; }

        string IoRef { get; set; }

        ProductAlertDetails AlertDetails { get; set; }

        Task<bool> GetDeviceStatus(DeviceDataContract device, ProtocolType protocol);
    }

    public class DeviceStatus : IDeviceStatus
    {
        private static readonly AlertSeverity[] _errorSeverities = { AlertSeverity.Critical, AlertSeverity.FatalError, AlertSeverity.Error };
        private readonly IDeviceOperation _deviceOperation;
        private readonly ILogHelper _logHelper;

        /// <summary>
        /// The status a printer reports once it has finished printing: it is ready again.
        /// </summary>
        public const StatusType PrintingCompleted = StatusType.Ready;

        public DeviceStatus(IDeviceOperation deviceOperation)
        {
            _deviceOperation = deviceOperation;
        }

        public DeviceStatus(IDeviceOperation deviceOperation, ILogHelper logHelper) : this(deviceOperation)
        {
            _logHelper = logHelper;
        }

        public List<ProductStatus> ProductStatusList { get; private set; } = new List<ProductStatus>();

        public ProductAlertTable AlertTable { get; private set; }

        public StatusType CurrentStatus { get; set; }

        public StatusType SupportedCurrentStatus { get; private set; }

        public StatusType CurrentError { get; set; }

        public bool IsError => CurrentError != StatusType.Unknown;

        public string IoRef { get; set; }

        public ProductAlertDetails AlertDetails { get; set; }

        /// <summary>
        /// Reads ProductStatusDyn. CurrentStatus is the first status; CurrentError the alert of
        /// error severity with the highest priority (lowest number), or Unknown when there is none;
        /// an error whose alert id the program does not tell apart is the status the printer reports.
        /// IoRef is that error's string id (the alert's text in the program's alert table).
        /// </summary>
        public async Task<bool> GetDeviceStatus(DeviceDataContract device, ProtocolType protocol)
        {
            List<ProductStatus> statusList = null;
            ProductAlertTable alertTable = null;
            if (!await _deviceOperation.GetLedmStatusAndAlerts(device, s => statusList = s, a => alertTable = a).ConfigureAwait(false))
            {
                _logHelper?.LogError(() => $"no status from {device?.ModelName}");
                SupportedCurrentStatus = StatusType.NotConnected;
                return false;
            }
            ProductStatusList = statusList;
            AlertTable = alertTable;
            CurrentStatus = ToStatusType(statusList.FirstOrDefault()?.StatusCategory);
            SupportedCurrentStatus = CurrentStatus;
            var error = alertTable.ProductAlertsList
                .Where(a => _errorSeverities.Contains(a.Severity))
                .OrderBy(a => int.TryParse(a.Priority, out int priority) ? priority : int.MaxValue)
                .FirstOrDefault();
            CurrentError = error == null ? StatusType.Unknown
                : error.ProductStatusAlertId == ProductStatusAlertIDEnum.NoID ? CurrentStatus : ToStatusType(error.ProductStatusAlertId.ToString());
            AlertDetails = error?.ProductAlertDetails;
            IoRef = error?.StringId;
            return true;
        }

        public static StatusType ToStatusType(string name)
        {
            return !string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out StatusType status)
                && Enum.IsDefined(typeof(StatusType), status)
                ? status
                : StatusType.Unknown;
        }
    }
}
