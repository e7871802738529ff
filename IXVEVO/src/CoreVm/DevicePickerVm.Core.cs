/*
 * Keeps the device picker's lists and selection. LoadDevicesAsync resets the search state and
 * loads the user's recent devices into AppDeviceVmList and, through the small-business filter,
 * into DeviceVmList. The recent, active and inactive lists are then rebuilt from DeviceVmList,
 * each under its own lock. The beaconing and connected loads clear their own waiting flag and
 * recompute WaitingForData from all three flags. CreateDeviceVmListAndConfigureEnvelopes sets the
 * found or no-printers state that ResumePicking waits for, and selecting a device sets the device
 * manager's SelectedItem and raises DeviceSelected or InactiveDeviceSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SmartAppVm;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// The picker's loading and list keeping: the user's recent devices, what discovery finds,
    /// the beaconing and the cloud-connected printers, and the selection.
    /// </summary>
    public partial class DevicePickerVm : BindableBase, IDevicePickerVm
    {
        /// <summary>
        /// Set once a connected (cloud) printer was added to the connected list.
        /// </summary>
        private bool state;

        private LogLevel InstanceSpecificLogLevel => LogLevel.Info;

        bool _notifyHomePageConnectedDevicesAvailable;
        public bool NotifyHomePageConnectedDevicesAvailable
        {
            get => _notifyHomePageConnectedDevicesAvailable;
            set => SetProperty(ref _notifyHomePageConnectedDevicesAvailable, value);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        #region loading

        public async Task LoadDevicesAsync()
        {
            _logger?.LogEnter();
            _startTime = DateTime.Now.Ticks;
            AbortingSearch = false;
            ShowError = false;
            ShowNoPrintersMessage = false;
            // WaitingForData stays true until the loaders recompute it from their three waiting
            // flags or StopSearch clears it.
            CurrentState = DpState.DpSearching1;
            WaitingForData = true;
            await LoadAppDevicesAsync();
            // Discovery reports through OnDeviceFound; its DiscoveryServiceCompleted builds the lists.
            Refresh();
            _logger?.LogExit();
        }

        /// <summary>
        /// With updateStatus, the offline recents are refreshed one after another, each awaited,
        /// after the lists are built.
        /// </summary>
        public async Task LoadAppDevicesAsync(bool updateStatus = false)
        {
            _logger?.LogEnter(() => $"updateStatus:{updateStatus}");
            await _deviceManager.LoadApplicationDevicesAsync();
            var appDevices = _deviceManager.AppUserDevices.OfType<SmartAppDeviceDataContract>().ToList();
            // All list changes run inside the UI-thread call. The lock keeps other writers of
            // AppDeviceVmList out while the loop adds.
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                lock (_appDeviceVmListLock)
                {
                    foreach (var device in appDevices)
                    {
                        // Devices already present by Equals on DeviceModel are skipped, so
                        // repeated loads add no duplicates.
                        if (AppDeviceVmList.Any(vm => device.Equals(vm.DeviceModel)))
                        {
                            continue;
                        }
                        var vm = PickerDeviceVm.GetNewDevice(device, _deviceManager, null, null, _showWarningIfUnassociated);
                        vm.IsRecentDevice = true;
                        vm.IsCurrentDevice = device.Equals(_deviceManager.SelectedItem);
                        AppDeviceVmList.Add(vm);
                        // When _includeRecents is false, a recent device goes only into
                        // AppDeviceVmList. The recent, active and inactive lists are built from
                        // DeviceVmList, so it shows in none of them.
                        if (_includeRecents)
                        {
                            AddSmbFilteredDevice(vm);
                        }
                    }
                }
                // The derived lists are rebuilt once, after the loop and outside the app-list
                // lock.
                UpdateRecentsVm();
                UpdateActivesVm();
                UpdateInactivesVm();
            });
            if (updateStatus)
            {
                // A copy of the offline recents is taken before the awaits, so the loop does not
                // walk the live list while each refresh runs.
                foreach (var vm in RecentDeviceVmList.Where(vm => !vm.IsOnline).ToList())
                {
                    await RefreshOfflineDevice(vm);
                }
            }
            _logger?.LogExit(() => $"app devices:{AppDeviceVmList.Count}");
        }

        /// <summary>
        /// Starts the load and returns at once; nothing here waits for it to finish.
        /// </summary>
        private void LoadAppDevices()
        {
            LoadAppDevicesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The printers nearby that announce themselves over Bluetooth for set-up, as the device
        /// manager holds them.
        /// </summary>
        public async Task<bool> LoadBeaconingDevicesAsync()
        {
            _logger?.LogEnter();
            WaitingForBeaconing = true;
            // Only non-null, Bluetooth-connected devices are kept. Those that are not already a
            // SmartAppDeviceDataContract are converted from their Discovery data.
            var beaconing = _deviceManager.DiscoveredOrBeaconingDevices
                .Where(d => d != null && d.IsBluetoothConnected)
                .Select(d => d as SmartAppDeviceDataContract ?? d.Discovery.AsSmartAppDeviceDataContract())
                .ToList();
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                lock (_bcnDeviceVmListLock)
                {
                    foreach (var device in beaconing)
                    {
                        if (!BeaconingDeviceVmList.Any(vm => device.Equals(vm.DeviceModel)))
                        {
                            var vm = PickerDeviceVm.GetNewDevice(device, _deviceManager, null, null, _showWarningIfUnassociated);
                            vm.IsBeaconingDevice = true;
                            vm.BeaconingPrinter = device;
                            BeaconingDeviceVmList.Add(vm);
                        }
                    }
                }
            });
            WaitingForBeaconing = false;
            // True while any source is still pending; for example, beaconing done but connected
            // still loading gives true.
            WaitingForData = _waitingForDiscovered || _waitingForBeaconing || _waitingForConnected;
            _logger?.LogExit(() => $"beaconing:{BeaconingDeviceVmList.Count}");
            // Counts the whole list, so devices added by earlier calls also make this true.
            return BeaconingDeviceVmList.Count > 0;
        }

        private void LoadBeaconingDevices()
        {
            LoadBeaconingDevicesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The printers claimed in the cloud by the signed-in user; nothing without a sign-in.
        /// </summary>
        private async void LoadConnectedDevices()
        {
            // Without a logon service or connected service, the method returns before touching
            // _waitingForConnected or WaitingForData.
            if (LogonServiceActive.Instance == null || _deviceManager.ConnectedService == null)
            {
                return;
            }
            _waitingForConnected = true;
            // An async void method has no task to carry an exception, so it is logged here. The
            // flag is then cleared anyway, letting WaitingForData turn false.
            try
            {
                await LoadConnectedDevicesAsync();
            }
            catch (Exception ex)
            {
                _logger?.LogException("LoadConnectedDevices", ex);
            }
            _waitingForConnected = false;
            WaitingForData = _waitingForDiscovered || _waitingForBeaconing || _waitingForConnected;
        }

        /// <summary>
        /// Reads the product data again for the shown devices that are reachable, so their tiles
        /// carry the current names and images.
        /// </summary>
        private async void GetUpToDateProductInfo()
        {
            // Walks a copy of the list and checks AbortingSearch before each device, so StopSearch
            // ends the loop at the next device. A tile is refreshed, on the UI thread, only for an
            // online device whose product read returns true.
            foreach (var vm in DeviceVmList.ToList())
            {
                if (AbortingSearch)
                {
                    break;
                }
                if (vm.DeviceModel != null && vm.DeviceModel.IsOnline
                    && await _deviceManager.GetProductCharacteristics(vm.DeviceModel, vm.DeviceModel.ModelName, false, true, true))
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => vm.OnModelChanged());
                }
            }
        }

        #endregion

        #region lists

        private bool IsRecent(PickerDeviceVm vm)
        {
            // A null vm or model is not recent; otherwise it is recent when the manager's
            // AppUserDevices holds an equal device.
            return vm?.DeviceModel != null && _deviceManager.AppUserDevices.Any(d => d.Equals(vm.DeviceModel));
        }

        /// <summary>
        /// Adds the device unless the picker shows only small-business printers and it is none, or
        /// shows no small-business printers and it is one.
        /// </summary>
        private void AddSmbFilteredDevice(PickerDeviceVm vm)
        {
            // A null DeviceModel counts as not small-business.
            var isSmb = vm.DeviceModel?.IsSmbDevice == true;
            // For example, SmbOnly false with IncludeSmb false leaves out a small-business
            // printer, and SmbOnly true leaves out every other printer. With SmbOnly true, a
            // small-business printer is added whatever IncludeSmb says.
            if ((SmbOnly && !isSmb) || (!SmbOnly && !IncludeSmb && isSmb))
            {
                _logger?.LogInfo(LogLevel.Info, () => $"AddSmbFilteredDevice leaves out {vm.DisplayName} smb:{isSmb}");
                return;
            }
            lock (_deviceVmListLock)
            {
                // Duplicates are checked by Equals on the model, so a second vm for the same
                // device is not added.
                if (!DeviceVmList.Any(d => d.DeviceModel != null && d.DeviceModel.Equals(vm.DeviceModel)))
                {
                    DeviceVmList.Add(vm);
                }
            }
        }

        /// <summary>
        /// Brings the list to the wanted items by removing and adding, not by clearing, so existing
        /// entries keep their objects and bound views see only the changes. New items go at the end
        /// and the order is not rearranged. For example, [A,B] with wanted [B,C] becomes [B,C], and
        /// [B,A] with wanted [A,B] stays [B,A].
        /// </summary>
        private static void Refill(System.Collections.ObjectModel.ObservableCollection<PickerDeviceVm> list, IEnumerable<PickerDeviceVm> items)
        {
            var wanted = items.ToList();
            foreach (var gone in list.Where(vm => !wanted.Contains(vm)).ToList())
            {
                list.Remove(gone);
            }
            foreach (var vm in wanted.Where(vm => !list.Contains(vm)))
            {
                list.Add(vm);
            }
        }

        private void UpdateRecentsVm()
        {
            lock (_recentDeviceVmListLock)
            {
                // Every entry that is recent is marked IsRecentDevice before the list is refilled.
                var recents = DeviceVmList.Where(IsRecent).ToList();
                recents.ForEach(vm => vm.IsRecentDevice = true);
                Refill(RecentDeviceVmList, recents);
            }
        }

        private void UpdateActivesVm()
        {
            lock (_activeDeviceVmListLock)
            {
                // Active and inactive split DeviceVmList by IsOnline, so after both updates each
                // entry is in one of the two, as long as its IsOnline did not change in between.
                Refill(ActiveDeviceVmList, DeviceVmList.Where(vm => vm.IsOnline));
            }
        }

        private void UpdateInactivesVm()
        {
            lock (_inactiveDeviceVmListLock)
            {
                Refill(InactiveDeviceVmList, DeviceVmList.Where(vm => !vm.IsOnline));
            }
        }

        private void CreateDeviceVmLists()
        {
            UpdateRecentsVm();
            UpdateActivesVm();
            UpdateInactivesVm();
            // The collection object is the same, but the notice makes its bindings read it again.
            RaisePropertyChanged(nameof(DeviceVmList));
        }

        /// <summary>
        /// Builds the lists once discovery has ended, gathers them into the group the picker shows,
        /// and says whether anything was found.
        /// </summary>
        private void CreateDeviceVmListAndConfigureEnvelopes(bool showWarningIfUnassociated = true)
        {
            // Set before the lists are built, so the vms made from here on use the new value.
            ShowWarningIfUnassociated = showWarningIfUnassociated;
            CreateDeviceVmLists();
            // The task is discarded, so the state below is set without waiting for OnDeviceFound.
            _ = OnDeviceFound(DeviceVmList.Select(vm => vm.DeviceModel).ToArray());
            // Beaconing devices are not counted, so a search that finds only beaconing printers
            // ends in DpNoPrinters.
            var found = DeviceVmList.Any() || ConnectedDeviceVmList.Any();
            ShowNoPrintersMessage = !found;
            // ResumePicking waits for one of these two states, so setting it here is what lets
            // that method finish.
            CurrentState = found ? DpState.DpFoundPrinters : DpState.DpNoPrinters;
        }

        /// <summary>
        /// Adds the connected printers not yet in the group; true when this or an earlier step
        /// changed the group.
        /// </summary>
        private bool UpdateConnectedDevicesToGroupDevices(bool somethingChanged)
        {
            // somethingChanged is passed through, so once true it stays true. For example, false
            // in with one new printer gives true, and true in with no new printer gives true.
            lock (_grpDeviceVmListLock)
            {
                foreach (var vm in ConnectedDeviceVmList.ToList())
                {
                    if (!GroupDevices.Any(g => g.DeviceModel != null && g.DeviceModel.Equals(vm.DeviceModel)))
                    {
                        GroupDevices.Add(vm);
                        somethingChanged = true;
                    }
                }
            }
            return somethingChanged;
        }

        /// <summary>
        /// The same device when discovery's own comparison or the Uuid says so.
        /// </summary>
        private static bool extendDeviceEquals(DiscoveredDevice found, DiscoveredDevice known)
        {
            if (found == null || known == null)
            {
                return false;
            }
            // The Uuid comparison ignores case and is used only when found has a non-empty Uuid;
            // "ABC" matches "abc". Null on either side gives false.
            return found.Equals(known)
                || (!string.IsNullOrEmpty(found.Uuid) && string.Equals(found.Uuid, known.Uuid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A USB printer on macOS is shown once it is plugged in and its model is known.
        /// </summary>
        private bool IsViableMacUsb(SmartAppDeviceDataContract device)
        {
            // Both are needed: a plugged-in printer whose model name is null or empty is not
            // shown.
            return device.IsUsbConnected && !string.IsNullOrEmpty(device.ModelName);
        }

        #endregion

        #region selection and search

        private void SelectDevice(DeviceVm deviceVm)
        {
            // A vm without a model changes nothing and raises no event.
            if (deviceVm?.DeviceModel == null)
            {
                return;
            }
            _logger?.LogInfo(LogLevel.Info, () => $"SelectDevice {deviceVm.DisplayName}");
            _deviceManager.SelectedItem = deviceVm.DeviceModel;
            // Adding the model to AppUserDevices makes the device count as recent for IsRecent.
            if (!_deviceManager.AppUserDevices.Any(d => d.Equals(deviceVm.DeviceModel)))
            {
                _deviceManager.AppUserDevices.Add(deviceVm.DeviceModel);
            }
            foreach (var vm in DeviceVmList.Concat(ConnectedDeviceVmList))
            {
                // The comparison is by reference, so only the chosen vm, in either list, is marked
                // current.
                vm.IsCurrentDevice = vm == deviceVm;
            }
            RemoveFromRecentsCommand.RaiseCanExecuteChanged();
            // An online or remote-only device raises DeviceSelected; any other raises
            // InactiveDeviceSelected.
            if (deviceVm.DeviceModel.IsOnline || deviceVm.DeviceModel.IsRemoteOnly)
            {
                DeviceSelected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                InactiveDeviceSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task ForgetSelectedDeviceAsync(bool selectFirst = false)
        {
            await _deviceManager.ForgetSelectedDeviceAsync();
            if (selectFirst && DeviceVmList.Any())
            {
                // The first entry is taken from DeviceVmList as it stands after the manager forgot
                // the device.
                SelectDevice(DeviceVmList.First());
            }
            OnPropertyChanged(nameof(SelectedDevice));
        }

        /// <summary>
        /// The id of the device selected last time, kept in SelectedDeviceID.xml; 0 when none.
        /// </summary>
        public async Task GetLastSelectedDeviceID(IAppStorage appStorage)
        {
            var stored = await appStorage.Restore<int>(SELECTED_DEVICE_ID_STORAGE_FILE);
            // A null result or an empty collection both give 0.
            LastSelectedDeviceID = stored?.FirstOrDefault() ?? 0;
        }

        public void HandleAddPrinterClick()
        {
            ShowError = false;
            ManualDevice = null;
            IsManualSearch = true;
            if (CurrentState == DpState.DpPrinterNotListed)
            {
                // The setter notifies only a change, so a later click notifies here and the sheet opens again.
                OnPropertyChanged(nameof(CurrentState));
            }
            CurrentState = DpState.DpPrinterNotListed;
        }

        /// <summary>
        /// Looks for a printer at the address or host name the user typed; found, it becomes the
        /// manual device and joins the list, otherwise the error is shown.
        /// </summary>
        public async Task SearchForPrinter(string ipOrHostname)
        {
            _logger?.LogEnter(() => $"SearchForPrinter {ipOrHostname}");
            ShowError = false;
            ShowSearchingProgress = true;
            IsBusy = true;
            DiscoveredDevice found = null;
            // Blank or whitespace input skips the search and leads to the error. Any other input
            // is trimmed, and an exception during the search is logged and treated as not found.
            if (!string.IsNullOrWhiteSpace(ipOrHostname))
            {
                try
                {
                    found = await _deviceManager.DeviceDiscoveryService.SearchByAddress(ipOrHostname.Trim());
                }
                catch (Exception ex)
                {
                    _logger?.LogException("SearchForPrinter", ex);
                }
            }
            if (found != null)
            {
                var device = found.AsSmartAppDeviceDataContract();
                // The name is checked and the product data read before the vm is made, so the new
                // tile starts with them.
                AssociatedProvider.CheckAndUpdateName(device);
                await _deviceManager.GetProductCharacteristics(device, device.ModelName, false, false, true);
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    ManualDevice = PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: true);
                    // The small-business filter still applies, so ManualDevice can be set while
                    // the list leaves it out.
                    AddSmbFilteredDevice(ManualDevice);
                    UpdateActivesVm();
                    UpdateInactivesVm();
                });
                ShowSearchingProgress = false;
            }
            else
            {
                // Progress is turned off before the error is set: the add-printer sheet shows the one set last.
                ShowSearchingProgress = false;
                ShowError = true;
            }
            // IsBusy is cleared on both paths, found or not.
            IsBusy = false;
            _logger?.LogExit(() => $"found:{found != null}");
        }

        private void StopSearch()
        {
            // AbortingSearch also stops GetUpToDateProductInfo at its next device. Discovery is
            // asked to stop only when its search is active.
            AbortingSearch = true;
            if (_discoveryService?.SearchActive == true)
            {
                _discoveryService.StopSearch();
            }
            ShowSearchingProgress = false;
            WaitingForData = false;
            IsBusy = false;
        }

        private void CancelSearch()
        {
            StopSearch();
            // Unlike StopSearch, this also leaves manual-search mode.
            IsManualSearch = false;
        }

        private void RemoveFromRecents()
        {
            // Only a PickerDeviceVm selection is removed, and the removal is started without
            // waiting for it.
            if (SelectedDevice is PickerDeviceVm selected)
            {
                RemoveFromRecents(selected).ConfigureAwait(false);
            }
        }

        #endregion
    }
}
