/*
 * Holds the application's device lists as observable collections and stores three of them through
 * IAppStorage, each as its own list. One semaphore guards both load and save, so a load and a save
 * never run at the same time. LoadApplicationDevicesAsync reads the recent, other-account and
 * selected lists, can move devices of another tenancy into the other list, and rebuilds
 * AllUserDevices from both. Discovery results enter DiscoveredOrBeaconingDevices through
 * AddDdcToDeviceManager, which also refreshes matching records in AllUserDevices.
 * GetProductCharacteristics and UpdateNetworkInformation likewise copy fresh data onto kept
 * records matched by Equals but not by reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// Keeps the devices of the application. The user's recent devices, the other accounts' devices
    /// and the selection are stored through IAppStorage and read back by LoadApplicationDevicesAsync.
    /// </summary>
    public partial class DeviceManager<T> : IDeviceManager where T : DeviceDataContract, new()
    {
        /// <summary>
        /// Names under which SaveApplicationDevicesAsync writes each list and
        /// LoadApplicationDevicesAsync reads it back; lists written under an earlier name are no
        /// longer read once a name changes.
        /// </summary>
        public const string AppUserDevicesFile = "AppUserDevices.xml";
        public const string OtherUserDevicesFile = "OtherUserDevices.xml";
        public const string SelectedDeviceFile = "SelectedDevice.xml";

        private readonly IAppStorage _appStorage;
        /// <summary>
        /// Count of one makes this a mutual-exclusion gate around load and save; a SemaphoreSlim is
        /// needed because the guarded code awaits storage calls, which a lock statement does not
        /// allow.
        /// </summary>
        private readonly SemaphoreSlim _storageLock = new SemaphoreSlim(1, 1);

        public DeviceManager(ILogHelper logger, IAppStorage appStorage, IDeviceOperation deviceOperation, IDeviceServiceProvider deviceServices,
            IDeviceDiscoveryService deviceDiscoveryService, IDeviceWatcher deviceWatcher, ICloudDeviceManager cloudDeviceManager)
        {
            Logger = logger;
            _appStorage = appStorage;
            DeviceOperationService = deviceOperation;
            DeviceDiscoveryService = deviceDiscoveryService;
            DeviceWatcher = deviceWatcher;
            CloudDeviceManager = cloudDeviceManager;
            // These three services are built here rather than injected; the print service gets the
            // same deviceOperation and logger the manager holds.
            InternalPrintService = new InternalPrintService(deviceOperation, logger);
            RawCallService = new RawCallService(deviceServices);
            CharacteristicsService = new ProductCharacteristicsService();
        }

        public ILogHelper Logger { get; }

        public IDeviceOperation DeviceOperationService { get; }

        public IDeviceDiscoveryService DeviceDiscoveryService { get; }

        public IDeviceWatcher DeviceWatcher { get; }

        public ICloudDeviceManager CloudDeviceManager { get; }

        public IInternalPrintService InternalPrintService { get; }

        public IRawCallService RawCallService { get; }

        public IProductCharacteristicsService CharacteristicsService { get; }

        /// <summary>
        /// Set by LoadApplicationDevicesAsync and cleared by ForgetSelectedDeviceAsync;
        /// SaveApplicationDevicesAsync stores it as a one-element list.
        /// </summary>
        public DeviceDataContract SelectedItem { get; set; }

        public ObservableCollection<DeviceDataContract> AppUserDevices { get; } = new ObservableCollection<DeviceDataContract>();

        public ObservableCollection<DeviceDataContract> OtherUserDevices { get; } = new ObservableCollection<DeviceDataContract>();

        /// <summary>
        /// Rebuilt on every load as the distinct union of the two lists above; other methods that
        /// change those lists must change this one too, as ForgetSelectedDeviceAsync does.
        /// </summary>
        public ObservableCollection<DeviceDataContract> AllUserDevices { get; } = new ObservableCollection<DeviceDataContract>();

        /// <summary>
        /// Also serves as the lock object in AddDdcToDeviceManager.
        /// </summary>
        public ObservableCollection<DeviceDataContract> DiscoveredOrBeaconingDevices { get; } = new ObservableCollection<DeviceDataContract>();

        /// <summary>
        /// Reads the stored devices and selection. With a tenancyId, the user's devices of another
        /// tenancy are moved to OtherUserDevices; all means every stored device is kept in
        /// AppUserDevices whatever its tenancy.
        /// </summary>
        public async Task<bool> LoadApplicationDevicesAsync(bool refresh = false, bool all = false, string tenancyId = null, bool isPersonal = false)
        {
            // Holding the gate across all three reads and the rebuild keeps a concurrent save from
            // writing files between reads or persisting half-rebuilt lists.
            await _storageLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var appDevices = await Restore(AppUserDevicesFile).ConfigureAwait(false);
                var otherDevices = await Restore(OtherUserDevicesFile).ConfigureAwait(false);
                // The selection list holds at most one device as saved; when it is empty this is
                // null and the current SelectedItem is left unchanged.
                var selected = (await Restore(SelectedDeviceFile).ConfigureAwait(false)).FirstOrDefault();
                if (!all && !string.IsNullOrEmpty(tenancyId))
                {
                    // Example with tenancyId "A": devices whose TenancyId is "A" or empty stay,
                    // one with "B" moves to the other list. Except also drops duplicates from the
                    // remaining devices, since it yields distinct elements.
                    var foreign = appDevices.Where(d => !string.IsNullOrEmpty(d.TenancyId) && d.TenancyId != tenancyId).ToList();
                    appDevices = appDevices.Except(foreign).ToList();
                    otherDevices = otherDevices.Concat(foreign).ToList();
                }
                Replace(AppUserDevices, appDevices);
                Replace(OtherUserDevices, otherDevices);
                // Distinct compares with the devices' Equals and hash code, so a device in both
                // lists appears once, as the instance from appDevices because it comes first.
                Replace(AllUserDevices, appDevices.Concat(otherDevices).Distinct());
                if (selected != null)
                {
                    // Prefers the instance held in AllUserDevices so the selection is the same
                    // object the lists show; the restored copy is used only when no kept device
                    // equals it.
                    SelectedItem = AllUserDevices.FirstOrDefault(d => d.Equals(selected)) ?? selected;
                }
                Logger?.LogInfo(LogLevel.Debug, $"loaded {AppUserDevices.Count} user and {OtherUserDevices.Count} other devices");
                return true;
            }
            finally
            {
                _storageLock.Release();
            }
        }

        public async Task<bool> SaveApplicationDevicesAsync()
        {
            await _storageLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Each list is copied with ToList before saving; every SaveList still runs after
                // an earlier one fails, and &= makes the result false if any of them failed.
                bool saved = await _appStorage.SaveList(AppUserDevicesFile, AppUserDevices.ToList()).ConfigureAwait(false);
                saved &= await _appStorage.SaveList(OtherUserDevicesFile, OtherUserDevices.ToList()).ConfigureAwait(false);
                // No selection is saved as an empty list, which a later load reads as "no selected
                // device".
                var selection = SelectedItem == null ? new List<DeviceDataContract>() : new List<DeviceDataContract> { SelectedItem };
                saved &= await _appStorage.SaveList(SelectedDeviceFile, selection).ConfigureAwait(false);
                return saved;
            }
            catch (Exception ex)
            {
                // A throwing storage call gives false here; the finally block still releases the
                // gate.
                Logger?.LogException("SaveApplicationDevicesAsync", ex);
                return false;
            }
            finally
            {
                _storageLock.Release();
            }
        }

        public async Task ForgetSelectedDeviceAsync(bool save = true)
        {
            // Every entry equal to the selection is removed from the three stored-side lists;
            // DiscoveredOrBeaconingDevices is left as is.
            var selected = SelectedItem;
            if (selected != null)
            {
                RemoveAll(AppUserDevices, selected);
                RemoveAll(OtherUserDevices, selected);
                RemoveAll(AllUserDevices, selected);
            }
            SelectedItem = null;
            // Saving writes all three lists, so the forgotten device and the cleared selection do
            // not come back on the next load.
            if (save)
            {
                await SaveApplicationDevicesAsync().ConfigureAwait(false);
            }
        }

        public Task<bool> IsRecentDevice(DeviceDataContract device)
        {
            // Only AppUserDevices counts as recent; a device kept for another account gives false,
            // as does null.
            return Task.FromResult(device != null && AppUserDevices.Any(d => d.Equals(device)));
        }

        public Task<DeviceDataContract> FindDeviceInAllRecents(DeviceDataContract device)
        {
            // The user's own list is searched before the other accounts' list, so its instance
            // wins when a device is in both.
            var found = device == null ? null : AppUserDevices.Concat(OtherUserDevices).FirstOrDefault(d => d.Equals(device));
            return Task.FromResult(found);
        }

        /// <summary>
        /// Adds a device found by discovery. A device already known is updated in place and null
        /// answered; a new one is answered as the record that the manager keeps.
        /// </summary>
        public DeviceDataContract AddDdcToDeviceManager(DeviceDataContract device)
        {
            if (device == null)
            {
                return null;
            }
            // Locks the collection itself so concurrent callers check for and add a discovered
            // device as one step.
            lock (DiscoveredOrBeaconingDevices)
            {
                var known = DiscoveredOrBeaconingDevices.FirstOrDefault(d => d.Equals(device));
                // Recent records equal to the device take its data whether or not the device is
                // new to discovery; the device itself is skipped.
                foreach (var recent in AllUserDevices.Where(d => d.Equals(device) && !ReferenceEquals(d, device)))
                {
                    recent.InitializeFrom(device);
                }
                if (known != null)
                {
                    // The reference check avoids copying an instance onto itself when the same
                    // object is reported again.
                    if (!ReferenceEquals(known, device))
                    {
                        known.InitializeFrom(device);
                    }
                    // Null tells the caller the device was already known; a new device is answered
                    // as itself, now kept in the list.
                    return null;
                }
                DiscoveredOrBeaconingDevices.Add(device);
                return device;
            }
        }

        /// <summary>
        /// AddDdcToDeviceManager for a device as discovery found it, kept as a record of the
        /// application's kind.
        /// </summary>
        public DeviceDataContract AddDdcToDeviceManager(DiscoveredDevice device)
        {
            if (device == null)
            {
                return null;
            }
            // A new T is filled from the discovered device with forceInit: true, so records added
            // by discovery are of the application's own type; an already known device still yields
            // null from the other overload.
            var record = new T();
            record.InitializeFrom(new DeviceDataContract(device), forceInit: true);
            return AddDdcToDeviceManager(record);
        }

        /// <summary>
        /// Fills the device's identity from the printer itself when it is on line; otherwise it
        /// succeeds only if the model is already known.
        /// </summary>
        public async Task<bool> GetProductCharacteristics(DeviceDataContract device, string modelName, bool forceRead = false, bool updateRecents = false, bool readFromDevice = true)
        {
            if (device == null)
            {
                return false;
            }
            // Starts true when a model name is given or the device already has one; e.g. modelName
            // null and device.ModelName empty gives false unless the online read succeeds.
            bool ok = !string.IsNullOrEmpty(modelName ?? device.ModelName);
            if (readFromDevice && device.IsOnline)
            {
                // The read is awaited before || so it runs even when ok is already true; with the
                // operands swapped, a known model would skip reading the printer.
                ok = await DeviceOperationService.GetProductInfo(device, null).ConfigureAwait(false) || ok;
            }
            // Recents are updated only on success, so a failed read never overwrites kept records.
            if (ok && updateRecents)
            {
                foreach (var recent in AllUserDevices.Where(d => d.Equals(device) && !ReferenceEquals(d, device)))
                {
                    recent.InitializeFrom(device);
                }
            }
            return ok;
        }

        /// <summary>
        /// Reads the connected network ports of a networked device (NetworkList) and copies what is
        /// now known of it (address, connections, ports) into the kept records, which are saved.
        /// </summary>
        public async Task<bool> UpdateNetworkInformation(DeviceDataContract device)
        {
            if (device == null)
            {
                return false;
            }
            if (device.IsNetworkConnected && DeviceOperationService != null)
            {
                List<IPSettings> ports = null;
                // When GetIPSettings fails, the device's NetworkList is left as it was.
                if (await DeviceOperationService.GetIPSettings(device, null, value => ports = value).ConfigureAwait(false))
                {
                    // Only ports reported as connected are kept.
                    device.NetworkList = ports.Where(p => p.IsConnected).ToList();
                }
            }
            foreach (var kept in AllUserDevices.Concat(DiscoveredOrBeaconingDevices).Where(d => d.Equals(device) && !ReferenceEquals(d, device)).ToList())
            {
                kept.InitializeFrom(device);
                // NetworkList is assigned after InitializeFrom so every kept record ends with the
                // list just read.
                kept.NetworkList = device.NetworkList;
            }
            // Saves whether or not the device was networked or the read succeeded; the save result
            // is the method's result.
            return await SaveApplicationDevicesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Has discovery read again the user's printers that are connected over USB.
        /// </summary>
        public async Task UpdateInstalledDevices()
        {
            // ToList takes a snapshot so the loop does not enumerate the live collection across
            // awaits; devices are refreshed one at a time.
            foreach (var device in AllUserDevices.Where(d => d.IsUsbConnected && d.Discovery != null).ToList())
            {
                await DeviceDiscoveryService.RefreshDeviceAsync(device.Discovery).ConfigureAwait(false);
            }
        }

        public IDeviceStatus CreateDeviceStatus()
        {
            // Each call gives a new status object.
            return new DeviceStatus(DeviceOperationService);
        }

        /// <summary>
        /// A missing result or a storage exception becomes an empty list, logged with the file
        /// name, so one unreadable file loads as empty instead of failing the whole load; null
        /// entries are dropped.
        /// </summary>
        private async Task<List<DeviceDataContract>> Restore(string fileName)
        {
            try
            {
                return (await _appStorage.Restore<DeviceDataContract>(fileName).ConfigureAwait(false))?.Where(d => d != null).ToList()
                    ?? new List<DeviceDataContract>();
            }
            catch (Exception ex)
            {
                Logger?.LogException("restore " + fileName, ex);
                return new List<DeviceDataContract>();
            }
        }

        /// <summary>
        /// Clearing and refilling keeps the same collection instance, so anything bound to it stays
        /// attached; observers see a reset followed by one add per device.
        /// </summary>
        private static void Replace(ObservableCollection<DeviceDataContract> collection, IEnumerable<DeviceDataContract> devices)
        {
            collection.Clear();
            foreach (var device in devices)
            {
                collection.Add(device);
            }
        }

        private static void RemoveAll(ObservableCollection<DeviceDataContract> collection, DeviceDataContract device)
        {
            // ToList copies the matches first because removing from a collection while enumerating
            // it throws.
            foreach (var match in collection.Where(d => d.Equals(device)).ToList())
            {
                collection.Remove(match);
            }
        }
    }
}
