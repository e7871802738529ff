/*
 * Holds the state behind a device picker screen: several observable lists of device view models,
 * flags that drive what the view shows, and commands that load, refresh, stop or cancel discovery.
 * The constructor checks and stores the injected services, reads localized strings from resource
 * instances shared by all pickers, and creates every list empty. The busy and waiting flags
 * re-query the commands' CanExecute when set, so buttons enable and disable as a search starts and
 * ends. The current selection lives in the device manager's SelectedItem, and the selection
 * getters map it back to a view model under _deviceVmListLock.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.IO;
using System.Threading;
using HPResourceInstance.Abstractions;
using System.Reflection;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.DataCollection;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// Provides the view model for a view that allows a user to select which repsentative device that they would like to
    /// handle printing for.
    /// This class allows the user the option of selecting different kind of device views.
    /// </summary>
    public partial class DevicePickerVm:BindableBase, IDevicePickerVm
    {
        #region private readonly fields
        /// <summary>
        /// Source of SelectedItem and AppUserDevices for the selection and recents checks; the
        /// constructor rejects null, so members can use it without a null check.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        private readonly IDeveloperSettings _devSettings;
        private IDeviceDiscoveryService _discoveryService;
        private IConnectionHelper _connectionHelper;
        /// <summary>
        /// Stored without a null check, unlike the device manager and connection helper, so it may
        /// be null.
        /// </summary>
        private SetupUtils.Abstractions.ISetupUtils _setupUtils;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Stays HP_Platform.Unknown when the caller omits the constructor's platform argument.
        /// </summary>
        private readonly HP_Platform _platform;
        #endregion

        #region private fields
        /// <summary>
        /// Backing field for ShowWarningIfUnassociated; the constructor sets it false, and its
        /// value is passed to GetNewDevice whenever DeviceVmList is rebuilt.
        /// </summary>
        private bool _showWarningIfUnassociated;
        /// <summary>
        /// Backing field for AbortingSearch.
        /// </summary>
        bool _stopFlag;
        /// <summary>
        /// Copied from the constructor's trickleDevices argument.
        /// </summary>
        bool _trickleDevices;
        private IHPFileSystem _fileSys;
        /// <summary>
        /// Set only when a file system is supplied; otherwise it stays null.
        /// </summary>
        string _genericImagePath;
        /// <summary>
        /// Static, so both resource instances are fetched by the first picker constructed and
        /// reused by every later one.
        /// </summary>
        private static IResourceInstance _resourceInstance;
        private static IResourceInstance _printerInfoResourceInstance;
        /// <summary>
        /// Localized USB label plus a trailing dot, e.g. "USB" becomes "USB.".
        /// </summary>
        string _usbPrefix;
        private Assembly _assembly;
        #endregion

        #region public fields
        /// <summary>
        /// Current screen state; the setter saves the old value into PreviousState before storing
        /// the new one.
        /// </summary>
        public DpState CurrentState
        {
            get => _currentState;
            set
            {
                // PreviousState is overwritten even when the same state is assigned again, so
                // after that it equals CurrentState.
                PreviousState = _currentState;
                SetProperty(ref _currentState, value);
                // Raised on every set because ShouldShowSearch depends on the state.
                OnPropertyChanged("ShouldShowSearch");
            }
        }
        #endregion

        // these private readonly collections are used to lock access to specific device lists. Note that access to 
        // DeviceData should be ensured to be complete before a lock operation.
        // Each device list should have its own lock object. 
        // This is required as DeviceData may access SelectDevice inside the callback which would
        // again try to access the device list lock, thus causing a dead-lock:
        // [DeviceData] -> (lock) device list access -> (lock) device selection -> ...
        private List<DiscoveredDevice> _associatedDevices = new List<DiscoveredDevice>();
        private List<DiscoveredDevice> _installedUsbPrinters = new List<DiscoveredDevice>();
        private List<DiscoveredDevice> _unresolvedInstalledNetworkPrinters = new List<DiscoveredDevice>();
        private List<DiscoveredDevice> _installedIpPrinters = new List<DiscoveredDevice>();
        /// <summary>
        /// Guards DeviceVmList; the selection getters and the ShowWarningIfUnassociated rebuild
        /// both take it.
        /// </summary>
        private readonly object _deviceVmListLock = new object();
        private readonly object _activeDeviceVmListLock = new object();
        private readonly object _inactiveDeviceVmListLock = new object();
        private readonly object _recentDeviceVmListLock = new object();
        private readonly object _appDeviceVmListLock = new object();
        private readonly object _unresolvedInstalledVmListLock = new object();
        private readonly object _installedIpVmListLock = new object();
        private readonly object _grpDeviceVmListLock = new object();
        private readonly object _bcnDeviceVmListLock = new object();
        private readonly object _connDeviceVmListLock = new object();

        /// <summary>
        /// File name under which the selected device's ID is stored.
        /// </summary>
        const string SELECTED_DEVICE_ID_STORAGE_FILE = "SelectedDeviceID.xml";
        private const int MAX_RECENTS = 8;
        private CancellationTokenSource _beaconingBleCts;

        /// <summary>
        /// Public fields filled from resource strings in the constructor; changing them raises no
        /// change notification.
        /// </summary>
        public string SearchingText, ErrorText;
        private bool _startLoading;
        private long _startTime;
        private bool _bcnStartLoading;
        private bool _connStartLoading;
        private IWiFiWatcherDelegate _wifiWatcher;
        private int Count;
        private int _continueWifiCnt;

        private bool _showTurnOnWifiBleError = false;
        public bool ShowTurnOnWifiBleError
        {
            get => _showTurnOnWifiBleError;
            set => SetProperty(ref _showTurnOnWifiBleError, value);
        }

        private bool _showContinueButton = false;
        public bool ShowContinueButton
        {
            get => _showContinueButton;
            set
            {
                SetProperty(ref _showContinueButton, value);
                OnPropertyChanged(nameof(ShowContinueButton));
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification.
        /// </summary>
        public string ContinueFrom { get; set; }
        public OobeExtCommandEventArgs OobeExtArgs { get; set; }

#pragma warning disable CS0169
        private string _osVersion;
        private DpState _currentState;
        /// <summary>
        /// Written only by the CurrentState setter, so it holds the state that was current before
        /// the last assignment.
        /// </summary>
        public DpState PreviousState;
#pragma warning restore CS0169
        public IShellTitleBar ShellTitleBar { get; set; } //Added for AccessoryView only. Might be better way to do this.

        /// <summary>
        /// Whether or not to include recent devices; client has to determine if user has logged in successfully or not
        /// </summary>
        public bool _includeRecents { get; set; }

        /// <summary>
        /// Whether or not to include SMB devices; this would be set if user is org SMB user; i.e. first setup won't include this and trigger a login
        /// </summary>
        public bool IncludeSmb { get; set; }

        /// <summary>
        /// Whether or not to display only SMB devices. This would be set if user is an org SMB user and want to behave like SMB printing app (orgId = sfb_2)
        /// </summary>
        public bool SmbOnly { get; set; }

        /// <summary>
        /// Gets or sets the wifi adapter. Can be used to determine if Wifi is on when no devices are found.
        /// </summary>
        /// <value>
        /// The wifi adapter.
        /// </value>
        public IWifiAdapter WifiAdapter { get; set; }


        #region Properties modified for CoreVM conversion


        public bool IsUserOrgSmb { get; set; }

        bool _isUserLoggedIn;
        bool _isUserOrgSmb;

        bool _isManualSearch;
        public bool IsManualSearch
        {
            get
            {
                return _isManualSearch;
            }

            set
            {
                SetProperty(ref _isManualSearch, value);
            }
        }
        bool _showSearchingProgress;

        /// <summary>
        /// Exposes _stopFlag; the log call runs before the new value is stored.
        /// </summary>
        public bool AbortingSearch
        {
            get
            {
                return _stopFlag;
            }
            set
            {
                _logger?.LogInfo(InstanceSpecificLogLevel, () => $"AbortingSearch:{AbortingSearch}");
                SetProperty(ref _stopFlag, value);
            }
        }

        /// <summary>
        /// This setter and the ShowError and ShowNoPrintersMessage setters raise change
        /// notification on every assignment, even when the value is unchanged, unlike the
        /// SetProperty-based flags.
        /// </summary>
        public bool ShowSearchingProgress
        {
            get
            {
                return _showSearchingProgress;
            }
            set
            {
                _showSearchingProgress = value;
                OnPropertyChanged("ShowSearchingProgress");
            }
        }

        bool _showError = false;
        public bool ShowError
        {
            get
            {
                return _showError;
            }
            set
            {
                _showError = value;
                OnPropertyChanged("ShowError");
            }
        }

        bool _showNoPrintersMessage = false;
        public bool ShowNoPrintersMessage
        {
            get
            {
                return _showNoPrintersMessage;
            }
            set
            {
                _showNoPrintersMessage = value;
                OnPropertyChanged("ShowNoPrintersMessage");
            }
        }

        public bool IsCloudDevicePicker { get; set; }

        bool _cloudPrinterFound;
        public bool CloudPrinterFound
        {
            get { return _cloudPrinterFound; }
            set
            {
                SetProperty(ref _cloudPrinterFound, value);
            }
        }

        bool _singleCloudPrinterFound;
        public bool SingleCloudPrinterFound
        {
            get { return _singleCloudPrinterFound; }
            set
            {
                SetProperty(ref _singleCloudPrinterFound, value);
            }
        }

        bool _multipleCloudPrinterFound;
        public bool MultipleCloudPrinterFound
        {
            get { return _multipleCloudPrinterFound; }
            set
            {
                SetProperty(ref _multipleCloudPrinterFound, value);
            }
        }

        bool _showNoCloudPrinters;
        public bool ShowNoCloudPrinters
        {
            get { return _showNoCloudPrinters; }
            set
            {
                SetProperty(ref _showNoCloudPrinters, value);
            }
        }

        bool _showNoInternetError;
        public bool ShowNoInternetError
        {
            get { return _showNoInternetError; }
            set
            {
                SetProperty(ref _showNoInternetError, value);
            }
        }

        bool _showAPServiceError;
        public bool ShowAPServiceError
        {
            get { return _showAPServiceError; }
            set
            {
                SetProperty(ref _showAPServiceError, value);
            }
        }

        /// <summary>
        /// A change here rebuilds every device view model, because the flag is baked in when
        /// GetNewDevice creates each view model.
        /// </summary>
        public bool ShowWarningIfUnassociated
        {
            get
            {
                return _showWarningIfUnassociated;
            }
            set
            {
                bool oldvalue = _showWarningIfUnassociated;
                _showWarningIfUnassociated = value;

                // Assigning the current value again does nothing, so the rebuild and list updates
                // run only on a real change.
                if (oldvalue != value)
                {
                    // The rebuild and the dependent list updates run under one lock, so selection
                    // getters never see a half-rebuilt list.
                    lock (_deviceVmListLock)
                    {
                        // Takes the models out before Clear, because after Clear the old
                        // collection has nothing left to read.
                        List<SmartAppDeviceDataContract> updateList = DeviceVmList.Select(vm => vm.DeviceModel).ToList();
                        // With an empty list nothing is rebuilt and the recents, actives and
                        // inactives lists are not refreshed.
                        if (updateList.Any())
                        {
                            // Clearing the old instance notifies views still bound to it before
                            // the property is swapped to a new collection.
                            DeviceVmList.Clear();
                            DeviceVmList = new ObservableCollection<PickerDeviceVm>(
                                updateList.Select(d => PickerDeviceVm.GetNewDevice(d, _deviceManager, null, null, value)));

                            // Needed because DeviceVmList now points to a new collection instance;
                            // bindings to the old one would not see its items.
                            RaisePropertyChanged(() => DeviceVmList);

                            // Derived lists are recomputed from the new DeviceVmList while the
                            // lock is still held.
                            UpdateRecentsVm();
                            UpdateActivesVm();
                            UpdateInactivesVm();
                        }
                    }
                }
            }
        }
        bool _isBusy;

        /// <summary>
        /// Stop and Cancel are enabled only while busy; LoadAppDevices, LoadBeaconingDevices,
        /// LoadDevices and RefreshDiscovery only while not busy. RemoveFromRecents also needs a
        /// recent selection, and SaveDevices has no condition, so it is always enabled.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetProperty(ref _isBusy, value);
                LoadAppDevicesCommand.RaiseCanExecuteChanged();
                LoadBeaconingDevicesCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
                RefreshDiscoveryCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
                LoadDevicesCommand.RaiseCanExecuteChanged();
                SaveDevicesCommand.RaiseCanExecuteChanged();
                RemoveFromRecentsCommand.RaiseCanExecuteChanged();
            }
        }

        bool _waitingForData;
        bool logdata = false;
        /// <summary>
        /// Marks the end of device loading: a true-to-false change triggers timing and UI-event
        /// reporting after the commands are re-queried.
        /// </summary>
        public bool WaitingForData
        {
            get => _waitingForData;
            set
            {
                // Example: true then false sets logdata; false then true, or assigning the same
                // value, leaves it as it was.
                if (value != _waitingForData)
                {
                    if (value == false)
                    {
                        logdata = true;
                    }
                }
                SetProperty(ref _waitingForData, value);
                RefreshDiscoveryCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
                LoadDevicesCommand.RaiseCanExecuteChanged();
                SaveDevicesCommand.RaiseCanExecuteChanged();
                RemoveFromRecentsCommand.RaiseCanExecuteChanged();
                if (logdata)
                {
                    // logdata is cleared only in this continuation, so without a tracker instance
                    // it keeps its value after this set.
                    if (TrackerSingleton.Instance != null)
                    {
                        // The "O" format writes the end time as a round-trip ISO 8601 timestamp.
                        TrackerSingleton.Instance.LocalContext["End_LoadDevicePicker"] = DateTime.Now.ToString("O");
                        TrackerSingleton.SendTimingData(flow: TrackerSingleton.Instance.AppFlow, screenPath: "", screenName: "DevicePicker", mode: "Discovery", localContext: TrackerSingleton.Instance.LocalContext, globalContext: TrackerSingleton.Instance.AppDeviceModelName, logger: _logger).ContinueWith(x =>
                        {
                            // Runs after the timing data is sent, so the next measurement starts
                            // with an empty local context.
                            TrackerSingleton.Instance.LocalContext.Clear();
                            logdata = false;
                        });
                    }
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, "DevicePicker", "HardwareSetup-v01", "/", "EndLoadDevicePicker");
                }
            }
        }


        bool _waitingForBeaconing;
        /// <summary>
        /// Only RefreshDiscovery and Stop depend on this flag, so only their CanExecute is
        /// re-queried.
        /// </summary>
        public bool WaitingForBeaconing
        {
            get => _waitingForBeaconing;
            set
            {
                SetProperty(ref _waitingForBeaconing, value);
                RefreshDiscoveryCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
            }
        }
        bool _waitingForConnected;
        bool _waitingForDiscovered;

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        DevicePickerViewType _selectedPickerViewType;
        /// <summary>
        /// Setting false is ignored. Setting true switches the view type but raises only this
        /// property's name; use SelectedViewType to notify all three mode flags.
        /// </summary>
        public bool IsActivePickerViewMode
        {
            get => _selectedPickerViewType == DevicePickerViewType.ActivePicker;
            set
            {
                if (value)
                {
                    _selectedPickerViewType = DevicePickerViewType.ActivePicker;
                    OnPropertyChanged("IsActivePickerViewMode");
                }
            }
        }
        public bool IsInactivePickerViewMode
        {
            get => _selectedPickerViewType == DevicePickerViewType.InactivePicker;
            set
            {
                if (value)
                {
                    _selectedPickerViewType = DevicePickerViewType.InactivePicker;
                    OnPropertyChanged("IsInactivePickerViewMode");
                }
            }
        }
        public bool IsRecentPickerViewMode
        {
            get => _selectedPickerViewType == DevicePickerViewType.RecentPicker;
            set
            {
                if (value)
                {
                    _selectedPickerViewType = DevicePickerViewType.RecentPicker;
                    OnPropertyChanged("IsRecentPickerViewMode");
                }
            }
        }
        /// <summary>
        /// Raises all three mode flags and SelectedDevice, because each of them is computed from
        /// the view type.
        /// </summary>
        public DevicePickerViewType SelectedViewType
        {
            get => _selectedPickerViewType;
            set
            {
                SetProperty(ref _selectedPickerViewType, value);
                RaisePropertyChanged(() => IsActivePickerViewMode);
                RaisePropertyChanged(() => IsInactivePickerViewMode);
                RaisePropertyChanged(() => IsRecentPickerViewMode);
                RaisePropertyChanged(() => SelectedDevice);
            }
        }

        /// <summary>
        /// Maps the device manager's SelectedItem to a view model by model equality, searching
        /// DeviceVmList first and then ConnectedDeviceVmList; returns null when nothing is selected
        /// or no view model matches.
        /// </summary>
        public DeviceVm SelectedDevice
        {
            get
            {
                lock (_deviceVmListLock)
                {
                    if (_deviceManager.SelectedItem != null)
                    {
                        return DeviceVmList?.FirstOrDefault(d => d.DeviceModel.Equals(_deviceManager.SelectedItem))
                            ?? ConnectedDeviceVmList?.FirstOrDefault(d => d.DeviceModel.Equals(_deviceManager.SelectedItem));
                    }
                    return null;
                }

            }
            // The selection is held by SelectDevice, not by a field, and the setter does not take
            // _deviceVmListLock, in line with the lock-ordering note above.
            set
            {
                SelectDevice(value);
                OnPropertyChanged("SelectedDevice");
            }
        }

        public DeviceVm SelectedInactiveDevice
        {
            get
            {
                lock (_deviceVmListLock)
                {
                    // Returns a view model only when the selection is known to be offline; a null
                    // selection or an online one gives null. Only DeviceVmList is searched here,
                    // not the connected list.
                    return _deviceManager.SelectedItem?.IsOnline == false
                        ? DeviceVmList?.FirstOrDefault(d => d.DeviceModel.Equals(_deviceManager.SelectedItem))
                        : null;
                }
            }
            set
            {
                SelectDevice(value);
                OnPropertyChanged("SelectedInactiveDevice");
            }
        }

        public int _lastSelectedDeviceID;
        /// <summary>
        /// Plain store with no change notification.
        /// </summary>
        public int LastSelectedDeviceID
        {
            get { return _lastSelectedDeviceID; }
            set
            {
                _lastSelectedDeviceID = value;
            }
        }
        public bool IsSelectedItemRecent
        {
            // True only when the selection is also among the app's user devices; this gates
            // RemoveFromRecentsCommand.
            get { return (_deviceManager.SelectedItem != null && _deviceManager.AppUserDevices.Contains(_deviceManager.SelectedItem)); }
        }
        public ObservableCollection<DevicePickerViewType> PickerViewTypeCollection { get; }

        public event EventHandler DeviceSelected;
        public event EventHandler InactiveDeviceSelected;
        PickerDeviceVm _manualDevice;
        public PickerDeviceVm ManualDevice
        {
            get
            {
                return _manualDevice;
            }

            set
            {
                _manualDevice = value;
                OnPropertyChanged("ManualDevice");
            }
        }

        public ObservableCollection<PickerDeviceVm> DeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> ActiveDeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> InactiveDeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> RecentDeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> BeaconingDeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> ConnectedDeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> ConnectedDevices { get; private set; }
        public ObservableCollection<PickerDeviceVm> AppDeviceVmList { get; private set; }
        public ObservableCollection<PickerDeviceVm> GroupDevices { get; private set; }

        private BindableCommand _loadAppDevicesCommand;
        /// <summary>
        /// Each command is created on first access and cached, so CanExecuteChanged subscribers and
        /// raises always reach the same instance.
        /// </summary>
        public BindableCommand LoadAppDevicesCommand =>
            _loadAppDevicesCommand ?? (_loadAppDevicesCommand = new BindableCommand(LoadAppDevices, () => !IsBusy));

        private BindableCommand _loadBeaconingCommand;
        public BindableCommand LoadBeaconingDevicesCommand =>
            _loadBeaconingCommand ?? (_loadBeaconingCommand = new BindableCommand(LoadBeaconingDevices, () => !IsBusy));

        private BindableCommand _loadDevicesCommand;
        public BindableCommand LoadDevicesCommand =>
            _loadDevicesCommand ?? (_loadDevicesCommand = new BindableCommand(LoadDevices, () => !IsBusy));

        private BindableCommand _saveDevicesCommand;
        public BindableCommand SaveDevicesCommand =>
            _saveDevicesCommand ?? (_saveDevicesCommand = new BindableCommand(SaveDevices));

        private BindableCommand _removeFromRecentsCommand;
        public BindableCommand RemoveFromRecentsCommand =>
            _removeFromRecentsCommand ?? (_removeFromRecentsCommand = new BindableCommand(RemoveFromRecents, () => !IsBusy && IsSelectedItemRecent));

        private BindableCommand _refreshDiscoveryCommand;
        public BindableCommand RefreshDiscoveryCommand =>
            _refreshDiscoveryCommand ?? (_refreshDiscoveryCommand = new BindableCommand(RefreshDiscovery, () => !IsBusy));

        private BindableCommand _stopCommand;
        public BindableCommand StopCommand =>
            _stopCommand ?? (_stopCommand = new BindableCommand(StopSearch, () => IsBusy));

        private BindableCommand _cancelCommand;
        public BindableCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new BindableCommand(CancelSearch, () => IsBusy));

        /// <summary>
        /// Starts LoadDevicesAsync and returns at once without waiting, because the command action
        /// is synchronous; exceptions from the task do not surface here.
        /// </summary>
        private void LoadDevices()
        {
            LoadDevicesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool UseCA2
        {
            get => true;
        }

        /// <summary>
        /// Replaced in the constructor by the "RemoteId/Text" resource string.
        /// </summary>
        private string _remoteString = string.Empty;

        /// <summary>
        /// Throws ArgumentNullException for a null device manager or connection helper. Other
        /// services may be null: a null file system leaves the generic image path unset.
        /// </summary>
        public DevicePickerVm(IDeviceManager deviceManager,
            IConnectionHelper connectionHelper,
            SetupUtils.Abstractions.ISetupUtils setupUtils,
            IWifiAdapter wifiAdapter,
            IHPFileSystem fileSystem,
            IDeveloperSettings devSettings,
            ILogHelper logger,
            bool includeRecents,
            bool trickleDevices,
            HP_Platform platform = HP_Platform.Unknown
        )
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }

            if (connectionHelper == null)
            {
                throw new ArgumentNullException(nameof(connectionHelper));
            }

            _deviceManager = deviceManager;
            _connectionHelper = connectionHelper;
            _setupUtils = setupUtils;
            WifiAdapter = wifiAdapter;
            
            _fileSys = fileSystem;
            _logger = logger;
            _devSettings = devSettings;
            _includeRecents = includeRecents;
            _trickleDevices = trickleDevices;
            _platform = platform;
            // Set through the property, so PreviousState takes the default DpState value and
            // ShouldShowSearch is raised.
            CurrentState = DpState.DpStart;
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
            }
            if (_printerInfoResourceInstance == null)
            {
                _printerInfoResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterInformation);
            }
            // The printer-information instance is used right after it is fetched, so construction
            // depends on that resource module being registered.
            _usbPrefix = _printerInfoResourceInstance.GetString("PrinterInfo_USB") + ".";


            // The three view types offered to the user, in display order.
            PickerViewTypeCollection = new ObservableCollection<DevicePickerViewType>
            {
                DevicePickerViewType.ActivePicker,
                DevicePickerViewType.InactivePicker,
                DevicePickerViewType.RecentPicker
            };

            //File info has the device images
            if (_fileSys != null)
            {
                var path = _fileSys.GetLocalStorageFolderPath();
                // Example: a local storage folder path combined with "Images.GenericLarge.png"
                // gives that file inside the folder.
                _genericImagePath = Path.Combine(path, ("Images.GenericLarge.png"));
            }
            _showWarningIfUnassociated = false;
            // Set through the property, so the change is logged and raised before any list exists.
            AbortingSearch = false;

            DeviceVmList = new ObservableCollection<PickerDeviceVm>();
            ActiveDeviceVmList = new ObservableCollection<PickerDeviceVm>();
            InactiveDeviceVmList = new ObservableCollection<PickerDeviceVm>();
            BeaconingDeviceVmList = new ObservableCollection<PickerDeviceVm>();
            RecentDeviceVmList = new ObservableCollection<PickerDeviceVm>();
            AppDeviceVmList = new ObservableCollection<PickerDeviceVm>();
            ConnectedDeviceVmList = new ObservableCollection<PickerDeviceVm>();
            ConnectedDevices = new ObservableCollection<PickerDeviceVm>();
            GroupDevices = new ObservableCollection<PickerDeviceVm>();

            _remoteString = _resourceInstance.GetString("RemoteId/Text");
            SearchingText = _resourceInstance.GetString("SearchingId/Text");
            ErrorText = _resourceInstance.GetString("SearchErrorId/Text");
            // GetType() returns the runtime type, so a derived class yields its own assembly.
            _assembly = GetType().GetTypeInfo().Assembly;

            // Starts with no Wi-Fi watcher attached.
            _wifiWatcher = null;

        }

        #endregion
    }
}
