/*
 * Sets up a printer's Wi-Fi. RunSecureAwcConfig sends the chosen network to the printer as its
 * active Wi-Fi profile. It then polls the printer's IP settings until a connected interface shows
 * a usable address outside AwcNetworkPrefix, and stores that address on the device so later calls
 * reach the printer there. The wait is bounded by _awcTimeout and paced by _awcPollInterval, and
 * progress goes out through setCumulativeState as fixed state names. GetWifiResetState makes one
 * such check without waiting, and both Bluetooth LE entry points complete at once with BleFailure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        private const string AwcNetworkPrefix = "192.168.223.";
        /// <summary>
        /// With the 60-second limit below, this allows at most about 30 reads of the IP settings
        /// before the poll gives up.
        /// </summary>
        private static readonly TimeSpan _awcPollInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Bounds the profile request and the address wait separately, so a whole set-up can take
        /// up to about two minutes.
        /// </summary>
        private static readonly TimeSpan _awcTimeout = TimeSpan.FromSeconds(60);

        #region Wi-Fi set-up

        public async Task<bool> ReconnectAwcPrinter(DeviceDataContract device)
        {
            // Any successful reply to this read of the LEDM discovery tree, within 5 seconds,
            // counts as the printer being reachable again at its stored address.
            var result = await _services.Protocol.SendAsync(device, "GET", DeviceResourcePaths.LedmDiscoveryTree, null, null,
                new DeviceOperationOptions { TimeoutOverride = TimeSpan.FromSeconds(5) }).ConfigureAwait(false);
            return result.IsSuccess;
        }

        public async Task<WifiConfigResult> RunSecureAwcConfig(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, Guid sessionId,
            Action<string, string> setAuthenticationState, Action<string> setCumulativeState)
        {
            // With no SSID, nothing is sent to the printer and no state is reported.
            if (string.IsNullOrEmpty(network?.SSID))
            {
                return WifiConfigResult.ErrorAWCSsidNotFound;
            }
            setCumulativeState?.Invoke("AwcStarted");
            var profile = new WifiProfileSettings { SSID = network.SSID, EncryptionType = network.EncryptionType, Password = securityKey };
            // If the printer refuses the profile or the request times out, set-up stops before any
            // polling.
            if (!await SetActiveWifiProfile(device, profile, new DeviceOperationOptions { TimeoutOverride = _awcTimeout }).ConfigureAwait(false))
            {
                setCumulativeState?.Invoke("AwcProfileFailed");
                return WifiConfigResult.WifiProfileFailed;
            }
            setCumulativeState?.Invoke("AwcProfileSent");
            // The token's 60-second clock starts only after the profile was accepted, and the
            // source is disposed when the wait ends.
            using (var cts = new CancellationTokenSource(_awcTimeout))
            {
                var result = await AwcGetIpAddressOverWifi(device, network, securityKey, cts.Token).ConfigureAwait(false);
                setCumulativeState?.Invoke(result == WifiConfigResult.Success ? "AwcConnected" : "AwcNotConnected");
                // Callers get CmhASSuccess for a joined printer; Timeout and every other poll
                // result become NetworkConnection.
                return result == WifiConfigResult.Success ? WifiConfigResult.CmhASSuccess : WifiConfigResult.NetworkConnection;
            }
        }

        public async Task<WifiConfigResult> AwcGetIpAddressOverWifi(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, CancellationToken token)
        {
            // The loop ends only with an address or on cancellation; a failed read, or one with no
            // usable address, just waits and tries again.
            while (!token.IsCancellationRequested)
            {
                List<IPSettings> settings = null;
                if (await GetIPSettings(device, null, value => settings = value).ConfigureAwait(false))
                {
                    // Only connected interfaces count, and the first valid IPv4 address not
                    // starting with AwcNetworkPrefix wins. A null address is rejected by
                    // IsInvalidIpAddress before StartsWith runs, so the order of the two tests
                    // matters.
                    string address = settings.Where(s => s.IsConnected).Select(s => s.IPv4Settings?.IPv4Address?.IPv4Address)
                        .FirstOrDefault(a => !IsInvalidIpAddress(a) && !a.StartsWith(AwcNetworkPrefix, StringComparison.Ordinal));
                    if (address != null)
                    {
                        // The stored address changes before Success is returned, so the caller's
                        // next request already goes to the printer on the new network.
                        SetNetworkAddress(device, address);
                        _logger?.LogInfo(LogLevel.Info, $"printer joined {network?.SSID} at {address}");
                        return WifiConfigResult.Success;
                    }
                }
                try
                {
                    // Cancellation during the delay throws, which ends the loop and falls through
                    // to Timeout, the same as cancellation seen at the loop head.
                    await Task.Delay(_awcPollInterval, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
            return WifiConfigResult.Timeout;
        }

        public Task<WifiConfigResult> AwcGetIpAddressOverTempUsb(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, CancellationToken token)
        {
            // Runs the same poll as over Wi-Fi, bounded only by the caller's token.
            return AwcGetIpAddressOverWifi(device, network, securityKey, token);
        }

        public Task<WifiConfigResult> RunBleWiFiConfig(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, Guid sessionId,
            Action<string, WifiConfigResult> onProgress, Action<string> log)
        {
            // Completes at once without sending anything to the device.
            return Task.FromResult(BleUnavailable(log));
        }

        public Task<WifiConfigResult> RunBleResetWiFiConfig(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, Guid sessionId,
            Action<string, WifiConfigResult> onProgress, Action<string> log)
        {
            return Task.FromResult(BleUnavailable(log));
        }

        public async Task<WifiConfigResult> GetWifiResetState(DeviceDataContract device)
        {
            List<IPSettings> settings = null;
            if (!await GetIPSettings(device, null, value => settings = value).ConfigureAwait(false))
            {
                // NotFound means the IP settings could not be read at all, as opposed to read but
                // not connected.
                return WifiConfigResult.NotFound;
            }
            // At least one connected interface with a valid address gives Success. Unlike the poll
            // above, an address starting with AwcNetworkPrefix counts here.
            return settings.Any(s => s.IsConnected && !IsInvalidIpAddress(s.IPv4Settings?.IPv4Address?.IPv4Address))
                ? WifiConfigResult.Success : WifiConfigResult.NetworkConnection;
        }

        /// <summary>
        /// The computer has no Bluetooth LE link to a printer (discovery's BLE provider finds none).
        /// </summary>
        private WifiConfigResult BleUnavailable(Action<string> log)
        {
            // The caller's log gets a short message and the program log a longer one.
            log?.Invoke("no Bluetooth LE connection to the printer");
            _logger?.LogInfo(LogLevel.Info, "Wi-Fi set-up over Bluetooth LE: no Bluetooth LE connection to the printer");
            return WifiConfigResult.BleFailure;
        }

        /// <summary>
        /// The device is reached at the address from now on; a port the old address named is kept.
        /// </summary>
        private static void SetNetworkAddress(DeviceDataContract device, string ipAddress)
        {
            // Missing discovery and network records are created, so the address always has
            // somewhere to be stored.
            device.Discovery = device.Discovery ?? new Discovery.DiscoveredDevice();
            var network = device.Discovery.Network = device.Discovery.Network ?? new Discovery.DiscoveredNetwork();
            // Taken before the assignment below, so it still names the old address; only its port
            // is used.
            var old = BaseProtocolProvider.DeviceUri(device, "/");
            network.IpAddress = ipAddress;
            network.Address = old != null && !old.IsDefaultPort ? ipAddress + ":" + old.Port : ipAddress;
            network.IsOnline = true;
        }

        #endregion
    }
}
