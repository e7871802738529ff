/*
 * Lets the user pick a Wi-Fi network and enter its password within a cloud-invoked flow, then
 * hands that choice back to the shared CifHelper. FirstTimeInit must run first: it stores the CIF
 * args, the logger and two string resource sources, creates the network collection and loads the
 * label texts. Initialize and RetryHandler both reload networks through GetWifiNetworkList, which
 * preselects the entry whose SSID equals the printer SSID kept in CifHelper. The handlers only
 * flip bound flags or update the label. ContinueButtonHandler either stores the selection and
 * password and navigates on, or records a telemetry failure and goes home.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.CloudInvokedFlow.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using HPResourceInstance.Abstractions;


namespace IXVEVO.ExtensionsVm.CloudInvokedFlow
{
    public class CifChangeComputerNetworkViewModel : BindableBase
    {
        private CIFExtCommandEventArgs _cifArgs;
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Second string source, used for the placeholder, searching and no-network texts, while
        /// _resourceInstance supplies the header and labels.
        /// </summary>
        private IResourceInstance _ooberesourceInstance;
        private IShellTitleBar _shellTitleBar;
        private IAppSettings _appSettings;
        private ILogHelper _logger;
        private ObservableCollection<IWifiNetworkInfo> _wirelessNetworksSource;
        private IWifiNetworkInfo _selectedWifiNetwork;
        private bool _changeNetworkNeeded;
        private string _wifiNetworkLabel;
        private bool _noWirelessNetworkFound;
        private string _clientNetworkSecurityKey;
        private string _noWirelessNetworkFoundSubHeader;
        private string _searchingForNetworkHeader;
        private string _passwordPlaceholderText;
        private bool _retryInProgress;
        private bool _displaySecurityError;
        private bool _displayNetworkNameError;
        private bool _waitingForData;

        /// <summary>
        /// Find a Computer to Connect to Your Printer
        /// </summary>
        public string ComputerConnectHeader { get; set; }
        /// <summary>
        /// Printer's Wi-Fi Network Name Label Format
        /// </summary>
        public string WifiNetworkLabelFormat { get; set; }
        /// <summary>
        /// Printer's Wi-Fi Network Name. Eg:IXVEVO Spectre Printer-9999
        /// </summary>
        public string WifiNetworkLabel
        {
            get { return _wifiNetworkLabel; }
            set { SetProperty(ref _wifiNetworkLabel, value); }
        }

        /// <summary>
        /// When no wireless network was found
        /// </summary>
        public bool NoWirelessNetworkFound
        {
            get { return _noWirelessNetworkFound; }
            set { SetProperty(ref _noWirelessNetworkFound, value); }
        }

        /// <summary>
        /// Wi-Fi Password
        /// </summary>
        public string PasswordLabel { get; set; }

        /// <summary>
        /// User entered Network Password
        /// </summary>
        public string ClientNetworkSecurityKey
        {
            get { return _clientNetworkSecurityKey; }
            set { SetProperty(ref _clientNetworkSecurityKey, value); }
        }
        /// <summary>
        /// Describing that The computer that you are trying to connect to the printer cannot locate the printer
        /// </summary>
        public string NoWirelessNetworkFoundSubHeader
        {
            get { return _noWirelessNetworkFoundSubHeader; }
            set { SetProperty(ref _noWirelessNetworkFoundSubHeader, value); }
        }
        /// <summary>
        /// Searching for wireless networks
        /// </summary>
        public string SearchingForNetworkHeader
        {
            get { return _searchingForNetworkHeader; }
            set { SetProperty(ref _searchingForNetworkHeader, value); }
        }
        /// <summary>
        /// Enter your computer's Wi-Fi password
        /// </summary>
        public string PasswordPlaceholderText
        {
            get { return _passwordPlaceholderText; }
            set { SetProperty(ref _passwordPlaceholderText, value); }
        }

        public bool DisplaySecurityError
        {
            get { return _displaySecurityError; }
            set { SetProperty(ref _displaySecurityError, value); }
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        /// <summary>
        /// All wireless networks found 
        /// </summary>
        public ObservableCollection<IWifiNetworkInfo> WirelessNetworksSource
        {
            get { return _wirelessNetworksSource; }
            set { SetProperty(ref _wirelessNetworksSource, value); }
        }
        /// <summary>
        /// Computer's selected Wi-Fi network name
        /// </summary>
        public IWifiNetworkInfo SelectedWifiNetwork
        {
            get { return _selectedWifiNetwork; }
            set { SetProperty(ref _selectedWifiNetwork, value); }
        }
        /// <summary>
        /// Client Network Selection
        /// </summary>
        public bool ChangeNetworkNeeded
        {
            get { return _changeNetworkNeeded; }
            set { SetProperty(ref _changeNetworkNeeded, value); }
        }

        public bool RetryInProgress
        {
            get { return _retryInProgress; }
            set { SetProperty(ref _retryInProgress, value); }
        }

        public bool DisplayNetworkNameError
        {
            get { return _displayNetworkNameError; }
            set { SetProperty(ref _displayNetworkNameError, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CifChangeComputerNetworkViewModel() : base(PageId.CifChangeComputerNetwork, PageId.None) { }

        /// <summary>
        /// Must be called before Initialize, which dereferences _cifArgs and
        /// WifiNetworkLabelFormat, both of which are only assigned here.
        /// </summary>
        public void FirstTimeInit(CIFExtCommandEventArgs cifArgs, IResourceInstance resourceInstance,
            IResourceInstance ooberesourceInstance, ILogHelper logger)
        {
            _resourceInstance = resourceInstance;
            _cifArgs = cifArgs;
            _logger = logger;
            _ooberesourceInstance = ooberesourceInstance;
            WirelessNetworksSource = new ObservableCollection<IWifiNetworkInfo>();
            // These three are plain auto-properties with no SetProperty call, so setting them
            // raises no change notification, unlike the other texts below.
            ComputerConnectHeader = _resourceInstance.GetString("CifComputerConnectHeader/Text");
            WifiNetworkLabelFormat = _resourceInstance.GetString("CifComputerConnectWifiName/Text");
            PasswordLabel = _resourceInstance.GetString("CifConnectWifiPassword/Text");
            PasswordPlaceholderText = _ooberesourceInstance.GetString("NetworkNamePlaceholder/Text");
            SearchingForNetworkHeader = _ooberesourceInstance.GetString("SearchingForWirelessNetworks/Text");
            NoWirelessNetworkFoundSubHeader = _ooberesourceInstance.GetString("NoWirelessNetworkFound/Text");
        }

        public async Task Initialize(IShellTitleBar shellTitleBar, IAppSettings appSettings)
        {
            _logger?.LogEnter();
            _shellTitleBar = shellTitleBar;
            _appSettings = appSettings;
            // Marks the load as in progress until the end of the method; there is no try/finally,
            // so an exception from the network load leaves it true.
            WaitingForData = true;
            // Only the literal "{0}" token is replaced, not a string.Format call; "Network: {0}"
            // with printer SSID "P-9999" becomes "Network: P-9999".
            WifiNetworkLabel = WifiNetworkLabelFormat.Replace("{0}", _cifArgs.CifHelper.CifSsidDetials.PrinterSsid);
            // Shows the password error when CifHelper reports a wrong password;
            // PasswordKeyUpHandler clears it once the user types.
            DisplaySecurityError = _cifArgs.CifHelper.ComputerConnectWifiIncorrectPassword;
            await GetWifiNetworkList();
            // Treated as "not found" when the list is empty or no entry matched the printer SSID;
            // e.g. three networks with none matching still sets NoWirelessNetworkFound to true.
            if (WirelessNetworksSource.Count <= 0 || SelectedWifiNetwork == null)
            {
                NoWirelessNetworkFound = true;
            }
            else
            {
                NoWirelessNetworkFound = false;
            }

            WaitingForData = false;
            _logger?.LogExit();
        }

        public async Task RetryHandler()
        {
            _logger?.LogEnter();

            RetryInProgress = true;
            await GetWifiNetworkList();
            // Unlike Initialize, a non-empty list with no matching SSID is not reported as "not
            // found"; it opens network selection through ChangeNetworkNeeded instead.
            if (WirelessNetworksSource.Count <= 0)
            {
                _logger?.LogInfo(LogLevel.Verbose, "No network found");
                NoWirelessNetworkFound = true;
            }
            else
            {
                _logger?.LogInfo(LogLevel.Verbose, "Network found");
                if (SelectedWifiNetwork == null)
                {
                    ChangeNetworkNeeded = true;
                }

                NoWirelessNetworkFound = false;
            }
            RetryInProgress = false;
            _logger?.LogExit();
        }

        /// <summary>
        /// Task.Delay(0) completes at once; it only gives the async method something to await.
        /// </summary>
        public async Task GoHome()
        {
            _cifArgs.CifHelper.GoHome();
            await Task.Delay(0);
        }

        /// <summary>
        /// Passes null to GetWifiNetworks. An empty result leaves the previous list and selection
        /// untouched, because clearing happens only when networks come back. Callers therefore
        /// check the collection afterwards rather than the scan result.
        /// </summary>
        private async Task GetWifiNetworkList()
        {
            _logger?.LogEnter();

            List<IWifiNetworkInfo> networks = await _cifArgs.CifHelper.GetWifiNetworks(null);
            if (networks.Count > 0)
            {
                WirelessNetworksSource.Clear();
                // The selection is reset before refilling so that, if no new entry matches the
                // printer SSID, no network from the old list stays selected.
                SelectedWifiNetwork = null;
            }
            // Get all wireless networks 
            foreach (var network in networks)
            {
                WirelessNetworksSource.Add(network);
                // Compared with ==, so the match is ordinal and case-sensitive; if several entries
                // share the SSID, the last one added ends up selected.
                if (_cifArgs.CifHelper.CifSsidDetials.PrinterSsid == network.SSID)
                {
                    // Set default selected index
                    _logger?.LogInfo(LogLevel.Verbose, () => "set selected combo item" + network.SSID);
                    SelectedWifiNetwork = network;
                }
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// Closes the selection mode and shows the chosen SSID in the label; the label uses the
        /// passed string, not SelectedWifiNetwork, so the two can differ if the caller passes
        /// something else.
        /// </summary>
        public void ComboBoxSeclectionChangeHandler(string newssid)
        {
            _logger?.LogEnter();

            ChangeNetworkNeeded = false;
            WifiNetworkLabel = WifiNetworkLabelFormat.Replace("{0}", newssid);
            _logger?.LogExit();
        }

        /// <summary>
        /// Reopens network selection; ComboBoxSeclectionChangeHandler closes it again.
        /// </summary>
        public void ChangeNetworkHandler()
        {
            ChangeNetworkNeeded = true;
        }

        public void PasswordKeyUpHandler()
        {
            DisplaySecurityError = false;
        }



        /// <summary>
        /// Continues only when the selected network has a non-empty SSID. A null selection or an
        /// empty SSID takes the failure path.
        /// </summary>
        public async Task ContinueButtonHandler()
        {
            _logger?.LogEnter();

            if (!string.IsNullOrEmpty(SelectedWifiNetwork?.SSID))
            {
                _logger?.LogInfo(LogLevel.Verbose, "Going to CifComputerConnection page, need to change printer ssid");
                // Set the new network information for verification
                _cifArgs.CifHelper.ComputerConnectWifiInfo = SelectedWifiNetwork;
                // The password entry is keyed by SSID, so the next page can look it up from
                // ComputerConnectWifiInfo; the key is stored even if empty or null.
                _cifArgs.CifHelper.WifiPasswordList[SelectedWifiNetwork.SSID] = ClientNetworkSecurityKey;
                // Navigate to client network connection page
                _shellTitleBar.NavigateTo(PageId.CifComputerConnection, _cifArgs);
            }
            else
            {
                // Telemetry is filled in before GoHome, so the failure reason is set by the time
                // the flow returns to the home page.
                _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                _cifArgs.CifHelper.SsidTelemetryData.failureContext = "No wifi Selected";
                _logger?.LogInfo(LogLevel.Verbose, "Going to main page");
                _cifArgs.CifHelper.GoHome();
            }

            _logger?.LogExit();
        }
    }
}
