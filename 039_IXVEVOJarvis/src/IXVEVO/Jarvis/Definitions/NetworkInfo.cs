namespace IXVEVO.Jarvis.Definitions
{
    public enum WifiEncryptionType
    {
        None,
        Open,
        Wep,
        WepTkip,
        Wpa,
        AesCrypt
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

        bool Is5GhzSupported { get; }

        bool IsDualBandNetwork { get; set; }

        bool IsCurrentWifiNetwork { get; }
    }
}
