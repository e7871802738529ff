/*
 * Shows the printers found on the network or over USB and moves set-up on with the one the user
 * picks. The list lives in the set-up helper's DiscoveredPrinters; Initialize shows it and
 * RefreshButtonHandler refills it in place. Picking a printer stores it in _selectedPrinter and
 * verifies its connection. An online printer goes straight on, while an offline one raises
 * IsOfflinePrinter and waits for OfflineDialogContinueHandler, which reuses the stored choice.
 * GoOnWithSelectedPrinter sets the connection type from how the printer is attached and opens the
 * discovered-printer-found page. FirstTimeInit must run before any of these.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// The list of printers found on the network or USB (several, or one that did not answer):
    /// the chosen printer is checked, and an offline one is confirmed before set-up goes on with it.
    /// </summary>
    public class OobeSelectDiscoveredPrinterViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private readonly ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// The printer picked last. It is kept between PrinterSelectedHandler and
        /// OfflineDialogContinueHandler because the offline confirmation is answered later.
        /// </summary>
        private SmartAppDeviceDataContract _selectedPrinter;

        public OobeSelectDiscoveredPrinterViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeSelectDiscoveredPrinter)
        {
            _deviceManager = deviceManager;
            _logger = logger;
        }

        public ObservableCollection<OobeDeviceVm> Devices { get; } = new ObservableCollection<OobeDeviceVm>();

        private bool _waitingForData;
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value, nameof(WaitingForData)); }
        }

        private bool _isVerifying;
        public bool IsVerifying
        {
            get { return _isVerifying; }
            set { SetProperty(ref _isVerifying, value, nameof(IsVerifying)); }
        }

        private bool _isOfflinePrinter;
        public bool IsOfflinePrinter
        {
            get { return _isOfflinePrinter; }
            set { SetProperty(ref _isOfflinePrinter, value, nameof(IsOfflinePrinter)); }
        }

        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            // Throws ArgumentNullException when the arguments or their helper are missing.
            _oobeArgs = oobeArgs ?? throw new ArgumentNullException(nameof(oobeArgs));
            _oobeSetupHelper = oobeArgs.OobeSetupHelper ?? throw new ArgumentNullException(nameof(oobeArgs.OobeSetupHelper));
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
        }

        /// <summary>
        /// Lists the printers the set-up search found.
        /// </summary>
        public Task Initialize()
        {
            _logger?.LogEnter();
            ShowDevices(_oobeSetupHelper.DiscoveredPrinters);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Searches the network and USB again and lists what is found.
        /// </summary>
        public async Task RefreshButtonHandler()
        {
            WaitingForData = true;
            Devices.Clear();
            var found = await _oobeSetupHelper.SetupUtils.DiscoverPrinters(null, _oobeArgs.IsAppSmb);
            // The helper's list object is kept and refilled in place. A null result leaves it
            // empty, so the view then shows no printers.
            _oobeSetupHelper.DiscoveredPrinters.Clear();
            if (found != null)
            {
                _oobeSetupHelper.DiscoveredPrinters.AddRange(found);
            }
            ShowDevices(_oobeSetupHelper.DiscoveredPrinters);
        }

        /// <summary>
        /// The chosen printer is checked; an online one goes on, an offline one is shown to the
        /// user first (IsOfflinePrinter).
        /// </summary>
        public async Task PrinterSelectedHandler(OobeDeviceVm device)
        {
            _selectedPrinter = device?.DiscoveredData;
            if (_selectedPrinter == null)
            {
                return;
            }
            _logger?.LogInfo(() => $"Discovered printer chosen: {_selectedPrinter.DisplayName}");

            // IsVerifying covers the check and is cleared before either outcome, so the offline
            // prompt is not raised while it is still set.
            IsVerifying = true;
            // A network printer is checked over the network and any other over USB. The answer is
            // stored in that part of its discovery record and read back through IsOnline.
            if (_selectedPrinter.IsNetworkConnected)
            {
                _selectedPrinter.Discovery.Network.IsOnline = await DeviceDataContractExtensions.VerifyNetworkConnection(_oobeSetupHelper.ConnectionHelper, _selectedPrinter);
            }
            else
            {
                _selectedPrinter.Discovery.Usb.IsOnline = await DeviceDataContractExtensions.VerifyUsbConnection(_oobeSetupHelper.ConnectionHelper, _selectedPrinter);
            }
            bool online = _selectedPrinter.IsOnline;
            IsVerifying = false;

            if (online)
            {
                await GoOnWithSelectedPrinter();
            }
            else
            {
                // The view asks the user whether to go on with the printer that did not answer.
                // _selectedPrinter stays set for the continue handler.
                IsOfflinePrinter = true;
            }
        }

        /// <summary>
        /// The user goes on with the printer that did not answer.
        /// </summary>
        public async Task OfflineDialogContinueHandler()
        {
            // Cleared first to close the prompt; when no printer is chosen, nothing else happens.
            IsOfflinePrinter = false;
            if (_selectedPrinter != null)
            {
                await GoOnWithSelectedPrinter();
            }
        }

        /// <summary>
        /// None of the listed printers is the one: set-up offers the ways to connect it.
        /// </summary>
        public void PrinterNotListedButtonHandler()
        {
            // Records why set-up moves to the setup-choice page and drops the discovered printer,
            // so that page starts without one.
            _oobeSetupHelper.CurrentState = OobeProgressStates.DiscPrnNotListed;
            _oobeSetupHelper.DiscoveredPrinterInfo = null;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
        }

        private async Task GoOnWithSelectedPrinter()
        {
            var printer = _selectedPrinter;
            // For a networked printer with an address, the Ethernet check decides the connection.
            // On Ethernet, ConnectedSsid is cleared since no Wi-Fi network is used; otherwise the
            // printer counts as already on Wi-Fi.
            if (printer.IsNetworkConnected && !string.IsNullOrWhiteSpace(printer.IpAddress))
            {
                if (await _oobeSetupHelper.CheckIfPrinterIsOnEthernet(printer))
                {
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                    _oobeSetupHelper.ConnectedSsid = String.Empty;
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedEthernet;
                }
                else
                {
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedWifi;
                }
            }
            else if (!printer.IsNetworkConnected)
            {
                // A printer not on the network is taken as USB and marked NotWinUsb when
                // IsUsbConnected is false. A networked printer with a blank address matches
                // neither branch and keeps the connection type and PrinterConnection the helper
                // already held.
                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                _oobeSetupHelper.PrinterConnection = !printer.IsUsbConnected ? PrinterConnectionType.NotWinUsb : PrinterConnectionType.AlreadyConnectedUsb;
            }

            // The printer and the written-back helper are what the discovered-printer-found page
            // reads next.
            _oobeSetupHelper.DiscoveredPrinterInfo = printer;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
        }

        /// <summary>
        /// Rebuilds the rows from scratch and passes the set-up resource module to each row. A null
        /// list shows none, and only entries with a Wi-Fi part in their discovery record are
        /// listed.
        /// </summary>
        private void ShowDevices(List<SmartAppDeviceDataContract> printers)
        {
            Devices.Clear();
            var resources = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            foreach (var printer in printers ?? new List<SmartAppDeviceDataContract>())
            {
                if (printer?.Discovery?.WiFi != null)
                {
                    Devices.Add(new OobeDeviceVm(printer, resources));
                }
            }
            WaitingForData = false;
        }
    }
}
