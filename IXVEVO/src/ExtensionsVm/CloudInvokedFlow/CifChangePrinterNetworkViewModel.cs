/*
 * View model for a page where the user picks the Wi-Fi network the printer should join and enters
 * that network's password. FirstTimeInit must run first: it stores the flow arguments, both string
 * sources and the logger, creates the network collection and loads the fixed strings. Initialize
 * and RetryHandler then fill the list through GetWifiNetworkList, preselecting the entry whose
 * SSID equals the computer's SSID. ContinueButtonHandler checks the password through
 * VerifyWifiPassword, which briefly connects this computer to the chosen network and then back to
 * the previous one. On success it writes the network and password into the shared CifHelper and
 * moves to the CifChangeComputerNetwork page.
 */
using IXVEVO.CloudInvokedFlow.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using HPResourceInstance.Abstractions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.CloudInvokedFlow
{
    /// <summary>
    /// PrintWizard CloudInvoked level change printer network control logic
    /// </summary>
    public class CifChangePrinterNetworkViewModel : BindableBase
    {
        /// <summary>
        /// Carries the CifHelper that holds the state shared across the flow's pages; most methods
        /// dereference it without a null check, so FirstTimeInit must run before them.
        /// </summary>
        private CIFExtCommandEventArgs _cifArgs;
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Second string source, used for the placeholder, searching and no-network texts.
        /// </summary>
        private IResourceInstance _ooberesourceInstance;
        private IShellTitleBar _shellTitleBar;
        private IAppSettings _appSettings;
        private ILogHelper _logger;
        /// <summary>
        /// Bound list of scanned networks; the instance is created once in FirstTimeInit and
        /// afterwards only cleared and refilled.
        /// </summary>
        private ObservableCollection<IWifiNetworkInfo> _wirelessNetworksSource;
        private IWifiNetworkInfo _selectedWifiNetwork;
        private bool _changeNetworkNeeded;
        private string _wifiNetworkLabel;
        private bool _noWirelessNetworkFound;
        /// <summary>
        /// Password typed by the user; on a verified connect it is stored under the network's SSID
        /// in the helper's WifiPasswordList.
        /// </summary>
        private string _clientNetworkSecurityKey;
        private string _noWirelessNetworkFoundSubHeader;
        private string _searchingForNetworkHeader;
        private string _passwordPlaceholderText;
        private bool _retryInProgress;
        private bool _displaySecurityError;
        private bool _displayNetworkNameError;
        private bool _waitingForData;

        /// <summary>
        /// Computer needs to connect to wifi Header
        /// </summary>
        public string ComputerConnectHeader { get; set; }

        /// <summary>
        /// Wifi network name format
        /// </summary>
        public string WifiNetworkLabelFormat { get; set; }

        /// <summary>
        /// Wifi network name
        /// </summary>
        public string WifiNetworkLabel
        {
            get { return _wifiNetworkLabel; }
            set { this.SetProperty(ref this._wifiNetworkLabel, value); }
        }

        /// <summary>
        /// no wireless network found
        /// </summary>
        public bool NoWirelessNetworkFound
        {
            get { return _noWirelessNetworkFound; }
            set { this.SetProperty(ref _noWirelessNetworkFound, value); }
        }

        /// <summary>
        /// Password label string
        /// </summary>
        public string PasswordLabel { get; set; }

        /// <summary>
        /// Client network network security key for entering password
        /// </summary>
        public string ClientNetworkSecurityKey
        {
            get { return _clientNetworkSecurityKey; }
            set { this.SetProperty(ref this._clientNetworkSecurityKey, value); }
        }

        /// <summary>
        /// no wireless network found sub header
        /// </summary>
        public string NoWirelessNetworkFoundSubHeader
        {
            get { return _noWirelessNetworkFoundSubHeader; }
            set { this.SetProperty(ref this._noWirelessNetworkFoundSubHeader, value); }
        }

        /// <summary>
        /// heading for Searching for wifi network
        /// </summary>
        public string SearchingForNetworkHeader
        {
            get { return _searchingForNetworkHeader; }
            set { this.SetProperty(ref this._searchingForNetworkHeader, value); }
        }

        /// <summary>
        /// place holder text for wifi password box
        /// </summary>
        public string PasswordPlaceholderText
        {
            get { return _passwordPlaceholderText; }
            set { this.SetProperty(ref this._passwordPlaceholderText, value); }
        }

        /// <summary>
        /// Security error
        /// </summary>
        public bool DisplaySecurityError
        {
            get { return _displaySecurityError; }
            set { this.SetProperty(ref this._displaySecurityError, value); }
        }

        /// <summary>
        /// waiting for panel
        /// </summary>
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { this.SetProperty(ref this._waitingForData, value); }
        }

        /// <summary>
        /// Avialbe wifi network sources
        /// </summary>
        public ObservableCollection<IWifiNetworkInfo> WirelessNetworksSource
        {
            get { return _wirelessNetworksSource; }
            set { this.SetProperty(ref _wirelessNetworksSource, value); }
        }

        /// <summary>
        /// Selected wifi network
        /// </summary>
        public IWifiNetworkInfo SelectedWifiNetwork
        {
            get { return _selectedWifiNetwork; }
            set { this.SetProperty(ref _selectedWifiNetwork, value); }
        }

        /// <summary>
        /// Change Network needed
        /// </summary>
        public bool ChangeNetworkNeeded
        {
            get { return _changeNetworkNeeded; }
            set { this.SetProperty(ref _changeNetworkNeeded, value); }
        }

        /// <summary>
        /// Wait for retry result
        /// </summary>
        public bool RetryInProgress
        {
            get { return _retryInProgress; }
            set { this.SetProperty(ref _retryInProgress, value); }
        }

        /// <summary>
        /// display empty networkname error
        /// </summary>
        public bool DisplayNetworkNameError
        {
            get { return _displayNetworkNameError; }
            set { this.SetProperty(ref _displayNetworkNameError, value); }
        }

        /// <summary>
        /// Constructor for a new instance of the <see cref="CifChangePrinterNetworkViewModel"/> class.
        /// </summary>
        public CifChangePrinterNetworkViewModel() : base(PageId.CifChangePrinterNetwork, PageId.None)
        {
        }

        /// <summary>
        /// Setting up value provided something here that need to be done before till the page is shown
        /// </summary>
        /// <param name="cifArgs">CloudInvokedFlow private args</param>
        /// <param name="resourceInstance">ResourceInstance</param>
        /// <param name="ooberesourceInstance">OOBE Resourceinstace</param>
        /// <param name="logger">LogHelper</param>
        public void FirstTimeInit(CIFExtCommandEventArgs cifArgs, IResourceInstance resourceInstance, IResourceInstance ooberesourceInstance, ILogHelper logger)
        {
            _resourceInstance = resourceInstance;
            _cifArgs = cifArgs;
            _logger = logger;
            _ooberesourceInstance = ooberesourceInstance;
            // The collection must exist here because GetWifiNetworkList calls Clear and Add on it
            // rather than assigning a new one.
            this.WirelessNetworksSource = new ObservableCollection<IWifiNetworkInfo>();
            this.WirelessNetworksSource = new ObservableCollection<IWifiNetworkInfo>();
            // The header and label texts come from the first string source; the three strings
            // after these come from the OOBE source.
            this.ComputerConnectHeader = _resourceInstance.GetString("CifPrinterConnectToWifi/Text");
            this.WifiNetworkLabelFormat = _resourceInstance.GetString("CifComputerConnectWifiName/Text");
            this.PasswordLabel = _resourceInstance.GetString("CifConnectWifiPassword/Text");
            this.PasswordPlaceholderText = _ooberesourceInstance.GetString("NetworkNamePlaceholder/Text");
            this.SearchingForNetworkHeader = _ooberesourceInstance.GetString("SearchingForWirelessNetworks/Text");
            this.NoWirelessNetworkFoundSubHeader = _ooberesourceInstance.GetString("NoWirelessNetworkFound/Text");
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="shellTitleBar">Shell Title Bar<see cref="IShellTitleBar"/></param>
        /// <param name="appSettings">App Settings<see cref="IAppSettings"/></param>
        public async Task Initialize(IShellTitleBar shellTitleBar, IAppSettings appSettings)
        {
            _logger?.LogEnter();
            _shellTitleBar = shellTitleBar;
            _appSettings = appSettings;
            // The label is built by literal replacement of "{0}", not string.Format, so other
            // braces in the text stay untouched; a format of "Network: {0}" with computer SSID
            // "Home" yields "Network: Home".
            WifiNetworkLabel = WifiNetworkLabelFormat.Replace("{0}", _cifArgs.CifHelper.CifSsidDetials.ComputerSsid);
            // Restores the error flag kept in the helper, so a wrong password recorded by an
            // earlier ContinueButtonHandler call is shown again when the page is re-entered.
            DisplaySecurityError = _cifArgs.CifHelper.PrinterConnectWifiIncorrectPassword;
            await GetWifiNetworkList();
            // The no-network state is also shown when networks were found but none matched the
            // computer's SSID, because SelectedWifiNetwork then stays null; the label keeps the
            // format text with an empty name.
            if (WirelessNetworksSource.Count <= 0 || SelectedWifiNetwork == null)
            {
                WifiNetworkLabel = WifiNetworkLabelFormat.Replace("{0}", string.Empty);
                NoWirelessNetworkFound = true;
            }
            _logger?.LogExit();
        }
        
        /// <summary>
        /// Retry Handler triggered when pressed Retry
        /// </summary>
        public async Task RetryHandler()
        {
            _logger?.LogEnter();
            // Set for the duration of the rescan and cleared after it, so the view can show
            // progress; it is not reset if the scan throws.
            RetryInProgress = true;
            await GetWifiNetworkList();
            if (WirelessNetworksSource.Count <= 0)
            {
                NoWirelessNetworkFound = true;
            }
            else
            {
                _logger?.LogInfo("Got some networks");
                // Networks exist but the computer's SSID was not among them, so the selection list
                // is opened for the user to choose one.
                if (SelectedWifiNetwork == null)
                {
                    ChangeNetworkNeeded = true;
                }
                // Unlike Initialize, a non-empty list clears the no-network state even when
                // nothing is preselected.
                NoWirelessNetworkFound = false;
            }
            RetryInProgress = false;
            _logger?.LogExit();
        }

        /// <summary>
        /// when go back button is clicked 
        /// </summary>
        /// <returns>async operation</returns>
        public async Task GoHome()
        {
            // Contains no await, so the returned task is already complete when the helper call
            // returns.
            _cifArgs.CifHelper.GoHome();
        }

        /// <summary>
        /// Get the wifi networks
        /// </summary>
        private async Task GetWifiNetworkList()
        {
            _logger?.LogEnter();
            // Clearing and resetting the selection first means a rescan never keeps entries or a
            // selection from the previous scan.
            WirelessNetworksSource.Clear();
            SelectedWifiNetwork = null;
            // The awaited result is copied into a new list before the loop, and null is passed as
            // the helper's argument.
            var wifiNetworks = new List<IWifiNetworkInfo>(await _cifArgs.CifHelper.GetWifiNetworks(null));
            foreach (var network in wifiNetworks)
            {
                WirelessNetworksSource.Add(network);
                // SSIDs are compared with ordinal, case-sensitive string equality; if several
                // scanned entries share the computer's SSID, the last one becomes the selection.
                if (_cifArgs.CifHelper.CifSsidDetials.ComputerSsid == network.SSID)
                {
                    _logger?.LogInfo(() => "computer ssid: " + network.SSID);
                    SelectedWifiNetwork = network;
                }
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Selected network changed in the network list
        /// </summary>
        public void ComboBoxSeclectionChangeHandler(string newssid)
        {
            // Choosing an entry closes the selection list and shows the new name in the label,
            // using the same "{0}" replacement as Initialize.
            ChangeNetworkNeeded = false;
            WifiNetworkLabel = WifiNetworkLabelFormat.Replace("{0}", newssid);
        }

        /// <summary>
        /// Shows the network selection
        /// </summary>
        public void ChangeNetworkHandler()
        {
            _logger?.LogEnter();
            ChangeNetworkNeeded = true;
            _logger?.LogExit();
        }

        /// <summary>
        /// PasswordKeyUpHandler
        /// </summary>
        public void PasswordKeyUpHandler()
        {
            // Any key press in the password box hides the wrong-password message until the next
            // failed verification.
            DisplaySecurityError = false;
        }

        /// <summary>
        /// Continue button handler for network verification and transition to printer network
        /// </summary>
        public async Task ContinueButtonHandler()
        {
            _logger?.LogEnter();
            // A missing selection or an empty SSID skips verification and only opens the network
            // list.
            if (!string.IsNullOrEmpty(SelectedWifiNetwork?.SSID))
            {
                // Marks the verification as running; it is set back to false after each of the
                // three outcomes below, but not if the verification throws.
                WaitingForData = true;
                WifiConnectResult result = await VerifyWifiPassword(SelectedWifiNetwork, ClientNetworkSecurityKey);
                if (result == WifiConnectResult.Success)
                {
                    _logger?.LogInfo("Verified Password");
                    _cifArgs.CifHelper.PrinterConnectWifiIncorrectPassword = false;
                    _cifArgs.CifHelper.PrinterConnectWifiInfo = SelectedWifiNetwork;
                    // The indexer adds the entry or overwrites the password already stored for
                    // that SSID.
                    _cifArgs.CifHelper.WifiPasswordList[SelectedWifiNetwork.SSID] = ClientNetworkSecurityKey;
                    // The same arguments object is passed on, so the next page sees the values
                    // just written to the helper.
                    _shellTitleBar.NavigateTo(PageId.CifChangeComputerNetwork, _cifArgs);
                }
                else if (result == WifiConnectResult.IncorrectPassword)
                {
                    _logger?.LogInfo("Invalid Password");
                    // Stored in the helper as well as shown here, so Initialize can show the error
                    // again if the page is reloaded.
                    _cifArgs.CifHelper.PrinterConnectWifiIncorrectPassword = true;
                    DisplaySecurityError = true;
                }
                else
                {
                    _logger?.LogInfo(() => $"Verify Password error: {result}");
                    // Any other result only clears the flag: no error is displayed and the page
                    // does not navigate, so the user can try again.
                    _cifArgs.CifHelper.PrinterConnectWifiIncorrectPassword = false;
                }
                WaitingForData = false;
            }
            else
            {
                _logger?.LogInfo("Empty ssid need to change SSID");
                ChangeNetworkNeeded = true;
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Verify wifi password by trying to connect the selected network thru OS network manager
        /// </summary>
        /// <param name="selectedWifiNetwork">selected wifi network info <see cref="IWifiNetworkInfo"/></param>
        /// <param name="clientNetworkSecurityKey">actual password entered by user</param>
        private async Task<WifiConnectResult> VerifyWifiPassword(IWifiNetworkInfo selectedWifiNetwork, string clientNetworkSecurityKey)
        {
            _logger?.LogEnter();
            var result = WifiConnectResult.NotStarted;
            _logger?.LogInfo("Getting Connected SSID");
            WifiEncryptionType encryptionType;
            // Records the SSID this computer is on before switching, so it can be restored after
            // the test; the callback receives that network's encryption type.
            string currentNetwork = _cifArgs.CifHelper.WifiAdapter.GetWifiConnectedSSID(type => encryptionType = type);
            _logger?.LogInfo(() => "Got Connected SSID:  " + currentNetwork );
            _logger?.LogInfo(() => "Trying to connect SSID:" + selectedWifiNetwork?.SSID );
            // The outcome of this connect attempt to the chosen network, with the typed password,
            // is what the method returns.
            result = await _cifArgs.CifHelper.WifiAdapter.ConnectAsync(selectedWifiNetwork, true, clientNetworkSecurityKey);
            _logger?.LogInfo(() => $"Connect SSID result:{result}" );
            _logger?.LogInfo(() => "reconnecting to connect SSID:" + currentNetwork  );
            // Reconnects to the earlier network whatever the first result was; this second result
            // is only logged and does not change the returned value.
            var reconnect = await _cifArgs.CifHelper.WifiAdapter.ConnectAsync(currentNetwork, null);
            _logger?.LogInfo(() => $"reconnecting to connect result:{reconnect}" );
            _logger?.LogExit();
            return result;
        }
    }
}
