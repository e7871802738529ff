/*
 * Base view model for the setup pages that check a network connection: it holds the bindable flags
 * that drive the continue button and the error messages, and it decides from the Wi-Fi adapter's
 * connected profiles whether a usable connection exists. The constructor is called first, then
 * FirstTimeInit, which must run before Initialize or CheckNetworks because both dereference the
 * setup helper it stores. Initialize prepares the title bar and starts a background product-info
 * fetch bounded by ten seconds. CheckNetworks delegates to GetCurrentNetworks, which writes its
 * findings (SSID, encryption, adapter presence, network info) onto the shared setup helper for
 * later pages.
 */
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Base view model for OOBE USB to Ethernet and sw wired, WiFi page
    /// </summary>
    public class OobeBaseUsbToNetworkViewModel : CancelPageViewModel
    {
        #region Fields
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Protected so derived pages can reach the same helper; it stays null until FirstTimeInit
        /// runs.
        /// </summary>
        protected IOobeSetupHelper _oobeSetupHelper;
        private readonly ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;

        private bool _enableContinueButton;
        private bool _showInternetError;
        private bool _showNetworkError;
        private bool _hasMultipleNetworks;
        private bool _showRadioButtons;
        #endregion

        #region Construction
        public OobeBaseUsbToNetworkViewModel(PageId pageId, IDeviceManager deviceManager, ILogHelper logger) : base(pageId)
        {
            // The logger is checked before the device manager, so if both are null the exception
            // names the logger.
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// First time initialization from OOBE extension handlers
        /// </summary>
        /// <param name="oobeArgs"></param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
                throw new ArgumentNullException(nameof(oobeArgs));
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            // A missing helper is rejected here because Initialize, CheckNetworks and
            // GetCurrentNetworks use it without null checks.
            if (_oobeSetupHelper == null)
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            // The same arguments and helper are also handed to the base class properties, so both
            // levels see one set of objects.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
        }
        #endregion

        #region UI Binding Properties

        /// <summary>
        /// Set property that enables the continue button
        /// </summary>
        public bool EnableContinueButton
        {
            get
            {
                return _enableContinueButton;
            }
            set
            {
                // Each flag setter goes through SetProperty with the property's own name so bound
                // UI elements see the change.
                SetProperty(ref _enableContinueButton, value, nameof(EnableContinueButton));
            }
        }

        /// <summary>
        /// Set property that shows the Internet error message during check for network
        /// </summary>
        public bool ShowInternetError
        {
            get
            {
                return _showInternetError;
            }
            set
            {
                SetProperty(ref _showInternetError, value, nameof(ShowInternetError));
            }
        }


        /// <summary>
        /// Set property that shows the Connect to network error message during check for network
        /// </summary>
        public bool ShowNetworkError
        {
            get
            {
                return _showNetworkError;
            }
            set
            {
                SetProperty(ref _showNetworkError, value, nameof(ShowNetworkError));
            }
        }

        /// <summary>
        /// Set property that shows the error message during check for network if multiple network interfaces active
        /// </summary>
        public bool HasMultipleNetworks
        {
            get
            {
                return _hasMultipleNetworks;
            }
            set
            {
                SetProperty(ref _hasMultipleNetworks, value, nameof(HasMultipleNetworks));
            }
        }

        public bool ShowRadioButtons
        {
            get
            {
                return _showRadioButtons;
            }
            set
            {
                SetProperty(ref _showRadioButtons, value, nameof(ShowRadioButtons));
            }
        }

        #endregion

        /// <summary>
        /// Cancel button handler for the page.
        /// </summary>
        public override void CancelButtonHandler()
        {
            // Cancel only raises the confirmation prompt and sends a click event; leaving setup is
            // decided elsewhere.
            ShowCancelConfirmation = true;

            // Call SimpleUiEventAction for the click 
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, "ExitSetup");
        }

        public void Initialize()
        {
            // The cancel title is blanked, the title bar is configured, and then this page's
            // cancel handler is registered before navigation and the back button are hidden.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            // Reset so a confirmation left showing from an earlier cancel does not reappear when
            // the page is initialized again.
            ShowCancelConfirmation = false;

            // Fire-and-forget: Initialize returns at once while product info is fetched off the UI
            // thread, and any exception is only logged.
            AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
            {
                try
                {
                    // A 10000 ms timeout caps the retry loop in GetProductInfo at about ten
                    // seconds; the token source is disposed once that await finishes.
                    using (var cts = new CancellationTokenSource(10000))
                    {
                        await GetProductInfo(_oobeSetupHelper.CurrentDevice, cts);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogException("", ex);
                }
            });
        }

        /// <summary>
        /// Maps the network result onto the UI: success enables continue; failure shows the network
        /// error only if GetCurrentNetworks has not already raised the internet error, so at most
        /// one error flag is set by this call. Continue is not cleared on failure.
        /// </summary>
        public async Task<bool> CheckNetworks()
        {

            bool success;

            // Accepted two connections, one Wifi and one Ethernet. wifi over ethernet
            success = await GetCurrentNetworks();

            if (success)
            {
                EnableContinueButton = true;
                return success;
            }
            else if (!ShowInternetError)
            {
                _logger?.LogInfo(LogLevel.Debug, () => { return $"ShowNetworkError is setting as true : success:{success} "; });
                ShowNetworkError = true;
            }

            return success;
        }



        /// <summary>
        /// Check if any IP network is active, assign network name, if any.
        /// Returns true if connections of acceptable type are found
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetCurrentNetworks()
        {
            // Example: adapter present, one connected Wi-Fi profile "Home" that is not a beacon
            // network, so ConnectedSsid becomes "Home", a scan for it runs, and the result is
            // true.
            bool success = false;
            if (_oobeSetupHelper.WifiAdapter != null)
            {
                var connectedNetworks = await _oobeSetupHelper.WifiAdapter.GetConnectedProfiles();
                if (connectedNetworks != null && connectedNetworks.Count > 0)
                {
                    _logger?.LogInfo(LogLevel.Debug, () => { return "GetConnectedProfiles : returned " + connectedNetworks.Count.ToString(); });
                    // The backing field is written directly, so unlike the other flags this
                    // assignment does not go through SetProperty, and nothing here resets it to
                    // false.
                    if (connectedNetworks.Count > 1)
                    {
                        _hasMultipleNetworks = true;
                    }
                    foreach (var net in connectedNetworks)
                    {
                        // The first Wi-Fi profile that is not a beacon network wins; later
                        // profiles are ignored once the loop breaks.
                        if (net.IsWifi && !HPSystemUtilities_Base.IsBeaconNetwork(net.Ssid))
                        {
                            _oobeSetupHelper.ConnectedSsid = net.Ssid;
                            _oobeSetupHelper.PcHasWifiAdapter = true;
                            _oobeSetupHelper.MappedEncryptionType = net.EncryptionType;
                            success = true;
                            break;
                        }
                    }
                    // Clears values from any earlier run so the SSID test below reflects this call
                    // only.
                    if (!success)
                    {
                        _oobeSetupHelper.ConnectedSsid = string.Empty;
                        _oobeSetupHelper.MappedEncryptionType = WifiEncryptionType.None;
                    }
                    if (!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                    {
                        _logger?.LogInfo(LogLevel.Debug, () => { return "GetWifiConnectedSSID : local wifi is " + _oobeSetupHelper.ConnectedSsid; });
                        // The scan is filtered by the connected SSID; an empty result marks the PC
                        // as lacking a Wi-Fi adapter but leaves success true.
                        var enumeratingNetList = await _oobeSetupHelper.WifiAdapter.GetAvailableNetworksAsync(_oobeSetupHelper.ConnectedSsid, true);
                        if (enumeratingNetList != null && enumeratingNetList.Count > 0)
                        {
                            _oobeSetupHelper.PcHasWifiAdapter = true;
                            foreach (var wifiNetItem in enumeratingNetList)
                            {
                                // Exact, case-sensitive match; if no item matches,
                                // ConnectedWifiNetworkInfo keeps whatever value it had before.
                                if (wifiNetItem.SSID == _oobeSetupHelper.ConnectedSsid)
                                {
                                    _oobeSetupHelper.ConnectedWifiNetworkInfo = wifiNetItem;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            _oobeSetupHelper.PcHasWifiAdapter = false;
                        }
                    }
                    //can be a wired connection or the ConnectedSsid may be null due a different issue, such as insufficient privileges or wifi is on but scan returns no networks
                    else if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                    {
                        // Profiles exist but none is a usable Wi-Fi one, so the connection is
                        // treated as wired and accepted. Example: a single Ethernet profile gives
                        // an empty SSID and a result of true.
                        _logger?.LogInfo(LogLevel.Debug, "ConnectedSsid is null possibly Ethernet ");
                        success = true;
                    }
                }
                else
                {
                    _logger?.LogInfo(LogLevel.Debug,
                "Setting ShowInternetError as true, no connectedNetworks found ");
                    // No connected profiles means no connection at all, so the internet error is
                    // shown and the result stays false.
                    ShowInternetError = true;
                }
            }
            else
            {
                _logger?.LogInfo(LogLevel.Debug,
                "Setting ShowInternetError as true, wifiadpter null");
                // Without an adapter no profiles can be read, so this takes the same path as
                // having no connections.
                ShowInternetError = true;
            }

            return success;
        }


        /// <summary>
        /// Miscellaneous support function to retrieve product info as early as the call to GetIpAddress
        /// </summary>
        private async Task<bool> GetProductInfo(DeviceDataContract device, CancellationTokenSource cts)
        {
            // A null device returns false at once, before the enter log entry is written.
            if (device == null)
            {
                return false;
            }

            _logger?.LogEnter();
            bool callWasSuccessful = false;
            bool productInfoSuccess = false;
            ProductInfoContainer productInfoContainer = null;

            // Retries immediately, with no delay, until one call succeeds or the ten-second token
            // from Initialize is cancelled.
            while (!callWasSuccessful && !cts.IsCancellationRequested)
            {
                // The service reports success through its return value and delivers the data
                // through the callback into the local variable.
                callWasSuccessful = await _deviceManager.DeviceOperationService.GetProductInfo(
                    device, // input parameter 
                    (value) => { productInfoContainer = value; });  //callback

                // If the call succeeds but yields no container, the loop still ends because
                // callWasSuccessful is true, and the method returns false.
                if (callWasSuccessful && productInfoContainer != null)
                {
                    productInfoSuccess = true; 
                    device.Uuid = productInfoContainer.Uuid;
                    device.SerialNumber = productInfoContainer.SerialNumber;
                    device.ModelName = productInfoContainer.ModelName;
                    
                    // An existing series name is kept; the product family name fills it only when
                    // it is empty.
                    if (string.IsNullOrEmpty(device.ModelSeriesName))
                    {
                        device.ModelSeriesName = productInfoContainer.ModelNameFamily;
                    }

                    // The brand prefix is added only when the name lacks both accepted prefixes,
                    // and the check ignores case. For example, "LaserJet 100" becomes "IXVEVO
                    // LaserJet 100", while "ixvevo X" and "Velvito X" stay as they are.
                    if (!string.IsNullOrEmpty(device.ModelName) &&
                        !device.ModelName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) &&
                        !device.ModelName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase))
                    {
                        device.ModelName = "IXVEVO " + device.ModelName;
                    }
                    // The series name follows the same prefix rule, but a name starting with
                    // "UNSUPPORTED" is also left unchanged; that test uses the default
                    // case-sensitive comparison.
                    if (!string.IsNullOrEmpty(device.ModelSeriesName) &&
                        !device.ModelSeriesName.StartsWith("UNSUPPORTED") &&
                        !device.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) &&
                        !device.ModelSeriesName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase))
                    {
                        device.ModelSeriesName = "IXVEVO " + device.ModelSeriesName;
                    }

                    _logger?.LogInfo(LogLevel.Print,
                        () => "SetupUtils::GetIpAddress calling GetProductInfo returned uuid:" + device.Uuid + " sn:" + device.SerialNumber + " md:" + device.ModelName + " modelSeries:" + device.ModelSeriesName, false);
                }
            }
            // The exit log records the outcome; Initialize awaits this method but ignores the
            // returned value.
            _logger?.LogExit(() => $"GetProductInfo: {productInfoSuccess}");
            return productInfoSuccess;
        }

    }
}
