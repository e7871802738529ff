using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// Keeps the selected printer, the user's recent printers (AppUserDevices), the printers of
    /// other accounts (OtherUserDevices) and the ones found in this session, and stores them.
    /// </summary>
    public interface IDeviceManager
    {
        ILogHelper Logger { get; }

        IDeviceOperation DeviceOperationService { get; }

        IDeviceDiscoveryService DeviceDiscoveryService { get; }

        IDeviceWatcher DeviceWatcher { get; }

        ICloudDeviceManager CloudDeviceManager { get; }

        /// <summary>
        /// Follows the printer while it prints one of its own pages.
        /// </summary>
        IInternalPrintService InternalPrintService { get; }

        IRawCallService RawCallService { get; }

        IProductCharacteristicsService CharacteristicsService { get; }

        DeviceDataContract SelectedItem { get; set; }

        ObservableCollection<DeviceDataContract> AppUserDevices { get; }

        ObservableCollection<DeviceDataContract> OtherUserDevices { get; }

        ObservableCollection<DeviceDataContract> AllUserDevices { get; }

        ObservableCollection<DeviceDataContract> DiscoveredOrBeaconingDevices { get; }

        Task<bool> LoadApplicationDevicesAsync(bool refresh = false, bool all = false, string tenancyId = null, bool isPersonal = false);

        Task<bool> SaveApplicationDevicesAsync();

        Task ForgetSelectedDeviceAsync(bool save = true);

        Task<bool> IsRecentDevice(DeviceDataContract device);

        Task<DeviceDataContract> FindDeviceInAllRecents(DeviceDataContract device);

        DeviceDataContract AddDdcToDeviceManager(DeviceDataContract device);

        Task<bool> GetProductCharacteristics(DeviceDataContract device, string modelName, bool forceRead = false, bool updateRecents = false, bool readFromDevice = true);

        Task<bool> UpdateNetworkInformation(DeviceDataContract device);

        Task UpdateInstalledDevices();

        /// <summary>
        /// A new status holder that reads through this manager's device operations.
        /// </summary>
        IDeviceStatus CreateDeviceStatus();
    }
}
