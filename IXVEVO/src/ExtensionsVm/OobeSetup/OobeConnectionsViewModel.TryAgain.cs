/*
 * Handles the Try Again action of the connection page. It reports which error modal was showing,
 * clears every error flag and counts the press in _tryAgainCount. It then uses the previous page
 * state and previous Wi-Fi result to decide whether to end the flow or restart setup from a state
 * that matches the connection type. Restarts go through StartSetupProcess. Unless IsE2EPrinter is
 * set, the first two presses restart and the third shows the second error with Try Again hidden.
 */
namespace IXVEVO.ExtensionsVm.OobeSetup {
	using IXVEVO.DataCollection;
	using IXVEVO.ExtensionViewModels.CommonUi;
	using IXVEVO.ExtensionsVm;
	using IXVEVO.ExtensionsVm.OobeSetup;
	using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
	using IXVEVO.Jarvis.DeviceSvcs;
	using IXVEVO.Jarvis.DeviceSvcs.Definitions;
	using IXVEVO.Jarvis.SysUtils;
	using System;
	using System.Threading.Tasks;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using IXVEVO.Jarvis.Storage;

	public partial class OobeConnectionsViewModel : CancelPageViewModel {

		public async Task TryAgainHandler() {
			_logger?.LogEnter();
			// Sends only one telemetry event, for the first showing modal in the order connect
			// error, error, second error. The flags are still set at this point because they are
			// cleared below.
			if (this.DisplayConnectError) {
				DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "AppPrinterConnectErrorModal", "HardwareSetup-v01", screenPath: "/OobeConnectionWifi/", controlName: "TryAgain");
			}
			else if (this.DisplayError) {
				DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "PrinterWifiConnectionErrorModal", "HardwareSetup-v01", screenPath: "/OobeConnectionWifi/", controlName: "TryAgain");
			}
			else if (this.DisplaySecondError) {
				DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "SecondWifiConnectionErrorModal", "HardwareSetup-v01", screenPath: "/OobeConnectionWifi/", controlName: "TryAgain");
			}

			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
			// Every error flag and the BLE change marker are cleared before the decision below, so
			// both ending and restarting start from a page with no error shown.
			if (this.DisplayError) {
				this.DisplayError = false;
			}
			if (this.DisplaySecondError) {
				this.DisplaySecondError = false;
			}
			if (this.HideTryAgain) {
				this.HideTryAgain = false;
			}

			if (this.DisplayConnectError) {
				this.DisplayConnectError = false;
			}

			if (this.ShowTryEthernetError) {
				this.ShowTryEthernetError = false;
			}

			if (this.ShowCheckUpdateError) {
				this.ShowCheckUpdateError = false;
			}

			if (this.Display5GhzErrorText) {
				this.Display5GhzErrorText = false;
			}

			if (this.DisplayUnsupportedErrorText) {
				this.DisplayUnsupportedErrorText = false;
			}

			if (this.Display802Dot1XNotSupportedErrorText) {
				this.Display802Dot1XNotSupportedErrorText = false;
			}

			if (this.Display802Dot1XCannotConfigureErrorText) {
				this.Display802Dot1XCannotConfigureErrorText = false;
			}

			if (this.DisplaySecurityNotSupportedErrorText) {
				this.DisplaySecurityNotSupportedErrorText = false;
			}

			if (this.DisplayGenericErrorText) {
				this.DisplayGenericErrorText = false;
			}

			if (this.ShowErrorCode) {
				this.ShowErrorCode = false;
			}

			if (this._bleStateChanged) {
				this._bleStateChanged = false;
			}

			int retries = 3;
			// Incremented on every call, including calls that end early, so a value above 2 means
			// the third or later press.
			_tryAgainCount++;
			_logger?.LogInfo($"Invoking StartSetupProcess");
			// When the previous state is already End, the call does nothing beyond clearing the
			// flags.
			if (_prevState != OobeSetupHelper.ConnectionPageStates.End) {
				// These five results are not retried. The page moves to End, and on the UI thread
				// the cancel handler is kept if CheckIfOnWifiNetwork returned true; otherwise a
				// cancel click is triggered.
				if (_prevResult == WifiConfigResult.unsupportedAp ||
						_prevResult == WifiConfigResult.unsupportedSecurityAp ||
						_prevResult == WifiConfigResult.Exeption802D1xNotSupport ||
						_prevResult == WifiConfigResult.FailureMoreInfo ||
						_prevResult == WifiConfigResult.Exception802D1xCannotConfig) {
					bool isOnWifi;
					this.CurrentProgressState = OobeSetupHelper.ConnectionPageStates.End;
					_oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
					this.HelperObject = this._oobeSetupHelper;
					isOnWifi = await _oobeSetupHelper.CheckIfOnWifiNetwork();
					await AsyncUiContext.Default.ExecuteOnUiThread(() => {
						if (isOnWifi) {
							_oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(() => CancelButtonHandler());
						}
						else {
							_oobeSetupHelper.ShellTitleBar.OnCancelClick();
						}
					});
					return;
				}
				else {
					// Must be read before the next line can overwrite CurrentState with AwcConn.
					// Reading it later would lose BleResetFail and pick SettingBleWifiConfig
					// instead of BleResetWifi.
					bool bleResetFailed = _oobeSetupHelper.CurrentState == OobeProgressStates.BleResetFail;
					if (_oobeArgs.LaunchFrom != OobeLaunchFrom.SptReconnect.ToString()) {
						_oobeSetupHelper.CurrentState = OobeProgressStates.AwcConn;
					}

					// Restart state by connection: temporary USB goes to GettingWifiNetworks. A
					// printer with a non-empty Bluetooth device id goes to BleResetWifi after a
					// failed reset, or to SettingBleWifiConfig otherwise. Anything else goes to
					// ConnectingToPrinter. Any other previous state is only logged and leaves
					// CurrentProgressState unchanged.
					if (_prevState == OobeSetupHelper.ConnectionPageStates.ConnectingToPrinter || this._prevState == OobeSetupHelper.ConnectionPageStates.GettingWifiNetworks || 
							_prevState == OobeSetupHelper.ConnectionPageStates.BleResetStart || this._prevState == OobeSetupHelper.ConnectionPageStates.BleResetSuccess ||
							_prevState == OobeSetupHelper.ConnectionPageStates.SettingBleWifiConfig || this._prevState == OobeSetupHelper.ConnectionPageStates.BleResetWifi) {
						if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb) {
							this.CurrentProgressState = OobeSetupHelper.ConnectionPageStates.GettingWifiNetworks;
						}
						else if (this._oobeSetupHelper.PrinterInfo != null && this._oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId != Guid.Empty) {
							if (bleResetFailed) {
								CurrentProgressState = OobeSetupHelper.ConnectionPageStates.BleResetWifi;
							}
							else {
								this.CurrentProgressState = OobeSetupHelper.ConnectionPageStates.SettingBleWifiConfig;
							}
						}
						else {
							this.CurrentProgressState = OobeSetupHelper.ConnectionPageStates.ConnectingToPrinter;
						}
					}
					else {
						_logger?.LogError($"Unexpected state encountered before trying to connect printer: this._prevState {this._prevState}");
					}

					_logger?.LogInfo($"_oobeSetupHelper.ConnectionTypeSelected = {_oobeSetupHelper.ConnectionTypeSelected}, CumulativeStateString: {_oobeSetupHelper.CumulativeStateString}");
					bool reconnected = false;
					// USB and temporary USB skip the SSID check and count as reconnected.
					if (_oobeSetupHelper.ConnectionTypeSelected != ConnectionType.TempUsb && _oobeSetupHelper.ConnectionTypeSelected != ConnectionType.Usb) {
						reconnected = await GetConnectedSsidAgain();
					}
					else {
						reconnected = true;
					}

					if (!reconnected) {
						_logger?.LogInfo($"reconnected = {reconnected}");
						_failedCount++;
						this.DisplayError = false;
						if (this.DisplayConnectError) {
							this.DisplayConnectError = false;
						}

						// IsE2EPrinter only shows the update error here. Otherwise, for example,
						// presses one and two give _tryAgainCount 1 and 2 and restart setup, and
						// the third gives 3 and shows the second error with Try Again hidden.
						if (this.IsE2EPrinter) {
							this.ShowCheckUpdateError = true;
						}
						else {
							if (_tryAgainCount <= 2) {
								_logger?.LogInfo($"This is 1st or 2nd try for unreachable reason");
								this.DisplaySecondError = false;
								this.ShowCheckUpdateError = false;
								await StartSetupProcess();
							}
							else {
								this.DisplaySecondError = true;
								this.HideTryAgain = true;
								this.ShowCheckUpdateError = false;
							}
						}

						this._oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
						this._oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
						this._oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
					}
					else {
						_logger?.LogInfo($"reconnected = {reconnected}");
						this.DisplayError = false;
						this.DisplayConnectError = false;
						if (IsE2EPrinter) {
							// After a reconnect this printer kind resets the counter to 0, so a
							// later failure starts counting from one again.
							_tryAgainCount = 0;
							this.DisplaySecondError = false;
							this.ShowTryEthernetError = false;
							this.ShowCheckUpdateError = false;
							await StartSetupProcess();
						}
						else if (IsFlexPrinterWithOffer && (_oobeSetupHelper.CumulativeStateString).ToString().Contains("SelWifiPassword")) {
							bool isOnWifi;
							_oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
							this.CurrentProgressState = OobeSetupHelper.ConnectionPageStates.End;
							_oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
							this.HelperObject = this._oobeSetupHelper;
							isOnWifi = await _oobeSetupHelper.CheckIfOnWifiNetwork();
							await AsyncUiContext.Default.ExecuteOnUiThread(() => {
								if (isOnWifi) {
									_oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(() => CancelButtonHandler());
								}
								else {
									_oobeSetupHelper.ShellTitleBar.OnCancelClick();
								}
							});
							return;
						}
						else {
							if (_tryAgainCount <= 2) {
								_logger?.LogInfo($"This is 1st or 2nd try for offline / network not recognized / security etc reason");
								this.DisplaySecondError = false;
								this.ShowTryEthernetError = false;
								this.ShowCheckUpdateError = false;
								await StartSetupProcess();
							}
							else {
								_logger?.LogInfo($"This is 3rd try");
								this.DisplaySecondError = true;
								this.HideTryAgain = true;
								this._oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
								this._oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
								this._oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
							}
						}
					}
				}
			}
			// Skipped by both early returns, so those paths log entry without a matching exit.
			_logger?.LogExit();
		}

		private enum StepState
		{
			/// <summary>
			/// No state change yet
			/// </summary>
			Progress,
			/// <summary>
			/// Step failed
			/// </summary>
			Fail,
			/// <summary>
			/// Step succeeded
			/// </summary>
			Done,
		}
	}
}
