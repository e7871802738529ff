/*
 * Switches the main page to a newly chosen printer and rebuilds the page state in a fixed order:
 * it clears every banner and button flag, records a snapshot of the device, and resolves remote
 * (cloud-registered) printer data when a user is logged in. It then re-registers the carousel,
 * checks firmware state and refreshes connectivity, supplies, images, settings and discovery data.
 * Most later steps read and write the shared DeviceViewModel and its DeviceModel, so they depend
 * on the assignment made early on. It finishes by reporting a device change, updating pickup and
 * status information, and dispatching the current status to its handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.MainPage
{
    /// <summary>
    /// ViewModel for HomePageBackgroundTask page
    /// </summary>
    public partial class MainPageViewModel : MainPageViewModelCommon
    {
        /// <summary>
        /// Host calls the function to set the current device and trigger the page updates for the new device
        /// </summary>
        /// <param name="device">The device to set as the current device</param>
        public async Task SetCurrentDevice(DeviceVm device)
        {
            // Every visibility flag is cleared first so nothing shown for the previous printer
            // survives; the checks below turn flags back on only when they apply to the new
            // device.
            _logHelper?.LogTiming("Enter SetCurrentDevice at:", _startTime);
            ShowInstantInkBanner = false;
            ShowInstantInkButton = false;
            ShowManageSupplies = false;
            ShowOrderSupplies = false;
            ShowSpecialOffers = false;
            ShowFWUpdatePending = false;
            ShowFWUpdateScreen = false;
            ShowSetupButton = false;
            ShowPrivatePickupCount = false;
            PrivatePickupCount = string.Empty;            
            FWUpdateFailed = false;

            // The handler comes off the old view-model before it is replaced and goes back on
            // further down. When the same object is passed again, this still leaves exactly one
            // subscription.
            if (DeviceViewModel != null)
            {
                DeviceViewModel.PropertyChanged -= Device_PropertyChanged;
            }

            // Taken before _previousDevice and DeviceViewModel are overwritten below. The result
            // is used only at the end, to decide whether the data collector is told about a
            // printer change.
            var hasDeviceChanged = HasCurrentDeviceChanged(device);
            if (device != null && device.DeviceModel != null)
            {
                // The snapshot is created on first use and then refreshed from each new device:
                // the model name plus a full InitializeFrom copy of the model.
                if (_previousDevice == null)
                {
                    _previousDevice = new SmartAppDeviceDataContract();
                }

                _previousDevice.ModelName = device.ModelName;
                if (device.DeviceModel != null)
                {
                    _previousDevice.InitializeFrom(device.DeviceModel, true, true);
                }
            }

            DeviceViewModel = device;

            // Filled only through the callback passed to UpdateIsClaimedPrinter. It stays null
            // unless the lookup hands back a printer.
            ConnectedRemotePrinter remotePrinter = null;
            if (LogonServiceActive.Instance != null && DeviceViewModel?.DeviceModel != null)
            {
                // A non-null access code counts as logged in. When the logon service or the device
                // model is missing, the flag keeps its earlier value.
                IsHpcUserLoggedIn = LogonServiceActive.Instance.AccessCode != null;
                _logHelper?.LogTiming("SetCurrentDevice done CheckUserLogin at:", _startTime);

                if (IsHpcUserLoggedIn)
                {
                    _logHelper?.LogTiming("SetCurrentDevice UpdateIsClaimedPrinter at:", _startTime);

                    var isClaimedPrinter = await _deviceManager.UpdateIsClaimedPrinter(DeviceViewModel?.DeviceModel, (printer) => remotePrinter = printer);
                    _logHelper?.LogEnter(() => "HPC Remote Printer data updated from saved device");
                    // Remote data is applied only when the printer is claimed and a printer object
                    // actually came back; otherwise the device keeps whatever RemotePrinter it
                    // already had.
                    if (isClaimedPrinter && remotePrinter != null)
                    {
                        if (DeviceViewModel?.DeviceModel != null)
                        {
                            DeviceViewModel.RemotePrinter = remotePrinter;
                            _deviceManager.UpdateDdcFromRemotePrinter(DeviceViewModel?.DeviceModel, remotePrinter);
                        }
                    }
                }
            }

            // Awaited before the remote-only handling, so shortcut sync data is refreshed before
            // the status fields below are rewritten.
            await UpdateShortcutSyncinfo();

            // For remote-only printers, an existing RemotePrinter is reused; otherwise the service
            // is asked for one. Both paths set the state reason to PortalModeOnline and switch it
            // to PortalModeOffline only when the two online flags differ and the copied value is
            // false. For example, a model IsOnline of false against a view-model IsOnline of true
            // makes both false and sets the offline reason.
            if (DeviceViewModel?.DeviceModel?.IsRemoteOnly == true)
            {
                if (DeviceViewModel?.RemotePrinter != null)
                {
                    if (DeviceViewModel?.DeviceModel != null)
                    {
                        _logHelper?.LogEnter("Remote Printer not NULL");
                        DeviceViewModel.DeviceModel.IsRemotePrinter = true;
                        // This passes the stored DeviceViewModel.RemotePrinter, which the
                        // claimed-printer lookup above may have just replaced.
                        _deviceManager.UpdateDdcFromRemotePrinter(DeviceViewModel?.DeviceModel, DeviceViewModel.RemotePrinter);
                        if (DeviceViewModel.RemotePrinter?.Ownership?.Ink_capable == true)
                        {
                            DeviceViewModel.IsInstantInkEligible = true;
                        }

                        DeviceViewModel.DeviceModel.Status.StateReasons = StatusType.PortalModeOnline;
                        if (DeviceViewModel?.DeviceModel?.IsOnline != DeviceViewModel.IsOnline)
                        {
                            DeviceViewModel.IsOnline = DeviceViewModel.DeviceModel.IsOnline;
                            if (!DeviceViewModel.IsOnline)
                            {
                                DeviceViewModel.DeviceModel.Status.StateReasons = StatusType.PortalModeOffline;
                            }
                        }
                    }
                }
                else
                {
                    if (LogonServiceActive.Instance != null && DeviceViewModel?.DeviceModel != null)
                    {
                        ConnectedRemotePrinter printer = null;
                        // The printer is captured by the callback. The branch runs only when the
                        // call reports success and a printer was actually supplied.
                        if (await _deviceManager.UpdateIsRemotePrinter(DeviceViewModel.DeviceModel, (p) => printer = p) && printer != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Info, "CurrentDevice is Remote Only");
                            DeviceViewModel.RemotePrinter = printer;
                            DeviceViewModel.DeviceModel.IsRemotePrinter = true;
                            DeviceViewModel.DeviceModel.Status.StateReasons = StatusType.PortalModeOnline;
                            _deviceManager.UpdateDdcFromRemotePrinter(DeviceViewModel.DeviceModel, printer);
                            if (printer.Ownership != null && printer.Ownership.Ink_capable)
                            {
                                DeviceViewModel.IsInstantInkEligible = true;
                            }

                            if (DeviceViewModel.DeviceModel.IsOnline != DeviceViewModel.IsOnline)
                            {
                                DeviceViewModel.IsOnline = DeviceViewModel.DeviceModel.IsOnline;
                                if (!DeviceViewModel.IsOnline)
                                {
                                    DeviceViewModel.DeviceModel.Status.StateReasons = StatusType.PortalModeOffline;
                                }
                            }
                        }
                    }
                }
            }

            // The carousel is re-registered before the property handler is re-attached and before
            // the firmware check, which reads CarouselViewModel.
            await ReregisterCarouselVm();

            DeviceViewModel.PropertyChanged += Device_PropertyChanged;
            await CheckIfDeviceInFwUpdate(CarouselViewModel);

            // Firmware pending and needed checks are skipped while either the carousel or the page
            // shows a firmware progress bar.
            if (CarouselViewModel != null && !CarouselViewModel.ShowFwUpdateProgressBar
                 && !ShowFwUpdateProgressBar)
            {
                if (DeviceViewModel.DeviceModel?.IsRemoteOnly == true)
                {
                    // Remote-only devices get a fresh DeviceStatus whose status mirrors the
                    // view-model's online flag as a portal state.
                    DeviceViewModel.PrinterStatus = new DeviceStatus(_deviceManager.DeviceOperationService, _logHelper);
                    DeviceViewModel.PrinterStatus.CurrentStatus = DeviceViewModel.IsOnline == true ? StatusType.PortalModeOnline : StatusType.PortalModeOffline;
                }

                // Devices without a Uuid skip the firmware checks. CheckFWUpdateNeeded runs only
                // when no pending update was found.
                if (!string.IsNullOrEmpty(CarouselViewModel.DeviceModel.Uuid))
                {
                    _logHelper?.LogInfo(LogLevel.Info, () => $"[FW] {this.GetType()} - Non remote only");
                    await CheckFWUpdatePending();
                    if (!ShowFWUpdatePending)
                    {
                        CheckFWUpdateNeeded();
                    }
                }
            }

            var onlineChanged = false;
            // An offline device that still reports a network connection is rediscovered. Because
            // it was offline before the refresh, a true IsOnline afterwards means the refresh
            // brought it back, and onlineChanged records that.
            if (!device.IsOnline && (device.DeviceModel?.IsNetworkConnected ?? false))
            {
                if (device.DeviceModel.IsNetworkConnected)
                {
                    await _deviceManager.DeviceDiscoveryService.RefreshDeviceAsync(device.DeviceModel.Discovery, false);
                }
                else if (device.DeviceModel.IsUsbConnected)
                {
                    await _deviceManager.UpdateInstalledDevices();
                }

                onlineChanged = device.IsOnline;
            }

            // By C# precedence this reads as (device not null and supplies null) or supplies count
            // equal to zero. In either case, saved supplies are loaded as a fallback.
            if (device != null && device.SuppliesData == null || device?.SuppliesData?.Count == 0)
            {
                if (!device.UpdateFromSavedSupplies())
                {
                    _logHelper.LogInfo(LogLevel.Info, "Supply fetch on app launch failure");
                }
            }

            // Address and IsOnline notifications are raised so bindings pick up values the
            // discovery refresh may have changed.
            if (onlineChanged)
            {
                DeviceViewModel.RaisePropertyChanged(() => DeviceViewModel.Address);
                DeviceViewModel.RaisePropertyChanged(() => DeviceViewModel.IsOnline);
            }

            if (device.IsOnline)
            {
                _logHelper?.LogInfo(LogLevel.Info, () => $"device.IsOnline : Screen name: {this.GetType()}");
                // Only local (not remote-only) devices get a temporary carousel view-model. It is
                // used just to work out whether the setup button should show; its ShowSetupButton
                // is copied through the handler.
                if (device.DeviceModel != null && !device.DeviceModel.IsRemoteOnly)
                {
                    _logHelper?.LogInfo(LogLevel.Info, "Device Online and DeviceModel not null");
                    CarouselDeviceVm carouselVm = CarouselDeviceVm.GetNewDeviceVm(device.DeviceModel, _deviceManager, _connectionHelper, false, false, false, false, _logHelper);
                    if (carouselVm != null && carouselVm.DeviceModel != null && carouselVm.IsOnline)
                    {
                        try
                        {
                            _logHelper?.LogInfo(LogLevel.Info, "carouselVm is not null");
                            carouselVm.IsSelectedItem = true;
                            _logHelper?.LogInfo(LogLevel.Info, $"carouselVm.IsSelectedItem : {carouselVm.IsSelectedItem} ");
                            await UpdateSetUpButtonWithHandler(carouselVm, () =>
                            {
                                ShowSetupButton = carouselVm.ShowSetupButton;
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged and swallowed, so the rest of the online
                            // refresh still runs.
                            _logHelper?.LogException("Exception in Updating setup button", ex);
                        }
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Info, "carouselVm is null");
                    }
                }

                // The condition reduces to: the image is empty, contains "Generic", or does not
                // contain both "_500.png" and "500_temp.png". For example, "x_500.png" alone
                // triggers a product-info and image refresh off the UI thread.
                if (string.IsNullOrWhiteSpace(device.DeviceImageLarge) ||
                 (!string.IsNullOrWhiteSpace(device.DeviceImageLarge) &&
                 (device.DeviceImageLarge.Contains("Generic") ||
                 !(device.DeviceImageLarge.Contains("_500.png") &&
                 device.DeviceImageLarge.Contains("500_temp.png")))))
                {
                    await AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                    {
                        await GetProductInfoForDeviceModel(DeviceViewModel.DeviceModel);
                        await DeviceViewModel.UpdateDeviceImage(null);
                    });
                }

                await AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                {
                    if (DeviceViewModel?.DeviceModel?.IsRemoteOnly == true)
                    {
                        // For remote-only printers whose SmartTasks setting does not exist yet,
                        // the setting is created as enabled, and the response is logged.
                        if ((await _deviceManager.DeviceOperationService.GetSmartTasksStatus()).Result == SmartTasksApiStatus.SettingNotExist)
                        {
                            _logHelper?.LogInfo(LogLevel.Info, "Security Settings not Available");
                            var response = await _deviceManager.DeviceOperationService.UpdateSmartTasksStatus(SmartTasksApiStatus.SettingEnabled);
                            _logHelper?.LogInfo(LogLevel.Info, $"Set SmartTasks Status Response: {response.Result}");
                        }
                    }

                    if (DeviceViewModel?.DeviceModel != null)
                    {
                        _logHelper?.LogInfo(LogLevel.Info, () => "RefreshDeviceSettings: IsOfflinceCompatible");
                        DeviceViewModel.DeviceModel.IsOfflinceCompatible = true;
                    }
                });

                ProductSettingsContainer productSettingsContainer = new ProductSettingsContainer();
                try
                {
                    // The callback stores the settings on the device model. Any exception is
                    // logged, and the method continues.
                    await _deviceManager.DeviceOperationService.GetProductSettings(_deviceManager.SelectedItem, (value) =>
                    {
                        DeviceViewModel.DeviceModel.ProductSettings = value;
                        productSettingsContainer = value;
                    });
                }
                catch (Exception ex)
                {
                    _logHelper?.LogException(ex.Message, ex, true);
                }

                // E-print settings are fetched only while registration state is still Unknown; the
                // empty callback means only the call's side effects on the model are used.
                if (device.DeviceModel?.EPrintRegistrationState == EPrintRegistrationState.Unknown)
                {
                    try
                    {
                        await _deviceManager.DeviceOperationService.GetEprintSettings(device.DeviceModel, value => { }, null, _valve);
                    }
                    catch (Exception ex)
                    {
                        _logHelper?.LogException(ex.Message, ex);
                    }

                    // PlatformIdSpecified is cleared when the device supports the CDM cloud
                    // service.
                    if (device.DeviceModel.PlatformIdSpecified && await _deviceManager.DeviceOperationService.IsCdmCloudServiceSupported(device.DeviceModel))
                    {
                        device.DeviceModel.PlatformIdSpecified = false;
                    }
                }

                await GetProductInfoForCurrentDevice();

                // Skipped when the device has just come online, because the refresh above already
                // ran. The device list is saved only when this refresh actually produced a DNS
                // host name.
                if (!onlineChanged && device.DeviceModel.IsNetworkConnected && string.IsNullOrEmpty(device.DeviceModel.Discovery.Network.DnsHostName))
                {
                    await _deviceManager.DeviceDiscoveryService.RefreshDeviceAsync(device.DeviceModel.Discovery, false);
                    if (!string.IsNullOrEmpty(device.DeviceModel.Discovery.Network.DnsHostName))
                    {
                        await SaveAppDevicesAsync();
                    }
                }

                _logHelper?.LogInfo(LogLevel.Info, () => $"DNS Hostname check done");
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Info, () => $"DeviceViewModel.IsOnline is false");
            }

            CECPrinterSelected();

            // The test-badges flag comes from developer settings and is false when there are none.
            // The security result call is not awaited, so the method carries on while it runs.
            bool testSecurityBadges = _devSettings != null ? _devSettings.IsCustomFeatureEnabled("IsTestSecurityBadges") : false;
            device.GetSmartSecurityResultAsync(testSecurityBadges);
            _logHelper?.LogInfo(LogLevel.Info, () => $"CECPrinterSelected Done");
            // Remote access is not enabled while the firmware progress page is showing.
            if (!ShowFWUpdateProgressPage)
            {
                _logHelper?.LogTiming($"SetCurrentDeviceInternal CallEnableRemoteAccess at:", DateTime.Now.Ticks);
                CallEnableRemoteAccess();
                _logHelper?.LogTiming($"SetCurrentDeviceInternal local done CallEnableRemoteAccess at:", DateTime.Now.Ticks);
            }

            // The data collector hears only about real device changes, and gets the developer
            // settings first if it has none yet.
            if (hasDeviceChanged)
            {
                if (DataCollection.DataCollector.Instance.DeveloperSettings == null)
                {
                    DataCollection.DataCollector.Instance.DeveloperSettings = _devSettings;
                }

                if (DeviceViewModel != null)
                {
                    DataCollection.DataCollector.Instance.PrinterChangedAction(DeviceViewModel.DeviceModel);
                }
                else
                {
                    DataCollection.DataCollector.Instance.PrinterChangedAction(null);
                }
            }

            IsSmartTasksEnabledForAllPrinters = true;
            await UpdatePrivatePickupCount(CarouselViewModel);
            // Only network-connected devices are refreshed here; private pickup count and PLS info
            // are updated for every device.
            if (DeviceViewModel != null && DeviceViewModel.DeviceModel != null && DeviceViewModel?.DeviceModel?.IsNetworkConnected == true)
            {
                await RefreshCurrentDevice();
            }
            await UpdatePLSinfo();
            // The previous status is kept, and the current state reason is looked up in the
            // supported-status table. A matching handler runs; an unsupported status is logged
            // with its numeric value.
            await AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
            {
                if (_supportedStatusTypes != null)
                {
                    if (_currentStatusType != null)
                    {
                        _previousStatusType = _currentStatusType;
                    }

                    _currentStatusType = device.DeviceModel.Status.StateReasons;
                    if (_supportedStatusTypes.ContainsKey((StatusType)_currentStatusType))
                    {
                        _supportedStatusTypes[(StatusType)_currentStatusType]?.Invoke();
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Info, () => $"[AlertDialog] Status not Supported in the Home Screen- " + (int)_currentStatusType);
                    }
                }
                else
                {
                    _logHelper?.LogInfo(LogLevel.Info, () => $"[AlertDialog] Status Types are null");
                }
            });
            // This runs after the awaited dispatch above, so it replaces the previous status
            // stored there.
            _previousStatusType = StatusType.HasflagControlPanel;
            // Signals that the whole device switch has finished; every step above has completed by
            // this point, apart from the un-awaited security call.
            TrackHomeBackgroundTaskDone();
        }
    }
}
