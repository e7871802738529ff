using System;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Reads what a network name tells about the network: a printer's Wi-Fi Direct network
    /// ("DIRECT-…"), a printer's set-up beacon ("…-Setup>…", the character after '&gt;' naming the
    /// set-up version), or an ordinary network; and whether its name marks it as a 5 GHz network.
    /// </summary>
    public class DeviceSsidChecker
    {
        public enum AwcVersion
        {
            unknown,
            awc_barcelona,
            awc_sf_sapphire,
            AwcV4,
        }

        public enum WirelessMode
        {
            unknown,
            WiFi_connect,
            Wifidirect_connect,
            beaconing,
            AP_Info,
            Wpa3,
        }

        public DeviceSsidChecker(string ssid)
        {
            Ssid = ssid ?? string.Empty;
            if (Ssid.StartsWith("DIRECT-", StringComparison.Ordinal))
            {
                Mode = WirelessMode.Wifidirect_connect;
            }
            else if (Ssid.Contains("-Setup>"))
            {
                Mode = WirelessMode.beaconing;
                var version = Ssid.Substring(Ssid.IndexOf("-Setup>", StringComparison.Ordinal) + "-Setup>".Length);
                AwcType = version.StartsWith("3", StringComparison.Ordinal) ? AwcVersion.awc_barcelona
                    : version.StartsWith("S", StringComparison.Ordinal) ? AwcVersion.awc_sf_sapphire
                    : version.StartsWith("4", StringComparison.Ordinal) ? AwcVersion.AwcV4
                    : AwcVersion.unknown;
            }
            else if (Ssid.Length > 0)
            {
                Mode = WirelessMode.WiFi_connect;
            }
            Is5GhzSupported = Ssid.IndexOf("5G", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string Ssid { get; }

        public WirelessMode Mode { get; }

        public AwcVersion AwcType { get; }

        public bool Is5GhzSupported { get; }

        public override string ToString()
        {
            return $"{Ssid} mode:{Mode} awc:{AwcType} 5GHz:{Is5GhzSupported}";
        }
    }
}
