namespace IXVEVO.CoreVm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;

    using IXVEVO.ExtensionViewModels.CommonUi;
    using IXVEVO.Jarvis.Auth;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
    using IXVEVO.Jarvis.Discovery;
    using IXVEVO.Jarvis.Logger;
    using IXVEVO.Jarvis.SwaggerSvcs.Portal;
    using IXVEVO.Jarvis.SysUtils;
    using IXVEVO.SmartAppVm;

    public partial class DevicePickerVm : BindableBase, IDevicePickerVm
    {
        private async Task LoadConnectedDevicesAsync()
        {
            List<ConnectedRemotePrinter> rearticles = null;
            try
            {
                rearticles = await this._deviceManager.ConnectedService.GetAuthorizedClaimedPrinters(LogonServiceActive.Instance);
            }
            catch (NotSupportedException ex)
            {
                this._logger?.LogException("GetAuthorizedClaimedPrinters threw exception", ex);
            }

            // A search aborted during the cloud call stops here, so no list or message changes are
            // made.
            if (this.AbortingSearch)
            {
                return;
            }

            // A null or empty result still falls through to the final UI update, which shows the
            // no-printers message when nothing is selected.
            if (rearticles != null && rearticles.Count > 0)
            {
                int i = 0;
                foreach (var remotePrinter in rearticles)
                {
                    // safety in case a null made it into the list of remote printers
                    if (remotePrinter == null)
                    {
                        continue;
                    }

                    var role = remotePrinter.GetRole();
                    // Only printers the user manages through an ownership record, or owns outright
                    // without one, are shown; every other role/ownership combination is logged and
                    // skipped.
                    if (role == AuthorizedRoles.Manages && remotePrinter.Ownership != null ||
                        role == AuthorizedRoles.Owns && remotePrinter.Ownership == null)
                    {
                        // Offline printers are dropped only for non-SMB users; when the user's org
                        // is SMB they are kept and shown.
                        if (remotePrinter?.Device_status?.Connection_state == "offline" && !UserOrgs.IsUserOrgSmb)
                        {
                            this._logger?.LogInfo(LogLevel.Info, () => $"{i}:device is offline, no name found (can be disconnected or no longer claimed)");
                            continue;
                        }

                        // Image list example: with 3 images, the small image is element 1 and the
                        // large is element 2 (the last); with 1 image the small is null and the
                        // large is element 0.
                        var ddcFromRemote = new SmartAppDeviceDataContract()
                        {
                            DisplayName = remotePrinter.Printer_info?.Make_and_model.Trim(),
                            DeviceImageSmall = remotePrinter.Printer_info?.Images?.Image?.Count > 1 ? remotePrinter.Printer_info.Images.Image.ElementAt(1) : null,
                            DeviceImageLarge = remotePrinter.Printer_info?.Images?.Image?.Count > 0 ? remotePrinter.Printer_info.Images.Image.ElementAt(remotePrinter.Printer_info.Images.Image.Count - 1) : null,
                            ModelName = remotePrinter.Printer_info?.Make_and_model.Trim(),
                            ModelSeriesName = remotePrinter.Printer_info?.Make_and_model_family
                        };

                        // An empty series name falls back to ModelName, which is already trimmed.
                        if (string.IsNullOrWhiteSpace(ddcFromRemote.ModelSeriesName))
                        {
                            ddcFromRemote.ModelSeriesName = ddcFromRemote.ModelName;
                        }
                        else
                        {
                            ddcFromRemote.ModelSeriesName = ddcFromRemote.ModelSeriesName.Trim();
                        }

                        var dispName = ddcFromRemote.DisplayName;
                        // Names that start with "IXVEVO " or "Velvito" are left as they are; e.g.
                        // "Foo 123" becomes "IXVEVO Foo 123".
                        if (!dispName.StartsWith("IXVEVO ", StringComparison.Ordinal)
                            && !dispName.StartsWith("Velvito", StringComparison.Ordinal))
                        {
                            ddcFromRemote.DisplayName = "IXVEVO " + dispName;
                        }

                        if (!ddcFromRemote.ModelName.StartsWith("IXVEVO ", StringComparison.Ordinal)
                            && !ddcFromRemote.ModelName.StartsWith("Velvito", StringComparison.Ordinal))
                        {
                            ddcFromRemote.ModelName = "IXVEVO " + ddcFromRemote.ModelName;
                        }

                        // Series names starting with "UNSUPPORTED" are kept without the prefix.
                        if (!string.IsNullOrWhiteSpace(ddcFromRemote.ModelSeriesName)
                            && !ddcFromRemote.ModelSeriesName.StartsWith("UNSUPPORTED")
                            && !ddcFromRemote.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal)
                            && !ddcFromRemote.ModelSeriesName.StartsWith("Velvito", StringComparison.Ordinal))
                        {
                            ddcFromRemote.ModelSeriesName = "IXVEVO " + ddcFromRemote.ModelSeriesName;
                        }

                        var pickerDeviceVm = PickerDeviceVm.GetNewDevice(ddcFromRemote, this._deviceManager);
                        // Cloud-claimed printers are marked online and remote-only, whatever their
                        // network state.
                        pickerDeviceVm.DeviceModel.Discovery.Network.IsOnline = true;
                        pickerDeviceVm.DeviceModel.IsRemoteOnly = true;
                        pickerDeviceVm.IsRemoteOnlyDevice = true;
                        pickerDeviceVm.DeviceModel.IsRemotePrinter = true;
                        this._deviceManager.UpdateDdcFromRemotePrinter(pickerDeviceVm.DeviceModel, remotePrinter);
                        // Falls back to the generic image when neither the cloud data nor
                        // UpdateDdcFromRemotePrinter gave a large image.
                        if (string.IsNullOrWhiteSpace(pickerDeviceVm.DeviceModel.DeviceImageLarge))
                        {
                            pickerDeviceVm.DeviceModel.DeviceImageLarge = this._genericImagePath;
                        }

                        pickerDeviceVm.RemotePrinter = remotePrinter;
                        if (remotePrinter.Ownership != null)
                        {
                            pickerDeviceVm.IsInstantInkEligible = remotePrinter.Ownership.Ink_capable;
                        }

                        pickerDeviceVm.AddressString = this._remoteString;
                        if (this._deviceManager.SelectedItem != null)
                        {
                            var curr = this._deviceManager.SelectedItem;
                            // Marks the entry as current when it equals the device manager's
                            // selected item.
                            if (pickerDeviceVm.DeviceModel.Equals(curr))
                            {
                                pickerDeviceVm.IsCurrentDevice = true;
                            }
                        }

                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            lock (this._connDeviceVmListLock)
                            {
                                // The duplicate check runs under _connDeviceVmListLock inside the
                                // UI-thread callback, so two concurrent passes cannot both add the
                                // same Printer_id.
                                if (!this.ConnectedDeviceVmList.Any((device) => device.RemotePrinter.Printer_info.Printer_id.Equals(pickerDeviceVm.RemotePrinter.Printer_info?.Printer_id)))
                                {
                                    this.ConnectedDeviceVmList.Add(pickerDeviceVm);
                                }
                            }

                            if (this.ShowNoPrintersMessage)
                            {
                                this.ShowNoPrintersMessage = false;
                            }
                        });
                        // Set only after at least one printer has been added to the connected
                        // list.
                        this.state = true;
                        i++;
                    }
                    else
                    {
                        this._logger?.LogInfo(LogLevel.Info, () => $"{i}:bad device role:{role} info may be missing");
                    }
                }
            }

            // Runs even after an empty or failed load, so the UI always leaves its loading state.
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                if (this._deviceManager.SelectedItem == null)
                {
                    this.ShowNoPrintersMessage = true;
                }
                else
                {
                    this.NotifyHomePageConnectedDevicesAvailable = true;
                }
            });
        }

        private void OnDeviceFound(object sender, DeviceDiscoveryServicesEventArgs args)
        {
            this._logger?.LogInfo(LogLevel.Info, () => $"OnDeviceFound Provider:{args.DeviceProvider} kind:{args.Kind} name:{args.Device?.DisplayName} ip:{args.Device?.Network.IpAddress}");

            // Devices newly added by the post-scan provider are ignored here; other kinds of event
            // from that provider still go through.
            if (args.DeviceProvider.ProviderGuid == _postScanProviderGuid && args.Kind == DeviceFoundKind.Added)
            {
                this._logger?.LogInfo(LogLevel.Info, () => $"Ignoring provider: {args.DeviceProvider.ProviderGuid}");
                return;
            }

            var ddc = args.Device;
            if (ddc != null)
            {
                // This prevents BEEP from adding WNCP onhold devices before they are possibly replaced with cached version from portal
                var newDev = this._deviceManager.AddDdcToDeviceManager(ddc);
                // Updates the inactive list when the device manager returns a new entry or already
                // holds an equal discovered or beaconing device.
                if (newDev != null || this._deviceManager.DiscoveredOrBeaconingDevices.Any(d => d.Equals(ddc)))
                {
                    this._logger?.LogInfo(LogLevel.Info, () => $"OnDeviceFound  adding to DeviceVmList count:{this.DeviceVmList.Count}");

                    // create VM (or update?) for the new device added to dev mgr
                    this.UpdateInactivesVm();
                }
            }

            // If there is no DDC still, OnDevicesChanged will find it soon
            this._logger?.LogInfo(
                LogLevel.Info,
                () => $"OnDeviceFound: _waitingForDiscovered:{this._waitingForDiscovered}, _waitingForBeaconing:{this._waitingForBeaconing}, _waitingForConnected:{this._waitingForConnected}");

            // Runs detached from OnDeviceFound, so it can overlap with a later call's pass; it
            // works on a snapshot array so changes to DeviceVmList during the awaits do not break
            // the loop.
            async Task TrickleDevices()
            {
                this._logger?.LogInfo(
                    LogLevel.Info,
                    () => $"_trickleDevices ActiveDeviceVmList count:{this.ActiveDeviceVmList?.Count} InactiveDeviceVmList count:{this.InactiveDeviceVmList?.Count}");
                this._logger?.LogInfo(
                    LogLevel.Info,
                    () => $"_trickleDevices Connected count:{this.ConnectedDeviceVmList?.Count} GroupDevices count:{this.GroupDevices?.Count}");
                if (this.DeviceVmList != null && this.DeviceVmList?.Count > 0)
                {
                    var devVmArray = this.DeviceVmList.ToArray();
                    for (int i = 0; i < devVmArray.Length; i++)
                    {
                        var dev = devVmArray[i];
                        if (this.AbortingSearch)
                        {
                            break;
                        }

                        // A model name that parses as an IP address means no real name is known
                        // yet; GetMakeAndModel either fills it in through the callback or the
                        // device is skipped.
                        if (this._connectionHelper.IsValidIpAddress(dev.ModelName))
                        {
                            // if async product characteristics path returns false for a nonspecific
                            // device like a jetdirect, remove it right away
                            if (!await this._deviceManager.DeviceOperationService.GetMakeAndModel(dev.DeviceModel, (name) => { dev.ModelName = name; }, false))
                            {
                                this._logger.LogInfo(LogLevel.Info, () => $"{i}:device is offline, no name found (can be disconnected or no longer claimed)");
                                continue;
                            }
                        }

                        // A missing image, or one whose path contains "Generic" or "_500.png",
                        // triggers a product-characteristics lookup; the device is added only if
                        // that lookup returns true.
                        if (string.IsNullOrEmpty(dev.DeviceModel.DeviceImageSmall) ||
                            (!string.IsNullOrEmpty(dev.DeviceModel.DeviceImageSmall) && (dev.DeviceModel.DeviceImageSmall.Contains("Generic") || dev.DeviceModel.DeviceImageSmall.Contains("_500.png"))))
                        {
                            AssociatedProvider.CheckAndUpdateName(dev.DeviceModel);

                            // remoteprinter will have the connected info so we can skip
                            // if device type is not important, skip the request for characteristic info
                            if (await _deviceManager.GetProductCharacteristics(dev.DeviceModel, dev.ModelName, false, false, true))
                            {
                                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    lock (this._connDeviceVmListLock)
                                    {
                                        // avoid a race where same item appears twice?
                                        if (!this.ConnectedDeviceVmList.Any((device) => device.RemotePrinter.Printer_info.Printer_id.Equals(dev.RemotePrinter.Printer_info?.Printer_id)))
                                        {
                                            this.ConnectedDeviceVmList.Add(dev);
                                        }
                                    }
                                });
                            }
                        }
                        else
                        {
                            // since the device has an image, add to the ConnectedDeviceVmList
                            var existingRemoteDevice = this._connectedDevices.GetDeviceModel(dev.DeviceModel.CacheId);
                            // Copies the images onto the cached connected-device model with the
                            // same CacheId so both show the same pictures.
                            if (existingRemoteDevice != null)
                            {
                                existingRemoteDevice.DeviceImageLarge = dev.DeviceModel.DeviceImageLarge;
                                existingRemoteDevice.DeviceImageSmall = dev.DeviceModel.DeviceImageSmall;
                            }
                            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                lock (this._connDeviceVmListLock)
                                {
                                    // avoid a race where same item appears twice?
                                    if (!this.ConnectedDeviceVmList.Any((device) => device.RemotePrinter.Printer_info.Printer_id.Equals(dev.RemotePrinter.Printer_info?.Printer_id)))
                                    {
                                        this.ConnectedDeviceVmList.Add(dev);
                                    }
                                }
                            });
                        }
                    }

                    devVmArray = null;
                }
            }

            // Fire-and-forget; exceptions from the pass are not observed here.
            _ = TrickleDevices();

            this._logger?.LogInfo(LogLevel.Info, () => $"OnDeviceFound end DeviceVmList count:{this.DeviceVmList?.Count} groupDevices:{this.GroupDevices?.Count}");
            // Queued without awaiting, so it may run before TrickleDevices has finished adding
            // devices.
            _ = AsyncUiContext.Default.ExecuteOnUiThread(() => { this.CollectAndSendDiscoveredPrinterInfo(this.GroupDevices); });
        }
    }
}
