using IXVEVO.CloudInvokedFlow.Abstractions;

using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.CloudInvokedFlow
{
    using ExtensionViewModels.CommonUi;
    using Jarvis.Definitions;
    using Jarvis.DeviceSvcs;
    using Jarvis.Discovery;
    using Jarvis.SysUtils;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Net.Http;
    using IXVEVO.CoreVm;
    using Diagnostics.Abstractions;
    using SetupUtils;
    /// <summary>
    /// Helper for the cloud invoked flows.
    /// </summary>
    public class CloudInvokedFlowHelper : ICloudInvokedFlowHelper
    {
        IHPFileSystem _hpFileSystem;
        IHPDiagnostics _hpDiagnostics;
        IDeveloperSettings _devSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:IXVEVO.CloudInvokedFlow.CloudInvokedFlowHelper"/> class.
        /// </summary>
        /// <param name="hpFileSystem">Hp file system.</param>
        /// <param name="hpDiagnostics">Diagnostics service</param>
        /// <param name="devSettings">Developer settings</param>
        /// <param name="logger">Logger helper</param>
        public CloudInvokedFlowHelper(IHPFileSystem hpFileSystem, IHPDiagnostics hpDiagnostics, IDeveloperSettings devSettings, ILogHelper logger)
        {
            _hpFileSystem = hpFileSystem;
            _hpDiagnostics = hpDiagnostics;
            _devSettings = devSettings;
            WifiPasswordList = new Dictionary<string, string>();
            Logger = logger;
        }

        /// <summary>
        /// Gets or sets the wifi adapter.
        /// </summary>
        /// <value>The wifi adapter.</value>
        public IWifiAdapter WifiAdapter { get; set; }

        /// <summary>
        /// Gets or sets the app storage.
        /// </summary>
        /// <value>The app storage.</value>
        public IAppStorage AppStorage { get; set; }

        /// <summary>
        /// Gets or sets the setup utils.
        /// </summary>
        /// <value>The setup utils.</value>
        public IXVEVO.SetupUtils.SetupUtils SetupUtils { get; set; }


        /// <summary>
        /// Gets or sets the shell title bar.
        /// </summary>
        /// <value>The shell title bar.</value>
        public IShellTitleBar ShellTitleBar { get; set; }

        /// <summary>
        /// Gets or sets the navigation service.
        /// </summary>
        /// <value>The navigation service.</value>
        public INavigationService NavigationService { get; set; }

        /// <summary>
        /// Gets or sets the hp file system.
        /// </summary>
        /// <value>The hp file system.</value>
        public IHPFileSystem HpFileSystem { get; set; }
        /// <summary>
        /// Gets or sets the connection helper.
        /// </summary>
        /// <value>The connection helper.</value>
	    public IConnectionHelper ConnectionHelper { get; set; }
        /// <summary>
        /// Gets or sets the current device.
        /// </summary>
        /// <value>The current device.</value>
        public DeviceDataContract CurrentDevice { get; set; }

        /// <summary>
        /// Gets or sets Logger object
        /// </summary>
        /// <value>Logger object to log messages</value>
        public ILogHelper Logger { get; set; }

        /// <summary>
        /// Gets or sets the current cloud invoked flow id.
        /// </summary>
        /// <value>The current cloud invoked flow id.</value>
        public CloudInvokedFlowIds CurrentCloudInvokedFlowId { get; set; }

        /// <summary>
        /// Gets or sets the SSID details of the flow.
        /// </summary>
        /// <value>The SSID details.</value>
        public CifSsidChangeArgs CifSsidDetials { get; set; }

        /// <summary>
        /// Gets or sets the initial wifi info.
        /// </summary>
        /// <value>The initial wifi info.</value>
        public IWifiNetworkInfo InitialWifiInfo { get; set; }

        /// <summary>
        /// Gets or sets the wifi password list.
        /// </summary>
        /// <value>The wifi password list.</value>
        public Dictionary<string, string> WifiPasswordList { get; set; }

        /// <summary>
        /// Gets or sets the wifi info the computer connects to.
        /// </summary>
        /// <value>The computer connect wifi info.</value>
        public IWifiNetworkInfo ComputerConnectWifiInfo { get; set; }

        /// <summary>
        /// Gets or sets the wifi info the printer connects to.
        /// </summary>
        /// <value>The printer connect wifi info.</value>
        public IWifiNetworkInfo PrinterConnectWifiInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to exit the cif setup.
        /// </summary>
        /// <value><c>true</c> if exit cif setup; otherwise, <c>false</c>.</value>
        public bool ExitCifSetup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the computer wifi password was incorrect.
        /// </summary>
        /// <value><c>true</c> if incorrect password; otherwise, <c>false</c>.</value>
        public bool ComputerConnectWifiIncorrectPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the printer wifi password was incorrect.
        /// </summary>
        /// <value><c>true</c> if incorrect password; otherwise, <c>false</c>.</value>
        public bool PrinterConnectWifiIncorrectPassword { get; set; }

        /// <summary>
        /// Gets or sets the ssid telemetry data.
        /// </summary>
        /// <value>The ssid telemetry data.</value>
        public SsidAnalaticsData SsidTelemetryData { get; set; }

        /// <summary>
        /// Gets or sets the decoded launch parameter.
        /// </summary>
        /// <value>The decoded launch parameter.</value>
        public string DecodedLaunchParam { get; set; }

        /// <summary>
        /// Decodes the cloud invoked parameters string
        /// </summary>
        /// <returns>Decoded deeplink string</returns> 
        /// <param name="launchParam">Launch Parameter string</param>
        /*
         * If the string (before decoding) is not a multiple of 4 chars one or two "=" signs are added on the end of the string 
         * to complete the multiple of 4, before decoding.
         */
        public static string DecodeCloudInvokedParams(string launchParam)
        {
            // A remainder of 1 is not padded, and FromBase64String then throws FormatException. A
            // null launchParam throws NullReferenceException. For example, "YWJj" decodes as is,
            // and "YWI" becomes "YWI=".
            switch (launchParam.Length % 4)
            {
                case 3:
                    launchParam += "=";
                    break;
                case 2:
                    launchParam += "==";
                    break;
            }
            // Only the standard Base64 alphabet is accepted; characters from the URL-safe alphabet
            // throw FormatException.
            var data = Convert.FromBase64String(launchParam);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Goes back
        /// </summary>
        public void GoBack(CIFExtCommandEventArgs extensionEventArgs)
        {
            Logger?.LogInfo(LogLevel.DEBUG, "Go Back");

            ShellTitleBar.GoBack();
        }


        /// <summary>
        /// Goes to the IXVEVO+ main window
        /// </summary>
        public void GoHome()
        {
            Logger?.LogInfo(LogLevel.DEBUG, "Go to Main Page");
            // The analytics report is queued before leaving, and it runs on a background task
            // without being awaited.
            SetCloudHealAnaylaticsResult();
            ShellTitleBar.GoHome();
        }

        /// <summary>
        /// Sets the cloud heal anaylatics result.
        /// </summary>
        private void SetCloudHealAnaylaticsResult()
        {
            if(CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork ||
               CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork)
               {
                  SetSsidAnalatics();
               }
        }

        /// <summary>
        /// Sets the ssid analatics.
        /// </summary>
        private void SetSsidAnalatics()
        {
            Task.Run(() =>
            {
                try
                {
                    var ssidTelemetryData = SsidTelemetryData.ToString();
                    // DecodedLaunchParam is expected to be a JSON object ending in "}". Its last
                    // character is dropped and the telemetry members are appended, for example
                    // {"a":"1"} becomes {"a":"1","userChoice":...}. A null or empty value throws,
                    // and the exception is caught and logged below.
                    var decodedParams = DecodedLaunchParam.Remove(DecodedLaunchParam.Length - 1) + "," + ssidTelemetryData + "}";
                    _hpDiagnostics?.SetCloudSelfHealResult(decodedParams);
                }
                catch (Exception ex)
                {
                    Logger?.LogException("", ex);
                }
            });
        }

        /// <summary>
        /// Gets the wifi networks.
        /// </summary>
        /// <returns>The wifi networks.</returns>
        /// <param name="typeFound">Type found.</param>
        public async Task<List<IWifiNetworkInfo>> GetWifiNetworks(Action<string> typeFound)
        {
            Logger?.LogEnter("");
            var ConnectedSsid = "";

            var connectedNetworks = await WifiAdapter.GetConnectedProfiles();
            if (connectedNetworks.Count > 0)
            {
                Logger?.LogInfo(LogLevel.VERBOSE, () => "GetConnectedProfiles : returned " + connectedNetworks.Count);
                foreach (var network in connectedNetworks)
                {
                    // Only the first connected Wi-Fi profile that is not a beacon network counts.
                    // If none qualifies, the empty string is passed on.
                    if (network.IsWifi && !HPSystemUtilities_Base.IsBeaconNetwork(network.Ssid))
                    {
                        ConnectedSsid = network.Ssid;
                        break;
                    }
                }
            }

            List<IWifiNetworkInfo> availableNetworks = await WifiAdapter.GetAvailableNetworksAsync(ConnectedSsid, true);

            if (availableNetworks != null && availableNetworks.Count > 0)
            {
                StringBuilder bld = new StringBuilder();
                bld.Append("Wifi List: ");
                foreach (IWifiNetworkInfo info in availableNetworks)
                {
                        bld.Append(info?.SSID + " ,"); 
                }

                Logger?.LogInfo(LogLevel.VERBOSE, () => "GetAvailableNetworksAsync : returned " + bld?.ToString());
            }

            Logger?.LogExit(() => $"Wifi: found {availableNetworks?.Count} networks");
            return availableNetworks;
        }

        /// <summary>
        /// Gets the current wifi info.
        /// </summary>
        /// <returns>The current wifi info.</returns>
        public async Task<IWifiNetworkInfo> GetCurrentWifiInfo()
        {
            Logger?.LogEnter("");
            var ConnectedSsid = "";
            var connectedNetworks = await WifiAdapter.GetConnectedProfiles();

            // Unlike GetWifiNetworks, this loop keeps the last qualifying profile rather than the
            // first. A null list is tolerated here, but a null availableNetworks list below would
            // throw.
            if (connectedNetworks?.Count > 0)
            {
                Logger?.LogInfo(LogLevel.VERBOSE, () => "GetConnectedProfiles : returned " + connectedNetworks.Count);
                foreach (var network in connectedNetworks)
                {
                    if (network.IsWifi && !HPSystemUtilities_Base.IsBeaconNetwork(network.Ssid))
                    {
                        ConnectedSsid = network.Ssid;
                    }
                }
            }

            var availableNetworks = await WifiAdapter.GetAvailableNetworksAsync(ConnectedSsid, true);

            foreach (var ssid in availableNetworks)
            {
                if (ssid.SSID == ConnectedSsid)
                {
                    Logger?.LogExit(() => ConnectedSsid ?? "");
                    return ssid;
                }
            }

            Logger?.LogExit("null");
            return null;
        }

        /// <summary>
        /// Saves the initial wifi info.
        /// </summary>
        /// <returns>The initial wifi info.</returns>
        public async Task SaveInitialWifiInfo(bool forceSave = false)
        {
            Logger?.LogEnter("");
            // The first capture is kept unless forceSave is set. A null result leaves
            // InitialWifiInfo null, so the next call tries again.
            if (forceSave || InitialWifiInfo == null)
            {
                InitialWifiInfo = await GetCurrentWifiInfo();
            }
            Logger?.LogExit(() => "Saved inital wifi info" + InitialWifiInfo?.SSID);
        }

        /// <summary>
        /// Finds the printer.
        /// </summary>
        /// <returns>The printer.</returns>
        /// <param name="printerUuid">Printer uuid.</param>
        public async Task< bool> FindPrinter(string printerUuid)
        {
            Logger?.LogEnter("");
            // Without SetupUtils this returns false and never runs discovery. CurrentDevice is set
            // only on a match and is otherwise left unchanged.
            if (this.SetupUtils != null)
            {
                var printerList = await this.SetupUtils.DiscoverPrinters(null, false);
                if (printerList != null)
                {
                    foreach (var device in printerList)
                    {
                        // The match is exact and case-sensitive.
                        if (device.Uuid == printerUuid)
                        {
                            CurrentDevice = device;
                            Logger?.LogExit("true");
                            return true;
                        }
                    }
                }
            }
            Logger?.LogExit("false");
            return false;

        }

        /// <summary>
        /// States of the connection page.
        /// </summary>
        public enum ConnectionPageStates
        {
            /// <summary>
            /// Error states start at 9 and follow the same order as the progress states 1 to 7, so
            /// an error value is the matching step plus 8.
            /// </summary>
            Start = 0,
            ConnectingToPrinter = 1,
            GettingWifiNetworks = 2,
            SettingActiveProfile = 3,
            SettingBleWifiConfig = 4,
            ObtainingIpAddress = 5,
            DoneObtainingIpAddress = 6,
            Disconnecting = 7,
            End = 8,
            ErrorConnectingToPrinter = 9,
            ErrorGettingWifiNetworks = 10,
            ErrorSettingActiveProfile = 11,
            ErrorSettingBleWifiConfig = 12,
            ErrorObtainingIpAddress = 13,
            ErrorDisconnecting = 14,
        }
    }
}
