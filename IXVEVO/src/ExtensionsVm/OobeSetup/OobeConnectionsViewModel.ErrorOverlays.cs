/*
 * Handles the buttons on the connections page's error overlays: the Wi-Fi reconnect error, the
 * try-Ethernet error and the check-for-update prompt. Each handler hides its overlay or keeps it
 * shown, reads the shared setup helper's state and printer type, and moves the flow to another
 * page through that helper. Before it navigates, each handler puts the helper into both the page
 * arguments and HelperObject, so the next page receives the same setup state.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeConnectionsViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Runs when the reconnect error is dismissed. It hides the overlay and reads the connected
        /// SSID again, and if that read still fails it shows the overlay again.
        /// </summary>
        public async Task ReconnectDoneHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "PcWifiReconnectErrorModal", "HardwareSetup-v01", "/OobeConnectionWifi/", null, "Done");
            DisplayReconnectErrorOverlay = false;
            if (!await GetConnectedSsidAgain())
            {
                DisplayReconnectErrorOverlay = true;
            }
            else
            {
                // When the printer is already added or setup has completed, the connection type is
                // settled here and the flow jumps straight to the printer-connected page.
                if (_oobeSetupHelper.CurrentState == OobeProgressStates.AwcCmplt || _oobeSetupHelper.CurrentState == OobeProgressStates.DevAdded)
                {
                    // A temporary USB link is recorded as Wi-Fi from now on. An existing UsbToWifi
                    // connection kind is kept, and any other kind becomes UsbSetupOfWireless.
                    if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb)
                    {
                        if (_oobeSetupHelper.PrinterConnection != PrinterConnectionType.UsbToWifi)
                            _oobeSetupHelper.PrinterConnection = PrinterConnectionType.UsbSetupOfWireless;
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    }
                    else
                    {
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.BeaconingAwc;
                    }
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobePrinterConnected, _oobeArgs);
                        });
                }
                else
                {
                    // If the printer was not yet added and an exit was requested, the user is sent
                    // home instead of setup resuming.
                    if (_exitFlow)
                    {
                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "UserCancelledAfterReconnect", null);
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        });
                    }
                    else
                    {
                        // Setup restarts only from the two connecting states. In any other state
                        // the overlay stays hidden and the page stays as it is.
                        if (_oobeSetupHelper.CurrentState == OobeProgressStates.AwcConn || _oobeSetupHelper.CurrentState == OobeProgressStates.AwcConnBle)
                        {
                            await StartSetupProcess();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dismisses the try-Ethernet error and picks the next page by printer kind. E2E printers
        /// and flex printers with an offer go to their own USB-to-network pages, and all others go
        /// to the setup choice page.
        /// </summary>
        public async Task TryEthernetHandler()
        {
            ShowTryEthernetError = false;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;

            // The CDM check needs a selected device, so it is skipped when there is none. It runs
            // before the printer-kind checks below.
            if (_oobeSetupHelper.CurrentDevice != null)
            {
                await _oobeSetupHelper.CheckIfCdmPrinter();
            }

            if (IsE2EPrinter)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeForceUsbToNetwork, _oobeArgs);
            }
            else if (IsFlexPrinterWithOffer)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeFlexUsbToNetwork, _oobeArgs);
            }
            else
            {
                // Both USB flags are reset only when both are set, so a pending switch back to USB
                // is dropped before the flow returns to setup choice.
                if (_oobeSetupHelper.IsUSBDevicePicked && _oobeSetupHelper.NeedToSwitchBackToUSB)
                {
                    _logger?.LogInfo(LogLevel.Debug, "revert IsUSBDevicePicked and NeedToSwitchBackToUSB");
                    _oobeSetupHelper.NeedToSwitchBackToUSB = false;
                    _oobeSetupHelper.IsUSBDevicePicked = false;
                }

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
            }
        }

        /// <summary>
        /// Marks the launch as coming from a failed USB-to-Wi-Fi E2E setup. On the UI thread it
        /// then opens the OD check page when OdFlow is set, and otherwise the online setup start
        /// page.
        /// </summary>
        public async Task CheckUpdateHandler()
        {
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeArgs.LaunchFrom = OobeLaunchFrom.UsbToWifiE2EFail.ToString();
                _oobeArgs.onBoardingType = OwsSetupOnboardingType.printerSetup;

                if (_oobeSetupHelper.OdFlow)
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeCheckOd, _oobeArgs);
                }
                else
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                }
            });
        }
    }
}
