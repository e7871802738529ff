using System;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.SetupUtils.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using System.Timers;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionViewModels;
using System.Linq;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json;
using IXVEVO.Jarvis.ServiceRouting;
using System.Security.Policy;
using IXVEVO.Jarvis.SysUtils;
using System.Net.Http;
using IXVEVO.DataCollection;
using System.Net.NetworkInformation;


#pragma warning disable SA1516 // Elements should be separated by blank line

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Content view model for OobeFlexUsbToNetwork.
    /// </summary>
    public class OobeFlexUsbToNetworkViewModel : OobeBaseUsbToNetworkViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private ISetupUtils _setupUtils;
        private readonly ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private string _header;
        private bool _isWifiSelection;
        private bool _isEthernetSelection;
        private bool _isUsbSelection;
        private bool _ethernetRb;
        private bool _wifiRb;
        private bool _usbRb;
        private bool _showEthernet;

        /// <summary>
        /// Constructor for OobeFlexUsbToNetworkViewModel.
        /// </summary>
        /// <param name="deviceManager">Device Manager for use in OobeBaseUsbToNetworkViewModel.</param>
        /// <param name="setupUtils">Service to check if internet reachable.</param>
        /// <param name="logger">Loging utility.</param>
        public OobeFlexUsbToNetworkViewModel(IDeviceManager deviceManager, ISetupUtils setupUtils, ILogHelper logger)
            : base(ExtensionViewModels.CommonUi.PageId.OobeFlexUsbToNetwork, deviceManager, logger)
        {
            this._deviceManager = deviceManager;
            this._logger = logger;
            this._setupUtils = setupUtils;
        }

        /// <summary>
        /// Gets or sets if the Printer supports the Flex to Ethernet connection option
        /// </summary>
        public bool IsEthernetSelection
        {
            get
            {
                return _isEthernetSelection;
            }

            set
            {
                SetProperty(ref _isEthernetSelection, value);
            }
        }

        /// <summary>
        /// Gets or sets if the Printer supports the Flex to Wifi connection option
        /// </summary>
        public bool IsWifiSelection
        {
            get
            {
                return _isWifiSelection;
            }

            set
            {
                SetProperty(ref _isWifiSelection, value);
            }
        }

        /// <summary>
        /// Gets or sets if the Printer supports the Flex to Usb connection option
        /// </summary>
        public bool IsUsbSelection
        {
            get
            {
                return _isUsbSelection;
            }

            set
            {
                SetProperty(ref _isUsbSelection, value);
            }
        }

        /// <summary>
        /// Gets or sets if the user has selected the Wifi connection option
        /// </summary>
        public bool WifiSelected
        {
            get
            {
                return _wifiRb;
            }

            set
            {
                SetProperty(ref _wifiRb, value);
            }
        }

        /// <summary>
        /// Gets or sets if the user has selected the Ethernet connection option
        /// </summary>
        public bool EthernetSelected
        {
            get
            {
                return _ethernetRb;
            }

            set
            {
                SetProperty(ref _ethernetRb, value);
            }
        }

        /// <summary>
        /// Gets or sets if the user has selected the Usb connection option
        /// </summary>
        public bool UsbSelected
        {
            get
            {
                return _usbRb;
            }

            set
            {
                SetProperty(ref _usbRb, value);
            }
        }

        /// <summary>
        /// Gets or sets if the Ethernet description should be displayed
        /// </summary>
        public bool ShowEthernet
        {
            get
            {
                return _showEthernet;
            }

            set
            {
                SetProperty(ref _showEthernet, value);
            }
        }

        /// <summary>
        /// Handler called when the user selects continue.No connectin or select WiFi
        /// </summary>
        public async void NextButtonHandler()
        {
            // Nothing below runs once the helper has been told to leave setup, so no analytics
            // event, progress state or page change is recorded after exit.
            if (_oobeSetupHelper.ExitOobeSetup)
            {
                // Need to check all the "Exit" cases before sending COutinue button analytics. 
                return;
            }

            var okToContinue = false;
            if (UsbSelected)
            {
                okToContinue = true;
            }
            else
            {
                // CheckNetworks updates the connected SSID, Wi-Fi info and HasMultipleNetworks
                // that the Ethernet test and the Wi-Fi routing below read, so it must run first.
                var success = await this.CheckNetworks();

                if (WifiSelected)
                {
                    if (success)
                    {
                        okToContinue = true;
                    }
                }
                else if (EthernetSelected)
                {
                    _logger?.LogInfo(LogLevel.Debug, () => $"EthernetSelected ssid:{_oobeSetupHelper.ConnectedSsid} wifiNetw:{_oobeSetupHelper.ConnectedWifiNetworkInfo}");
                    if (success)
                    {
                        // Ethernet is accepted only when the computer is not tied to a single
                        // Wi-Fi network: no SSID, no Wi-Fi info, or more than one network present.
                        if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid) || _oobeSetupHelper.ConnectedWifiNetworkInfo == null || HasMultipleNetworks)
                        {
                            okToContinue = true;
                        }
                    }

                    // The network error is skipped while the internet error dialog is already up,
                    // so the two dialogs never show together.
                    if (!okToContinue && !this.ShowInternetError)
                    {
                        _logger?.LogInfo(LogLevel.Debug, () => $"ShowNetworkError is setting as true : success:{success}, ConnectedSsid:{_oobeSetupHelper?.ConnectedSsid}, Is ConnectedWifiNetworkInfo null:{_oobeSetupHelper.ConnectedWifiNetworkInfo == null} HasMultipleNetworks:{HasMultipleNetworks}", true);
                        this.ShowNetworkError = true;
                    }
                }
            }

            if (okToContinue)
            {
                // The route follows the Is*Selection flags set by RadioButtonHandler, and each
                // selection branch repeats the state, connection and args updates so the next page
                // sees them.
                if (IsUsbSelection)
                {
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.FlexUsb + ",");

                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;

                    // also test if usb is connected at this time, and if so, just go to Usb install and whack Ows?
                    if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.CurrentDevice.IsUsbConnected)
                    {
                        // The == true comparison treats missing DeveloperSettings the same as the
                        // feature being off.
                        if (!_oobeArgs.IsAppSmb && _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode") == true)
                        {
                            // app is not SMB and Seahawk mode is enabled and usb installed printer is already connected, whack Ows and do TCP connect
                            AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                            {
                                await _oobeSetupHelper.SetFlagsForSkipUsbToNetwork();
                            });

                            _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, ExtensionViewModels.CommonUi.PageSubId.None), _oobeArgs);
                        }
                        else
                        {
                            // app is SMB or Seahawk mode is disabled and usb installed printer is already connected, tell printer to start Ows?
                            if (_oobeSetupHelper.CanCreateOwsSession)
                            {
                                 // The USB analytics event is sent only when an OWS session can be
                                 // created, just before the page change.
                                 DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, "ContinueWithUsb", null, null);
                                if (_oobeSetupHelper.OdFlow)
                                {
                                    _oobeSetupHelper.GoToPage(ExtensionViewModels.CommonUi.PageId.OobeCheckOd, _oobeArgs);
                                }
                                else
                                {
                                    _oobeSetupHelper.GoToPage(ExtensionViewModels.CommonUi.PageId.OobeStartOws, _oobeArgs);
                                }
                            }
                            else
                            {
                                // When no OWS session can be created, the state is recorded as a
                                // USB OWS failure before returning home.
                                _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailUsb;
                                _oobeSetupHelper.GoHome(_oobeArgs);
                            }
                        }

                        // Once a connected USB device has been routed, the method stops. With USB
                        // chosen but no device connected, it falls through to the checks below,
                        // and since IsUsbSelection excludes the other two flags, no page is
                        // opened.
                        return;
                    }
                }

                if (IsWifiSelection)
                {
                    // Wi-Fi setup goes over a temporary USB link, recorded as TempUsb, while
                    // PrinterConnection and IsUsbToWifi record Wi-Fi as the target.
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.TempUsb;
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.FlexWifi + ",");
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbToWifi;
                    _oobeSetupHelper.IsUsbToWifi = true;
                    _oobeSetupHelper.IsUsbToEthernet = false;
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, "ConnectToWifi", null, null);
                    // Without an SSID the host is not on Wi-Fi, so the user is asked for a network
                    // and password. Otherwise setup goes on with the host's current network.
                    if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                    {
                        _oobeSetupHelper.GoToPage(ExtensionViewModels.CommonUi.PageId.OobeSelectWifiPassword, _oobeArgs);
                    }
                    else
                    {
                        _oobeSetupHelper.GoToPage(ExtensionViewModels.CommonUi.PageId.OobePrinterNetwork, _oobeArgs);
                    }
                }
                else if (IsEthernetSelection)
                {
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.FlexEth + ",");
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.Ethernet;
                    _oobeSetupHelper.IsUsbToWifi = false;
                    _oobeSetupHelper.IsUsbToEthernet = true;
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    _oobeSetupHelper.GoToPage(ExtensionViewModels.CommonUi.PageId.OobeConnectionEthernet, _oobeArgs);
                }
            }
        }

        /// <summary>
        /// Method that initiates view variables when the content is displayed.
        /// </summary>
        public void Initialize()
        {
            base.Initialize();

            // Args and helper are taken only on the first display, so later calls keep the
            // instances already held.
            if (_oobeArgs == null)
            {
                _oobeArgs = ExtensionEventArgs as OobeExtCommandEventArgs;
            }

            if (_oobeSetupHelper == null)
            {
                _oobeSetupHelper = HelperObject as IOobeSetupHelper;
            }

            // Every selection, button and dialog flag is cleared so that a return to this page
            // starts with nothing chosen and Continue disabled.
            WifiSelected = false;
            EthernetSelected = false;
            UsbSelected = false;
            IsWifiSelection = false;
            IsEthernetSelection = false;
            IsUsbSelection = false;
            EnableContinueButton = false;
            ShowInternetError = false;
            ShowNetworkError = false;
        }

        /// <summary>
        /// Method that determines the Ethernet port logic
        /// </summary>
        public void CheckEthernet()
        {
            ShowEthernet = _oobeSetupHelper.PrinterHasEthernetPort;
        }

        /// <summary>
        /// Method that handles the use changing the radio button selection
        /// </summary>
        public void RadioButtonHandler()
        {
            // Wi-Fi is checked first, then Ethernet, then USB, so if several *Selected flags are
            // true the earliest one wins.
            if (WifiSelected)
            {
                IsWifiSelection = true;
                IsEthernetSelection = false;
                IsUsbSelection = false;
                EnableContinueButton = true;
            }
            else if (EthernetSelected)
            {
                IsWifiSelection = false;
                IsEthernetSelection = true;
                IsUsbSelection = false;
                EnableContinueButton = true;
            }
            else if (UsbSelected)
            {
                IsWifiSelection = false;
                IsEthernetSelection = false;
                IsUsbSelection = true;
                EnableContinueButton = true;
            }
            else
            {
                // With nothing selected the Is*Selection flags are left as they were, but Continue
                // stays disabled.
                EnableContinueButton = false;
            }
        }

        /// <summary>
        /// Method called when the user selectes the Retry button in the Network Connection Dialog.
        /// </summary>
        public void RetryHandler()
        {
            if (ShowInternetError)
            {
                ShowInternetError = false;
            }
        }

        /// <summary>
        /// Method called when the user selectes the Ok button in the could not find wifi netowrk Connection Dialog.
        /// </summary>
        public void NetworkErrorOkHandler()
        {
            if (ShowNetworkError)
            {
                ShowNetworkError = false;
            }
        }

        /// <summary>
        /// Method called when the user selects the Wireless/ Wi-Fi Option
        /// </summary>
        public void WifiSelectedHandler()
        {
            // This ConnectToWifi event is sent before any check. A successful Wi-Fi continue sends
            // the same event again from NextButtonHandler, so one selection can log it twice.
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, "ConnectToWifi", null, null);
            WifiSelected = true;
           
            this.RadioButtonHandler();
            // Choosing an option continues right away with no separate Continue press.
            if (EnableContinueButton)
            {
                NextButtonHandler();
            }
        }

        /// <summary>
        /// Method called when the user selects the Usb Option
        /// </summary>
        public void UsbSelectedHandler()
        {
            // This ContinueWithUsb event is sent before any check. With a USB device connected and
            // an OWS session possible, NextButtonHandler sends the same event again.
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, "ContinueWithUsb", null, null);
            UsbSelected = true;
            this.RadioButtonHandler();
            if (EnableContinueButton)
            {
                NextButtonHandler();
            }
        }
    }
}
