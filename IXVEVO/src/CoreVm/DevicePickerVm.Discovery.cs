/*
 * Runs device discovery for the device picker. Refresh applies provider defaults and manufacturer
 * filters, subscribes OnDeviceFound to the discovery service and starts a search. OnDeviceFound
 * handles found, changed and completed events. A found device is filtered, then either merged into
 * a matching DeviceVmList entry or added through AddDdcToDeviceVmList. A changed device updates a
 * matching entry or promotes a held installed USB or associated device. On completion the handler
 * unsubscribes, rebuilds the lists, fixes associated names, reloads app devices and saves. Shared
 * lists are guarded by separate lock objects, and UI-bound work goes through AsyncUiContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SetupUtils.Abstractions;
using IXVEVO.SmartAppVm;

namespace IXVEVO.CoreVm
{
    public partial class DevicePickerVm : BindableBase, IDevicePickerVm
    {
        /// <summary>
        /// Returns the negation of a computed completion flag. With no selected device, or one that
        /// is not USB-connected, completion stays false and the method returns true.
        /// </summary>
        public async Task<bool> IsUsbDeviceOwsEligible()
        {
            _logger?.LogEnter();
            bool owsEligible = false;
            bool owsCompleted = false;
            bool bothConnections = false;
            bool isUsbOnly = false;
            string ipAddress = null;
            if (_deviceManager.SelectedItem != null && _deviceManager.SelectedItem.IsUsbConnected)
            {
                // A missing Uuid is filled from product info before the other queries. If
                // GetProductInfo returns false, the Uuid stays empty and the checks below still
                // run.
                if (string.IsNullOrEmpty(_deviceManager.SelectedItem.Uuid))
                {
                    ProductInfoContainer productInfo = null;
                    if (await _deviceManager.DeviceOperationService.GetProductInfo(_deviceManager.SelectedItem, (value) => productInfo = value))
                        _deviceManager.SelectedItem.Uuid = productInfo.Uuid;

                }
                // CheckUsbOnlyDevice reports an IP address through the callback. A non-empty
                // address marks the device as reachable over both USB and network, which enables
                // the fallback branch below. isUsbOnly is only used in the exit log.
                isUsbOnly = await _setupUtils.CheckUsbOnlyDevice(_deviceManager.SelectedItem, (value) => ipAddress = value);
                if (!string.IsNullOrEmpty(ipAddress))
                    bothConnections = true;

                if (!owsCompleted)
                {
                    OobeConfigContainer oobeConfigContainer = null;
                    // Success needs both a true return and a non-null container. Completion then
                    // starts from IsOwsSetupComplete and is forced true when the IoT portal
                    // onboarding state is neither Unknown nor Unsupported. Otherwise it is forced
                    // true when setup status is supported and software setup is complete.
                    if (await _deviceManager.DeviceOperationService.CheckOobeComplete(_deviceManager.SelectedItem, (value) => oobeConfigContainer = value) && oobeConfigContainer != null)
                    {
                        _logger?.LogInfo(() => $"CheckOobeComplete oobeConfigContainer ={oobeConfigContainer}");
                        owsCompleted = oobeConfigContainer.IsOwsSetupComplete;
                        if (oobeConfigContainer.iOTPortalOnboardingState != IOTPortalOnboardingStateEnum.Unknown && oobeConfigContainer.iOTPortalOnboardingState != IOTPortalOnboardingStateEnum.Unsupported)
                            owsCompleted = true;
                        else if (oobeConfigContainer.IsDeviceSetupStatusSupported && oobeConfigContainer.IsSwSetupComplete)
                            owsCompleted = true;
                    }
                    else if (bothConnections && oobeConfigContainer != null)
                    {
                        // This branch runs when the call above failed but still filled the
                        // container; a null container skips it and leaves owsCompleted false.
                        if (!oobeConfigContainer.IsOobeConfigSupported && oobeConfigContainer.IsIotActivationSupported)
                            owsCompleted = oobeConfigContainer.IotActivated;
                        else if (oobeConfigContainer.IsDeviceSetupStatusSupported)
                            owsCompleted = oobeConfigContainer.IsSwSetupComplete;
                        else
                            owsCompleted = true;
                    }
                }
            }
            // Example: a container reporting IsOwsSetupComplete false, onboarding state Unknown
            // and no setup status support leaves owsCompleted false, so the method returns true.
            owsEligible = !owsCompleted;
            _logger?.LogExit(() => $"returns {owsEligible} owsCompleted = {owsCompleted} bothConnections:{bothConnections} isUsbOnly:{isUsbOnly} ret {!owsCompleted} ip:{ipAddress}");
            return owsEligible;
        }

        /// <summary>
        /// Re-queries one device through the discovery service. If the device is online afterwards,
        /// the recent, active and inactive view models are rebuilt on the UI thread.
        /// </summary>
        private async Task RefreshOfflineDevice(DeviceVm deviceVm)
        {
            _logger?.LogEnter();
            SmartAppDeviceDataContract device = deviceVm.DeviceModel;
            if (device == null) return;

            // Captured before the refresh so that an address change made by RefreshDeviceAsync can
            // be detected below.
            string oldIpAddress = device.IpAddress;
            await _deviceManager.DeviceDiscoveryService.RefreshDeviceAsync(device.Discovery, false);

            if (device.IsOnline)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    UpdateRecentsVm();
                    UpdateActivesVm();
                    UpdateInactivesVm();
                });
            }

            // Only a non-null network address that differs from the captured one is pushed to the
            // view model and persisted. A previously null address also counts as changed, because
            // string Equals with null returns false.
            if (device.IsNetworkConnected && device.IpAddress != null && !device.IpAddress.Equals(oldIpAddress))
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() => deviceVm.Address = device.IpAddress);
                await _deviceManager.SaveApplicationDevicesAsync();
                _logger?.LogInfo(() => $"Picker saved recents in the refresh background");
                _logger?.LogInfo(() => $"Recent device {device.DisplayName}: IP changed from {oldIpAddress} to {device.IpAddress}");
            }
            _logger?.LogExit();
        }

        private void SaveDevices()
        {
            // Starts the save and returns without waiting for it to finish.
            SaveDevicesAsync().ConfigureAwait(false);
        }

        public async Task SaveDevicesAsync()
        {
            await _deviceManager.SaveApplicationDevicesAsync();
        }

        /// <summary>
        /// Resets the start tick and the search flags, then reloads stored and beaconing devices.
        /// Connected devices are loaded only when UseCA2 is set.
        /// </summary>
        private void RefreshDiscovery()
        {
            _startTime = DateTime.Now.Ticks;
            _logger?.LogTiming($"RefreshDiscoveryh started at ", _startTime);
            AbortingSearch = false;
            WaitingForData = true;
            LoadDevices();
            LoadBeaconingDevices();
            if (UseCA2)
            {
                LoadConnectedDevices();
            }
        }

        public void Refresh()
        {
            _logger?.LogEnter();
            IsBusy = true;
            // The discovery service is taken from the device manager on the first call and reused
            // on later calls.
            if (_discoveryService == null)
            {
                _discoveryService = _deviceManager.DeviceDiscoveryService;
            }
            _discoveryService?.RestoreDefaultProviderSettings();
            // The two manufacturer filter strings are applied after
            // RestoreDefaultProviderSettings, on every refresh.
            _discoveryService.SetMfgFilters(new List<string> { "IXVEVO", "MellaDor" });
            // When AbortingSearch is set, no handler is attached and no search starts, so nothing
            // here clears IsBusy; the completion branch of OnDeviceFound is what resets it. Each
            // subscription made here is removed once by that completion branch.
            if (!AbortingSearch)
            {
                _discoveryService.DiscoveryEvent += OnDeviceFound;
                _discoveryService.StartSearch();
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Changes nothing unless the view model has a model, is flagged recent and its model is
        /// present in AppUserDevices. In that case the model is removed from both manager lists and
        /// the manager's selection is cleared if it pointed at this device.
        /// </summary>
        public async Task RemoveFromRecents(PickerDeviceVm deviceVm)
        {
            _logger?.LogEnter();
            if (deviceVm.DeviceModel != null && deviceVm.IsRecentDevice && _deviceManager.AppUserDevices.FirstOrDefault(d => d.Equals(deviceVm.DeviceModel)) != null)
            {
                _deviceManager.AppUserDevices.Remove(deviceVm.DeviceModel);
                _deviceManager.AllUserDevices.Remove(deviceVm.DeviceModel);
                if (deviceVm.DeviceModel.Equals(_deviceManager.SelectedItem))
                    _deviceManager.SelectedItem = null;
                // Persisting happens before the view-model list is touched. The removal is
                // therefore saved even when the view model is not in AppDeviceVmList.
                await _deviceManager.SaveApplicationDevicesAsync();
                lock (_appDeviceVmListLock)
                {
                    if (AppDeviceVmList.Contains(deviceVm))
                    {
                        AppDeviceVmList.Remove(deviceVm);
                        RaisePropertyChanged(() => AppDeviceVmList);
                    }
                }
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// As an async void handler, it cannot be awaited by the code raising the event. Work after
        /// each await continues independently of later events, which is why list reads and writes
        /// below take their lock objects.
        /// </summary>
        private async void OnDeviceFound(object sender, DeviceDiscoveryServicesEventArgs args)
        {
            // args.Device is null for DiscoveryServiceCompleted, so the log message reads its name
            // only through a null check.
            _logger?.LogEnter(() => $"args.Device:{args.Device}  args.Device.IsNull:{args.Device==null}, DeviceName:{args.Device?.DisplayName}  Kind:{args.Kind}");
            var dd = args.Device;

            // Events from a disabled provider are dropped here. An event without a provider passes
            // this check.
            if (args.DeviceProvider != null && !args.DeviceProvider.IsEnabled)
            {
                _logger?.LogInfo(() => $"Received found event from {args.DeviceProvider.Description} but that provider is disabled.");
                return;
            }

            if (args.Kind == DeviceDiscoveryServicesEventKind.DeviceFound)
            {
                // Filtering rules: a network device whose IP the operation service rejects is
                // hidden. When _platform is not MacOS, a device with no network connection and no
                // system devices is also hidden.
                var device = dd.AsSmartAppDeviceDataContract();
                bool showDevice = true;
                if (device.IsNetworkConnected)
                {
                    if(DeviceManagerActive.Instance.DeviceOperationService.IsInvalidIpAddress(device.IpAddress))
                    {
                        _logger?.LogError(() => $"DeviceName:{device.ModelName}  device type:{device.DeviceType} connection type:{device.ConnectionType} ip address is not valid, ip:{device.IpAddress}");
                        showDevice = false;
                    }
                }
                if (_platform != HP_Platform.MacOS && !device.IsNetworkConnected && args.Device.SystemDevices.Count == 0)
                {
                    _logger?.LogError(() => $"MacOS Requires sys props");
                    showDevice = false;
                }
                // Devices from the Associated provider get a name check. A device already held in
                // _associatedDevices under the same unique id refreshes that entry; otherwise the
                // device is added. A later DeviceChanged event can then promote it.
                if (args.DeviceProvider.ProviderGuid == DeviceProviderId.Associated )
                {
                    AssociatedProvider.CheckAndUpdateName(dd.AsDeviceDataContract());
                    _logger?.LogInfo(() => $"fixname device name:{dd.DisplayName}  connection:{dd.ConnectionInfo} provider name {dd.DiscoveryProviderDescText} provider guid{dd.ProviderGuid} provider id{dd.ProviderId}");

                    var installed = _associatedDevices.FirstOrDefault(d => IXVEVO.Jarvis.DeviceSvcs.DeviceDataContractExtensions.AsDeviceDataContract(dd).EqualsUniqueId(d));
                    if (installed != null)
                    {
                        _logger?.LogInfo(() => $"property retained {installed.DisplayName},   setting device name:{dd.DisplayName}  connection:{dd.ConnectionInfo} provider name {dd.DiscoveryProviderDescText} provider guid{dd.ProviderGuid} provider id{dd.ProviderId}");
                        installed.InitializeFrom(dd);
                        _logger?.LogInfo(() => $"Found installed entry for associated device:{installed}" );
                    }
                    else
                    {
                        _logger?.LogInfo(() => $"Associated device was not installed, adding to valid devices.");
                        _associatedDevices.Add(dd);
                    }
                }

                if (!args.DeviceProvider.IsEnabled)
                {
                    showDevice = false;
                }

                if (showDevice)
                {
                    _logger?.LogInfo(() => $"Adding Device received from provider {args.DeviceProvider.Description} {device}");
                    DiscoveredDevice installedDevice;
                    // A device whose IP equals that of a held unresolved installed network printer
                    // takes over that printer's data. The printer then leaves the held list, so
                    // each held printer is used at most once.
                    lock (_unresolvedInstalledVmListLock)
                    {
                        installedDevice =
                             _unresolvedInstalledNetworkPrinters.FirstOrDefault(p => p.IpAddress == device.IpAddress);

                         if (installedDevice != null)
                         {
                              _logger?.LogInfo(() => $"EUS-7546 UpdateUUid for Device 800 -USB- 4Ds Scanner ");
                             device.Discovery.InitializeFrom(installedDevice);
                             _unresolvedInstalledNetworkPrinters.Remove(installedDevice);
                         }
                    }

                    PickerDeviceVm existingRecentVm;
                    // Initial evaluation of need to add a device to our device list OR update an existing one.
                    lock (_deviceVmListLock)
                    {
                        // see if incoming device matches a known Recent device, or is a Recent device in a modified state
                        existingRecentVm =
                            DeviceVmList.FirstOrDefault(v =>extendDeviceEquals(device.Discovery, v.DeviceModel.Discovery)
                                || v.DeviceModel.Discovery.EqualsUniqueId(device.Discovery));

                        // On MacOS, if no match was found, the lookup runs again with the
                        // comparison made from the incoming device's side.
                        if (_platform == HP_Platform.MacOS)
                        {
                            if (existingRecentVm == null)
                            {
                                existingRecentVm =
                                    DeviceVmList.FirstOrDefault(v =>device.Discovery.EqualsUniqueId(v.DeviceModel.Discovery));
                            }
                            if (existingRecentVm == null)
                            {
                                existingRecentVm =
                                    DeviceVmList.FirstOrDefault(v =>device.Discovery.EqualsUniqueId(v.DeviceModel.Discovery));
                            }
                        }
                    }

                    // A match keeps the existing view model and overwrites its discovery data with
                    // the incoming data. The change notification is raised on the UI thread.
                    if (existingRecentVm != null)
                    {
                        DiscoveredDevice recentDeviceDd = existingRecentVm.DeviceModel.Discovery;
                        // Saved so the MacOS branch below can restore the earlier name after
                        // InitializeFrom replaces it.
                        string oldDisplayName = recentDeviceDd.DisplayName;

                        // this call overwrites name but user was already prompted as needed before coming here
                        // its as if they chose USE this printer in provider API
                        recentDeviceDd.InitializeFrom(device.Discovery);

                        if (_platform == HP_Platform.MacOS)
                        {
                            // this code block is because the AssociatedProvider is on INI file, and it does not have DDC name or provider name.
                            // so calling Initialize from to replant the DDC will cause the trick DisplayName to DdcName.
                            // so do a displayname fix up here because for iOS and android, the fixup is handled inside Discovery API or IPhoneDiscoveryProvider which is common for both iOS and android.
                            // for MacOS, we need to wire a tunnel bypassing the Discovery API.
                            // because for provider INI, we always have ip address but no product/port info.
                            // but for anything else, we always have model name / device name.
                            // and we use device nam to compare and also we don't have association for INI file providers.
                            if (device.Discovery.ProviderGuid == DeviceProviderId.Associated
                                && _connectionHelper.IsValidIpAddress(device.ModelName))
                            {
                                // this segment is to make sure the name for the associated tile is preserved.
                                recentDeviceDd.DisplayName = device.DisplayName;
                            }
                            else if(recentDeviceDd.IsAssociated
                                && recentDeviceDd.SystemDevices.Any())
                            {
                                // do not use System in device name, for example: use user assigned name instead.
                                // EUS-6848 uses user assigned name instead.
                                recentDeviceDd.DisplayName = oldDisplayName;
                           
                            }
                        }

                        await AsyncUiContext.Default.ExecuteOnUiThread(() => existingRecentVm.DeviceModel.UniqueDeviceChanged());
                    }
                    else if (device.IsNetworkConnected || _platform != HP_Platform.MacOS || IsViableMacUsb(device))
                    {
                        // An unmatched device is added when it is network-connected, when the
                        // platform is not MacOS, or when IsViableMacUsb accepts the MacOS USB
                        // device. Any other unmatched device is dropped without a log entry.
                        await AsyncUiContext.Default.ExecuteOnNonUiThread(async () => AddDdcToDeviceVmList(device, dd));
                    }
                }
                else
                {
                    _logger?.LogInfo(() => $"showDevice:{showDevice}   args.Kind == DeviceDiscoveryServicesEventKind.DeviceFound {args.Kind == DeviceDiscoveryServicesEventKind.DeviceFound}  device:{device}");
                }
            }
            else if (args.Kind == DeviceDiscoveryServicesEventKind.DeviceChanged)
            {
                var device = dd.AsSmartAppDeviceDataContract();
                _logger?.LogInfo(() => $"DDC Changed still checking device for DisplayName:{device.DisplayName}");

                // Updating a recent entry.
                // Here we are only updating recents if we get disocvered.

                PickerDeviceVm deviceVm = null;
                lock (_deviceVmListLock)
                {
                    // An entry matches by unique id or, for associated entries, by the same model,
                    // connection and type. The first match wins.
                    var existingRecentVmList = DeviceVmList.Where(r =>
                        r.DeviceModel.Discovery.EqualsUniqueId(device.Discovery)
                     || (r.DeviceModel.Discovery.IsAssociated && r.DeviceModel.Discovery.IsSameModelConnectionAndTypeAs(device.Discovery))
                    );
                    deviceVm = existingRecentVmList.FirstOrDefault();
                    if (deviceVm != null)
                        _logger?.LogInfo(() => $"Found existing recent to update..");
                    else
                        _logger?.LogError(() => $"Unable to find recent for DeviceChanged event.");
                }
                if (deviceVm != null && deviceVm.DeviceModel != null)
                {
                    // All properties are refreshed but the stored name is kept (updateName false).
                    // When recents are included, only a change notification for DeviceVmList is
                    // raised; otherwise the lists are rebuilt.
                    deviceVm.DeviceModel.InitializeFrom(device, updateAllDdcProperties:true, updateName:false);
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        deviceVm.DeviceModel.UniqueDeviceChanged();
                        if (_includeRecents)
                        {
                            RaisePropertyChanged(nameof(DeviceVmList));
                        }
                        else
                        {
                            CreateDeviceVmLists();
                        }
                    });
                }
                else if (!device.IsNetworkConnected)
                {
                    // With no matching view model, a USB device held in _installedUsbPrinters is
                    // added to the list and removed from that holding list. Later change events
                    // for it then take the matching path above.
                    var usbPrinter = _installedUsbPrinters.Where(p => IXVEVO.Jarvis.DeviceSvcs.DeviceDataContractExtensions.AsDeviceDataContract(device).EqualsUniqueId(p)).FirstOrDefault();
                    if (usbPrinter != null)
                    {
                        AddDdcToDeviceVmList(device, usbPrinter);
                        _installedUsbPrinters.Remove(usbPrinter);
                    }
                    else
                        _logger?.LogError(() => $"Found event for DDC, no recent found could not find in installed. {device.ModelName}");
                }
                else if (device.IsAssociated && device.IsNetworkConnected)
                {
                    // Associated network devices are promoted the same way from
                    // _associatedDevices, which the DeviceFound branch fills.
                    var associatedDevice = _associatedDevices.Where(p => IXVEVO.Jarvis.DeviceSvcs.DeviceDataContractExtensions.AsDeviceDataContract(device).EqualsUniqueId(p)).FirstOrDefault();
                    if (associatedDevice != null)
                    {
                        AddDdcToDeviceVmList(device, associatedDevice);
                        _associatedDevices.Remove(associatedDevice);
                    }
                    else
                        _logger?.LogError(() => $"Found event for DDC, no recent found could not find assoc device. {device.ModelName}");
                }
            }
            else if (args.Kind == DeviceDiscoveryServicesEventKind.DiscoveryServiceCompleted)
            {
                _logger?.LogInfo(()=>$"------------------------ DiscoveryServiceCompleted ");
                // Stops the search if it is still active and detaches this handler, ending the
                // subscription made in Refresh. Events raised after this point are no longer
                // handled here.
                if (_discoveryService.SearchActive)
                    _discoveryService.StopSearch();
                _discoveryService.DiscoveryEvent -= OnDeviceFound;
                // The lists are built on the UI thread. Only on MacOS is the flag for warning
                // about unassociated devices passed in.
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    if(_platform == HP_Platform.MacOS)
                        CreateDeviceVmListAndConfigureEnvelopes(_showWarningIfUnassociated);
                    else
                        CreateDeviceVmListAndConfigureEnvelopes();


                    _logger?.LogInfo(() =>
                        $"ELEC-8939 -DiscoveryServiceCompleted total app devices  {_deviceManager.AppUserDevices.Count}  _deviceVmList count:{DeviceVmList.Count}.. running tasks.."
                    );

                });

                // Runs after the lists exist. It renames entries from the Associated provider
                // whose model name is empty or equals the default complete-setup USB model name,
                // then reloads app devices.
                await Task.Run(async () =>
                {
                    // do a final name fix up of any ValueStore devices that discovery did not supply a name for..
                    var associatedProvider=_deviceManager.DeviceDiscoveryService.DeviceProviders.FirstOrDefault(p => p.Description == DeviceProviderId.Associated);
                    if (associatedProvider != null)
                    {
                        // The loop runs on the UI thread because it enumerates DeviceVmList and
                        // raises change notifications on its entries.
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            foreach (var dv in DeviceVmList)
                            {
                                if (dv.DeviceModel.ProviderId == associatedProvider.Description &&
                                    (String.IsNullOrEmpty(dv.DeviceModel.ModelName) ||
                                     dv.DeviceModel.ModelName.Equals(Constants.Constants.CompleteSetupUsbDefaultModelName)))
                                {
                                    AssociatedProvider.CheckAndUpdateName(dv.DeviceModel);
                                    dv.DeviceModel.UniqueDeviceChanged();
                                }
                            }
                        });
                    }
                    LoadAppDevices();
                    _logger?.LogInfo(() =>
                        $"ELEC-8939 -load app devices   {_deviceManager.AppUserDevices.Count}. done with tasks..");
                });

                // Busy and waiting flags are cleared only after list building and name fixes are
                // done. With UseCA2, product info refresh starts here.
                await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                {
                    _startTime = DateTime.Now.Ticks;
                    WaitingForData = false;
                    IsBusy = false;
                    if (UseCA2)
                    {
                        GetUpToDateProductInfo();
                    }
                });
                
                _logger?.LogInfo(() =>
                $"ELEC-8939 -end task for SaveDevices");
                // Saving runs last, on a pool thread. SaveDevices returns before the save itself
                // completes.
                await Task.Run(() => SaveDevices());
            }
            else
            {
                _logger?.LogInfo(() => $"off end of OnDeviceFound{args.Kind}");
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// Copies the discovery data into the contract, fixes its name and loads product
        /// characteristics by model name before any view model is built. The caller does not wait
        /// for this async void method to finish.
        /// </summary>
        private async void AddDdcToDeviceVmList(SmartAppDeviceDataContract device, DiscoveredDevice ddc)
        {
            _logger?.LogEnter(() => $"IsAssociated:{device.IsAssociated}, IsNetworkConnected:{device.IsNetworkConnected}");
            device.Discovery.InitializeFrom(ddc);

            AssociatedProvider.CheckAndUpdateName(device);

            await _deviceManager.GetProductCharacteristics(device, device.ModelName, false, false, true);

            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                // A device whose series name is the literal UNSUPPORTED after the characteristics
                // lookup is logged and not shown.
                if (!device.ModelSeriesName.Equals("UNSUPPORTED"))
                {
                    PickerDeviceVm newDevice = PickerDeviceVm.GetNewDevice(device,  _deviceManager, null, null, _showWarningIfUnassociated);
                    // When recents are excluded, a device that IsRecent reports as recent is
                    // skipped. Otherwise the device goes through AddSmbFilteredDevice and the
                    // active view model is refreshed.
                    if (_includeRecents || (!_includeRecents && !IsRecent(newDevice)))
                    {
                        AddSmbFilteredDevice(newDevice);
                        _logger?.LogInfo(() => $"UniqueDeviceChanged adding to DeviceVmList count:{DeviceVmList.Count}");
                        UpdateActivesVm();
                    }
                }
                else
                {
                    _logger?.LogError(() => $"ModelSeriesName is:{device.ModelSeriesName} ");
                }
            });
            _logger?.LogExit();
        }
    }
}
