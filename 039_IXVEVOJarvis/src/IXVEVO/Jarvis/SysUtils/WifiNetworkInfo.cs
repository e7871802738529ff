using IXVEVO.Jarvis.Definitions;

namespace IXVEVO.Jarvis.SysUtils
{
    public class WifiNetworkInfo : IWifiNetworkInfo
    {
        public string SSID { get; set; }

        public WifiEncryptionType EncryptionType { get; set; }

        public bool Is5GhzSupported { get; set; }

        public bool IsDualBandNetwork { get; set; }

        public bool IsCurrentWifiNetwork { get; set; }
    }
}
