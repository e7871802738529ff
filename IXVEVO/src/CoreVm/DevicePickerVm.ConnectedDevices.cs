/*
 * Fetches the user's claimed remote printers from the connected service, keeps those whose role
 * and ownership match, and builds a picker view model for each with prefixed names, chosen images
 * and remote-only flags. Each model is added to the shared connected-device list on the UI thread,
 * under _connDeviceVmListLock, unless a device with the same Printer_id is already there. A search
 * aborted during the fetch returns before any list or message change. The final step depends only
 * on whether the device manager has a selected item: it shows the no-printers message or flags the
 * home page.
 */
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
            List<ConnectedRemotePrinter> remotePrinters = null;
            try
            {
                // Only NotSupportedException is caught. Other exceptions propagate to the caller.
                // After a caught exception remotePrinters stays null, so the loop is skipped but
                // the final UI step still runs.
                remotePrinters = await this._deviceManager.ConnectedService.GetAuthorizedClaimedPrinters(LogonServiceActive.Instance);
            }
            catch (NotSupportedException ex)
            {
                this._logger?.LogException("GetAuthorizedClaimedPrinters threw exception", ex);
            }

            // This check comes after the await, so a search aborted while the service call was
            // pending changes neither the list nor the messages.
            if (this.AbortingSearch)
            {
                return;
            }

            if (remotePrinters != null && remotePrinters.Count > 0)
            {
                // i is incremented only for accepted printers. The index in the log messages is
                // therefore the count accepted so far, not the position in remotePrinters.
                int i = 0;
                foreach (var remotePrinter in remotePrinters)
                {
                    // safety in case a null made it into the list of remote printers
                    if (remotePrinter == null)
                    {
                        continue;
                    }

                    var role = remotePrinter.GetRole();
                    // && binds tighter than ||, so only two cases are accepted: Manages with an
                    // ownership record, or Owns without one. For example, Owns with Ownership set
                    // falls to the else branch and is logged as a bad role.
                    if (role == AuthorizedRoles.Manages && remotePrinter.Ownership != null ||
                        role == AuthorizedRoles.Owns && remotePrinter.Ownership == null)
                    {
                        // Offline printers are dropped unless the user's organization is SMB. The
                        // match is exact, so only the lowercase string "offline" counts.
                        if (remotePrinter?.Device_status?.Connection_state == "offline" && !UserOrgs.IsUserOrgSmb)
                        {
                            this._logger?.LogInfo(LogLevel.Info, () => $"{i}:device is offline, no name found (can be disconnected or no longer claimed)");
                            continue;
                        }

                        // The small image is the second entry and needs at least two images. The
                        // large image is the last entry and needs at least one. With three images,
                        // small is index 1 and large is index 2. With one image, small is null and
                        // large is that image.
                        var ddcFromRemote = new SmartAppDeviceDataContract()
                        {
                            DisplayName = remotePrinter.Printer_info?.Make_and_model?.Trim(),
                            DeviceImageSmall = remotePrinter.Printer_info?.Images?.Image?.Count > 1 ? remotePrinter.Printer_info.Images.Image.ElementAt(1) : null,
                            DeviceImageLarge = remotePrinter.Printer_info?.Images?.Image?.Count > 0 ? remotePrinter.Printer_info.Images.Image.ElementAt(remotePrinter.Printer_info.Images.Image.Count - 1) : null,
                            ModelName = remotePrinter.Printer_info?.Make_and_model?.Trim(),
                            ModelSeriesName = remotePrinter.Printer_info?.Make_and_model_family
                        };

                        // A blank family name falls back to the model name, which was already
                        // trimmed.
                        if (string.IsNullOrWhiteSpace(ddcFromRemote.ModelSeriesName))
                        {
                            ddcFromRemote.ModelSeriesName = ddcFromRemote.ModelName;
                        }
                        else
                        {
                            ddcFromRemote.ModelSeriesName = ddcFromRemote.ModelSeriesName.Trim();
                        }

                        var dispName = ddcFromRemote.DisplayName;
                        // Names that are missing or start with "IXVEVO " or "Velvito" are left as
                        // they are; e.g. "Foo 123" becomes "IXVEVO Foo 123".
                        if (!string.IsNullOrWhiteSpace(dispName)
                            && !dispName.StartsWith("IXVEVO ", StringComparison.Ordinal)
                            && !dispName.StartsWith("Velvito", StringComparison.Ordinal))
                        {
                            ddcFromRemote.DisplayName = "IXVEVO " + dispName;
                        }

                        if (!string.IsNullOrWhiteSpace(ddcFromRemote.ModelName)
                            && !ddcFromRemote.ModelName.StartsWith("IXVEVO ", StringComparison.Ordinal)
                            && !ddcFromRemote.ModelName.StartsWith("Velvito", StringComparison.Ordinal))
                        {
                            ddcFromRemote.ModelName = "IXVEVO " + ddcFromRemote.ModelName;
                        }

                        // The series name is also left alone when it starts with "UNSUPPORTED".
                        // That check passes no StringComparison, so it uses the culture-sensitive
                        // StartsWith overload.
                        if (!string.IsNullOrWhiteSpace(ddcFromRemote.ModelSeriesName)
                            && !ddcFromRemote.ModelSeriesName.StartsWith("UNSUPPORTED")
                            && !ddcFromRemote.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal)
                            && !ddcFromRemote.ModelSeriesName.StartsWith("Velvito", StringComparison.Ordinal))
                        {
                            ddcFromRemote.ModelSeriesName = "IXVEVO " + ddcFromRemote.ModelSeriesName;
                        }

                        var pickerDeviceVm = PickerDeviceVm.GetNewDevice(ddcFromRemote, this._deviceManager);
                        // These flags are set before UpdateDdcFromRemotePrinter fills in the model
                        // from the remote printer. The generic image is used only if
                        // DeviceImageLarge is still empty after that call.
                        pickerDeviceVm.DeviceModel.Discovery.Network.IsOnline = true;
                        pickerDeviceVm.DeviceModel.IsRemoteOnly = true;
                        pickerDeviceVm.IsRemoteOnlyDevice = true;
                        pickerDeviceVm.DeviceModel.IsRemotePrinter = true;
                        this._deviceManager.UpdateDdcFromRemotePrinter(pickerDeviceVm.DeviceModel, remotePrinter);
                        if (string.IsNullOrWhiteSpace(pickerDeviceVm.DeviceModel.DeviceImageLarge))
                        {
                            pickerDeviceVm.DeviceModel.DeviceImageLarge = this._genericImagePath;
                        }

                        pickerDeviceVm.RemotePrinter = remotePrinter;
                        // Ownership is non-null only for the Manages case, so Instant Ink
                        // eligibility is set only for managed printers.
                        if (remotePrinter.Ownership != null)
                        {
                            pickerDeviceVm.IsInstantInkEligible = remotePrinter.Ownership.Ink_capable;
                        }

                        pickerDeviceVm.AddressString = this._remoteString;
                        if (this._deviceManager.SelectedItem != null)
                        {
                            var curr = this._deviceManager.SelectedItem;
                            // The entry is marked current when DeviceModel.Equals matches the
                            // manager's selected item.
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
                                // same Printer_id; an entry without one matches nothing.
                                if (!this.ConnectedDeviceVmList.Any((device) => device.RemotePrinter?.Printer_info?.Printer_id?.Equals(pickerDeviceVm.RemotePrinter.Printer_info?.Printer_id) == true))
                                {
                                    this.ConnectedDeviceVmList.Add(pickerDeviceVm);
                                }
                            }

                            // The no-printers message is cleared for each accepted printer, even
                            // when the duplicate check kept it out of the list.
                            if (this.ShowNoPrintersMessage)
                            {
                                this.ShowNoPrintersMessage = false;
                            }
                        });
                        // state is set true for every accepted printer, even one that was skipped
                        // as a duplicate.
                        this.state = true;
                        i++;
                    }
                    else
                    {
                        this._logger?.LogInfo(LogLevel.Info, () => $"{i}:bad device role:{role} info may be missing");
                    }
                }
            }

            // This step runs even when no printers were fetched or the fetch failed. The message
            // is shown only when nothing is selected. Otherwise the home page is told connected
            // devices are available, whatever this pass found.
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
    }
}
