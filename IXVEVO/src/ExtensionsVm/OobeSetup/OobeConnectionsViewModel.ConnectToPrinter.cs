using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using RalmeZo;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeConnectionsViewModel : CancelPageViewModel
    {
        #region Public methods

        #region Connect to printer

        /// <summary>
        /// Connect to the printer's setup wifi network and verify that the printer can be reached.
        /// </summary>
        public virtual async Task<WifiConfigResult> ConnectToPrinter()
        {
            // This check comes before LogEnter, so a setup that was already exited returns
            // UserCancelled without writing an entry log.
            if (_oobeSetupHelper.ExitOobeSetup)
            {
                return WifiConfigResult.UserCancelled;
            }
            _logger?.LogEnter();

            WifiConfigResult result = default(WifiConfigResult);
            bool done = false;
            // Only passes that end without done count down this budget, so ConnectAsync is tried
            // at most ten times, with a 1 s pause after each failure.
            int timeoutRetryCount = 10;

            // The device is built once and reused on every retry, so each verification targets the
            // same fixed setup address.
            var device = CreateDevice("192.168.223.1");
            
            while (!done)
            {
                using (var timeoutToken = new CancellationTokenSource(2000))
                {
           
                    // The null-conditional chain passes null if PrinterInfo, Discovery, WiFi or
                    // Info is missing. The adapter's result is mapped to WifiConfigResult with
                    // As().
                    result = (await _oobeSetupHelper.WifiAdapter.ConnectAsync(_oobeSetupHelper.PrinterInfo?.Discovery?.WiFi?.Info)).As();

                    if (result == WifiConfigResult.Success)
                    {
                        // Joining the network is not enough. If the printer can't be reached, done
                        // stays false and the whole connect is tried again.
                        if (await _oobeSetupHelper.ConnectionHelper.VerifyNetworkConnection(device))
                            done = true;
                        else
                            _logger?.LogError(()=>$"Cannot connect to {device.IpAddress}");
                    }
                    else if (result == WifiConfigResult.Cancelled)
                    {
                        // Cancelled ends the loop at once and is returned unchanged. Any other
                        // non-success result is retried.
                        done = true;
                    }
                }

                if (!done)
                {
                    await Task.Delay(1000);
                }

                if (!done && (--timeoutRetryCount) <= 0)
                {
                    break;
                }
            }
            
            _logger?.LogExit(()=>$"ConnectToPrinter result:{result}, done:{done}");

            // A join that succeeded but never passed verification is reported as Timeout. Other
            // failures return the last result seen.
            if (result == WifiConfigResult.Success && !done)
                result = WifiConfigResult.Timeout;
            return result;
        }

        #endregion

        /// <summary>
        /// Get the wifi networks from the printer and see if anything matches what we just set
        /// </summary>
        public async Task<bool> GetNetworkProfilesFromPrinter()
        {
            if (_oobeSetupHelper.ExitOobeSetup)
            {
                return false;
            }
            
            _logger?.LogEnter();

            var succeeded = false;

            SmartAppDeviceDataContract device;
            // USB setup uses the helper's CurrentDevice. Any other connection type builds a device
            // for the printer's setup address.
            if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                device = _oobeSetupHelper.CurrentDevice;
            else
                device = CreateDevice("192.168.223.1");
            
            // If there is no device, all the work is skipped and false is returned.
            if (device != null)
            {
                try
                {
                    // Product info is bounded to 10 s. Its failures are only logged, so the Wi-Fi
                    // query still runs.
                    using (var cts = new CancellationTokenSource(10000))
                    {
                        await GetProductInfo(device, cts);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogException("", ex);
                }

                List<IWifiNetworkInfo> listWifiNetworks = null;
                var statusCode = 0;
                int retryAttempts = 10;
                var done = false;

                // For CDM-only printers, authentication handling is turned off during the query.
                // The finally block turns it back on, even after cancellation.
                await _oobeSetupHelper.CheckIfCdmOnlyPrinter(device, _deviceManager);
                if (_oobeSetupHelper.IsCdmOnlyPrinter)
                    _deviceManager.DeviceOperationService.EnableAuthenticationHandling(device, false);

                try
                {
                    do
                    {
                        // USB counts as already connected. Over Wi-Fi, a reconnect is tried on
                        // each pass, and a failed reconnect still uses up a retry.
                        var reconnected = _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb;
                        if (!reconnected)
                            reconnected = await _deviceManager.DeviceOperationService.ReconnectAwcPrinter(device);

                        if (reconnected)
                        {
                            // The callbacks write the captured locals listWifiNetworks and
                            // statusCode. A status of 400 or more also zeroes retryAttempts, so
                            // the loop ends after this pass.
                            var op = _deviceManager.DeviceOperationService.GetWifiNetworks(device, wifiNetworks => listWifiNetworks = wifiNetworks,
                            (s) =>
                            {
                                statusCode = s;
                                _logger?.LogInfo(LogLevel.Debug, () => $"GetWifiNetworks returned:{statusCode} ");
                                if (statusCode >= 400)
                                    retryAttempts = 0;
                            },
                            new DeviceOperationOptions(null, null, HttpCacheMode.NoCache, null));
                                                    
                            succeeded = await op;

                            if (succeeded && listWifiNetworks != null && listWifiNetworks.Count > 0)
                            {
                                // The first profile whose SSID exactly equals ClientNetworkSsid is
                                // the match.
                                var w = listWifiNetworks.Find(pred => pred.SSID == ClientNetworkSsid);

                                if (w != null)
                                {
                                    _oobeSetupHelper.ConnectedWifiNetworkInfo = w;
                                    _logger?.LogInfo(LogLevel.Info, "GetNetworkProfilesFromPrinter found Current Wifi Profile");
                                    done = true;
                                    break;
                                }
                            }

                            // A failed call with an HTTP error status stops retrying. Setting
                            // retryAttempts to 0 sends control to the PC-scan fallback below.
                            if (!succeeded && statusCode >= 400)
                            {
                                _logger?.LogInfo(LogLevel.Warning, () => $"GetNetworkProfilesFromPrinter failed returned:{statusCode} ignoring");
                                retryAttempts = 0;
                                break;
                            }
                        }
                        
                        // Each pass without a match costs one of the ten attempts, with a 300 ms
                        // pause between passes.
                        retryAttempts--;
                        await Task.Delay(300);

                    } while (!done && retryAttempts > 0);
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogException("OperationCanceledException in GetWifiNetworks", e);
                    // Cancellation sets done, which skips the fallback. succeeded keeps whatever
                    // the last operation returned.
                    done = true;
                }
                finally
                {
                    if (_oobeSetupHelper.IsCdmOnlyPrinter)
                        _deviceManager.DeviceOperationService.EnableAuthenticationHandling(device, true);
                }

                // This runs when attempts ran out without a match, or when an error status forced
                // retryAttempts to 0.
                if (!done && retryAttempts <= 0)
                {
                    // The PC's own scan for ClientNetworkSsid is used. Any non-empty result shows
                    // the PC has a Wi-Fi adapter, and a matching SSID is accepted as the connected
                    // profile.
                    var availableNetworks = await _oobeSetupHelper.WifiAdapter.GetAvailableNetworksAsync(ClientNetworkSsid, true);

                    if (availableNetworks != null && availableNetworks.Count > 0)
                    {
                        _oobeSetupHelper.PcHasWifiAdapter = true;

                        foreach (var network in availableNetworks)
                        {
                            if (network.SSID == ClientNetworkSsid)
                            {
                                _oobeSetupHelper.ConnectedWifiNetworkInfo = network;
                                succeeded = true;
                                _oobeSetupHelper.PcHasWifiAdapter = true;
                                _oobeSetupHelper.WifiScanType = NetworkRefreshType.PrinterWifiScan;
                                _logger?.LogInfo(LogLevel.Info, "GetNetworkProfilesFromPrinter did not find Current Wifi Profile but letting through");
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A null or empty scan marks the PC as having no Wi-Fi adapter, and
                        // succeeded is left as it was.
                        _oobeSetupHelper.PcHasWifiAdapter = false;
                    }
                }
            }

            _logger?.LogExit(()=>$"GetNetworkProfilesFromPrinter {succeeded}");
            // Result is true if the printer query succeeded or the PC scan found the SSID.
            return succeeded;
        }

        #endregion
    }
}
