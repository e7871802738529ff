/*
 * Provides the set-up steps that the pages call on the shared helper: raising its events, choosing
 * the next small-business page, checking the printer's network, business model and association,
 * and sending set-up commands to the printer. Almost every step reads CurrentDevice and returns
 * false, null or an empty result when it is null, so a device must be chosen before most calls do
 * anything. Results the pages need later, such as PrinterBizModel, DriverResult and
 * Display5GHzError, are stored on the helper as well as returned. ClearOobeHelper resets the
 * per-run choices so that the next run starts fresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.SmartAppVm;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// The set-up steps that the pages ask the helper for: events, the order of the small-business
    /// (Seahawk) pages, the printer checks and the device calls of the flow.
    /// </summary>
    public partial class OobeSetupHelper : IOobeSetupHelper
    {
        /// <summary>
        /// The file name looked up in local storage by GetFirstPrintFile.
        /// </summary>
        private const string FIRST_PRINT_FILE_NAME = "HpSmart_print.pdf";

        /// <summary>
        /// The small-business set-up pages in the order they are shown.
        /// </summary>
        private static readonly PageId[] SeahawkPages =
        {
            PageId.OobeNetworkSummary,
            PageId.OobeProxySetup,
            PageId.OobeChoiceScreen,
            PageId.OobeSetRegionLanguage,
            PageId.OobeUpdateSecurity,
            PageId.OobeFirmwareUpdate,
            PageId.OobePairing,
            PageId.OobeInstallPrinter
        };

        #region Events
        public event EventHandler<object> CancelEvent;
        public event EventHandler<object> ExitOobeEvent;
        public event DeviceChangedHandler DeviceChangeMessage;

        /// <summary>
        /// Each raiser uses a null-conditional invoke, so with no subscribers it does nothing.
        /// </summary>
        public void OnCancelEvent(object sender, EventArgs e)
        {
            CancelEvent?.Invoke(sender, e);
        }

        public void OnExitOobeEvent(object sender, EventArgs e)
        {
            ExitOobeEvent?.Invoke(sender, e);
        }

        public void InvokeDeviceAdded(SmartAppDeviceDataContract ddc)
        {
            // Wraps the device in an Added change so listeners can tell it from a removal raised
            // by InvokeDeviceRemoved.
            DeviceChangeMessage?.Invoke(this, new DeviceChangedEventArgs(DeviceChangedEventArgs.ChangeType.Added, ddc));
        }

        public void InvokeDeviceRemoved(SmartAppDeviceDataContract ddc)
        {
            DeviceChangeMessage?.Invoke(this, new DeviceChangedEventArgs(DeviceChangedEventArgs.ChangeType.Removed, ddc));
        }
        #endregion

        #region Flow
        /// <summary>
        /// The page after currPage in the small-business set-up. Proxy opens the proxy page, Skip
        /// and AlreadyPaired move on without the printer, Retry stays, Restart starts set-up again,
        /// Icc goes back to the network summary and Unrecoverable goes to the printer install. A
        /// next page that needs the printer while it is offline is OobeOfflineAlert.
        /// </summary>
        public PageId NextSeahawkPage(PageId currPage, PageSubId subContext = PageSubId.None)
        {
            PageId next;
            switch (subContext)
            {
                case PageSubId.Proxy:
                    next = PageId.OobeProxySetup;
                    break;
                case PageSubId.Retry:
                    next = currPage;
                    break;
                case PageSubId.Restart:
                    next = PageId.OobeInitialize;
                    break;
                case PageSubId.Icc:
                    next = PageId.OobeNetworkSummary;
                    break;
                case PageSubId.Unrecoverable:
                    next = PageId.OobeInstallPrinter;
                    break;
                // Skip, AlreadyPaired, None and any other sub context take the next page in
                // SeahawkPages.
                default:
                    var index = Array.IndexOf(SeahawkPages, currPage);
                    if (index < 0)
                    {
                        // The pages that connect the printer lead into the summary.
                        next = SeahawkPages[0];
                    }
                    else
                    {
                        // The last page is clamped: from OobeInstallPrinter (index 7) Math.Min(8,
                        // 7) keeps 7, so the page repeats. From OobeNetworkSummary (index 0) index
                        // 1 is the proxy page, which is skipped, giving OobeChoiceScreen. The skip
                        // cannot run past the end because the proxy page is never last.
                        index = Math.Min(index + 1, SeahawkPages.Length - 1);
                        // The proxy page is only shown when asked for.
                        if (SeahawkPages[index] == PageId.OobeProxySetup)
                        {
                            index++;
                        }
                        next = SeahawkPages[index];
                    }
                    break;
            }

            // Only plain and Retry moves are redirected; the printer install and restart pages,
            // and pages chosen by Proxy, Icc or Unrecoverable, stay as they are even when the
            // printer is offline.
            if ((subContext == PageSubId.None || subContext == PageSubId.Retry) && next != PageId.OobeInstallPrinter
                && next != PageId.OobeInitialize && CurrentDevice != null && !CurrentDevice.IsOnline)
            {
                next = PageId.OobeOfflineAlert;
            }
            Logger?.LogInfo(LogLevel.Information, () => $"NextSeahawkPage {currPage} {subContext} -> {next}");
            return next;
        }

        /// <summary>
        /// Clears what one run of set-up chose, so that the next run starts fresh.
        /// </summary>
        private void ClearOobeHelper()
        {
            // NumberOfOobeFlowEntries goes back to 0 along with the lists and flags, so counting
            // starts again on the next run.
            Logger?.LogEnter();
            DiscoveredPrinters.Clear();
            WifiNetworksList.Clear();
            PrinterInfo = null;
            DiscoveredPrinterInfo = null;
            ConnectedWifiNetworkInfo = null;
            ConnectedWifiNetworkSecurityKey = null;
            ConnectedSsid = string.Empty;
            UserEnteredSsid = string.Empty;
            PrinterIpAddress = string.Empty;
            NetworkPrinterDisplayName = null;
            ConnectionTypeSelected = ConnectionType.Unknown;
            PrinterConnection = PrinterConnectionType.Unknown;
            UserSelectedWifi = false;
            IsUserEnteredWifiSsid = false;
            IsDevicePicked = false;
            IsUSBDevicePicked = false;
            ManualInstallThenExit = false;
            IsDeviceSaved = false;
            IsOwsDone = false;
            OwsCompleted = false;
            OwsSkipped = false;
            Display5GHzError = false;
            NumberOfOobeFlowEntries = 0;
            Logger?.LogExit();
        }

        private void CheckLogonService()
        {
            // Keeps any earlier _logonService when no instance is active.
            if (LogonServiceActive.Instance != null)
            {
                _logonService = LogonServiceActive.Instance;
            }
        }

        private void CreatePrintBasicTaskTemeletry()
        {
            // Records a screen-shown event only for an installed current device; otherwise nothing
            // is sent.
            if (CurrentDevice != null && IsDeviceInstalled)
            {
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "PrintBasicTask");
            }
        }

        /// <summary>
        /// The flags are set before the device call, so they hold even when there is no current
        /// device and the call is skipped.
        /// </summary>
        public async Task SetFlagsForSkipUsbToNetwork()
        {
            Logger?.LogEnter();
            // The printer stays on USB and online set-up is left out.
            OwsSkipped = true;
            IsUsbToWifi = false;
            IsUsbToEthernet = false;
            NeedToSwitchBackToUSB = false;
            ConnectionTypeSelected = ConnectionType.Usb;
            PrinterConnection = PrinterConnectionType.AlreadyConnectedUsb;
            if (CurrentDevice != null)
            {
                await DeviceManager.DeviceOperationService.SetOwsOobeCompleted(CurrentDevice, true);
            }
            Logger?.LogExit();
        }
        #endregion

        #region Printer checks
        /// <summary>
        /// Shows the error when the computer's network supports 5 GHz but is not dual band and the
        /// printer has no 5 GHz support; with no connected network the flag is cleared.
        /// </summary>
        public bool Check5GhzError()
        {
            var network = ConnectedWifiNetworkInfo;
            Display5GHzError = network != null && network.Is5GhzSupported && !network.IsDualBandNetwork && !PrinterSupports5GhzNetwork;
            return Display5GHzError;
        }

        /// <summary>
        /// Asks the printer for its Ethernet and multi-port Ethernet settings through a callback.
        /// It counts as on Ethernet only if the call succeeded and a connected port's IPv4 address
        /// equals the device's address, so a wired port with another address gives false.
        /// </summary>
        public async Task<bool> CheckIfPrinterIsOnEthernet(SmartAppDeviceDataContract device)
        {
            List<IPSettings> settings = null;
            var succeeded = await DeviceManager.DeviceOperationService.GetIPSettings(device,
                new List<ConnectivityPortType> { ConnectivityPortType.Ethernet, ConnectivityPortType.EthernetMultiPort },
                value => settings = value);
            var onEthernet = succeeded && settings != null && settings.Any(s => s.IsConnected && s.IPv4Settings?.IPv4Address?.IPv4Address == device.IpAddress);
            Logger?.LogInfo(LogLevel.Information, () => $"CheckIfPrinterIsOnEthernet {device.IpAddress}: {onEthernet}");
            return onEthernet;
        }

        /// <summary>
        /// Treated as the same network when CheckIfOnWifiNetwork returns false or the device
        /// reports no SSID; otherwise the SSIDs must match exactly, case included. setMismatch gets
        /// the opposite of the result.
        /// </summary>
        public async Task<bool> CheckDiscoveredPrinterIsOnSameWifi(SmartAppDeviceDataContract device, Action<bool> setMismatch)
        {
            var onWifi = await CheckIfOnWifiNetwork();
            // A printer on Ethernet shares the network of any computer on it.
            var same = !onWifi || string.IsNullOrEmpty(device?.Discovery?.Ssid) || string.Equals(device.Discovery.Ssid, ConnectedSsid, StringComparison.Ordinal);
            setMismatch?.Invoke(!same);
            return same;
        }

        public async Task<bool> IsPrinterConnectionAvailable()
        {
            if (CurrentDevice == null || ConnectionHelper == null)
            {
                return false;
            }
            return await ConnectionHelper.VerifyNetworkConnection(CurrentDevice.Discovery);
        }

        /// <summary>
        /// The answer is cached in _isHpPlus once a model is known; only Plus gives true. A failed
        /// lookup sets NoInfo, not None, so it is not retried and the method keeps returning null.
        /// </summary>
        public async Task<bool?> IsHpPlusPrinter()
        {
            if (_isHpPlus == null && CurrentDevice != null)
            {
                if (PrinterBizModel == BizModelEnum.None)
                {
                    await CheckPrinterBizModel();
                }
                if (PrinterBizModel != BizModelEnum.None && PrinterBizModel != BizModelEnum.NoInfo)
                {
                    _isHpPlus = PrinterBizModel == BizModelEnum.Plus;
                }
            }
            return _isHpPlus;
        }

        /// <summary>
        /// Asks the cloud for the printer's business model with its postcard. True when a model
        /// came back.
        /// </summary>
        public async Task<bool> CheckPrinterBizModel()
        {
            Logger?.LogEnter();
            // Every failure path sets NoInfo so that callers can tell a failed lookup from one
            // never tried (None).
            if (CurrentDevice == null || DeviceManager?.CloudDeviceManager == null)
            {
                PrinterBizModel = BizModelEnum.NoInfo;
                return false;
            }
            var postcardbase64 = await GetBase64Postcard(CurrentDevice);
            if (string.IsNullOrWhiteSpace(postcardbase64))
            {
                PrinterBizModel = BizModelEnum.NoInfo;
                Logger?.LogExit("no postcard");
                return false;
            }
            StringResponseResult resp = null;
            // The response is captured only to log its status code when no model comes back.
            var bizModel = await DeviceManager.CloudDeviceManager.GetBizModel(postcardbase64, string.Empty, v => resp = v);
            if (bizModel == null)
            {
                PrinterBizModel = BizModelEnum.NoInfo;
                Logger?.LogExit(() => $"GetBizModel failed {resp?.StatusCode}");
                return false;
            }
            // E2E and Flex map across directly; any other model type becomes Unknown. The offer is
            // stored only on success.
            if (bizModel.Model == BizModelType.E2E)
            {
                PrinterBizModel = BizModelEnum.E2E;
            }
            else if (bizModel.Model == BizModelType.Flex)
            {
                PrinterBizModel = BizModelEnum.Flex;
            }
            else
            {
                PrinterBizModel = BizModelEnum.Unknown;
            }
            PrinterBizModelOffer = bizModel.Offer;
            Logger?.LogExit(() => $"PrinterBizModel {PrinterBizModel} offer {PrinterBizModelOffer}");
            return true;
        }

        /// <summary>
        /// The printer's identification postcard, base64 encoded; null when it gives none.
        /// </summary>
        private async Task<string> GetBase64Postcard(SmartAppDeviceDataContract device)
        {
            string postcard = null;
            // A failed call or a blank postcard both give null. Otherwise the text is UTF-8
            // encoded and then base64 encoded, so "ab" becomes "YWI=".
            if (!await DeviceManager.DeviceOperationService.GetIdentificationPostcard(device, value => postcard = value, null) || string.IsNullOrWhiteSpace(postcard))
            {
                return null;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(postcard));
        }

        /// <summary>
        /// With no internet on the printer, a small-business printer without online set-up asks
        /// for the printer consent (or the SMB notice) and then goes to the next set-up page. True
        /// when the page changed.
        /// </summary>
        public async Task<bool> CheckSmbOwsOptions(OobeExtCommandEventArgs args, Action<bool> setShowSmbPrinterModal = null,
            Action<string> printerConsentUrl = null)
        {
            Logger?.LogEnter();
            // Returns false without navigating in both early cases; only the second one raises the
            // modal through setShowSmbPrinterModal.
            if (CurrentDevice == null || !CurrentDevice.IsSmbDevice)
            {
                Logger?.LogExit("not an SMB printer");
                return false;
            }
            // The custom feature check compares with true, so a null DeveloperSettings counts as
            // off.
            if (!IsAppSmb && DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode") != true)
            {
                // An SMB printer is set up by the small-business app.
                setShowSmbPrinterModal?.Invoke(true);
                Logger?.LogExit("SMB printer modal");
                return false;
            }
            if (await IsPrinterConnectionAvailable())
            {
                // The consent callback gets a URL built from the device's IP address, or null when
                // discovery has no network address; it is not called at all when the connection
                // check fails.
                printerConsentUrl?.Invoke(CurrentDevice.Discovery?.Network?.IpAddress != null ? $"http://{CurrentDevice.IpAddress}/" : null);
            }
            // OobeInitialize is not in SeahawkPages, so this yields the network summary, or the
            // offline alert when the printer is offline.
            GoToPage(NextSeahawkPage(PageId.OobeInitialize), args);
            Logger?.LogExit("next set-up page");
            return true;
        }

        /// <summary>
        /// Marks the device associated when the computer has a print queue for it, then keeps it
        /// in the recent devices.
        /// </summary>
        public async Task CheckAssociatednessSaveDevice()
        {
            Logger?.LogEnter();
            if (CurrentDevice == null)
            {
                Logger?.LogExit("no device");
                return;
            }
            try
            {
                var installed = await AssociatedProvider.GetInstalledDevicesAsync(DeviceManager, Logger);
                // A queue matches by unique id or by an equal, non-empty IP address; an empty
                // address never matches.
                var match = installed?.FirstOrDefault(d => d.EqualsUniqueId(CurrentDevice.Discovery)
                    || (!string.IsNullOrEmpty(d.IpAddress) && d.IpAddress == CurrentDevice.IpAddress));
                if (match != null)
                {
                    CurrentDevice.Discovery.IsAssociated = true;
                    CurrentDevice.Discovery.InitializeFrom(match, false);
                }
            }
            catch (Exception ex)
            {
                Logger?.LogException("CheckAssociatednessSaveDevice", ex);
            }
            await SaveRecentSelectedItem();
            Logger?.LogExit(() => $"IsAssociated {CurrentDevice?.IsAssociated}");
        }

        /// <summary>
        /// Keeps an associated network printer in the installed-devices file.
        /// </summary>
        private async Task PersistTheAssociatedStatus(SmartAppDeviceDataContract device)
        {
            // Only network-connected devices are persisted; others are left as they are.
            if (device.IsNetworkConnected)
            {
                await ProcessNewlyInstalledNetworkDevice(device);
            }
        }

        /// <summary>
        /// The printer's name with its host name, "Model (host)"; the name alone when the host
        /// name is not known.
        /// </summary>
        public async Task<string> CreateDisplayNameWithHostname(SmartAppDeviceDataContract CurrentDevice, string displayName)
        {
            var hostName = CurrentDevice?.HostName;
            if (string.IsNullOrEmpty(hostName) && CurrentDevice != null)
            {
                NetAppsInfoContainer netApps = null;
                if (await DeviceManager.DeviceOperationService.GetNetAppsInfo(CurrentDevice, value => netApps = value))
                {
                    hostName = netApps?.BonjourName;
                }
            }
            return string.IsNullOrEmpty(hostName) ? displayName : $"{displayName} ({hostName})";
        }

        public async Task RemovePrinterFromCarousel()
        {
            Logger?.LogEnter();
            if (CurrentDevice != null && DeviceManager != null)
            {
                // The device is removed from all three user lists. If it was selected, the first
                // remaining app device (or null) becomes selected, and the lists are saved only
                // when a match was found.
                var recentDev = await DeviceManager.FindDeviceInAllRecents(CurrentDevice);
                if (recentDev != null)
                {
                    DeviceManager.AppUserDevices.Remove(recentDev);
                    DeviceManager.OtherUserDevices.Remove(recentDev);
                    DeviceManager.AllUserDevices.Remove(recentDev);
                    if (DeviceManager.SelectedItem == recentDev)
                    {
                        DeviceManager.SelectedItem = DeviceManager.AppUserDevices.FirstOrDefault();
                    }
                    await DeviceManager.SaveApplicationDevicesAsync();
                }
            }
            Logger?.LogExit();
        }
        #endregion

        #region Networks
        /// <summary>
        /// The Wi-Fi networks the computer sees, else those the printer sees over Bluetooth LE,
        /// else those it sees itself; typeFound tells which.
        /// </summary>
        public async Task<List<IWifiNetworkInfo>> RefreshNetworks(Action<NetworkRefreshType> typeFound)
        {
            Logger?.LogEnter();
            var type = NetworkRefreshType.Unknown;
            List<IWifiNetworkInfo> networks = null;
            // Each later source runs only while no networks have been found. PcHasWifiAdapter is
            // updated only when an adapter exists and is true only if it saw networks. An empty
            // result from every source still returns an empty list, never null, with Unknown
            // reported.
            if (WifiAdapter != null)
            {
                networks = await WifiAdapter.GetAvailableNetworksAsync(ConnectedSsid, true);
                PcHasWifiAdapter = networks != null && networks.Count > 0;
                if (PcHasWifiAdapter)
                {
                    type = NetworkRefreshType.WifiPC;
                }
            }
            if (type == NetworkRefreshType.Unknown && PrinterInfo != null && PrinterInfo.Discovery.IsBluetoothConnected && SetupUtils != null)
            {
                networks = await SetupUtils.FindWifiNetworksOverBle(PrinterInfo);
                if (networks != null && networks.Count > 0)
                {
                    type = NetworkRefreshType.BleWifiScan;
                }
            }
            if (type == NetworkRefreshType.Unknown && CurrentDevice != null)
            {
                await DeviceManager.DeviceOperationService.GetWifiNetworks(CurrentDevice, value => networks = value);
                if (networks != null && networks.Count > 0)
                {
                    type = NetworkRefreshType.PrinterWifiScan;
                }
            }
            typeFound?.Invoke(type);
            Logger?.LogExit(() => $"{type} {networks?.Count}");
            return networks ?? new List<IWifiNetworkInfo>();
        }

        /// <summary>
        /// The printer's internet connectivity check (ICC).
        /// </summary>
        public async Task<bool> RunIccAsync(Action<NetworkDiagnosticsStatus> setStatus)
        {
            if (CurrentDevice == null || SetupUtils == null)
            {
                setStatus?.Invoke(NetworkDiagnosticsStatus.NotTested);
                return false;
            }
            // Only the status callback is passed through; the other two callbacks are ignored.
            // With no device or no set-up utilities the status is NotTested and the result is
            // false.
            return await SetupUtils.PerformInternetDiagnostics(CurrentDevice, setStatus, _ => { }, _ => { });
        }
        #endregion

        #region Printer set-up calls
        public async Task<bool> SetDateTimeOnDevice()
        {
            // Sends the computer's local time; without a device nothing is sent and the result is
            // false.
            return CurrentDevice != null && await DeviceManager.DeviceOperationService.SetTimeStamp(CurrentDevice, DateTime.Now);
        }

        /// <summary>
        /// Tells the printer that this app runs its set-up now.
        /// </summary>
        public async Task<bool> SetClientSoftwareActive()
        {
            return CurrentDevice != null && await DeviceManager.DeviceOperationService.SetCdmSetupStatus(CurrentDevice, null, ClientCoordination.ClientSoftwareActive);
        }

        /// <summary>
        /// Hands the set-up back to the printer's control panel.
        /// </summary>
        public async Task<bool> RevokeClientCoordination()
        {
            return CurrentDevice != null && await DeviceManager.DeviceOperationService.SetCdmSetupStatus(CurrentDevice, null, ClientCoordination.ClientNone);
        }

        /// <summary>
        /// The user skips the cloud pairing: the printer's own skip is no longer hidden and the
        /// control panel takes over.
        /// </summary>
        public async Task<bool> SkipPairing()
        {
            if (CurrentDevice == null)
            {
                return false;
            }
            // RevokeClientCoordination runs even when the first call failed, because it is
            // evaluated before succeeded; the result is true only if both succeed.
            var succeeded = await DeviceManager.DeviceOperationService.SetHideSkipPairingOnFrontPanel(CurrentDevice, false);
            return await RevokeClientCoordination() && succeeded;
        }

        /// <summary>
        /// Installs the smart driver when diagnostics ask for it.
        /// </summary>
        public async Task<bool> SetupSmartDriver()
        {
            if (_diagnostics == null || !_diagnostics.GetSmartDriverInstallFlag())
            {
                return false;
            }
            // A null response is stored as Failed, so DriverResult always holds a value after an
            // install attempt.
            var response = await _diagnostics.InstallSmartDriver(true);
            DriverResult = response?.Result ?? HPPsdrResult.Failed;
            return DriverResult == HPPsdrResult.Success;
        }
        #endregion

        #region First print
        public async Task<bool> CanShowFirstPrintScreen()
        {
            // Yields first, so the check always completes asynchronously.
            await Task.Yield();
            return CurrentDevice != null && CurrentDevice.IsOnline && IsDeviceInstalled && !SkipInvitePrint;
        }

        /// <summary>
        /// The first-print document that online set-up downloaded; downloads it when it is not
        /// there yet.
        /// </summary>
        public async Task<IHPFile> GetFirstPrintFile()
        {
            // The HpFileSystem property is preferred and the field is the fallback; with neither
            // there is no file.
            var fileSystem = HpFileSystem ?? _hpFileSystem;
            if (fileSystem == null)
            {
                return null;
            }
            var path = Path.Combine(fileSystem.GetLocalStorageFolderPath(), FIRST_PRINT_FILE_NAME);
            // The download is tried only when the file is missing and both the library and the URL
            // exist; the file is checked again afterwards, so a failed download gives null.
            if (!File.Exists(path) && OwsLib != null && !string.IsNullOrEmpty(FirstPrintUrl))
            {
                await OwsLib.StartDownloadOfFirstPrintDoc(FirstPrintUrl);
            }
            return File.Exists(path) ? await fileSystem.GetFileFromPathAsync(path) : null;
        }

        public OobeExtCommandEventArgs GetFirstPrintArgs(IHPFile file)
        {
            // A null file gives an empty print list, not a list holding null. The same device is
            // passed as both the picked device and the device to use.
            return new OobeExtCommandEventArgs
            {
                OobeSetupHelper = this,
                IsAppSmb = IsAppSmb,
                DeveloperSettings = DeveloperSettings,
                LaunchFrom = LaunchContext,
                DevicePicked = CurrentDevice,
                UseThisDevice = CurrentDevice,
                PrintArgs = new OobePrintArgs
                {
                    PrintFileList = file != null ? new List<IHPFile> { file } : new List<IHPFile>(),
                    Command = PrintCmd
                }
            };
        }
        #endregion
    }
}
