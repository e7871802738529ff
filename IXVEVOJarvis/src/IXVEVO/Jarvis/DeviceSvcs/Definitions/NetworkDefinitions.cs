/*
 * Data shapes for the printer's network side: the Wi-Fi networks it sees, the profile it joins
 * with and how joining ended, and per-port IP, DNS, proxy and product settings.
 * DeviceWifiNetworkInfo and WifiProfileSettings share the Infrastructure constant as their default
 * communication mode, so both start as infrastructure until set. Several enums give one number two
 * names, so a value read under either name compares equal. The types only hold values; the one
 * piece of logic is DeviceWifiNetworkInfo's display text.
 */
using IXVEVO.Jarvis.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// A Wi-Fi network as the printer sees it (LEDM WifiNetwork).
    /// </summary>
    public class DeviceWifiNetworkInfo : IWifiNetworkInfo
    {
        public string SSID { get; set; }

        public WifiEncryptionType EncryptionType { get; set; }

        /// <summary>
        /// LEDM communication mode: "infrastructure" or "adHoc".
        /// </summary>
        public string CommunicationMode { get; set; } = WifiProfileSettings.Infrastructure;

        public bool Is5GhzSupported { get; set; }

        public bool IsDualBandNetwork { get; set; }

        public bool IsCurrentWifiNetwork { get; set; }

        public string BSSID { get; set; }

        /// <summary>
        /// Gives SSID, a space and the encryption type, then " 5GHz" only when Is5GhzSupported is
        /// set; for a network "Home" without 5 GHz the last part is empty, so the text ends at the
        /// encryption type.
        /// </summary>
        public override string ToString()
        {
            return $"{SSID} {EncryptionType}{(Is5GhzSupported ? " 5GHz" : string.Empty)}";
        }
    }

    /// <summary>
    /// The Wi-Fi profile a printer connects with (LEDM AdapterProfile WifiProfile).
    /// </summary>
    public class WifiProfileSettings
    {
        /// <summary>
        /// Lower-case, as LEDM writes the mode; it is the initial CommunicationMode of both Wi-Fi
        /// classes here.
        /// </summary>
        public const string Infrastructure = "infrastructure";

        public string SSID { get; set; }

        public string CommunicationMode { get; set; } = Infrastructure;

        public WifiEncryptionType EncryptionType { get; set; }

        /// <summary>
        /// The network's passphrase or key; never read back from the printer.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// How putting a printer on a Wi-Fi network ended; a result not yet known reads as ErrorUnknown.
    /// </summary>
    public enum WifiConfigResult
    {
        /// <summary>
        /// First member, so it is the zero value a new WifiConfigResult field holds before anything
        /// is assigned.
        /// </summary>
        ErrorUnknown,
        Success,
        BleFailure,
        Cancelled,
        ChangePrinterAuth,
        CmhASSuccess,
        DisabledLegacyProps,
        DisabledLegacyServices,
        Error5GhzNetworkNotSupported,
        ErrorAWCSsidNotFound,
        ErrorInvalidPassword,
        ErrorOperationCanceled,
        Exception802D1xCannotConfig,
        Exeption802D1xNotSupport,
        FailedPinMatch,
        FailureMoreInfo,
        IncorrectPrinterNetworkMode,
        InvalidAvahiService,
        InvalidIpAddress,
        MultipleNetworksMatching,
        NetworkConfiguration,
        NetworkConnection,
        NetworkScanTimedOut,
        NetworkingConfigurationFailed,
        NoMatchingNetworks,
        NoSavedNetworkInfo,
        NotFound,
        Ok,
        ProfileMissingKeywords,
        ProfileParamsNotAvailable,
        TaskWasCanceled,
        Timeout,
        UnsupportedNetworkType,
        UserCancelled,
        WifiInvalidCredential,
        WifiProfileFailed,
        Wifi_Network_802_1X_Cannot_Config,
        Wifi_Network_802_1X_Not_Supported,
        Wifi_Network_Security_Not_Supported,
        WorkflowNeedsReset,
        WrongKey,
        unsupportedAp,
        unsupportedSecurityAp,
    }

    public enum PowerState
    {
        /// <summary>
        /// Zero value, so an unset PowerState reads as Unknown.
        /// </summary>
        Unknown,
        On,
        Off,
    }

    public enum ConnectivityPortType
    {
        EmbeddedJetDirectPort,
        WiredPort,
        /// <summary>
        /// Each alias takes the number of the member it names, and the next member without a value
        /// counts on from the alias. So Ethernet is 0, EthernetMultiPort is 1, WiFi80211Port and
        /// Wireless are 2, WifiDirectPort and WirelessDirect are 4, and PrintToEmail is 7.
        /// Enum.ToString on a shared number may give either name.
        /// </summary>
        Ethernet = EmbeddedJetDirectPort,
        EthernetMultiPort = WiredPort,
        WiFi80211Port,
        Wireless = WiFi80211Port,
        WiFiSecondary,
        WifiDirectPort,
        WirelessDirect = WifiDirectPort,
        Secondary,
        PrintToCloud,
        PrintToEmail,
    }

    public enum ConfigMethodType
    {
        /// <summary>
        /// Zero value, so a method not yet set reads as Unknown.
        /// </summary>
        Unknown,
        DHCP,
        BootP,
        AutoIP,
        Manual,
    }

    public class IPv4AddressSettings
    {
        public string IPv4Address { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public ConfigMethodType ConfigMethod { get; set; }
    }

    public class IPv4Settings
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// No initializer, so this stays null until assigned even when IPv4Settings itself was
        /// created by IPSettings.
        /// </summary>
        public IPv4AddressSettings IPv4Address { get; set; }

        /// <summary>
        /// The DNS servers, separated by commas.
        /// </summary>
        public string DNSServer { get; set; }
    }

    public class IPv6AddressSettings
    {
        public string IPv6Address { get; set; }
    }

    public class IPv6Settings
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Starts as an empty list, so a port with no IPv6 address has a count of 0 rather than
        /// null.
        /// </summary>
        public System.Collections.Generic.List<IPv6AddressSettings> IPv6Addresses { get; set; } = new System.Collections.Generic.List<IPv6AddressSettings>();
    }

    public class DomainNames
    {
        public string IPv4DomainName { get; set; }
        public string IPv6DomainName { get; set; }
    }

    /// <summary>
    /// The IP settings of one of the printer's network ports (LEDM IOConfigDyn NetworkAdaptorConfig).
    /// </summary>
    public class IPSettings
    {
        public ConnectivityPortType ConnectivityPort { get; set; }
        public bool IsConnected { get; set; }
        public string MacAddress { get; set; }
        /// <summary>
        /// These three are created with the object, so a reader can reach IsEnabled or a domain
        /// name without checking for null first.
        /// </summary>
        public IPv4Settings IPv4Settings { get; set; } = new IPv4Settings();
        public IPv6Settings IPv6Settings { get; set; } = new IPv6Settings();
        public DomainNames DomainNames { get; set; } = new DomainNames();
    }

    /// <summary>
    /// The printer's network applications (LEDM NetAppsDyn): its proxy and its Bonjour name.
    /// </summary>
    public class NetAppsInfoContainer
    {
        public bool ProxySupportOn { get; set; }
        public string ProxyServer { get; set; }
        /// <summary>
        /// Holds 0 to 65535; 0 when no port was set.
        /// </summary>
        public ushort Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string BonjourName { get; set; }
    }

    public enum EnableDisableEnum
    {
        Unknown,
        Enable,
        Disable,
        /// <summary>
        /// Same number as Enable (1), so a value read as ON compares equal to Enable.
        /// </summary>
        ON = Enable,
    }

    public enum ControlPanelAccessEnum
    {
        /// <summary>
        /// Zero value, so an access level not yet set reads as Unknown.
        /// </summary>
        Unknown,
        Unrestricted,
        Restricted,
        Disabled,
    }

    /// <summary>
    /// The printer's settings (LEDM ProductConfigDyn ProductSettings).
    /// </summary>
    public class ProductSettingsContainer
    {
        public string DeviceLanguage { get; set; }
        public string CountryAndRegionName { get; set; }
    }
}
