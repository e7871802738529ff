/*
 * Drives the network-summary page of the out-of-box setup flow. It reads the current printer's
 * Wi-Fi, wired and proxy settings into display dictionaries and fields, checks cloud pairing, and
 * tries to set the printer's language and country/region from the phone or PC culture.
 * Network-failure and pairing-failure cases become bindable alert flags, and navigation goes
 * through the setup helper. FirstTimeInit must run before Initialize or any handler, because they
 * all read the helper and context it stores. Initialize calls GetNetworkSettings and then
 * AreRegionAndLanguageSet, which may call TrySettingRegionAndLanguage. The retry, failure and
 * navigation handlers call Initialize again or move to another page.
 */
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.PrinterInformation;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Page view-model whose alert flags are raised through SetProperty, so the bound view reacts
    /// when Initialize or a handler sets them.
    /// </summary>
    public class OobeNetworkSummaryViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Context passed to FirstTimeInit and handed back to the helper on every GoToPage call.
        /// </summary>
        OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// Taken from the context in FirstTimeInit and checked for null there, so later methods
        /// assume it is set.
        /// </summary>
        IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// Points first at the module the constructor reads its labels from, then FirstTimeInit
        /// switches it to another module without re-reading those labels.
        /// </summary>
        IResourceInstance _resourceInstance;
        readonly IDeviceManager _deviceManager;
        readonly ILogHelper _logger;
        readonly SystemSettingsViewModel _settingsVm;

        #region notification members -- show special CancelPageViewModel alerts
        // control boolean notification of special network message
        private bool _waitingForData;
        /// <summary>
        /// Raised to true at the start of each Initialize run, before the device calls begin.
        /// </summary>
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        // control boolean notification of special network message
        private bool _alreadyPaired;
        public bool AlreadyPaired
        {
            get { return _alreadyPaired; }
            set { SetProperty(ref _alreadyPaired, value); }
        }

        // control string notification of special network message
        private string _errorMsg;
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { SetProperty(ref _errorMsg, value); }
        }

        // control boolean notification of special network message
        private bool _showIpError;
        public bool ShowIpError
        {
            get { return _showIpError; }
            set { SetProperty(ref _showIpError, value); }
        }

        // control boolean notification of special network message
        private bool _showRecoverableError;
        public bool ShowRecoverableError
        {
            get { return _showRecoverableError; }
            set { SetProperty(ref _showRecoverableError, value); }
        }

        /// <summary>
        /// Set by Initialize to the inverse of AreRegionAndLanguageSet, so it is true when the
        /// printer still needs its language or region chosen.
        /// </summary>
        private bool _shouldGoToSetRegionLanguage = false;

        /// <summary>
        /// Set only after SetDateTimeOnDevice returns without throwing, so a throw leaves it false
        /// and the next Initialize run tries again.
        /// </summary>
        private static bool _dateTimeWasSet = false;

        /// <summary>
        /// Stays false unless the helper's printer-type query returns a non-null value, which is
        /// then copied here.
        /// </summary>
        public bool IsHpPlus = false;

        // control string notification of special network message
        private string _iccContent;
        public string IccContent
        {
            get { return _iccContent; }
            set { SetProperty(ref _iccContent, value); }
        }

        // control boolean notification of special network message
        private bool _showIccFail;
        public bool ShowIccFail
        {
            get { return _showIccFail; }
            set { SetProperty(ref _showIccFail, value); }
        }

        // control boolean notification of special network message
        private bool _showNonIccFail;
        public bool ShowNonIccFail
        {
            get { return _showNonIccFail; }
            set { SetProperty(ref _showNonIccFail, value); }
        }

        // control boolean notification of special network message
        private bool _showLostConnectionError;
        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set { SetProperty(ref _showLostConnectionError, value); }
        }

        // control boolean notification of special network message
        private bool _showDeviceOffline;
        public bool ShowDeviceOffline
        {
            get { return _showDeviceOffline; }
            set { SetProperty(ref _showDeviceOffline, value); }
        }

        // control boolean notification of special network message
        private bool _showInfoNotAvailable;
        public bool ShowInfoNotAvailable
        {
            get { return _showInfoNotAvailable; }
            set { SetProperty(ref _showInfoNotAvailable, value); }
        }
        #endregion notification members -- show special CancelPageViewModel alerts


        #region View Properties -- this page's labels and label data

        /// <summary>
        /// Used both as a WifiData key and as the row label for the SSID.
        /// </summary>
        private string _networkName_Label;
        // control xaml that prints wifi/wireless network name
        public string NetworkName;

        private string _wifiOnOff_Label;
        /// <summary>
        /// Wi-Fi rows keyed by label text. Entries are assigned through the indexer, so a repeated
        /// Initialize overwrites the existing keys instead of throwing on duplicates.
        /// </summary>
        public Dictionary<string, string> WifiData = new Dictionary<string, string>();

        /// <summary>
        /// Wired rows keyed by the same labels as WifiData and filled from any connected port that
        /// is not a Wi-Fi type.
        /// </summary>
        public Dictionary<string, string> EthernetData = new Dictionary<string, string>();

        private string _status_Label;
        /// <summary>
        /// This label and the subnet, gateway and proxy labels are fixed strings, while the others
        /// come from the resource module, so key text mixes both sources.
        /// </summary>
        private string _dhcpEnabled_Label = "DHCP Enabled:";

        // control visibility of 'DHCP' field in the vm itself
        public bool DhcpEnabled;
        private string _bonjourName_Label;
        private string _ipAddress_Label;
        /// <summary>
        /// Overwritten for each connected port that GetNetworkSettings accepts, so it ends up
        /// holding the last such port's address.
        /// </summary>
        public string IpAddress;
        private string _subnetMask_Label = "Subnet Mask:";
        private string _gateway_Label = "Gateway:";
        public string Gateway;
        public string DnsResolvers;
        public string MacAddress;
        private string _hostName_Label;
        public string DomainName;
        private string _proxyEnabled_Label = "Proxy Support:";
        private string _proxyServer_Label = "Proxy Server:";
        public bool ProxyEnabled;
        #endregion View Properties

        
        /// <summary>
        /// ViewModel constructor that passes the current page ID
        /// </summary>
        public OobeNetworkSummaryViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeNetworkSummary)
        {
            _deviceManager = deviceManager;
            _logger = logger;

            // Built with a null second argument and the same device manager and logger as this
            // page.
            _settingsVm = new SystemSettingsViewModel(deviceManager, null, logger);

            // Every label resolved in the constructor comes from this module. The later switch in
            // FirstTimeInit does not change them.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.NfcMirroring);
            _wifiOnOff_Label = _resourceInstance.GetString("Wireless/Text");
            _status_Label = _resourceInstance.GetString("Status/Text");
            _bonjourName_Label = _resourceInstance.GetString("BonjourName/Text");
            _ipAddress_Label = _resourceInstance.GetString("IpAddress/Text");
            _networkName_Label = _resourceInstance.GetString("NetworkName/Text");
            _hostName_Label = _resourceInstance.GetString("HostName/Text");
        }

        /// <summary>
        /// Called to initialize this VM.
        /// </summary>
        /// <param name="oobeArgs">Context Info.</param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            // The null checks come before any state is stored, so a failed call leaves the
            // view-model as it was.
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

            // Hands the helper and context to the base page, which uses them for its own cancel
            // handling.
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;

            // this page is using changedProductSettings resource so change _resourceInstance to that resource
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ChangedProductSettings);
            // Copies the session permission from the context onto the helper, so that later helper
            // calls see the value this page was opened with.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Initialize this page's view-model and its members
        /// </summary>
        public async Task Initialize()
        {
            // Flow: clear auth, set the clock once per process, read network settings, then either
            // check pairing and region/language or, if the read fails, run internet diagnostics to
            // choose which alert to show.
            _logger?.LogEnter();
            var currDevice = _oobeArgs.OobeSetupHelper.CurrentDevice;

            if (currDevice != null)
            {
                ShowInfoNotAvailable = false;
            }

            // A null result leaves IsHpPlus at its previous value.
            var isHpPlus = await _oobeSetupHelper.IsHpPlusPrinter();
            if (isHpPlus != null)
            {
                IsHpPlus = isHpPlus.Value;
            }

            WaitingForData = true;
            try
            {
                if (DeviceAuthentication != null)
                {
                    DeviceAuthentication.ClearAuthenticationSession();
                }

                // set the device's date and time once per run; _dateTimeWasSet must be
                // static because this VM object is instantiated multiple times
                if (!_dateTimeWasSet)
                {
                    // Awaited before the network read. If it throws, the catch below shows a
                    // connection alert and the network read is skipped for this run.
                    await _oobeSetupHelper.SetDateTimeOnDevice();
                    _dateTimeWasSet = true;
                }
                if (await GetNetworkSettings(currDevice))
                {
                    CloudPairingResult setCloudPairingResult = null;
                    // The pairing result comes back through the second callback. The first
                    // callback only logs each HTTP exchange, so success also needs a non-null
                    // result.
                    if (await this._deviceManager.DeviceOperationService.GetIotPairing(currDevice,
                            (resp) =>
                            {
                                _logger?.LogInfo(() => $"{resp?.Request} {resp?.StatusCode}");
                            },
                            (res) =>
                            {
                                setCloudPairingResult = res;
                            })
                        && setCloudPairingResult != null)
                    {
                        // Only the Complete state counts as paired. Any other returned state
                        // leaves AlreadyPaired false without raising an alert.
                        AlreadyPaired = setCloudPairingResult.State == CloudPairingState.Complete;
                    }
                    else
                    {
                        // When the pairing query fails, a reachable printer gets the general
                        // failure alert and an unreachable one gets the lost-connection alert.
                        ErrorMsg = $"GetIotPairing() failed. IsSmbDevice: {currDevice.IsSmbDevice}";
                        var available = await _oobeSetupHelper.IsPrinterConnectionAvailable();
                        if (available)
                        {
                            ShowNonIccFail = true;
                        }
                        else
                        {
                            ShowLostConnectionError = true;
                        }
                        _logger?.LogError(() => ErrorMsg);
                    }

                    // Runs whether or not pairing succeeded. It may write language and region to
                    // the printer as a side effect.
                    var areSet = await AreRegionAndLanguageSet(currDevice);
                    _shouldGoToSetRegionLanguage = !areSet;

                    // Raised again explicitly after the pairing branch, so the view re-reads
                    // AlreadyPaired even when SetProperty saw no change.
                    OnPropertyChanged(nameof(AlreadyPaired));
                }
                else
                {
                    // The before and after responses are captured but only the status is used to
                    // pick an alert.
                    StringResponseResult responseBefore = null;
                    StringResponseResult responseAfter = null;
                    NetworkDiagnosticsStatus iccStatus = default(NetworkDiagnosticsStatus);

                    // Reached when the network read returned false. Diagnostics decide whether the
                    // printer's internet path is the problem.
                    if (await _oobeSetupHelper.SetupUtils.PerformInternetDiagnostics
                        (currDevice, (status) => { iccStatus = status; }, (r) => responseBefore = r, (r) => responseAfter = r))
                    {
                        IccContent = iccStatus.ToString();
                        // These two statuses count as a passed internet check, so the general
                        // failure alert is shown. Any other status shows the internet-check
                        // failure alert.
                        if (iccStatus == NetworkDiagnosticsStatus.ResultNoErrors || iccStatus == NetworkDiagnosticsStatus.ResponseMultipleDnsFailure)
                        {
                            ShowNonIccFail = true;
                        }
                        else
                        {
                            ShowIccFail = true;
                        }
                    }
                    else
                    {
                        // The diagnostics call itself failed, which is treated as a lost
                        // connection.
                        ShowLostConnectionError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above lands here, including ones from
                // GetNetworkSettings other than cancellation.
                _logger?.LogException("OobeNetworkSummaryViewModel.Initialize()", ex);
                // Same availability choice as in the pairing failure: a reachable printer gets the
                // general alert, an unreachable one gets the lost-connection alert.
                var available = await _oobeSetupHelper.IsPrinterConnectionAvailable();
                if (available)
                {
                    ShowNonIccFail = true;
                }
                else
                {
                    ShowLostConnectionError = true;
                }
            }
            _logger?.LogExit();
        }

        public void ProxyButtonHandler()
        {
            // Asks the helper for the page behind the proxy sub-route. If it returns the
            // offline-alert page, this page raises its own lost-connection alert and does not
            // navigate.
            var page = _oobeSetupHelper.NextSeahawkPage(this.ThisPageId, PageSubId.Proxy);
            if (page == PageId.OobeOfflineAlert)
            {
                ShowLostConnectionError = true;
                return;
            }
            _oobeSetupHelper.GoToPage(page, _oobeArgs);
        }

        public void NextButtonHandler()
        {
            // navigate to next page
            var nextPage = _oobeSetupHelper.NextSeahawkPage(this.ThisPageId, PageSubId.None);
            // Same offline check as ProxyButtonHandler, using the default sub-route.
            if (nextPage == PageId.OobeOfflineAlert)
            {
                ShowLostConnectionError = true;
                return;
            }
            _oobeSetupHelper.GoToPage(nextPage, _oobeArgs);
        }

        /// <summary>
        /// Retrieve the network settings from the device, including Wifi, IP, and Ethernet info
        /// </summary>
        /// <param name="currDevice">The specific device with which to work.</param>
        private async Task<bool> GetNetworkSettings(DeviceDataContract currDevice)
        {
            _logger?.LogEnter();
            // Becomes true only when at least one connected port yields display data. If it stays
            // false, the device-offline alert is raised.
            var foundNetworkData = false;

            var setWifiPowerState = default(PowerState);
            bool setWifiAdminDisabled = false;
            var succeeded = false;

            try
            {
                // The result of this call, and of the next two calls, is only logged, because
                // succeeded is overwritten by the call after it. The Wi-Fi power state is used
                // only in a later log line.
                succeeded = await _deviceManager.DeviceOperationService.GetWifiPowerStateAndWifiAdminDisabledState(
                    currDevice,
                    (state) => setWifiPowerState = state,
                    (ds) => setWifiAdminDisabled = ds);
                _deviceManager.Logger?.LogInfo(() => $"DeviceOperationService GetWifiPowerStateAndWifiAdminDisabledState(), succeeded: {succeeded}");

                NetAppsInfoContainer _setNetAppsInfo = null;
                // The net-apps container is read only for logging proxy values. The proxy shown on
                // the page comes from GetProxyInfo below.
                succeeded = await _deviceManager.DeviceOperationService.GetNetAppsInfo(currDevice,
                        (netAppsInfoContainer) => _setNetAppsInfo = netAppsInfoContainer);
                _deviceManager.Logger?.LogInfo(() => $"DeviceOperationService GetNetAppsInfo(), succeeded: {succeeded}");

                if (succeeded && _setNetAppsInfo != null)
                {
                    _deviceManager.Logger?.LogInfo(() => $"NetAppsInfoContainer ProxySupportOn: {_setNetAppsInfo.ProxySupportOn}, ProxyServer: {_setNetAppsInfo.ProxyServer}, Port: {_setNetAppsInfo.Port}");
                }

                WifiProfileSettings _setWifiProfileSettingsFromDevice = null;
                // The active profile supplies the SSID. Without a non-empty SSID, a connected
                // Wi-Fi port adds no rows.
                succeeded = await _deviceManager.DeviceOperationService.GetActiveWifiProfile(currDevice,
                        (WifiProfileSettingsFromDevice) => _setWifiProfileSettingsFromDevice = WifiProfileSettingsFromDevice);
                _deviceManager.Logger?.LogInfo(() => $"DeviceOperationService GetActiveWifiProfile(), succeeded: {succeeded}");

                // Defaults used if GetProxyInfo does not call back: proxy off, empty server, port
                // 0.
                bool proxyOn = false;
                string proxyServer= string.Empty, proxyUsername= string.Empty, proxyPassword= string.Empty;
                ushort proxyPort = 0;
                // Only this call's success gates the IP query. When it fails, the method returns
                // false and Initialize falls through to internet diagnostics.
                succeeded = await _deviceManager.DeviceOperationService.GetProxyInfo(currDevice,
                        (isProxyOn) => proxyOn = isProxyOn,
                        (setProxyServer) => proxyServer = setProxyServer,
                        (setProxyPort) => proxyPort = setProxyPort,
                        (setUsername) => proxyUsername = setUsername,
                        (setPassword) => proxyPassword = setPassword
                    );
                _deviceManager.Logger?.LogInfo(() => $"DeviceOperationService GetProxyInfo(), succeeded: {succeeded}, proxyOn: {proxyOn}, proxyServer: {proxyServer}, proxyPort: {proxyPort}");

                if (succeeded)
                {
                    List<IPSettings> _setIpSettingsList = null;

                    // Limits the IP query to the Wi-Fi Direct, Wi-Fi, embedded network and wired
                    // port types.
                    var _filterTypes = new List<ConnectivityPortType>()
                    {
                        ConnectivityPortType.WifiDirectPort,
                        ConnectivityPortType.WiFi80211Port,
                        ConnectivityPortType.EmbeddedJetDirectPort,
                        ConnectivityPortType.WiredPort
                    };

                    // From here on, the method's return value is this call's result.
                    succeeded = await _deviceManager.DeviceOperationService.GetIPSettings(
                        currDevice,
                        _filterTypes,
                        (ipSettingsList) => _setIpSettingsList = ipSettingsList);
                    _deviceManager.Logger?.LogInfo(() => $"DeviceOperationService GetIPSettings(), succeeded: {succeeded}");

                    if (succeeded)
                    {
                        _deviceManager.Logger?.LogInfo(() => $"WifiOnOff is set to {setWifiPowerState}, SetIPSettingsList.Count: {_setIpSettingsList.Count}");

                        // An empty or null list leaves foundNetworkData false, which leads to the
                        // device-offline alert.
                        if (_setIpSettingsList != null && _setIpSettingsList.Count > 0)
                        {
                            foreach (var setting in _setIpSettingsList)
                            {
                                _deviceManager.Logger?.LogInfo(() => $"IPSettings - ConnectivityPort: {setting.ConnectivityPort}, IsConnected: {setting.IsConnected}");

                                // Ports that are not connected are skipped entirely, even if they
                                // hold settings.
                                if (setting.IsConnected)
                                {
                                    // Wi-Fi and Wi-Fi Direct port types go to WifiData. Every
                                    // other connected type goes to EthernetData.
                                    if (setting.ConnectivityPort == ConnectivityPortType.WiFi80211Port || setting.ConnectivityPort == ConnectivityPortType.WifiDirectPort)
                                    {
                                        // A Wi-Fi-type port whose address equals the fixed address
                                        // in IsWifiDirectPort is only logged and adds no rows.
                                        if (!IsWifiDirectPort(setting))
                                        {
                                            _deviceManager.Logger?.LogInfo(() => "not IsWifiDirectPort " + setting?.IPv4Settings?.IPv4Address?.IPv4Address);
                                            // Both the profile and its SSID are required. For
                                            // example, a connected Wi-Fi port with an empty SSID
                                            // adds nothing and does not count as found data.
                                            if (_setWifiProfileSettingsFromDevice != null && !string.IsNullOrEmpty(_setWifiProfileSettingsFromDevice.SSID))
                                            {
                                                foundNetworkData = true;
                                                WifiData[_networkName_Label] = _setWifiProfileSettingsFromDevice.SSID;
                                                NetworkName = _setWifiProfileSettingsFromDevice.SSID;
                                                // DHCP counts as enabled for any config method other
                                                // than Manual, including a null method when the
                                                // address data is missing.
                                                WifiData[_dhcpEnabled_Label] = setting?.IPv4Settings?.IPv4Address?.ConfigMethod == ConfigMethodType.Manual ? "Disabled" : "Enabled";
                                                DhcpEnabled = setting?.IPv4Settings?.IPv4Address?.ConfigMethod != ConfigMethodType.Manual;
                                                WifiData[_ipAddress_Label] = setting?.IPv4Settings?.IPv4Address?.IPv4Address;
                                                IpAddress = setting?.IPv4Settings?.IPv4Address?.IPv4Address;
                                                MacAddress = setting?.MacAddress;
                                                WifiData[_subnetMask_Label] = setting?.IPv4Settings?.IPv4Address?.SubnetMask;
                                                WifiData[_gateway_Label] = setting?.IPv4Settings?.IPv4Address?.DefaultGateway;
                                                Gateway = setting?.IPv4Settings?.IPv4Address?.DefaultGateway;
                                                DnsResolvers = setting?.IPv4Settings?.DNSServer;
                                                // The proxy row stores "True" or "False" through
                                                // bool.ToString. The server row is added only when
                                                // the proxy is on.
                                                WifiData[_proxyEnabled_Label] = proxyOn.ToString();
                                                if (proxyOn)
                                                {
                                                    WifiData[_proxyServer_Label] = proxyServer;
                                                }
                                                ProxyEnabled = proxyOn;
                                            }
                                        }
                                        else
                                        {
                                            _deviceManager.Logger?.LogInfo(() => "IsWifiDirectPort " + setting?.IPv4Settings?.IPv4Address?.IPv4Address);
                                        }
                                    }
                                    else
                                    {
                                        // Any connected non-Wi-Fi port counts as found data, even
                                        // if its address fields are null.
                                        foundNetworkData = true;
                                        EthernetData[_dhcpEnabled_Label] = setting?.IPv4Settings?.IPv4Address?.ConfigMethod == ConfigMethodType.Manual ? "Disabled" : "Enabled";
                                        DhcpEnabled = setting?.IPv4Settings?.IPv4Address?.ConfigMethod != ConfigMethodType.Manual;
                                        EthernetData[_ipAddress_Label] = setting?.IPv4Settings?.IPv4Address?.IPv4Address;
                                        IpAddress = setting?.IPv4Settings?.IPv4Address?.IPv4Address;
                                        MacAddress = setting?.MacAddress;

                                        // Prefers the IPv4 domain name, then the IPv6 one, and
                                        // otherwise stores an empty string. The Wi-Fi branch does
                                        // not set DomainName.
                                        if (!String.IsNullOrEmpty(setting.DomainNames.IPv4DomainName))
                                        {
                                            DomainName = setting.DomainNames.IPv4DomainName;
                                        }
                                        else if (!String.IsNullOrEmpty(setting.DomainNames.IPv6DomainName))
                                        {
                                            DomainName = setting.DomainNames.IPv6DomainName;
                                        }
                                        else
                                        {
                                            DomainName = "";
                                        }

                                        EthernetData[_subnetMask_Label] = setting?.IPv4Settings?.IPv4Address?.SubnetMask;
                                        EthernetData[_gateway_Label] = setting?.IPv4Settings?.IPv4Address?.DefaultGateway;
                                        Gateway = setting?.IPv4Settings?.IPv4Address?.DefaultGateway;
                                        DnsResolvers = setting?.IPv4Settings?.DNSServer;
                                        EthernetData[_proxyEnabled_Label] = proxyOn.ToString();
                                        if (proxyOn)
                                        {
                                            EthernetData[_proxyServer_Label] = proxyServer;
                                        }
                                        ProxyEnabled = proxyOn;
                                    }
                                }
                            }
                        }
                    }

                    // Checked only when GetProxyInfo succeeded, so a failed proxy read never
                    // raises the device-offline alert.
                    if (!foundNetworkData)
                    {
                        ShowDeviceOffline = true;
                    }
                }

                // The message is skipped for devices whose support state is NotSupported. The
                // returned false still sends Initialize to diagnostics.
                if (!succeeded && currDevice.LedmSupportState != SupportState.NotSupported)
                {
                    ErrorMsg = $"We were not able to retrieve your device's network information. Check your device connection.";
                    _deviceManager.Logger?.LogInfo(() => $"ShowInfoNotAvailable is set to true. LedmSupportState {currDevice.LedmSupportState}");
                }
            }
            catch(OperationCanceledException ex)
            {
                // Cancellation is caught here and produces the same message. Other exceptions
                // propagate to Initialize.
                _logger?.LogException("", ex);
                ErrorMsg = $"We were not able to retrieve your device's network information. Check your device connection.";
            }
            _logger?.LogExit(() => $"succeeded: {succeeded}");
            return succeeded;
        }

        /// <summary>
        /// Read the printer's currently set language & country/region.
        /// If not currently properly set, attempt to auto-set them
        /// based on the OS/phone settings.
        /// </summary>
        /// <param name="currDevice">The specific device with which to work.</param>
        private async Task<bool> AreRegionAndLanguageSet(DeviceDataContract currDevice)
        {
            _logger?.LogEnter();
            var areSet = false;
            var currLang = string.Empty;
            var currRegion = string.Empty;
            // Starts from an empty container so the field reads below have an object even if the
            // callback is never called.
            var setProductSettings = new ProductSettingsContainer();
            // If this read fails, the method returns false after raising a connection alert, so
            // Initialize marks the page as needing region and language.
            if (await _deviceManager.DeviceOperationService.GetProductSettings(currDevice, value => setProductSettings = value))
            {
                currLang = setProductSettings.DeviceLanguage;
                currRegion = setProductSettings.CountryAndRegionName;
                // Both values must be non-empty. For example, language "en" with an empty region
                // triggers the auto-set attempt.
                areSet = !string.IsNullOrEmpty(currLang) && !string.IsNullOrEmpty(currRegion);
                if (!areSet)
                {
                    var setDeviceProductSettings = await TrySettingRegionAndLanguage(currDevice);
                    // TrySettingRegionAndLanguage returns whether the user must choose, so the
                    // result is inverted. A language or region write that fails after its retries
                    // is only logged and still counts as set.
                    areSet = !setDeviceProductSettings;
                }
            }
            else
            {
                // Same reachable/unreachable alert choice as in Initialize.
                var available = await _oobeSetupHelper.IsPrinterConnectionAvailable();
                if(available)
                {
                    ShowNonIccFail = true;
                }
                else
                {
                    ShowLostConnectionError = true;
                }
                _logger?.LogError("GetProductSettings() failed so couldn't get current language/region.");
            }
            _logger?.LogExit(() => $"areSet: {areSet}, currlang: {currLang}, currRegion: {currRegion}");
            return areSet;
        }

        /// <summary>
        /// See if we can use the SmartApp's platform's (iOS or Android) OS
        /// settings to set the printer to the same Languge and Country/Region,
        /// without asking the user for input.
        /// </summary>
        /// <param name="currDevice">The specific device with which to work.</param>
        private async Task<bool> TrySettingRegionAndLanguage(DeviceDataContract currDevice)
        {
            _logger?.LogEnter();
            var letUserSetThem = false;

            var osLang = string.Empty;
            var osRegion = string.Empty;
            // The pre-decrement gives 5 attempts: retries goes 4, 3, 2, 1, 0, and the loop stops
            // at -1. There is no delay between attempts.
            var retries = 5;
            var succeeded = false;
            ProductInfoContainer setProductInfoContainer = null;
            // Stops early on the first successful read.
            while (!succeeded && --retries >= 0)
            {
                succeeded = await _deviceManager.DeviceOperationService.GetProductInfo(currDevice, (prodInfo) => setProductInfoContainer = prodInfo);
            }
            if (succeeded)
            {
                // Any state other than True, including unknown, lets the auto-set go ahead. A set
                // password makes the user choose.
                if (setProductInfoContainer.IsPasswordSet != PasswordStatusEnum.True)
                {
                    List<string> setSupportedLangs = null;
                    List<string> setSupportedCountryAndRegions = null;
                    List<AutoOffInterval> setSupportedAutoOffIntervals = null;
                    bool setLangWriteAccess = true;
                    bool setCountryRegionWriteAccess = true;

                    // Resets the counter and flag for a second 5-attempt loop, this time on
                    // capabilities.
                    retries = 5;
                    succeeded = false;
                    while (!succeeded && --retries >= 0)
                    {
                        succeeded = await this._deviceManager.DeviceOperationService.GetProductSettingsCapabilities(
                            currDevice,
                            (langs) => setSupportedLangs = langs,
                            (regions) => setSupportedCountryAndRegions = regions,
                            (autoOffIntervals) => setSupportedAutoOffIntervals = autoOffIntervals,
                            (langAccess) => setLangWriteAccess = langAccess,
                            (regionAccess) => setCountryRegionWriteAccess = regionAccess);
                    }

                    if (succeeded)
                    {
                        // get the iOS or Android's OS's Language setting
                        osLang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                        // Only Chinese needs a script-specific code. zh-TW, zh-HK and zh-MO map to
                        // "zh-TW", zh-CN and zh-SG map to "zh-CN", and any other zh culture stays
                        // "zh". Other cultures keep their two-letter code, for example fr-CA gives
                        // "fr".
                        if (osLang == "zh")
                        {
                            if (CultureInfo.CurrentCulture.Name == "zh-TW" ||
                                CultureInfo.CurrentCulture.Name == "zh-HK" ||
                                CultureInfo.CurrentCulture.Name == "zh-MO")
                            {
                                osLang = "zh-TW";
                            }
                            else if (CultureInfo.CurrentCulture.Name == "zh-CN" ||
                                CultureInfo.CurrentCulture.Name == "zh-SG")
                            {
                                osLang = "zh-CN";
                            }
                        }
                        // The language is written only if the printer lists the exact code, so a
                        // plain "zh" that is not in the list makes the user choose.
                        if (setSupportedLangs != null && setSupportedLangs.Contains(osLang))
                        {
                            // One write plus up to 2 retries gives at most 3 attempts, with no
                            // delay between them.
                            var languageSet = await _deviceManager.DeviceOperationService.SetDeviceLanguage(currDevice, osLang);
                            if (!languageSet)
                            {
                                // retry to see if it WASN'T just a timing thing, e.g. something
                                // else was holding the printer OWS/LEDM session for long enough that
                                // we couldn't set the language
                                var retry = 2;
                                // Stops as soon as a write succeeds. Final failure is only logged
                                // and does not make the user choose.
                                while (!languageSet && retry > 0)
                                {
                                    languageSet = await _deviceManager.DeviceOperationService.SetDeviceLanguage(currDevice, osLang);
                                    retry--;
                                }
                                if (!languageSet)
                                {
                                    _logger?.LogError("SetDeviceLanguage() failed.");
                                }
                            }
                        }
                        else
                        {
                            // Setting letUserSetThem here does not stop the region attempt below,
                            // so a supported region can still be written.
                            _logger?.LogInfo(() => "PC OS language isn't supported, osLang: " + osLang);
                            letUserSetThem = true;
                        }

                        // get the iOS or Android's OS's Country/Region setting and
                        // convert that to printer terminology for setting
                        osRegion = string.Empty;
                        // Maps the OS two-letter region through the country table to the printer's
                        // own region name. If no entry exists, osRegion stays empty.
                        var regionEntry = CountryRegion.GetEntryFromIsoCountry(RegionInfo.CurrentRegion.TwoLetterISORegionName);
                        if (regionEntry != null)
                        {
                            osRegion = regionEntry.DeviceCountry;
                        }

                        // An empty or unmapped region is written only if it appears in the
                        // supported list. Otherwise the user chooses.
                        if (setSupportedCountryAndRegions != null && setSupportedCountryAndRegions.Contains(osRegion))
                        {
                            // Same pattern of up to 3 attempts as the language write.
                            var regionSet = await _deviceManager.DeviceOperationService.SetCountryAndRegionName(currDevice, osRegion);
                            if (!regionSet)
                            {
                                // retry to see if it WASN'T just a timing thing, e.g. something
                                // else was holding the printer OWS/LEDM session for long enough that
                                // we couldn't set the country/region
                                var retry = 2;
                                while (!regionSet && retry > 0)
                                {
                                    regionSet = await _deviceManager.DeviceOperationService.SetCountryAndRegionName(currDevice, osRegion);
                                    retry--;
                                }
                                if (!regionSet)
                                {
                                    _logger?.LogError("SetCountryAndRegionName() failed.");
                                }
                            }
                        }
                        else
                        {
                            _logger?.LogInfo(() => "PC OS region isn't supported, osRegion: " + osRegion);
                            letUserSetThem = true;
                        }
                    }
                    else
                    {
                        // No capability lists means nothing can be checked, so the user chooses
                        // both values.
                        letUserSetThem = true;
                        _logger?.LogError("Failed to get the supported regions and languages.");
                    }
                }
                else
                {
                    // A set password leaves both values untouched.
                    letUserSetThem = true;
                    _logger?.LogError(() => $"Unable to set language/region because IsPasswordSet: {setProductInfoContainer.IsPasswordSet}.");
                }
            }
            else
            {
                // After 5 failed product-info reads, the password state is unknown, so nothing is
                // written.
                letUserSetThem = true;
                _logger?.LogError("GetProductInfo() failed so couldn't get password setting.");
            }
            _logger?.LogExit(() => $"letUserSetThem: {letUserSetThem}, osLang: {osLang}, osRegion: {osRegion}");

            // True means at least one value could not be checked or was unsupported, and the
            // caller inverts it into areSet.
            return letUserSetThem;
        }

        /// <summary>
        /// Clears the internet-check alert. With retry set, it reruns the whole Initialize
        /// sequence, which can raise a new alert.
        /// </summary>
        public async void IccFailHandler(bool retry)
        {
            ShowIccFail = false;
            if (retry)
            {
                await Initialize();
            }
        }
      
       /// <summary>
       /// Determine if the passed IPSetting is a WifiDirect port
       /// </summary>
       /// <param name="setting"></param>
       /// <returns>true if its a WifiDirect port</returns>
        private bool IsWifiDirectPort(IPSettings setting)
        {
            // Returns true only when every link from the setting to the address string is non-null
            // and the address equals the fixed literal. A null setting gives false.
            bool isWifiDirect = false;
            if (setting != null && setting.IPv4Settings != null && setting.IPv4Settings.IPv4Address != null &&
                !String.IsNullOrEmpty(setting.IPv4Settings.IPv4Address.IPv4Address) &&
                (setting.IPv4Settings.IPv4Address.IPv4Address == "192.168.223.1"))
            {
                isWifiDirect = true;
            }
            return isWifiDirect;
        }

        /// <summary>
        /// isLostConnection tells which alert the user dismissed, so only that flag is cleared.
        /// </summary>
        public async void PrinterFailureHandler(PageSubId resp, bool isLostConnection)
        {
            if (isLostConnection)
            {
                ShowLostConnectionError = false;
            }
            else
            {
                ShowNonIccFail = false;
            }
            // Retry reruns Initialize. Any other response is used as the sub-route when asking the
            // helper for the next page.
            if (resp == PageSubId.Retry)
            {
                await Initialize();
            }
            else
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(this.ThisPageId, resp), _oobeArgs);
            }
        }

        /// <summary>
        /// Button handler to set changes to the IP address, gateway or DNS
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="gateway"></param>
        /// <param name="dnsResolvers"></param>
        /// <param name="setConnected"></param>
        /// <returns></returns>
        public async Task<bool> SetNetworkButtonHandler(string ipAddress, string gateway, string dnsResolvers, Action<bool> setConnected)
        {
            // Returns whether the printer accepted the new IP settings. setConnected separately
            // gets whether the printer was reachable and passed checks at the new address.
            _logger?.LogEnter(() => "new ipAddress: " + ipAddress + ", gateway: " + gateway + ", dnsResolvers: " + dnsResolvers);

            var success = false;
            var connected = false;

            var currDevice = _oobeArgs.OobeSetupHelper.CurrentDevice;
            var prevIp = currDevice.IpAddress;

            var ipPattern = @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            Match match = Regex.Match(ipAddress, ipPattern);

            // A non-matching address only raises the IP-format alert. Nothing is sent, and both
            // success and connected stay false.
            if (!String.IsNullOrEmpty(ipAddress) && match.Success)
            {
                // Empty gateway or DNS strings are sent as null to the printer.
                if (gateway.Equals(string.Empty))
                {
                    gateway = null;
                }
                if (dnsResolvers.Equals(string.Empty))
                {
                    dnsResolvers = null;
                }
                success = await _deviceManager.DeviceOperationService.SetIPSettings(currDevice, ipAddress, gateway, dnsResolvers);
                // Verification runs only after a successful write, and its result goes only to
                // setConnected.
                if (success)
                {
                    connected = await VerifyNewSettings(ipAddress);
                }
                else
                {
                    _logger?.LogError("SetIPSettings() failed!");
                    // The write failed, so the alert depends on whether the printer is still
                    // reachable.
                    var available = await _oobeSetupHelper.IsPrinterConnectionAvailable();
                    if (available)
                    {
                        ShowNonIccFail = true;
                    }
                    else
                    {
                        ShowLostConnectionError = true;
                    }
                }
            }
            else
            {
                ShowIpError = true;
            }

            // Always called once, with false unless verification passed.
            setConnected.Invoke(connected);

            _logger?.LogExit(() => $"success: {success}, prev ip: {prevIp}, newIp: {currDevice.IpAddress}");

            return success;
        }
      
        /// <summary>
        /// With an empty ipAddress, the device-address check is skipped and only reachability and
        /// internet checks run.
        /// </summary>
        async public Task<bool> VerifyNewSettings(string ipAddress = "")
        {
            _logger?.LogEnter(() => "new ipAddress: " + ipAddress);

            var success = false;

            var currDevice = _oobeArgs.OobeSetupHelper.CurrentDevice;
            var prevIp = currDevice.IpAddress;

            // Refreshes discovery first, so currDevice.IpAddress reflects what the printer now
            // reports.
            await _deviceManager.DeviceDiscoveryService.RefreshDeviceAsync(currDevice.Discovery, true);

            if (string.IsNullOrEmpty(ipAddress) || currDevice.IpAddress == ipAddress)
            {
                var verifyConnectionResult = await _oobeSetupHelper.ConnectionHelper.VerifyNetworkConnection(currDevice.Discovery);
                if (verifyConnectionResult)
                {
                    var iccStatus = default(NetworkDiagnosticsStatus);
                    // As in Initialize, ResultNoErrors and ResponseMultipleDnsFailure count as
                    // passing.
                    var iccResult = await _oobeSetupHelper.RunIccAsync(status => { iccStatus = status; });

                    if (iccResult && (iccStatus == NetworkDiagnosticsStatus.ResultNoErrors || iccStatus == NetworkDiagnosticsStatus.ResponseMultipleDnsFailure))
                    {
                        // The saved device list is written only after every check passes, so a
                        // failed verification leaves it as it was.
                        await _deviceManager.SaveApplicationDevicesAsync();
                        success = true;
                    }
                    else
                    {
                        _logger?.LogError(() => $"RunIccAsync() indicated a problem, result: {iccResult}, iccStatus: {iccStatus}");
                    }
                }
                else
                {
                    _logger?.LogError(() => $"VerifyNetworkConnection() showed NOT connected, result: {verifyConnectionResult}");
                }
            }
            else
            {
                _logger?.LogError("RefreshDeviceAsync() did NOT change the IP address!");
            }
            _logger?.LogExit(() => $"success: {success}, prev ip: {prevIp}, newIp: {currDevice.IpAddress}");

            return success;
        }
        /// <summary>
        /// Returns the product info container read from the device
        /// </summary>
        /// <returns></returns>
        public async Task<ProductInfoContainer> GetProductinfo()
        {
            // Returns null if there is no current device or all reads fail.
            var currDevice = _oobeArgs.OobeSetupHelper.CurrentDevice;

            var retries = 5;
            ProductInfoContainer getProductInfoContainer = null;
            var succeeded = false;
            // At most 5 attempts, as in TrySettingRegionAndLanguage, and none when currDevice is
            // null.
            while (!succeeded && --retries >= 0 && currDevice != null)
            {
                _logger?.LogInfo(() => $"Calling GetProductInfo(), retries: {retries}");
                succeeded = await _deviceManager.DeviceOperationService.GetProductInfo(currDevice, (prodInfo) => getProductInfoContainer = prodInfo);
                if (!succeeded)
                {
                    // Waits 500 ms after each failure, including the last, so five failures add
                    // about 2.5 s before null is returned.
                    await Task.Delay(500);
                }
            }

            return getProductInfoContainer;
        }
    }
}
