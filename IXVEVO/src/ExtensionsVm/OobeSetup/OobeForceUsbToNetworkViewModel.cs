/*
 * A view model for an out-of-box setup page that moves a printer from USB onto a network, by Wi-Fi
 * or by Ethernet. Initialize must run first: it captures the event args and the shared setup
 * helper, resets every flag, then sorts the printer into Ethernet-only, Wi-Fi-and-Ethernet or
 * Wi-Fi-only. When only one option exists it preselects that option and hides the radio buttons.
 * RadioButtonHandler turns the user's radio choice into selection flags and enables Continue.
 * NextButtonHandler awaits a network check, writes the chosen connection into the helper, sends a
 * data-collection event and navigates to the next page.
 */
namespace IXVEVO.ExtensionsVm.OobeSetup {
	using System;
	using IXVEVO.ExtensionsVm.OobeSetup;
	using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
	using Jarvis.DeviceSvcs;
	using System.Linq;
	using ExtensionViewModels.CommonUi;
	using DataCollection;
	using HPResourceInstance.Abstractions;
	using Jarvis.Logger;

	public class OobeForceUsbToNetworkViewModel : OobeBaseUsbToNetworkViewModel {

		private readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance;

		public OobeForceUsbToNetworkViewModel(IDeviceManager deviceManager, ILogHelper logger) :base(PageId.OobeForceUsbToNetwork, deviceManager, logger) {
			_deviceManager = deviceManager;
			_logger = logger;
			// Supplies the localized page titles that Initialize picks by printer type.
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.HPSmartAppChimera);
		}

		private readonly ILogHelper _logger;
		/// <summary>
		/// Taken from ExtensionEventArgs in Initialize, and passed to every GoToPage call with the
		/// updated helper attached.
		/// </summary>
		private OobeExtCommandEventArgs _oobeArgs;

		private string _header;

		public string Title {
			get {
				return _title;
			}
			set {
				SetProperty(ref _title, value, nameof(Title));
			}
		}

		public string Body {
			get {
				return _body;
			}
			set {
				SetProperty(ref _body, value, nameof(Body));
			}
		}

		private bool _isWifiSelection;
		private bool _isEthernetSelection;
		private bool _ethernetRb;
		private bool _wifiRb;
		private bool _showEthernet;
		private bool _showWifi;
		private bool _isPrinterWifiOnly;
		private bool _isPrinterWifiAndEthernet;
		private string _title;
		private string _body;
		private bool _isPrinterEthernetOnly;
		/// <summary>
		/// Set by Initialize to "EthernetOnly", "WifiAndEthernet" or "WifiOnly", and sent with
		/// every data-collection event from this page.
		/// </summary>
		string _printerSupportTypeForDC;
		public bool IsEthernetSelection {
			get {
				return _isEthernetSelection;
			}
			set {
				SetProperty(ref _isEthernetSelection, value, nameof(IsEthernetSelection));
			}
		}

		public bool IsWifiSelection {
			get {
				return _isWifiSelection;
			}
			set {
				SetProperty(ref _isWifiSelection, value, nameof(IsWifiSelection));
			}
		}

		public bool WifiSelected {
			get {
				return _wifiRb;
			}
			set {
				SetProperty(ref _wifiRb, value, nameof(WifiSelected));
			}
		}

		public bool EthernetSelected {
			get {
				return _ethernetRb;
			}
			set {
				SetProperty(ref _ethernetRb, value, nameof(EthernetSelected));
			}
		}

		public bool ShowEthernet {
			get {
				return _showEthernet;
			}
			set {
				SetProperty(ref _showEthernet, value, nameof(ShowEthernet));
			}
		}

		public bool ShowWifi {
			get {
				return _showWifi;
			}
			set {
				SetProperty(ref _showWifi, value, nameof(ShowWifi));
			}
		}

		public bool IsPrinterEthernetOnly {
			get {
				return _isPrinterEthernetOnly;
			}
			set {
				SetProperty(ref _isPrinterEthernetOnly, value, nameof(IsPrinterEthernetOnly));
			}
		}

		public bool IsPrinterWifiOnly {
			get {
				return _isPrinterWifiOnly;
			}
			set {
				SetProperty(ref _isPrinterWifiOnly, value, nameof(IsPrinterWifiOnly));
			}
		}

		public bool IsPrinterWifiAndEthernet {
			get {
				return _isPrinterWifiAndEthernet;
			}
			set {
				SetProperty(ref _isPrinterWifiAndEthernet, value, nameof(IsPrinterWifiAndEthernet));
			}
		}

		/// <summary>
		/// Because this is async void, a caller cannot await it or catch its exceptions. Nothing
		/// happens once the helper reports ExitOobeSetup.
		/// </summary>
		public async void NextButtonHandler() {
			if (!_oobeSetupHelper.ExitOobeSetup) {
				bool okToContinue = false;
				var success = await CheckNetworks();
				// WifiSelected is tested here, but the navigation below tests IsWifiSelection,
				// which only RadioButtonHandler sets. For a Wi-Fi-only printer the radio handler
				// never runs, so the navigation also tests IsPrinterWifiOnly.
				if (WifiSelected) {
                    if (success)
                    {
						okToContinue = true;
					}
				} else if (EthernetSelected || IsPrinterEthernetOnly) {
					_logger?.LogInfo(() => $"EthernetSelected ssid:{_oobeSetupHelper.ConnectedSsid} wifiNetw:{_oobeSetupHelper.ConnectedWifiNetworkInfo}");
					if (success) {
						if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid) || (_oobeSetupHelper.ConnectedWifiNetworkInfo == null) || HasMultipleNetworks) {
							okToContinue = true;
						} 
					} 

					// The network error is raised only when the internet error is not already
					// showing, so the two panels never stack.
					if(!okToContinue && !ShowInternetError) {
                        _logger?.LogInfo(() => $"ShowNetworkError is setting as true : success:{success}, ConnectedSsid:{_oobeSetupHelper?.ConnectedSsid}, Is ConnectedWifiNetworkInfo null:{_oobeSetupHelper.ConnectedWifiNetworkInfo == null} HasMultipleNetworks:{HasMultipleNetworks}", true);
					    ShowNetworkError = true;
					}
				} 
				if (okToContinue) {
					if (IsWifiSelection || IsPrinterWifiOnly) {
                        // The Wi-Fi path records TempUsb as the connection type, while
                        // PrinterConnection is set to UsbToWifi.
                        _oobeSetupHelper.ConnectionTypeSelected = Abstractions.ConnectionType.TempUsb;
                        _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.ForceWifi.ToString() + ",");

                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbToWifi;
                        _oobeSetupHelper.IsUsbToWifi = true;
                        _oobeSetupHelper.IsUsbToEthernet = false;
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
						HelperObject = _oobeSetupHelper;

						DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", _printerSupportTypeForDC, "ContinueWifi");

                        // Without a known SSID the user must pick a network and password;
                        // otherwise the flow goes straight to the printer-network page.
                        if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid)) {
							_oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
						} else {
							_oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, _oobeArgs);
						}
					} else if (IsEthernetSelection || IsPrinterEthernetOnly) {
						DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", _printerSupportTypeForDC, "ContinueEthernet");
						_oobeSetupHelper.ConnectionTypeSelected = Abstractions.ConnectionType.Ethernet;
						_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.ForceEth.ToString() + ",");

						_oobeSetupHelper.PrinterConnection = PrinterConnectionType.Ethernet;
						_oobeSetupHelper.IsUsbToWifi = false;
						_oobeSetupHelper.IsUsbToEthernet = true;
						_oobeArgs.OobeSetupHelper = _oobeSetupHelper;
						HelperObject = _oobeSetupHelper;

						_oobeSetupHelper.GoToPage(PageId.OobeConnectionEthernet, _oobeArgs);
					}
				}
			}
		}


		/// <summary>
		/// The args and helper are captured only while the fields are null, so repeated calls keep
		/// the first values. The cast throws if HelperObject holds another type.
		/// </summary>
		public void Initialize() {
			base.Initialize();
			if (_oobeArgs == null) {
				_oobeArgs = ExtensionEventArgs;
			}

			if (_oobeSetupHelper == null) {
				_oobeSetupHelper = (OobeSetupHelper)HelperObject;
			}

			WifiSelected = false;
			EthernetSelected = false;
			ShowEthernet = false;
			ShowWifi = false;
			IsWifiSelection = false;
			IsEthernetSelection = false;
			EnableContinueButton = false;
			ShowInternetError = false;
			ShowNetworkError = false;
			IsPrinterWifiAndEthernet = false;
			IsPrinterWifiOnly = false;
			IsPrinterEthernetOnly = false;
			ShowRadioButtons = true;
			_showEthernet = _oobeSetupHelper.PrinterHasEthernetPort;

			
			// Ethernet-only means the printer has an Ethernet port but does not support Wi-Fi.
			IsPrinterEthernetOnly = _oobeSetupHelper.PrinterHasEthernetPort && !_oobeSetupHelper.PrinterSupportsWifi;
			if (IsPrinterEthernetOnly) {
				Title = _resourceInstance.GetString("ForceUsbToNetworkTitle-ethOnly/Text");
				EthernetSelected = true;
				ShowEthernet = true;
				_printerSupportTypeForDC = "EthernetOnly";
			} else if (_showEthernet) {
				IsPrinterWifiAndEthernet = true;
				Title = _resourceInstance.GetString("ForceUsbToNetworkTitle/Text");
				ShowWifi = true;
				ShowEthernet = true;
				_printerSupportTypeForDC = "WifiAndEthernet";
			} else {
				IsPrinterWifiOnly = true;
				Title = _resourceInstance.GetString("ForceUsbToNetworkTitle-wifiOnly/Text");
				WifiSelected = true;
				ShowWifi = true;
				_printerSupportTypeForDC = "WifiOnly";
			}
			OnPropertyChanged(nameof(ShowWifi));
			OnPropertyChanged(nameof(ShowEthernet));
			// A preselection happens only in the single-option branches, so the radio buttons are
			// hidden just for those printers.
			if (EthernetSelected || WifiSelected) {
				ShowRadioButtons = false;
			}

			DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", _printerSupportTypeForDC);
		}

		/// <summary>
		/// Reads the bound radio values. If both are somehow true, Wi-Fi wins; if neither is true,
		/// Continue is disabled.
		/// </summary>
		public void RadioButtonHandler() {
			if (WifiSelected) {
				IsWifiSelection = true;
				IsEthernetSelection = false;
				EnableContinueButton = true;
			} else if (EthernetSelected) {
				IsWifiSelection = false;
				IsEthernetSelection = true;
				EnableContinueButton = true;
			} else {
				EnableContinueButton = false;
			}
		}

		/// <summary>
		/// Dismisses the internet error panel so the user can press Continue again.
		/// </summary>
		public void RetryHandler() {
			if(ShowInternetError) {
				ShowInternetError = false;
			}
		}

        /// <summary>
        /// Dismisses the network error that NextButtonHandler raises when an Ethernet continue is
        /// refused.
        /// </summary>
        public void NetworkErrorOkHandler()
        {
            if (ShowNetworkError)
            {
                ShowNetworkError = false;
            }
        }

    }
}
