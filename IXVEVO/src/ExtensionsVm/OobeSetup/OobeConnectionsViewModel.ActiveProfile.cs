using System;
using System.Threading.Tasks;

using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.CoreVm;

using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;

#if SMARTAPP_COMPTEST
#endif
#if UNIT_TESTS
#endif

#if __MACOS__
using UIView = AppKit.NSView;
using UIImage = AppKit.NSImage;
using UIApplication = AppKit.NSApplication;
#endif

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeConnectionsViewModel : CancelPageViewModel
    {
        private async Task<WifiConfigResult> SetActiveProfileInPrinter()
        {
            SmartAppDeviceDataContract device;
            var awcResult = WifiConfigResult.ErrorUnknown;
            if (_oobeSetupHelper.ConnectionTypeSelected == Abstractions.ConnectionType.TempUsb)
            {
                device = _oobeSetupHelper.CurrentDevice;
            }
            else
            {
                device = CreateDevice("192.168.223.1", false);
            }
            if (device != null)
            {
                if (_oobeSetupHelper.AwcType == DeviceSsidChecker.AwcVersion.AwcV4)
                {
                    var awcNetWorkInfo = _oobeSetupHelper.ConnectedWifiNetworkInfo;

                    if (_oobeSetupHelper.ConnectedWifiNetworkInfo == null && !string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
                    {
                        awcNetWorkInfo = new DeviceWifiNetworkInfo() { SSID = _oobeSetupHelper.UserEnteredSsid };
                    }
                    try
                    {
                        awcResult = await _deviceManager.DeviceOperationService.RunSecureAwcConfig(device,
                                                                                                        awcNetWorkInfo,
                                                                                                        _oobeSetupHelper.ConnectedWifiNetworkSecurityKey,
                                                                                                        _pbSessionGuid,
                                                                                                        (authenticationMethod, state) => { },
                                                                                                        (val) => _oobeSetupHelper.CumulativeConnection = val);
                        if (awcResult == WifiConfigResult.CmhASSuccess && !_oobeSetupHelper.SetupUtils.IsInvalidIpAddress(device.IpAddress))
                        {
                            _logger?.LogInfo(LogLevel.Info, () => "Found printer with IP address " + device.IpAddress);
                            _oobeSetupHelper.CurrentDevice = device;
                        }
                        if (awcResult != WifiConfigResult.ErrorInvalidPassword && awcResult != WifiConfigResult.ErrorOperationCanceled)
                        {
                            _pbSessionGuid = Guid.NewGuid();
                        }
                        _logger?.LogInfo(LogLevel.Minimal, () => string.Format("Cumulative:{0}", _oobeSetupHelper.CumulativeStateString));
                    }
                    catch (System.OperationCanceledException)
                    {
                        awcResult = WifiConfigResult.ErrorOperationCanceled;
                    }
                    catch (Exception e)
                    {
                        _logger?.LogException(nameof(_deviceManager.DeviceOperationService.RunSecureAwcConfig), e);
                        awcResult = WifiConfigResult.ErrorUnknown;
                        await IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { this.Display5GhzErrorText = false; });
                    }
                }
                else
                {
                    bool display5GHzError = _oobeSetupHelper.Check5GhzError();
                    var networkInfo = _oobeSetupHelper.ConnectedWifiNetworkInfo;
                    if (networkInfo == null)
                    {
                        await IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { this.Display5GhzErrorText = display5GHzError; });

                        _logger?.LogError("networkInfo is null, entered ssid is not found by printer");
                        awcResult = WifiConfigResult.ErrorAWCSsidNotFound;
                    }
                    else
                    {
                        #region Determine if 5GHz issue should be shown
                        bool canConnect = true;
                        if (display5GHzError)
                        {
                            if ((_oobeSetupHelper.WifiScanType == NetworkRefreshType.WifiPC) || (_oobeSetupHelper.WifiScanType == NetworkRefreshType.WifiAdapterScan) || _oobeSetupHelper.PcHasWifiAdapter)
                            {
                                if ((_oobeSetupHelper.ConnectedWifiNetworkInfo?.Is5GhzSupported) ?? false)
                                {
                                    if (!((_oobeSetupHelper.ConnectedWifiNetworkInfo?.IsDualBandNetwork ?? false)))
                                    {
                                        canConnect = false;
                                    }
                                }
                            }
                        }
                        if (!canConnect)
                        {
                            await IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { this.Display5GhzErrorText = display5GHzError; });

                            awcResult = WifiConfigResult.Error5GhzNetworkNotSupported;
                            return awcResult;
                        }
                        else
                        {
                            await IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() => { this.Display5GhzErrorText = false; });
                        }

                        #endregion Determine if 5GHz issue should be shown 

                        // Save the user entered security key
                        int retryCount = 10;
                        WifiProfileSettings profileSettings = new WifiProfileSettings()
                        {
                            SSID = networkInfo.SSID,
                            CommunicationMode = networkInfo.CommunicationMode,
                            EncryptionType = networkInfo.EncryptionType
                        };

                        if (networkInfo.EncryptionType != Jarvis.Definitions.WifiEncryptionType.None)
                        {
                            profileSettings.Password = _oobeSetupHelper.ConnectedWifiNetworkSecurityKey;

                            // If password is not null, i.e., if a user entered password exists and
                            // if the password is invalid, then we don't want to continue with the process.
                            // Note that, if an open network doesn't have a password, then we automatically 
                            // attempt to connect to the network.
                            if ((!string.IsNullOrEmpty(profileSettings.Password)) && (!_oobeSetupHelper.SetupUtils.ValidateSecurityKey(_oobeSetupHelper.ConnectedWifiNetworkInfo, profileSettings.Password)))
                            {
                                // Indicate that the password is incorrect
                                awcResult = WifiConfigResult.ErrorInvalidPassword;
                            }
                        }

                        try
                        {
                            if (awcResult != WifiConfigResult.ErrorInvalidPassword)
                            {
                                while ((awcResult != WifiConfigResult.CmhASSuccess) && (retryCount > 0))
                                {
                                    bool profileSet = await _deviceManager.DeviceOperationService.SetActiveWifiProfile(device, profileSettings, new DeviceOperationOptions() { TimeoutOverride = new TimeSpan(0, 1, 0) });
                                    awcResult = profileSet ? WifiConfigResult.CmhASSuccess : WifiConfigResult.ErrorUnknown;

                                    await Task.Delay(100);
                                    --retryCount;
                                }
                            }
                        }
                        catch (OperationCanceledException e)
                        {
                            _logger?.LogException(nameof(SetActiveProfileInPrinter), e);
                            awcResult = WifiConfigResult.ErrorOperationCanceled;
                        }
                        catch (Exception e)
                        {
                            _logger?.LogException(nameof(_deviceManager.DeviceOperationService.SetActiveWifiProfile), e);
                            awcResult = WifiConfigResult.ErrorUnknown;
                        }
                    }
                }
            }
            return awcResult == WifiConfigResult.CmhASSuccess ? WifiConfigResult.Success : awcResult;
        }

    }
}
