using IXVEVO.Jarvis.DeviceSvcs.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.SolutionFinderService.Abstractions;

namespace IXVEVO.SolutionFinderService.Abstractions
{
    /// <summary>
    /// Printer Status with unique printer identifier
    /// </summary>
    public interface IDeviceStatusInfo : IDeciveStatus
    {
        /// <summary>
        /// Gets or sets the display name string.
        /// </summary>
        /// <value>
        /// The displayname.
        /// </value>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the model name.
        /// </summary>
        /// <value>
        /// The model name.
        /// </value>
        string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the service identifier shared with Eden/ESPStatus service.
        /// </summary>
        /// <returns></returns>
        string ServiceId { get; set; }

        /// <summary>
        /// The product number that identifies the versions of the model within the series.  SKU.
        /// </summary>
        /// <value>
        /// The product number
        /// </value>
        string ProductNumber { get; set; }

        /// <summary>
        /// Firmware version of the device
        /// </summary>
        /// <value>
        /// The fw version.
        /// </value>
        string FirmwareVersion { get; set; }

        /// <summary>
        /// Indicates in device has network connection
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is network connected; otherwise, <c>false</c>.
        /// </value>
        bool IsNetworkConnected { get; set; }
    }
}

namespace IXVEVO.SolutionFinderService
{
    /// <summary>
    /// General printer status information, derived from AEM and printer network state APIs
    /// </summary>
    public class DeviceStatusInfo : IDeviceStatusInfo
    {
        /// <summary>
        /// Status defaults to ONLINE until a caller sets another value.
        /// </summary>
        public DeviceStatusInfo()
        {
            Status = StatusType.ONLINE;
        }
        /// <summary>
        /// Gets or sets the display name string.
        /// </summary>
        /// <value>
        /// The displayname.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the model name.
        /// </summary>
        /// <value>
        /// The model name.
        /// </value>
        public string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the service identifier shared with Eden/ESPStatus service.
        /// </summary>
        /// <returns></returns>
        public string ServiceId { get; set; }

        /// <summary>
        /// The product number that identifies the versions of the model within the series.  SKU.
        /// </summary>
        /// <value>
        /// The product number
        /// </value>
        public string ProductNumber { get; set; }

        /// <summary>
        /// Gets the status  as defined by IXVEVO.Jarvis.DeviceSvcs.Definitions.StatusType.DeciveStatus
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public StatusType Status { get; set; }

        /// <summary>
        /// Firmware version of the device
        /// </summary>
        /// <value>
        /// The fw version.
        /// </value>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Indicates in device has network connection
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is network connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsNetworkConnected { get; set; }
    }
}
