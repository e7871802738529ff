using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.SuppliesSubscription.Abstractions;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// View model of one printer: its names and images from its record, its status and supplies
    /// read from it, and the state icon that both give.
    /// </summary>
    public class DeviceVm : BindableBase, IDeviceVm
    {
        /// <summary>
        /// Marker colours of a three-colour cartridge.
        /// </summary>
        private static readonly string[] TriColorCodes = { "cyanMagentaYellow", "CMY", "tricolor" };

        /// <summary>
        /// Supply states of a cartridge that cannot be used.
        /// </summary>
        private static readonly string[] BadSupplyStates = { "failed", "incompatible", "altered", "counterfeit" };

        private readonly IDeviceManager _deviceManager;
        private readonly ILogHelper _logHelper;
        private readonly bool _showWarningIfUnassociated;
        private SmartAppDeviceDataContract _deviceModel;
        private string _name;
        private string _address;
        private bool _suppliesLowOrMissing;
        private bool _hasSubscriptionSupply;
        private bool _badCartridges;
        private bool _hasSomeTriColorCartridge;
        private bool _suppliesAvailable;
        private bool _isInstantInkEligible;
        private bool _isInstantInkEnrolled;
        private bool _isUpdOrEprintDriverInstalled;
        private bool _deviceUpdateInProgress;
        private bool _showSetupButton;
        private int _trayLevel = -1;
        private bool _initialized;
        private DeviceStatusIconEnum _deviceStatusIconState = DeviceStatusIconEnum.NotReady;

        public DeviceVm(SmartAppDeviceDataContract device,
            IDeviceManager deviceManager,
            IDeviceStatus printerStatus = null,
            IConnectionHelper connectionHelper = null,
            bool showWarningIfUnassociated = true,
            bool isBigPlus = false,
            bool isVirtualRoamCard = false,
            bool isPAASCard = false,
            ILogHelper logHelper = null)
        {
            _deviceManager = deviceManager;
            _logHelper = logHelper ?? deviceManager?.Logger;
            _showWarningIfUnassociated = showWarningIfUnassociated;
            _deviceModel = device;
            PrinterStatus = printerStatus ?? deviceManager?.CreateDeviceStatus();
            ConnectionHelper = connectionHelper;
            CompositeStatusVm = new CompositeStatusVm();
            SuppliesData = new ObservableCollection<SupplyDataVm>();
            ShouldGetNewSupplies = true;
            UpdateDeviceStatusCommand = new BindableCommand(async () => await UpdateDeviceStatus(false));
            UpdateDeviceSuppliesCommand = new BindableCommand(async () => await UpdateDeviceSupplies());
            TakeModelValues();
        }

        #region From the device record
        public SmartAppDeviceDataContract DeviceModel
        {
            get { return _deviceModel; }
            set { SetProperty(ref _deviceModel, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string DisplayName => string.IsNullOrEmpty(DeviceModel?.DisplayName) ? Name : DeviceModel.DisplayName;

        public string ModelName => DeviceModel?.ModelName;

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        public string HostName => DeviceModel?.HostName;

        public string DeviceImageLarge => DeviceModel?.DeviceImageLarge;

        public string DeviceImageSmall => DeviceModel?.DeviceImageSmall;

        /// <summary>
        /// The small product image is the square one.
        /// </summary>
        public string DeviceImageSquare => DeviceModel?.DeviceImageSmall;

        /// <summary>
        /// A printer that answers here, or a cloud-only printer that its cloud service reports online.
        /// </summary>
        public bool IsOnline
        {
            get { return DeviceModel != null && (DeviceModel.IsOnline || (DeviceModel.IsRemoteOnly && DeviceModel.IsRemoteOnline)); }
            set
            {
                // A cloud-only printer is online as its cloud record says.
                if (DeviceModel != null && DeviceModel.IsRemoteOnly)
                {
                    DeviceModel.IsRemoteOnline = value;
                }
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public ConnectedRemotePrinter RemotePrinter { get; set; }

        /// <summary>
        /// Takes the names and address from the record again after it changed or was replaced.
        /// </summary>
        public void OnModelChanged()
        {
            TakeModelValues();
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(ModelName));
            OnPropertyChanged(nameof(HostName));
            OnPropertyChanged(nameof(DeviceImageLarge));
            OnPropertyChanged(nameof(DeviceImageSmall));
            OnPropertyChanged(nameof(IsOnline));
            UpdateDeviceStatusIcon();
        }

        /// <summary>
        /// Shows the record's images again once the product information was read; an image given
        /// replaces the large one.
        /// </summary>
        public Task UpdateDeviceImage(string deviceImageLarge)
        {
            if (DeviceModel != null && !string.IsNullOrEmpty(deviceImageLarge))
            {
                DeviceModel.DeviceImageLarge = deviceImageLarge;
            }
            OnPropertyChanged(nameof(DeviceImageLarge));
            OnPropertyChanged(nameof(DeviceImageSmall));
            OnPropertyChanged(nameof(DeviceImageSquare));
            return Task.CompletedTask;
        }

        private void TakeModelValues()
        {
            if (DeviceModel == null)
            {
                return;
            }
            Name = string.IsNullOrEmpty(DeviceModel.DisplayName) ? DeviceModel.ModelName : DeviceModel.DisplayName;
            Address = DeviceModel.Discovery?.Address;
            CompositeStatusVm.IsAssociated = DeviceModel.IsAssociated;
            CompositeStatusVm.SupplyType = DeviceModel.SupplyType;
        }
        #endregion

        #region Status
        public IDeviceStatus PrinterStatus { get; set; }

        public IConnectionHelper ConnectionHelper { get; set; }

        public IAutoReplenishmentService AutoReplenishService { get; set; }

        public ICompositeStatusVm CompositeStatusVm { get; set; }

        public bool IsUpdOrEprintDriverInstalled
        {
            get { return _isUpdOrEprintDriverInstalled; }
            set
            {
                CompositeStatusVm.IsUpdOrEprintDriverInstalled = value;
                SetProperty(ref _isUpdOrEprintDriverInstalled, value);
            }
        }

        /// <summary>
        /// True while the status and supplies are being read; listeners act when it turns false.
        /// </summary>
        public bool DeviceUpdateInProgress
        {
            get { return _deviceUpdateInProgress; }
            set { SetProperty(ref _deviceUpdateInProgress, value); }
        }

        public BindableCommand UpdateDeviceStatusCommand { get; }

        public void SetStatus(StatusType status)
        {
            CompositeStatusVm.PrinterStatus = status;
            CompositeStatusVm.IoRef = PrinterStatus?.IoRef;
            CompositeStatusVm.AlertDetails = PrinterStatus?.AlertDetails;
            if (DeviceModel != null)
            {
                CompositeStatusVm.IsAssociated = DeviceModel.IsAssociated || !_showWarningIfUnassociated;
                CompositeStatusVm.SupplyType = DeviceModel.SupplyType;
            }
            OnPropertyChanged(nameof(CompositeStatusVm));
        }

        /// <summary>
        /// Called once when the device becomes the current one: checks that it answers, reads what
        /// it tells of itself into its record, then its status.
        /// </summary>
        public async Task Initialize()
        {
            if (_initialized || DeviceModel == null)
            {
                return;
            }
            _initialized = true;
            await CheckConnection();
            if (_deviceManager != null && DeviceModel.IsOnline)
            {
                await _deviceManager.GetProductCharacteristics(DeviceModel, DeviceModel.ModelName, false, false, true);
                OnModelChanged();
            }
            await UpdateDeviceStatus(false);
        }

        /// <summary>
        /// Reads the printer's status. Unless the supplies asked for it, new supplies are read too
        /// when they are due.
        /// </summary>
        public async Task UpdateDeviceStatus(bool calledFromSupplies)
        {
            if (DeviceModel == null)
            {
                return;
            }
            DeviceUpdateInProgress = true;
            try
            {
                await CheckConnection();
                if (!IsOnline)
                {
                    SetStatus(StatusType.PrinterOffline);
                }
                else if (DeviceModel.IsOnline && PrinterStatus != null && await PrinterStatus.GetDeviceStatus(DeviceModel, ProtocolType.Ledm))
                {
                    SetStatus(PrinterStatus.IsError ? PrinterStatus.CurrentError : PrinterStatus.CurrentStatus);
                    if (!calledFromSupplies && ShouldGetNewSupplies)
                    {
                        await UpdateDeviceSupplies();
                    }
                }
                else
                {
                    SetStatus(StatusType.Unknown);
                }
                OnPropertyChanged(nameof(IsOnline));
                UpdateDeviceStatusIcon();
            }
            catch (Exception e)
            {
                _logHelper?.LogException("UpdateDeviceStatus", e);
            }
            finally
            {
                DeviceUpdateInProgress = false;
            }
        }

        private async Task CheckConnection()
        {
            if (ConnectionHelper == null || DeviceModel?.Discovery == null)
            {
                return;
            }
            if (DeviceModel.IsNetworkConnected)
            {
                await ConnectionHelper.VerifyNetworkConnection(DeviceModel.Discovery);
            }
            else if (DeviceModel.IsUsbConnected)
            {
                await ConnectionHelper.VerifyUsbConnection(DeviceModel.Discovery);
            }
        }
        #endregion

        #region Icons
        public DeviceStatusIconEnum DeviceStatusIconState
        {
            get { return _deviceStatusIconState; }
            private set
            {
                if (SetProperty(ref _deviceStatusIconState, value))
                {
                    OnPropertyChanged(nameof(DeviceStatusIcon));
                }
            }
        }

        /// <summary>
        /// The image of the icon state, from the images built into this library ("Status" and the
        /// state name); null when none is built in.
        /// </summary>
        public Stream DeviceStatusIcon => GetImage("Status" + DeviceStatusIconState);

        /// <summary>
        /// The image of how the device is reached: Usb, Network or Cloud.
        /// </summary>
        public Stream DeviceConnectionIcon => GetImage("Connection" + (DeviceModel == null || DeviceModel.IsRemoteOnly ? "Cloud" : DeviceModel.IsUsbConnected ? "Usb" : "Network"));

        /// <summary>
        /// Not ready when the device does not answer, missing cartridge and error from its status,
        /// warning when a supply is low, missing or bad or it reports a warning; the cloud states for a
        /// printer reached only through the cloud.
        /// </summary>
        public DeviceStatusIconEnum UpdateDeviceStatusIcon()
        {
            DeviceStatusIconEnum state;
            var status = CompositeStatusVm.PrinterStatus;
            if (!IsOnline)
            {
                state = DeviceStatusIconEnum.NotReady;
            }
            else if (status == StatusType.CartridgeMissing)
            {
                state = DeviceStatusIconEnum.CatridgeMissing;
            }
            else if (PrinterStatus != null && PrinterStatus.IsError)
            {
                state = DeviceStatusIconEnum.Error;
            }
            else if (SuppliesLowOrMissing || BadCartridges
                     || (PrinterStatus?.AlertTable?.ProductAlertsList?.Any(a => a.Severity == AlertSeverity.Warning) ?? false))
            {
                state = DeviceStatusIconEnum.Warning;
            }
            else
            {
                state = DeviceStatusIconEnum.Ready;
            }
            if (DeviceModel != null && DeviceModel.IsRemoteOnly)
            {
                state = (DeviceStatusIconEnum)Enum.Parse(typeof(DeviceStatusIconEnum), "Cloud" + state);
            }
            DeviceStatusIconState = state;
            return state;
        }

        private static Stream GetImage(string name)
        {
            var assembly = typeof(DeviceVm).Assembly;
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith("." + name + ".png", StringComparison.Ordinal));
            return resource == null ? null : assembly.GetManifestResourceStream(resource);
        }
        #endregion

        #region Supplies
        public BindableCommand UpdateDeviceSuppliesCommand { get; }

        public ObservableCollection<SupplyDataVm> SuppliesData { get; private set; }

        public bool SuppliesAvailable
        {
            get { return _suppliesAvailable; }
            set { SetProperty(ref _suppliesAvailable, value); }
        }

        public bool ShouldGetNewSupplies { get; set; }

        public bool SuppliesLowOrMissing
        {
            get { return _suppliesLowOrMissing; }
            set { SetProperty(ref _suppliesLowOrMissing, value); }
        }

        public bool HasSubscriptionSupply
        {
            get { return _hasSubscriptionSupply; }
            set { SetProperty(ref _hasSubscriptionSupply, value); }
        }

        /// <summary>
        /// Ordering supplies is offered when one is low or missing and none comes by subscription.
        /// </summary>
        public bool ShowOrderSuppliesButton => SuppliesLowOrMissing && !HasSubscriptionSupply;

        public bool BadCartridges
        {
            get { return _badCartridges; }
            set { SetProperty(ref _badCartridges, value); }
        }

        public bool HasSomeTriColorCartridge
        {
            get { return _hasSomeTriColorCartridge; }
            set { SetProperty(ref _hasSomeTriColorCartridge, value); }
        }

        public bool ShouldShowInIncrementsOfTen { get; set; }

        /// <summary>
        /// Reads the supplies from the printer, keeps them with its record and shows them. True when
        /// they were read.
        /// </summary>
        public async Task<bool> UpdateDeviceSupplies()
        {
            if (DeviceModel == null || !DeviceModel.IsOnline || _deviceManager?.DeviceOperationService == null)
            {
                return false;
            }
            List<SupplyData> supplies = null;
            if (!await _deviceManager.DeviceOperationService.GetSupplyLevelAndCartridgeInfo(DeviceModel, s => supplies = s))
            {
                _logHelper?.LogError(() => $"no supplies from {DeviceModel.ModelName}");
                return false;
            }
            DeviceModel.Supplies = supplies.Select(s => new SupplyDataVm(s)).ToList();
            DeviceModel.LastSupplyDate = DateTime.Now;
            ShowSupplies(DeviceModel.Supplies);
            ShouldGetNewSupplies = false;
            UpdateDeviceStatusIcon();
            return true;
        }

        /// <summary>
        /// Shows the supplies kept with the record; false when it keeps none.
        /// </summary>
        public bool UpdateFromSavedSupplies()
        {
            if (DeviceModel?.Supplies == null || DeviceModel.Supplies.Count == 0)
            {
                return false;
            }
            ShowSupplies(DeviceModel.Supplies);
            UpdateDeviceStatusIcon();
            return true;
        }

        private void ShowSupplies(List<SupplyDataVm> supplies)
        {
            SuppliesData = new ObservableCollection<SupplyDataVm>(supplies);
            SuppliesAvailable = supplies.Count > 0;
            SuppliesLowOrMissing = supplies.Any(s => s.SupplyOutline != SupplyStatusOutlineEnum.Normal);
            BadCartridges = supplies.Any(s => BadSupplyStates.Contains(s.SupplyState, StringComparer.OrdinalIgnoreCase));
            HasSomeTriColorCartridge = supplies.Any(s => TriColorCodes.Contains(s.SupplyCode, StringComparer.OrdinalIgnoreCase));
            OnPropertyChanged(nameof(SuppliesData));
            OnPropertyChanged(nameof(ShowOrderSuppliesButton));
        }

        public int TrayLevel
        {
            get { return _trayLevel; }
            set { SetProperty(ref _trayLevel, value); }
        }

        /// <summary>
        /// Takes the tray level that the record holds (-1 when unknown). True when it changed.
        /// </summary>
        public Task<bool> UpdateDevicePaperLevels()
        {
            if (DeviceModel == null || TrayLevel == DeviceModel.TrayLevelInfo)
            {
                return Task.FromResult(false);
            }
            TrayLevel = DeviceModel.TrayLevelInfo;
            return Task.FromResult(true);
        }
        #endregion

        #region Subscriptions
        public bool IsInstantInkEligible
        {
            get { return _isInstantInkEligible; }
            set { SetProperty(ref _isInstantInkEligible, value); }
        }

        public bool IsInstantInkEnrolled
        {
            get { return _isInstantInkEnrolled; }
            set { SetProperty(ref _isInstantInkEnrolled, value); }
        }

        public string AutoReplenishSettingsButtonUrl { get; set; }

        /// <summary>
        /// Reads whether the printer takes part in Instant Ink: eligible when it is capable and the
        /// region is supported, enrolled when the printer says the offer was accepted. False when the
        /// printer could not be asked.
        /// </summary>
        public async Task<bool> UpdateInstantInkCapability(bool isCurrentRegionIISupported)
        {
            if (DeviceModel == null)
            {
                return false;
            }
            if (DeviceModel.IsOnline && _deviceManager?.DeviceOperationService != null)
            {
                InstantInkOfferStatusEnum offer = DeviceModel.InstantInkOfferSetting;
                if (!await _deviceManager.DeviceOperationService.GetConsumerSubscriptionDeclaration(DeviceModel, o => offer = o))
                {
                    return false;
                }
                DeviceModel.InstantInkOfferSetting = offer;
            }
            IsInstantInkEligible = isCurrentRegionIISupported && DeviceModel.IsInstantInkCapable != InstantInkCapability.NotCapable;
            IsInstantInkEnrolled = DeviceModel.InstantInkOfferSetting == InstantInkOfferStatusEnum.Accepted;
            HasSubscriptionSupply = IsInstantInkEnrolled;
            return true;
        }

        /// <summary>
        /// Asks the replenishment service, for a user who opted in to its offers, whether the
        /// printer is enrolled, and takes the address of its settings. False when there is no
        /// service or the user did not opt in.
        /// </summary>
        public async Task<bool> UpdateDeviceArsEnrollment(bool virtualAlertPromoOptinSetting)
        {
            if (AutoReplenishService == null || DeviceModel == null || !virtualAlertPromoOptinSetting)
            {
                return false;
            }
            var enrolled = await AutoReplenishService.IsDeviceEnrolled(DeviceModel.ModelName, DeviceModel.SerialNumber, DeviceModel.ProductNumber, DeviceModel.CountryAndRegionName);
            AutoReplenishSettingsButtonUrl = null;
            if (enrolled)
            {
                var info = await AutoReplenishService.GetServiceManagementInfo(DeviceModel.ModelName, DeviceModel.SerialNumber, DeviceModel.ProductNumber, DeviceModel.CountryAndRegionName);
                AutoReplenishSettingsButtonUrl = info?.serviceSettings?.url;
            }
            return true;
        }
        #endregion

        #region Set-up and security
        public bool ShowSetupButton
        {
            get { return _showSetupButton; }
            set { SetProperty(ref _showSetupButton, value); }
        }

        /// <summary>
        /// The card offers set-up for a printer of this computer that has not been through it.
        /// </summary>
        public Task UpdateSetupButton(CarouselDeviceVm newDeviceVm)
        {
            var card = (DeviceVm)newDeviceVm ?? this;
            var device = card.DeviceModel;
            card.ShowSetupButton = device != null && !device.IsRemoteOnly && !device.OwsCompleted;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The outcome of the last check of the printer's security settings, kept with its record.
        /// </summary>
        public SecurityAssessmentResult GetSmartSecurityResultAsync(bool testSecurityBadges = false)
        {
            return DeviceModel?.SecuritySettingsResult ?? SecurityAssessmentResult.UnknownReason;
        }
        #endregion

        public override string ToString()
        {
            return $"DeviceVm {Name} Model:{ModelName} Address:{Address} Online:{IsOnline}";
        }
    }
}
