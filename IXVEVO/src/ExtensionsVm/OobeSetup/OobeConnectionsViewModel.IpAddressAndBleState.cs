/*
 * Finds the printer's network address during setup and records Bluetooth status changes for
 * display. GetIpAddressFromPrinter chooses a source device by connection type and by whether the
 * printer has a Bluetooth id. Otherwise it keeps an address the current device already has, or
 * builds a fallback device and reconnects. When a fallback device exists and there is no success
 * yet, it asks the device operation service for an address over USB or Wi-Fi within a time limit.
 * BleStateChangedHandler keeps a history of distinct states and shows the latest one in an error
 * message on the UI thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Discovery.Ble;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using ConnectionType = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.ConnectionType;
using DeviceDataContract = IXVEVO.CoreVm.SmartAppDeviceDataContract;
using IXVEVO.Jarvis.DeviceSvcs;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
	public partial class OobeConnectionsViewModel : CancelPageViewModel
	{
		/// <summary>
		/// When setup is being exited, nothing is tried and the default result is returned.
		/// </summary>
		async Task<WifiConfigResult> GetIpAddressFromPrinter()
		{
			DateTime startTime = DateTime.Now;
			DeviceDataContract? device = null;
			DeviceDataContract? awcDevice = null;
			WifiConfigResult result = default;

			if (!_oobeSetupHelper.ExitOobeSetup)
			{
				if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
				{
					awcDevice = _oobeSetupHelper.CurrentDevice;
				}
				else if (_oobeSetupHelper.PrinterInfo != null && _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId != Guid.Empty)
				{
					device = _oobeSetupHelper.CurrentDevice;
					// Setting Success here also skips the lookup block below, which needs a
					// non-null fallback device.
					result = WifiConfigResult.Success;
				}
				else
				{
					// We need to default to one of the awc ip addresses, as the printer may be at either 192.168.223.100
					// or 192.168.223.1
					awcDevice = CreateDevice("192.168.223.1", false);

					if (_oobeSetupHelper.CurrentDevice != null &&
						!_oobeSetupHelper.SetupUtils.IsInvalidIpAddress(_oobeSetupHelper.CurrentDevice.IpAddress))
					{
						// We already have an ip address, most likely the printer is already connected to a network.
						device = _oobeSetupHelper.CurrentDevice;
						await CleanupAwcDeviceAndSetCurrentDevice(device, awcDevice);
						_logger?.LogInfo(LogLevel.Info, () => "Printer already has a valid ip address");
						result = WifiConfigResult.Success;
					}
					else
					{
						await _deviceManager!.DeviceOperationService.ReconnectAwcPrinter(awcDevice);
					}
				}

				// In the TempUsb branch, a null CurrentDevice leaves awcDevice null, so no lookup
				// runs.
				if (awcDevice != null && result != WifiConfigResult.Success)
				{
					// The lookup gets a separate device initialized from the fallback device, and
					// the address on this copy decides success below.
					device = new DeviceDataContract();
					device.InitializeFrom(awcDevice, true, true);

					try
					{
						var cts = new CancellationTokenSource(60000); // We don't expect this to take more than 60 seconds
						try
						{
							// Use ExecuteOnUiThread rather simply Dispatch to ensure we are on the UI thread; Dispatch returns immediately
							// if already on the UI thread, but this code is NOT obviously running on the UI thread.
							await AsyncUiContext.Default.ExecuteOnUiThread(() =>
							{
								OnPropertyChanged(nameof(StatusMessage));
								return Task.CompletedTask;
							});
							if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
							{
								_oobeSetupHelper.PreviousDevice = awcDevice;
								result = await _deviceManager!.DeviceOperationService.AwcGetIpAddressOverTempUsb(device!, _oobeSetupHelper.ConnectedWifiNetworkInfo,
									_oobeSetupHelper.ConnectedWifiNetworkSecurityKey, cts.Token);
							}
							else
							{
								result = await _deviceManager!.DeviceOperationService.AwcGetIpAddressOverWifi(device!, _oobeSetupHelper.ConnectedWifiNetworkInfo,
									_oobeSetupHelper.ConnectedWifiNetworkSecurityKey, cts.Token);
							}
						}
						finally
						{
							cts.Dispose();
						}

						// A valid address here overrides whatever result the service returned,
						// while an invalid one keeps the service result.
						if (!_oobeSetupHelper.SetupUtils.IsInvalidIpAddress(device.Discovery.Network.IpAddress))
						{
							await CleanupAwcDeviceAndSetCurrentDevice(device, awcDevice);
							result = WifiConfigResult.Success;
						}
						else
						{
							// Clears the PreviousDevice set before a USB lookup when no usable
							// address came back.
							_oobeSetupHelper.PreviousDevice = null;
						}
					}
					catch (Exception e)
					{
						_logger?.LogException("", e);
						// Clears it only if it still refers to this attempt's fallback device, so
						// a value set elsewhere is kept.
						if (ReferenceEquals(_oobeSetupHelper.PreviousDevice, awcDevice))
						{
							_oobeSetupHelper.PreviousDevice = null;
						}
					}
				}
			}

			// device is still null when setup was exited, so the log shows NOT_AVAILABLE.
			_logger?.LogTiming(() => $"IpAddress Status : {result}, success : {device?.IpAddress ?? "NOT_AVAILABLE"}", startTime.Ticks);
			return result;
		}

		private bool _bleStateChanged;
		/// <summary>
		/// Starts empty, so the history always begins with a comma; states 3, 3, 5 give ",3,5".
		/// </summary>
		private string? _cumulativeBleState = "";
		/// <summary>
		/// Null until the first event, so the first state is always recorded.
		/// </summary>
		private sbyte? _lastBleState;

		public async void BleStateChangedHandler(HpBleStatus e)
		{
			sbyte state = (sbyte)e;
			_bleStateChanged = true;
			_logger?.LogEnter(() => $"BleStateChanged _lastBleState:{_lastBleState} state:{state}");

			await AsyncUiContext.Default.ExecuteOnUiThread(() =>
			{
				// A repeated state does not grow the history, but the error text is still rebuilt.
				if (_lastBleState != state)
				{
					_cumulativeBleState = $"{_cumulativeBleState},{state}";
					_lastBleState = state;
				}

				ShowErrorCode = true;

				// A resource without the placeholder is shown unchanged, and a missing resource
				// sets LastError to null.
				var lastError = _resourceInstance?.GetString("UnrecoverableOdErrorCodeFmt/Text") as string;
				if (lastError?.Contains("{0}") == true)
				{
					lastError = lastError.Replace("{0}", $"{_lastBleState}");
				}

				LastError = lastError;
			});
			_logger?.LogExit(() => $"BleStateChanged _cumulativeResult:{_cumulativeBleState} ");
		}
	}
}
