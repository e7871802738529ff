/*
 * Drives the page that lists the Wi-Fi networks a USB-connected printer can see and lets the user
 * choose one. FirstTimeInit must run first: it stores the args and setup helper that every other
 * member reads. Initialize configures the shell title bar and loads the list.
 * PopulateWifiNetworksFromPrinter queries the device manager with retries and fills the bound
 * collection. SelectedWifiNetworkHandler records the choice in the helper, and NextButtonHandler
 * moves on only once an SSID is recorded there.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

using IXVEVO.DataCollection;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Cancel handling and ShowCancelConfirmation come from CancelPageViewModel.
    /// </summary>
    public class OobeUsbSowSelectWifiNetworkViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;

        private IResourceInstance _resourceInstance;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;

        private OobeExtCommandEventArgs _oobeArgs;

        private string _printerDisplayName;

        /// <summary>
        /// Bound list of networks; it is cleared and refilled on each population rather than
        /// replaced.
        /// </summary>
        private ObservableCollection<IXVEVO.Jarvis.Definitions.IWifiNetworkInfo> _wirelessNetworksSource = new ObservableCollection<Jarvis.Definitions.IWifiNetworkInfo>();
        private WifiNetworkInfo _selectedWifiNetwork;

        private bool _waitingForData;
        private bool _wifiNetworkSelected;
        private bool _selectWirelessNetwork;
        private bool _noWirelessNetworkFound;
        private bool _searchingForWifiNetworks;

        /// <summary>
        /// Both dependencies are required; a null logger or device manager throws
        /// ArgumentNullException.
        /// </summary>
        public OobeUsbSowSelectWifiNetworkViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeUsbSowSelectWifiNetwork)
        {
            if(logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if(deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }

            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// The getter recomputes the name on every read, in this order: discovered printer info,
        /// then the current device, then the helper's network printer name. It overwrites the
        /// backing field without raising a change notification, so any value set through the setter
        /// is replaced on the next read.
        /// </summary>
        public string PrinterDisplayName
        {
            get
            {
                if(_oobeSetupHelper.DiscoveredPrinterInfo != null)
                {
                    _printerDisplayName = _oobeSetupHelper.DiscoveredPrinterInfo.DisplayName;
                }
                else if(_oobeSetupHelper.CurrentDevice != null)
                {
                    _printerDisplayName = _oobeSetupHelper.CurrentDevice.DisplayName;
                }
                else
                {
                    _printerDisplayName = _oobeSetupHelper.NetworkPrinterDisplayName;
                }

                return _printerDisplayName;
            }
            set { SetProperty(ref _printerDisplayName, value); }
        }

        public ObservableCollection<IXVEVO.Jarvis.Definitions.IWifiNetworkInfo> WirelessNetworksSource
        {
            get{return _wirelessNetworksSource;}
            set 
            {
                SetProperty<ObservableCollection<IXVEVO.Jarvis.Definitions.IWifiNetworkInfo>>(ref _wirelessNetworksSource, value);
            }
        }

        public IXVEVO.Jarvis.SysUtils.WifiNetworkInfo SelectedWifiNetwork
        {
            get { return _selectedWifiNetwork;}
            set { SetProperty(ref _selectedWifiNetwork, value); }
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool WifiNetworkSelected
        {
            get { return _wifiNetworkSelected; }
            set { SetProperty(ref _wifiNetworkSelected, value); }
        }

        public bool SelectWirelessNetwork
        {
            get { return _selectWirelessNetwork; }
            set { SetProperty(ref _selectWirelessNetwork, value); }
        }

        public bool SearchingForWifiNetworks
        {
            get { return _searchingForWifiNetworks; }
            set { SetProperty(ref _searchingForWifiNetworks, value); }
        }

        public bool NoWirelessNetworkFound
        {
            get { return _noWirelessNetworkFound; }
            set { SetProperty(ref _noWirelessNetworkFound, value); }
        }

        /// <summary>
        /// Throws ArgumentNullException when the args are null or carry no setup helper; otherwise
        /// it makes them the page's extension args and helper object.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if(oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }

            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if(_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            // The OWS session flag is copied from the args into the helper, where later pages read
            // it.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }
        /// <summary>
        /// Shows only the Cancel button on the title bar, routes it to CancelButtonHandler, and
        /// hides navigation and the software back button. It then loads networks in the loading
        /// state.
        /// </summary>
        public async Task Initialize()
        {
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = String.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, isPopUp: false,
                onlyTitle: false, cancelHandler: null,
                showHelpBtn: false, showCancelBtn: true, showNextBtn: false, showFinishBtn: false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            ShowCancelConfirmation = false;

     
            SearchingForWifiNetworks = true;
            WaitingForData = true;
            SearchingForWifiNetworks = true;
            WifiNetworkSelected = false;
            SelectWirelessNetwork = false;
            NoWirelessNetworkFound = false;
            await PopulateWifiNetworksFromPrinter();
      
        }

        /// <summary>
        /// Does nothing while setup is exiting or until an SSID is in the helper, which
        /// SelectedWifiNetworkHandler sets.
        /// </summary>
        public void NextButtonHandler()
        {
            if(_oobeSetupHelper.ExitOobeSetup || string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
            {
                return;
            }

            _oobeSetupHelper.UserSelectedWifi = true;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;

            _oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, this._oobeArgs);
        }

        /// <summary>
        /// A network with an empty SSID is ignored and the earlier selection, if any, stays in the
        /// helper.
        /// </summary>
        public void SelectedWifiNetworkHandler(IWifiNetworkInfo selectedWifiNetwork)
        {
            if(!string.IsNullOrEmpty(selectedWifiNetwork.SSID))
            {
                WifiNetworkSelected = true;
                _oobeSetupHelper.ConnectedSsid = selectedWifiNetwork.SSID;
                _oobeSetupHelper.ConnectedWifiNetworkInfo = selectedWifiNetwork;
            }
        }
        /// <summary>
        /// Runs a full reload; population clears the list and the selection flags first.
        /// </summary>
        public async Task RefreshButtonHandler()
        {
               _logger?.LogEnter("RefreshButtonHandler GetWifiNetworks");
               await PopulateWifiNetworksFromPrinter();
               _logger?.LogExit("RefreshButtonHandler GetWifiNetworks");
        }

        /// <summary>
        /// Resets the view flags, then, when a device is present, asks it for networks and shows
        /// the result. With no current device nothing is fetched, and the waiting and searching
        /// flags stay set.
        /// </summary>
        private async Task PopulateWifiNetworksFromPrinter()
        {     
            bool NetworkRetrievalSuccess = false;
            WifiNetworkSelected = false;
            SelectWirelessNetwork = false;
            NoWirelessNetworkFound = false;
            SearchingForWifiNetworks = true;
            WaitingForData = true;
            WirelessNetworksSource.Clear();

            if(_oobeSetupHelper.CurrentDevice != null)
            {
                // At most 10 calls, made back to back.
                int retryAttempts = 10;
                List<IWifiNetworkInfo> listWifiNetworks = new List<IXVEVO.Jarvis.Definitions.IWifiNetworkInfo>();

                bool done = false;
                while(!done && retryAttempts>0)
                {
                    // The callback appends to the same list on every call, so entries from each
                    // attempt accumulate.
                    NetworkRetrievalSuccess = await _deviceManager.DeviceOperationService.GetWifiNetworks(_oobeSetupHelper.CurrentDevice, value =>
                    {
                        listWifiNetworks.AddRange(value);
                    });
                    // Example: two failed calls followed by a third that succeeds with 4 networks
                    // stop the loop after 3 calls, and those networks are shown.
                    if(NetworkRetrievalSuccess && listWifiNetworks != null && listWifiNetworks.Count > 0)
                    {
                        done = true;
                        break;
                    }
                    retryAttempts--;
                }

                WaitingForData = false;

                // Entries are shown only if the last call succeeded; after 10 failed calls nothing
                // is added, even if some calls reported networks.
                if(NetworkRetrievalSuccess && listWifiNetworks != null && listWifiNetworks.Count > 0)
                {
                    foreach(var wifiInfo in listWifiNetworks)
                    {
                        WirelessNetworksSource.Add(wifiInfo);                    
                    }
                }
         
                // An empty list switches the view to the no-networks-found state.
                if(WirelessNetworksSource != null && WirelessNetworksSource.Count > 0)
                {
                    SelectWirelessNetwork = true;
                }
                else
                {
                    SelectWirelessNetwork = false;
                    WifiNetworkSelected = false;
                    NoWirelessNetworkFound = true;
                }
            }
        }
    }
}
