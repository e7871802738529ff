using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
#if __IOS__
#elif __ANDROID__
#elif __MACOS__
#elif __WINDOWS__
#endif

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobePrinterConnectedViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private IOobeSetupHelper _oobeSetupHelper;
        private readonly ILogHelper _logger;
        private readonly IDeveloperSettings _devSettings;
        private OobeExtCommandEventArgs _oobeArgs;
        private string _printerModelName;
        private string _clientNetworkSsid;
        private string _printerSsid;
        private string _printerIp;
        IAppSettings _appSettings;
        private bool _isOptedIn;
        private bool _showUnsupportedMessage;
        private bool _deviceConnectionVerified;
        private bool _showDeviceConnectionError;
        private bool _showSmbPrinterModal;
        private string _bottomLineString;
        private bool _isNotWifi;
        private bool _waitingForData;
        private static bool _clicked;

        public OobePrinterConnectedViewModel(
            IDeviceManager deviceManager,
            IAppSettings appSettings,
            ILogHelper logger,
            IDeveloperSettings devSettings)
            : base(PageId.OobePrinterConnected)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _devSettings = devSettings ?? throw new ArgumentNullException(nameof(devSettings));
        }

        public string PrinterModelName
        {
            get { return _printerModelName; }
            set { SetProperty(ref _printerModelName, value); }
        }

        public string ClientNetworkSsid
        {
            get { return _clientNetworkSsid; }
            set { SetProperty(ref _clientNetworkSsid, value); }
        }

        public string PrinterSsidString
        {
            get { return _printerSsid; }
            set { SetProperty(ref _printerSsid, value); }
        }

        public string PrinterIpString
        {
            get { return _printerIp; }
            set { SetProperty(ref _printerIp, value); }
        }

        public bool IsOptedIn
        {
            get { return _isOptedIn; }
            set { SetProperty(ref _isOptedIn, value); }
        }

        public bool ShowUnsupportedMessage
        {
            get { return _showUnsupportedMessage; }
            set { SetProperty(ref _showUnsupportedMessage, value); }
        }

        public bool ShowDeviceConnectionError
        {
            get { return _showDeviceConnectionError; }
            set { SetProperty(ref _showDeviceConnectionError, value); }
        }

        public bool ShowSmbPrinterModal
        {
            get { return _showSmbPrinterModal; }
            set { SetProperty(ref _showSmbPrinterModal, value); }
        }

        public string BottomLineString
        {
            get { return _bottomLineString; }
            set { SetProperty(ref _bottomLineString, value); }
        }

        public bool IsNotWifi
        {
            get { return _isNotWifi; }
            set
            {
                _isNotWifi = value;
                OnPropertyChanged();
            }
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            _oobeArgs = oobeArgs;
            this._oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (this._oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(this._oobeSetupHelper));
            }
            this.HelperObject = this._oobeSetupHelper;
            this.ExtensionEventArgs = this._oobeArgs;
            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// NextButtonHandler for NextButton
        /// </summary>
        public async Task NextButtonHandler()
        {
            if (_clicked)
            {
                return;
            }

            DataCollector.Instance.SendSimpleUiEventAction(
                SimpleUiAction.ControlButtonClicked,
                DataCollector.Instance.CurrentScreen,
                "HardwareSetup-v01",
                "/",
                IsNotWifi ? "Ethernet" : "Wifi",
                "Continue");

            _clicked = true;
            try
            {
                _logger?.LogEnter();
                if (!this._oobeSetupHelper.ExitOobeSetup)
                {
                    WaitingForData = true;

                    if (_oobeArgs.LaunchFrom == OobeLaunchFrom.SptReconnect.ToString())
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        });
                        _logger?.LogExit("Going home from SptReconnect flow");
                        return;
                    }

                    if (!string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid)
                        && _oobeSetupHelper.CurrentDevice?.IsOnline == false)
                    {
                        var printerIPAddress = _oobeSetupHelper.CurrentDevice.IpAddress;

                        if (!string.IsNullOrEmpty(printerIPAddress))
                        {
                            var searchedDiscoverDevice = await _deviceManager.DeviceDiscoveryService.SearchByAddress(printerIPAddress);
                            if (searchedDiscoverDevice != null)
                            {
                                var deviceContract = new SmartAppDeviceDataContract(searchedDiscoverDevice);
                                _oobeSetupHelper.CurrentDevice.InitializeFrom(deviceContract);
                            }
                            else
                            {
                                _logger.LogError(() => $"SearchByAddress:{printerIPAddress} failed printer is not found");
                            }
                        }
                    }

                    if (!_oobeSetupHelper.IsDeviceSaved)
                    {
                        // save the device to the local storage if it is not saved already and check associatedness
                        await _oobeSetupHelper.CheckAssociatednessSaveDevice();
                    }

                    if (_devSettings.IsOfficeModeOn)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmpltNoOptIn;

                            WaitingForData = false;
                            _oobeSetupHelper.CurrentState = OobeProgressStates.OwsCmplt;
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        });
                        _logger?.LogExit();
                        return;
                    }

                    // check if the internet connection is there
                    int retries = 5;
                    bool okInternet = false;
                    while (!okInternet && --retries > 0)
                    {
                        okInternet = _oobeSetupHelper.ConnectionHelper.IsInternetAvailable();
                        if (!okInternet)
                        {
                            await Task.Delay(1000);
                        }
                    }

                    WaitingForData = false;

                    if (!okInternet)
                    {
                        _logger?.LogInfo("No Internet (we are on Wifi) cannot go to OWS");
                        IsOptedIn = false;
                        _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmpltNoInternet;

                        _oobeSetupHelper.GoHome(_oobeArgs);
                        return;
                    }

                    // Check if we are talking to the USB printer, if so we skip Defaults
                    if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.CurrentDevice.IsNetworkConnected == false &&
                    _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb)
                    {
                        _logger?.LogInfo("CurrentDevice is USB printer");
                        string printerIPAddress = string.Empty;
                        bool isUsbOnly = await _oobeSetupHelper.SetupUtils.CheckUsbOnlyDevice(_oobeSetupHelper.CurrentDevice, (value) =>
                        {
                            printerIPAddress = value;
                        });
                        if (!string.IsNullOrEmpty(printerIPAddress))
                        {
                            var searchedDiscoveredDevice = await _deviceManager.DeviceDiscoveryService.SearchByAddress(printerIPAddress);
                            if (searchedDiscoveredDevice != null)
                            {
                                _oobeSetupHelper.UsbSaveDevice = _oobeSetupHelper.CurrentDevice;
                                _oobeSetupHelper.CurrentDevice = new SmartAppDeviceDataContract(searchedDiscoveredDevice);
                                _oobeSetupHelper.NeedToSwitchBackToUSB = true;
                                _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.Usb2Netw + ",");
                            }
                            else
                            {
                                _logger.LogError(() => $"SearchByAddress:{printerIPAddress} failed");
                            }
                        }
                        if (!_oobeSetupHelper.NeedToSwitchBackToUSB)
                        {
                            if (isUsbOnly)
                            {
                                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                this.HelperObject = _oobeSetupHelper;
                                if (_oobeSetupHelper.CanCreateOwsSession)
                                {
                                    if (_oobeSetupHelper.OdFlow == true)
                                    {
                                        _oobeSetupHelper.GoToPage(PageId.OobeCheckOd, _oobeArgs);
                                    }
                                    else
                                    {
                                        _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                                    }
                                }
                                else
                                {
                                    await _oobeSetupHelper.GoHome(_oobeArgs);
                                }
                            }
                            else if (await _oobeSetupHelper.CheckPrinterBizModel())
                            {
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                this.HelperObject = _oobeSetupHelper;

                                if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.E2E)
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeUsbSoftLanding, _oobeArgs);
                                }
                                else if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.Flex && _oobeSetupHelper.PrinterBizModelOffer == 1)
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeFlexUsbToNetwork, _oobeArgs);
                                }
                                else
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeUsbToWifiRecommend, _oobeArgs);
                                }
                            }
                            else
                            {
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                this.HelperObject = _oobeSetupHelper;
                                _logger?.LogError("Could not get BizModel from cloudservices");
                                _oobeSetupHelper.GoToPage(PageId.OobeUsbToWifiRecommend, _oobeArgs);
                            }
                            _logger.LogExit(() => $"NeedToSwitchBackToUSB {_oobeSetupHelper.NeedToSwitchBackToUSB}");
                            return;
                        }
                    }
                    if(_oobeSetupHelper?.CurrentDevice != null)
                    {
                        var isCdmPrinter = await _oobeSetupHelper.CheckIfCdmPrinter();
                        _logger?.LogInfo(() => $"Check isCdmPrinter {isCdmPrinter}");
                    }
                    if (_oobeArgs.IsAppSmb == true || (_oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode") == true))
                    {
                        if (!await _deviceManager.DeviceOperationService.SetCdmSetupStatus(
                            _oobeSetupHelper.CurrentDevice,
                            (data) =>
                            {
                                var msg = JsonConvert.SerializeObject(data, Formatting.Indented);
                                _logger?.LogInfo(() => msg);
                            },
                            null /* clientCoordination */,
                            true /* setNetworkConfigCompleted */))
                        {
                            _logger?.LogError("SetCdmSetupStatus(setNetworkConfigCompleted) failed.");
                        }
                        
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;

                        this.HelperObject = _oobeSetupHelper;
                        _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(this.ThisPageId, PageSubId.None), _oobeArgs);
                        return;
                    }
                    await _oobeSetupHelper.CheckSmbOwsOptions(_oobeArgs, (showSmb) =>
                    {
                        ShowSmbPrinterModal = showSmb;
                    });
                }
            }
            finally
            {
                _clicked = false;
            }
        }

        public override async void CancelButtonHandler()
        {
            await UpdateAssociatedStatus();
            ShowCancelConfirmation = true;

            _oobeSetupHelper!.CancelEvent -= PrinterConnectedOnCancelEvent;
            _oobeSetupHelper.CancelEvent += PrinterConnectedOnCancelEvent;
        }

        public void DismissButtonHandler()
        {
            ShowUnsupportedMessage = false;
            IsOptedIn = false;
            _oobeSetupHelper.CurrentState = OobeProgressStates.DevUnsupported;
            _oobeSetupHelper.GoHome(_oobeArgs);
        }

        public async Task DoneHandler()
        {
            ShowSmbPrinterModal = false;

            await _oobeSetupHelper.RemovePrinterFromCarousel();

            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                WaitingForData = false;
                _oobeSetupHelper.GoHome(_oobeArgs);
            });
        }

        public async Task Initialize()
        {
            PrinterModelName = String.Empty;
            ClientNetworkSsid = String.Empty;

            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = String.Empty;

            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, cancelVisible: true, optionsVisible: false);

            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);

            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);

            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmplt;

            ShowCancelConfirmation = false;
            WaitingForData = true;
            _deviceConnectionVerified = false;

            IsOptedIn = _oobeSetupHelper.CanCreateOwsSession;
            _logger?.LogInfo(() => $"CanCreateOwsSession={IsOptedIn}");
            if (!IsOptedIn)
            {
                _logger?.LogError("CanCreateOwsSession can be false only for OEM");
            }

            if (_oobeArgs.LaunchFrom == OobeLaunchFrom.SptReconnect.ToString())
            {
                BottomLineString = _resourceInstance.GetString("PrinterConnectedBody/Text");
            }
            else
            {
                BottomLineString = _resourceInstance.GetString((IsOptedIn) ? "ConnectionDoneDesc/Text" : "PrinterConnectedNoOptIn/Text");
            }
            //PrinterModelName: This is if aquiring DDC directly from printer
            if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
            {
                PrinterModelName = _oobeSetupHelper.DiscoveredPrinterInfo.ModelName;
            }
            else if (_oobeSetupHelper.CurrentDevice != null)
            {
                PrinterModelName = _oobeSetupHelper.CurrentDevice.ModelName;
            }
            else //V4S
            {
                PrinterModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
            }
            UpdateClientNetwork();

            // It is expected that all supported printer model names are prefixed with 'IXVEVO ' or 'Velvito'
            if (!string.IsNullOrEmpty(PrinterModelName))
            {
                bool modelSupported = false;
                if (!PrinterModelName.StartsWith("IXVEVO ", StringComparison.Ordinal) && !PrinterModelName.StartsWith("Velvito", StringComparison.Ordinal))
                {
                    PrinterModelName = "IXVEVO " + PrinterModelName;
                    if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
                    {
                        _oobeSetupHelper.DiscoveredPrinterInfo.ModelName = PrinterModelName;
                        if (!string.IsNullOrEmpty(_oobeSetupHelper.DiscoveredPrinterInfo.ModelSeriesName) && (!_oobeSetupHelper.DiscoveredPrinterInfo.ModelSeriesName.StartsWith("UNSUPPORTED")) && !_oobeSetupHelper.DiscoveredPrinterInfo.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal))
                        {
                            _oobeSetupHelper.DiscoveredPrinterInfo.ModelSeriesName = "IXVEVO " + _oobeSetupHelper.DiscoveredPrinterInfo.ModelSeriesName;
                        }
                    }
                    else if (_oobeSetupHelper.CurrentDevice != null)
                    {
                        _oobeSetupHelper.CurrentDevice.ModelName = PrinterModelName;
                        if (!string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelSeriesName) && (!_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED")) && !_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal))
                        {
                            _oobeSetupHelper.CurrentDevice.ModelSeriesName = "IXVEVO " + _oobeSetupHelper.CurrentDevice.ModelSeriesName;
                        }
                    }
                    else
                    {
                        _oobeSetupHelper.NetworkPrinterDisplayName = PrinterModelName;
                    }
                }
                _logger?.LogInfo(() => $"CheckSupportedModel={PrinterModelName}");
                modelSupported = await _deviceManager.CharacteristicsService.IsModelSupported(PrinterModelName);

                if (!modelSupported && _oobeSetupHelper.CurrentDevice != null)
                {
                    if (PrinterModelName != _oobeSetupHelper.CurrentDevice.ModelName)
                    {
                        _logger?.LogInfo(() => $"CheckSupportedModel ddc ModelName={_oobeSetupHelper.CurrentDevice.ModelName}");
                        modelSupported = await _deviceManager.CharacteristicsService.IsModelSupported(_oobeSetupHelper.CurrentDevice.ModelName);
                    }

                    if (!modelSupported && (PrinterModelName != _oobeSetupHelper.CurrentDevice.ModelSeriesName))
                    {
                        _logger?.LogInfo(() => $"CheckSupportedModel ddc ModelSeriesName={_oobeSetupHelper.CurrentDevice.ModelSeriesName}");
                        modelSupported = await _deviceManager.CharacteristicsService.IsModelSupported(_oobeSetupHelper.CurrentDevice.ModelSeriesName);
                    }
                    // if model is not supported let's ask again to prodinfo
                    if (!modelSupported)
                    {
                        _logger?.LogInfo("CheckSupportedModel call getProductInfo");
                        await GetConnectedProductInfo(_oobeSetupHelper.CurrentDevice, value => { modelSupported = value; });
                    }
                }

                _logger?.LogInfo($"modelSupported : {modelSupported} ");
                
                if(_oobeSetupHelper.CurrentDevice != null)
                {
                    await ModelSupportedHandler(modelSupported);
                }
                else { _logger?.LogError("CurrentDevice null!!!"); }
            }
            else    
            {
                _logger?.LogInfo("CheckSupportedModel is empty");
            }
            WaitingForData = false;
        }

        private async Task<bool> GetConnectedProductInfo(SmartAppDeviceDataContract device, Action<bool> setModelSupported)
        {
            _logger?.LogEnter();
            bool succeeded = false;
            bool supported = false;
            if (device != null)
            {
                succeeded = false;
                supported = false;
                ProductInfoContainer setProductInfoContainer = null;

                var retries = 3;
                while (!succeeded && --retries >= 0)
                {
                    succeeded = await _deviceManager.DeviceOperationService.GetProductInfo(device, (productInfo) =>
                    {
                        setProductInfoContainer = productInfo;
                    });
                    _logger?.LogInfo(() => $"succeeded:{succeeded}, retry count:{retries}");
                    if(!succeeded)
                    {
                        await Task.Delay(500);
                    }
                }

                if (succeeded && setProductInfoContainer != null)
                {
                    _deviceConnectionVerified = true;
                    _oobeSetupHelper.CurrentDevice.ModelName = setProductInfoContainer.ModelName;
                    _oobeSetupHelper.CurrentDevice.ModelSeriesName = setProductInfoContainer.ModelNameFamily;

                    if (!_oobeSetupHelper.CurrentDevice.ModelName.StartsWith("IXVEVO ", StringComparison.Ordinal))
                    {
                        _oobeSetupHelper.CurrentDevice.ModelName = "IXVEVO " + _oobeSetupHelper.CurrentDevice.ModelName;
                    }
                    if (!string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.ModelSeriesName) && !_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.Ordinal) && !_oobeSetupHelper.CurrentDevice.ModelSeriesName.StartsWith("UNSUPPORTED"))
                    {
                        _oobeSetupHelper.CurrentDevice.ModelSeriesName = "IXVEVO " + _oobeSetupHelper.CurrentDevice.ModelSeriesName;
                    }

                    supported = await _deviceManager.CharacteristicsService.IsModelSupported(_oobeSetupHelper.CurrentDevice?.ModelSeriesName);

                    if (!supported && PrinterModelName != setProductInfoContainer.ModelName)
                    {
                        _logger?.LogInfo(() => $"CheckSupportedModel new ModelName={_oobeSetupHelper.CurrentDevice.ModelName}");
                        supported = await _deviceManager.CharacteristicsService.IsModelSupported(_oobeSetupHelper.CurrentDevice.ModelName);
                    }

                    if (!supported && (PrinterModelName != setProductInfoContainer.ModelNameFamily))
                    {
                        _logger?.LogInfo(() => $"CheckSupportedModel new ModelNameFamily={setProductInfoContainer.ModelNameFamily}");
                        supported = await _deviceManager.CharacteristicsService.IsModelSupported(setProductInfoContainer.ModelNameFamily);
                    }
                }
                else
                {
                    _logger?.LogError("GetProductInfo failed");
                    _deviceConnectionVerified = false;
                }
                setModelSupported(supported);
                _logger?.LogExit(() => $"succeeded:{succeeded}, modelSupported:{supported}, deviceConnectionVerified : {_deviceConnectionVerified}");
            }
            return succeeded;
        }

        private async Task ModelSupportedHandler(bool supported)
        {
            _logger?.LogEnter(() => $"modelSupported:{supported}");

            var WifiDirectPrinterNoInternet = _resourceInstance?.GetString("PrinterConnectionFailedBody1/Text");
            if (WifiDirectPrinterNoInternet != null && WifiDirectPrinterNoInternet.Contains("{0}"))
            {
                WifiDirectPrinterNoInternet = WifiDirectPrinterNoInternet.Replace("{0}", ClientNetworkSsid ?? "");
            }

            PrinterSsidString = WifiDirectPrinterNoInternet;

            string printerIpString = _resourceInstance?.GetString("PrinterConnectionFailedBody3/Text");
            if (printerIpString != null && printerIpString.Contains("{0}"))
            {
                printerIpString = printerIpString.Replace("{0}", _oobeSetupHelper.CurrentDevice?.IpAddress ?? "");
            }
            PrinterIpString = printerIpString;
            if (supported)
            {
                bool connected = false;

                if (_deviceConnectionVerified)
                {
                    connected = true;   // because GetProductInfo worked
                }
                else
                {
                    var retries = 3;
                    // check device connection by the helper
                    while (!connected && --retries >= 0)
                    {
                        connected = await _oobeSetupHelper.ConnectionHelper.VerifyDeviceConnection(_oobeSetupHelper.CurrentDevice);
                        _logger?.LogInfo(() => $"connected:{connected}, retry count:{retries}");
                        if (!connected)
                        {
                            await Task.Delay(500);
                        }
                    }
                }

                if (connected)
                {
                    await _oobeSetupHelper.SaveRecentSelectedItem();
                    _oobeSetupHelper.CheckAssociatednessSaveDevice();
                }
                else
                {
                    ShowDeviceConnectionError = true;
                    _logger?.LogInfo("model supported and device connection failed");
                }
            }
            else
            {
                if (_deviceConnectionVerified)
                {
                    ShowUnsupportedMessage = true;
                }
                else
                {
                    ShowDeviceConnectionError = true;
                }
                _logger?.LogInfo($"model not supported. deviceConnectionVerified : {_deviceConnectionVerified}," +$"ShowUnsupportedMessage : {ShowUnsupportedMessage}, ShowDeviceConnectionError : {ShowDeviceConnectionError}");
            }

            _logger?.LogExit();
        }

        public async Task TryAgainButtonHandler()
        {
            WaitingForData = true;
            _deviceConnectionVerified = false;
            ShowDeviceConnectionError = false;
            IsOptedIn = false;
            bool modelSupported = false;
            await GetConnectedProductInfo(_oobeSetupHelper.CurrentDevice, value => { modelSupported = value; });
            await ModelSupportedHandler(modelSupported);
            WaitingForData = false;
        }

        public void ExitSetupButtonHandler()
        {
            _deviceConnectionVerified = false;
            ShowDeviceConnectionError = false;
            IsOptedIn = false;
            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmpltNoConnection;

            _oobeSetupHelper.GoHome(_oobeArgs);
        }

        private void UpdateClientNetwork()
        {
            if (!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid) &&
                _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Wifi)
            {
                if (!string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
                {
                    ClientNetworkSsid = _oobeSetupHelper.UserEnteredSsid;
                }
                else if (_oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID != null &&
                         _oobeSetupHelper.ConnectedWifiNetworkInfo.SSID != _oobeSetupHelper.ConnectedSsid)
                {
                    ClientNetworkSsid = _oobeSetupHelper.ConnectedWifiNetworkInfo.SSID;
                }
                else
                {
                    ClientNetworkSsid = _oobeSetupHelper.ConnectedSsid;
                }
            }
            else if (_oobeSetupHelper.IsEthernetOnly)
            {
                if (!string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
                {
                    ClientNetworkSsid = _oobeSetupHelper.UserEnteredSsid;
                }
                else if (_oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID != null)
                {
                    ClientNetworkSsid = _oobeSetupHelper.ConnectedWifiNetworkInfo.SSID;
                }
            }
            else if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.CurrentDevice.IsNetworkConnected == true)
            {
                if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                {
                    IsNotWifi = true;
                    ClientNetworkSsid = _resourceInstance.GetString("ConnectedToEthernet/Text");
                }
                else if (_oobeSetupHelper.ConnectionTypeSelected != ConnectionType.Wifi)
                {
                    IsNotWifi = true;
                    if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb || _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb)
                    {
                        ClientNetworkSsid = _resourceInstance.GetString("ConnectedToUsb/Text");
                    }
                    else if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Ethernet)
                    {
                        ClientNetworkSsid = _resourceInstance.GetString("ConnectedToEthernet/Text");
                    }
                }
                    
            }
            else
            {
                IsNotWifi = true;
                ClientNetworkSsid = _resourceInstance.GetString("ConnectedToUsb/Text");
            }
            
            DataCollector.Instance.SendSimpleUiEventAction(
                SimpleUiAction.ScreenDisplayed,
                DataCollector.Instance.CurrentScreen,
                "HardwareSetup-v01",
                "/",
                IsNotWifi ? "Ethernet" : "Wifi");
        }

        public void PrinterConnectedOnCancelEvent(object sender, Object o)
        {
            _logger?.LogEnter(() => $"Cancelling before OWS old:{_oobeSetupHelper.NumberOfOobeFlowEntries}");

            if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.CanCreateOwsSession == true)
            {
                if (_oobeSetupHelper.CurrentDevice.OobeFlowEntries >= 1)
                {
                    _oobeSetupHelper.CurrentDevice.OobeFlowEntries--;
                    _oobeSetupHelper.DeviceManager.SaveApplicationDevicesAsync();
                }
            }

            DataCollector.Instance.SendSimpleUiEventAction(
                SimpleUiAction.ControlButtonClicked,
                DataCollector.Instance.CurrentScreen,
                "HardwareSetup-v01",
                "/",
                controlName: "ExitSetup");

            _logger?.LogExit();

        }
    }
}
