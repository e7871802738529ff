using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Discovery;
using System.Windows.Input;
using System.Collections.ObjectModel;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.DataCollection;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeSelectWifiPasswordViewModel : CancelPageViewModel
    {
        readonly IDeviceManager _deviceManager;
        IResourceInstance _resourceInstance;
        bool _waitingForData;
        IOobeSetupHelper _oobeSetupHelper;
        ILogHelper _logger;
        OobeExtCommandEventArgs _oobeArgs;
        ObservableCollection<IWifiNetworkInfo> _wirelessNetworksSource = new ObservableCollection<IWifiNetworkInfo>();
        string _blePlaceholderText;
        string _blePasswordPlaceholder;
        IWifiNetworkInfo _selectedWifiNetwork;
        string _clientNetworkSecurityKey;
        string _clientNetworkSsid;
        string _enteredclientNetworkSsid;
        bool _showBackButton;
        bool _wifiNetworkSelected;
        bool _selectWirelessNetwork;
        bool _noWirelessNetworkFound;
        bool _searchingForWifiNetworks;
        bool _displaySecurityError;
        bool _hidePasswordField;
        bool _displayRefreshingOverlay;
        bool _displayNoNetworksError;
        bool _displayRefreshingErrorDialog;

        bool _showChangeNetworkButton;
        bool _enableContinueButton;

        bool _display5GHzError;

        bool _display5GHzText;

        bool _enterWifiSsid;
        bool _displayNetworkNameError;
        bool _displayLearnMore;

        #region Save view model Properties
        bool _saveSelectWirelessNetwork;
        List<IWifiNetworkInfo> _saveWirelessNetworksSource = new List<IWifiNetworkInfo>();
        bool _saveEnterWifiSsid;
        #endregion Save view model properties

        /// <summary>
        /// Creates a new instance of the OobeSelectWifiPasswordViewModel class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="deviceManager">The device manager instance.</param>
        public OobeSelectWifiPasswordViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeSelectWifiPassword)
        {
            // Both dependencies are required, and a null for either one is rejected at
            // construction.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// Gets or sets a flag to show that the page is waiting for data.
        /// </summary> 
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        /// <summary>
        /// Gets or sets a flag to show the button that allows moving to the select wifi network page.
        /// </summary> 
        public bool ShowChangeNetworkButton
        {
            get => _showChangeNetworkButton;
            set => SetProperty(ref _showChangeNetworkButton, value);
        }

        /// <summary>
        /// Gets or sets a flag to enable the button continue button.
        /// </summary> 
        public bool EnableContinueButton
        {
            get => _enableContinueButton;
            set => SetProperty(ref _enableContinueButton, value);
        }

        /// <summary>
        /// Gets or sets a flag to show the back button.
        /// </summary> 
        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        /// <summary>
        /// Gets or sets a flag to show the dialog containing the hardcoded image of the printer and the message "No networks found"
        /// </summary> 
        public bool DisplayNoNetworksError
        {
            get => _displayNoNetworksError;
            set => SetProperty(ref _displayNoNetworksError, value);
        }

        /// <summary>
        /// Gets or sets a flag to show the dialog containing the hardcoded image of the printer and the message "Refreshing..."
        /// </summary> 
        public bool DisplayRefreshingDialog
        {
            get => _displayRefreshingOverlay;
            set => SetProperty(ref _displayRefreshingOverlay, value);
        }

        /// <summary>
        /// Gets or sets a flag to show the Error dialog.
        /// </summary> 
        public bool DisplayRefreshingErrorDialog
        {
            get => _displayRefreshingErrorDialog;
            set => SetProperty(ref _displayRefreshingErrorDialog, value);
        }

        /// <summary>
        /// Invoked by the button in the dialog to move back to the Oobe Setup Choice page.
        /// </summary>
        public void BackHandler()
        {
            DisplayNoNetworksError = false;
            // The helper is put back into the arguments before navigation so the next page
            // receives the current helper.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
        }

        /// <summary>
        /// Invoked by the button in the dialog to refresh the wifi network list.
        /// </summary>
        public async void TryAgainHandler()
        {
            DisplayNoNetworksError = false;
            await PopulateWifiNetworksFromPrinter(false);
        }

        /// <summary>
        /// Property to get the Client Network Ssid.
        /// </summary>
        public string ClientNetworkSsid
        {
            get
            {
                // The getter recomputes the backing field on every read, so a value given to the
                // setter is replaced the next time the property is read.
                _clientNetworkSsid = _oobeSetupHelper.IsEthernetOnly ? _oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID : _oobeSetupHelper.ConnectedSsid;
                return _clientNetworkSsid;
            }
            set => SetProperty(ref _clientNetworkSsid, value);
        }

        /// <summary>
        /// Property to get the Ssid that the user entered when the printer does not broadcast the SSID in beaconing.
        /// </summary>
        public string EnteredClientNetworkSsid { get => _enteredclientNetworkSsid;
            set => SetProperty(ref _enteredclientNetworkSsid, value);
        }

        /// <summary>
        /// Property to get the wireless password.
        /// </summary>
        public string ClientNetworkSecurityKey { get => _clientNetworkSecurityKey; set => SetProperty(ref _clientNetworkSecurityKey, value); }

        /// <summary>
        /// Property to create the flag to display the Red Outline around the Network Name when you are on the Manual
        /// SSID Entry portion of the SelectWirelessPassword page.
        /// </summary>
        public bool DisplayNetworkNameError { get => _displayNetworkNameError; set => SetProperty(ref _displayNetworkNameError, value); }
        public bool DisplayLearnMore { get => _displayLearnMore; set => SetProperty(ref _displayLearnMore, value); }

        /// <summary>
        /// Property to get and set the placeholder text for ble adapter icon
        /// </summary>
        public string BleAdapterPlaceholderText
        {
            get
            {
                // Loaded lazily on first read. This requires FirstTimeInit to have set
                // _resourceInstance, and a null or empty value causes another lookup on the next
                // read.
                if (string.IsNullOrEmpty(_blePlaceholderText))
                {
                    _blePlaceholderText = _resourceInstance.GetString("BleAdapterPlaceholder/Text");
                }
                return _blePlaceholderText;
            }
            set => SetProperty(ref _blePlaceholderText, value);
        }

        /// <summary>
        /// Property to get and set the placeholder text for the network name.
        /// </summary>
        public string BlePasswordPlaceholderText
        {
            get
            {
                if (string.IsNullOrEmpty(_blePasswordPlaceholder))
                {
                    _blePasswordPlaceholder = _resourceInstance.GetString("NetworkNamePlaceholder/Text");
                }
                return _blePasswordPlaceholder;
            }
            set => SetProperty(ref _blePasswordPlaceholder, value);
        }

        /// <summary>
        /// Used to set/get the flag which enables user to enter their wifi network SSID.
        /// </summary>
        public bool EnterWifiSsid { get => _enterWifiSsid; set => SetProperty(ref _enterWifiSsid, value); }

        /// <summary>
        /// Property to create the flag to display the Red Outline around the Network Security Key when an error has 
        /// occurred while trying to connect to the selected WiFi Network to notify the user that what they typed in
        /// the box was not acceptable.
        /// </summary>

        public bool DisplaySecurityError { get => _displaySecurityError; set => SetProperty(ref _displaySecurityError, value); }

        /// <summary>
        /// Gets or sets a flag to show a5 GHz error.
        /// </summary>
        public bool Display5GHzError { get => _display5GHzError; set => SetProperty(ref _display5GHzError, value); }

        /// <summary>
        /// Controls whether the 5 GHz notice text is visible.
        /// </summary>
        public bool Display5GHzText { get => _display5GHzText; set => SetProperty(ref _display5GHzText, value); }


        /// <summary>
        /// Handles when the user dismisses the Learn More information.
        /// </summary>
        public void DismissButtonHandler()
        {
            DisplayLearnMore = false;
        }

        /// <summary>
        /// Handles when the user clicks the Learn More button.
        /// </summary>
        public void LearnMoreHandler()
        {
            DisplayLearnMore = true;
        }

        /// <summary>
        /// Invoked by the Manual button.
        /// On the select wireless password page, the user is shown two buttons.
        /// One to select a wifi network from a list that the printer has given them
        /// and the other is to manually enter the wifi ssid.
        /// </summary>
        public void ManualHandler()
        {
            EnterWifiSsid = true;
            // Continue starts disabled, so the first press of Next only enables it.
            EnableContinueButton = false;
            if (HidePasswordField)
            {
                HidePasswordField = false;
            }
        }

        /// <summary>
        /// Property to create a flag to leave the password field out of the screen from which the user used to choose wireless password.
        /// </summary>
        public bool HidePasswordField { get => _hidePasswordField; set => SetProperty(ref _hidePasswordField, value); }

        /// <summary>
        /// Propery to get the device type.
        /// </summary>
        public bool IsPhone
        {
            get
            {
                return _oobeSetupHelper.IsPhone;
            }
        }

        /// <summary>
        /// Gets or sets a collection of wireless networks that are available to select and is bound to the list view.
        /// When the user is given a list of wifi networks, the order of the networks will be the same as in the list object.
        /// The list comes from the printer and it is already listed from strongest network signal to weakest.
        /// </summary>
        public ObservableCollection<IWifiNetworkInfo> WirelessNetworksSource
        {
            get => _wirelessNetworksSource;
            set
            {
                SetProperty(ref _wirelessNetworksSource, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected wireless network.
        /// </summary>
        public IWifiNetworkInfo SelectedWifiNetwork
        {
            get => _selectedWifiNetwork;
            set
            {
                SetProperty(ref _selectedWifiNetwork, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a flag to show a wireless network is selected.
        /// </summary>
        public bool WifiNetworkSelected
        {
            get => _wifiNetworkSelected;
            set => SetProperty(ref _wifiNetworkSelected, value);
        }

        /// <summary>
        /// Gets or sets a flag to display the panel where the user enters the wifi network SSID.
        /// </summary>
        public bool SelectWirelessNetwork
        {
            get => _selectWirelessNetwork;
            set => SetProperty(ref _selectWirelessNetwork, value);
        }

        /// <summary>
        /// Property to create the flag to show the status screen that says "Selecting Your Network..."
        /// </summary>
        public bool SearchingForWifiNetworks { get => _searchingForWifiNetworks; set => SetProperty(ref _searchingForWifiNetworks, value); }

        /// <summary>
        /// Property to create the flag to show the status screen that says "No Network Found"
        /// </summary>
        public bool NoWirelessNetworkFound { get => _noWirelessNetworkFound; set => SetProperty(ref _noWirelessNetworkFound, value); }

        /// <summary>
        /// Invoked by the next button.
        /// ConnectedClient:-
        ///     When the user is on the NO WIFI NETWORK FOUND screen then the user can choose a wifi network from a list that the printer broadcasts or
        ///     by entering the network manually.
        ///     The first time the user types a network security key the Next button is disabled.  If the user selects a wifi network from the
        ///     list view of what the printer broadcasts then the Next button is disabled and the user simply adds their security key and hits
        ///     next to continue. OR if the user enters a network manually then the user enters their security key and the Next button is disabled.
        ///     If the user enters the wrong security key the selected Next button will be enabled and the user will type the right password.
        /// </summary>
        public async void NextButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                bool sccessfulBackup = false;

                // The first press after the continue button was disabled only enables it and does
                // not navigate, because sccessfulBackup stays false.
                if (EnableContinueButton == false)
                {
                    EnableContinueButton = true;
                }
                else
                {
                    DisplayNetworkNameError = false;
                    DisplaySecurityError = false;
                    if (EnterWifiSsid)
                    {
                        // An empty typed SSID shows the name error and disables continue again, so
                        // the next press only re-enables it.
                        if (string.IsNullOrEmpty(EnteredClientNetworkSsid))
                        {
                            DisplayNetworkNameError = true;
                            EnableContinueButton = false;
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Info, () => "EnterWifiSsid is " + EnteredClientNetworkSsid);
                           
                            _oobeSetupHelper.UserSelectedWifi = true;
                            _oobeSetupHelper.UserEnteredSsid = EnteredClientNetworkSsid;
                            // IsEthernetOnly is set to true on both branches. ClientNetworkSsid
                            // reads the SSID from ConnectedWifiNetworkInfo when this flag is true.
                            _oobeSetupHelper.IsEthernetOnly = true;
                            _oobeSetupHelper.ConnectedWifiNetworkSecurityKey = ClientNetworkSecurityKey;

                            // The remembered network is dropped when its SSID differs from the
                            // typed one, so stale encryption details are not used for the typed
                            // network.
                            if (_oobeSetupHelper.ConnectedWifiNetworkInfo != null)
                            {
                                if (_oobeSetupHelper.ConnectedWifiNetworkInfo.SSID != EnteredClientNetworkSsid )
                                {
                                    _oobeSetupHelper.ConnectedWifiNetworkInfo = null;                                    
                                }                                
                            }
                            sccessfulBackup = true;
                        }
                    }
                    else
                    {
                        //  The user has selected the network off a list.
                        _oobeSetupHelper.UserSelectedWifi = false;
                        _oobeSetupHelper.UserEnteredSsid = string.Empty;
                        // The key is cleared first so that a failed validation leaves no key from
                        // an earlier attempt stored.
                        _oobeSetupHelper.ConnectedWifiNetworkSecurityKey = string.Empty;
                        _logger?.LogInfo(LogLevel.Info, () => $"SelectedWifiNetwork is {SelectedWifiNetwork}");
                        _oobeSetupHelper.ConnectedWifiNetworkInfo = SelectedWifiNetwork;
                        _oobeSetupHelper.IsEthernetOnly = true;

                        // Validate the security key, if the security key is incorrect then display an error
                        // Not all networks have a security key.
                        if (!string.IsNullOrEmpty(ClientNetworkSecurityKey))
                        {
                            if (_oobeSetupHelper.SetupUtils.ValidateSecurityKey(_oobeSetupHelper.ConnectedWifiNetworkInfo, ClientNetworkSecurityKey))
                            {
                                _oobeSetupHelper.ConnectedWifiNetworkSecurityKey = ClientNetworkSecurityKey;
                                sccessfulBackup = true;
                            }
                            else
                            {
                                DisplaySecurityError = true;
                            }
                        }
                        else
                        {
                            _oobeSetupHelper.ConnectedWifiNetworkSecurityKey = string.Empty;
                            sccessfulBackup = true;
                        }
                    }
                }

                if (sccessfulBackup)
                {
                    // A temporary USB connection choice is preserved. Any other connection type
                    // becomes Wi-Fi.
                    if (_oobeSetupHelper.ConnectionTypeSelected != ConnectionType.TempUsb)
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    }                    
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;

                    // Check if the SecurityType is EAP=13
                    bool isEntEncryption = false;
                    // Enterprise authentication is only checked for networks picked from the list,
                    // because a typed SSID has no known encryption type.
                    if (!EnterWifiSsid && SelectedWifiNetwork != null)
                    {
                        isEntEncryption = await _oobeSetupHelper.IsEntEncryption(SelectedWifiNetwork.EncryptionType);
                    }

                    if (isEntEncryption)
                    {
                        _oobeSetupHelper.CurrentState = OobeProgressStates.EntAuthSelected;
                        _oobeSetupHelper.GoToPage(PageId.OobeWifiEnterpriseAuth, _oobeArgs);
                    }
                    else
                    {
                        _oobeSetupHelper.GoToPage(PageId.OobeConnections, _oobeArgs);
                    }
                    
                }
            }
            // This log is written on every press, including when setup is being exited.
            _logger?.LogInfo(LogLevel.Warning, () => "OobeSelectWifiPasswordViewModel.NextButtonHandler: ExitOobeSetup=" + _oobeSetupHelper.ExitOobeSetup.ToString() + " DisplaySecurityError=" + DisplaySecurityError.ToString());
        }

        public async void RefreshNetworkHandler()
        {
            // The telemetry event is sent only after the refresh completes, and it is not sent
            // when the refresh throws.
            await PopulateWifiNetworksFromPrinter(false);
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, ThisPageId.ToString(), "HardwareSetup-v01", "/", null, "RefreshNetworkList", null, null);
        }

        /// <summary>
        /// Invoked from the CommonSwUi plugin when we push back on top of the navigation stack.
        /// Since our object instance stays alive between page visits, _oobeArgs may hold stale
        /// data that needs to refreshed.
        /// </summary>
        /// <param name="oobeArgs"></param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.HpExtensions);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
            // The typed SSID is cleared on each push so that a name typed in an earlier visit is
            // not shown again.
            EnteredClientNetworkSsid = string.Empty;
        }

        /// <summary>
        /// Invoked whenever the user has either navigated to this view or has used the back button in some other page
        /// to get to this page. 
        /// </summary>
        public async Task Initialize()
        {
            // Begin resetting all flags that must be reset and enable the title bar buttons.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

            // Need to store this information.
            // ClearFlags() will reset the values of these but we need to use the previous data to know
            // whether we are coming back to this panel after having just seen the SecAwcNetworkNotFound Error.
            // Need to know if user manually entered their wifi network ssid.
            _saveEnterWifiSsid = EnterWifiSsid || _oobeSetupHelper.IsUserEnteredWifiSsid;

            // Need to know if user selected the networks off the list.  We need this information to
            // return the networks that show on that list.
            _saveSelectWirelessNetwork = SelectWirelessNetwork;

            // If the network list that is currently on the flex printer list is the same as
            // what is already populating the List then we do not need to refresh that list again
            // because the lists are the same to what is currently shown.
            _saveWirelessNetworksSource = _wirelessNetworksSource.ToList();
            ClearFlags();

            // This needs to be set to true here in case we need to refresh network list.
            WaitingForData = true;
            SearchingForWifiNetworks = true;
            HidePasswordField = false;
            
            // True if this is from 1 of the 3 random flows to SelectWifiPassword page, used to improve speed. 
            // False if we are coming from other random flows from the flex printer page.  In the second case
            // we need to refresh the network list again to show all available networks.
            bool usePrevious = CheckIfUsePreviousListOfNetworks();
            await PopulateWifiNetworksFromPrinter(usePrevious);
            ShowBackButton = false;
            // The password is cleared on every visit, including the wrong-credentials retry, so
            // the user always types the password again.
            ClientNetworkSecurityKey = string.Empty;

            _logger?.LogInfo(LogLevel.Info, () => $"ConnectedWifinetworkInfo:{_oobeSetupHelper.ConnectedWifiNetworkInfo}");
            _logger?.LogInfo(LogLevel.Info, () => $"SelectedWifiNetwork:{SelectedWifiNetwork}");
            if (SelectedWifiNetwork != null)
            {
                // Open networks have no password, so the password field is hidden for them.
                HidePasswordField = SelectedWifiNetwork.EncryptionType == WifiEncryptionType.Open;
                _logger?.LogInfo(LogLevel.Info, () => $"SelectedWifi EncryptionType:{SelectedWifiNetwork.EncryptionType} HidePasswordField:{HidePasswordField}");
            }
            else
            {
                _logger?.LogInfo(LogLevel.Info, () => $"HidePasswordField:{HidePasswordField}");
            }

            // Network-not-found states mark the network name as an error. If the user had typed
            // the SSID by hand, the typed name and the remembered network are cleared, and manual
            // entry is restored.
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.SecBleNetNotFoundError ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.SecAwcNetNotFoundError ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailNetwNotFnd)
            {               
                DisplayNetworkNameError = true;

                if (_saveEnterWifiSsid)
                {
                    EnteredClientNetworkSsid = string.Empty;
                    _oobeSetupHelper.ConnectedWifiNetworkInfo = null;

                    // Set this to the EnterWifiSsid flag to what it was from before to make sure we are on the correct screen.
                    EnterWifiSsid = _saveEnterWifiSsid;
                }                
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailNetwType5)
            {
                if (_saveEnterWifiSsid)
                {
                    EnteredClientNetworkSsid = string.Empty;
                    _oobeSetupHelper.ConnectedWifiNetworkInfo = null;
                    EnterWifiSsid = _saveEnterWifiSsid;
                }
                else if (EnterWifiSsid)
                {
                    _oobeSetupHelper.ConnectedWifiNetworkInfo = null;
                    _oobeSetupHelper.UserEnteredSsid = null;
                }
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailWrongCred)
            {
                if (_saveEnterWifiSsid)
                {
                    EnteredClientNetworkSsid = _oobeSetupHelper.UserEnteredSsid;
                }
                // Set the flags saved above to the correct values but before that set this flag to true in order
                // to show the incorrect password error.
                DisplaySecurityError = true;

                // Set this to the EnterWifiSsid flag to what it was from before to make sure we are on the correct screen.
                EnterWifiSsid = _saveEnterWifiSsid;

                _logger?.LogInfo(LogLevel.Info, "Coming to SelWifiPwdPage with AwcFailureWrongCred");
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.ForceWifi)
            {
                ShowBackButton = true;
            }
           
            _logger?.LogInfo(LogLevel.Info, () => $"Coming to SelWifiPwdPage with {_oobeSetupHelper.CurrentState} setting DisplayNetworkNameError:{DisplayNetworkNameError} " +
                                               $"DisplaySecurityError:{DisplaySecurityError} ShowBackButton:{ShowBackButton} EnterWifiSsid:{_saveEnterWifiSsid}");

            // CurrentState is set last. Every check above reads the state the page was entered
            // with.
            _oobeSetupHelper.CurrentState = OobeProgressStates.SelWifiPassword;
        }

        /// <summary>
        /// Invoked by the Change Network Button on the SelectWifiPassword page
        /// that will take the user to the SetupChoice page.
        /// </summary>
        public void ChangeConnectionButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
            }
        }

        /// <summary>
        /// Invoked by Change Printer Button only when the user has navigated to the Select Wifi Password page
        /// because the association call failed.  The user will be navigated to the select printer page whether they
        /// got paken to the OobeSelectWifiPasswordPage by scanning a qr code or by clicking on a network.
        /// The user will be on the select printer page and will need to choose a beaconing printer.
        /// </summary>
        public void ChangePrinterButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeSelectBeaconingPrinter, _oobeArgs);
            }
        }

        /// <summary>
        /// Dismiss Button in the Refreshing Error Dialog and Removes the Refreshing Error Dialog
        /// </summary>
        public void DismissErrorHandler()
        {
            DisplayRefreshingErrorDialog = false;
        }

        /// <summary>
        /// Used to determine which SSID to show in the beaconing case.
        /// </summary>
        /// <returns></returns>
        private async Task GetNewSsid()
        {
            // Refreshes ConnectedSsid before it is read below.
            await _oobeSetupHelper.CheckIfOnWifiNetwork();

            if (!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
            {
                _logger?.LogInfo(LogLevel.Info, () => "GetNewSsid ConnectedSsid:" + _oobeSetupHelper.ConnectedSsid);
                // A null or empty scan result is taken to mean the computer has no usable Wi-Fi
                // adapter.
                var availableNetworks = await _oobeSetupHelper.WifiAdapter.GetAvailableNetworksAsync(_oobeSetupHelper.ConnectedSsid, true);
                if (availableNetworks != null && availableNetworks.Count > 0)
                {
                    _oobeSetupHelper.PcHasWifiAdapter = true;
                    foreach (var net in availableNetworks)
                    {
                        if (net.IsCurrentWifiNetwork)
                        {
                            _logger?.LogInfo(LogLevel.Info, () => $"GetNewSsid IsCurrentWifiNetwork:{net.IsCurrentWifiNetwork}");
                            // The connected network is replaced only when none is remembered or
                            // its SSID differs. The scan entries are then compared with the
                            // remembered network.
                            if (_oobeSetupHelper.ConnectedWifiNetworkInfo == null || _oobeSetupHelper.ConnectedWifiNetworkInfo.SSID != net.SSID)
                            {
                                _oobeSetupHelper.ConnectedWifiNetworkInfo = net;
                                _logger?.LogInfo(LogLevel.Info, () => $"GetNewSsid ConnectedWifiNetworkInfo Not Null:{_oobeSetupHelper.ConnectedWifiNetworkInfo}");
                            }
                            else
                            {
                                // The same SSID reported with different 5 GHz support means the
                                // network is on both bands. It is marked as dual band and the scan
                                // stops.
                                if (_oobeSetupHelper.ConnectedWifiNetworkInfo.SSID == net.SSID && _oobeSetupHelper.ConnectedWifiNetworkInfo.Is5GhzSupported != net.Is5GhzSupported)
                                {
                                    _oobeSetupHelper.ConnectedWifiNetworkInfo.IsDualBandNetwork = true;
                                    _logger?.LogInfo(LogLevel.Info, "DualBand is True", true);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    _oobeSetupHelper.PcHasWifiAdapter = false;
                }
            }
        }

        /// <summary>
        /// Invoked by the Refresh Button on the select wireless password page.
        /// </summary>
        public async Task RefreshButtonHandler()
        {
            _logger?.LogEnter("RefreshButtonHandler GetWifiNetworks");
            await PopulateWifiNetworksFromPrinter(false);
            _logger?.LogExit("RefreshButtonHandler GetWifiNetworks");
        }
        /// <summary>
        /// When the user has navigated to the Select Wifi Page by one of several flows, any flows that did not cause the
        /// user to scan their wifi network off the printer or by changing their radio dial on the printer, the printer
        /// will return an empty list when we try to refresh the wifi networks again.
        /// In the flows mentioned above, the list that we already have and that is stored in the WirelessNetworksSource from
        /// the plugin will be used.
        /// </summary>
        /// <returns></returns>
        async Task PopulateWifiNetworksFromPrinter(bool usePrevious = false)
        {
            _logger?.LogEnter();
            //Network scan related.
            bool success = false;
            WifiNetworkSelected = false;
            SelectWirelessNetwork = false;
            NoWirelessNetworkFound = false;
            // Resetting EnterWifiSsid here is why Initialize restores the manual-entry flag after
            // this call returns.
            EnterWifiSsid = false;

            // We have returned from some other page and only if there was data in saveList should we return
            //  that data, if not then we will refresh the network list.
            if (usePrevious && _saveWirelessNetworksSource?.Count > 0)
            {
                // A new collection instance is assigned so that the property setter raises a
                // change notification and the bound list rebinds.
                WirelessNetworksSource.Clear();
                WirelessNetworksSource = new ObservableCollection<IWifiNetworkInfo>(_saveWirelessNetworksSource);
            }
            else
            {
                SearchingForWifiNetworks = true;
                WaitingForData = true;
                WirelessNetworksSource.Clear();
                DisplayRefreshingDialog = true;
                if (_oobeSetupHelper.CurrentDevice != null)
                {
                    var listWifiNetworks = new List<IWifiNetworkInfo>();
                    // The printer is asked up to 10 times, and the loop stops at the first call
                    // that succeeds with at least one network. The list is not cleared between
                    // attempts, so networks added by an earlier failed call stay in it.
                    int atttemptsLeft = 10;
                    bool success1 = false;

                    try
                    {
                        while (!success1 && atttemptsLeft > 0)
                        {
                            // Networks arrive through the callback rather than the return value,
                            // and the return value only reports success.
                            success = await _deviceManager.DeviceOperationService.GetWifiNetworks(_oobeSetupHelper.CurrentDevice,
                                value => listWifiNetworks.AddRange(value),
                                null /*count*/);
                            if (success && listWifiNetworks?.Count > 0)
                            {
                                success1 = true;
                                break;
                            }
                            atttemptsLeft--;
                        }
                    }
                    catch (OperationCanceledException oce)
                    {
                        _logger?.LogException("OperationCanceledException in GetWifiNetworks", oce);
                    }

                    // The scan type is recorded whenever any network was collected, even if the
                    // last call reported failure.
                    if (listWifiNetworks?.Count > 0)
                    {
                        _oobeSetupHelper.WifiScanType = NetworkRefreshType.PrinterWifiScan;
                    }

                    WaitingForData = false;
                    _logger?.LogInfo(LogLevel.Info, () => $"CurrentDevice is not null, networkScanType:{_oobeSetupHelper.WifiScanType}");
                    // Both the last call's success and a non-empty list are required. Otherwise
                    // WirelessNetworksSource stays empty and the page switches to manual entry
                    // further down.
                    if (success && listWifiNetworks != null && listWifiNetworks.Count > 0)
                    {
                        // Deduplication runs before the 5 GHz filter because the filter reads the
                        // IsDualBandNetwork flag that deduplication sets.
                        listWifiNetworks = EliminateDups(listWifiNetworks);

                        // Begin check for 5GHz Support
                        bool isPrinter5GhzSupported = false;

                        try
                        {
                            // When this query fails or throws, PrinterSupports5GhzNetwork keeps
                            // its earlier value and the list is not filtered for 5 GHz.
                            success = await _deviceManager.DeviceOperationService.GetPrinter5GhzSupport(_oobeSetupHelper.CurrentDevice,
                                value => isPrinter5GhzSupported = value);

                            if (success)
                            {
                                _oobeSetupHelper.PrinterSupports5GhzNetwork = isPrinter5GhzSupported;
                                if (!isPrinter5GhzSupported)
                                {
                                    // This flag is on the helper, not on this view model.
                                    // ClearFlags resets only the view model's Display5GHzError, so
                                    // this value stays set across later visits and feeds
                                    // Display5GHzText.
                                    _oobeSetupHelper.Display5GHzError = true;
                                    listWifiNetworks = Eliminate5GhzNetworks(listWifiNetworks);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogException("exception in GetPrinter5GhzSupport", ex);
                        }

                        // Adding to WirelessNetworksSource will eventually bind the data to the list on the Select Wifi Password panel
                        foreach (var net in listWifiNetworks)
                        {
                            WirelessNetworksSource.Add(net);
                        }
                    }
                }
                else if (_oobeSetupHelper.PrinterInfo != null)
                {
                    NetworkRefreshType typeOfNetwork = NetworkRefreshType.Unknown;

                    // Printer is not yet connected but is known from discovery (beaconing). The
                    // networks come from the computer's own scan, and the callback reports which
                    // kind of scan produced them.
                    var availableNetworks = await _oobeSetupHelper.RefreshNetworks((val) =>
                    {
                        typeOfNetwork = val;
                    });

                    _oobeSetupHelper.WifiScanType = typeOfNetwork;

                    bool isOnWifi = await _oobeSetupHelper.CheckIfOnWifiNetwork();
                    _logger?.LogInfo(LogLevel.Info, () => $"beaconing networkScanType:{_oobeSetupHelper.WifiScanType}");

                    // When the computer is already on a named Wi-Fi network and no 5 GHz error has
                    // been raised, this page is skipped and the wizard moves to the printer
                    // network page. The early return skips the selection block and the
                    // Display5GHzText update below, so the refreshing dialog is closed here first.
                    if (!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid) && isOnWifi && !_oobeSetupHelper.Display5GHzError)
                    {
                        DisplayRefreshingDialog = false;
                        // Navigation runs on the UI thread because this continuation may resume on
                        // a different thread after the awaits above.
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            _oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, _oobeArgs);
                        });
                        return;
                    }
                    else
                    {
                        if (availableNetworks != null && availableNetworks.Count > 0)
                        {
                            availableNetworks = EliminateDups(availableNetworks);

                            // check if printer supports 5GHz.
                            if (_oobeSetupHelper.PrinterInfo != null)
                            {
                                _logger?.LogInfo(LogLevel.Info, () => $"check5G for " + _oobeSetupHelper.PrinterInfo.Discovery.WiFi?.Ssid);
                                // 5 GHz support is judged from the SSID that the printer itself
                                // broadcasts.
                                DeviceSsidChecker chkSsid = new DeviceSsidChecker(_oobeSetupHelper.PrinterInfo.Discovery.WiFi?.Ssid);
                                if (chkSsid != null)
                                {
                                    if (!chkSsid.Is5GhzSupported)
                                    {
                                        _oobeSetupHelper.Display5GHzError = true;
                                        availableNetworks = Eliminate5GhzNetworks(availableNetworks);
                                    }
                                    else
                                    {
                                        _logger?.LogInfo(LogLevel.Info, "chkSsid 5Ghz IsSupported");
                                    }
                                }
                                else
                                {
                                    _logger?.LogInfo(LogLevel.Info, "chkSsid returned null");
                                }
                            }
                            else
                            {
                                _logger?.LogInfo(LogLevel.Info, "check5G is false");
                            }
                            // Only networks with a non-empty SSID whose checker does not report
                            // the Wpa3 mode are added to the list here. Other networks from the
                            // computer's scan are left out.
                            foreach (var net in availableNetworks)
                            {
                                if (!string.IsNullOrEmpty(net.SSID))
                                {
                                    DeviceSsidChecker chkSsid = new DeviceSsidChecker(net.SSID);
                                    _logger?.LogInfo(LogLevel.Info, () => $"chkSsid({net.SSID})={chkSsid} ");
                                    if (chkSsid.Mode != DeviceSsidChecker.WirelessMode.Wpa3)
                                    {
                                        WirelessNetworksSource?.Add(net);
                                    }
                                }
                            }
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Info, "no availableNetworks");
                        }
                    }
                }
            }

            // Chooses which network is preselected once the list is filled.
            if (WirelessNetworksSource != null && WirelessNetworksSource.Count > 0)
            {
                if (_saveSelectWirelessNetwork)
                {
                    SelectWirelessNetwork = true;

                    // When returning to the list with a known connected network and more than one
                    // entry, the last entry whose SSID matches is selected. If none matches,
                    // SelectedWifiNetwork keeps whatever value it had before.
                    if (_oobeSetupHelper.ConnectedWifiNetworkInfo != null && WirelessNetworksSource?.Count > 1)
                    {
                        foreach (IWifiNetworkInfo w in WirelessNetworksSource.Where(w => _oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID == w.SSID))
                        {
                            SelectedWifiNetwork = w;
                        }
                    }
                    else
                    {
                        // A single-entry list, or no known connected network, selects the first
                        // entry. The list from the printer is ordered from strongest to weakest
                        // signal.
                        SelectedWifiNetwork = WirelessNetworksSource[0];
                    }
                }
                else
                {
                    SelectedWifiNetwork = WirelessNetworksSource[0];
                    SelectWirelessNetwork = true;
                }
            }
            else
            {
                // An empty list, whether from failure, filtering or an empty scan, switches the
                // page to manual SSID entry.
                _logger?.LogInfo(LogLevel.Info, "no networks");
                SelectWirelessNetwork = false;
                WifiNetworkSelected = false;
                EnterWifiSsid = true;

            }

            // Display5GHzText mirrors the helper's flag, which can also be true from an earlier
            // visit.
            Display5GHzText = _oobeSetupHelper.Display5GHzError;
            DisplayRefreshingDialog = false;
            _logger?.LogExit(() => $"Display5GHzText = {Display5GHzText} networkScanType:{_oobeSetupHelper.WifiScanType}");
        }

        /// <summary>
        /// The states listed here force a fresh scan. Every other entry state reuses the list saved
        /// in Initialize.
        /// </summary>
        bool CheckIfUsePreviousListOfNetworks()
        {
            _logger?.LogEnter(() => $"CurrentState = {_oobeSetupHelper.CurrentState}");
            // True if this is from 1 of the 3 random flows to SelectWifiPassword page.  False if we are coming from other random flows from the flex printer page.
            // In the second case we need to refresh the wifi networks again.
            bool ret = true;
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.PrnChosen ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.FlexEth ||                
                _oobeSetupHelper.CurrentState == OobeProgressStates.FlexUsb ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.FlexWifi ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.ForceEth ||                
                _oobeSetupHelper.CurrentState == OobeProgressStates.ForceWifi ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.DiscFromPicker ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.AwcCmplt ||
                _oobeSetupHelper.CurrentState == OobeProgressStates.BeacMultiple)
            {
                ret = false;
            }
            _logger?.LogExit(()=>$"returns {ret}");
            return ret;
        }

        /// <summary>
        /// Helper method to clear model flags.
        /// </summary>
        void ClearFlags()
        {
            _logger?.LogEnter();
            // Need to set these flags to false since this object will be cached and if a user returns to this ViewModel we need to make sure we are fresh.
            ShowBackButton = false;
            WifiNetworkSelected = false;
            SelectWirelessNetwork = false;
            NoWirelessNetworkFound = false;
            SearchingForWifiNetworks = false;
            DisplaySecurityError = false;
            HidePasswordField = false;
            DisplayRefreshingDialog = false;
            DisplayNoNetworksError = false;
            DisplayRefreshingErrorDialog = false;
            ShowChangeNetworkButton = false;
            EnableContinueButton = false;
            Display5GHzError = false;
            EnterWifiSsid = false;
            DisplayNetworkNameError = false;
            DisplayLearnMore = false;
            _logger?.LogExit();
        }

        /// <summary>
        /// Create a new list that leaves out the networks that only support 5GHz.
        /// </summary>
        /// <param name="availableNetworks"></param>
        /// <returns></returns>
        List<IWifiNetworkInfo> Eliminate5GhzNetworks(List<IWifiNetworkInfo> availableNetworks)
        {
            // Keeps networks that are dual band or do not report 5 GHz support. For example, A (5
            // GHz only), B (dual band) and C (2.4 GHz) gives B and C. IsDualBandNetwork is set by
            // EliminateDups, so this filter must run after deduplication or dual-band networks
            // would be removed.
            var dualbandnetlist = availableNetworks.Where(net => net.IsDualBandNetwork || !net.Is5GhzSupported);
            if (dualbandnetlist != null && dualbandnetlist.Count() > 0)
            {
                // When no network is removed, the original list instance is returned unchanged.
                if (dualbandnetlist.Count() < availableNetworks.Count())
                {
                    availableNetworks = dualbandnetlist.ToList();
                }
            }
            else
            {
                // When every network is 5 GHz only, the result is an empty list, and the page then
                // falls back to manual SSID entry.
                _logger?.LogInfo(LogLevel.Info, "no dual band or 2.4 networks found");
                availableNetworks = new List<IWifiNetworkInfo>();
            }
            return availableNetworks;
        }

        /// <summary>
        /// Create a new list that contains one network per SSID and marks SSIDs seen more than once as dual band.
        /// </summary>
        /// <param name="availableNetworks"></param>
        /// <returns></returns>
        List<IWifiNetworkInfo> EliminateDups(List<IWifiNetworkInfo> availableNetworks)
        {
            // Null entries and entries with a null or empty SSID are dropped before grouping, so
            // they never reach the result.
            var wifiNetworks = availableNetworks.Where(net => net != null && !string.IsNullOrEmpty(net.SSID));
            // Groups the networks by SSID and keeps the first entry of each group, setting
            // IsDualBandNetwork on that entry to true only when the SSID appeared more than once.
            // For example, Home, Home, Cafe gives Home (dual band) and Cafe. The flag is assigned
            // inside the query, so it is written again each time the query is enumerated by
            // Count() or ToList(), always with the same value.
            var distinctNetworks = wifiNetworks.GroupBy(net=>net.SSID).Select(g => new { g, dual = g.ToList().Count }).Select(@t => { @t.g.First().IsDualBandNetwork = @t.dual>1; return @t; }).Select(a => a.g.First());
            if (distinctNetworks != null && distinctNetworks.Count() > 0)
            {
                // The list is replaced only when grouping made it shorter. When nothing was
                // removed, the caller gets back the same list instance, whose entries already had
                // IsDualBandNetwork set to false by the query. Dropping a single entry with an
                // empty SSID also counts as shorter.
                if (distinctNetworks.Count() < availableNetworks.Count())
                {
                    availableNetworks = distinctNetworks.ToList();
                }
            }
            else
            {
                // This branch is reached when the input is empty or every entry is null or has no
                // SSID. The result is then a new empty list, never null.
                _logger?.LogInfo(LogLevel.Info, () =>$"wifiNetworks.count = {wifiNetworks.Count()},  no dual band networks found");
                availableNetworks = new List<IWifiNetworkInfo>();
            }
            return availableNetworks;
        }

        /// <summary>
        /// Invoked when the user picks another network from the list.
        /// </summary>
        public void SelectionChangedHandler(IWifiNetworkInfo network)
        {
            SelectedWifiNetwork = network;
            WifiNetworkSelected = network != null;
        }
    }
}
