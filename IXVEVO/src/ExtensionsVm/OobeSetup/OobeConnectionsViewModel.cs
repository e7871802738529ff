using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Ble;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeConnectionsViewModel : CancelPageViewModel
    {
        void UpdateStep4(StepState stepState)
        {
            // Every spinner and description is hidden first so none left over from an earlier step
            // stays visible; each case below turns back on only step 4's spinner or description.
            Spinner1Visibility = false;
            Spinner2Visibility = false;
            Spinner3Visibility = false;
            Spinner4Visibility = false;
            TextDesc1Visibility = false;
            TextDesc2Visibility = false;
            TextDesc3Visibility = false;
            TextDesc4Visibility = false;
            // States other than Progress, Fail and Done fall to default, which leaves every
            // spinner and description hidden and the dots unchanged.
            switch (stepState)
            {
                case StepState.Progress:

                    // Progress first paints steps 1-3 as completed (green checks and green bars)
                    // and shows the spinner for step 4; step 4's grey dot is set but stays hidden
                    // while the spinner shows.
                    Dot1SourceStream = _greenCheckBitmapImageStream;
                    Dot2SourceStream = _greenCheckBitmapImageStream;
                    Dot3SourceStream = _greenCheckBitmapImageStream;
                    Dot4SourceStream = _greyDotBitmapImageStream;
                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;
                    Rect1Fill = _greenColorString;
                    Rect2Fill = _greenColorString;
                    Rect3Fill = _greenColorString;
                    Dot4Visibility = false;
                    Spinner4Visibility = true;
                    // After one of these Wi-Fi or IP errors, step 4 is a network revert:
                    // Update4prevStates paints error marks over the green set above, and the
                    // caption reports a failed connection. ErrorConnectingToPrinter is not in this
                    // list, so it takes the else branch.
                    if (_prevState == OobeSetupHelper.ConnectionPageStates.ErrorGettingWifiNetworks ||
                        _prevState == OobeSetupHelper.ConnectionPageStates.ErrorSettingActiveProfile ||
                        _prevState == OobeSetupHelper.ConnectionPageStates.ErrorSettingBleWifiConfig ||
                        _prevState == OobeSetupHelper.ConnectionPageStates.ErrorBleResetWifi ||
                        _prevState == OobeSetupHelper.ConnectionPageStates.ErrorObtainingIpAddress)
                    {
                        Update4prevStates();
                        Text4String = _resourceInstance.GetString("FailedToConnect/Text"); //Failed to connect
                        TextDesc4String = _resourceInstance.GetString("RevertNetwork/Text");
                    }
                    else
                    {
                        // Step 1-3 captions are set only on this path; on the error path they keep
                        // whatever earlier steps left.
                        Text1String = _resourceInstance.GetString("FindPrinterDone/Text");
                        Text2String = _resourceInstance.GetString("PreparePrinterDone/Text");
                        Text3String = _resourceInstance.GetString("ObtainIPDone/Text");

                        Text4String = _resourceInstance.GetString("FinishProgress/Text"); //Finishing up
                        TextDesc4String = _resourceInstance.GetString("FinishSubheader/Text");
                    }
                    TextDesc4Visibility = true;
                    break;
                // Fail and Done replace the spinner with a dot for step 4 and repaint steps 1-3
                // from _prevState; Done's caption reports the network as restored.
                case StepState.Fail:
                    Update4prevStates();
                    Dot4SourceStream = _greyErrorBitmapImageStream;
                    Dot4Visibility = true;
                    Spinner4Visibility = false;
                    Text4String = _resourceInstance.GetString("FinishError/Text");
                    TextDesc4Visibility = false;
                    break;
                case StepState.Done:
                    Update4prevStates();
                    Dot4SourceStream = _greenCheckBitmapImageStream;
                    Dot4Visibility = true;
                    Spinner4Visibility = false;
                    Text4String = _resourceInstance.GetString("NetworkRestored/Text");
                    TextDesc4Visibility = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Repaints steps 1-3 to show where the failure occurred, setting only images, visibility
        /// and bar colours, never captions. Example: after ErrorObtainingIpAddress, steps 1 and 2
        /// get green checks and green bars, and step 3 gets a grey error and a grey bar. Any other
        /// _prevState leaves everything as it was.
        /// </summary>
        void Update4prevStates()
        {
            switch (_prevState)
            {
                // A failure to reach the printer marks all three earlier steps as errors.
                case OobeSetupHelper.ConnectionPageStates.ErrorConnectingToPrinter:
                    Dot1SourceStream = _greyErrorBitmapImageStream;
                    Dot2SourceStream = _greyErrorBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;
                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;
                    Rect1Fill = _greyColorString;
                    Rect2Fill = _greyColorString;
                    Rect3Fill = _greyColorString;
                    break;
                // The four Wi-Fi and BLE errors keep step 1 green and mark steps 2 and 3 as
                // errors.
                case OobeSetupHelper.ConnectionPageStates.ErrorGettingWifiNetworks:
                case OobeSetupHelper.ConnectionPageStates.ErrorSettingActiveProfile:
				case OobeSetupHelper.ConnectionPageStates.ErrorSettingBleWifiConfig:
                case OobeSetupHelper.ConnectionPageStates.ErrorBleResetWifi:
                    Dot1SourceStream = _greenCheckBitmapImageStream;
                    Dot2SourceStream = _greyErrorBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;
                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;
                    Rect1Fill = _greenColorString;
                    Rect2Fill = _greyColorString;
                    Rect3Fill = _greyColorString;
                    break;
                case OobeSetupHelper.ConnectionPageStates.ErrorObtainingIpAddress:
                    Dot1SourceStream = _greenCheckBitmapImageStream;
                    Dot2SourceStream = _greenCheckBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;
                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;
                    Rect1Fill = _greenColorString;
                    Rect2Fill = _greenColorString;
                    Rect3Fill = _greyColorString;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a device record for ipAddress, or returns null when no model name can be found.
        /// Discovery data is copied from PrinterInfo when present, the given IP is marked online,
        /// and Uuid comes from CurrentDevice if it is still empty. The model name comes from
        /// CurrentDevice when productInfoSuccess is true, else from the series name on a TempUsb
        /// connection, else from NetworkPrinterDisplayName.
        /// </summary>
        SmartAppDeviceDataContract CreateDevice(string ipAddress, bool productInfoSuccess = false)
        {
            if (ipAddress == "192.168.223.1" && _fixedIpDevice != null &&_fixedIpDevice.IpAddress == "192.168.223.1")
            {
                return _fixedIpDevice;
            }

            _logger?.LogInfo(LogLevel.Info, () => ("CreateDevice manually with " + ipAddress));
            var retDeviceInfo = false;
            SmartAppDeviceDataContract device = new SmartAppDeviceDataContract { HostName = string.Empty, DisplayName= string.Empty };
            if (_oobeSetupHelper.PrinterInfo != null)
            {
                device.Discovery.InitializeFrom(_oobeSetupHelper.PrinterInfo.Discovery, false);
            }
            device.Discovery.Network.IpAddress = ipAddress;
            device.Discovery.Network.IsOnline = true;
            if (string.IsNullOrEmpty(device.Discovery.Uuid) && _oobeSetupHelper.CurrentDevice != null)
            {
                device.Discovery.Uuid = _oobeSetupHelper.CurrentDevice.Uuid;
            }
            // Every call that gets past the cache check resets NumberOfOobeFlowEntries on the
            // shared helper to 1, even when it then returns null.
            _oobeSetupHelper.NumberOfOobeFlowEntries = 1;
            // With product info, ModelSeriesName falls back to ModelName when the current series
            // name is empty; for example, ModelName "X1" with an empty series gives "X1" in both
            // fields.
            if (productInfoSuccess && !string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelName))
            {
                device.ModelName = _oobeSetupHelper.CurrentDevice.ModelName;
                device.ModelSeriesName = _oobeSetupHelper.CurrentDevice.ModelName;
                if (!string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelSeriesName))
                {
                    device.ModelSeriesName = _oobeSetupHelper.CurrentDevice.ModelSeriesName;
                }
            }
            else if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb && !string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelSeriesName))
            {
                device.ModelSeriesName = _oobeSetupHelper.CurrentDevice.ModelSeriesName;
                device.ModelName = _oobeSetupHelper.CurrentDevice.ModelSeriesName;
                if (!string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelName))
                {
                    device.ModelName = _oobeSetupHelper.CurrentDevice.ModelName;
                }
            }
            else
            {
                device.ModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
            }

            // A model name that is only whitespace counts as missing and leads to null.
            if (!string.IsNullOrWhiteSpace(device.ModelName))
            {
                retDeviceInfo = true;
            }

            if (retDeviceInfo)
            {
                // Only records that have a model name are cached, so a failed build for this
                // address is attempted again on the next call.
                if (ipAddress == "192.168.223.1")
                {
                    _fixedIpDevice = device;

                    _logger?.LogInfo(LogLevel.Info, () => ("saving to _fixedIpDevice: " + _fixedIpDevice.IpAddress));
                }

                _logger?.LogInfo(LogLevel.Info, () => string.Format("Created Device:{0}", device));
                return device;
            }
            else
            {
                _logger?.LogInfo(LogLevel.Info, "ret null");
                return null;
            }
        }

        /// <summary>
        /// Re-reads the host's connected profiles and stores the first Wi-Fi profile whose SSID is
        /// not a beacon network into ConnectedSsid and MappedEncryptionType. Returns true only when
        /// such a profile is found.
        /// </summary>
        async Task<bool> GetConnectedSsidAgain()
        {
            _logger?.LogEnter("GetConnectedSsidAgain");

            // The encryption type and the view model's SSID are saved before ConnectedSsid is
            // cleared, so a failed lookup can restore them.
            var savedMappedEncryptionType = _oobeSetupHelper.MappedEncryptionType;

            var oldSsid = ClientNetworkSsid;
            _oobeSetupHelper.ConnectedSsid = string.Empty;

            var connectedNetworks = await _oobeSetupHelper.WifiAdapter.GetConnectedProfiles();

            if (connectedNetworks.Count > 0)
            {
                _logger?.LogInfo(LogLevel.Info, () => "GetConnectedProfiles : returned " + connectedNetworks.Count.ToString());
                foreach (var conn in connectedNetworks)
                {
                    if (conn.IsWifi && !Jarvis.SysUtils.HPSystemUtilities_Base.IsBeaconNetwork(conn.Ssid))
                    {
                        _oobeSetupHelper.ConnectedSsid = conn.Ssid;
                        _oobeSetupHelper.MappedEncryptionType = conn.EncryptionType;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
            {
                // On failure, ClientNetworkSsid and the encryption type go back to their saved
                // values, while ConnectedSsid on the helper stays empty.
                ClientNetworkSsid = oldSsid;
                _oobeSetupHelper.MappedEncryptionType = savedMappedEncryptionType;
                _logger?.LogExit("GetConnectedSsidAgain returns false");
                return false;
            }

            _logger?.LogExit("GetConnectedSsidAgain returns true");
            return true;
        }

        async Task CleanupAwcDeviceAndSetCurrentDevice(SmartAppDeviceDataContract device, SmartAppDeviceDataContract awcDevice)
        {
            _logger?.LogEnter("", false);

            if (awcDevice?.IpAddress == "192.168.223.1")
            {
                if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.SetupUtils.IsInvalidIpAddress(_oobeSetupHelper.CurrentDevice.IpAddress))
                {
                    var httpProvider = _deviceManager.DeviceOperationService.GetHttpProvider(awcDevice);
                    if (httpProvider != null)
                    {
                        await httpProvider.InvalidateCache();
                    }
                }
            }

            var httpProvider2 = _deviceManager.DeviceOperationService.GetHttpProvider(device);
            if (httpProvider2 != null)
            {
                httpProvider2.CacheLabel = null;
            }

            var productInfoSuccess = false;
            // The product-info request gets 10000 ms (10 s) before its token is cancelled, and the
            // source is disposed once the await completes.
            using (var ctsProductInfo = new CancellationTokenSource(10000))
            {
                productInfoSuccess = await _deviceManager.DeviceOperationService.UpdateDeviceFromProductInfo(device, ctsProductInfo.Token);
            }
            _logger?.LogInfo(LogLevel.Info, $"IP is valid & productInfoSuccess : {productInfoSuccess}", false);
            // Once a fixed-address record has been cached, the refreshed device is used directly.
            // Otherwise a new record is built from its IP through CreateDevice, which can return
            // null; the checks below allow for that.
            if (_fixedIpDevice != null)
            {
                _oobeSetupHelper.CurrentDevice = device;
            }
            else
            {
                _oobeSetupHelper.CurrentDevice = CreateDevice(device.Discovery.Network.IpAddress, productInfoSuccess);
            }

            // Adds the "IXVEVO " prefix once. Names already starting with "IXVEVO " or "Velvito"
            // (case-insensitive) are left alone, so running this twice never doubles the prefix.
            // The series name is also left alone when it starts with "UNSUPPORTED"; that check is
            // case-sensitive.
            if (_oobeSetupHelper.CurrentDevice != null &&
                !string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelName) &&
                !_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.InvariantCultureIgnoreCase) &&
                !_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("Velvito", StringComparison.InvariantCultureIgnoreCase))
            {
                _oobeSetupHelper.CurrentDevice.ModelName = "IXVEVO " + _oobeSetupHelper.CurrentDevice.ModelName;
            }

            if (_oobeSetupHelper.CurrentDevice != null &&
                !string.IsNullOrWhiteSpace(_oobeSetupHelper.CurrentDevice.ModelSeriesName) &&
                !_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED") &&
                !_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.InvariantCultureIgnoreCase) &&
                !_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("Velvito", StringComparison.InvariantCultureIgnoreCase))
            {
                _oobeSetupHelper.CurrentDevice.ModelSeriesName = "IXVEVO " + _oobeSetupHelper.CurrentDevice.ModelSeriesName;
            }

            _logger?.LogExit("", false);
        }

        /// <summary>
        /// Calls GetProductInfo on the device service repeatedly until it reports success or cts is
        /// cancelled. On success it copies the uuid, serial number, model name and, if still empty,
        /// the series family into device, then applies the same prefix rule as
        /// CleanupAwcDeviceAndSetCurrentDevice. Returns whether product info was applied, so the
        /// result is false when cancellation comes first.
        /// </summary>
        async Task<bool> GetProductInfo(DeviceDataContract device, CancellationTokenSource cts)
        {
            _logger?.LogEnter("GetProductInfo");
            var retVal = false;
            var productInfoSuccess = false;
            ProductInfoContainer setProductInfoContainer = null;
            while (!retVal && !cts.IsCancellationRequested)
            {
                retVal = await _deviceManager.DeviceOperationService.GetProductInfo(device, value => setProductInfoContainer = value, false);
                // A true result with no container still ends the loop because retVal is true, but
                // it leaves productInfoSuccess false and device unchanged.
                if (retVal && setProductInfoContainer != null)
                {
                    productInfoSuccess = true;
                    device.Uuid = setProductInfoContainer.Uuid;
                    device.SerialNumber = setProductInfoContainer.SerialNumber;
                    device.ModelName = setProductInfoContainer.ModelName;
                    if (string.IsNullOrEmpty(device.ModelSeriesName))
                    {
                        device.ModelSeriesName = setProductInfoContainer.ModelNameFamily;
                    }

                    if (!string.IsNullOrEmpty(device.ModelName) &&
                        !device.ModelName.StartsWith("IXVEVO ", StringComparison.InvariantCultureIgnoreCase) &&
                        !device.ModelName.StartsWith("Velvito", StringComparison.InvariantCultureIgnoreCase))
                    {
                        device.ModelName = "IXVEVO " + device.ModelName;
                    }

                    if (!string.IsNullOrEmpty(device.ModelSeriesName) &&
                        !device.ModelSeriesName.StartsWith("UNSUPPORTED") &&
                        !device.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.InvariantCultureIgnoreCase) &&
                        !device.ModelSeriesName.StartsWith("Velvito", StringComparison.InvariantCultureIgnoreCase))
                    {
                        device.ModelSeriesName = "IXVEVO " + device.ModelSeriesName;
                    }

                    _logger?.LogInfo(LogLevel.Error, () => "SetupUtils::GetIpAddress calling GetProductInfo returned uuid:" + device.Uuid +
                    " sn:" + device.SerialNumber + " md:" + device.ModelName + " modelSeries:" + device.ModelSeriesName);
                }
            }
            _logger?.LogExit("GetProductInfo");
            return productInfoSuccess;
        }

        /// <summary>
        /// Unless setup is exiting or the connection is TempUsb, passes the printer's SSID from
        /// PrinterInfo, the network SSID chosen below and the stored security key to
        /// DisconnectAsync. In the skipped cases it returns ErrorUnknown without calling it.
        /// </summary>
        async Task<WifiConfigResult> DisconnectFromPrinter()
        {
            _logger.LogEnter("", false);
            var result = WifiConfigResult.ErrorUnknown;
            if (_oobeSetupHelper.ExitOobeSetup == false && _oobeSetupHelper.ConnectionTypeSelected != ConnectionType.TempUsb)
            {
                var ssid = _oobeSetupHelper.ConnectedSsid;
                // When the user picked a Wi-Fi network or the 5 GHz error is shown, that network's
                // SSID replaces ConnectedSsid, provided it has one.
                if (_oobeSetupHelper.UserSelectedWifi || _oobeSetupHelper.Display5GHzError)
                {
                    if (_oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID != null)
                    {
                        ssid = _oobeSetupHelper.ConnectedWifiNetworkInfo.SSID;
                    }
                }

                var connectResult = await _oobeSetupHelper.WifiAdapter.DisconnectAsync(_oobeSetupHelper.PrinterInfo.Discovery.WiFi.Ssid, ssid, _oobeSetupHelper.ConnectedWifiNetworkSecurityKey);
                _logger?.LogInfo(LogLevel.Error, () => string.Format("DisconnectAsync returns connectResult:{0} IsEthernetOnly:{1}", connectResult, _oobeSetupHelper.IsEthernetOnly), false);

                // Network-not-found counts as success for Ethernet-only setups, and otherwise when
                // the 5 GHz error is displayed; the final result is converted through As().
                if (_oobeSetupHelper.IsEthernetOnly && connectResult == Jarvis.Definitions.WifiConnectResult.ErrorNetworkNotFound)
                {
                    connectResult = Jarvis.Definitions.WifiConnectResult.Ok;
                }

                if (!_oobeSetupHelper.IsEthernetOnly && _oobeSetupHelper.Display5GHzError && connectResult == Jarvis.Definitions.WifiConnectResult.ErrorNetworkNotFound)
                {
                    connectResult = Jarvis.Definitions.WifiConnectResult.Ok;
                }

                result = connectResult.As();
            }
            _logger?.LogExit(() => string.Format("result: {0}", result), false);
            return result;
        }

        /// <summary>
        /// An async void event handler. Only a ResettingWifi event that arrives while _prevState is
        /// ErrorSettingActiveProfile moves the page to ErrorBleResetWifi and refreshes the UI;
        /// other events do nothing beyond the final yield.
        /// </summary>
        public async void BleStateChangedHandler(object sender, HpBleStatus e)
        {
            switch (e)
            {
                case HpBleStatus.ResettingWifi:
                    if (_prevState == OobeSetupHelper.ConnectionPageStates.ErrorSettingActiveProfile)
                    {
                        _logger?.LogInfo(LogLevel.Info, "Enter BleResetWifi");
                        CurrentProgressState = OobeSetupHelper.ConnectionPageStates.ErrorBleResetWifi;
                        await UpdateUI();
                        _logger?.LogInfo(LogLevel.Info, "Exit BleResetWifi");
                    }
                    break;
                default:
                    break;
            }
            await Task.Yield();
        }

        /// <summary>
        /// Runs when the user continues past the second Wi-Fi connection error. It records the
        /// click, hides that dialog, hands the helper to the next page, and then routes to the
        /// forced USB-to-network page, the flex page, or back to the setup choice page.
        /// </summary>
        public async Task ContinueAfterFailingHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "SecondWifiConnectionErrorModal", "HardwareSetup-v01", "/OobeConnectionWifi/", null, "Continue");
            DisplaySecondError = false;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            // The CDM check runs before routing, and only when a current device exists and the
            // business model is not NoInfo.
            if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.PrinterBizModel != BizModelEnum.NoInfo)
            {
                await _oobeSetupHelper.CheckIfCdmPrinter();
            }
            if (IsE2EPrinter)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeForceUsbToNetwork, _oobeArgs);
            }
            else if (IsFlexPrinterWithOffer)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeFlexUsbToNetwork, _oobeArgs);
            }
            else
            {
                // Going back to the setup choice clears both USB switch-back flags together, so
                // the next attempt starts without them.
                if (_oobeSetupHelper.IsUSBDevicePicked && _oobeSetupHelper.NeedToSwitchBackToUSB)
                {
                    _logger?.LogInfo(LogLevel.OobeSetup, "revert IsUSBDevicePicked and NeedToSwitchBackToUSB", false);
                    _oobeSetupHelper.NeedToSwitchBackToUSB = false;
                    _oobeSetupHelper.IsUSBDevicePicked = false;
                }
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
            }
        }

        /// <summary>
        /// Hides all five error dialogs, sets ExitOobeSetup on HelperObject and returns home.
        /// DisconnectFromPrinter does no disconnect while the helper's ExitOobeSetup is true.
        /// </summary>
        public void ExitSetupHandler()
        {
            DisplayConnectError = false;
            DisplayError = false;
            DisplaySecondError = false;
            ShowTryEthernetError = false;
            ShowCheckUpdateError = false;
            HelperObject.ExitOobeSetup = true;
            GoBackToHomePage();
        }
    }
}
