/*
 * Decides whether the current device is already cloud-paired or has finished setup, keeps it in
 * the user's recent-device list, and reacts to printers reported as added. The two check methods
 * call the device operation service and read its results through callbacks that fill local
 * variables. IsOobeCompleted falls back to CheckOobeComplete when the status query fails.
 * SaveRecentSelectedItem either puts CurrentDevice at the front of AppUserDevices or merges it
 * into a matching entry, then makes it SelectedItem and saves the list. DeviceAddedHandler builds
 * a device entry for a new printer and raises DeviceChangeMessage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.SmartAppVm;
using IXVEVO.CoreVm;
using PrintCore;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
	public partial class OobeSetupHelper : IOobeSetupHelper
	{
		/// <summary>
		/// Because it is static, one lock is shared by all OobeSetupHelper instances.
		/// </summary>
		private static readonly AsyncLock _lock = new AsyncLock();

		async Task<bool> IsDeviceAlreadyPaired()
		{
			Logger?.LogEnter();

			bool paired = false;
			// Filled only by the result callback, so it is read only when the call reports
			// success.
			CloudPairingResult result = null;
			var succeeded = await DeviceManager.DeviceOperationService.GetIotPairing(
				CurrentDevice,
				(resp) => Logger?.LogInfo(() => string.Format("{0} {1}", resp?.Request, resp?.StatusCode)),
				(res) => result = res);

			if (succeeded)
			{
				Logger?.LogInfo(() => $"GetIotPairing() - state: {result.State}");
				// Only FrontChannelPaired counts as paired; every other state returns false.
				paired = result.State == CloudPairingState.FrontChannelPaired;
			}
			else
			{
				Logger?.LogError($"GetIotPairing() failed!");
			}
			Logger?.LogExit(() => $"succeeded: {succeeded}, Paired: {paired}");
			return paired;
		}

		async Task<bool> IsOobeCompleted()
		{
			Logger?.LogEnter();

			bool result = false;
			bool setupComplete = false;
			bool swSetupComplete = false;

			// The two callbacks set the local flags; the two null arguments pass no handler for
			// those slots.
			bool succeeded = await DeviceManager.DeviceOperationService.GetCdmSetupStatus(
				CurrentDevice,
				(resp) => Logger?.LogInfo(() => string.Format("{0} {1}", resp?.Request, resp?.StatusCode)),
				(setup) => setupComplete = setup,
				(swSetup) => swSetupComplete = swSetup,
				null, null,
				new DeviceOperationOptions()
				{
					Valve = _valve
				});

			if(succeeded)
			{
				Logger?.LogInfo(() => $"GetCdmSetupStatus() - setupComplete: {setupComplete}, swSetupComplete: {swSetupComplete}");
				// Either flag is enough to treat setup as complete.
				result = setupComplete | swSetupComplete;
			}
			else
			{
				Logger?.LogInfo("GetCdmSetupStatus() failed! Assuming it is a SOL");
				OobeConfigContainer oobeConfigContainer = null;
				// In the fallback, result becomes true only for the Provisioned or Complete
				// onboarding states; a failed call or a null container leaves it false.
				succeeded = await DeviceManager.DeviceOperationService.CheckOobeComplete(CurrentDevice, (value) => oobeConfigContainer = value);
				if(succeeded && oobeConfigContainer != null)
				{
					Logger?.LogInfo("CheckOobeComplete() oobeConfigContainer has values");
					if(oobeConfigContainer.iOTPortalOnboardingState == IOTPortalOnboardingStateEnum.RegState_Provisioned
					   || oobeConfigContainer.iOTPortalOnboardingState == IOTPortalOnboardingStateEnum.RegState_Complete)
					{
						result = true;
					}
				}
				Logger?.LogInfo(() => $"CheckOobeComplete() - result: {result}");
			}

			// After a failed status query, this logs the outcome of the fallback call.
			Logger?.LogExit(() => $"succeeded: {succeeded}");

			return result;

		}

		public async Task SaveRecentSelectedItem()
		{
			Logger?.LogEnter("SaveRecentSelectedItem");

			// Returns before LogExit, so nothing is logged as exit or saved.
			if (CurrentDevice == null)
			{
				return;
			}

			try
			{
				SmartAppDeviceDataContract recentDevice = null;
				// If DeviceManager is null, the list is null, the device is treated as new, and
				// the insert and save steps are skipped.
				List<SmartAppDeviceDataContract> recentDevices = DeviceManager?.AppUserDevices.Select(d => d as SmartAppDeviceDataContract).ToList();

				if (recentDevices != null)
				{
					if (CurrentDevice.IsNetworkConnected)
					{
						// Network devices match on IP address; the first match in list order wins.
						recentDevice = recentDevices.Where((recent) => recent.IpAddress == CurrentDevice.IpAddress).FirstOrDefault();
					}
					else
					{
						// USB devices match only USB-connected entries, by equality or by serial
						// number; the first entry meeting either test wins.
						foreach (var recent in recentDevices)
						{
							if (recent.IsUsbConnected && recent == CurrentDevice)
							{
								recentDevice = recent;
								break;
							}
							if (recent.IsUsbConnected)
							{
								if (recent?.SerialNumber == CurrentDevice?.SerialNumber)
								{
									recentDevice = recent;
									break;
								}
							}
						}
					}
				}

				bool changed = false;
				if (recentDevice == null)
				{
					Logger?.LogInfo(LogLevel.Debug, "device is not a recent so add it");

					// A display name is derived only when the device has none.
					if (string.IsNullOrEmpty(CurrentDevice.DisplayName))
					{
						var productDevice = new SmartAppDeviceDataContract();

						// Adds the prefix unless already present; for example "X100" becomes
						// "IXVEVO X100", while "Velvito X100" stays unchanged.
						if (!string.IsNullOrEmpty(CurrentDevice.ModelName)
							&& !CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.Ordinal)
							&& !CurrentDevice.ModelName.StartsWith("Velvito", StringComparison.Ordinal))
						{
							CurrentDevice.ModelName = "IXVEVO " + CurrentDevice.ModelName;
						}

						if (!string.IsNullOrEmpty(CurrentDevice.ModelSeriesName)
							&& !CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal)
							&& !CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED")
							&& !CurrentDevice.ModelSeriesName.StartsWith("Velvito", StringComparison.Ordinal))
						{
							CurrentDevice.ModelSeriesName = "IXVEVO " + CurrentDevice.ModelSeriesName;
						}

						// The snapshot holds the prefixed names; after GetProductCharacteristics,
						// a non-empty snapshot name that differs is copied back onto
						// CurrentDevice.
						productDevice.InitializeFrom(CurrentDevice, true, false);

						await DeviceManager.GetProductCharacteristics(CurrentDevice, CurrentDevice.ModelName, false, false, true);

						string displayName = string.Empty;
						// Toner devices are named after the model, others after the series.
						if (CurrentDevice.IsTonerDevice)
						{
							if (!string.IsNullOrEmpty(productDevice.ModelName) && productDevice.ModelName != CurrentDevice.ModelName)
							{
								CurrentDevice.ModelName = productDevice.ModelName;
							}
							displayName = CurrentDevice.ModelName;
						}
						else
						{
							if (!string.IsNullOrEmpty(productDevice.ModelSeriesName) && productDevice.ModelSeriesName != CurrentDevice.ModelSeriesName)
							{
								CurrentDevice.ModelSeriesName = productDevice.ModelSeriesName;
							}
							displayName = CurrentDevice.ModelSeriesName;
						}

						if (!string.IsNullOrEmpty(displayName))
						{
							if (CurrentDevice.IsNetworkConnected)
							{
								// For network devices, DisplayName is set only if the
								// hostname-based name contains "("; otherwise it stays empty.
								displayName = await CreateDisplayNameWithHostname(CurrentDevice, displayName);
								if (displayName.Contains("("))
								{
									CurrentDevice.DisplayName = displayName;
								}
							}
							else
							{
								CurrentDevice.DisplayName = displayName;
							}
						}
					}

					CurrentDevice.OwsCompleted = OwsCompleted;
					// A new recent starts with one OOBE flow entry and goes to the front of the
					// list.
					CurrentDevice.OobeFlowEntries = 1;
					DeviceManager?.AppUserDevices.Insert(0, CurrentDevice);
					Logger?.LogInfo(LogLevel.Debug, () => $"device added OobeFlowEntries:{CurrentDevice.OobeFlowEntries} OwsCompleted:{CurrentDevice.OwsCompleted}");
				}
				else
				{
					// OwsCompleted can be raised here but never cleared; OobeFlowEntries only
					// grows, so a stored 3 with a current 2 stays 3.
					if (OwsCompleted)
					{
						recentDevice.OwsCompleted = OwsCompleted;
						changed = true;
					}
					if (NumberOfOobeFlowEntries > recentDevice.OobeFlowEntries)
					{
						recentDevice.OobeFlowEntries = NumberOfOobeFlowEntries;
						changed = true;
					}
					// The stored entry is refreshed from the current device and then replaces it,
					// so later steps work on the list's own instance.
					recentDevice.InitializeFrom(CurrentDevice, true, false);
					CurrentDevice = recentDevice;
					Logger?.LogInfo(LogLevel.Debug, () => $"SaveRecentSelectedItem found device as a recent OobeFlowEntries:{CurrentDevice.OobeFlowEntries} OwsCompleted:{CurrentDevice.OwsCompleted}");
				}

				if (DeviceManager != null && CurrentDevice != null)
				{
					// SelectedItem is reassigned even when it already equals the device if either
					// counter changed.
					if (DeviceManager.SelectedItem == null || !DeviceManager.SelectedItem.Equals(CurrentDevice) || changed)
					{
						Logger?.LogInfo(LogLevel.Debug, "SaveRecentSelectedItem device is not SelectedItem");
						DeviceManager.SelectedItem = CurrentDevice;
					}
					else
					{
						Logger?.LogInfo(LogLevel.Debug, "SaveRecentSelectedItem device is SelectedItem");
					}

					if (CurrentDevice?.IsAssociated == true)
					{
						// Associated devices are persisted before the device list is saved.
						await PersistTheAssociatedStatus(CurrentDevice);
						IsDeviceSaved = true;
					}

					// Network information is fetched only for an online device with an empty
					// NetworkList.
					if (CurrentDevice?.IsOnline == true && !CurrentDevice.NetworkList.Any())
					{
						await DeviceManager.UpdateNetworkInformation(CurrentDevice);
					}

					await DeviceManager.SaveApplicationDevicesAsync();
					IsDeviceSaved = true;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown; IsDeviceSaved keeps its earlier value if
				// the save steps were not reached.
				Logger?.LogException("SaveRecentSelectedItem", ex);
			}

			Logger?.LogExit(() => $"SaveRecentSelectedItem OobeFlowEntries:{CurrentDevice?.OobeFlowEntries} OwsCompleted:{CurrentDevice?.OwsCompleted}");
		}

		async void DeviceAddedHandler(object sender, object e)
		{
			Logger?.LogEnter();

			var printer = e as PMPrinter;
			Logger?.LogInfo($"Watcher - Added {printer.Name}");

			var installedDevices = await AssociatedProvider.GetInstalledDevicesAsync(DeviceManager);

			SmartAppDeviceDataContract newDevice;
			// USB printers get an associated USB device and may move to the top of the list;
			// network printers take the other path.
			if(IsUsbDevice(printer))
			{
				newDevice = GetNewAssociatedUsbDevice(printer, installedDevices);
				if (newDevice != null)
				{
					if (DeviceManager != null)
					{
						//set selected item so that it's displayed
						DeviceManager.SelectedItem = newDevice;

						//this will move the new device added to the top of the list
						if (DeviceManager?.AppUserDevices != null)
						{
							if (DeviceManager?.AppUserDevices.Count > 0)
							{
								// The new device replaces the first entry only when that entry
								// already has the same display name; otherwise the list is left as
								// it is.
								if(DeviceManager?.AppUserDevices[0].DisplayName?.Equals(newDevice.DisplayName) == true)
								{
									DeviceManager?.AppUserDevices.RemoveAt(0);
									DeviceManager?.AppUserDevices.Insert(0, newDevice);
								}   
							}
						}
					}
				}
			}
			else
			{
				newDevice = GetNewAssociatedNetworkDevice(printer, installedDevices);
			}

			// The added event is raised only when either path produced a device.
			if (newDevice != null)
			{
				DeviceChangeMessage?.Invoke(this, new DeviceChangedEventArgs(DeviceChangedEventArgs.ChangeType.Added, newDevice));
			}

			Logger?.LogExit();
		}
	}
}
