/*
 * Shows the printers that advertise a set-up Wi-Fi network and moves set-up on from the user's
 * choice. The list lives in the shared set-up helper's WifiNetworksList. Initialize shows what an
 * earlier search stored there, and RefreshButtonHandler replaces it with the result of a new
 * search. FirstTimeInit must run first, because every other method reads the arguments and the
 * helper that it stores. Choosing a printer writes its display name and data into the helper and
 * then goes to the printer-found page; saying it is not listed clears them and returns to the
 * initialize page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// The list of printers beaconing their set-up network (several were found): the user picks
    /// the one to set up, searches again, or says the printer is not listed.
    /// </summary>
    public class OobeSelectBeaconingPrinterViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private readonly IDeveloperSettings _devSettings;
        private readonly ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private IOobeSetupHelper _oobeSetupHelper;

        public OobeSelectBeaconingPrinterViewModel(IDeviceManager deviceManager, IDeveloperSettings devSettings, ILogHelper logger)
            : base(PageId.OobeSelectBeaconingPrinter)
        {
            _deviceManager = deviceManager;
            _devSettings = devSettings;
            _logger = logger;
        }

        public ObservableCollection<OobeDeviceVm> Devices { get; } = new ObservableCollection<OobeDeviceVm>();

        private bool _waitingForData;
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value, nameof(WaitingForData)); }
        }

        private bool _hideRefresh;
        public bool HideRefresh
        {
            get { return _hideRefresh; }
            set { SetProperty(ref _hideRefresh, value, nameof(HideRefresh)); }
        }

        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            // Throws ArgumentNullException when the arguments or their helper are missing. The
            // base page's HelperObject and ExtensionEventArgs get the same objects that this page
            // works on.
            _oobeArgs = oobeArgs ?? throw new ArgumentNullException(nameof(oobeArgs));
            _oobeSetupHelper = oobeArgs.OobeSetupHelper ?? throw new ArgumentNullException(nameof(oobeArgs.OobeSetupHelper));
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
        }

        /// <summary>
        /// Lists the beaconing printers the set-up search found.
        /// </summary>
        public void Initialize()
        {
            _logger?.LogEnter();
            ShowDevices(_oobeSetupHelper.WifiNetworksList);
            _logger?.LogExit();
        }

        /// <summary>
        /// Searches the set-up networks again and lists what is found.
        /// </summary>
        public async Task RefreshButtonHandler()
        {
            _logger?.LogEnter();
            // Set before the list is emptied, so the view shows waiting rather than a bare empty
            // list; ShowDevices clears it again.
            WaitingForData = true;
            Devices.Clear();

            // Comparing with true makes a missing developer settings object count as off. The same
            // flag is passed for both includeSmb and smbOnly.
            bool includeSmb = _oobeArgs.IsAppSmb || (true == _devSettings?.IsCustomFeatureEnabled("SeahawkMode"));
            var found = await _oobeSetupHelper.SetupUtils.FindBeaconingPrinters(_oobeSetupHelper.ConnectedSsid, includeSmb: includeSmb, smbOnly: includeSmb);
            // A null search result keeps the previous list, so the refresh shows the earlier
            // printers again.
            if (found != null)
            {
                _oobeSetupHelper.WifiNetworksList = found;
            }
            ShowDevices(_oobeSetupHelper.WifiNetworksList);
            _logger?.LogExit();
        }

        /// <summary>
        /// The chosen printer is the one set-up goes on with.
        /// </summary>
        public void PrinterSelectedHandler(OobeDeviceVm device)
        {
            var printer = device?.DiscoveredData;
            if (printer == null)
            {
                return;
            }
            _logger?.LogInfo(() => $"Beaconing printer chosen: {printer.Discovery?.WiFi?.Ssid}");

            // The beacon's SSID carries the model after its 12-character set-up prefix.
            string beaconName = printer.Discovery.WiFi.Ssid.Substring(12);
            // The display name gets the brand prefix unless it already has one. For example,
            // "Laser 100" becomes "IXVEVO Laser 100", while a name starting with "IXVEVO " or
            // "Velvito" is kept as it is.
            _oobeSetupHelper.NetworkPrinterDisplayName = beaconName;
            if (!beaconName.StartsWith("IXVEVO ", StringComparison.Ordinal) &&
                !beaconName.StartsWith("Velvito", StringComparison.Ordinal))
            {
                _oobeSetupHelper.NetworkPrinterDisplayName = "IXVEVO " + beaconName;
            }

            _oobeSetupHelper.PrinterInfo = printer;
            // The helper is written back into the arguments and HelperObject so that the next page
            // receives the updated helper.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.OobePrinterFound, _oobeArgs);
        }

        /// <summary>
        /// None of the listed printers is the one: set-up searches again from the start, with no
        /// printer chosen.
        /// </summary>
        public void PrinterNotListedButtonHandler()
        {
            // The state records why set-up restarts. The cleared name, printer info and device
            // keep the earlier choice from reaching the initialize page.
            _oobeSetupHelper.CurrentState = OobeProgressStates.BeacPrnNotListed;
            _oobeSetupHelper.NetworkPrinterDisplayName = string.Empty;
            _oobeSetupHelper.PrinterInfo = null;
            _oobeSetupHelper.CurrentDevice = null;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.OobeInitialize, _oobeArgs);
        }

        /// <summary>
        /// Rebuilds the rows from scratch. A null list shows none, and only entries whose discovery
        /// record has Wi-Fi info get a row.
        /// </summary>
        private void ShowDevices(List<SmartAppDeviceDataContract> printers)
        {
            Devices.Clear();
            foreach (var printer in printers ?? new List<SmartAppDeviceDataContract>())
            {
                if (printer?.Discovery?.WiFi?.Info != null)
                {
                    Devices.Add(new OobeDeviceVm(printer));
                }
            }
            WaitingForData = false;
        }
    }
}
