/*
 * Runs the printer connection page as a loop-driven state machine in one async method. Start picks
 * the route: USB-assisted setup, AWC through ConnectingToPrinter, BLE Wi-Fi configuration, or a
 * BLE Wi-Fi reset for reconnect launches. Work states call one printer operation, stamp times into
 * the tracker's LocalContext and the UI event data, and record _prevState and _prevResult. They
 * then move on, or to their error state. Most error states map the result to an OobeProgressStates
 * value and pass through Disconnecting, which chooses the final page from _prevState and
 * _prevResult. After the loop, the display flags choose between the error title bar and a cancel
 * route home.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Ble;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using static IXVEVO.ExtensionsVm.OobeSetup.OobeSetupHelper;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeConnectionsViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Entry point for the connection page's state machine; callers await the whole run. The loop below runs until CurrentProgressState
        /// reaches End, so every case must assign a new state or the loop never exits. After the
        /// loop, the method picks the error page, the cancel-to-home path or nothing (success has
        /// already navigated home), then resumes telemetry and sends the timing data.
        /// </summary>
        public async Task StartSetupProcess()
        {
            // Tick count taken before any work. LogTiming near the end receives it and reports how
            // long the whole run took, retries and error handling included.
            var start = DateTime.Now.Ticks;

            if (TrackerSingleton.Instance != null)
            {
                // Sets the tracker's global context to the printer model before any step runs, so
                // records from the run carry it. It is skipped when no printer info is known yet.
                // The log line falls back to "no supported protocol" when the IP discovery product
                // id is null or empty.
                if(_oobeSetupHelper.PrinterInfo != null )
                {
                    TrackerSingleton.Instance.PdsmqApi.SetGlobalContext(_oobeSetupHelper.PrinterInfo.ModelName);
                    _logger?.LogInfo(LogLevel.Trace, () => $"|Thr:{Environment.CurrentManagedThreadId}|Printer name is {_oobeSetupHelper.PrinterInfo.ModelName} " +
                                                          $"from Provider {(string.IsNullOrEmpty(_oobeSetupHelper.PrinterInfo.Discovery.IpDiscoveryProductId)?"no supported protocol":_oobeSetupHelper.PrinterInfo.Discovery.IpDiscoveryProductId)}:{_oobeSetupHelper.PrinterInfo.IpAddress}");
                }
                
                // LocalContext collects this run's timing and result keys. Clearing it here drops
                // keys left by an earlier run; it is sent and cleared again after the loop.
                TrackerSingleton.Instance.LocalContext.Clear();
                TrackerSingleton.Instance.LocalContext["Start_SetupProcess"] = DateTime.Now.ToString("O") ?? "";
            }

            // Opens this run's event trail. The EndSetupProcess event at the bottom closes it, so
            // a run that reaches the end adds a matching start and end pair around the per-state
            // events.
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                "/", "StartSetupProcess", null, null, null, true);

            bool completed = false;

            // Resets every flag that the post-loop checks read, plus the step texts. Without this,
            // an error flag left true by a previous run would send this run to the error title bar
            // even after success. _exitFlow and _bleStateChanged are cleared for the same reason.
            ShowCancelConfirmation = false;
            DisplayConnectError = false;
            DisplayError = false;
            DisplaySecondError = false;
            HideTryAgain = false;
            DisplayReconnectErrorOverlay = false;
            DisplayResetNetworkOverBleOverlay = false;
            ShowCheckUpdateError = false;
            ShowTryEthernetError = false;
            _exitFlow = false;
            DisplayGenericErrorText = false;
            Display5GhzErrorText = false;
            DisplayUnsupportedErrorText = false;
            Display802Dot1XNotSupportedErrorText = false;
            Display802Dot1XCannotConfigureErrorText = false;
            DisplaySecurityNotSupportedErrorText = false;
            ShowErrorCode = false;
            _bleStateChanged = false;
            Text1String = string.Empty;
            TextDesc1String = string.Empty;
            TextDesc1Visibility = false;
            Text2String = string.Empty;
            TextDesc2String = string.Empty;
            TextDesc2Visibility = false;
            Text3String = string.Empty;
            TextDesc3String = string.Empty;
            TextDesc3Visibility = false;
            Text4String = string.Empty;
            TextDesc4String = string.Empty;
            TextDesc4Visibility = false;

            // Route label sent with the timing data at the end. Start overwrites it each time it
            // runs, so it reports the route chosen on the last pass through Start. Example: a BLE
            // failure that falls back through Start to ConnectingToPrinter ends labelled "Awc",
            // not "Ble".
            var connType = "Awc";

            // The BLE provider is fetched here to log the case where BLE is available but the
            // printer has no Bluetooth device id; the flow does not change because of it. Start
            // uses bleProvider again to look up the device for reconnect launches.
            IDeviceProvider bleProv = _deviceManager?.DeviceDiscoveryService?.GetRegisteredProvider(DeviceProviderId.BluetoothLe);
            var bleProvider = bleProv as IBleProvider;
            if (bleProvider != null && _oobeSetupHelper.PrinterInfo != null && _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId == Guid.Empty)
            {                
                _logger?.LogInfo(LogLevel.Certify, "Ble On but BLE setup not supported by Printer", true);
            }

            // Shared across states: the work states write it, and the error states and
            // Disconnecting read it. The start value InvalidIpAddress survives when no step has
            // set it, as on the USB route, where Start goes straight to GettingWifiNetworks.
            // Disconnecting treats InvalidIpAddress like Success when it classifies _prevResult.
            var connectResult = WifiConfigResult.InvalidIpAddress;

            // The run starts from whatever CurrentProgressState holds on entry. If that is already
            // End, the body never runs and only the post-loop steps execute. Each pass handles one
            // state. A case that leaves the state unchanged runs again on the next pass.
            while (CurrentProgressState != ConnectionPageStates.End)
            {
                _logger?.LogInfo(LogLevel.Certify, () => $"Current progress state is {CurrentProgressState}");

                // Cleared on every pass, so a true value left by the previous state cannot count
                // as success for the state now running.
                completed = false;

                switch(CurrentProgressState)
                {
                    // Error handling can send the flow back here to retry, so the route can be
                    // chosen more than once per run. The branches are checked in order: USB first,
                    // then a reconnect launch that has not yet finished a BLE reset, then any
                    // printer with a Bluetooth device id, and AWC otherwise. Example: a reconnect
                    // launch whose CurrentState is BleResetCmplt skips the reset branch; with a
                    // Bluetooth id set, it goes to SettingBleWifiConfig.
                    case ConnectionPageStates.Start:
                        await UpdateUI();

                        _prevState = CurrentProgressState;

                        if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                        {
                            CurrentProgressState = ConnectionPageStates.GettingWifiNetworks;
                            connType = "UsbSow";

                        }
                        else if (_oobeSetupHelper.PrinterInfo != null && _oobeArgs.LaunchFrom == OobeLaunchFrom.SptReconnect.ToString()
                                                                      && _oobeSetupHelper.CurrentState != OobeProgressStates.BleResetCmplt)
                        {
                            // Marks the run as BLE-only. When BLE steps fail or throw, this keeps
                            // the Bluetooth device id, and it makes ErrorSettingBleWifiConfig
                            // retry from Start instead of clearing the id for AWC.
                            AwcByBleModeOnly = true;

                            // When discovery gave no Bluetooth device id, the BLE provider is
                            // asked to find the device and its id is stored. If the provider is
                            // missing or finds nothing, the id stays Guid.Empty and the reset
                            // still runs.
                            if(_oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId == Guid.Empty)
                            {
                                var bleDevice = bleProvider?.GetBleDevice(_oobeSetupHelper.PrinterInfo.Discovery);
                                if (bleDevice != null)
                                {
                                    _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId = bleDevice.Id;
                                }
                            }

                            CurrentProgressState = ConnectionPageStates.BleResetWifi;
                            connType = "Ble";
                        }
                        else if (_oobeSetupHelper.PrinterInfo != null && _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId != Guid.Empty)
                        {
                            CurrentProgressState = ConnectionPageStates.SettingBleWifiConfig;
                            connType = "Ble";
                        }
                        else
                        {
                            CurrentProgressState = ConnectionPageStates.ConnectingToPrinter;
                            connType = "Awc";
                        }

                        break;

                    // AWC route: connects to the printer, then moves to GettingWifiNetworks on
                    // Success or to ErrorConnectingToPrinter on any other result.
                    case ConnectionPageStates.ConnectingToPrinter:
                        await UpdateUI();

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "ConnectingToPrinter");

                        // Flushes and then pauses the tracker's PdsmqApi before the connect step.
                        // IsTempPauseSet tells the code after the loop to resume it. That code
                        // compares the device saved here with the current device to decide whether
                        // the global context needs a new model name.
                        if (TrackerSingleton.Instance != null)
                        {
                            await TrackerSingleton.Instance.PdsmqApi.FlushAsync(3000);
                            await TrackerSingleton.Instance.PdsmqApi.PauseAsync();
                            TrackerSingleton.Instance.IsTempPauseSet = true;
                            _saveCurrDevPeptoPaused = _oobeSetupHelper.CurrentDevice;
                            _logger?.LogInfo(LogLevel.Certify, "Pepto Temp Paused");
                        }
                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["Start_ConnectToPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "StartConnectToPrinter", null, null, null, true);

                        // connectResult is shared: ErrorConnectingToPrinter reads it to tell
                        // WrongKey apart from other failures.
                        connectResult = await ConnectToPrinter();
                        completed = (connectResult == WifiConfigResult.Success);

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        // Only a failure writes a result key. Success leaves
                        // result_ConnectToPrinter unset, while the End timestamp is written in
                        // both cases.
                        if (TrackerSingleton.Instance != null)
                        {
                            if (!completed)
                            {
                                TrackerSingleton.Instance.LocalContext["result_ConnectToPrinter"] = "ErrorConnectingToPrinter";
                            }
                                
                            TrackerSingleton.Instance.LocalContext["End_ConnectToPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "EndConnectToPrinter", null, null, null, true);

                        CurrentProgressState = completed ? ConnectionPageStates.GettingWifiNetworks : ConnectionPageStates.ErrorConnectingToPrinter;
                        break;

                    // Reads the network profiles from the printer. This state is reached from
                    // ConnectingToPrinter on success, or directly from Start on the USB route.
                    case ConnectionPageStates.GettingWifiNetworks:
                        await UpdateUI();

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "GettingWifiNetworks");

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["Start_GetNetworkProfilesFromPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "StartGetNetworkFromPrinter", null, null, null, true);

                        // This step returns only true or false, so a failure is recorded in
                        // _prevResult as UserCancelled. Traced: ErrorGettingWifiNetworks keeps
                        // that value and moves to Disconnecting. There the UserCancelled branch
                        // sets _exitFlow, so the run ends by going home instead of showing an
                        // error page.
                        completed = await GetNetworkProfilesFromPrinter();

                        _prevState = CurrentProgressState;
                        if(completed)
                        {
                            // On success, _prevResult takes the last connectResult: Success after
                            // ConnectingToPrinter, or InvalidIpAddress on the USB route, where no
                            // step has set it yet.
                            _prevResult = connectResult;
                        }
                        else
                        {
                            _prevResult = WifiConfigResult.UserCancelled;
                        }

                        if (TrackerSingleton.Instance != null)
                        {
                            if (!completed)
                            {
                                TrackerSingleton.Instance.LocalContext["result_GetNetworkProfilesFromPrinter"] = "ErrorGettingWifiNetworks";
                            }
                                
                            TrackerSingleton.Instance.LocalContext["End_GetNetworkProfilesFromPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "EndGetNetworkFromPrinter", null, null, null, true);

                        CurrentProgressState = completed ? ConnectionPageStates.SettingActiveProfile : ConnectionPageStates.ErrorGettingWifiNetworks;
                        break;

                    // Sets the chosen network as the printer's active profile. Success moves on to
                    // ObtainingIpAddress; anything else goes to ErrorSettingActiveProfile, with
                    // the result kept for Disconnecting to classify.
                    case ConnectionPageStates.SettingActiveProfile:
                        await UpdateUI();

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "SettingActiveProfile");

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["Start_SetActiveProfileInPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "StartSetActiveProfileInPrinter", null, null, null, true);

                        connectResult = await SetActiveProfileInPrinter();
                        completed = (connectResult == WifiConfigResult.Success);

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        if (TrackerSingleton.Instance != null)
                        {
                            if (!completed)
                            {
                                TrackerSingleton.Instance.LocalContext["result_SetActiveProfileInPrinter"] = "ErrorSettingActiveProfile";
                            }
                                
                            TrackerSingleton.Instance.LocalContext["End_SetActiveProfileInPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "EndSetActiveProfileInPrinter", null, null, null, true);

                        CurrentProgressState = completed ? ConnectionPageStates.ObtainingIpAddress : ConnectionPageStates.ErrorSettingActiveProfile;
                        break;

                    // BLE route: sends the Wi-Fi settings to the printer over Bluetooth.
                    // CurrentState is set to AwcConnBle first, so the progress state reflects the
                    // BLE attempt while it runs.
                    case ConnectionPageStates.SettingBleWifiConfig:
                        await UpdateUI();

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "SettingBleWifiConfig");

                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcConnBle;

                        try
                        {
                            if (TrackerSingleton.Instance != null)
                            {
                                TrackerSingleton.Instance.LocalContext["Start_SettingBleWifiConfig"] = DateTime.Now.ToString("O") ?? "";
                            }

                            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "StartSettingBleWifiConfig", null, null, null, true);

                            IWifiNetworkInfo connectedWifiNetworkInfo = _oobeSetupHelper.ConnectedWifiNetworkInfo;

                            // Without a Wi-Fi adapter on the PC, the run is switched to BLE-only.
                            // ErrorSettingBleWifiConfig then retries from Start instead of
                            // clearing the Bluetooth id for AWC.
                            if (!_oobeSetupHelper.PcHasWifiAdapter)
                            {
                                AwcByBleModeOnly = true;
                                _logger?.LogInfo(LogLevel.Certify, () => $"PC does not have a wifi adapter to do AWC setup; setup will only be over BLE", true);
                            }

                            // When no connected network is known but the user typed an SSID, a
                            // network info holding only that SSID is sent instead. Example:
                            // UserEnteredSsid "Lab" with no connected network gives an info whose
                            // SSID is "Lab" and whose other members are left unset.
                            if (_oobeSetupHelper.ConnectedWifiNetworkInfo == null && !string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
                            {
                                connectedWifiNetworkInfo = new DeviceWifiNetworkInfo { SSID = _oobeSetupHelper.UserEnteredSsid };
                            }

                            // The progress callback does nothing, and trace messages go to the
                            // logger. _pbSessionGuid is passed through; it is replaced with a
                            // fresh one only on success.
                            connectResult = await _deviceManager.DeviceOperationService.RunBleWiFiConfig(_oobeSetupHelper.PrinterInfo,
                                                                                                            connectedWifiNetworkInfo,
                                                                                                            _oobeSetupHelper.ConnectedWifiNetworkSecurityKey,
                                                                                                            _pbSessionGuid, (m, state) =>
                                                                                                            { }, msg => _logger?.LogInfo(LogLevel.Trace, msg));

                            _logger?.LogInfo(LogLevel.Certify, () => $"RunBleWiFiConfig connectResult {connectResult}, success {connectResult == WifiConfigResult.Success}", true);
                            if (TrackerSingleton.Instance != null)
                            {
                                // Records the helper's CumulativeConnection, or an empty string
                                // when it is null, whatever the result.
                                TrackerSingleton.Instance.LocalContext["PrinterState"] = _oobeSetupHelper.CumulativeConnection ?? "";
                            }

                            if (connectResult == WifiConfigResult.Success)
                            {
                                // A new session id after success, so a later step starts a fresh
                                // session instead of reusing this one.
                                _pbSessionGuid = Guid.NewGuid();

                                // The configured printer becomes the current device, and its names
                                // are prefixed below. completed also requires CurrentDevice to be
                                // non-null, so this assignment matters for the success test after
                                // the try block.
                                _oobeSetupHelper.CurrentDevice = _oobeSetupHelper.PrinterInfo;

                                // Normalizes the display name with the brand prefix unless it
                                // already has it or the "Velvito" prefix. Example: "Foo 100"
                                // becomes "IXVEVO Foo 100". The check ignores case, so "ixvevo
                                // Foo" is left as is.
                                if (!_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) &&
                                    !_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase))
                                {
                                    _oobeSetupHelper.CurrentDevice.ModelName = string.Concat("IXVEVO ", _oobeSetupHelper.CurrentDevice.ModelName);
                                }

                                // Same prefixing for the series name, except it is skipped when
                                // the name is blank or starts with "UNSUPPORTED" (this check is
                                // case-sensitive). A blank name therefore never turns into
                                // "IXVEVO ".
                                if (!(string.IsNullOrWhiteSpace(_oobeSetupHelper.CurrentDevice.ModelSeriesName) ||
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED") ||
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) ||
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase)))
                                {
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName = string.Concat("IXVEVO ", _oobeSetupHelper.CurrentDevice.ModelSeriesName);
                                }
                            }
                            else if (connectResult == WifiConfigResult.FailedPinMatch)
                            {
                                // After a PIN mismatch, the device authentication page is cleared
                                // and the flow waits one second. The result stays FailedPinMatch
                                // for ErrorSettingBleWifiConfig to handle.
                                DeviceAuthentication.ClearUiPage();

                                _logger?.LogError(() => $"setup failed due to incorrect PIN", true);

                                await Task.Delay(1000);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // A cancelled BLE call becomes UserCancelled.
                            // ErrorSettingBleWifiConfig turns that into an exit through
                            // Disconnecting without an error page.
                            connectResult = WifiConfigResult.UserCancelled;
                        }
                        catch (Exception)
                        {
                            // Any other exception is mapped to NetworkingConfigurationFailed.
                            // Outside BLE-only mode, the Bluetooth id is cleared so a later pass
                            // through Start chooses AWC. Setting CurrentDevice to null makes
                            // completed false below.
                            DeviceAuthentication.ClearUiPage();
                            connectResult = WifiConfigResult.NetworkingConfigurationFailed;

                            if (!AwcByBleModeOnly)
                            {
                                _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId = Guid.Empty;
                            }

                            _oobeSetupHelper.CurrentDevice = null;
                        }

                        // Success alone is not enough. The catch blocks set CurrentDevice to null,
                        // and completed stays false whenever CurrentDevice is null, whatever the
                        // result.
                        completed = (connectResult == WifiConfigResult.Success && _oobeSetupHelper.CurrentDevice != null);

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        if (TrackerSingleton.Instance != null)
                        {
                            if (!completed)
                            {
                                TrackerSingleton.Instance.LocalContext["result_SettingBleWifiConfig"] = "ErrorSettingBleWifiConfig";
                            }
                                
                            TrackerSingleton.Instance.LocalContext["End_SettingBleWifiConfig"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "EndSettingBleWifiConfig", null, null, null, true);

                        CurrentProgressState = completed ? ConnectionPageStates.ObtainingIpAddress : ConnectionPageStates.ErrorSettingBleWifiConfig;
                        break;

                    // Reconnect route: resets the printer's Wi-Fi over Bluetooth while an overlay
                    // is shown. It goes to ObtainingIpAddress on success or ErrorBleResetWifi
                    // otherwise. Events here use the OobeConnections page id instead of the
                    // collector's current screen.
                    case ConnectionPageStates.BleResetWifi:
                        await UpdateUI();

                        // This operation DOES display an overlay during its run, opposed to displaying it persistently
                        DisplayResetNetworkOverBleOverlay = true;
                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                                                        PageId.OobeConnections.ToString(), "HardwareSetup-v01",
                                                                        "/", "BleWifiResetStart");

                        // BleReset marks the attempt. The outcome below replaces it with
                        // SptReconnectCmplt, BleResetCmplt or BleResetFail, unless the call
                        // throws. ErrorBleResetWifi routes on the value left here.
                        _oobeSetupHelper.CurrentState = OobeProgressStates.BleReset;

                        try
                        {
                            if (!_oobeSetupHelper.PcHasWifiAdapter)
                            {
                                AwcByBleModeOnly = true;
                                _logger?.LogInfo(LogLevel.Certify, () => $"PC does not have a wifi adapter to do AWC setup; setup will only be over BLE via BleReset", true);
                            }

                            // Written only by the callback below, which asks the printer for its
                            // reset state. If no callback has assigned it by the time the failure
                            // branch reads it, it is still InvalidIpAddress, and the failure is
                            // recorded as BleResetFail.
                            WifiConfigResult bleResetState = WifiConfigResult.InvalidIpAddress;
                            IWifiNetworkInfo bleResetNetworkInfo = _oobeSetupHelper.ConnectedWifiNetworkInfo;
                            if (_oobeSetupHelper.ConnectedWifiNetworkInfo == null && !string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
                            {
                                bleResetNetworkInfo = new DeviceWifiNetworkInfo { SSID = _oobeSetupHelper.UserEnteredSsid };
                            }

                            // Runs against CurrentDevice, not PrinterInfo as the BLE config step
                            // does. The network info uses the same typed-SSID fallback as that
                            // step.
                            connectResult = await _deviceManager.DeviceOperationService.RunBleResetWiFiConfig(_oobeSetupHelper.CurrentDevice,
                                                                                                                        bleResetNetworkInfo,
                                                                                                                        _oobeSetupHelper.ConnectedWifiNetworkSecurityKey,
                                                                                                                        _pbSessionGuid,
                                                                                                                            async (m, state) =>
                                                                                                                            {
                                                                                                                                bleResetState = await _deviceManager
                                                                                                                                                    .DeviceOperationService
                                                                                                                                                        .GetWifiResetState(_oobeSetupHelper.CurrentDevice);
                                                                                                                            }, msg => _logger?.LogInfo(LogLevel.Trace, msg));

                            _logger?.LogInfo(LogLevel.Certify, () => $"RunBleResetWiFiConfig connectResult {connectResult}, success {connectResult == WifiConfigResult.Success}", true);
                            if (connectResult == WifiConfigResult.Success)
                            {
                                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                                                                PageId.OobeConnections.ToString(), "HardwareSetup-v01",
                                                                                "/", "BleWifiResetSuccess");

                                _oobeSetupHelper.CurrentState = OobeProgressStates.SptReconnectCmplt;
                                _pbSessionGuid = Guid.NewGuid();    // reset this here so if we move back to one of the AWC screens, this will be accurate

                                // Same name prefixing as the BLE config success path, applied to
                                // the device the reset ran on.
                                if (!_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) &&
                                    !_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase))
                                {
                                    _oobeSetupHelper.CurrentDevice.ModelName = string.Concat("IXVEVO ", _oobeSetupHelper.CurrentDevice.ModelName);
                                }

                                if (!(string.IsNullOrWhiteSpace(_oobeSetupHelper.CurrentDevice.ModelSeriesName) ||
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED") ||
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) ||
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase)))
                                {
                                    _oobeSetupHelper.CurrentDevice.ModelSeriesName = string.Concat("IXVEVO ", _oobeSetupHelper.CurrentDevice.ModelSeriesName);
                                }
                            }
                            else
                            {
                                _logger?.LogError(() => $"Resetting WiFi Over BLE failed", true);

                                // A printer reporting ChangePrinterAuth is counted as a finished
                                // reset (BleResetCmplt), and the success event is sent, even
                                // though the call did not return Success. Traced:
                                // ErrorBleResetWifi then hands over to ErrorSettingBleWifiConfig.
                                // If that retries from Start, Start skips its reconnect branch
                                // because CurrentState is BleResetCmplt.
                                if (bleResetState == WifiConfigResult.ChangePrinterAuth)
                                {
                                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                                                                    PageId.OobeConnections.ToString(), "HardwareSetup-v01",
                                                                                    "/", "BleWifiResetSuccess");
                                    _oobeSetupHelper.CurrentState = OobeProgressStates.BleResetCmplt;
                                    // On a PIN mismatch, the authentication page is cleared and
                                    // the flow waits one second, as in the BLE config step.
                                    if (connectResult == WifiConfigResult.FailedPinMatch)
                                    {
                                        DeviceAuthentication.ClearUiPage();
                                        await Task.Delay(1000);
                                    }
                                }
                                else
                                {
                                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                                                                    PageId.OobeConnections.ToString(), "HardwareSetup-v01",
                                                                                    "/", "BleWifiResetFailure");
                                    _oobeSetupHelper.CurrentState = OobeProgressStates.BleResetFail;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            connectResult = WifiConfigResult.UserCancelled;
                        }
                        catch (Exception)
                        {
                            DeviceAuthentication.ClearUiPage();
                            connectResult = WifiConfigResult.NetworkingConfigurationFailed;

                            if (!AwcByBleModeOnly)
                            {
                                _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId = Guid.Empty;
                            }

                            _oobeSetupHelper.CurrentDevice = null;
                        }

                        completed = (connectResult == WifiConfigResult.Success && _oobeSetupHelper.CurrentDevice != null);

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        // The overlay is shown only while the reset runs. It is turned off here
                        // whatever the outcome, including after an exception was caught.
                        DisplayResetNetworkOverBleOverlay = false;
                        CurrentProgressState = completed ? ConnectionPageStates.ObtainingIpAddress : ConnectionPageStates.ErrorBleResetWifi;
                        break;

                    // Asks the printer for its IP address. Success moves on to Disconnecting;
                    // anything else goes to ErrorObtainingIpAddress.
                    case ConnectionPageStates.ObtainingIpAddress:
                        await UpdateUI();

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "ObtainingIpAddress");

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["Start_GetIpAddressFromPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "StartGetIpAddressFromPrinter", null, null, null, true);

                        connectResult = await GetIpAddressFromPrinter();
                        completed = (connectResult == WifiConfigResult.Success);

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        if (TrackerSingleton.Instance != null)
                        {
                            if (!completed)
                            {
                                TrackerSingleton.Instance.LocalContext["result_GetIpAddressFromPrinter"] = "ErrorObtainingIpAddress";
                            }
                            TrackerSingleton.Instance.LocalContext["End_GetIpAddressFromPrinter"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "EndGetIpAddressFromPrinter", null, null, null, true);

                        // For reconnect launches, the IP result also reports whether the BLE Wi-Fi
                        // reconfiguration worked, as a separate success or failure event.
                        if(_oobeArgs.LaunchFrom == OobeLaunchFrom.SptReconnect.ToString())
                        {
                            if(completed)
                            {
                                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                                                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                                                                "/", "BleWifiReconfigurationSuccess");
                            }
                            else
                            {
                                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                                                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                                                                "/", "BleWifiReconfigurationFailure");
                            }
                        }                        
                        CurrentProgressState = completed ? ConnectionPageStates.Disconnecting : ConnectionPageStates.ErrorObtainingIpAddress;                        
                        break;

                    // Common last step for success and failure paths. It drops the link to the
                    // printer when that is needed. Then, based on _prevState, it either shows the
                    // outcome page for an earlier error or, after the success path, goes home.
                    case ConnectionPageStates.Disconnecting:
                        await UpdateUI();

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "Disconnecting", null, null, null, true);

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["Start_DisconnectingPrinterAp"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "StartDisconnectingPrinterAp", null, null, null, true);

                        // On the USB route, or when a Bluetooth id is set, the step counts as done
                        // without calling DisconnectFromPrinter. The same holds when the id is
                        // empty and the last result is BleFailure. In every other case
                        // DisconnectFromPrinter is called, and its result decides.
                        if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb || _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId != Guid.Empty)
                        {
                            completed = true;
                        }
                        else if(_oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId == Guid.Empty && connectResult == WifiConfigResult.BleFailure)
                        {
                            completed = true;
                        }
                        else
                        {
                            // This overwrites connectResult. _prevResult still holds the earlier
                            // step's result, and the classification below reads that.
                            connectResult = await DisconnectFromPrinter();
                            completed = (connectResult == WifiConfigResult.Success);
                        }

                        if (completed)
                        {
                            // A numeric comparison on the enum: states placed after End take this
                            // branch. On the success path, _prevState is ObtainingIpAddress, which
                            // takes the else branch and navigates home.
                            if (_prevState > ConnectionPageStates.End)
                            {
                                var warning = "";
                                // Each of these five error states ends the loop here and marks
                                // step four done. The progress state and error text are then
                                // picked from _prevResult.
                                if(_prevState == ConnectionPageStates.ErrorGettingWifiNetworks
                                || _prevState == ConnectionPageStates.ErrorSettingActiveProfile
                                || _prevState == ConnectionPageStates.ErrorSettingBleWifiConfig
                                || _prevState == ConnectionPageStates.ErrorBleResetWifi
                                || _prevState == ConnectionPageStates.ErrorObtainingIpAddress)
                                {
                                    CurrentProgressState = ConnectionPageStates.End;
                                    UpdateStep4(StepState.Done);

                                    // Success and InvalidIpAddress (the start value of
                                    // connectResult) go to the generic branch below. The other
                                    // results are matched one by one. A result matched by none of
                                    // them keeps the CurrentState set by the error state and
                                    // leaves warning empty.
                                    if (_prevResult != WifiConfigResult.Success && _prevResult != WifiConfigResult.InvalidIpAddress)
                                    {
                                        if (_prevResult == WifiConfigResult.WrongKey)
                                        {
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                                            warning = _oobeSetupHelper.CurrentState.ToString();
                                        }
                                        else if (_prevResult == WifiConfigResult.UnsupportedNetworkType)
                                        {
                                            // For an unsupported network type, the helper's 5 GHz
                                            // flag and the scan type decide the state. Example: a
                                            // PC scan connected to a 5 GHz, non-dual-band network
                                            // gives AwcFailNetwType5; a dual-band network gives
                                            // AwcFailWrongCred. A printer scan with a typed SSID
                                            // gives AwcFailNetwNotFnd, and without one gives
                                            // AwcFailWrongCred.
                                            if(_oobeSetupHelper.Display5GHzError)
                                            {
                                                _logger?.LogInfo(LogLevel.Certify, () => $"5GHz error encountered");

                                                if (_oobeSetupHelper.WifiScanType == NetworkRefreshType.WifiPC || _oobeSetupHelper.WifiScanType == NetworkRefreshType.WifiAdapterScan)
                                                {
                                                    // Null network info counts as neither 5 GHz nor
                                                    // dual-band. When both values are false, neither
                                                    // branch runs, and CurrentState keeps the value the
                                                    // error state set.
                                                    var connected5Ghz = _oobeSetupHelper.ConnectedWifiNetworkInfo?.Is5GhzSupported ?? false;
                                                    var connectedToDualBand = _oobeSetupHelper.ConnectedWifiNetworkInfo?.IsDualBandNetwork ?? false;
                                                    if (connected5Ghz && !connectedToDualBand)
                                                    {
                                                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwType5;
                                                    }
                                                    else if (connectedToDualBand)
                                                    {
                                                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                                                    }
                                                }
                                                else if (_oobeSetupHelper.WifiScanType == NetworkRefreshType.PrinterWifiScan)
                                                {
                                                    if (string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
                                                    {
                                                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                                                    }
                                                    else
                                                    {
                                                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwNotFnd;
                                                    }
                                                }
                                                else
                                                {
                                                    _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwNotFnd;
                                                }
                                            }
                                            else
                                            {
                                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                                            }

                                            warning = _oobeSetupHelper.CurrentState.ToString();
                                        }
                                        else if(_prevResult == WifiConfigResult.Wifi_Network_802_1X_Not_Supported)
                                        {
                                            // The three network-policy results share AwcFail.
                                            // Which one happened is carried by its own display
                                            // text flag and warning. Any of those flags keeps the
                                            // generic error text off after the loop.
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;
                                            Display802Dot1XNotSupportedErrorText = true;
                                            warning = "AwcFail802Dot1XNotSupported";
                                        }
                                        else if (_prevResult == WifiConfigResult.Wifi_Network_802_1X_Cannot_Config)
                                        {
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;
                                            Display802Dot1XCannotConfigureErrorText = true;
                                            warning = "AwcFail802Dot1XCannotConfigure";
                                        }
                                        else if(_prevResult == WifiConfigResult.Wifi_Network_Security_Not_Supported)
                                        {
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;
                                            DisplaySecurityNotSupportedErrorText = true;
                                            warning = "AwcFailSecurityNotSupported";
                                        }
                                        else if (_prevResult == WifiConfigResult.InvalidAvahiService ||
                                                 _prevResult == WifiConfigResult.IncorrectPrinterNetworkMode)
                                        {
                                            // The page's Display5GhzErrorText flag decides here,
                                            // not the helper's Display5GHzError. This method
                                            // clears the flag at the start of the run and sets it
                                            // only in the NotFound branch below.
                                            if (Display5GhzErrorText)
                                            {
                                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwType5;
                                            }
                                            else
                                            {
                                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;
                                                DisplayUnsupportedErrorText = true;
                                            }
                                            warning = _oobeSetupHelper.CurrentState.ToString();
                                        }
                                        else if (_prevResult == WifiConfigResult.NotFound)
                                        {
                                            // AwcFailNetwType5 needs all four conditions: the
                                            // helper's 5 GHz flag, a known network, not dual-band,
                                            // and 5 GHz support. Otherwise the network is reported
                                            // as not found.
                                            if (_oobeSetupHelper.Display5GHzError && _oobeSetupHelper.ConnectedWifiNetworkInfo != null &&
                                                !_oobeSetupHelper.ConnectedWifiNetworkInfo.IsDualBandNetwork && _oobeSetupHelper.ConnectedWifiNetworkInfo.Is5GhzSupported)
                                            {
                                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwType5;
                                                Display5GhzErrorText = true;
                                            }
                                            else
                                            {
                                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwNotFnd;
                                            }
                                            warning = _oobeSetupHelper.CurrentState.ToString();
                                        }
                                        else if (_prevResult == WifiConfigResult.UserCancelled)
                                        {
                                            // A cancelled step ends the run without an error page.
                                            // _exitFlow suppresses the error flags below, and the
                                            // code after the loop takes the user home.
                                            _exitFlow = true;
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.SecAwcCancel;
                                            _prevState = CurrentProgressState;
                                            CurrentProgressState = ConnectionPageStates.End;
                                            warning = _oobeSetupHelper.CurrentState.ToString();
                                        }
                                    }
                                    else
                                    {
                                        // Generic failure. BleFailure is reported as BleFail, and
                                        // outside BLE-only mode it clears the Bluetooth id; in
                                        // BLE-only mode the id is kept. Any other result is
                                        // AwcFail.
                                        if (_prevResult == WifiConfigResult.BleFailure)
                                        {
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.BleFail;
                                            if (_devSettings.IsAwcByBleOnlyMode || AwcByBleModeOnly)
                                            {
                                                CurrentProgressState = ConnectionPageStates.ObtainingIpAddress;
                                            }
                                            else
                                            {
                                                _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId = Guid.Empty;
                                            }
                                        }
                                        else
                                        {
                                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;
                                        }
                                        CurrentProgressState = ConnectionPageStates.End;
                                        warning = _oobeSetupHelper.CurrentState.ToString();
                                    }

                                    // Picks which error page appears. When IsE2EPrinter is true,
                                    // the try-Ethernet error is shown, with its button visible
                                    // only if the printer has an Ethernet port. Otherwise
                                    // DisplayError is set, which the post-loop check may pair with
                                    // the generic text.
                                    if(!_exitFlow)
                                    {
                                        if(IsE2EPrinter)
                                        {
                                            ShowTryEthernetButton = _oobeSetupHelper.PrinterHasEthernetPort;
                                            ShowTryEthernetError = true;
                                        }
                                        else
                                        {
                                            DisplayError = true;
                                        }
                                    }

                                    _logger?.LogInfo(LogLevel.Trace, () => $"Exit flow - Showing 2.4(5Ghz) error page with _prevResult: {_prevResult}");

                                    // Records the chosen failure name. warning stays empty when no
                                    // branch above assigned it.
                                    if (TrackerSingleton.Instance != null)
                                    {
                                        TrackerSingleton.Instance.LocalContext["result_DisplayError"] = warning ?? "";
                                    }
                                }
                            }
                            else
                            {
                                // Success path: ends the loop, marks setup complete and navigates
                                // home on the UI thread. This path sets no error flag, so after
                                // the loop only the telemetry resume and timing steps do work.
                                CurrentProgressState = ConnectionPageStates.End;                                
                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmplt;

                                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    NavigationController.GoHomePage();
                                });
                            }
                        }
                        else
                        {
                            // A failed disconnect goes to ErrorDisconnecting. That state reads the
                            // same _prevState to choose between an error page and the reconnect
                            // overlay.
                            CurrentProgressState = ConnectionPageStates.ErrorDisconnecting;
                        }

                        if (TrackerSingleton.Instance != null)
                        {
                            if (!completed)
                            {
                                TrackerSingleton.Instance.LocalContext["result_DisconnectingPrinterAp"] = "ErrorDisconnecting";
                            }
                                
                            TrackerSingleton.Instance.LocalContext["End_DisconnectingPrinterAp"] = DateTime.Now.ToString("O") ?? "";
                        }

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "EndDisconnectingPrinterAp", null, null, null, true);

                        break;

                    // Ends the loop at once, without passing through Disconnecting. WrongKey only
                    // records AwcFailWrongCred. Other results also mark step four done and set
                    // DisplayConnectError, which the code after the loop reads.
                    case ConnectionPageStates.ErrorConnectingToPrinter:
                        await UpdateUI();

                        if (connectResult == WifiConfigResult.WrongKey)
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                            CurrentProgressState = ConnectionPageStates.End;
                        }
                        else
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;

                            CurrentProgressState = ConnectionPageStates.End;
                            UpdateStep4(StepState.Done);
                            DisplayConnectError = true;

                            await Task.Delay(5);
                        }
                    	
                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["result_ConnectToPrinter"] = $"{_oobeSetupHelper.CurrentState}";
                        }

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "ErrorConnectingToPrinter", null, null, $"failure={_oobeSetupHelper.CurrentState}");

                        break;

                    // Decides what follows a failed BLE config, or a BLE reset that
                    // ErrorBleResetWifi passed on. WrongKey, NotFound, cancellation, and results
                    // for which ShouldAttemptAwc returns false go to Disconnecting, which shows
                    // the outcome. Other failures retry from Start, over BLE again or, with the id
                    // cleared, over AWC.
                    case ConnectionPageStates.ErrorSettingBleWifiConfig:
                        await UpdateUI();

                        // _prevState becomes this error state, so Disconnecting takes its error
                        // branch. _prevResult still holds the BLE step's result for it to
                        // classify.
                        _prevState = CurrentProgressState;

                        if (connectResult == WifiConfigResult.WrongKey)
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                            CurrentProgressState = ConnectionPageStates.Disconnecting;
                        }
                        else if (connectResult == WifiConfigResult.NotFound)
                        {
                            // For NotFound, BLE-only runs record SecBleNetNotFoundError and others
                            // SecAwcNetNotFoundError. The value is written to
                            // result_SettingBleWifiConfig below.
                            if (AwcByBleModeOnly)
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.SecBleNetNotFoundError;
                            }
                            else
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.SecAwcNetNotFoundError;
                            }
                            
                            CurrentProgressState = ConnectionPageStates.Disconnecting;
                        }
                        else if (connectResult == WifiConfigResult.UserCancelled)
                        {
                            // Cancellation sets _exitFlow here, so Disconnecting raises no error
                            // page and the run ends by going home.
                            _exitFlow = true;
                            _oobeSetupHelper.CurrentState = OobeProgressStates.SecBleCancel;
                            CurrentProgressState = ConnectionPageStates.Disconnecting;
                        }
                        else if (!ShouldAttemptAwc(connectResult))
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.SecBleCancel;
                            CurrentProgressState = ConnectionPageStates.Disconnecting;
                        }
                        else if (_devSettings.IsAwcByBleOnlyMode || AwcByBleModeOnly)
                        {
                            // BLE-only runs retry from Start with the Bluetooth id left as is.
                            // Start again chooses BleResetWifi or SettingBleWifiConfig when its
                            // conditions for them still hold.
                            CurrentProgressState = ConnectionPageStates.Start;
                        }
                        else
                        {
                            // Clearing the id makes Start choose ConnectingToPrinter on the next
                            // pass, unless its reconnect branch applies. CurrentState AwcConn
                            // records the switch to AWC.
                            if (!AwcByBleModeOnly)
                            {
                                _oobeSetupHelper.PrinterInfo.Discovery.Bluetooth.DeviceId = Guid.Empty;
                                _logger?.LogInfo(LogLevel.Certify, "Ble failed trying Awc set Bluetooth.DeviceId = Guid.Empty");
                            }

                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcConn;
                            CurrentProgressState = ConnectionPageStates.Start;
                        }

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["result_SettingBleWifiConfig"] = $"{_oobeSetupHelper.CurrentState}";
                        }

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "ErrorSettingBleWifiConfig", null, null, $"failure={_oobeSetupHelper.CurrentState}");

                        break;

                    // BleResetFail, set when the reset failed without ChangePrinterAuth, goes
                    // straight to Disconnecting. Any other state goes to ErrorSettingBleWifiConfig
                    // to exit or retry: BleResetCmplt, or BleReset left when the call threw.
                    // _prevState is set first, so Disconnecting sees an error state either way.
                    case ConnectionPageStates.ErrorBleResetWifi:
                        await UpdateUI();
                        
                        _prevState = CurrentProgressState;
                        if(_oobeSetupHelper.CurrentState == OobeProgressStates.BleResetFail)
                        {
                            CurrentProgressState = ConnectionPageStates.Disconnecting;
                        }
                        else
                        {
                            // will retry over awc or exit flow here
                            CurrentProgressState = ConnectionPageStates.ErrorSettingBleWifiConfig;
                        }

                        break;

                    // This step's only failure is recorded as AwcFail. _prevResult is not touched,
                    // so the UserCancelled set by GettingWifiNetworks decides the outcome in
                    // Disconnecting.
                    case ConnectionPageStates.ErrorGettingWifiNetworks:
                        await UpdateUI();
                        
                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;

                        _prevState = CurrentProgressState;

                        CurrentProgressState = ConnectionPageStates.Disconnecting;

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["result_GetNetworkProfilesFromPrinter"] = $"{_oobeSetupHelper.CurrentState}";
                        }

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "ErrorGettingWifiNetworks", null, null, $"failure={_oobeSetupHelper.CurrentState}");

                        break;

                    // AwcFail is recorded first. Disconnecting replaces it when _prevResult
                    // matches one of its specific failures, for example WrongKey becoming
                    // AwcFailWrongCred.
                    case ConnectionPageStates.ErrorSettingActiveProfile:
                        await UpdateUI();

                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        CurrentProgressState = ConnectionPageStates.Disconnecting;

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["result_SetActiveProfileInPrinter"] = $"{_oobeSetupHelper.CurrentState}";
                        }

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "ErrorSettingActiveProfile", null, null, $"failure={_oobeSetupHelper.CurrentState}");

                        break;

                    // AwcFailWrongCred is recorded first, and Disconnecting may replace it from
                    // _prevResult. Example: a NotFound result ends as AwcFailNetwNotFnd or
                    // AwcFailNetwType5. The helper is also stored on the launch arguments.
                    case ConnectionPageStates.ErrorObtainingIpAddress:
                        await UpdateUI();

                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;

                        _prevState = CurrentProgressState;
                        _prevResult = connectResult;

                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;

                        CurrentProgressState = ConnectionPageStates.Disconnecting;

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["result_GetIpAddressFromPrinter"] = $"{_oobeSetupHelper.CurrentState}";
                        }

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "ErrorObtainingIpAddress", null, null, $"failure={_oobeSetupHelper.CurrentState}");

                        break;

                    // Reached only when the disconnect call fails. After an earlier error, the
                    // failure is mapped from _prevResult and step four is marked failed. After the
                    // success path, setup is still marked complete, and the reconnect overlay is
                    // shown instead of going home.
                    case ConnectionPageStates.ErrorDisconnecting:
                        await UpdateUI();

                        if (_prevState > ConnectionPageStates.End)
                        {
                            if(_prevResult == WifiConfigResult.WrongKey)
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailWrongCred;
                            }
                            else if (_prevResult == WifiConfigResult.NotFound)
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFailNetwNotFnd;
                            }
                            else
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcFail;
                            }
                            UpdateStep4(StepState.Fail);
                            DisplayConnectError = true;
                        }
                        else
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmplt;
                            DisplayReconnectErrorOverlay = true;
                        }

                        CurrentProgressState = ConnectionPageStates.End;

                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.LocalContext["result_DisconnectingPrinterAp"] = $"{_oobeSetupHelper.CurrentState}";
                        }

                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                            DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                            "/", "ErrorDisconnecting", null, null, $"failure={_oobeSetupHelper.CurrentState}");

                        break;
                }
            }
            
            // Runs after the loop. Any of these flags means an error page is showing. In that case
            // the connection type is rewritten to its error variant, and the title bar is set up
            // for the error screen with this page's cancel handler.
            if (DisplayError || DisplayConnectError || DisplaySecondError || ShowTryEthernetError || ShowCheckUpdateError)
            {
                // Generic error text is used only when DisplayError is set and no specific text
                // is. Example: an AwcFail from a generic failure sets DisplayError alone, so the
                // generic text appears. An 802.1X not supported result sets its own text, so the
                // generic text stays off.
                if (DisplayError && !DisplayUnsupportedErrorText && !Display5GhzErrorText && !Display802Dot1XNotSupportedErrorText && !Display802Dot1XCannotConfigureErrorText && !DisplaySecurityNotSupportedErrorText)
                {
                    DisplayGenericErrorText = true;
                    _logger?.LogInfo(LogLevel.Trace, () => $"DisplayGenericErrorText = {DisplayGenericErrorText}");
                }
                    
                _logger?.LogInfo(LogLevel.Certify, () => $"Printer Connection Type = {_oobeSetupHelper.PrinterConnection}");

                // USB runs map their connection type to the matching error variant, and a USB type
                // not listed is left unchanged. Every other route becomes BeaconingAwcError.
                if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                {
                    if (_oobeSetupHelper.PrinterConnection == PrinterConnectionType.UsbSetupOfWireless || _oobeSetupHelper.PrinterConnection == PrinterConnectionType.Usb)
                    {
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbSetupOfWirelessError;

                    }
                    else if (_oobeSetupHelper.PrinterConnection == PrinterConnectionType.UsbToWifi)
                    {
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbToWifiError;
                    }
                }
                else
                {
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.BeaconingAwcError;
                }

                _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
                _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            }
            else if(_exitFlow)
            {
                // No error page, but a cancel: the helper is put on the launch arguments and the
                // user is sent home. On success neither branch runs, because Disconnecting has
                // already navigated home.
                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed,
                                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                                "/", "UserCancelled");
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                _oobeSetupHelper.GoHome(_oobeArgs);
            }

            // Undoes the temporary pause when the flag is set, as ConnectingToPrinter does. The
            // flag is cleared so the next run starts unpaused.
            if(TrackerSingleton.Instance != null && TrackerSingleton.Instance.IsTempPauseSet)
            {
                await TrackerSingleton.Instance.PdsmqApi.ResumeAsync();
                TrackerSingleton.Instance.IsTempPauseSet = false;

                if (_saveCurrDevPeptoPaused != null)
                {
                    // The global context is updated only when the current device exists, has a
                    // model name, and that name differs from the device saved at pause time.
                    // Example: a saved "Foo 100" and a current "IXVEVO Foo 100" after prefixing
                    // trigger the update.
                    if (_saveCurrDevPeptoPaused.ModelName != _oobeSetupHelper.CurrentDevice?.ModelName && _oobeSetupHelper.CurrentDevice != null && !string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelName))
                    {
                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.PdsmqApi.SetGlobalContext(_oobeSetupHelper.CurrentDevice.ModelName);
                            _logger?.LogInfo(LogLevel.Trace, () => $"|Thr:{Environment.CurrentManagedThreadId}|Pepto Setting Global Context _oobeSetupHelper.CurrentDevice.ModelName");
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Trace, () => $"|Thr:{Environment.CurrentManagedThreadId}|Pepto Global Context not changed, empty _oobeSetupHelper.CurrentDevice.ModelName");
                        }
                    }

                }
                _logger?.LogInfo(LogLevel.Certify, "Temp opting back in");
            }

            // Logs the time elapsed since the tick count taken on entry.
            _logger?.LogTiming(() => $"|Thr:{Environment.CurrentManagedThreadId}|StartSetupProcess local done at ", start);

            if (TrackerSingleton.Instance != null)
            {
                TrackerSingleton.Instance.LocalContext["End_SetupProcess"] = DateTime.Now.ToString("O") ?? "";
                // Sends this run's LocalContext, with the route label, as one timing record. The
                // context is then cleared so its keys do not carry into the next run.
                await TrackerSingleton.SendTimingData(TrackerSingleton.Instance.AppFlow,
                                       "",
                                       "ThermometerScreen",
                                       connType,
                                       TrackerSingleton.Instance.LocalContext,
                                       TrackerSingleton.Instance.AppDeviceModelName, _logger);

                TrackerSingleton.Instance.LocalContext.Clear();
            }            

            // Closes the event trail opened by the StartSetupProcess event at the top of the
            // method.
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                "/", "EndSetupProcess", null, null, null, true);
        }
    }
}
