/*
 * Builds the main page's state around the device manager's selected printer. Initialize subscribes
 * to sign-in changes, loads the supply tile and the recent printers, and passes the selected
 * printer to SetCurrentDevice. Helpers rebuild the printer's card and copy its supply flags into
 * page properties once its data settles. Others query offers, private job counts and shortcut
 * sync. A firmware update shows a timed bar polled every 500 ms until
 * VerifyFWUpdateSuccessAndLaunchOobe clears it, and the account helpers resolve the tenancy,
 * rebuild the recent cards, reset sign-in state and build an authenticated print-account client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionsVm.VirtualAlerts;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using IXVEVO.SuppliesSubscription.Abstractions;

namespace IXVEVO.ExtensionsVm.MainPage
{
    /// <summary>
    /// The main page: the selected printer's status and supplies (read through the device
    /// services), the user's account state, the recent printers and the tiles.
    /// </summary>
    public partial class MainPageViewModel : MainPageViewModelCommon
    {
        #region Declarations

        /// <summary>
        /// The time the firmware update bar runs for, in ticks (60 s).
        /// </summary>
        private const long FwUpdateDurationTicks = 600000000;

        private readonly IDeviceManager _deviceManager;
        private readonly IConnectedService _connectedService;
        private readonly IConnectionHelper _connectionHelper;
        private readonly IAppSettings _appSettings;
        private readonly IDeveloperSettings _devSettings;
        private readonly IVirtualAlerts _virtualAlerts;
        /// <summary>
        /// Kept for later lookups; the constructor already resolves the file system and the local
        /// print listener from it.
        /// </summary>
        private readonly Container _theContainer;
        /// <summary>
        /// Null when the container is null or has no registration, because the lookup uses
        /// IfUnresolved.ReturnDefault.
        /// </summary>
        private readonly ILocalPrintListener _tcpListener;
        private readonly bool _bAll;
        private readonly long _startTime;
        private readonly bool _valve = true;
        private readonly AsyncLock _loginLock = new AsyncLock();
        private readonly Dictionary<StatusType, Action> _supportedStatusTypes = new Dictionary<StatusType, Action>();
        private readonly SemaphoreSlim UpdateStatusSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The device model that HasCurrentDeviceChanged compares against; null before any printer
        /// has been set.
        /// </summary>
        private SmartAppDeviceDataContract _previousDevice;
        private StatusType? _currentStatusType;
        private StatusType? _previousStatusType;
        /// <summary>
        /// Set to null right before SetRecentDevices in both UpdateRecentsOnLogOut and
        /// TenancyChangedHandler.
        /// </summary>
        private string _tenancyId;
        private string _loggedInTenantId;
        /// <summary>
        /// Cleared on sign-out by CleanupUserLoggedOut.
        /// </summary>
        private string _prevTenantId;
        private string _lastSentTenantId;
        private string _lastToken;
        private bool _loggedInOrgIsPersonalType;
        private Dictionary<string, string> _plsresult;
        private Dictionary<string, bool> _plsForceCall;
        private bool? isRemote;
        /// <summary>
        /// Taken from the selected printer's RemotePrinter each time its card is rebuilt, and
        /// cleared on sign-out.
        /// </summary>
        private ConnectedRemotePrinter _connectedPrinter;
        private bool _currentRegionIInkSupported;
        /// <summary>
        /// Written by CheckFWUpdatePending and read by CheckFWUpdateNeeded, so the screen follows
        /// the last status read. It starts as Unknown, which shows neither the pending note nor the
        /// update screen.
        /// </summary>
        private FWUpdateStatus _fwUpdateStatus = FWUpdateStatus.Unknown;
        private bool _checkingTime;
        /// <summary>
        /// The DateTime.Now tick at which the current update bar's run ends, set to now plus
        /// FwUpdateDurationTicks when a bar starts.
        /// </summary>
        private long _durationTicks;

        private DeviceVm _deviceViewModel;
        private CarouselDeviceVm _carouselViewModel;
        private ObservableCollection<CarouselDeviceVm> _recentDevices = new ObservableCollection<CarouselDeviceVm>();
        private bool _showInstantInkBanner;
        private bool _showInstantInkButton;
        private bool _showManageSupplies;
        private bool _showOrderSupplies;
        private bool _showSpecialOffers;
        private bool _showFWUpdatePending;
        private bool _showFWUpdateScreen;
        private bool _showSetupButton;
        private bool _showPrivatePickupCount;
        private string _privatePickupCount = string.Empty;
        private bool _fwUpdateFailed;
        private bool _isHpcUserLoggedIn;
        private bool _showFwUpdateProgressBar;
        private bool _showFWUpdateProgressPage;
        private bool _isSmartTasksEnabledForAllPrinters;
        private string _instantInkAndGuid;
        private bool _userWasInvalidated;
        private bool _tokenWasInvalidated;
        private string _previousCarouselUUID;

        #endregion

        #region Constructor

        public MainPageViewModel(IDeviceManager deviceManager, IConnectedService connectedService, IConnectionHelper connectionHelper, IAppSettings appSettings,
            ContentCommonHelper settingsHelper, IDeveloperSettings devSettings, IEntitlements entitlements, string appSettingsXml, bool bAll,
            IAutoReplenishmentService autoReplenishmentService, IVirtualAlerts virtualAlerts, IShellTitleBar shellTitleBar, ISupportViewModel supportVm,
            ILogHelper logHelper, string appVersion, Container theContainer, long startTime)
        {
            // Only deviceManager is required; the other arguments may be null.
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _deviceManager = deviceManager;
            // A null connected service or logger falls back to the device manager's own.
            _connectedService = connectedService ?? deviceManager.ConnectedService;
            _connectionHelper = connectionHelper;
            _appSettings = appSettings;
            _devSettings = devSettings;
            DeveloperSettings = devSettings;
            _virtualAlerts = virtualAlerts;
            _shellTitleBar = shellTitleBar;
            _logHelper = logHelper ?? deviceManager.Logger;
            _theContainer = theContainer;
            _bAll = bAll;
            _startTime = startTime;
            // ReturnDefault turns a missing registration into null instead of an exception, and a
            // null container leaves both values null through ?..
            HPFileSystem = theContainer?.Resolve<IHPFileSystem>(IfUnresolved.ReturnDefault);
            _tcpListener = theContainer?.Resolve<ILocalPrintListener>(IfUnresolved.ReturnDefault);
        }

        #endregion

        #region Properties

        public ILogHelper LogHelper => _logHelper;

        /// <summary>
        /// The selected printer, whose status and supplies the page shows.
        /// </summary>
        public DeviceVm DeviceViewModel
        {
            get { return _deviceViewModel; }
            set { SetProperty(ref _deviceViewModel, value); }
        }

        /// <summary>
        /// The selected printer's card.
        /// </summary>
        public CarouselDeviceVm CarouselViewModel
        {
            get { return _carouselViewModel; }
            set { SetProperty(ref _carouselViewModel, value); }
        }

        /// <summary>
        /// The cards of the user's recent printers.
        /// </summary>
        public ObservableCollection<CarouselDeviceVm> RecentDevices
        {
            get { return _recentDevices; }
            // UpdateRecentDeviceList replaces the whole collection instead of editing it in place,
            // so bindings get one property change for the new list.
            set { SetProperty(ref _recentDevices, value); }
        }

        public bool ShowInstantInkBanner
        {
            get { return _showInstantInkBanner; }
            set { SetProperty(ref _showInstantInkBanner, value); }
        }

        public bool ShowInstantInkButton
        {
            get { return _showInstantInkButton; }
            set { SetProperty(ref _showInstantInkButton, value); }
        }

        public bool ShowManageSupplies
        {
            get { return _showManageSupplies; }
            set { SetProperty(ref _showManageSupplies, value); }
        }

        public bool ShowOrderSupplies
        {
            get { return _showOrderSupplies; }
            set { SetProperty(ref _showOrderSupplies, value); }
        }

        public bool ShowSpecialOffers
        {
            get { return _showSpecialOffers; }
            set { SetProperty(ref _showSpecialOffers, value); }
        }

        public bool ShowFWUpdatePending
        {
            get { return _showFWUpdatePending; }
            set { SetProperty(ref _showFWUpdatePending, value); }
        }

        public bool ShowFWUpdateScreen
        {
            get { return _showFWUpdateScreen; }
            set { SetProperty(ref _showFWUpdateScreen, value); }
        }

        public bool ShowSetupButton
        {
            get { return _showSetupButton; }
            set { SetProperty(ref _showSetupButton, value); }
        }

        public bool ShowPrivatePickupCount
        {
            get { return _showPrivatePickupCount; }
            set { SetProperty(ref _showPrivatePickupCount, value); }
        }

        /// <summary>
        /// Empty when there is nothing to show, otherwise the count as text;
        /// UpdatePrivatePickupCount keeps the two in step.
        /// </summary>
        public string PrivatePickupCount
        {
            get { return _privatePickupCount; }
            set { SetProperty(ref _privatePickupCount, value); }
        }

        public bool FWUpdateFailed
        {
            get { return _fwUpdateFailed; }
            set { SetProperty(ref _fwUpdateFailed, value); }
        }

        public bool IsHpcUserLoggedIn
        {
            get { return _isHpcUserLoggedIn; }
            set { SetProperty(ref _isHpcUserLoggedIn, value); }
        }

        /// <summary>
        /// The firmware update bar as the page last took it from the printer's card.
        /// </summary>
        public bool ShowFwUpdateProgressBar
        {
            get { return _showFwUpdateProgressBar; }
            set { SetProperty(ref _showFwUpdateProgressBar, value); }
        }

        public bool ShowFWUpdateProgressPage
        {
            get { return _showFWUpdateProgressPage; }
            set { SetProperty(ref _showFWUpdateProgressPage, value); }
        }

        public bool IsSmartTasksEnabledForAllPrinters
        {
            get { return _isSmartTasksEnabledForAllPrinters; }
            set { SetProperty(ref _isSmartTasksEnabledForAllPrinters, value); }
        }

        public string InstantInkAndGuid
        {
            get { return _instantInkAndGuid; }
            set { SetProperty(ref _instantInkAndGuid, value); }
        }

        public bool UserWasInvalidated
        {
            get { return _userWasInvalidated; }
            set { SetProperty(ref _userWasInvalidated, value); }
        }

        public bool TokenWasInvalidated
        {
            get { return _tokenWasInvalidated; }
            set { SetProperty(ref _tokenWasInvalidated, value); }
        }

        /// <summary>
        /// The Uuid of the printer whose firmware update the bar follows.
        /// </summary>
        public string PreviousCarouselUUID
        {
            get { return _previousCarouselUUID; }
            set { SetProperty(ref _previousCarouselUUID, value); }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Starts the page: follows the user's sign-ins, shows the tiles, the recent printers and the
        /// selected printer.
        /// </summary>
        public async Task Initialize(IHttpProvider httpProvider, ISystemInfo systemInfo, IHPSystemUtilities hpSystemUtilities)
        {
            _logHelper?.LogTiming("Enter MainPageViewModel Initialize at:", _startTime);
            _hpSystemUtilities = hpSystemUtilities;
            _systemInfo = systemInfo ?? hpSystemUtilities?.SystemInfo;
            // False when neither argument supplies system info, since the region can't be read
            // then.
            _currentRegionIInkSupported = _systemInfo != null && SupportedRegions.IsCurrentRegionIInkSupported(_systemInfo.GetCurrentRegion());
            try
            {
                if (LogonServiceActive.Instance != null)
                {
                    // Removing the handler before adding it keeps a repeated Initialize from
                    // subscribing twice; removing a handler that is not attached does nothing.
                    LogonServiceActive.Instance.LoginChangedMessage -= OnLoginChangedMessage;
                    LogonServiceActive.Instance.LoginChangedMessage += OnLoginChangedMessage;
                    // Counts as signed in whenever the access code is not null.
                    IsHpcUserLoggedIn = LogonServiceActive.Instance.AccessCode != null;
                }

                // The order is tile, then recents, then the selected printer. Any exception is
                // logged and skips the remaining steps.
                DynamicSupplyTileResult = await GetDynamicTile(httpProvider, _systemInfo, _appSettings);
                await SetRecentDevices();

                // Only a SmartAppDeviceDataContract selection gets a DeviceVm; a null or other
                // selection leaves the current device as it was.
                if (_deviceManager.SelectedItem is SmartAppDeviceDataContract selected)
                {
                    var deviceVm = new DeviceVm(selected, _deviceManager, _deviceManager.CreateDeviceStatus(), _connectionHelper, false, false, false, false, _logHelper);
                    await SetCurrentDevice(deviceVm);
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("MainPageViewModel Initialize", ex);
            }
            _logHelper?.LogTiming("MainPageViewModel Initialize local done at:", _startTime);
        }

        /// <summary>
        /// This is an async void event handler, so nothing awaits it. The catch keeps a failed
        /// LoginChangedHandler from rethrowing on the synchronization context.
        /// </summary>
        private async void OnLoginChangedMessage(object sender, LoginChangedEventArgs e)
        {
            try
            {
                await LoginChangedHandler(e);
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("MainPageViewModel LoginChangedHandler", ex);
            }
        }

        #endregion

        #region Selected printer

        /// <summary>
        /// True when device is another printer than the one set before (or the first one).
        /// </summary>
        private bool HasCurrentDeviceChanged(DeviceVm device)
        {
            // For example, a null device returns true while a previous device is set, and false
            // when none is.
            if (device?.DeviceModel == null)
            {
                return _previousDevice != null;
            }
            // A non-null model differs when nothing was set before, or when Equals says it is not
            // the previous one.
            return _previousDevice == null || !_previousDevice.Equals(device.DeviceModel);
        }

        /// <summary>
        /// Makes a new card for the selected printer and takes its firmware update bar and cloud
        /// printer.
        /// </summary>
        private Task ReregisterCarouselVm()
        {
            // The old card is unmarked first, so it does not stay selected wherever it is still
            // referenced.
            if (CarouselViewModel != null)
            {
                CarouselViewModel.IsSelectedItem = false;
            }
            if (DeviceViewModel?.DeviceModel == null)
            {
                CarouselViewModel = null;
                return Task.CompletedTask;
            }
            // The bar state carries over only when the old card's model is == to the current one;
            // a different printer starts with the bar hidden.
            var showFwUpdateProgressBar = CarouselViewModel != null && CarouselViewModel.DeviceModel == DeviceViewModel.DeviceModel && CarouselViewModel.ShowFwUpdateProgressBar;
            var carouselVm = CarouselDeviceVm.GetNewDeviceVm(DeviceViewModel.DeviceModel, _deviceManager, _connectionHelper, false, false, false, false, _logHelper);
            carouselVm.RemotePrinter = DeviceViewModel.RemotePrinter;
            carouselVm.ShowFwUpdateProgressBar = showFwUpdateProgressBar;
            carouselVm.IsSelectedItem = true;
            CarouselViewModel = carouselVm;
            // The page flag mirrors the new card, so both start out agreeing.
            ShowFwUpdateProgressBar = carouselVm.ShowFwUpdateProgressBar;
            _connectedPrinter = DeviceViewModel.RemotePrinter;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows what the selected printer's status and supplies offer once it has read them.
        /// </summary>
        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var device = sender as DeviceVm;
            // Ignores events from any DeviceVm other than the current one, and all events while
            // its update is in progress. DeviceUpdateInProgress is itself a watched name, so its
            // change back to false refreshes the flags.
            if (device == null || device != DeviceViewModel || device.DeviceUpdateInProgress)
            {
                return;
            }
            if (e.PropertyName == nameof(DeviceVm.DeviceUpdateInProgress) || e.PropertyName == nameof(DeviceVm.SuppliesData)
                || e.PropertyName == nameof(DeviceVm.IsInstantInkEligible) || e.PropertyName == nameof(DeviceVm.IsInstantInkEnrolled))
            {
                ShowOrderSupplies = device.ShowOrderSuppliesButton;
                ShowManageSupplies = device.IsInstantInkEnrolled;
                ShowInstantInkButton = device.IsInstantInkEligible && !device.IsInstantInkEnrolled;
                // Example: eligible, not enrolled and low on supplies shows both button and
                // banner. Enrolled hides both and shows manage supplies instead.
                ShowInstantInkBanner = ShowInstantInkButton && device.SuppliesLowOrMissing;
            }
        }

        /// <summary>
        /// Reads the selected printer's status and supplies again.
        /// </summary>
        private async Task RefreshCurrentDevice()
        {
            if (DeviceViewModel?.DeviceModel == null)
            {
                return;
            }
            await UpdateStatus();
        }

        private async Task GetProductInfoForDeviceModel(SmartAppDeviceDataContract device)
        {
            if (device == null)
            {
                return;
            }
            await _deviceManager.GetProductCharacteristics(device, device.ModelName, true, true, true);
        }

        private async Task GetProductInfoForCurrentDevice()
        {
            var device = DeviceViewModel?.DeviceModel;
            if (device == null)
            {
                return;
            }
            if (await _deviceManager.GetProductCharacteristics(device, device.ModelName, false, true, true))
            {
                // The view model hears of a model change only when the lookup returned true.
                DeviceViewModel.OnModelChanged();
            }
        }

        private async Task SaveAppDevicesAsync()
        {
            if (!await _deviceManager.SaveApplicationDevicesAsync())
            {
                _logHelper?.LogError("MainPageViewModel - saving the devices failed");
            }
        }

        private async Task UpdateSetUpButtonWithHandler(CarouselDeviceVm carouselVm, Action handler)
        {
            await carouselVm.UpdateSetupButton(carouselVm);
            // The handler runs only after the set-up button update has finished; null is allowed.
            handler?.Invoke();
        }

        /// <summary>
        /// Asks the message service, for the newly selected printer, whether it has offers.
        /// </summary>
        private async void CECPrinterSelected()
        {
            // With no alerts service or no selected printer the flag is cleared. An exception from
            // the check leaves it at its previous value.
            if (_virtualAlerts == null || DeviceViewModel?.DeviceModel == null)
            {
                ShowSpecialOffers = false;
                return;
            }
            try
            {
                var count = await _virtualAlerts.CheckForPromotions(MessageType.New, ActionType.PrinterSelected, true);
                ShowSpecialOffers = count > 0;
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("CECPrinterSelected", ex);
            }
        }

        /// <summary>
        /// A signed-in user's printer that the cloud reaches through an optimized connection gets
        /// the account's persistent connection profiles enabled.
        /// </summary>
        private async void CallEnableRemoteAccess()
        {
            var printerInfo = DeviceViewModel?.RemotePrinter?.Printer_info;
            // Continues only with a non-empty access code and printer info that has either
            // connectivity flag set to true; a null flag counts as not set.
            if (string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode) || printerInfo == null
                || !(printerInfo.OptimizedConnectivity == true || printerInfo.RequireConnectivityOptimizationForPrint == true))
            {
                return;
            }
            try
            {
                var enabled = await SetOptimizedConnectivity();
                _logHelper?.LogInfo(LogLevel.Info, () => $"CallEnableRemoteAccess enabled:{enabled}");
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("CallEnableRemoteAccess", ex);
            }
        }

        /// <summary>
        /// The number of the signed-in user's print jobs waiting at the selected printer.
        /// </summary>
        private async Task UpdatePrivatePickupCount(CarouselDeviceVm carouselVm)
        {
            // Uses the selected device's remote printer when no card is given or the card has
            // none.
            var remotePrinter = carouselVm?.RemotePrinter ?? DeviceViewModel?.RemotePrinter;
            if (!IsHpcUserLoggedIn || remotePrinter == null)
            {
                ShowPrivatePickupCount = false;
                PrivatePickupCount = string.Empty;
                return;
            }
            var count = await GetPrivateJobCount(remotePrinter);
            ShowPrivatePickupCount = count > 0;
            // Example: 3 shows "3", while 0 hides the count and leaves the text empty.
            PrivatePickupCount = count > 0 ? count.ToString() : string.Empty;
        }

        /// <summary>
        /// For a signed-in user, whether the cloud syncs shortcuts to the selected printer.
        /// </summary>
        private async Task UpdateShortcutSyncinfo()
        {
            var device = DeviceViewModel?.DeviceModel;
            // Only a signed-in user's claimed printer is checked; otherwise ShortcutSyncSupported
            // keeps its previous value.
            if (device == null || !IsHpcUserLoggedIn || !device.IsClaimedPrinter)
            {
                return;
            }
            try
            {
                var status = await _deviceManager.DeviceOperationService.GetSmartTasksStatus();
                // A null status, or any result other than SettingEnabled, sets it to false.
                device.ShortcutSyncSupported = status?.Result == SmartTasksApiStatus.SettingEnabled;
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("UpdateShortcutSyncinfo", ex);
            }
        }

        private void TrackHomeBackgroundTaskDone()
        {
            _logHelper?.LogTiming("SendTimingData HomeBackgroundTask local done at:", _startTime);
        }

        #endregion

        #region Firmware update

        /// <summary>
        /// A printer that is installing an update shows the update bar, followed until it ends.
        /// </summary>
        private async Task CheckIfDeviceInFwUpdate(CarouselDeviceVm carouselVm)
        {
            // Offline printers are skipped; ReadFWUpdateStatus would give Unknown for them anyway.
            if (carouselVm?.DeviceModel == null || !carouselVm.DeviceModel.IsOnline)
            {
                return;
            }
            var status = await ReadFWUpdateStatus(carouselVm.DeviceModel);
            // Three statuses count as an update underway.
            var inUpdate = status == FWUpdateStatus.UpdateInProgress || status == FWUpdateStatus.STATUS_UPDATING || status == FWUpdateStatus.ReadyToReboot;
            // A card that already shows the bar is left alone, so a repeated check neither
            // restarts the timer nor starts a second follow loop.
            if (!inUpdate || carouselVm.ShowFwUpdateProgressBar)
            {
                return;
            }
            PreviousCarouselUUID = carouselVm.DeviceModel.Uuid;
            carouselVm.ProgressMaximum = FwUpdateDurationTicks;
            carouselVm.ProgressValue = 0;
            // The end time lies one full bar length ahead of now; the bar's value runs from 0 up
            // to that same length.
            _durationTicks = DateTime.Now.Ticks + FwUpdateDurationTicks;
            carouselVm.ShowFwUpdateProgressBar = true;
            ShowFwUpdateProgressBar = true;
            FWUpdateFailed = false;
            // Not awaited: FollowFWUpdate is async void and continues on its own after its first
            // await.
            FollowFWUpdate();
        }

        private async void FollowFWUpdate()
        {
            // Each round waits 500 ms. The loop ends only when both the bar flag and the page flag
            // are false, which VerifyFWUpdateSuccessAndLaunchOobe sets once the update is over.
            while (ShowFwUpdateProgressBar || ShowFWUpdateProgressPage)
            {
                await CheckTimeAndUpdateProgressBar();
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Shows that the printer holds an update waiting to be installed.
        /// </summary>
        private async Task CheckFWUpdatePending()
        {
            // A null, offline or remote-only device reads as Unknown, so ShowFWUpdatePending
            // becomes false.
            _fwUpdateStatus = await ReadFWUpdateStatus(DeviceViewModel?.DeviceModel);
            ShowFWUpdatePending = _fwUpdateStatus == FWUpdateStatus.Pending;
        }

        /// <summary>
        /// Shows the update screen when the status that CheckFWUpdatePending read says an update is
        /// required.
        /// </summary>
        private void CheckFWUpdateNeeded()
        {
            // Depends on CheckFWUpdatePending running first, because it only reads the stored
            // status.
            ShowFWUpdateScreen = _fwUpdateStatus == FWUpdateStatus.UpdateRequired;
        }

        /// <summary>
        /// After the update: the bar goes away; a failed update is shown, a printer that still needs
        /// its set-up continues in it.
        /// </summary>
        private async Task VerifyFWUpdateSuccessAndLaunchOobe()
        {
            // Prefers the card's device over the page's device.
            var device = CarouselViewModel?.DeviceModel ?? DeviceViewModel?.DeviceModel;
            var status = await ReadFWUpdateStatus(device);
            // While the printer still reports an update underway nothing changes, so a later call
            // can check again.
            if (status == FWUpdateStatus.UpdateInProgress || status == FWUpdateStatus.STATUS_UPDATING || status == FWUpdateStatus.ReadyToReboot)
            {
                return;
            }
            if (CarouselViewModel != null)
            {
                CarouselViewModel.ShowFwUpdateProgressBar = false;
            }
            ShowFwUpdateProgressBar = false;
            ShowFWUpdateProgressPage = false;
            PreviousCarouselUUID = null;
            // UpdateStatusUnknown from the printer counts as a failure. The plain Unknown that
            // ReadFWUpdateStatus returns for a missing or offline device does not.
            FWUpdateFailed = status == FWUpdateStatus.Failed || status == FWUpdateStatus.InitiateStartFailed || status == FWUpdateStatus.UpdateStatusUnknown;
            // Set-up opens only after a successful update, and only for a local printer whose
            // set-up is not completed.
            if (!FWUpdateFailed && device != null && !device.IsRemoteOnly && !device.OwsCompleted)
            {
                _shellTitleBar?.NavigateTo(PageId.OobeWizard, new OobeExtCommandEventArgs
                {
                    CanCreateOwsSession = true,
                    onBoardingType = OwsSetupOnboardingType.printerSetup,
                    LaunchFrom = OobeLaunchFrom.FirstOrFindPrinter.ToString(),
                    DevicePicked = device,
                });
            }
        }

        private async Task<FWUpdateStatus> ReadFWUpdateStatus(SmartAppDeviceDataContract device)
        {
            // Stays Unknown for a missing, offline or remote-only device, or when the call throws;
            // otherwise the callback overwrites it.
            var status = FWUpdateStatus.Unknown;
            if (device == null || !device.IsOnline || device.IsRemoteOnly)
            {
                return status;
            }
            try
            {
                await _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(device, s => status = s, null);
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("ReadFWUpdateStatus", ex);
            }
            return status;
        }

        #endregion

        #region Account

        /// <summary>
        /// The org id of the signed-in user's current tenancy; with useTokenClaim, the token's tenant
        /// when the tenancy names none. setIsPersonal hears whether it is a personal org.
        /// </summary>
        private string GetTenancyId(bool useTokenClaim, Action<bool> setIsPersonal)
        {
            var tenancy = LogonServiceActive.Instance?.CurrentTenancy;
            var tenancyId = tenancy?.OrgId;
            // The token claim is consulted only when asked for, and only when the tenancy gives no
            // org id.
            if (string.IsNullOrEmpty(tenancyId) && useTokenClaim)
            {
                tenancyId = LogonServiceActive.Instance?.GetAccessTokenClaim("tenant_id");
            }
            // Called even when there is no tenancy, and then with false.
            setIsPersonal?.Invoke(tenancy != null && new UserOrg(tenancy).TypeOfOrg == OrgType.Personal);
            // An empty id becomes null, so callers only need to test for null.
            return string.IsNullOrEmpty(tenancyId) ? null : tenancyId;
        }

        /// <summary>
        /// The cards of the user's recent printers, the selected one marked.
        /// </summary>
        private Task UpdateRecentDeviceList()
        {
            var cards = new ObservableCollection<CarouselDeviceVm>();
            // Entries of any other type in AppUserDevices get no card.
            foreach (var device in _deviceManager.AppUserDevices.OfType<SmartAppDeviceDataContract>())
            {
                var card = CarouselDeviceVm.GetNewDeviceVm(device, _deviceManager, _connectionHelper, false, false, false, false, _logHelper);
                // The static Equals allows nulls, so with no selection no card is marked.
                card.IsSelectedItem = Equals(device, _deviceManager.SelectedItem);
                cards.Add(card);
            }
            // Assigned only after every card is built, so bindings never see a half-filled list.
            RecentDevices = cards;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The signed-out user sees the printers of this computer again.
        /// </summary>
        private async Task UpdateRecentsOnLogOut()
        {
            _tenancyId = null;
            await SetRecentDevices();
        }

        private Task CleanupUserLoggedOut()
        {
            IsHpcUserLoggedIn = false;
            _loggedInOrgIsPersonalType = false;
            _prevTenantId = null;
            _connectedPrinter = null;
            ShowPrivatePickupCount = false;
            PrivatePickupCount = string.Empty;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Another tenancy shows its own printers.
        /// </summary>
        private async void TenancyChangedHandler()
        {
            try
            {
                // A tenancy change implies a signed-in user, so the flag is set before the recents
                // are read again.
                IsHpcUserLoggedIn = true;
                _tenancyId = null;
                await SetRecentDevices();
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("TenancyChangedHandler", ex);
            }
        }

        /// <summary>
        /// Once the user's onboarding is done the cloud knows the user's printers: they are read
        /// again and the selected one shown with them.
        /// </summary>
        private async void OwsCommunication_OnUserOnboardingCompleted()
        {
            try
            {
                // The device data is updated first, then the same DeviceVm is passed to
                // SetCurrentDevice again.
                await _deviceManager.UpdateOnTokenChange(true);
                if (DeviceViewModel != null)
                {
                    await SetCurrentDevice(DeviceViewModel);
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("OwsCommunication_OnUserOnboardingCompleted", ex);
            }
        }

        /// <summary>
        /// A client of the user's print account, signed in as the user; null when its address
        /// can't be reached.
        /// </summary>
        private async Task<IXVEVO.Roam.RoamSwaggerClient> CreateRoamSwaggerClient(IHttpProvider httpProvider)
        {
            // A null provider gives no client.
            if (httpProvider == null)
            {
                return null;
            }
            var roamClient = new IXVEVO.Roam.RoamSwaggerClient(httpProvider)
            {
                BaseUrl = CommonConventionsPerServer.Singleton.ROAM_API_OPITIMIZED_CON_URL,
                Timeout = TimeSpan.FromSeconds(60)
            };
            // The provider is prepared for the client's base URL. If it is still not initialized
            // afterwards, the method returns null rather than a client that can't send.
            httpProvider.InitializeProtocolCapability(roamClient.BaseUrl, true);
            if (!httpProvider.IsInitialized)
            {
                _logHelper?.LogInfo(LogLevel.Debug, "CreateRoamSwaggerClient - http provider not initialized");
                return null;
            }
            // With no access code the header is a pair of nulls.
            roamClient.Client.AuthorizationHeader = !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode)
                ? new KeyValuePair<string, string>("Bearer", LogonServiceActive.Instance.AccessCode)
                : new KeyValuePair<string, string>(null, null);
            roamClient.Client.UserAgentHeader = await Utilities.GetUserAgent(_hpSystemUtilities?.SystemInfo, _logHelper);
            return roamClient;
        }

        #endregion
    }
}
