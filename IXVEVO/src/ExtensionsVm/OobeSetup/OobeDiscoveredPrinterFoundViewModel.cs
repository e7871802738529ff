/*
 * Backs the setup page that shows a printer found by discovery and lets the user continue with it,
 * pick another printer, retry, or leave setup. FirstTimeInit must run first. It stores the event
 * arguments and the shared setup helper that every other method reads, and it starts an unawaited
 * lookup of the PC's current Wi-Fi network. Initialize then chooses the device to show: the
 * helper's already chosen printer if there is one, otherwise the first online discovered printer,
 * filtered by MatchModel when that is set. It also records whether one or several printers were
 * found. The button handlers write the connection type and chosen device back into the helper and
 * then navigate through it.
 */
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeDiscoveredPrinterFoundViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        IResourceInstance _resourceInstance;
        private bool _waitingForData = false;
        /// <summary>
        /// Shared setup state, assigned only in FirstTimeInit. Initialize and the handlers
        /// dereference it without a null check, so they depend on FirstTimeInit having run.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;
        private bool _showChangePrinter = false;
        private ILogHelper _logger;
        /// <summary>
        /// Passed to every navigation call. The handlers reassign its OobeSetupHelper just before
        /// navigating so the next page receives the updated helper.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;
        private string _printerModelName;
        private SmartAppDeviceDataContract _currentDevice;

        /// <summary>
        /// Checks the logger before the device manager, so if both are null the exception names the
        /// logger.
        /// </summary>
        public OobeDiscoveredPrinterFoundViewModel(IDeviceManager deviceManager, ILogHelper logger) :
            base(PageId.OobeDiscoveredPrinterFound)
        {

            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));

            _deviceManager = deviceManager;
            _logger = logger;
        }

        public bool WaitingForData
        {
            get => _waitingForData;
            set => SetProperty(ref _waitingForData, value);
        }

        /// <summary>
        /// Raises a change for PrinterModelName as well, because that name is derived from the
        /// current device.
        /// </summary>
        public SmartAppDeviceDataContract CurrentDevice
        {
            get => _currentDevice;
            set
            {
                SetProperty(ref _currentDevice, value);
                OnPropertyChanged(nameof(PrinterModelName));
            }
        }

        public bool ShowChangePrinter
        {
            get => _showChangePrinter;
            set => SetProperty(ref _showChangePrinter, value);
        }

        /// <summary>
        /// Recomputed on every read. The current device's model is used first, then the helper's
        /// discovered printer model, then the network printer display name. For example, with no
        /// current device and no discovered printer, the display name is returned. The setter
        /// mainly raises the change notification.
        /// </summary>
        public string PrinterModelName
        {
            get
            {
                if (CurrentDevice != null)
                {
                    _printerModelName = CurrentDevice.ModelName;
                }
                else if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
                {
                    _printerModelName = _oobeSetupHelper.DiscoveredPrinterInfo.ModelName;
                }
                else
                {
                    _printerModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
                }
                return _printerModelName;
            }
            set => SetProperty(ref _printerModelName, value);
        }

        private bool _noOnlinePrinter;
        public bool NoOnlinePrinter
        {
            get => _noOnlinePrinter;
            // Setting this to true also derives UsbCase from the selected connection. Setting it
            // to false leaves UsbCase as it was.
            set
            {
                SetProperty(ref _noOnlinePrinter, value);
                if (_noOnlinePrinter)
                {
                    // TempUsb and Usb count as the USB case; any other connection type, including
                    // Unknown, does not.
                    if ((_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb) || (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb))
                    {
                        UsbCase = true;
                        return;
                    }
                    else
                    {
                        UsbCase = false;
                        return;
                    }
                }
            }
        }

        private bool _usbCase;
        public bool UsbCase
        {
            get => _usbCase;
            set => SetProperty(ref _usbCase, value);
        }

        private bool _hideFoundTitle;
        public bool HideFoundTitle
        {
            get => _hideFoundTitle;
            set => SetProperty(ref _hideFoundTitle, value);
        }

        /// <summary>
        /// Must be called before Initialize or any handler, because it supplies the helper they all
        /// use.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;

            // Not awaited. ConnectedSsid may be filled in later, and NextButtonHandler's
            // temporary-USB path reads it to choose the next page.
            var unused = CheckForCurrentWifi();

            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            // Hands the arguments and helper to the base page's properties as well.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            // AxP
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.HpJarvisEwsAxP);
            // Copies the session flag from the arguments into the shared helper so that later
            // pages read it from there.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// When the user returns from the next page, refreshes the displayed device and name from
        /// the helper. It does so only when the helper already holds a current device.
        /// </summary>
        public void InitOnBack()
        {
            // pickup any changes made on the next page
            if (_oobeSetupHelper != null && _oobeSetupHelper.CurrentDevice != null)
            {
                CurrentDevice = _oobeSetupHelper.DiscoveredPrinterInfo;
                // Takes the name from the helper's current device; the getter still recomputes the
                // name from CurrentDevice on each read.
                PrinterModelName = _oobeSetupHelper.CurrentDevice.ModelName;
            }
        }

        // This is needed for the USB cable case
        public async void NextButtonHandler()
        {
            // Set by ExitSetupHandler; after that, this handler does nothing.
            if (_oobeSetupHelper.ExitOobeSetup)
            {
                return;
            }

            // A printer reached over a temporary USB cable is sent on to Wi-Fi setup. The device
            // is not verified on this path.
            if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb
                && CurrentDevice != null
                && CurrentDevice.IsUsbConnected)
            {
                // OOB multi connection workflow
                if ((_oobeSetupHelper.PrinterConnection == PrinterConnectionType.Unknown)
                    || (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Unknown))
                {
                    // Filled in only while the connection is still unknown, so that a choice made
                    // earlier in the workflow is kept.
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbToWifi;
                }

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                // Uses the SSID found by CheckForCurrentWifi. A known network goes to the printer
                // network page; otherwise the user is asked for Wi-Fi and password.
                if (!string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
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
                _logger?.LogEnter(() => $"OOBE NextButtonHandler DiscoveredPrinterFoundVM clickedDevice = {CurrentDevice?.DisplayName} connectionType={_oobeSetupHelper.ConnectionTypeSelected}");
                // With no device selected, nothing is verified. Navigation then depends only on
                // the NoOnlinePrinter value left by Initialize.
                if (CurrentDevice != null)
                {
                    WaitingForData = true;
                    // Classification order matters. Network connection is checked first, then
                    // WinUSB, and anything else is treated as an older USB printer.
                    if (CurrentDevice.IsNetworkConnected)
                    {
                        _logger?.LogInfo(LogLevel.Warn, () => "clickedDevice IP=" + CurrentDevice.IpAddress);
                    }
                    else if (CurrentDevice.IsUsbConnected)
                    {
                        _logger?.LogInfo(LogLevel.Warn, () => "clickedDevice is WinUSB usbID=" + CurrentDevice.Discovery.Usb.Address);

                        // OOB multi connection workflow
                        if ((_oobeSetupHelper.PrinterConnection == PrinterConnectionType.Unknown)
                            || (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Unknown))
                        {
                            _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                            _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedUsb;
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Warn, () => "clickedDevice is old USB (no Ledm supported)");

                        // OOB multi connection workflow
                        if ((_oobeSetupHelper.PrinterConnection == PrinterConnectionType.Unknown)
                            || (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Unknown))
                        {
                            _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                            _oobeSetupHelper.PrinterConnection = PrinterConnectionType.NotWinUsb;
                        }
                    }

                    WaitingForData = true;
                    // Verify device is online
                    await _oobeSetupHelper.ConnectionHelper.VerifyDeviceConnection(CurrentDevice, false);
                    // Read after the connection check has run, so the device is judged on its
                    // refreshed state.
                    if (CurrentDevice.IsOnline)
                    {
                        // pickup any changes made by tapping "advanced" on the printer list screen
                        _oobeSetupHelper.CurrentDevice = CurrentDevice;
                        // Copies the verified device into the helper so that later pages use this
                        // choice.
                        _oobeSetupHelper.PrinterIpAddress = CurrentDevice.IpAddress;
                        _oobeSetupHelper.DiscoveredPrinterInfo = CurrentDevice;

                        // For a network printer with an address, the Ethernet check decides
                        // between Ethernet and Wi-Fi. On Ethernet, the SSID is cleared.
                        // PrinterConnection is set only while it is still unknown.
                        if (CurrentDevice.IsNetworkConnected && !string.IsNullOrWhiteSpace(CurrentDevice.IpAddress))
                        {
                            if (await _oobeSetupHelper.CheckIfPrinterIsOnEthernet(CurrentDevice))
                            {
                                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                                _oobeSetupHelper.ConnectedSsid = string.Empty;
                                if (_oobeSetupHelper.PrinterConnection == PrinterConnectionType.Unknown)
                                {
                                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedEthernet;
                                }
                            }
                            else
                            {
                                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                                if (_oobeSetupHelper.PrinterConnection == PrinterConnectionType.Unknown)
                                {
                                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedWifi;
                                }
                            }
                        }
                        else if (!CurrentDevice.IsNetworkConnected && _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Unknown)
                        {
                            // A non-network device is marked as USB only if no connection type was
                            // chosen yet.
                            _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                        }
                    }
                    else
                    {
                        // Also sets UsbCase and blocks the navigation below, so the page stays and
                        // shows the no-online message.
                        NoOnlinePrinter = true;
                    }
                }

                // Written back on every path, even when the device was offline or absent.
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                WaitingForData = false;

                _logger?.LogExit(() => $"OOBE NextButtonHandler DiscoveredPrinterFoundVM clickedDevice = {CurrentDevice?.DisplayName} connectionType={_oobeSetupHelper.ConnectionTypeSelected}");

                // Moves on only when a printer was not reported offline.
                if (!NoOnlinePrinter)
                {
                    _oobeSetupHelper.GoToPage(PageId.OobePrinterConnected, _oobeArgs);
                }
            }
        }

        // Multi workflow handler
        public void ChangePrinterButtonHandler()
        {
            // After the user chooses to exit setup, this button does nothing.
            if (_oobeSetupHelper.ExitOobeSetup)
            {
                return;
            }

            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;

            // Compares the state history's text with the DiscMultiple name. If several printers
            // were found at any point, the user returns to the printer list. Otherwise the
            // selection is reset and the user goes back to choosing a setup method.
            if (_oobeSetupHelper.CumulativeStateString.ToString().Contains(OobeProgressStates.DiscMultiple.ToString()))
            {
                _oobeSetupHelper.GoToPage(PageId.OobeSelectDiscoveredPrinter, _oobeArgs);
            }
            else
            {
                // Clears the chosen printer and connection so that the setup choice page starts
                // from an unknown state.
                _oobeSetupHelper.CurrentDevice = null;
                _oobeSetupHelper.DiscoveredPrinterInfo = null;
                _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Unknown;
                _oobeSetupHelper.PrinterConnection = PrinterConnectionType.Unknown;

                // Also clears the USB flags so that a new choice is not steered by the earlier USB
                // pick.
                if (_oobeSetupHelper.IsUSBDevicePicked)
                {
                    _oobeSetupHelper.IsUSBDevicePicked = false;
                }

                if (_oobeSetupHelper.NeedToSwitchBackToUSB)
                {
                    _oobeSetupHelper.NeedToSwitchBackToUSB = false;
                }

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
            }
        }

        public void NoOnlinePrinterHandler()
        {
            // Acts only in the DiscNoOnline state, which TryAgainHandler sets after the third
            // retry; in any other state this handler does nothing.
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.DiscNoOnline)
            {
                if (_oobeSetupHelper.IsUSBDevicePicked)
                {
                    _oobeSetupHelper.IsUSBDevicePicked = false;
                }

                if (_oobeSetupHelper.NeedToSwitchBackToUSB)
                {
                    _oobeSetupHelper.NeedToSwitchBackToUSB = false;
                }

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeChooseConnection, _oobeArgs);
            }
        }

        /// <summary>
        /// Resets page state and chooses the printer to show. It relies on FirstTimeInit having
        /// supplied the helper.
        /// </summary>
        public void Initialize()
        {
            _logger?.LogEnter();

            // Clears the cancel title, sets the title bar for this page, routes cancel to the base
            // page's handler, and hides both navigation and the back button.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;

            //navbar and title
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);

            //cancel button
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);

            //disable buttons with title
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

            //text and primary button title
            ShowCancelConfirmation = false;
            // Reset on every entry. Setting NoOnlinePrinter to false leaves UsbCase unchanged.
            WaitingForData = false;
            HideFoundTitle = false;
            NoOnlinePrinter = false;

            List<SmartAppDeviceDataContract> likelyPrinters = new List<SmartAppDeviceDataContract>();
            // A printer already chosen, for example on the list page, is shown directly and the
            // found title is hidden.
            if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
            {
                _logger?.LogInfo(LogLevel.Trace, "DiscoveredPrinterInfo is not null");
                CurrentDevice = _oobeSetupHelper.DiscoveredPrinterInfo;
                likelyPrinters.AddRange(_oobeSetupHelper.DiscoveredPrinters);
                HideFoundTitle = true;
            }
            else
            {
                _logger?.LogInfo(LogLevel.Trace, "DiscoveredPrinterInfo was null");
                // Only online printers are candidates; offline ones are only logged.
                if (_oobeSetupHelper.DiscoveredPrinters != null && _oobeSetupHelper.DiscoveredPrinters.Count > 0)
                {
                    foreach (var printer in _oobeSetupHelper.DiscoveredPrinters)
                    {
                        if (printer.IsOnline)
                        {
                            likelyPrinters.Add(printer);
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Trace, () => "DiscoveredPrinter " + printer.DisplayName + " was offline");
                        }
                    }
                }

                _logger?.LogInfo(LogLevel.Trace, () => $"DiscoveredPrinters.Count: {_oobeSetupHelper.DiscoveredPrinters.Count}, likelyPrinters.Count: {likelyPrinters.Count}");

                if (likelyPrinters.Count > 0)
                {
                    // With MatchModel set, picks the first online printer whose model name
                    // contains it, using a case-sensitive match. If none matches, nothing is
                    // chosen, even when other online printers exist.
                    if (!string.IsNullOrEmpty(_oobeSetupHelper.MatchModel))
                    {
                        _logger?.LogInfo(LogLevel.Trace, $"going to look for MatchModel in the likelyPrinters");
                        foreach (var printer in likelyPrinters)
                        {
                            if (printer.ModelName.Contains(_oobeSetupHelper.MatchModel))
                            {
                                _logger?.LogInfo(LogLevel.Trace, $"found MatchModel in the likelyPrinters");
                                _oobeSetupHelper.DiscoveredPrinterInfo = printer;
                                CurrentDevice = printer;
                                _oobeSetupHelper.CurrentDevice = _oobeSetupHelper.DiscoveredPrinterInfo;
                                break;
                            }
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Trace, $"MatchModel was null or empty");
                        // Without MatchModel, the first online printer in discovery order is
                        // chosen.
                        _oobeSetupHelper.DiscoveredPrinterInfo = likelyPrinters[0];
                        CurrentDevice = likelyPrinters[0];
                        _oobeSetupHelper.CurrentDevice = _oobeSetupHelper.DiscoveredPrinterInfo;
                    }
                }

                var printerInfo = _oobeSetupHelper.DiscoveredPrinterInfo != null ? "non-null" : "null";

                _logger?.LogInfo(LogLevel.Trace,
                    () => $"DiscoveredPrinterInfo: {printerInfo}, CurrentState: {_oobeSetupHelper.CurrentState}");

                // Nothing was chosen, so the no-online message is shown. This is skipped in
                // DiscNoOnline, because NoOnlinePrinterHandler then handles the choice of a
                // connection.
                if (_oobeSetupHelper.DiscoveredPrinterInfo == null
                    && _oobeSetupHelper.CurrentState != OobeProgressStates.DiscNoOnline)
                {
                    CurrentDevice = null;
                    HideFoundTitle = true;
                    NoOnlinePrinter = true;
                }
            }

            // Counts every discovered printer, offline ones included. More than one gives
            // DiscMultiple, exactly one gives DiscSingle, and zero leaves the state unchanged. A
            // DiscNoOnline state is kept as it is.
            if (_oobeSetupHelper.CurrentState != OobeProgressStates.DiscNoOnline)
            {
                if (_oobeSetupHelper.DiscoveredPrinters.Count > 1)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.DiscMultiple;
                }
                else if (_oobeSetupHelper.DiscoveredPrinters.Count > 0)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.DiscSingle;
                }
            }

            if (CurrentDevice != null)
            {
                PrinterModelName = CurrentDevice.ModelName;
            }

            _logger?.LogExit(()=> $"CurrDev:{PrinterModelName} HideFoundTitle:{HideFoundTitle} NoOnlinePrinter:{NoOnlinePrinter} state:{_oobeSetupHelper.CurrentState}");
        }

        /// <summary>
        /// Counts retries in the helper, so the count survives page changes. On the first and
        /// second try the user simply goes back to search again. On the third try (count 3, which
        /// is more than 2) the state becomes DiscNoOnline, which suppresses the no-online message
        /// on return and enables NoOnlinePrinterHandler.
        /// </summary>
        public void TryAgainHandler()
        {
            //pickup search this time
            //search around and try again

            _oobeSetupHelper.NoOnlineMsgDisplayedCount++;
            NoOnlinePrinter = false;

            if (_oobeSetupHelper.NoOnlineMsgDisplayedCount > 2)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.DiscNoOnline;
            }

            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoBack(_oobeArgs);
        }

        /// <summary>
        /// Sets ExitOobeSetup, which makes the Next and Change Printer handlers return at once, and
        /// then goes to the home page.
        /// </summary>
        public void ExitSetupHandler()
        {
            //change the back button behaviour and go back to the main launch page
            NoOnlinePrinter = false;
            _oobeSetupHelper.ExitOobeSetup = true;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoHome(_oobeArgs);
        }

        /// <summary>
        /// Looks for the PC's current Wi-Fi network. Only the first connected profile that is Wi-Fi
        /// and not a beacon network is used. Its SSID and encryption type are stored in the helper.
        /// If there is no adapter or no such profile, the helper is left unchanged.
        /// </summary>
        private async Task CheckForCurrentWifi()
        {
            if (_oobeSetupHelper.WifiAdapter != null)
            {
                var connectedNetworks = await _oobeSetupHelper.WifiAdapter.GetConnectedProfiles();
                if (connectedNetworks != null && connectedNetworks.Count > 0)
                {
                    // The logger is used without a null check; the constructor guarantees it is
                    // not null.
                    _logger.LogInfo(LogLevel.Verbose, () => "GetConnectedProfiles : returned " + connectedNetworks.Count);
                    foreach (var networkInfo in connectedNetworks)
                    {
                        //if it is a valid wifi connection, Notify OobeSetupHelper
                        if (networkInfo.IsWifi && !Jarvis.SysUtils.HPSystemUtilities_Base.IsBeaconNetwork(networkInfo.Ssid))
                        {
                            _oobeSetupHelper.ConnectedSsid = networkInfo.Ssid;
                            _oobeSetupHelper.MappedEncryptionType = networkInfo.EncryptionType;
                            return;
                        }
                    }
                }
            }
        }

    }
}
