using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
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
        /// The user's cloud printers; the program sets it at its start.
        /// </summary>
        IConnectedService ConnectedService { get; set; }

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

        DeviceDataContract AddDdcToDeviceManager(DiscoveredDevice device);

        Task<bool> GetProductCharacteristics(DeviceDataContract device, string modelName, bool forceRead = false, bool updateRecents = false, bool readFromDevice = true);

        Task<bool> UpdateNetworkInformation(DeviceDataContract device);

        Task UpdateInstalledDevices();

        /// <summary>
        /// Looks the device up among the signed-in user's cloud printers and marks it claimed or
        /// not; true, with the printer handed to setClaimedPrinter, when it is one of them.
        /// </summary>
        Task<bool> UpdateIsClaimedPrinter(DeviceDataContract device, Action<ConnectedRemotePrinter> setClaimedPrinter);

        /// <summary>
        /// As UpdateIsClaimedPrinter, for a printer reached through the cloud: marks it remote or not.
        /// </summary>
        Task<bool> UpdateIsRemotePrinter(DeviceDataContract device, Action<ConnectedRemotePrinter> setRemotePrinter);

        /// <summary>
        /// Fills what the device record lacks from the cloud's record of the printer.
        /// </summary>
        void UpdateDdcFromRemotePrinter(DeviceDataContract device, ConnectedRemotePrinter remotePrinter);

        /// <summary>
        /// Reads the user's cloud printers again (always when forceRefresh, else only when the user
        /// or tenancy changed) and updates the kept devices; true when a kept device changed.
        /// </summary>
        Task<bool> UpdateOnTokenChange(bool forceRefresh);

        /// <summary>
        /// Sign-ins and sign-outs update the devices (UpdateOnTokenChange) again.
        /// </summary>
        void EnableLoginChangedHandling();

        /// <summary>
        /// Sign-ins and sign-outs leave the devices alone until EnableLoginChangedHandling.
        /// </summary>
        void DisableLoginChangedHandling();

        /// <summary>
        /// A new status holder that reads through this manager's device operations.
        /// </summary>
        IDeviceStatus CreateDeviceStatus();
    }
}
