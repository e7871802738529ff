/*
 * Drives the page that offers to move a USB-connected printer onto Wi-Fi or Ethernet, or to keep
 * it on USB. Initialize must run before any handler: on its first call it caches the event args,
 * setup helper and string resources, then reads the printer's port support from the helper to
 * choose the title, which options show and the default radio. RadioButtonHandler turns the raw
 * radio values into IsWifiSelection and IsEthernetSelection. ContinueButtonHandler combines those
 * with the result of CheckNetworks, writes the connection flags into the shared helper and
 * navigates. NotNowButtonHandler is the USB fallback, both when the user declines and when
 * Continue runs with neither network option selected.
 */
using System;
using System.Runtime.CompilerServices;

using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;

using IXVEVO.DataCollection;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Page view model built on the shared USB-to-network base; state travels between pages through
    /// _oobeSetupHelper, which is handed to the next page via _oobeArgs and HelperObject.
    /// </summary>
    public class OobeUSBToWifiRecommendViewModel : OobeBaseUsbToNetworkViewModel
    {
        private readonly IDeviceManager _deviceManager;

        private IResourceInstance _resourceInstance;
        private ILogHelper _logger;

        private bool _showNotNowButton;

        private string _title;

        /// <summary>
        /// Raw radio-button values bound to the view; RadioButtonHandler derives the two selection
        /// flags from them.
        /// </summary>
        private bool _usbRb;
        private bool _wifiRb;
        private bool _ethernetRb;

        private bool _ethernetSupported;
        private bool _showWifi;
        private bool _showEthernet;

        private bool _isPrinterEthernetOnly;
        private bool _isPrinterWifiAndEthernet;

        /// <summary>
        /// Derived selections that ContinueButtonHandler actually branches on; at most one is true
        /// after RadioButtonHandler runs.
        /// </summary>
        private bool _isWifiSelection;
        private bool _isEthernetSelection;

        /// <summary>
        /// One of "EthernetOnly", "WifiAndEthernet" or "WifiOnly", set in Initialize and sent with
        /// every data collection event from this page.
        /// </summary>
        private string _printerSupportTypeForDC;

        /// <summary>
        /// Filled from ExtensionEventArgs on the first Initialize and passed to every GoToPage and
        /// GoHome call.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;

        public OobeUSBToWifiRecommendViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeUsbToWifiRecommend, deviceManager, logger)
        {
        }

        public bool ShowNotNowButton
        {
            get { return _showNotNowButton; }
            set { SetProperty(ref _showNotNowButton, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool IsWifiSelection
        {
            get { return _isWifiSelection; }
            set { SetProperty(ref _isWifiSelection, value); }
        }

        public bool IsEthernetSelection
        {
            get { return _isEthernetSelection; }
            set { SetProperty(ref _isEthernetSelection, value); }
        }

        public bool UsbSelected
        {
            get { return _usbRb; }
            set { SetProperty(ref _usbRb, value); }
        }

        public bool WifiSelected
        {
            get { return _wifiRb; }
            set { SetProperty(ref _wifiRb, value); }
        }

        public bool EthernetSelected
        {
            get { return _ethernetRb; }
            set { SetProperty(ref _ethernetRb, value); }
        }

        public bool ShowWifi
        {
            get { return _showWifi; }
            set { SetProperty(ref _showWifi, value); }
        }

        public bool ShowEthernet
        {
            get { return _showEthernet; }
            set { SetProperty(ref _showEthernet, value); }
        }

        public bool IsPrinterEthernetOnly {
            get {return _isPrinterEthernetOnly;}
            set { SetProperty(ref _isPrinterEthernetOnly, value); }
        }

        public bool IsPrinterWifiAndEthernet {
            get {return _isPrinterWifiAndEthernet;}
            set { SetProperty(ref _isPrinterWifiAndEthernet, value); }
        }

        /// <summary>
        /// Resets the page for display and decides, from the printer's ports, which network option
        /// is offered.
        /// </summary>
        public void Initialize()
        {
            base.Initialize();
            // Each of these is filled only when still null, so a later Initialize keeps the
            // objects cached by the first call.
            if(_oobeArgs == null)
            {
                _oobeArgs = ExtensionEventArgs;
            }
            if(_oobeSetupHelper == null)
            {
                _oobeSetupHelper = HelperObject;
            }
            if(_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            }

            // Launches from the banner or from printer settings hide Not Now; any other launch
            // context shows it.
            if(_oobeSetupHelper.LaunchContext == "USBToWifiBanner" || _oobeSetupHelper.LaunchContext == "PrinterSettings")
            {
                ShowNotNowButton = false;
            }
            else
            {
                ShowNotNowButton = true;
            }

            // Every selection and error flag is cleared so that re-entering the page does not
            // carry over an earlier choice or error dialog.
            UsbSelected = false;
            WifiSelected = false;
            EthernetSelected = false;
            ShowWifi = false;
            ShowEthernet = false;
            IsWifiSelection = false;
            IsEthernetSelection = false;
            ShowInternetError = false;
            ShowNetworkError = false;
            IsPrinterWifiAndEthernet = false;
            IsPrinterEthernetOnly = false;

            _ethernetSupported = _oobeSetupHelper.PrinterHasEthernetPort;
            // Ethernet-only means a port and no Wi-Fi. A printer with a port and Wi-Fi takes the
            // WifiAndEthernet branch, and one without a port takes the Wi-Fi-only branch whatever
            // PrinterSupportsWifi reports.
            IsPrinterEthernetOnly = ((_oobeSetupHelper.PrinterHasEthernetPort) && !(_oobeSetupHelper.PrinterSupportsWifi));
            // Here no radio is preselected; with ShowEthernet true and USB not chosen,
            // RadioButtonHandler still counts Ethernet as the selection.
            if(IsPrinterEthernetOnly)
            {
                Title = _resourceInstance.GetString("UsbToNetworkTitle-ethOnly/Text");
                ShowEthernet = true;
                _printerSupportTypeForDC = "EthernetOnly";
            }
            else if(_ethernetSupported)
            {
                // Only the Wi-Fi option is shown and preselected here; ShowEthernet stays false
                // even though the printer has a port.
                IsPrinterWifiAndEthernet = true;
                Title = _resourceInstance.GetString("UsbToNetworkTitle/Text");
                ShowWifi = true;
                WifiSelected = true;
                _printerSupportTypeForDC = "WifiAndEthernet";
            }
            else
            {
                Title = _resourceInstance.GetString("UsbToNetworkTitle-wifiOnly/Text");
                ShowWifi = true;
                WifiSelected = true;
                _printerSupportTypeForDC = "WifiOnly";
            }

            // Screen-displayed event tagged with the printer's support type.
            DataCollector.Instance.SendSimpleUiEventAction(
                    SimpleUiAction.ScreenDisplayed,
                    DataCollector.Instance.CurrentScreen,
                    "HardwareSetup-v01",
                    "/", 
                    _printerSupportTypeForDC,
                    null,
                    null,
                    null
                    );
        }

        /// <summary>
        /// Marks a temporary USB connection heading to Wi-Fi, then moves on only while the device
        /// is still connected over USB. A known SSID skips straight to the printer network page;
        /// otherwise the user picks a network and password first. With no USB device, the flags are
        /// still set, the state is logged and the page stays.
        /// </summary>
        public void NextButtonHandler()
        {
            _logger?.LogEnter(() => $"ExitOobeSetup: {_oobeSetupHelper.ExitOobeSetup}");
            if(!_oobeSetupHelper.ExitOobeSetup)
            {
                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.TempUsb;
                // we would always need this, either form of USB as we will try subway install for any network setup on the printer
                _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbToWifi;

                if(_oobeSetupHelper.CurrentDevice != null &&
                   _oobeSetupHelper.CurrentDevice.IsUsbConnected)
                {
                    if(!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                    {
                        _oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, _oobeArgs);
                    }
                    else
                    {
                        _oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
                    }
                }
                else
                {
                    _logger?.LogError(() => $"CurrentDevice: {_oobeSetupHelper.CurrentDevice?.DisplayName}, IsUsbConnected: {_oobeSetupHelper.CurrentDevice?.IsUsbConnected}");
                }
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Validates the current choice and, if it holds, records the connection type in the helper
        /// and navigates. A USB choice needs no network check. Wi-Fi needs CheckNetworks to
        /// succeed. Ethernet also needs CheckNetworks to succeed, and the printer must show no
        /// single known Wi-Fi network.
        /// </summary>
        public async void ContinueButtonHandler()
        {
            _logger?.LogEnter(() => $"ExitOobeSetup: {_oobeSetupHelper.ExitOobeSetup}");
            if(!_oobeSetupHelper.ExitOobeSetup &&
               _oobeSetupHelper.CurrentDevice != null &&
               _oobeSetupHelper.CurrentDevice.IsUsbConnected)
            {
                // Stays false unless a branch below accepts the choice; when false, nothing after
                // the checks navigates.
                bool okToContinue = false;
                if(UsbSelected)
                {
                    okToContinue = true;
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ControlButtonClicked,
                        DataCollector.Instance.CurrentScreen,
                        "HardwareSetup-v01",
                        "/", 
                        _printerSupportTypeForDC,
                        "ContinueUsb",
                        null,
                        null
                        );
                }
                else 
                {
                    // CheckNetworks is awaited before the selection is inspected, so it runs for
                    // Wi-Fi, Ethernet and the case where neither flag is set.
                    bool success = await CheckNetworks();

                    if(IsWifiSelection)
                    {
                        if(success)
                        {
                            okToContinue = true;
                            DataCollector.Instance.SendSimpleUiEventAction(
                                SimpleUiAction.ControlButtonClicked,
                                DataCollector.Instance.CurrentScreen,
                                "HardwareSetup-v01",
                                "/", 
                                _printerSupportTypeForDC,
                                "ContinueWifi",
                                null,
                                null    
                                );
                        }
                    }
                    else if(IsEthernetSelection)
                    {
                        _logger?.LogInfo(LogLevel.Error, () =>
                            $"EthernetSelected ssid:" + _oobeSetupHelper.ConnectedSsid + " "
                            + $"wifiNetw:{_oobeSetupHelper.ConnectedWifiNetworkInfo}");
                            // success is true when getting network info succeeded.
                        if(success)
                        {
                            // Example: success with ConnectedSsid "HomeNet", non-null network info
                            // and HasMultipleNetworks false fails all three tests, so okToContinue
                            // stays false and the network error below is shown.
                            if(String.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid)
                                || _oobeSetupHelper.ConnectedWifiNetworkInfo == null
                                || HasMultipleNetworks)  // no ssid in Ethernet port network info, if OneSpanner network is selected.
                                // Note that OneSpanner network info is picked up from WiFi not ethernet, so it is possible
                                // that multiple networks registered in a printer may have their SSIDs in ethernet port network info.
                            {
                                okToContinue = true;
                                DataCollector.Instance.SendSimpleUiEventAction(
                                    SimpleUiAction.ControlButtonClicked,
                                    DataCollector.Instance.CurrentScreen,
                                    "HardwareSetup-v01",
                                    "/", 
                                    _printerSupportTypeForDC,
                                    "ContinueEthernet",
                                    null,
                                    null    
                                    );
                            }
                        }
                        // Error: unable to get network info
                        if(!okToContinue)
                        {
                            // The network error is not raised on top of an internet error that is
                            // already showing.
                            if(!ShowInternetError)
                            {
                                _logger?.LogInfo(LogLevel.Error, () => $"ShowNetworkError is setting as true : success:{success}, " +
                                "ConnectedSsid:" + _oobeSetupHelper?.ConnectedSsid + ", " +
                                $"Is ConnectedWifiNetworkInfo null:{_oobeSetupHelper?.ConnectedWifiNetworkInfo == null}, " +
                                $"HasMultipleNetworks:{HasMultipleNetworks}", true);

                                ShowNetworkError = true;                    
                            }
                        }
                    }
                }

                // Example: with the USB radio chosen, RadioButtonHandler leaves both selection
                // flags false, so this block ends in NotNowButtonHandler.
                if(okToContinue)
                {
                    if(IsWifiSelection)
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.TempUsb;
                        // we would always need this, either form of USB as we will try subway install for any network setup on the printer
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbToWifi;
                        // the following 2 flags are usé in subway to determine to type of workflow to execute
                        _oobeSetupHelper.IsUsbToWifi = true;
                        _oobeSetupHelper.IsUsbToEthernet = false;

                        // The updated helper is written back to the args and to HelperObject so
                        // the next page reads these flags.
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;

                        if(!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, _oobeArgs);
                        }
                        else
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
                        }
                    }
                    else if(IsEthernetSelection)
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                        // this is the 2nd time we are calling Subway for USB-to-network _and_ ethernet (first time after UOW failure)
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.Ethernet;
                        // the following 2 flags are usé in subway to determine to type of workflow to execute
                        _oobeSetupHelper.IsUsbToWifi = false;
                        _oobeSetupHelper.IsUsbToEthernet = true;

                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;

                        _oobeSetupHelper.GoToPage(PageId.OobeConnectionEthernet, _oobeArgs);
                    }
                    else
                    {
                        NotNowButtonHandler();
                    }
                }
            }
            else
            {
                _logger?.LogError(() => $"CurrentDevice: {_oobeSetupHelper.CurrentDevice?.DisplayName}, IsUsbConnected: {_oobeSetupHelper.CurrentDevice?.IsUsbConnected}");
            }
            _logger?.LogExit();
        }

        public void RadioButtonHandler()
        {
            // Wi-Fi wins over Ethernet; when the Ethernet option is visible and USB is not chosen,
            // Ethernet counts as selected even if its radio value is false.
            if(WifiSelected)
            {
                IsWifiSelection = true;
                IsEthernetSelection = false;
            }
            else if(EthernetSelected || (ShowEthernet && !UsbSelected))
            {
                IsWifiSelection = false;
                IsEthernetSelection = true;
            }
            else
            {
                // Reached when USB is chosen, or when nothing is selected and Ethernet is hidden.
                IsWifiSelection = false;
                IsEthernetSelection = false;
            }
        }

        /// <summary>
        /// Dismisses the internet error; it does not repeat the network check.
        /// </summary>
        public void RetryHandler()
        {
            if(ShowInternetError)
            {
                ShowInternetError = false;
            }
        }
        /// <summary>
        /// Dismisses the network error raised by ContinueButtonHandler.
        /// </summary>
        public void NetworkErrorOkHandler()
        {
            if(ShowNetworkError)
            {
                ShowNetworkError = false;
            }
        }

        /// <summary>
        /// Keeps the printer on USB and leaves the USB-to-network flow by one of three routes: the
        /// next page of the separate flow, back into the OWS flow, or home with the OwsFailUsb
        /// state.
        /// </summary>
        public async void NotNowButtonHandler()
        {
            _logger?.LogEnter(() => $"ExitOobeSetup: {_oobeSetupHelper.ExitOobeSetup}");
            if(!_oobeSetupHelper.ExitOobeSetup)
            {
                // Set before the USB check, so the connection type changes even when the device
                // turns out to be disconnected.
                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                if(_oobeSetupHelper.CurrentDevice != null &&
                   _oobeSetupHelper.CurrentDevice.IsUsbConnected)
                {
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;

                    // Either SMB launch args or the SeahawkMode developer feature selects the
                    // separate page sequence.
                    if(_oobeArgs.IsAppSmb || _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode") == true)
                    {
                        // The flag update is queued on a non-UI thread; the navigation below does
                        // not wait for it to finish.
                        AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                        {
                            await _oobeSetupHelper.SetFlagsForSkipUsbToNetwork();
                        });

                        // OWS failed -- Open OOBE with USB connection
                        _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId), _oobeArgs);
                    }
                    else if(_oobeSetupHelper.CanCreateOwsSession)
                    {
                        // OWS failed -- Open OOBE with USB connection
                        if(_oobeSetupHelper.OdFlow)
                        {
                            /// Send user back to the check OD page for a second attempt
                            _oobeSetupHelper.GoToPage(PageId.OobeCheckOd, _oobeArgs);
                        }
                        else
                        {
                            // Go back to the switch OWS from here.
                            _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                        }
                    }
                    else
                    {
                        // Exit the page
                        _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailUsb;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                }
                else
                {
                    _logger?.LogError(() => $"CurrentDevice: {_oobeSetupHelper.CurrentDevice?.DisplayName}, IsUsbConnected: {_oobeSetupHelper.CurrentDevice?.IsUsbConnected}");
                }
            }
            _logger?.LogExit();
        }
    }
}
