using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.SysUtils
{
    /// <summary>
    /// The computer's Wi-Fi adapter: the networks it is connected to, the networks in range, and
    /// joining and leaving one.
    /// </summary>
    public interface IWifiAdapter
    {
        ILogHelper Logger { get; set; }

        Task<List<INetworkInfo>> GetConnectedProfiles();

        Task<List<IWifiNetworkInfo>> GetAvailableNetworksAsync(string connectedSsid, bool rescan);

        Task<WifiConnectResult> ConnectAsync(string ssid, string securityKey);

        Task<WifiConnectResult> ConnectAsync(IWifiNetworkInfo network, bool useSecurityKey = false, string securityKey = null);

        Task<WifiConnectResult> DisconnectAsync(string printerSsid, string ssid, string securityKey);

        string GetWifiConnectedSSID(Action<WifiEncryptionType> encryptionType);
    }

    /// <summary>
    /// A connection of the computer.
    /// </summary>
    public class ConnectedNetworkInfo : INetworkInfo
    {
        public string Ssid { get; set; }

        public string ProfileName { get; set; }

        public bool IsWifi { get; set; }

        public WifiEncryptionType EncryptionType { get; set; }
    }

    /// <summary>
    /// The computer's Wi-Fi through NetworkManager's command line (nmcli). Without nmcli the
    /// connections are the working network interfaces, no network is in range and none can be
    /// joined.
    /// </summary>
    public class WifiAdapter : IWifiAdapter
    {
        private const string Nmcli = "nmcli";
        private const int CommandTimeoutMs = 60000;

        public ILogHelper Logger { get; set; }

        /// <summary>
        /// The active connections: NetworkManager's profiles, a Wi-Fi one with the network it is
        /// on; without NetworkManager, the interfaces that are up and have an address.
        /// </summary>
        public async Task<List<INetworkInfo>> GetConnectedProfiles()
        {
            var profiles = new List<INetworkInfo>();
            var active = await RunAsync("-t", "-f", "NAME,TYPE", "connection", "show", "--active");
            if (active == null)
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetIPProperties().UnicastAddresses.Count > 0))
                {
                    profiles.Add(new ConnectedNetworkInfo
                    {
                        ProfileName = nic.Name,
                        IsWifi = nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || Directory.Exists($"/sys/class/net/{nic.Name}/wireless")
                    });
                }
            }
            else
            {
                var current = ParseNetworks(await RunAsync("-t", "-f", "ACTIVE,SSID,SECURITY,FREQ,BSSID", "device", "wifi", "list", "--rescan", "no"), null)
                    .FirstOrDefault(n => n.IsCurrentWifiNetwork);
                foreach (var fields in Lines(active))
                {
                    bool isWifi = fields.Length > 1 && fields[1] == "802-11-wireless";
                    if (fields.Length > 1 && fields[1] == "loopback")
                    {
                        continue;
                    }
                    profiles.Add(new ConnectedNetworkInfo
                    {
                        ProfileName = fields[0],
                        IsWifi = isWifi,
                        Ssid = isWifi ? current?.SSID ?? fields[0] : null,
                        EncryptionType = isWifi && current != null ? current.EncryptionType : WifiEncryptionType.None
                    });
                }
            }
            Logger?.LogInfo(LogLevel.Trace, () => $"GetConnectedProfiles: {string.Join(", ", profiles.Select(p => $"{p.ProfileName} wifi:{p.IsWifi} ssid:{p.Ssid}"))}");
            return profiles;
        }

        /// <summary>
        /// The networks in range, one entry for each access point; connectedSsid and the network
        /// the adapter is on are marked current. Empty when the computer has no Wi-Fi adapter.
        /// </summary>
        public async Task<List<IWifiNetworkInfo>> GetAvailableNetworksAsync(string connectedSsid, bool rescan)
        {
            var output = await RunAsync("-t", "-f", "ACTIVE,SSID,SECURITY,FREQ,BSSID", "device", "wifi", "list", "--rescan", rescan ? "yes" : "no");
            var networks = ParseNetworks(output, connectedSsid).Cast<IWifiNetworkInfo>().ToList();
            Logger?.LogInfo(LogLevel.Trace, () => $"GetAvailableNetworksAsync: {networks.Count} networks");
            return networks;
        }

        public async Task<WifiConnectResult> ConnectAsync(string ssid, string securityKey)
        {
            if (string.IsNullOrEmpty(ssid))
            {
                return WifiConnectResult.ErrorNetworkNotFound;
            }
            var args = new List<string> { "device", "wifi", "connect", ssid };
            if (!string.IsNullOrEmpty(securityKey))
            {
                args.Add("password");
                args.Add(securityKey);
            }
            var result = await RunForResultAsync(args.ToArray());
            Logger?.LogInfo(LogLevel.Info, () => $"ConnectAsync {ssid}: {result}");
            return result;
        }

        /// <summary>
        /// Joins the network, with the security key when useSecurityKey is set, else as an open
        /// network or through the profile the system keeps for it.
        /// </summary>
        public Task<WifiConnectResult> ConnectAsync(IWifiNetworkInfo network, bool useSecurityKey = false, string securityKey = null)
        {
            return ConnectAsync(network?.SSID, useSecurityKey ? securityKey : null);
        }

        /// <summary>
        /// Leaves the printer's network, dropping the profile of a set-up network, and joins ssid
        /// again. ErrorNetworkNotFound when there is no network to go back to.
        /// </summary>
        public async Task<WifiConnectResult> DisconnectAsync(string printerSsid, string ssid, string securityKey)
        {
            if (HPSystemUtilities_Base.IsBeaconNetwork(printerSsid))
            {
                await RunAsync("connection", "delete", "id", printerSsid);
            }
            return await ConnectAsync(ssid, securityKey);
        }

        /// <summary>
        /// The network the adapter is on, or null; encryptionType is told its encryption.
        /// </summary>
        public string GetWifiConnectedSSID(Action<WifiEncryptionType> encryptionType)
        {
            var current = ParseNetworks(Task.Run(() => RunAsync("-t", "-f", "ACTIVE,SSID,SECURITY,FREQ,BSSID", "device", "wifi", "list", "--rescan", "no")).Result, null)
                .FirstOrDefault(n => n.IsCurrentWifiNetwork);
            if (current != null)
            {
                encryptionType?.Invoke(current.EncryptionType);
            }
            return current?.SSID;
        }

        #region Private Methods

        private static List<WifiNetworkInfo> ParseNetworks(string output, string connectedSsid)
        {
            var networks = new List<WifiNetworkInfo>();
            foreach (var fields in Lines(output).Where(f => f.Length >= 4 && f[1].Length > 0))
            {
                int.TryParse(fields[3].Split(' ')[0], out int mhz);
                networks.Add(new WifiNetworkInfo
                {
                    SSID = fields[1],
                    EncryptionType = ToEncryptionType(fields[2]),
                    Is5GhzSupported = mhz >= 5000,
                    IsCurrentWifiNetwork = fields[0] == "yes" || fields[1] == connectedSsid,
                    BSSID = fields.Length > 4 ? fields[4] : null
                });
            }
            return networks;
        }

        /// <summary>
        /// nmcli's security of a network: open, WEP, WPA with a passphrase (TKIP for WPA1, AES
        /// else), or an 802.1X enterprise network of the WPA generation it names.
        /// </summary>
        private static WifiEncryptionType ToEncryptionType(string security)
        {
            var parts = security.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool wpa1 = parts.Contains("WPA1"), wpa2 = parts.Contains("WPA2"), wpa3 = parts.Contains("WPA3");
            if (parts.Contains("802.1X"))
            {
                return wpa3 ? (wpa2 ? WifiEncryptionType.Wpa3Mixed : WifiEncryptionType.Wpa3)
                    : wpa2 ? (wpa1 ? WifiEncryptionType.Wpa2Mixed : WifiEncryptionType.Wpa2)
                    : WifiEncryptionType.Wpa;
            }
            if (wpa2 || wpa3)
            {
                return WifiEncryptionType.AesCrypt;
            }
            return wpa1 ? WifiEncryptionType.WepTkip : parts.Contains("WEP") ? WifiEncryptionType.Wep : WifiEncryptionType.Open;
        }

        /// <summary>
        /// The lines of nmcli's terse output split into their fields, where "\:" stands for a
        /// colon inside a field and "\\" for a backslash.
        /// </summary>
        private static IEnumerable<string[]> Lines(string output)
        {
            foreach (var line in (output ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = new List<string>();
                var field = new StringBuilder();
                for (int i = 0; i < line.Length; i++)
                {
                    if (line[i] == '\\' && i + 1 < line.Length)
                    {
                        field.Append(line[++i]);
                    }
                    else if (line[i] == ':')
                    {
                        fields.Add(field.ToString());
                        field.Clear();
                    }
                    else
                    {
                        field.Append(line[i]);
                    }
                }
                fields.Add(field.ToString().TrimEnd('\r'));
                yield return fields.ToArray();
            }
        }

        private async Task<WifiConnectResult> RunForResultAsync(params string[] args)
        {
            var (exitCode, _, error) = await StartAsync(args);
            if (exitCode == 0)
            {
                return WifiConnectResult.Success;
            }
            if (exitCode == null || error.Contains("No network with SSID") || error.Contains("No Wi-Fi device"))
            {
                return WifiConnectResult.ErrorNetworkNotFound;
            }
            if (error.Contains("Secrets were required"))
            {
                return WifiConnectResult.IncorrectPassword;
            }
            return error.Contains("property is invalid") ? WifiConnectResult.Failed_InvalidCredential : WifiConnectResult.NotStarted;
        }

        /// <summary>
        /// nmcli's output, or null when nmcli is not there or fails.
        /// </summary>
        private async Task<string> RunAsync(params string[] args)
        {
            var (exitCode, output, _) = await StartAsync(args);
            return exitCode == 0 ? output : null;
        }

        private async Task<(int? exitCode, string output, string error)> StartAsync(string[] args)
        {
            var startInfo = new ProcessStartInfo(Nmcli)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.Environment["LC_ALL"] = "C";
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    var error = process.StandardError.ReadToEndAsync();
                    var exited = process.WaitForExitAsync();
                    if (await Task.WhenAny(exited, Task.Delay(CommandTimeoutMs)) != exited)
                    {
                        process.Kill();
                        Logger?.LogError($"nmcli {string.Join(" ", args.Take(3))} timed out");
                        return (null, null, string.Empty);
                    }
                    string errorText = await error;
                    if (process.ExitCode != 0)
                    {
                        Logger?.LogInfo(LogLevel.Info, () => $"nmcli {string.Join(" ", args.Take(3))}: {errorText.Trim()}");
                    }
                    return (process.ExitCode, await output, errorText);
                }
            }
            catch (Win32Exception)
            {
                return (null, null, string.Empty);
            }
        }

        #endregion
    }
}
