/*
 * Reacts to device-discovery events by keeping the picker's device view-model lists in step with
 * what providers report. OnDeviceFound merges the inactive and active lists into GroupDevices
 * under _grpDeviceVmListLock, hides the no-printers message once something is added, and
 * recalculates WaitingForData. OnUniqueDeviceDiscovered and OnUniqueDeviceState build
 * PickerDeviceVm entries on the UI thread, skip duplicates by Uuid, skip recents unless
 * _includeRecents is set, and may set ManualDevice for the manual provider. OnUniqueDeviceChanged
 * refreshes a matching entry in place or, failing that, drops the device from the installed-USB
 * and associated caches.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SmartAppVm;
using TelteTor;
using Action = System.Action;

namespace IXVEVO.CoreVm
{
    public partial class DevicePickerVm : BindableBase, IDevicePickerVm
	{
		public enum DpState
		{
			DpStart,
			DpPrinterNotListed,
			DpSearching1,
			DpSearching2,
			DpSearching3,
			DpNoPrinters,
			DpNoPrinters1,
			DpNoPrinters2,
			DpNoPrinters3,
			DpNoNetwork,
			DpNoWifiBt,
			DpFoundPrinters,
			DpFoundNetwork,
			DpFoundWifiBt,
			DpEnd,
			LandingDiscover,
			RegularDiscover,
			Beaconing,
			Completed
		};

		#region EventHandler

		private async Task OnDeviceFound(SmartAppDeviceDataContract[] deviceList)
		{
			// This pause is applied after the no-printers message is hidden: 200 ms when
			// _trickleDevices is set, otherwise 0, and Task.Delay(0) completes at once.
			var delay = 0;
			if (_trickleDevices)
			{
				delay = 200;
			}

			var somethingChanged=false;

            //first, add the inactive devices
            foreach (var activeVm in InactiveDeviceVmList.ToList())
			{
				// Entries with no model, or whose ModelSeriesName is exactly "UNSUPPORTED"
				// (case-sensitive), never reach GroupDevices.
				if(activeVm.DeviceModel==null || activeVm.DeviceModel.ModelSeriesName.Equals("UNSUPPORTED"))
					continue;
				// Only the membership test and the add are locked, so they cannot interleave with
				// other holders of the lock; the awaited delay runs outside it.
				lock (_grpDeviceVmListLock)
					if (!GroupDevices.Contains(activeVm))
					{
						GroupDevices.Add(activeVm);
						somethingChanged = true;
					}
				// somethingChanged stays true once set, so only clearing ShowNoPrintersMessage
				// keeps this delay from repeating on every later entry.
				if (somethingChanged && ShowNoPrintersMessage)
				{
					ShowNoPrintersMessage = false;
				    await Task.Delay(delay);
				}
			}

			//then, add the active devices
			foreach (var inactiveVm in ActiveDeviceVmList.ToList())
			{
				// This is the same model filter as the first loop, so both lists must pass the
				// same rules before grouping.
				if (inactiveVm.DeviceModel != null && !inactiveVm.DeviceModel.ModelSeriesName.Equals("UNSUPPORTED"))
				{
					lock (_grpDeviceVmListLock)
					{
						if (!GroupDevices.Contains(inactiveVm))
						{
							GroupDevices.Add(inactiveVm);
							somethingChanged = true;
						}
					}
				}
				if (somethingChanged && ShowNoPrintersMessage)
				{
					ShowNoPrintersMessage = false;
                    await Task.Delay(delay);
				}
			}

			_logger?.LogInfo(LogLevel.Info, () => $"OnDeviceFound:"
						   + "GroupDevices:" + string.Join(" -- \n", GroupDevices.Select(d => d.DisplayName)));
			// The helper receives the flag so far and its return value replaces it, so a change
			// made there can also hide the message below.
			somethingChanged= UpdateConnectedDevicesToGroupDevices(somethingChanged);
			if (somethingChanged && ShowNoPrintersMessage)
			{
				ShowNoPrintersMessage = false;
			    await Task.Delay(delay);
			}
			_waitingForDiscovered = false;
			IsBusy = false;
			_logger?.LogInfo(LogLevel.Info, () => $"OnDeviceFound: _waitingForDiscovered:{_waitingForDiscovered}, _waitingForBeaconing:{_waitingForBeaconing}, _waitingForConnected:{_waitingForConnected}");
			// Only the discovered wait is cleared here, so WaitingForData stays true while a
			// beaconing or connected wait is still pending.
			WaitingForData = _waitingForDiscovered || _waitingForBeaconing || _waitingForConnected;
			_logger?.LogTiming("OnDeviceFound end Progress bar Stopped done : ", _startTime);
		}

		private async Task OnUniqueDeviceDiscovered(object sender, UniqueDeviceDiscoveredEventArgs args)
		{
			_logger?.LogInfo(LogLevel.Info, ()=> "UniqueDeviceDiscovered name:" + args?.Device?.DisplayName);

			// An event with no args or no device is only logged.
			if (args?.Device == null)
				return;

			var device = args.Device;
		    if ("0.0.0.0".Equals(device.IpAddress))
		    {
                _logger?.LogInfo(LogLevel.Info, () => "invalid IpAddress:" + device.IpAddress);
		        return;
		    }
			AssociatedProvider.CheckAndUpdateName(device);

			// Detect if the modelno has changed requiring us to update the device otherwise leave in ready to be discovered state
			if (await _deviceManager.GetProductCharacteristics(device, device.ModelName, false, false, false))
			{
				// This is reached only when GetProductCharacteristics returns true; otherwise the
				// device is logged and dropped.
				await AsyncUiContext.Default.ExecuteOnUiThread(() =>
			    {
			        var vm = PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: _showWarningIfUnassociated);

			        // Don't add recent devices to new lists
			        if (_includeRecents
			            || (!_includeRecents && !IsRecent(vm)))
			        {
			            // This is a duplicate check by Uuid that ignores case; existing entries
			            // with an empty Uuid never match, so the device is added when no entry
			            // shares its Uuid.
			            if (!DeviceVmList.Any(dev => !string.IsNullOrEmpty(dev.DeviceModel.Uuid) && dev.DeviceModel.Uuid.Equals(device.Uuid, StringComparison.OrdinalIgnoreCase)))
			            {
			                AddSmbFilteredDevice(PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: _showWarningIfUnassociated));
			                _logger?.LogInfo(LogLevel.Info, () => "NOT Adding name:" + device.DisplayName);

			                UpdateActivesVm();
			            }
			        }

			        // A manually entered device also becomes ManualDevice, always with the
			        // unassociated warning on, whether or not it was added to the list above.
			        if (args.DeviceProvider.ProviderGuid == DeviceProviderId.Manual)
			        {
			            ManualDevice = PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: true);
			        }
			    });
            }
            else
				_logger.LogInfo(LogLevel.Info, () => $"OnDeviceFound ignoring device:{device}");
		}

		protected async Task OnUniqueDeviceState(object sender, UniqueDeviceStateArgs args)
		{
			_logger?.LogInfo(LogLevel.Info, () => "UniqueDevice: " + args.Device.DisplayName);

			var device = args.Device;
            // A USB device that is neither associated nor from the ghost provider is only logged
            // and never added.
            if ((device.IsUsbProvider) && !(device.IsAssociated) && !(device.IsGhostProvider)){
				_logger?.LogInfo(LogLevel.Info, () => "USB "+ device.ModelName + " is not associated properly, not adding");
			}
			else
			{
				// transientDm is used only by the log line below.
				var transientDm = new DiscoveredDevice(device);
				_logger?.LogInfo(LogLevel.Info, () => $"Temporarily adding unique device {transientDm?.DisplayName}, address:{transientDm?.Address}, IsAssociated={transientDm?.IsAssociated}, IsOnline={transientDm?.IsOnline}");

				await AsyncUiContext.Default.ExecuteOnUiThread(() =>
			    {
			        var shouldAdd = false;
			        foreach (var item in DeviceVmList)
			        {
                        // Equals against each entry's model decides the match: a match that now
                        // has an IP address is updated in place, while a match without one marks
                        // the device for adding.
                        if (args.Device.Equals(item.DeviceModel))
			            {
			                if (!string.IsNullOrEmpty(device.IpAddress))
			                {
                                _logger?.LogInfo(LogLevel.Info, () => "Resolved (on-the-fly) an associated network device " + device.DisplayName);

			                    item.DeviceModel = device;
			                    item.SetConnectionType(false);
			                    item.SetPrimaryColor(true);
			                    item.RaisePropertyChanged(() => item.DeviceImageLarge);
			                    item.RaisePropertyChanged(() => item.DeviceImageSmall);
			                    // continue skips the "ignoring" log for entries updated here;
			                    // every other entry, matched or not, is logged as ignored.
			                    continue;
			                }
			                shouldAdd = true;
			            }
			            _logger?.LogInfo(LogLevel.Info, () => $"OnDeviceFound ignoring dev:{item}");
			        }

			        if (shouldAdd)
			        {
			            var vm = PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: _showWarningIfUnassociated);

			            // Don't add recent devices to new lists
			            if ((_includeRecents
			                 || (!_includeRecents && !IsRecent(vm)))
			                && !DeviceVmList.Any(dev => !string.IsNullOrEmpty(device.Uuid) && device.Uuid.Equals(dev.DeviceModel.Uuid)))
			            {
			                AddSmbFilteredDevice(PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: _showWarningIfUnassociated));
			                _logger?.LogInfo(LogLevel.Info, () => "shouldAdd true for name:" + device.DisplayName);

			                UpdateActivesVm();
			            }

			            // Here ManualDevice is set only when shouldAdd is true, and its warning
			            // follows _showWarningIfUnassociated.
			            if (args.DeviceProvider.ProviderGuid == DeviceProviderId.Manual)
			            {
			                ManualDevice = PickerDeviceVm.GetNewDevice(device, _deviceManager, showWarningIfUnassociated: _showWarningIfUnassociated);
			            }
			        }
			    });
            }
        }
        
        protected async Task OnUniqueDeviceChanged(object sender, UniqueDeviceChangedArgs args)
		{
			var device = args.Device;
			_logger?.LogInfo(LogLevel.Info, () => "UniqueDeviceChanged name:" + device?.DisplayName);
			if(device == null)
				return;

			// The lookup uses device.Equals on each entry's model, the same match rule as the
			// state handler.
			var deviceVm = DeviceVmList.FirstOrDefault(arg => device.Equals(arg.DeviceModel));
			if (deviceVm != null)
			{
				_logger?.LogInfo(LogLevel.Info, () => $"UniqueDeviceChanged deviceVm:{deviceVm}");
				await AsyncUiContext.Default.ExecuteOnUiThread(() =>
				{
					// The model is replaced before UpdateActivesVm and UpdateInactivesVm run, so
					// both derived lists are rebuilt from the new model.
					deviceVm.DeviceModel = device;
					deviceVm.OnModelChanged();
					deviceVm.DeviceModel.IpAddress = device.IpAddress;
					deviceVm.RaisePropertyChanged(()=>deviceVm.DeviceModel);
					UpdateActivesVm();
					UpdateInactivesVm();
					_logger?.LogInfo(LogLevel.Info, () => $"UniqueDeviceChanged after  update act and inact deviceVm:{deviceVm}");
				});
				// A found entry ends the handler here; the cache clean-up below runs only for
				// devices that have no view model.
				return;
			}
			_logger?.LogInfo(LogLevel.Info, () => "UniqueDeviceChanged but " + device.ModelName + " not found in DeviceVmList");

			if (_installedUsbPrinters != null)
			{
				// This matches by ModelName and removes only the first hit, so a second installed
				// USB printer of the same model stays.
				var ielement = _installedUsbPrinters.FirstOrDefault<IXVEVO.Jarvis.Discovery.DiscoveredDevice>(arg => arg.ModelName.Equals(device.ModelName));
				if (ielement != null)
				{
					_installedUsbPrinters.Remove(ielement);
				}
				else
					_logger?.LogInfo(LogLevel.Info, () => $"UniqueDeviceChanged but " + device.ModelName + " not found in _installedUsbPrinters");
			}

			if (_associatedDevices != null)
			{
				// Associated devices are matched by Uuid instead, again removing at most one
				// entry.
				var delement = _associatedDevices.FirstOrDefault<IXVEVO.Jarvis.Discovery.DiscoveredDevice>(arg => arg.Uuid.Equals(device.Uuid));
				if (delement != null)
				{
					_associatedDevices.Remove(delement);
				}
				else
					_logger?.LogInfo(LogLevel.Info, () => $"UniqueDeviceChanged but " + device.ModelName + " not found in _associatedDevices");
			}
		}
        #endregion
    }
}
