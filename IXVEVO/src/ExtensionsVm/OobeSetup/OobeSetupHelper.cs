/*
 * Holds the shared state of the printer setup (OOBE) flow: the current and previous progress
 * state, the chosen printer, connection and Wi‑Fi details, and service references that callers
 * assign. Several setters have side effects. CurrentState appends each change to a comma-separated
 * trace, CurrentDevice pushes the printer into data collection and tracking context, and
 * ExitOobeSetup raises the exit event when it turns true. Installed network printers are kept as a
 * list in AppStorage: the list is loaded, checked for the device's uuid, extended and saved again.
 * A removal handler maps a removed system printer back to a known device and raises
 * DeviceChangeMessage, and a helper renders a PDF's first page into a preview image file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.SetupUtils.Abstractions;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.DataCollection;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.Ows;
using IXVEVO.Jarvis.Logger;



namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeSetupHelper : IXVEVO.ExtensionsVm.OobeSetup.Abstractions.IOobeSetupHelper
    {
        /// <summary>
        /// Storage name used by the load, save and delete calls on AppStorage; renaming it leaves
        /// any list already saved under the old name unread.
        /// </summary>
        public const string ASSOCIATED_DEVICE_LIST_STORAGE_FILE = "InstalledDevicesList.xml";

        private string _currentFrameTypeName = "";
        private bool _valve = true;

        private SmartAppDeviceDataContract _printerInfo;
        private OobeProgressStates _previousState;
        private OobeProgressStates _currentState;
        private SmartAppDeviceDataContract _currentDevice;
        private ILogonService _logonService;
        private bool? _isHpPlus;
        private bool _exitOobe;
        private int checkOdCount;
        private bool _doneGoHomeActivities;

        public string ConnectedSsid { get; set; } = string.Empty;
        public string UserEnteredSsid { get; set; } = string.Empty;
        public string PrinterIpAddress { get; set; } = "";
        public List<SmartAppDeviceDataContract> DiscoveredPrinters { get; set; } = new List<SmartAppDeviceDataContract>();

        /// <summary>
        /// Gains one "State," entry for each real CurrentState change, so moving from A to B to C
        /// leaves "B,C," in it; nothing here removes entries except the Clear in the constructor.
        /// </summary>
        public System.Text.StringBuilder CumulativeStateString { get; } = new System.Text.StringBuilder();
        private List<KeyValuePair<string, string>> _saveTimeStamps = new List<KeyValuePair<string, string>>();

        public List<OwsEvent> EventsInSessionCreation { get; } = new List<OwsEvent>();

        /// <summary>
        /// Resets the flow flags and the state trace, stores the file system and the optional
        /// diagnostics and developer settings, then calls CheckLogonService once these fields are
        /// assigned. Passing null for diagnostics makes the Diagnostics property return null.
        /// </summary>
        public OobeSetupHelper(IHPFileSystem hpFileSystem, Diagnostics.Abstractions.IHPDiagnostics diagnostics = null, IXVEVO.Jarvis.DevSettings.IDeveloperSettings devSettings = null)
        {
            ExitOobeSetup = false;
            WifiNetworksList = new List<SmartAppDeviceDataContract>();
            UserSelectedWifi = false;
            _doneGoHomeActivities = false;
            NumberOfOobeFlowEntries = 0;
            CumulativeStateString.Clear();

            _hpFileSystem = hpFileSystem;
            HpFileSystem = hpFileSystem;
            _diagnostics = diagnostics;
            // This constructor value, not the settable DeveloperSettings property, is what the
            // CurrentDevice setter hands to DataCollector.
            _developerSettings = devSettings;

            CheckLogonService();
        }


        private readonly IHPFileSystem _hpFileSystem;
        private readonly IXVEVO.Diagnostics.Abstractions.IHPDiagnostics _diagnostics;
        private readonly IXVEVO.Jarvis.DevSettings.IDeveloperSettings _developerSettings;

        public bool OdFlow { get; set; }

        public ILogHelper Logger { get; set; }

        public List<KeyValuePair<string, string>> SaveTimeStamps
        {
            get { return _saveTimeStamps; }
            set { _saveTimeStamps = value; }
        }

        public InstantInkOfferStatusEnum oobeInkSubscriptionStatus { get; set; }

        public IDeviceManager DeviceManager { get; set; }

        public IXVEVO.Jarvis.DevSettings.IDeveloperSettings DeveloperSettings { get; set; }

        public INavigationService NavigationService { get; set; }

        public IXVEVO.Diagnostics.Abstractions.IHPDiagnostics Diagnostics
        {
            get { return _diagnostics; }
        }

        public IOwsCommunication OwsLib { get; set; }

        public string CurrentFrameTypeName
        {
            get { return _currentFrameTypeName; }
            set { _currentFrameTypeName = value; }
        }

        /// <summary>
        /// Assigning the value it already holds does nothing, so the trace gets no duplicates and
        /// _previousState keeps the state from before the last real change. Example: current A, set
        /// B gives previous A and appends "B,"; setting B again changes nothing.
        /// </summary>
        public OobeProgressStates CurrentState
        {
            get { return _currentState; }
            set
            {
                if (_currentState != value)
                {
                    _previousState = _currentState;
                    _currentState = value;
                    // Only the trace append and the log are guarded; the two state fields are
                    // already updated, so a failure here still leaves the new state in place.
                    try
                    {
                        CumulativeStateString.Append(value.ToString() + ",");
                        Logger?.LogInfo(LogLevel.Information, () => $"OOBE CurrentState is {_currentState} and Cumulative is {CumulativeStateString}");
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogException("Avoided crash", ex);
                    }
                }
            }
        }

        public string NetworkPrinterDisplayName { get; set; }
        public WifiEncryptionType MappedEncryptionType { get; set; }
        public bool IsAppSmb { get; set; }
        public bool IsPostOobe { get; set; }
        public bool IsPhone { get; set; }
        public bool IsEthernetOnly { get; set; }
        public ConnectionType PCConnection { get; set; }
        public ConnectionType PrinterConnectionCurrent { get; set; }
        public ConnectionType PrinterConnectionStart { get; set; }
        public ConnectionType PrinterConnectionEnd { get; set; }
        public NetworkRefreshType WifiScanType { get; set; }
        public bool PcHasWifiAdapter { get; set; }
        public bool IsUserEnteredWifiSsid { get; set; }

        public SmartAppDeviceDataContract PrinterInfo
        {
            get { return _printerInfo; }
            set { _printerInfo = value; }
        }

        public DeviceSsidChecker.AwcVersion AwcType
        {
            // Only PrinterInfo is null-checked; when it is null the default AwcVersion is returned
            // instead of reading the discovery data.
            get { return PrinterInfo?.Discovery.WiFi.AwcType ?? default(DeviceSsidChecker.AwcVersion); }
        }

        public IWifiNetworkInfo ConnectedWifiNetworkInfo { get; set; }
        public string ConnectedWifiNetworkSecurityKey { get; set; }
        public List<SmartAppDeviceDataContract> WifiNetworksList { get; set; }
        public bool OdNativeStageLaunched { get; set; }

        /// <summary>
        /// Logs and raises the exit event only on a change from false to true; setting false never
        /// raises it, and setting true again while already true raises nothing.
        /// </summary>
        public bool ExitOobeSetup
        {
            get { return _exitOobe; }
            set
            {
                if (_exitOobe != value)
                {
                    Logger?.LogInfo(LogLevel.Information, () => $"setting ExitOobeSetup: {value}");
                    if (value)
                    {
                        // The event fires before _exitOobe is assigned below, so handlers that
                        // read ExitOobeSetup during the event still see false.
                        OnExitOobeEvent(this, EventArgs.Empty);
                    }
                }
                _exitOobe = value;
            }
        }

        public bool ManualInstallThenExit { get; set; }
        public bool CanCreateOwsSession { get; set; }
        public bool PostAfuSkipUserSession { get; set; }
        public string MatchModel { get; set; }
        public string LaunchContext { get; set; }
        public IConnectionHelper ConnectionHelper { get; set; }
        public IWifiAdapter WifiAdapter { get; set; }
        public ISetupUtils SetupUtils { get; set; }
        public IShellTitleBar ShellTitleBar { get; set; }
        public IAppStorage AppStorage { get; set; }
        public List<IXVEVO.Jarvis.DeviceSvcs.Definitions.VsaCodeInfo> VsaCodes { get; set; }
        public SmartAppDeviceDataContract PreviousDevice { get; set; }
        public SmartAppDeviceDataContract UsbSaveDevice { get; set; }
        public bool PrinterSupports5GhzNetwork { get; set; }
        public bool PrinterHasEthernetPort { get; set; }
        public bool PrinterSupportsWifi { get; set; }
        public bool WifiDirectDisabled { get; set; }
        public bool JustChangedToWifiNetwork { get; set; }

        /// <summary>
        /// Setter works on reference changes only. The new device is always stored, but data
        /// collection and the tracker context are updated only when it is non-null and has a
        /// non-empty ModelName; setting null clears the field without notifying anyone.
        /// </summary>
        public SmartAppDeviceDataContract CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                if (_currentDevice != value)
                {
                    _currentDevice = value;
                    if (_currentDevice != null && !string.IsNullOrEmpty(_currentDevice.ModelName))
                    {
                        // Gives DataCollector the constructor's developer settings only when it
                        // has none, so a value set elsewhere is kept.
                        if (DataCollector.Instance.DeveloperSettings == null)
                        {
                            DataCollector.Instance.DeveloperSettings = _developerSettings;
                        }
                        // Data collection is keyed on the product number and uuid, while the
                        // tracker context below receives the model name.
                        DataCollector.Instance.UpdateOnSelectedPrinterChange(_currentDevice.ProductNumber, _currentDevice.Uuid);
                        if (TrackerSingleton.Instance != null)
                        {
                            TrackerSingleton.Instance.PdsmqApi.SetGlobalContext(_currentDevice.ModelName);
                            Logger?.LogInfo(LogLevel.Information, () => "Pepto SetGlobalContext " + _currentDevice.ModelName);
                        }
                        else
                        {
                            Logger?.LogInfo(LogLevel.Information, () => "Pepto TrackerSingleton.Instance is null cannot SetGlobalContext " + _currentDevice.ModelName);
                        }
                    }
                }
            }
        }

        public int BeaconingSearchDone { get; set; }
        public SmartAppDeviceDataContract DiscoveredPrinterInfo { get; set; }
        public ConnectionType ConnectionTypeSelected { get; set; }
        public IDeviceWatcher DeviceWatcher { get; set; }
        public int AssociationTimeout { get; set; }

        /// <summary>
        /// A phone always counts as installed; otherwise there must be a current device that
        /// reports IsAssociated.
        /// </summary>
        public bool IsDeviceInstalled
        {
            get
            {
                if (IsPhone)
                {
                    return true;
                }
                return CurrentDevice != null && CurrentDevice.IsAssociated;
            }
        }


        /// <summary>
        /// Casts the event argument to PMPrinter and looks for a user device whose system device
        /// path equals the removed printer's URL, then reports the removal through
        /// DeviceChangeMessage.
        /// </summary>
        private async void DeviceRemovedHandler(object sender, object e)
        {
            Logger?.LogEnter();
            await Task.Delay(0);
            PrintCore.PMPrinter removedDevice = e as PrintCore.PMPrinter;

            Logger?.LogInfo(LogLevel.Information, $"Watcher - Removed {removedDevice?.Name}");

            SmartAppDeviceDataContract currDev;
            // Builds a new list from AppUserDevices; entries that are not
            // SmartAppDeviceDataContract become null through the as cast.
            List<SmartAppDeviceDataContract> ds = new List<SmartAppDeviceDataContract>(DeviceManager.AppUserDevices.Select(d => d as SmartAppDeviceDataContract));

            try
            {
                // A null removedDevice or DeviceUrl throws inside this lookup, and the catch then
                // logs which of the two was null.
                currDev = ds.Find(obj => obj.Discovery.SystemDevices.Any(s => s.Path.Equals(removedDevice.DeviceUrl.AbsoluteString)));
            }
            catch (Exception ex)
            {
                if (Logger != null)
                {
                    Logger.LogException("DeviceRemovedHandler", ex);
                    if (removedDevice == null)
                    {
                        Logger.LogError("DeviceRemovedHandler - removedDevice was null");
                    }
                    else if (removedDevice.DeviceUrl == null)
                    {
                        Logger.LogError("DeviceRemovedHandler - removedDevice.DeviceUrl was null");
                    }
                    else
                    {
                        Logger.LogError("DeviceRemovedHandler - something else was null");
                    }
                }

                currDev = null;
            }
            if (currDev == null)
            {
                // When nothing matched, a stand-alone device carrying only the removed printer's
                // name (possibly null) is sent, so listeners still receive a Removed notification.
                currDev = new SmartAppDeviceDataContract { DisplayName = removedDevice?.Name };
            }
            if (currDev != null)
            {
                DeviceChangeMessage?.Invoke(this, new DeviceChangedEventArgs(DeviceChangedEventArgs.ChangeType.Removed, currDev));
            }

            Logger?.LogExit();
        }

        private async Task ProcessNewlyInstalledNetworkDevice(SmartAppDeviceDataContract currentDevice)
        {
            List<HPPmPrinter> assocDevices = new List<HPPmPrinter>();
            bool bSave = false;
            bool found = false;
            if (await LoadAssociatedDevicesAsync(assocDevices))
            {

                // Uses the first non-empty system device path as the stored URL, falling back to
                // the uuid when the device has no such path.
                String theUrl = currentDevice.Discovery.SystemDevices.FirstOrDefault(s => !String.IsNullOrEmpty(s.Path))?.Path;
                if (theUrl == null)
                {
                    theUrl = currentDevice.Uuid;
                }
                if (assocDevices.Count > 0)
                {
                    found = assocDevices.Find(obj => !string.IsNullOrEmpty(obj.DeviceUrl) && obj.DeviceUrl.StartsWith("dnssd:", StringComparison.OrdinalIgnoreCase) && obj.DeviceUrl.Contains(currentDevice.Uuid, StringComparison.OrdinalIgnoreCase)) != null;
                }
                else
                {
                    found = false;
                }
                Logger?.LogInfo(LogLevel.Information, $"found: {found}");
                if (!found)
                {
                    // The new entry's name and model come from the CurrentDevice property, while
                    // its URL comes from the method's parameter.
                    HPPmPrinter nd = new HPPmPrinter { Name = CurrentDevice.DisplayName, MakeAndModel = CurrentDevice.ModelName, DeviceUrl = theUrl };
                    assocDevices.Add(nd);
                    bSave = true;
                }
            }
            // Nothing is written when the load failed or the device was already listed.
            if (bSave)
            {
                await SaveAssociatedDevicesAsync(assocDevices);
            }

        }


        /// <summary>
        /// Appends restored entries to the caller's list without clearing it. Returns true whenever
        /// the restore gives back a list, even an empty one, and false for a null argument or a
        /// missing AppStorage. If the restore throws, the stored file is deleted and false is
        /// returned, so the next load starts with no list.
        /// </summary>
        public async Task<bool> LoadAssociatedDevicesAsync(IList<HPPmPrinter> associatedDevices)
        {
            Logger?.LogEnter();
            string associatedListFileName = ASSOCIATED_DEVICE_LIST_STORAGE_FILE;
            bool returnStatus = false;
            if (associatedDevices == null)
            {
                Logger?.LogExit("no saveAssociatedDevices");
                return false;
            }
            if (AppStorage == null)
            {
                Logger?.LogError("AppStorage is NULL");
                return false;
            }
            try
            {
                List<HPPmPrinter> devices = await AppStorage.Restore<HPPmPrinter>(associatedListFileName);
                if (devices != null)
                {
                    foreach (HPPmPrinter prt in devices)
                    {
                        associatedDevices.Add(prt);
                    }
                    returnStatus = true;
                    Logger?.LogInfo(LogLevel.Information, $"Restore from {associatedListFileName}, associatedDevices.Count={associatedDevices.Count}");
                }
            }
            catch (Exception ex)
            {
                Logger?.LogException($"exception deleting file {associatedListFileName}", ex);
                // This delete is outside any try, so an exception from it reaches the caller.
                await AppStorage.Delete(associatedListFileName);
            }
            Logger?.LogExit();
            return returnStatus;
        }

        /// <summary>
        /// Returns AppStorage.SaveList's result for a ToList copy of the given list, or false when
        /// the list or AppStorage is null.
        /// </summary>
        private async Task<bool> SaveAssociatedDevicesAsync(List<HPPmPrinter> saveAssociatedDevices)
        {
            Logger?.LogEnter();
            string associatedListFileName = ASSOCIATED_DEVICE_LIST_STORAGE_FILE;

            if (saveAssociatedDevices == null)
            {
                Logger?.LogExit("no saveAssociatedDevices");
                return false;
            }
            if (AppStorage == null)
            {
                Logger?.LogError("AppStorage is NULL");
                return false;
            }
            if (saveAssociatedDevices.Count >= 0)
            {
                Logger?.LogInfo(LogLevel.Information, $"SaveList in {associatedListFileName}, devices.Count={saveAssociatedDevices.Count}");
                return await AppStorage.SaveList(associatedListFileName, saveAssociatedDevices.ToList());
            }
            Logger?.LogExit();
            return false;
        }

        /// <summary>
        /// Network match is on exact path equality between a discovered system device path and the
        /// printer URL. The match is renamed to the printer's name; when there is no match it logs
        /// an error and returns null.
        /// </summary>
        private SmartAppDeviceDataContract GetNewAssociatedNetworkDevice(PrintCore.PMPrinter printer, List<IXVEVO.Jarvis.Discovery.DiscoveredDevice> discoveredDevices)
        {
            Logger?.LogEnter();
            SmartAppDeviceDataContract currDev = null;
            List<SmartAppDeviceDataContract> saddc = new List<SmartAppDeviceDataContract>(discoveredDevices.Select(d => d.AsSmartAppDeviceDataContract()));
            currDev = saddc.Find(obj => obj.Discovery.SystemDevices.Any(s => s.Path.Equals(printer.DeviceUrl.AbsoluteString)));
            if (currDev != null)
            {
                currDev.DisplayName = printer.Name;
            }
            else
            {
                Logger?.LogError("OobeSetupHelper.GetNewAssociatedNetworkDevice - failed to find associated " + printer.Name);
            }
            Logger?.LogExit();
            return currDev;
        }
        /// <summary>
        /// USB match is by name prefix: the printer name must start with the discovered device's
        /// display name, ordinal and case-sensitive. For example, "Office Jet (USB)" matches
        /// "Office Jet". The first match in list order wins, so a shorter name listed earlier can
        /// claim the printer.
        /// </summary>
        private SmartAppDeviceDataContract GetNewAssociatedUsbDevice(PrintCore.PMPrinter printer, List<IXVEVO.Jarvis.Discovery.DiscoveredDevice> discoveredDevices)
        {
            Logger?.LogEnter();
            SmartAppDeviceDataContract currDev = null;
            List<SmartAppDeviceDataContract> saddc = new List<SmartAppDeviceDataContract>(discoveredDevices.Select(d => d.AsSmartAppDeviceDataContract()));
            currDev = saddc.Find(obj => printer.Name.StartsWith(obj.DisplayName, StringComparison.Ordinal));
            if (currDev != null)
            {
                currDev.DisplayName = printer.Name;
            }
            else
            {
                Logger?.LogError("OobeSetupHelper.GetNewAssociatedUsbDevice - failed to find associated " + printer.Name);
            }
            Logger?.LogExit();
            return currDev;
        }

        /// <summary>
        /// A null DeviceUrl gives false; otherwise only URLs that begin with USB_PREFIX or
        /// IPPUSB_PREFIX count as USB.
        /// </summary>
        private bool IsUsbDevice(PrintCore.PMPrinter device)
        {
            bool isUsb = false;
            if (device.DeviceUrl != null)
            {
                string url = device.DeviceUrl.AbsoluteString;
                isUsb = url.StartsWith(USB_PREFIX, StringComparison.Ordinal) || url.StartsWith(IPPUSB_PREFIX, StringComparison.Ordinal);
            }
            return isUsb;
        }

        /// <summary>
        /// Scheme prefixes for printer URLs; IsUsbDevice compares against USB_PREFIX and
        /// IPPUSB_PREFIX.
        /// </summary>
        private const string BONJOUR_PREFIX = "dnssd://";
        private const string IPP_PREFEIX = "ipp://";
        private const string TCPIP_PREFEIX = "lpd://";
        private const string USB_PREFIX = "usb://";
        private const string IPPUSB_PREFIX = "ippusb://";

        /// <summary>
        /// Renders page 0 of the PDF to an image and writes it as WowPrintPreview.jpg under the
        /// user's Application Support folder, in a subfolder named after the bundle identifier.
        /// Returns that file's path, or an empty string when the write fails or an exception is
        /// caught.
        /// </summary>
        public async Task<string> GetFirstPrintPreviewImagePath(IHPFile pdffile)
        {

            await Task.Delay(0);
            string RetPath = "";

            AppKit.NSImage printedImage;

            Foundation.NSFileManager fileManager = Foundation.NSFileManager.DefaultManager;
            Foundation.NSError error;

            // This lookup and the path building sit outside the try, so failures here reach the
            // caller instead of giving an empty result.
            var username_previewimagepath = fileManager.GetUrl(Foundation.NSSearchPathDirectory.ApplicationSupportDirectory, Foundation.NSSearchPathDomain.User, null, true, out error).RelativePath;
            string previewimagepath = System.IO.Path.Combine(username_previewimagepath, Foundation.NSBundle.MainBundle.BundleIdentifier) + "/";
            try
            {
                // The true argument creates any missing parent folders, and an existing folder is
                // accepted.
                fileManager.CreateDirectory(previewimagepath, true, null);
                string imageFile = previewimagepath + "WowPrintPreview.jpg";

                PdfKit.PdfDocument pdfDocument = new PdfKit.PdfDocument(Foundation.NSUrl.FromFilename(pdffile.Path));
                printedImage = new AppKit.NSImage(pdfDocument.GetPage(0).DataRepresentation);

                Foundation.NSData imageData = printedImage.AsTiff();

                bool bSuccess = fileManager.CreateFile(imageFile, imageData, new Foundation.NSDictionary());

                if (bSuccess)
                    RetPath = imageFile;
                else
                    Logger?.LogError("OobeSetupHelper.GetFirstPrintPreviewImagePath - failed to create WowPrintPreview.jpg");
            }
            catch (Exception ex)
            {
                Logger?.LogException("OobeSetupHelper.GetFirstPrintPreviewImagePath", ex);
            }

            return RetPath;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool AssociateCurrentPrinterUsingPSDr()
        {
            return false;
        }

        /// <summary>
        /// Completes at once without doing any work.
        /// </summary>
        public async Task DoPendingSmartDriverInstall()
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// Set while the printer is connected through the connections (AWC) page.
        /// </summary>
        public bool IsAwcFlow { get; set; }
    }
}
