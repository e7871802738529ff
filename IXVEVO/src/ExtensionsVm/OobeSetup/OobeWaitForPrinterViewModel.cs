/*
 * Runs a setup page that waits for a printer to show up or finish installing, then sends the flow
 * on to a next page chosen from what it finds. FirstTimeInit has to run before Initialize, because
 * Initialize and the search routines dereference the setup helper and event arguments that
 * FirstTimeInit stores. Initialize resets the error flags, sets up the title bar, subscribes to
 * the helper's exit event and calls CheckNetworkAndFindPrinter. That method records the local
 * Wi-Fi network and hands off to one of three polling loops, picked by whether a current device
 * exists and by the helper's progress state. Each loop polls in passes and returns early once the
 * helper reports exit or the exit event has fired. It ends by navigating through the helper on the
 * UI thread or by raising a bound error flag, and the error-button handlers either leave the page
 * or rerun the whole check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Auth;
using static HPResourceInstance.Abstractions.ResourceModule;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Keeps its working state in the shared setup helper and the event arguments passed to
    /// FirstTimeInit, and shows progress and errors to the view through the boolean properties
    /// below.
    /// </summary>
    public class OobeWaitForPrinterViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Filled in FirstTimeInit from the instance registered for the OobeSetup resource module.
        /// </summary>
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        /// <summary>
        /// Shared setup state: current device, progress state, discovered printers, connection type
        /// and the navigation calls. It is null until FirstTimeInit runs, and most members here
        /// dereference it without a check.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;
        private bool _showPrinterModelName = false;
        private readonly ILogHelper _logger;
        private bool _showUsbError = false;
        private bool _showEthernetError = false;
        private bool _showInternetError = false;
        /// <summary>
        /// Set by OobeSetupHelper_ExitOobeEvent and read by every polling loop as a stop signal.
        /// Initialize clears it before subscribing, so a signal left over from an earlier visit
        /// does not end a new search.
        /// </summary>
        private bool _exitOobeEventTriggered = false;
        /// <summary>
        /// The same arguments object is passed to each GoToPage and GoHome call. Several paths
        /// first write the helper back into it so the next page gets the current helper.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// Holds the result of the latest discovery pass and is replaced on every pass. It is only
        /// compared against the helper's DiscoveredPrinters, which holds the previously accepted
        /// list.
        /// </summary>
        private List<SmartAppDeviceDataContract> _deviceList = new List<SmartAppDeviceDataContract>();
        private bool _showPopupUI = false;

        /// <summary>
        /// A logger is required, and a null one throws ArgumentNullException at once. The base
        /// class receives this page's id.
        /// </summary>
        public OobeWaitForPrinterViewModel(IXVEVO.Jarvis.Logger.ILogHelper logger) : base(PageId.OobeWaitForPrinter)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this._logger = logger;
        }

        /// <summary>
        /// Set to true when a search starts and cleared on the paths that finish a search or raise
        /// an error. The early exit returns inside the polling loops leave it as it is.
        /// </summary>
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        /// <summary>
        /// Value is stored through the base class SetProperty.
        /// </summary>
        public bool ShowPopupUI
        {
            get { return _showPopupUI; }
            set { SetProperty(ref _showPopupUI, value); }
        }

        /// <summary>
        /// Same pattern as the other flags, backed by _showPrinterModelName.
        /// </summary>
        public bool ShowPrinterModelName
        {
            get { return _showPrinterModelName; }
            set { SetProperty(ref _showPrinterModelName, value); }
        }

        /// <summary>
        /// Raised when a polling loop runs out of passes while the chosen connection type is Usb or
        /// TempUsb. OnErrorUSBRetryHandler and OnErrorCheckConnHandler clear it.
        /// </summary>
        public bool ShowUsbError
        {
            get { return _showUsbError; }
            set { SetProperty(ref _showUsbError, value); }
        }

        /// <summary>
        /// Raised when a USB-only device has no local Wi-Fi and no internet, or when the
        /// USB-selected search runs out while IsUsbToEthernet is set. The ethernet retry and
        /// try-Wi-Fi handlers clear it.
        /// </summary>
        public bool ShowEthernetError
        {
            get { return _showEthernetError; }
            set { SetProperty(ref _showEthernetError, value); }
        }

        /// <summary>
        /// Raised when no connected network profile exists and the connection type is not Usb.
        /// While it is set, CheckNetworkAndFindPrinter skips the printer search completely.
        /// </summary>
        public bool ShowInternetError
        {
            get { return _showInternetError; }
            set { SetProperty(ref _showInternetError, value); }
        }

        /// <summary>
        /// Part of the public state, so it can be read alongside the exit signal that the loops
        /// poll.
        /// </summary>
        public bool ExitOobeEventTriggered
        {
            get { return _exitOobeEventTriggered; }
            set { SetProperty(ref _exitOobeEventTriggered, value); }
        }

        /// <summary>
        /// Has to be called before Initialize. It checks both the arguments and the helper they
        /// carry and throws ArgumentNullException if either is null, so later members can use them
        /// without checks.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }
            // Also hands the arguments and helper to the base page, which uses them outside this
            // class.
            this.ExtensionEventArgs = _oobeArgs;
            this.HelperObject = _oobeSetupHelper;
            _resourceInstance = GetRegisteredInstance(ResourceModuleId.OobeSetup);
            // Copies the session permission from the arguments onto the helper, so later steps
            // that read it from the helper see the caller's choice.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Runs the whole wait-and-search for the page and finishes only after the chosen polling
        /// loop has navigated, raised an error or stopped.
        /// </summary>
        public async Task Initialize()
        {
            _logger.LogEnter();
            ShowCancelConfirmation = false;
            // Chained assignment that sets all four flags to false, clearing any error left over
            // from a previous visit before anything else is decided.
            ShowEthernetError = ShowUsbError = ShowInternetError = WaitingForData = false;
            // in case retry 
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                // These title bar steps run only when setup is not already exiting. If it is,
                // Initialize does nothing beyond resetting the flags.
                _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null,
                        PageId.OobeInitialize, false, false, null, false, true, false, false);

                // Sends the title bar's cancel button to the base class CancelButtonHandler.
                _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

                ExitOobeEventTriggered = false;
                // Removing the handler before adding it keeps repeated Initialize calls from
                // stacking duplicate subscriptions. Removing a handler that was never added does
                // nothing for a C# event.
                _oobeSetupHelper.ExitOobeEvent -= OobeSetupHelper_ExitOobeEvent;
                _oobeSetupHelper.ExitOobeEvent += OobeSetupHelper_ExitOobeEvent;

                WaitingForData = true;
                ShowUsbError = false;
                this._logger.LogInfo(LogLevel.Info, () => $"CurrentState : {_oobeSetupHelper.CurrentState} CurrentDevice:{_oobeSetupHelper.CurrentDevice}");
                // Moves a ConnDet state to CheckAssoc1, which makes the dispatcher choose the
                // USB-selected search whenever a current device exists. In
                // manual-install-then-exit mode the state is left unchanged.
                if (!_oobeSetupHelper.ManualInstallThenExit && _oobeSetupHelper.CurrentState == OobeProgressStates.ConnDet)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.CheckAssoc1;
                }

                // Awaited, so Initialize completes only after the search has ended one way or
                // another.
                await CheckNetworkAndFindPrinter();
            }
            _logger.LogExit();
        }

        /// <summary>
        /// Sets the flag that the polling loops check between passes. It does not stop an await
        /// already in progress, so a loop notices the signal only at its next check.
        /// </summary>
        private void OobeSetupHelper_ExitOobeEvent(object sender, object e)
        {
            _logger.LogEnter(() => $"");
            ExitOobeEventTriggered = true;
            _logger.LogExit(() => $"");
        }

        private async Task CheckNetworkAndFindPrinter()
        {
            // Set again here because the error-retry handlers clear it just before calling this
            // method.
            WaitingForData = true;
            // The previous SSID and encryption type are saved and the SSID is cleared. A fresh
            // scan can then tell "no Wi-Fi found" apart from a stale value, and the saved values
            // can be put back below.
            var mappedEncryptionType = _oobeSetupHelper.MappedEncryptionType;
            var oldSsid = _oobeSetupHelper.ConnectedSsid;
            _oobeSetupHelper.ConnectedSsid = string.Empty;

            // Gets the profiles the local machine is connected to now. The loop below uses the
            // first Wi-Fi profile whose SSID is not a beacon network.
            List<INetworkInfo> connectedNetworks = await _oobeSetupHelper.WifiAdapter.GetConnectedProfiles();
            if (null != connectedNetworks && connectedNetworks.Count > 0)
            {
                _logger.LogInfo(LogLevel.Info, () => $"GetConnectedProfiles : returned {connectedNetworks.Count}");
                foreach (var networkInfo in connectedNetworks)
                {
                    if (networkInfo.IsWifi && !networkInfo.Ssid.IsBeaconNetwork())
                    {
                        _oobeSetupHelper.ConnectedSsid = networkInfo.Ssid;
                        _oobeSetupHelper.MappedEncryptionType = networkInfo.EncryptionType;
                        break;
                    }
                }
            }
            else if (_oobeSetupHelper.ConnectionTypeSelected != ConnectionType.Usb)
            {
                // Raising the internet error here is what makes the search gate below skip the
                // printer search.
                ShowInternetError = true;
                WaitingForData = false;
            }

            // Profiles exist but none is a usable Wi-Fi, for example only a wired link. The saved
            // values are restored, so an old SSID "HomeNet" survives a scan that returns one wired
            // profile.
            if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid)
                && connectedNetworks?.Count > 0)
            {
                _logger.LogInfo(LogLevel.Info, "OobeWaitForPrinterViewModel::Initialize No Wifi Connection Likely Ethernet");
                _oobeSetupHelper.ConnectedSsid = oldSsid;
                _oobeSetupHelper.MappedEncryptionType = mappedEncryptionType;
            }
            else
            {
                _logger.LogInfo(LogLevel.Info, () => $"GetWifiConnectedSSID : local wifi is {_oobeSetupHelper.ConnectedSsid}");
            }
            // The search starts only when no internet error is shown. On the USB path with no
            // profiles the flag stays false, so the search still runs.
            if (!ShowInternetError)
            {
                await FindAssociatedOrDiscoveredPrinters();
            }
            else
            {
                // wait to show back button
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// async void because it is called as a UI handler. It clears the internet error first so
        /// the rerun check can reach the search again.
        /// </summary>
        public async void OnErrorOkHandler()
        {
            WaitingForData = false;
            ShowInternetError = false;
            await CheckNetworkAndFindPrinter();
        }

        /// <summary>
        /// Leaves this page by going back through the helper with the stored arguments, without
        /// running a new search.
        /// </summary>
        public void OnErrorCheckConnHandler()
        {
            WaitingForData = false;
            ShowUsbError = false;
            _oobeSetupHelper.GoBack(_oobeArgs);
        }

        /// <summary>
        /// Clears the USB error and reruns the full network check and search from the start.
        /// </summary>
        public async void OnErrorUSBRetryHandler()
        {
            WaitingForData = false;
            ShowUsbError = false;
            await CheckNetworkAndFindPrinter();
        }

        /// <summary>
        /// Clears the ethernet error and reruns the full network check and search from the start.
        /// </summary>
        public async void OnErrorEthernetRetryHandler()
        {
            WaitingForData = false;
            ShowEthernetError = false;
            await CheckNetworkAndFindPrinter();
        }

        /// <summary>
        /// Moves from a USB error to a network setup page picked by business model. E2E goes to the
        /// forced USB-to-network page, Flex with offer 1 goes to the Flex page, and any other
        /// model, including Flex with a different offer, goes to the Wi-Fi recommendation.
        /// </summary>
        public void OnErrorTryWifiHandler()
        {
            WaitingForData = false;
            ShowEthernetError = false;
            // Writes the helper back into the arguments and the base object before navigating, so
            // the next page receives the current helper.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.E2E)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeForceUsbToNetwork, _oobeArgs);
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

        /// <summary>
        /// FindAssociatedOrDiscoveredPrinters
        /// </summary>
        private async Task FindAssociatedOrDiscoveredPrinters()
        {
            _logger.LogEnter("OobeWaitForPrinterViewModel::FindAssociatedOrDiscoveredPrinters");
            // Picks the polling loop. With no current device it uses discovery-only search. With a
            // device and state CheckAssoc1 it matches a network twin of the USB printer. Otherwise
            // it waits for the current device to become associated and installed.
            if (_oobeSetupHelper.CurrentDevice == null)
            {
                await FindAssociatedOrDiscoveredPrintersWithNoCurrentDevice();
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.CheckAssoc1)
            {
                await FindAssociatedOrDiscoveredPrintersWithUSBprinterSelected();
            }
            else
            {
                await FindAssociatedPrinters();
            }
        }

        /// <summary>
        /// FindAssociatedPrinters
        /// </summary>
        private async Task FindAssociatedPrinters()
        {
            _logger.LogEnter("OobeWaitForPrinterViewModel::FindAssociatedPrinters");
            // The start time in ticks is logged only when the loop runs out of passes.
            DateTime startTime = DateTime.Now;
            long st = startTime.Ticks;
            bool done = false;
            // Because of the pre-decrement in the loop condition, a start of 10 gives 9 passes
            // (retries 9 down to 1). Each pass waits 1 second first, so the search gives up after
            // roughly 9 seconds plus the time spent in the checks.
            int retries = 10;
            // Guards against being called directly without a device. The dispatcher only routes
            // here when a current device is set.
            if (_oobeSetupHelper.CurrentDevice == null)
            {
                _logger.LogError(() => $"CurrentDevice:{_oobeSetupHelper.CurrentDevice} and IsUsbToEthernet:{_oobeSetupHelper.IsUsbToEthernet} should not come here");
                return;
            }

            // Search Retry is intended to give network device enough time to finish activating and associating itself
            // with the LinuxOS, after update packages are applied and network device is rebooted.

            // The idea is to to keep going even in the case of exception during sys info or check association request.
            // Should only give up when there are no printers found after the entire duration of retries is exhausted.
            // and RetryKey is sent to indicate we could not find
            while (!done && --retries > 0)
            {
                _logger.LogInfo(LogLevel.Verbose2, () => $"while retries={retries} " + $"_deviceList.Count={_deviceList?.Count} DiscoveredPrinters.Count={_oobeSetupHelper.DiscoveredPrinters?.Count} ", true);
                // The delay comes before every check, including the first, so the earliest
                // association check happens one second after the search starts.
                await Task.Delay(1000);
                // Both exit checks return straight away, skipping the fallback navigation at the
                // end. The page is left as it is for whatever exit handling the helper does.
                if (_oobeSetupHelper.ExitOobeSetup)
                {
                    _logger?.LogExit(() => $"ExitOobeSetup is true, and ExitOobeEventTriggered is {ExitOobeEventTriggered}");
                    return;
                }
                if (ExitOobeEventTriggered)
                {
                    _logger?.LogExit(() => $"ExitOobeEventTriggered is {ExitOobeEventTriggered}");
                    return;
                }
                // The association state is captured before the refresh, so the event below fires
                // only on a change from unassociated to associated and not on every pass.
                var tmpDeviceAssociated = _oobeSetupHelper.CurrentDevice?.IsAssociated ?? false;
                // Refreshes the current device's association from the helper. Later checks in this
                // pass read the updated CurrentDevice.
                await _oobeSetupHelper.CheckAssociatednessSaveDevice();
                _logger?.LogInfo(LogLevel.Verbose, $"_oobeSetupHelper.CurrentDevice?.IsAssociated : {_oobeSetupHelper.CurrentDevice?.IsAssociated}, tmpDeviceAssociated : {tmpDeviceAssociated}");

                // send device added event only when currentdevice moves from unassociated to associated 
                if ((_oobeSetupHelper.CurrentDevice?.IsAssociated ?? false) && !tmpDeviceAssociated)
                {
                    _oobeSetupHelper.InvokeDeviceAdded(_oobeSetupHelper.CurrentDevice);
                }

                // Only an installed device ends the loop. Until the device is installed, each pass
                // repeats the delay and the association refresh.
                if (_oobeSetupHelper.IsDeviceInstalled)
                {
                    _logger?.LogInfo(LogLevel.Verbose, $"Current Device is Installed and OWSDone : {_oobeSetupHelper.IsOwsDone}");
                    done = true;

                    // In manual-install-then-exit mode an installed device is recorded as a
                    // manual-install success and the flow goes home.
                    if (_oobeSetupHelper.ManualInstallThenExit)
                    {
                        _logger?.LogInfo(LogLevel.Verbose, $"In ManualInstallThenExit");
                        await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstSuccess;
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        });
                        return;
                    }
                    else if (_oobeSetupHelper.IsOwsDone)
                    {
                        // Whether the first print step is still pending decides between going home
                        // and the congratulations page.
                        _logger?.LogInfo(LogLevel.Verbose, $"enter IsOwsDone");
                        // navigate to complete page.
                        await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            bool doneWithPrint = false;
                            // doneWithPrint is false only when the activities map exists, is
                            // non-empty and holds the firstPrint key with value false. A map of
                            // {firstPrint: false} leads to the congratulations page. {firstPrint:
                            // true}, {other: false}, an empty map or null all lead home.
                            if (null!=_oobeSetupHelper.PostOwsActivities && _oobeSetupHelper.PostOwsActivities.Count>0)
                            {
                                _logger?.LogInfo(LogLevel.Verbose, $"PostOWSActivities : {_oobeSetupHelper.PostOwsActivities.Count}");
                                if (_oobeSetupHelper.PostOwsActivities.ContainsKey(IXVEVO.OwsCommunication.OwsActivities.firstPrint.ToString()))
                                {
                                    doneWithPrint = _oobeSetupHelper.PostOwsActivities[IXVEVO.OwsCommunication.OwsActivities.firstPrint.ToString()];
                                }
                                else
                                {
                                    doneWithPrint = true;
                                }
                            }
                            else
                            {
                                doneWithPrint = true;
                            }
                            _logger?.LogInfo(LogLevel.Verbose, $"doneWithPrint : {doneWithPrint}");
                            if (doneWithPrint)
                            {
                                // various exit cases, printer done .. go home, user quit etc., as per use case
                                // do not want to do anything else.
                                // C5BLT-11185  Track if print is done
                                _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoWowPrint.ToString()+",");
                                // The progress trail now ends with the NoWowPrint marker, and the
                                // flow leaves through GoHome.
                                _logger?.LogInfo(LogLevel.Verbose, "no firstPrint PostOwsActivities");
                                _oobeSetupHelper.GoHome(_oobeArgs);
                            }
                            else
                            {
                                // The helper is written back before navigating so the
                                // congratulations page receives it.
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                HelperObject = _oobeSetupHelper;
                                _logger?.LogInfo(LogLevel.Verbose, $"go to OobeCongrats");
                                _oobeSetupHelper.GoToPage(PageId.OobeCongrats, _oobeArgs);
                                // The firstPrint entry is removed after navigating. Any later run
                                // of this branch then finds no key and treats the print as done,
                                // so it goes home instead of showing the congratulations page
                                // again.
                                if(null!=_oobeSetupHelper.PostOwsActivities)
                                { 
                                    //C5BLT-11185  make firstPrint F for dblclick add case remove it.
                                    if (_oobeSetupHelper.PostOwsActivities.ContainsKey(IXVEVO.OwsCommunication.OwsActivities.firstPrint.ToString()))
                                    {
                                        _oobeSetupHelper.PostOwsActivities.Remove(IXVEVO.OwsCommunication.OwsActivities.firstPrint.ToString());
                                    }
                                }
                            }
                        });
                        // Returning here skips the generic discovered-printer navigation that
                        // follows the installed-device branches.
                        return;
                    }
                    else if (_oobeSetupHelper.CurrentDevice?.IsNetworkConnected == false && _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb)
                    {
                        // Installed, but the device is reached only over USB and the user chose
                        // USB. What happens next depends on whether this machine is on a Wi-Fi
                        // network.
                        _logger?.LogInfo(LogLevel.Verbose, "Device is USB Connected");
                        // Check local wifi connection for usb-only devices
                        if (String.IsNullOrWhiteSpace(_oobeSetupHelper.ConnectedSsid))
                        {
                            // With no local SSID and no internet, the ethernet error is shown and
                            // the search stops. With internet available, control falls through to
                            // the discovered-printer page below.
                            if (!_oobeSetupHelper.ConnectionHelper.IsInternetAvailable(""))
                            {
                                // update the UI in the uithread
                                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    WaitingForData = false;
                                    ShowEthernetError = true;
                                });
                                return;
                            }
                        }
                        else
                        {
                            // The IP address arrives through the callback. If the callback is
                            // never invoked or reports an empty value, the address stays empty and
                            // the network lookup is skipped.
                            string printerIPAddress = string.Empty;
                            await _oobeSetupHelper.SetupUtils.CheckUsbOnlyDevice(_oobeSetupHelper.CurrentDevice, (value) => printerIPAddress = value);
                            if (!String.IsNullOrEmpty(printerIPAddress))
                            {
                                // get the full info of printer... need this info to handle device properperly
                                var devices = await _oobeSetupHelper.DeviceManager.DeviceDiscoveryService.SearchByAddress(printerIPAddress);
                                // A successful lookup replaces the USB device with its network
                                // view. The USB device is kept in UsbSaveDevice and
                                // NeedToSwitchBackToUSB is set, so a later step can return to it.
                                if (devices != null)
                                {
                                    // The progress trail gets a Usb2Netw marker for this switch.
                                    _oobeSetupHelper.UsbSaveDevice = _oobeSetupHelper.CurrentDevice;
                                    _oobeSetupHelper.CurrentDevice = new IXVEVO.CoreVm.SmartAppDeviceDataContract(devices);
                                    _oobeSetupHelper.NeedToSwitchBackToUSB = true;
                                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.Usb2Netw.ToString()+",");
                                }
                                else
                                {
                                    // On a failed lookup the current device stays the USB one, and
                                    // the NeedToSwitchBackToUSB check below decides the route.
                                    _logger.LogError(() => $"SearchByAddress:{printerIPAddress} failed");
                                }
                            }
                            // When the device was not switched to its network view, the business
                            // model decides the next page. When NeedToSwitchBackToUSB is already
                            // set, control falls through to the discovered-printer page instead.
                            if (_oobeSetupHelper.NeedToSwitchBackToUSB == false)
                            {
                                // The returned bool reports whether the business model could be
                                // fetched. PrinterBizModel and PrinterBizModelOffer are read from
                                // the helper afterwards.
                                var printerBizModel = await _oobeSetupHelper.CheckPrinterBizModel();

                                await IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    // update the UI in the uithread
                                    WaitingForData = false;
                                    // Checked again on the UI thread, because the exit signal may
                                    // have arrived while the business model call was awaited. In
                                    // that case no navigation happens.
                                    if (_oobeSetupHelper.ExitOobeSetup || ExitOobeEventTriggered)
                                    {
                                        _logger.LogExit(() => $" ExitOobeSetup:{_oobeSetupHelper.ExitOobeSetup} ExitOobeEventTriggered:{ExitOobeEventTriggered}");
                                    }
                                    else
                                    {
                                        // This uses the same model-to-page mapping as
                                        // OnErrorTryWifiHandler, except that E2E goes to the USB
                                        // soft landing page here.
                                        if (printerBizModel)
                                        {
                                            //Platform Independent code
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
                                            // go to wifiRecommend page
                                            _logger.LogError("Could not get BizModel from cloudservices .. assuming Flex no offer");
                                            // Treated as Flex with no offer, which maps to the
                                            // Wi-Fi recommendation page.
                                            _oobeSetupHelper.GoToPage(PageId.OobeUsbToWifiRecommend, _oobeArgs);
                                        }
                                    }
                                });
                                return;
                            }
                        }
                    }
                    // Shared ending for installed devices not handled above. It covers USB-only
                    // devices with internet but no SSID, and devices now switched to their network
                    // view. done is already true, so the loop ends after this pass.
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                    await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                    {
                                        // update the UI in the uithread
                                        WaitingForData = false;
                                        if (!_oobeSetupHelper.ExitOobeSetup && !ExitOobeEventTriggered)
                                        {
                                            _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                                        }
                                    });
                }
            }
            // Reached only when 9 passes went by without the device being installed. The early
            // exit returns skip it. The branches are tried in order, so manual-install mode takes
            // precedence over connection type and then over progress state.
            if (!done)
            {
                _logger.LogTiming(" Failed !done  at:", st);
                // we did not find a printer, and since we got here 
                // it mean that we lost usb connection
                // and should got back to find a wifi printer... 
                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    // In manual-install-then-exit mode a timeout is recorded as a manual-install
                    // failure and the flow goes home.
                    if (_oobeSetupHelper.ManualInstallThenExit)
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstFail;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                    else if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb ||
                            _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                    {
                        // For USB connection types the USB error is shown on this page instead of
                        // navigating. Its buttons retry or leave.
                        WaitingForData = false;
                        ShowUsbError = true;
                    }
                    else if (_oobeSetupHelper.CurrentState == OobeProgressStates.ManualInstall ||
                            _oobeSetupHelper.CurrentState == OobeProgressStates.DevAdded)
                    {
                        // Devices already in the manual-install or device-added state go home
                        // instead of showing an error.
                        WaitingForData = false;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                    else
                    {
                        WaitingForData = false;
                        // The discovered list is emptied before navigating, and navigation is
                        // skipped if an exit signal has arrived.
                        _oobeSetupHelper.DiscoveredPrinters.Clear();
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                        if (!_oobeSetupHelper.ExitOobeSetup && !ExitOobeEventTriggered)
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                        }
                    }
                });
            }

            // The log records both exit flags so a maintainer can tell a timeout apart from an
            // exit-driven stop.
            _logger.LogExit(() => $"OobeWaitForPrinterViewModel::FindAssociatedPrinters ExitOobeSetup:{_oobeSetupHelper.ExitOobeSetup} ExitOobeEventTriggered:{ExitOobeEventTriggered}");
        }

        /// <summary>
        /// FindAssociatedOrDiscoveredPrintersWithNoCurrentDevice
        /// </summary>
        private async Task FindAssociatedOrDiscoveredPrintersWithNoCurrentDevice()
        {
            _logger.LogEnter("OobeWaitForPrinterViewModel::FindAssociatedOrDiscoveredPrintersWithNoCurrentDevice");
            // The start time in ticks is logged only when all passes are used up without a result.
            DateTime startTime = DateTime.Now;
            long st = startTime.Ticks;
            bool done = false;
            // Gives 29 passes. Unlike FindAssociatedPrinters, a pass waits 1 second only when it
            // finds nothing new, so the total time also depends on how long each discovery call
            // takes.
            int retries = 30;
            bool bWaitingForAssociatedDevice = false;

            _logger.LogInfo(LogLevel.Verbose2, () => $"bWaitingForAssociatedDevice:{bWaitingForAssociatedDevice} IsUsbToEthernet:{_oobeSetupHelper.IsUsbToEthernet}");

            // Search Retry is intended to give network device enough time to finish activating and associating itself
            // with the LinuxOS, after update packages are applied and network device is rebooted.

            // The idea is to to keep going even in the case of exception during sys info or check association request.
            // Should only give up when there are no printers found after the entire duration of retries is exhausted.
            // and RetryKey is sent to indicate we could not find
            while (!done && --retries > 0)
            {
                _logger.LogInfo(LogLevel.Verbose2, () => $"while retries={retries} " +
                    $"_deviceList.Count={_deviceList?.Count} DiscoveredPrinters.Count={_oobeSetupHelper.DiscoveredPrinters?.Count} ");
                // Discover printers
                _deviceList = await _oobeSetupHelper.SetupUtils.DiscoverPrinters(null, _oobeArgs.IsAppSmb);
                _logger.LogInfo(LogLevel.Verbose2, () => $"AFTER         _deviceList.Count={_deviceList?.Count} DiscoveredPrinters.Count={_oobeSetupHelper.DiscoveredPrinters?.Count}");
                // Checked right after discovery returns. Returning here skips both the selection
                // and the fallback navigation.
                if (_oobeSetupHelper.ExitOobeSetup || ExitOobeEventTriggered)
                {
                    _logger?.LogExit(() => $"ExitOobeSetup:{_oobeSetupHelper.ExitOobeSetup} ExitOobeEventTriggered:{ExitOobeEventTriggered}");
                    return;
                }
                // Only printers that are new, or that came online since the last accepted list,
                // count as candidates for this pass.
                var likelyPrinters = new List<SmartAppDeviceDataContract>();
                if (_deviceList?.Count > 0)
                {
                    _logger.LogInfo(LogLevel.Info, () => $"new count={_deviceList.Count} and old count = {_oobeSetupHelper.DiscoveredPrinters?.Count}");
                    // When a previous list exists, each fresh entry is looked up in it with
                    // Equals. A printer is kept if it has no match, or if it is online now while
                    // its match was offline. For example, with previous [A offline, B online] and
                    // fresh [A online, B online, C], the candidates are A and C.
                    if (_oobeSetupHelper.DiscoveredPrinters?.Count > 0)
                    {
                        // The loop walks a ToList copy of the fresh list, and null entries are
                        // skipped.
                        foreach (var printerInList2 in _deviceList.ToList())
                        {
                            if (null != printerInList2)
                            {
                                var printerInList1 = _oobeSetupHelper.DiscoveredPrinters.FirstOrDefault(p => printerInList2.Equals(p));
                                if ((null == printerInList1) || (printerInList2.IsOnline && !printerInList1.IsOnline))
                                {
                                    likelyPrinters.Add(printerInList2);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no previous list every fresh entry is a candidate, nulls included.
                        // The filters below drop the nulls.
                        likelyPrinters.AddRange(_deviceList);
                    }
                }

                if (likelyPrinters.Count > 0)
                {
                    _logger.LogInfo(LogLevel.Info, () => $" likelyPrinters count = {likelyPrinters.Count}");

                    // USB connection types accept only candidates whose discovery record reports a
                    // connected USB link. Other connection types accept only network-connected
                    // candidates.
                    if (_oobeSetupHelper.ConnectionTypeSelected == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.ConnectionType.Usb ||
                        _oobeSetupHelper.ConnectionTypeSelected == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.ConnectionType.TempUsb)
                    {
                        List<SmartAppDeviceDataContract> usbPrinters = new List<SmartAppDeviceDataContract>();
                        foreach (var p in likelyPrinters)
                        {
                            if (p is not null)
                            {
                                if (p.Discovery.Usb.IsConnected)
                                {
                                    usbPrinters.Add(p);
                                }
                            }
                        }

                        _logger.LogInfo(LogLevel.Info, () => $" usbPrinters count = {usbPrinters.Count}");

                        // When candidates exist but none is USB-connected, the pass ends without
                        // the 1-second delay and discovery runs again at once.
                        if (usbPrinters.Count > 0)
                        {
                            // In manual-install-then-exit mode a found USB printer is recorded as
                            // success, the search ends and the flow returns home.
                            if (_oobeSetupHelper.ManualInstallThenExit)
                            {
                                // In manual-install-then-exit mode any USB-connected candidate
                                // counts as a success and the flow goes home.
                                done = true;
                                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    // update the UI in the uithread
                                    WaitingForData = false;
                                    _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstSuccess;
                                    _oobeSetupHelper.GoHome(_oobeArgs);
                                });
                            }
                            else
                            {
                                // The accepted list replaces DiscoveredPrinters, so the next page
                                // and later comparisons see only these USB printers.
                                _oobeSetupHelper.DiscoveredPrinters = usbPrinters;
                                done = true;
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    // update the UI in the uithread
                                    string printerInfo = _oobeSetupHelper.DiscoveredPrinterInfo != null ? "non-null" : "null";
                                    this._logger?.LogInfo(LogLevel.Verbose2, () => $"DiscoveredPrinterInfo: {printerInfo}, DiscoveredPrinters.Count: {_oobeSetupHelper.DiscoveredPrinters.Count}");
                                    WaitingForData = false;
                                    _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                                });
                            }
                        }
                    }
                    else
                    {
                        // For the network path, a candidate is accepted when it is non-null and
                        // network-connected.
                        List<SmartAppDeviceDataContract> networkedPrinters = new List<SmartAppDeviceDataContract>();
                        foreach (var p in likelyPrinters)
                        {
                            if (p != null && p.IsNetworkConnected)
                            {
                                networkedPrinters.Add(p);
                            }
                        }

                        _logger.LogInfo(LogLevel.Info, () => $" networkedPrinters count = {networkedPrinters.Count}");

                        if (networkedPrinters.Count > 0)
                        {
                            if (_oobeSetupHelper.ManualInstallThenExit)
                            {
                                // Success needs a current device and an associated first
                                // candidate, with the first taken in discovery order. Otherwise
                                // the state is set to a manual-install failure. Either way the
                                // flow goes home.
                                if (_oobeSetupHelper.CurrentDevice != null && networkedPrinters[0].IsAssociated)
                                {
                                    _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstSuccess;
                                }
                                else
                                {
                                    _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstFail;
                                }
                                done = true;

                                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    // update the UI in the uithread
                                    WaitingForData = false;
                                    _oobeSetupHelper.GoHome(_oobeArgs);
                                });
                            }
                            else
                            {
                                // The accepted network printers replace DiscoveredPrinters, and
                                // the flow moves to the discovered-printer page.
                                _oobeSetupHelper.DiscoveredPrinters = networkedPrinters;
                                done = true;
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    // update the UI in the uithread
                                    WaitingForData = false;
                                    _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // The wait happens only when no candidates were found. This keeps repeated
                    // discovery of an unchanged network to about one pass per second plus
                    // discovery time.
                    await Task.Delay(1000);
                }
            }
            // Same fallback order as in FindAssociatedPrinters. Here, though, the last branch
            // navigates without first checking the exit flags.
            if (!done)
            {
                _logger.LogTiming(" Failed !done  at:", st);
                // we did not find a printer, and since we got here 
                // it mean that we lost usb connection
                // and should got back to find a wifi printer... 
                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    if (_oobeSetupHelper.ManualInstallThenExit)
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstFail;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                    else if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb ||
                            _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                    {
                        WaitingForData = false;
                        ShowUsbError = true;
                    }
                    else if (_oobeSetupHelper.CurrentState == OobeProgressStates.ManualInstall ||
                            _oobeSetupHelper.CurrentState == OobeProgressStates.DevAdded)
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                    else
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.DiscoveredPrinters.Clear();
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                        _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                    }
                });
            }
            _logger.LogExit("OobeWaitForPrinterViewModel::FindAssociatedOrDiscoveredPrintersWithNoCurrentDevice");
        }

        /// <summary>
        /// FindAssociatedOrDiscoveredPrintersWithUSBprinterSelected
        /// </summary>
        private async Task FindAssociatedOrDiscoveredPrintersWithUSBprinterSelected()
        {
            _logger.LogEnter("OobeWaitForPrinterViewModel::FindAssociatedOrDiscoveredPrintersWithUSBprinterSelected");
            // The start time in ticks is logged only if the passes are used up without a match.
            DateTime startTime = DateTime.Now;
            long st = startTime.Ticks;
            bool done = false;
            // Gives 29 passes, with a 1-second wait only on passes that find no new or newly
            // online printer.
            int retries = 30;
            bool bWaitingForAssociatedDevice = false;

            _logger.LogInfo(LogLevel.Verbose2, () => $"bWaitingForAssociatedDevice:{bWaitingForAssociatedDevice} IsUsbToEthernet:{_oobeSetupHelper.IsUsbToEthernet}");

            // Search Retry is intended to give network device enough time to finish activating and associating itself
            // with the LinuxOS, after update packages are applied and network device is rebooted.

            // The idea is to to keep going even in the case of exception during sys info or check association request.
            // Should only give up when there are no printers found after the entire duration of retries is exhausted.
            // and RetryKey is sent to indicate we could not find
            while (!done && --retries > 0)
            {
                _logger.LogInfo(LogLevel.Verbose2, () => $"while retries={retries} " + 
                    $"_deviceList.Count={_deviceList?.Count} DiscoveredPrinters.Count={_oobeSetupHelper.DiscoveredPrinters?.Count} ");
                // Discover printers
                _deviceList = await _oobeSetupHelper.SetupUtils.DiscoverPrinters(null, _oobeArgs.IsAppSmb);
                _logger.LogInfo(LogLevel.Verbose2, () => $"AFTER         _deviceList.Count={_deviceList?.Count} DiscoveredPrinters.Count={_oobeSetupHelper.DiscoveredPrinters?.Count}");
                // Returning here skips the fallback at the end, so the page is left as it is when
                // an exit is signalled.
                if (_oobeSetupHelper.ExitOobeSetup || ExitOobeEventTriggered)
                {
                    _logger?.LogExit(() => $"ExitOobeSetup:{_oobeSetupHelper.ExitOobeSetup} ExitOobeEventTriggered:{ExitOobeEventTriggered}");
                    return;
                }
                var likelyPrinters = new List<SmartAppDeviceDataContract>();
                if (_deviceList?.Count > 0)
                {
                    _logger.LogInfo(LogLevel.Info, () => $"new count={_deviceList.Count} and old count = {_oobeSetupHelper.DiscoveredPrinters?.Count}");
                    if (_oobeSetupHelper.DiscoveredPrinters?.Count > 0)
                    {
                        foreach (var printerInList2 in _deviceList.ToList())
                        {
                            if (null != printerInList2)
                            {
                                var printerInList1 = _oobeSetupHelper.DiscoveredPrinters.FirstOrDefault(p => printerInList2.Equals(p));
                                if ((null == printerInList1) || (printerInList2.IsOnline && !printerInList1.IsOnline))
                                {
                                    likelyPrinters.Add(printerInList2);
                                }
                            }
                        }
                    }
                    else
                    {
                        likelyPrinters.AddRange(_deviceList);
                    }
                }

                if (likelyPrinters.Count > 0)
                {
                    _logger.LogInfo(LogLevel.Info, () => $" likelyPrinters count = {likelyPrinters.Count}");
                    // Looks for the network twin of the selected USB printer among the candidates.
                    // Each Add is followed by break, so this list holds at most one printer.
                    List<SmartAppDeviceDataContract> networkedPrinters = new List<SmartAppDeviceDataContract>();
                    foreach (var p in likelyPrinters)
                    {
                        // A candidate needs a current device to compare with. Without one, nothing
                        // matches and the loop goes on to the next pass.
                        if (p != null && p.IsNetworkConnected && _oobeSetupHelper.CurrentDevice != null)
                        {
                            if (_oobeSetupHelper.IsUsbToEthernet)
                            {
                                // is the printers uuid same as the usb printer
                                SmartAppDeviceDataContract deviceForSelectedPrinter = _oobeSetupHelper.CurrentDevice;

                                // In USB-to-Ethernet mode the match is by UUID. A candidate is
                                // skipped when either side has an empty UUID.
                                if (p.IsNetworkConnected
                                && !string.IsNullOrEmpty(deviceForSelectedPrinter.Uuid) && !string.IsNullOrEmpty(p.Uuid))
                                {
                                    // Both UUIDs are lowercased and stripped of "urn:" and
                                    // "uuid:", so "urn:uuid:1A2B" and "uuid:1a2b" both become
                                    // "1a2b" and are treated as equal.
                                    var uuid1 = deviceForSelectedPrinter.Uuid.ToLower().Replace("urn:", "").Replace("uuid:", "");
                                    string uuid2 = p.Uuid.ToLower().Replace("urn:", "").Replace("uuid:", "");
                                    if (!uuid1.Equals(uuid2))
                                    {
                                        // A candidate with a different UUID is skipped, and the
                                        // scan moves on to the next candidate.
                                        continue;
                                    }
                                    networkedPrinters.Add(p);
                                    break;
                                }
                            }
                            else if (_oobeSetupHelper.CurrentDevice.IpAddress == p.IpAddress)
                            {
                                // is the ip address same as the usb printer
                                networkedPrinters.Add(p);
                                // Outside USB-to-Ethernet mode the match is by equal IP address,
                                // and the first such candidate is taken.
                                break;
                            }
                        }
                    }

                    _logger.LogInfo(LogLevel.Info, () => $" networkedPrinters count = {networkedPrinters.Count}");

                    // When the USB printer has no network twin yet, the pass ends without the
                    // 1-second delay and discovery runs again.
                    if (networkedPrinters.Count > 0)
                    {
                        if (_oobeSetupHelper.ManualInstallThenExit)
                        {
                            // In manual-install-then-exit mode success needs a current device and
                            // an associated match. Otherwise the state is a manual-install
                            // failure. The flow goes home either way.
                            if (_oobeSetupHelper.CurrentDevice != null && networkedPrinters[0].IsAssociated)
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstSuccess;
                            }
                            else
                            {
                                _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstFail;
                            }
                            done = true;
                            await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                // update the UI in the uithread
                                WaitingForData = false;
                                _oobeSetupHelper.GoHome(_oobeArgs);
                            });
                        }
                        else
                        {
                            // The match becomes the whole DiscoveredPrinters list before
                            // navigating.
                            _oobeSetupHelper.DiscoveredPrinters = networkedPrinters;
                            done = true;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                            await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                // update the UI in the uithread
                                WaitingForData = false;
                                // In USB-to-Ethernet mode the matched network printer replaces the
                                // current device, the USB one is kept in PreviousDevice, and the
                                // connection type is switched to Ethernet.
                                if (_oobeSetupHelper.IsUsbToEthernet)
                                {
                                    if (networkedPrinters.Count == 1)
                                    {
                                        _oobeSetupHelper.PreviousDevice = _oobeSetupHelper.CurrentDevice;
                                        _oobeSetupHelper.CurrentDevice = networkedPrinters[0];
                                        _oobeSetupHelper.ConnectionTypeSelected = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.ConnectionType.Ethernet;
                                        // If the user picked a USB device and asked to switch back
                                        // to USB later, the SkipRemUsb marker is recorded and the
                                        // flow goes straight to the printer-connected page.
                                        // Otherwise it asks the user to unplug the USB cable.
                                        if (_oobeSetupHelper.IsUSBDevicePicked && _oobeSetupHelper.NeedToSwitchBackToUSB)
                                        {
                                            // user has asked to get USB set up after sw..completed., so no need to switch back for install..
                                            //C5BLT-11185  keep track of state
                                            _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.SkipRemUsb.ToString()+",");
                                            _oobeSetupHelper.GoToPage(PageId.OobePrinterConnected, _oobeArgs);
                                        }
                                        else
                                        {
                                            // the printer should  got back to USB mode.. we dont need to care much
                                            // With One Two multiflow  .. in case software install fails and new printer found
                                            _oobeSetupHelper.GoToPage(PageId.OobeUnplugUsbCable, _oobeArgs);
                                        }
                                    }
                                    else
                                    {
                                        _oobeSetupHelper.PreviousDevice = _oobeSetupHelper.CurrentDevice;
                                        _oobeSetupHelper.CurrentDevice = networkedPrinters[0];
                                        _oobeSetupHelper.ConnectionTypeSelected = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.ConnectionType.Ethernet;
                                        if (_oobeSetupHelper.IsUSBDevicePicked && _oobeSetupHelper.NeedToSwitchBackToUSB)
                                        {
                                            // We should get user to deselect old printer
                                            // user has asked to get USB set up after sw..completed., 
                                            //C5BLT-11185 Keep track
                                            _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.SkipRemUsb.ToString()+",");
                                            
                                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                            HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                                            _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                                        }
                                        else
                                        {
                                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                            HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                                            _oobeSetupHelper.GoToPage(PageId.OobeUnplugUsbCable, _oobeArgs);
                                        }
                                    }
                                }
                                else
                                {
                                    // Wired
                                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                    // Outside USB-to-Ethernet mode the match goes to the
                                    // discovered-printer page without changing the current device
                                    // or connection type.
                                    HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                                    _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                                }
                            });
                        }
                    }
                }
                else
                {
                    // The wait happens only when no candidates were found in this pass.
                    await Task.Delay(1000);
                }
            }
            // Runs after 29 passes with no match. The first three branches match the other loops.
            // After that, with a current device, USB-to-Ethernet mode shows the ethernet error,
            // and other devices go to manual install or to an empty discovered list.
            if (!done)
            {
                _logger.LogTiming(" Failed !done  at:", st);
                // we did not find a printer, and since we got here 
                // it mean that we lost usb connection
                // and should got back to find a wifi printer... 
                await Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    if (_oobeSetupHelper.ManualInstallThenExit)
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.CurrentState = OobeProgressStates.CancelButManInstFail;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                    else if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb ||
                            _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                    {
                        WaitingForData = false;
                        ShowUsbError = true;
                    }
                    else if (_oobeSetupHelper.CurrentState == OobeProgressStates.ManualInstall ||
                            _oobeSetupHelper.CurrentState == OobeProgressStates.DevAdded)
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    }
                    else if (_oobeSetupHelper.CurrentDevice != null)
                    {
                        if (_oobeSetupHelper.IsUsbToEthernet)
                        {
                            WaitingForData = false;
                            // In USB-to-Ethernet mode a missing network twin is shown as the
                            // ethernet error on this page, and no navigation happens.
                            ShowEthernetError = true;
                        }
                        else if (_oobeSetupHelper.CurrentDevice?.IsSmartClickEnabled == true ||
                                 (_oobeSetupHelper.CurrentDevice?.IsSmartClickEnabled == false  && _oobeSetupHelper?.SetupUtils?.SystemUtilities?.SystemInfo?.GetPlatform() == Jarvis.SysUtils.HP_Platform.Android)) // android only 
                        {
                            // Taken when IsSmartClickEnabled is true, or when it is false and the
                            // platform reported by SystemUtilities is Android. The flow goes to
                            // the manual install page.
                            WaitingForData = false;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                            _oobeSetupHelper.GoToPage(PageId.OobeManualInstall, _oobeArgs);
                        }
                        else
                        {
                            // Any other device gets an emptied discovered list and the
                            // discovered-printer page.
                            WaitingForData = false;
                            _oobeSetupHelper.DiscoveredPrinters.Clear();
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                            _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                        }
                    }
                    else
                    {
                        // With no current device left, the discovered list is emptied and the
                        // discovered-printer page is shown.
                        WaitingForData = false;
                        _oobeSetupHelper.DiscoveredPrinters.Clear();
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper; // we dont do go to page so this has to be set either..
                        _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                    }
                });
            }
            // The exit log entry carries the dispatcher's name instead of this method's own name.
            _logger.LogExit("OobeWaitForPrinterViewModel::FindAssociatedOrDiscoveredPrinters");
        }
    }
}
