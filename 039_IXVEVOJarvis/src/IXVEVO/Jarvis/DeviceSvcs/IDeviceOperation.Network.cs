using System;
using System.Collections.Generic;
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
    }
}
