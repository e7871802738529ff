/*
 * Reads and changes the printer's network setup over LEDM: Wi-Fi scan results, the active Wi-Fi
 * profile, adapter power and 5 GHz support, Wi-Fi Direct, per-adaptor IP settings and proxy
 * settings. Each getter fetches one LEDM document, pulls element values through HPLedmHandler and
 * hands a built object to the caller's callback; it returns false when the read fails. Most
 * writers send name/value pairs through SetValues, while the Wi-Fi profile and IP settings are
 * sent as a whole XML document with PutDocument. The private helpers at the end hold the shared
 * text rules: hexBinary coding of SSIDs and keys, mapping of encryption and authentication
 * strings, and IsOn for on/enabled/true values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        /// <summary>
        /// XML namespaces for the profile document built in SetActiveWifiProfile. Elements in the
        /// io namespace give the profile's structure and key containers, and elements in the wifi
        /// namespace hold the settings themselves.
        /// </summary>
        private static readonly XNamespace IoMgmt = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30";
        private static readonly XNamespace Wifi = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26";

        #region Network

        public async Task<bool> GetWifiNetworks(DeviceDataContract device, Action<List<IWifiNetworkInfo>> setWifiNetworks, Action<int> setStatusCode = null, DeviceOperationOptions options = null)
        {
            // The status code goes to setStatusCode from the response callback, so the caller gets
            // it even when no document is returned.
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmWifiNetworks, options, r => setStatusCode?.Invoke(r.Code)).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            var networks = new List<IWifiNetworkInfo>();
            foreach (var network in HPLedmHandler.Elements(doc.Root, "WifiNetwork"))
            {
                // SSIDs arrive as hexBinary. A network whose SSID is empty after decoding is
                // skipped, so the list holds only named networks.
                string ssid = FromHex(HPLedmHandler.Value(network, "SSID"));
                if (string.IsNullOrEmpty(ssid))
                {
                    continue;
                }
                // Channels above 14 lie outside the 2.4 GHz band's channels 1 to 14, so such a
                // network is flagged as 5 GHz. CommunicationMode defaults to Infrastructure when
                // the element is missing.
                networks.Add(new DeviceWifiNetworkInfo
                {
                    SSID = ssid,
                    BSSID = HPLedmHandler.Value(network, "BSSID"),
                    CommunicationMode = HPLedmHandler.Value(network, "CommunicationMode") ?? WifiProfileSettings.Infrastructure,
                    EncryptionType = ToEncryptionType(HPLedmHandler.Value(network, "EncryptionType"), HPLedmHandler.Value(network, "AuthenticationMode")),
                    Is5GhzSupported = HPLedmHandler.ToInt(HPLedmHandler.Value(network, "Channel")) > 14,
                });
            }
            setWifiNetworks?.Invoke(networks);
            return true;
        }

        public async Task<bool> GetActiveWifiProfile(DeviceDataContract device, Action<WifiProfileSettings> setWifiProfile)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmWifiActiveProfile).ConfigureAwait(false);
            // Only the first WifiProfile is used. When none is found, false is returned and the
            // callback is not called.
            var profile = HPLedmHandler.Elements(doc?.Root, "WifiProfile").FirstOrDefault();
            if (profile == null)
            {
                return false;
            }
            setWifiProfile?.Invoke(new WifiProfileSettings
            {
                SSID = FromHex(HPLedmHandler.Value(profile, "SSID")),
                CommunicationMode = HPLedmHandler.Value(profile, "CommunicationMode") ?? WifiProfileSettings.Infrastructure,
                EncryptionType = ToEncryptionType(HPLedmHandler.Value(profile, "EncryptionType"), HPLedmHandler.Value(profile, "AuthenticationMode")),
            });
            return true;
        }

        /// <summary>
        /// PUTs an LEDM AdapterProfile with the WifiProfile; SSID and passphrase go as hexBinary.
        /// </summary>
        public Task<bool> SetActiveWifiProfile(DeviceDataContract device, WifiProfileSettings profile, DeviceOperationOptions options = null)
        {
            // A profile without an SSID is rejected before any request is made.
            if (profile == null || string.IsNullOrEmpty(profile.SSID))
            {
                return Task.FromResult(false);
            }
            string encryption;
            string authentication;
            // Maps the enum to LEDM encryption and authentication strings. AesCrypt and any other
            // unlisted value fall to AES with WPA2 Personal. For example, WepTkip gives "tkip" and
            // "wpaPersonal", and Open gives "none" and "open".
            switch (profile.EncryptionType)
            {
                case WifiEncryptionType.None:
                case WifiEncryptionType.Open:
                    encryption = "none";
                    authentication = "open";
                    break;
                case WifiEncryptionType.Wep:
                    encryption = "wep";
                    authentication = "open";
                    break;
                case WifiEncryptionType.Wpa:
                case WifiEncryptionType.WepTkip:
                    encryption = "tkip";
                    authentication = "wpaPersonal";
                    break;
                default:
                    encryption = "aes";
                    authentication = "wpa2Personal";
                    break;
            }
            // Example: the SSID "Home" is sent as "486F6D65". CommunicationMode defaults to
            // Infrastructure when it is null.
            var wifiProfile = new XElement(IoMgmt + "WifiProfile",
                new XElement(Wifi + "SSID", ToHex(profile.SSID)),
                new XElement(Wifi + "CommunicationMode", profile.CommunicationMode ?? WifiProfileSettings.Infrastructure),
                new XElement(Wifi + "EncryptionType", encryption),
                new XElement(Wifi + "AuthenticationMode", authentication));
            // With no password, no KeyInfo is sent at all. Otherwise WEP profiles carry the
            // password as a WepKey, and every other encryption carries it as a WPA PassPhrase,
            // both hex-coded.
            if (!string.IsNullOrEmpty(profile.Password))
            {
                wifiProfile.Add(new XElement(IoMgmt + "KeyInfo", encryption == "wep"
                    ? new XElement(IoMgmt + "WepKeyInfo", new XElement(Wifi + "WepKey", ToHex(profile.Password)))
                    : new XElement(IoMgmt + "WpaPassPhraseInfo", new XElement(Wifi + "PassPhrase", ToHex(profile.Password)))));
            }
            // The resulting shape is Profile, then AdapterProfile, then WifiProfile, with the io
            // and wifi prefixes declared on the root element.
            var doc = new XDocument(new XElement(IoMgmt + "Profile",
                new XAttribute(XNamespace.Xmlns + "io", IoMgmt), new XAttribute(XNamespace.Xmlns + "wifi", Wifi),
                new XElement(IoMgmt + "AdapterProfile", wifiProfile)));
            return _services.Ledm.PutDocument(device, DeviceResourcePaths.LedmWifiActiveProfile, doc, options);
        }

        public async Task<bool> GetWifiPowerStateAndWifiAdminDisabledState(DeviceDataContract device, Action<PowerState> setPowerState, Action<bool> setAdminDisabled)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmWifiAdapter).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            setPowerState?.Invoke(HPLedmHandler.ParseEnum<PowerState>(HPLedmHandler.Value(doc, "PowerState")));
            // AdminDisabled is true only for on, enabled or true in any case; a missing value
            // reads as false.
            setAdminDisabled?.Invoke(IsOn(HPLedmHandler.Value(doc, "AdminDisabled")));
            return true;
        }

        /// <summary>
        /// 5 GHz networks are those of 802.11a; the adapter lists the variants it supports.
        /// </summary>
        public async Task<bool> GetPrinter5GhzSupport(DeviceDataContract device, Action<bool> setIs5GhzSupported)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmWifiAdapter).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // True when any IEEE802.11Variant value, once trimmed, is exactly "802.11a". A printer
            // that lists only other variants reports false.
            setIs5GhzSupported?.Invoke(HPLedmHandler.Elements(doc, "IEEE802.11Variant").Any(v => v.Value.Trim() == "802.11a"));
            return true;
        }

        public async Task<bool> GetWifiSupportState(DeviceDataContract device, Action<SupportState> setWifiSupportState)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmWifiAdapter, null, r => result = r).ConfigureAwait(false);
            if (doc != null)
            {
                setWifiSupportState?.Invoke(SupportState.Supported);
                return true;
            }
            // A 404 is a definite answer, so NotSupported is reported and the call still returns
            // true. Any other failure returns false and calls no callback.
            if (result?.StatusCode == 404)
            {
                setWifiSupportState?.Invoke(SupportState.NotSupported);
                return true;
            }
            return false;
        }

        public async Task<bool> IsWifiDirectEnabled(DeviceDataContract device, Action<EnableDisableEnum> setWifiDirect)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmWifiDirectAdapter).ConfigureAwait(false);
            // Without a PowerState value, nothing is reported and false is returned. A value
            // counts as Enable only when IsOn accepts it.
            string power = HPLedmHandler.Value(doc, "PowerState");
            if (power == null)
            {
                return false;
            }
            setWifiDirect?.Invoke(IsOn(power) ? EnableDisableEnum.Enable : EnableDisableEnum.Disable);
            return true;
        }

        public Task<bool> SetDirectPrintEnableDisable(DeviceDataContract device, EnableDisableEnum state)
        {
            // Unknown has no LEDM value to write, so it fails without a request.
            if (state == EnableDisableEnum.Unknown)
            {
                return Task.FromResult(false);
            }
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmWifiDirectAdapter,
                new Dictionary<string, string> { ["PowerState"] = state == EnableDisableEnum.Enable ? "on" : "off" });
        }

        public async Task<bool> GetIPSettings(DeviceDataContract device, List<ConnectivityPortType> portTypes, Action<List<IPSettings>> setIpSettings)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmIoConfigDyn).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // Builds one IPSettings per NetworkAdaptorConfig. A null or empty portTypes keeps
            // every adaptor; otherwise only adaptors whose parsed port is in the list are kept.
            var settings = HPLedmHandler.Elements(doc.Root, "NetworkAdaptorConfig").Select(ToIPSettings)
                .Where(s => portTypes == null || portTypes.Count == 0 || portTypes.Contains(s.ConnectivityPort))
                .ToList();
            setIpSettings?.Invoke(settings);
            return true;
        }

        public async Task<bool> SetIPSettings(DeviceDataContract device, string ipAddress, string gateway, string dnsServers)
        {
            // An empty address fails before any request is made. Gateway and DNS are optional.
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            // Read-modify-write: the whole configuration document is fetched, one adaptor's values
            // are changed in place, and the same document is PUT back. The other adaptors are
            // therefore sent back as they were read.
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmIoConfigDyn).ConfigureAwait(false);
            var adaptors = HPLedmHandler.Elements(doc?.Root, "NetworkAdaptorConfig").ToList();
            string host = BaseProtocolProvider.DeviceUri(device, "/")?.Host;
            // Prefers the adaptor whose IPAddress equals the host this device is reached at, so
            // the adaptor currently in use is the one changed. If none matches, the first adaptor
            // is taken.
            var adaptor = adaptors.FirstOrDefault(a => HPLedmHandler.Value(a, "IPAddress") == host) ?? adaptors.FirstOrDefault();
            // Values go into the adaptor's IPConfig child when it has one, and otherwise straight
            // into the adaptor element. With no adaptor at all the call fails without writing.
            var ipConfig = HPLedmHandler.Elements(adaptor, "IPConfig").FirstOrDefault() ?? adaptor;
            if (ipConfig == null)
            {
                return false;
            }
            // ConfigMethod is switched to manual together with the given static address. A null
            // gateway or DNS string leaves that element as it was read; a DNS string is written as
            // one value.
            HPLedmHandler.SetValue(ipConfig, "ConfigMethod", "manual");
            HPLedmHandler.SetValue(ipConfig, "IPAddress", ipAddress);
            if (gateway != null)
            {
                HPLedmHandler.SetValue(ipConfig, "DefaultGateway", gateway);
            }
            if (dnsServers != null)
            {
                HPLedmHandler.SetValue(ipConfig, "DNSServerIPAddress", dnsServers);
            }
            return await _services.Ledm.PutDocument(device, DeviceResourcePaths.LedmIoConfigDyn, doc).ConfigureAwait(false);
        }

        public async Task<bool> GetNetAppsInfo(DeviceDataContract device, Action<NetAppsInfoContainer> setNetAppsInfo)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmNetAppsDyn).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // A missing, non-numeric or out-of-range port, such as "70000", fails TryParse and
            // leaves port at 0.
            ushort.TryParse(HPLedmHandler.Value(doc, "ProxyPort"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort port);
            setNetAppsInfo?.Invoke(new NetAppsInfoContainer
            {
                ProxySupportOn = IsOn(HPLedmHandler.Value(doc, "ProxySupport")),
                ProxyServer = HPLedmHandler.Value(doc, "ProxyServer"),
                Port = port,
                UserName = HPLedmHandler.Value(doc, "ProxyUserName"),
                Password = HPLedmHandler.Value(doc, "ProxyPassword"),
                BonjourName = HPLedmHandler.Value(doc, "BonjourServiceName"),
            });
            return true;
        }

        public async Task<bool> GetProxyInfo(DeviceDataContract device, Action<bool> setProxyOn, Action<string> setProxyServer, Action<ushort> setProxyPort,
            Action<string> setUserName, Action<string> setPassword)
        {
            NetAppsInfoContainer netApps = null;
            // Reuses GetNetAppsInfo and splits its container across the five callbacks. On failure
            // none of them is called.
            if (!await GetNetAppsInfo(device, value => netApps = value).ConfigureAwait(false))
            {
                return false;
            }
            setProxyOn?.Invoke(netApps.ProxySupportOn);
            setProxyServer?.Invoke(netApps.ProxyServer);
            setProxyPort?.Invoke(netApps.Port);
            setUserName?.Invoke(netApps.UserName);
            setPassword?.Invoke(netApps.Password);
            return true;
        }

        public Task<bool> SetProxyInfo(DeviceDataContract device, bool proxyOn, string proxyServer, ushort proxyPort, string userName, string password)
        {
            // Null strings are written as empty values, so they clear the printer's setting. The
            // port is written as invariant digits, for example 8080 becomes "8080".
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmNetAppsDyn, new Dictionary<string, string>
            {
                ["ProxySupport"] = proxyOn ? "on" : "off",
                ["ProxyServer"] = proxyServer ?? string.Empty,
                ["ProxyPort"] = proxyPort.ToString(CultureInfo.InvariantCulture),
                ["ProxyUserName"] = userName ?? string.Empty,
                ["ProxyPassword"] = password ?? string.Empty,
            });
        }

        private static IPSettings ToIPSettings(XElement adaptor)
        {
            string port = HPLedmHandler.Value(adaptor, "DeviceConnectivityPortType");
            string address = HPLedmHandler.Value(adaptor, "IPAddress");
            // The IsConnected element is read first, and ConnectionState only when it is absent.
            // With neither present, the IsConnected result below falls back to whether an IPv4
            // address is set.
            string connected = HPLedmHandler.Value(adaptor, "IsConnected") ?? HPLedmHandler.Value(adaptor, "ConnectionState");
            // ConnectivityPort parses the raw port value and passes, as the default, the parse of
            // that value with "Port" appended. DNSServer joins the trimmed text of every leaf
            // descendant whose local name starts with DNSServer and skips empty ones; servers a
            // and b give "a,b".
            return new IPSettings
            {
                ConnectivityPort = HPLedmHandler.ParseEnum(port, HPLedmHandler.ParseEnum<ConnectivityPortType>(port + "Port")),
                IsConnected = connected == null ? !string.IsNullOrEmpty(address) : IsOn(connected) || connected == "connected",
                MacAddress = HPLedmHandler.Value(adaptor, "MacAddress"),
                IPv4Settings = new IPv4Settings
                {
                    IsEnabled = !string.IsNullOrEmpty(address),
                    IPv4Address = new IPv4AddressSettings
                    {
                        IPv4Address = address,
                        SubnetMask = HPLedmHandler.Value(adaptor, "SubnetMask"),
                        DefaultGateway = HPLedmHandler.Value(adaptor, "DefaultGateway"),
                        ConfigMethod = HPLedmHandler.ParseEnum<ConfigMethodType>(HPLedmHandler.Value(adaptor, "ConfigMethod")),
                    },
                    DNSServer = string.Join(",", adaptor.Descendants().Where(e => e.Name.LocalName.StartsWith("DNSServer", StringComparison.Ordinal) && !e.HasElements)
                        .Select(e => e.Value.Trim()).Where(v => v.Length > 0)),
                },
                IPv6Settings = ToIPv6Settings(adaptor),
                DomainNames = new DomainNames
                {
                    IPv4DomainName = HPLedmHandler.Value(adaptor, "DomainName"),
                    IPv6DomainName = HPLedmHandler.Value(adaptor, "IPv6DomainName"),
                },
            };
        }

        /// <summary>
        /// The adaptor's IPv6 addresses (its IPv6Address elements), in the order the printer lists them.
        /// </summary>
        private static IPv6Settings ToIPv6Settings(XElement adaptor)
        {
            // Only leaf IPv6Address elements with non-blank text are kept, and their text is
            // trimmed. IsEnabled is true when at least one is found.
            var addresses = adaptor.Descendants().Where(e => e.Name.LocalName == "IPv6Address" && !e.HasElements && e.Value.Trim().Length > 0)
                .Select(e => new IPv6AddressSettings { IPv6Address = e.Value.Trim() }).ToList();
            return new IPv6Settings { IsEnabled = addresses.Count > 0, IPv6Addresses = addresses };
        }

        private static WifiEncryptionType ToEncryptionType(string encryption, string authentication)
        {
            // Authentication is checked first, so "tkip" with "wpa2Personal" gives AesCrypt. Only
            // when authentication is not a known WPA mode does encryption decide, and an unknown
            // or null pair gives None.
            switch (authentication)
            {
                case "wpa3Personal":
                case "wpa2Personal":
                    return WifiEncryptionType.AesCrypt;
                case "wpaPersonal":
                    return WifiEncryptionType.Wpa;
            }
            switch (encryption)
            {
                case "aes":
                    return WifiEncryptionType.AesCrypt;
                case "tkip":
                    return WifiEncryptionType.Wpa;
                case "wep":
                    return WifiEncryptionType.Wep;
                default:
                    return WifiEncryptionType.None;
            }
        }

        private static bool IsOn(string value)
        {
            // The comparison ignores case. Null and any other text give false.
            return value != null && (value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("enabled", StringComparison.OrdinalIgnoreCase)
                || value.Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// LEDM writes SSIDs and keys as hexBinary; a value that is no hex is taken as it is.
        /// </summary>
        private static string FromHex(string value)
        {
            // Only even-length strings made entirely of hex digits are decoded, as UTF-8:
            // "486F6D65" gives "Home", while "Home" or the odd-length "ABC" come back unchanged. A
            // plain name such as "CAFE" also passes this test and is decoded as bytes.
            if (string.IsNullOrEmpty(value) || value.Length % 2 != 0 || !value.All(Uri.IsHexDigit))
            {
                return value;
            }
            return Encoding.UTF8.GetString(Convert.FromHexString(value));
        }

        private static string ToHex(string value)
        {
            // Null is coded as an empty string. The output uses uppercase hex, two digits per
            // UTF-8 byte, so a non-ASCII character takes four or more digits.
            return Convert.ToHexString(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        #endregion
    }
}
