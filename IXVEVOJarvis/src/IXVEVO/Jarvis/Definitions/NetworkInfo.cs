namespace IXVEVO.Jarvis.Definitions
{
    public enum WifiEncryptionType
    {
        None,
        Open,
        Wep,
        WepTkip,
        Wpa,
        AesCrypt,
        Wpa2,
        Wpa2Mixed,
        Wpa3,
        Wpa3Mixed
    }

    public enum WifiConnectResult
    {
        NotStarted,
        Success,
        Ok,
        ErrorNetworkNotFound,
        IncorrectPassword,
        Failed_InvalidCredential
    }

    /// <summary>
    /// A network the computer is connected to.
    /// </summary>
    public interface INetworkInfo
    {
        string Ssid { get; }

        string ProfileName { get; set; }

        bool IsWifi { get; }

        WifiEncryptionType EncryptionType { get; }
    }

    /// <summary>
    /// A Wi-Fi network in range.
    /// </summary>
    public interface IWifiNetworkInfo
    {
        string SSID { get; }

        WifiEncryptionType EncryptionType { get; }

        /// <summary>
        /// LEDM communication mode of the network: "infrastructure" or "adHoc".
        /// </summary>
        string CommunicationMode { get; }

        bool Is5GhzSupported { get; }

        bool IsDualBandNetwork { get; set; }

        bool IsCurrentWifiNetwork { get; set; }

        /// <summary>
        /// Hardware address of the access point, AA:BB:CC:DD:EE:FF; null when not known.
        /// </summary>
        string BSSID { get; }
    }

    public static class WifiConnectResultExtensions
    {
        /// <summary>
        /// The result of joining a network as the printer set-up flow reports it.
        /// </summary>
        public static DeviceSvcs.Definitions.WifiConfigResult As(this WifiConnectResult result)
        {
            switch (result)
            {
                case WifiConnectResult.Success:
                case WifiConnectResult.Ok:
                    return DeviceSvcs.Definitions.WifiConfigResult.Success;
                case WifiConnectResult.ErrorNetworkNotFound:
                    return DeviceSvcs.Definitions.WifiConfigResult.NotFound;
                case WifiConnectResult.IncorrectPassword:
                    return DeviceSvcs.Definitions.WifiConfigResult.ErrorInvalidPassword;
                case WifiConnectResult.Failed_InvalidCredential:
                    return DeviceSvcs.Definitions.WifiConfigResult.WifiInvalidCredential;
                default:
                    return DeviceSvcs.Definitions.WifiConfigResult.ErrorUnknown;
            }
        }
    }
}
