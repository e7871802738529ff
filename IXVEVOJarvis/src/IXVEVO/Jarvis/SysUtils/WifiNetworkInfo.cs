using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.SysUtils
{
    public class WifiNetworkInfo : IWifiNetworkInfo
    {
        public string SSID { get; set; }

        public WifiEncryptionType EncryptionType { get; set; }

        public string CommunicationMode { get; set; } = WifiProfileSettings.Infrastructure;

        public bool Is5GhzSupported { get; set; }

        public bool IsDualBandNetwork { get; set; }

        public bool IsCurrentWifiNetwork { get; set; }

        public string BSSID { get; set; }
    }

    /// <summary>
    /// Told of changes of the computer's Wi-Fi connection; the device picker holds one.
    /// </summary>
    public interface IWiFiWatcherDelegate
    {
    }
}
