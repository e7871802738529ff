using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial interface IDeviceOperation
    {
        #region Network

        /// <summary>
        /// The Wi-Fi networks the printer sees, one entry per network and band. setStatusCode gets
        /// the printer's HTTP status.
        /// </summary>
        Task<bool> GetWifiNetworks(DeviceDataContract device, Action<List<IWifiNetworkInfo>> setWifiNetworks, Action<int> setStatusCode = null, DeviceOperationOptions options = null);

        Task<bool> GetActiveWifiProfile(DeviceDataContract device, Action<WifiProfileSettings> setWifiProfile);

        /// <summary>
        /// Makes the printer join the network of the profile.
        /// </summary>
        Task<bool> SetActiveWifiProfile(DeviceDataContract device, WifiProfileSettings profile, DeviceOperationOptions options = null);

        Task<bool> GetWifiPowerStateAndWifiAdminDisabledState(DeviceDataContract device, Action<PowerState> setPowerState, Action<bool> setAdminDisabled);

        Task<bool> GetPrinter5GhzSupport(DeviceDataContract device, Action<bool> setIs5GhzSupported);

        /// <summary>
        /// Supported when the printer has a Wi-Fi adapter, NotSupported when it answers that it has none.
        /// </summary>
        Task<bool> GetWifiSupportState(DeviceDataContract device, Action<SupportState> setWifiSupportState);

        Task<bool> IsWifiDirectEnabled(DeviceDataContract device, Action<EnableDisableEnum> setWifiDirect);

        Task<bool> SetDirectPrintEnableDisable(DeviceDataContract device, EnableDisableEnum state);

        /// <summary>
        /// The IP settings of the printer's ports of the given types (all ports when none is given).
        /// </summary>
        Task<bool> GetIPSettings(DeviceDataContract device, List<ConnectivityPortType> portTypes, Action<List<IPSettings>> setIpSettings);

        /// <summary>
        /// Gives the port the printer is reached on a manual address; a null gateway or DNS server
        /// leaves that setting as it is.
        /// </summary>
        Task<bool> SetIPSettings(DeviceDataContract device, string ipAddress, string gateway, string dnsServers);

        Task<bool> GetNetAppsInfo(DeviceDataContract device, Action<NetAppsInfoContainer> setNetAppsInfo);

        Task<bool> GetProxyInfo(DeviceDataContract device, Action<bool> setProxyOn, Action<string> setProxyServer, Action<ushort> setProxyPort,
            Action<string> setUserName, Action<string> setPassword);

        Task<bool> SetProxyInfo(DeviceDataContract device, bool proxyOn, string proxyServer, ushort proxyPort, string userName, string password);

        #endregion

        #region Wi-Fi set-up

        /// <summary>
        /// True when the printer answers at the address it has during set-up.
        /// </summary>
        Task<bool> ReconnectAwcPrinter(DeviceDataContract device);

        /// <summary>
        /// Hands the printer the network and its key, then waits for the address the printer gets
        /// on it; CmhASSuccess when it got one.
        /// </summary>
        Task<WifiConfigResult> RunSecureAwcConfig(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, Guid sessionId,
            Action<string, string> setAuthenticationState, Action<string> setCumulativeState);

        /// <summary>
        /// Waits until the printer, still reached at its set-up address, has an address on the
        /// network; the device's network address is then that one.
        /// </summary>
        Task<WifiConfigResult> AwcGetIpAddressOverWifi(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, CancellationToken token);

        /// <summary>
        /// As AwcGetIpAddressOverWifi, for a printer reached over a temporary USB connection.
        /// </summary>
        Task<WifiConfigResult> AwcGetIpAddressOverTempUsb(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, CancellationToken token);

        /// <summary>
        /// Wi-Fi set-up over Bluetooth LE; BleFailure when the computer reaches no printer over it.
        /// </summary>
        Task<WifiConfigResult> RunBleWiFiConfig(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, Guid sessionId,
            Action<string, WifiConfigResult> onProgress, Action<string> log);

        Task<WifiConfigResult> RunBleResetWiFiConfig(DeviceDataContract device, IWifiNetworkInfo network, string securityKey, Guid sessionId,
            Action<string, WifiConfigResult> onProgress, Action<string> log);

        /// <summary>
        /// Whether the printer has joined a network after its Wi-Fi was reset.
        /// </summary>
        Task<WifiConfigResult> GetWifiResetState(DeviceDataContract device);

        #endregion
    }
}
