/*
 * Decides which sections of the printer settings page to show for the device currently selected in
 * the device manager, and shows an error dialog when that printer cannot be reached. The page
 * calls CheckConnectionAndInit, which stores the navigation, title bar and connection helpers,
 * checks whether the printer is online, and then calls Initialize. Initialize resets every
 * visibility and support flag and then runs CheckDeviceFeaturesSupport. That method reads product
 * information and settings capabilities from the device, then turns the support fields into the
 * bindable Show* flags, NoErrorShown and WaitingForData. The USB-to-wireless command and handler
 * hand the selected device to the OOBE initialize page through the stored navigation service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.CoreVm.Converters;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.PrinterInformation;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.OwsCommunication;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.PrinterSettings
{
    public class PrinterSettingsViewModel: BindableBase
    {

        #region private members
        /// <summary>
        /// holds the waiting for data flag
        /// </summary>
        private bool _waitingForData;
        /// <summary>
        /// holds the show error dialog flag
        /// </summary>
        private bool _showErrorDialog;
        /// <summary>
        /// holds the show error dialog cancel button flag
        /// </summary>
        private bool _showErrorCancelButton;
        /// <summary>
        /// holds the show error dialog retry button flag
        /// </summary>
        private bool _showErrorRetryButton;
        /// <summary>
        /// holds the show error dialog close button flag
        /// </summary>
        private bool _showErrorCloseButton;
        /// <summary>
        /// holds the show printer settings not supported message
        /// </summary>
        private bool _showPrinterSettingsNotSupported;
        /// <summary>
        /// The show usb operations not supported message holder.
        /// </summary>
        private bool _showUsbOperationsNotSupported;
        /// <summary>
        /// holds the show printer model name flag
        /// </summary>
        private bool _showPrinterModelName;
        /// <summary>
        /// holds the show sysytem settings flag
        /// </summary>
        private bool _showSystemSettings;
        /// <summary>
        /// holds the show USB to wireless flag.
        /// </summary>
        private bool _showUsbToWireless;
        /// <summary>
        /// holds the show send to email flag
        /// </summary>
        private bool _showScanToEmail;
        /// <summary>
        /// holds the show send to folder flag
        /// </summary>
        private bool _showScanToFolder;
        /// <summary>
        /// holds the show fax wizard flag
        /// </summary>
        private bool _showFaxWizard;
        /// <summary>
        /// Holds the password status flag
        /// </summary>
        private bool _passwordSet;
        /// <summary>
        /// Holds the control panel access lock flag
        /// </summary>
        private bool _controlPanelAccessLocked;
        /// <summary>
        /// Show control panel access lock popup
        /// </summary>
        private bool _showControlPanelAccessLocked;
        /// <summary>
        /// Show USB Connection and Admin Password warning popup
        /// </summary>
        private bool _showUSBConnectionAndAdminPassword;
        /// <summary>
        /// holds the error message text
        /// </summary>
        private string _errorMessage;
        /// <summary>
        /// holds the navigation service.
        /// </summary>
        private INavigationService _navigationService;
        /// <summary>
        /// holds the connection helper object
        /// </summary>
        private IConnectionHelper _connectionHelper;
        /// <summary>
        /// holds the error title text
        /// </summary>
        private string _errorTitle;
        /// <summary>
        /// holds the printer model name
        /// </summary>
        private string _printerModelName;
        /// <summary>
        /// holds the supported languages
        /// </summary>
        private List<string> _supportedLangs;
        /// <summary>
        /// holds the supported country and regions
        /// </summary>
        private List<string> _supportedCountryAndRegions;
        /// <summary>
        /// holds the supported autoOff intervals
        /// </summary>
        private List<AutoOffInterval> _supportedAutoOffIntervals;
        /// <summary>
        /// holds the device manager instance
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// holds scan to email supported flag
        /// </summary>
        private bool _scanToEmailSupported;
        /// <summary>
        /// holds scan to folder supported flag
        /// </summary>
        private bool _scanToFolderSupported;
        /// <summary>
        /// holds fax wizard supported flag
        /// </summary>
        private bool _faxWizardSupported;
        /// <summary>
        /// holds the fax enabled flag
        /// </summary>
        private EnableDisableEnum _faxEnabled;
        /// <summary>
        /// holds the show scan group flag
        /// </summary>
        private bool _showScanGroup;
        /// <summary>
        /// holds the system settings view model
        /// </summary>
        private readonly SystemSettingsViewModel _systemSettingsViewModel;
        /// <summary>
        /// holds the log helper object instance
        /// </summary>
        private readonly ILogHelper _logger;
    /// <summary>
    /// Holds the settings store passed to the constructor; it is read for the USB-to-wireless flag
    /// and handed to the OOBE launch arguments.
    /// </summary>
    private IAppSettings _appSettings = null;
        /// <summary>
        /// Tells us if we are running on a phone
        /// </summary>
        private bool _isPhone;
        /// <summary>
        /// holds the NoErrorShown flag
        /// </summary>
        private bool _noErrorShown;
        /// <summary>
        /// holds the Shell title bar control
        /// </summary>
        private IShellTitleBar _shellTitleBar;
        public ICommand DisplayUSBToWirelessCommand { get; private set; }
        /// <summary>
        /// Resource set registered for the common module; supplies the message text of the printer
        /// offline error.
        /// </summary>
        private readonly IResourceInstance _resourceInstance;
        /// <summary>
        /// Supplies the title text of the printer offline error.
        /// </summary>
        private readonly StatusHelper _statusHelper;
        #endregion
        /// <summary>
        /// Checks the logger first, so a null logger throws before deviceManager or appSettings are
        /// checked; any of the three being null throws ArgumentNullException. The base constructor
        /// receives this page's id and the printer info master page id.
        /// </summary>
        public PrinterSettingsViewModel(IDeviceManager deviceManager, IAppSettings appSettings, ILogHelper logger = null)
            : base(PageId.PrinterSettings, PageId.PrinterInfoMaster)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            if (logger == null)
                throw new ArgumentNullException("logger");

            _logger = logger;

            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            _appSettings = appSettings;
            _deviceManager = deviceManager;

            // Looked up once here, so the resource module must already be registered when this
            // view model is built.
            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.SmartAppCommon);
            // Built with the same device manager and logger as this view model.
            _systemSettingsViewModel = new SystemSettingsViewModel(deviceManager, null, logger);
            _statusHelper = new StatusHelper(null);
            // Defaults to non-phone; callers set IsPhone before feature detection so that scan to
            // folder is turned off on phones.
            IsPhone = false;
        }
        #region properties

        /// <summary>
        /// Set true by Initialize and cleared at the end of CheckDeviceFeaturesSupport or when an
        /// error dialog is shown, so it covers the whole device query.
        /// </summary>
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                SetProperty(ref _waitingForData, value);
            }
        }

        /// <summary>
        /// Guards OnUsbToWifi against re-entry and is cleared again by Initialize; only this class
        /// can set it.
        /// </summary>
        public bool IsBusy
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the device that was clicked, from the IDeviceManager instance
        /// </summary>
        public DeviceDataContract CurrentDevice { get; set; }

        /// <summary>
        /// holds the visible value of error dialog
        /// </summary>
        public bool ShowErrorDialog
        {
            get { return _showErrorDialog; }
            // Raises the change notification only when the value really differs, so setting the
            // same value twice does not notify the view again.
            set
            {
                if (_showErrorDialog != value)
                {
                    _showErrorDialog = value;
                    OnPropertyChanged(nameof(ShowErrorDialog));
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        public string ErrorTitle
        {
            get
            {
                return _errorTitle;
            }
            set
            {
                SetProperty(ref _errorTitle, value);
            }
        }

        public bool ShowErrorRetryButton
        {
            get
            {
                return _showErrorRetryButton;
            }
            set
            {
                SetProperty(ref _showErrorRetryButton, value);
            }
        }

        public bool ShowErrorCloseButton
        {
            get
            {
                return _showErrorCloseButton;
            }
            set
            {
                SetProperty(ref _showErrorCloseButton, value);
            }
        }

        public bool ShowErrorCancelButton
        {
            get
            {
                return _showErrorCancelButton;
            }
            set
            {
                SetProperty(ref _showErrorCancelButton, value);
            }
        }

        public bool ShowSystemSettings
        {
            get
            {
                return _showSystemSettings;
            }
            set
            {
                SetProperty(ref _showSystemSettings, value);
            }
        }

        public bool ShowUsbToWireless
        {
            get
            {
                return _showUsbToWireless;
            }
            set
            {
                SetProperty(ref _showUsbToWireless, value);
            }
        }

        public bool ShowScanGroup
        {
            get
            {
                return _showScanGroup;
            }
            set
            {
                SetProperty(ref _showScanGroup, value);
            }
        }


        public bool ShowScanToEmail
        {
            get
            {
                return _showScanToEmail;
            }
            set
            {
                SetProperty(ref _showScanToEmail, value);
            }
        }

        public bool ShowScanToFolder
        {
            get
            {
                return _showScanToFolder;
            }
            set
            {
                SetProperty(ref _showScanToFolder, value);
            }
        }

        public bool ShowFaxWizard
        {
            get
            {
                return _showFaxWizard;
            }
            set
            {
                SetProperty(ref _showFaxWizard, value);
            }
        }

        private bool _showUsbToWifi;
        public bool ShowUsbToWifi
        {
            get
            {
                return _showUsbToWifi;
            }
            set
            {
                SetProperty(ref _showUsbToWifi, value);
            }
        }

        public bool IsPhone
        {
            get
            {
                return _isPhone;
            }
            set
            {
                SetProperty(ref _isPhone, value);
            }
        }

        public bool ShowPrinterModelName
        {
            get
            {
                return _showPrinterModelName;
            }

            set
            {
                SetProperty(ref _showPrinterModelName, value);
            }
        }


        public string PrinterModelName
        {
            get
            {
                return _printerModelName;
            }
            set
            {
                SetProperty(ref _printerModelName, value);
            }
        }

        public bool ShowPrinterSettingsNotSupported
        {
            get
            {
                return _showPrinterSettingsNotSupported;
            }
            set
            {
                SetProperty(ref _showPrinterSettingsNotSupported, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether USB operations are not supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if show USB operations not supported; otherwise, <c>false</c>.
        /// </value>
        public bool ShowUsbOperationsNotSupported
        {
            get
            {
                return _showUsbOperationsNotSupported;
            }
            set
            {
                SetProperty(ref _showUsbOperationsNotSupported, value);
            }
        }

        /// <summary>
        /// Set by CheckDeviceFeaturesSupport: false when either not-supported message is on, true
        /// otherwise; CheckConnectionAndInit sets it true before the device is queried.
        /// </summary>
        public bool NoErrorShown
        {
            get
            {
                return _noErrorShown;
            }
            set
            {
                SetProperty(ref _noErrorShown, value);
            }
        }

        public bool PasswordSet
        {
            get
            {
                return _passwordSet;
            }
            set
            {
                SetProperty(ref _passwordSet, value);
            }
        }

        public EnableDisableEnum FaxEnabled
        {
            get
            {
                return _faxEnabled;
            }
            set
            {
                SetProperty(ref _faxEnabled, value);
            }
        }

        /// <summary>
        /// Derived in GetProductInformation from the device's control panel access state
        /// (Restricted or Disabled means locked).
        /// </summary>
        public bool ControlPanelAccessLocked
        {
            get
            {
                return _controlPanelAccessLocked;
            }
            set
            {
                SetProperty(ref _controlPanelAccessLocked, value);
            }
        }

        /// <summary>
        /// Turned off again by OKButton_ClickHandler when the user dismisses the popup.
        /// </summary>
        public bool ShowControlPanelAccessLocked
        {
            get { return _showControlPanelAccessLocked; }
            set { SetProperty(ref _showControlPanelAccessLocked, value); }
        }

        /// <summary>
        /// Turned off again by OKButtonPasswordSet_Click.
        /// </summary>
        public bool ShowUSBConnectionAndAdminPassword
        {
            get { return _showUSBConnectionAndAdminPassword; }
            set { SetProperty(ref _showUSBConnectionAndAdminPassword, value); }
        }
        #endregion properties

        /// <summary>
        /// Function to show supported features to the user based on device
        /// </summary>
        /// <returns></returns>
        public async Task CheckDeviceFeaturesSupport()
        {
            // Does nothing when no device has been set yet; otherwise refreshes CurrentDevice from
            // the manager's current selection before querying it.
            if (CurrentDevice != null)
            {
                CurrentDevice = _deviceManager.SelectedItem;

                // Product information is read before the capabilities, and both calls finish
                // before any flag below is derived from them.
                await GetProductInformation();
                await GetProductSettingsSupportInfoFromDevice();
                // On a phone both scan to folder and fax wizard are turned off; on other devices
                // only fax wizard is turned off.
                if (IsPhone)
                {
                    _scanToFolderSupported = false;
                    _faxWizardSupported = false;
                }
                else
                {
                    _faxWizardSupported = false;
                }
                // Each check is true only when its capability list is non-null and holds at least
                // one entry.
                bool isLangIsoSupportAvailable = CheckLangSupport();
                bool isCountryOrRegionIsoSupportAvailable = CheckCountryAndRegionSupport();
                bool isAutoOffIntervalSupportAvailable = CheckAutoOffSupport();

                // True only when the device reports neither a network nor a USB connection.
                var isNotNetworkOrUsbConnected = !CurrentDevice.IsNetworkConnected && !CurrentDevice.IsUsbConnected;
                // The connection check wins: an unconnected device shows the USB operations
                // message even if features are supported, while a connected device with none of
                // scan to email, scan to folder or fax wizard shows the settings not supported
                // message. Only when neither case applies are the individual sections turned on.
                if ((!_scanToEmailSupported && !_scanToFolderSupported && !_faxWizardSupported) || isNotNetworkOrUsbConnected)
                {
                    if (isNotNetworkOrUsbConnected)
                    {
                        ShowUsbOperationsNotSupported = true;
                    }
                    else {
                        //No features supported
                        ShowPrinterSettingsNotSupported = true;
                    }
                }
                else
                {
                    // System settings appear if any one of the language, country or region, or
                    // auto-off lists is non-empty.
                    if (isCountryOrRegionIsoSupportAvailable || isLangIsoSupportAvailable || isAutoOffIntervalSupportAvailable)
                    {
                        ShowSystemSettings = true;
                    }
                    // Change mode is considered only for a USB-only device; a network-connected
                    // device never gets it, and a USB-only device still needs the stored app
                    // setting checked below.
                    var showChangeMode = !CurrentDevice.IsNetworkConnected && CurrentDevice.IsUsbConnected;

                    if (showChangeMode)
                    {
                        showChangeMode =  await CheckUsbToWirelessShowFlag();
                    }

                    if (showChangeMode)
                        ShowUsbToWireless = true;


                    if (_scanToEmailSupported)
                    {
                        ShowScanToEmail = true;
                    }
                    if (_scanToFolderSupported)
                    {
                        ShowScanToFolder = true;
                    }

                    // The scan group header follows the two scan items, so it is visible whenever
                    // at least one of them is.
                    if (ShowScanToEmail || ShowScanToFolder)
                        ShowScanGroup = true;

                    if (_faxWizardSupported)
                    {
                        ShowFaxWizard = true;
                    }
                }
                // For example, an unconnected printer sets ShowUsbOperationsNotSupported, which
                // makes NoErrorShown false here.
                if (ShowPrinterSettingsNotSupported || ShowUsbOperationsNotSupported)
                {
                    NoErrorShown = false;
                }
                else
                {
                    NoErrorShown = true;
                }
                // Cleared only inside this branch, so with no current device the busy state is
                // left as it was.
                WaitingForData = false;
                bool password = PasswordSet;
            }
        }

        #region Event Handlers
        /// <summary>
        /// Runs the updates on the UI thread, so it can be called from background work; being async
        /// void, callers cannot await it and it returns before the dialog is shown.
        /// </summary>
        public async void DisplayErrorDialog(string title, string errorMsg)
        {
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                ShowErrorCloseButton = true;
                ErrorTitle = title;
                ErrorMessage = errorMsg;
                ShowErrorDialog = true;
                WaitingForData = false;
            });
        }

        /// <summary>
        /// Hides the control panel access lock popup.
        /// </summary>
        public void OKButton_ClickHandler()
        {
            ShowControlPanelAccessLocked = false;
        }

        /// <summary>
        /// Hides the USB connection and admin password popup.
        /// </summary>
        public void OKButtonPasswordSet_Click()
        {
            ShowUSBConnectionAndAdminPassword = false;
        }
        /// <summary>
        /// Event handler for DismissError button
        /// </summary>
        public void ErrorDialogCloseButton_ClickHandler()
        {
            ShowErrorDialog = false;
            // When no model name has been stored, for example because the printer was offline on
            // this page's first check, closing the error also goes back one page instead of
            // leaving an empty settings page; this needs a title bar from an earlier call that can
            // go back.
            if (String.IsNullOrEmpty(PrinterModelName) && _shellTitleBar != null && _shellTitleBar.CanGoBack)
            {
                _shellTitleBar.GoBack();
            }
        }
        #endregion

        /// <summary>
        /// Check printer connection status
        /// </summary>
        public async Task CheckConnectionAndInit(INavigationService navigationService, IShellTitleBar shellTitleBar, IConnectionHelper connectionHelper = null)
        {

            // Each helper replaces the stored one only when non-null, so values from an earlier
            // call stay in use.
            if (navigationService != null)
            {
                _navigationService = navigationService;
            }
            if (connectionHelper != null)
            {
                _connectionHelper = connectionHelper;
            }

            if (shellTitleBar != null)
            {
                // Disable navigation buttons, to not cause problems with state [Printer Picker.]
                shellTitleBar.DisableNavigation(false);

                // Save shell title bar for use later
                _shellTitleBar = shellTitleBar;
            }
            // Re-reads the selection on each call so the page follows the device picked most
            // recently.
            CurrentDevice = _deviceManager.SelectedItem;
            if (CurrentDevice == null)
            {
                // With no selected device, returns without touching any flag or showing an error.
                return;
            }
            // Assumed true until feature detection or an error says otherwise.
            NoErrorShown = true;
            // Needs a connection helper, given in this call or an earlier one, because
            // CheckPrinterConnection dereferences it to refresh the device's online state before
            // IsOnline is read below.
            await CheckPrinterConnection();
            if (!CurrentDevice.IsOnline)
            {
                // The offline path shows the dialog synchronously and skips Initialize, so the
                // feature flags keep their previous values.
                DisplayError(_statusHelper.GetString(StatusType.PrinterOffline), _resourceInstance.GetString("CheckConnection"));
            }
            else
            {
                // The model name is stored only on the online path;
                // ErrorDialogCloseButton_ClickHandler relies on it being empty to decide whether
                // to navigate back.
                PrinterModelName = _deviceManager.SelectedItem.ModelName;
                ShowPrinterModelName = false;
                ShowPrinterSettingsNotSupported = false;
                // Passes the stored helpers, so Initialize gets the ones kept from earlier calls
                // when this call received nulls.
                await Initialize(_navigationService, shellTitleBar, _connectionHelper);
            }
        }

        /// <summary>
        /// Resets all visibility flags and support fields before the feature check, so a device
        /// picked earlier cannot leave its sections visible for the next one; it does nothing when
        /// no device is selected.
        /// </summary>
        public async Task Initialize(INavigationService navigationService, IShellTitleBar shellTitleBar, IConnectionHelper connectionHelper = null)
        {
            if (_deviceManager.SelectedItem != null)
            {
                CurrentDevice = _deviceManager.SelectedItem;
                // Raised before the device is queried; CheckDeviceFeaturesSupport lowers it when
                // done.
                WaitingForData = true;
                //Initialize
                if (navigationService != null)
                {
                    _navigationService = navigationService;
                }
                if (connectionHelper != null)
                {
                    _connectionHelper = connectionHelper;
                }

                if (shellTitleBar != null)
                {
                    _shellTitleBar = shellTitleBar;
                }
                ShowPrinterSettingsNotSupported = false;
                ShowUsbOperationsNotSupported = false;
                PasswordSet = false;
                // Stays Unknown unless GetProductInformation gets a successful reply.
                FaxEnabled = EnableDisableEnum.Unknown;
                ShowScanToEmail = false;
                ShowScanToFolder = false;
                ShowScanGroup = false;
                ShowFaxWizard = false;
                ShowUsbToWireless = false;
                ShowSystemSettings = false;

                // Support fields start false on every run; only the detection in
                // CheckDeviceFeaturesSupport can change them.
                _scanToEmailSupported = false;
                _scanToFolderSupported = false;
                _faxWizardSupported = false;
                IsBusy = false;
                await CheckDeviceFeaturesSupport();

            }
        }

        /// <summary>
        /// Collects the callback values in locals and copies them to the bindable properties only
        /// when the service call returns true, so on failure the properties keep the reset values
        /// from Initialize.
        /// </summary>
        private async Task GetProductInformation()
        {
            bool passwordSet = false;
            string modelName = string.Empty;
            EnableDisableEnum faxSupport = EnableDisableEnum.Unknown;
            ControlPanelAccessEnum controlPanelAccess = ControlPanelAccessEnum.Unknown;

            if (await _deviceManager.DeviceOperationService.GetProductInfo(_deviceManager.SelectedItem, value =>
            {
                passwordSet = value.IsPasswordSet == PasswordStatusEnum.Set;
                modelName = value.ModelName;
                faxSupport = value.IsFaxSupported;
                controlPanelAccess = value.ControlPanelAccess;
            }))
            {
                PasswordSet = passwordSet;
                FaxEnabled = faxSupport;
                // Restricted or Disabled locks the control panel; any other value, Unknown
                // included, unlocks it.
                if(controlPanelAccess == ControlPanelAccessEnum.Restricted || controlPanelAccess == ControlPanelAccessEnum.Disabled)
                {
                    ControlPanelAccessLocked = true;
                }
                else
                {
                    ControlPanelAccessLocked = false;
                }
            }
        }

        /// <summary>
        /// Gets the product settings support info from device.
        /// </summary>
        private async Task GetProductSettingsSupportInfoFromDevice()
        {
            // The lists start empty and the callbacks replace them; if the call returns false the
            // fields keep their earlier values, which on a first run are null and count as
            // unsupported in the checks below.
            var supportedLangs = new List<string>();
            var supportedCountryAndRegions = new List<string>();
            var supportedAutoOffIntervals = new List<AutoOffInterval>();
            var setLangWriteAccess = true;
            var setCountryRegionWriteAccess = true;

            // Queries the device stored in CurrentDevice, which CheckDeviceFeaturesSupport has
            // just refreshed from the selection.
            if (await _deviceManager.DeviceOperationService.GetProductSettingsCapabilities(CurrentDevice,
                value =>
                {
                    supportedLangs = value;
                },
                value =>
                {
                    supportedCountryAndRegions = value;
                 }, value =>
                 {
                     supportedAutoOffIntervals = value;
                 },
                value =>
                    {
                        setLangWriteAccess = value;
                    },
                    value =>
                    {
                        setCountryRegionWriteAccess = value;
                    }))
            {
                _supportedLangs = supportedLangs;
                _supportedCountryAndRegions = supportedCountryAndRegions;
                _supportedAutoOffIntervals = supportedAutoOffIntervals;
            }
        }

        private bool CheckLangSupport()
        {
            bool isSupported = false;
            // Uses a lifted comparison: with a null list, null > 0 is false, so a missing list
            // counts as unsupported without a separate null check.
            if (_supportedLangs?.Count > 0)
            {
                isSupported = true;
            }
            return isSupported;
        }

        /// <summary>
        /// Checks the country and region support.
        /// </summary>
        /// <returns>bool</returns>
        private bool CheckCountryAndRegionSupport()
        {
            bool isSupported = false;
            // Same rule as the language check, written with an explicit null test.
            if ((_supportedCountryAndRegions != null) && (_supportedCountryAndRegions.Count > 0))
            {
                isSupported = true;
            }
            return isSupported;
        }

        /// <summary>
        /// Checks the Auto off support.
        /// </summary>
        /// <returns>bool</returns>
        private bool CheckAutoOffSupport()
        {
            bool isSupported = false;
            // For example, a device that returns one auto-off interval gives a count of 1, which
            // is enough to show system settings.
            if ((_supportedAutoOffIntervals != null) && (_supportedAutoOffIntervals.Count > 0))
            {
                isSupported = true;
            }
            return isSupported;
        }

        /// <summary>
        /// Function to Launch USB to Wireless Connection Screen
        /// </summary> 
        public void DisplayUSBToWirelessHandler(object sender)
        {
            // will be used to provide any information to OOBE Initialize screen
            var oobeExtCommandEventArgs = new OobeExtCommandEventArgs
            {
                CanCreateOwsSession = true,
                AppSettings = this._appSettings

            };
            // The as cast gives null when the selected item is not a SmartAppDeviceDataContract,
            // so the OOBE page may receive no device.
            oobeExtCommandEventArgs.DevicePicked = _deviceManager.SelectedItem as SmartAppDeviceDataContract;
            // The launch source is passed as the enum name string.
            oobeExtCommandEventArgs.LaunchFrom = OobeLaunchFrom.PrinterSettings.ToString(); ;
            oobeExtCommandEventArgs.onBoardingType = OwsSetupOnboardingType.printerSetup;
            // Needs the navigation service stored by CheckConnectionAndInit or Initialize; this
            // handler has no IsBusy guard, unlike OnUsbToWifi.
            _navigationService.NavigateTo(PageId.OobeInitialize, oobeExtCommandEventArgs);
        }

        /// <summary>
        /// Checks the usb to wireless show flag.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckUsbToWirelessShowFlag()
        {

            // Stays false when no app settings are available, so change mode is then hidden.
            bool showUsbToWireless = false;
            if (_appSettings != null)
            {
                // The key is built per device from its USB address, so each printer has its own
                // entry in the settings file; this needs the selected device to have USB discovery
                // data.
                var testString = await _appSettings.GetAppSetting("HPSmartSettings.xml", "ShowUSBToWireless_" + _deviceManager.SelectedItem.Discovery.Usb.Address);

                // Any non-null value turns the flag on; the stored content is not checked.
                if (testString != null)
                    showUsbToWireless = true;
            }
            if (_logger != null)
            {
                // The message is built in a lambda, so the string is only formatted when the
                // logger asks for it.
                _logger.LogInfo(LogLevel.Info, () => "WinUsbStringHelper::IsDialogShownEarlier returned " + showUsbToWireless.ToString(), false);
            }
            return showUsbToWireless;
        }

         /// <summary>
         /// Created on first access and reused after that, so bindings always see the same command
         /// instance.
         /// </summary>
         BindableCommand _usbToWifiButtonCommand = null;
		/// <summary>
		/// Call to navigate to OOBe home screen
		/// </summary>
		public BindableCommand UsbToWifiButtonCommand
		{
			get
			{
                // Lazy creation: the command wraps OnUsbToWifi and is built only when first
                // requested.
                if (_usbToWifiButtonCommand == null)
                {
                    _usbToWifiButtonCommand = new BindableCommand(() => OnUsbToWifi());
                }
                return _usbToWifiButtonCommand;
                
            }
		}
        private void OnUsbToWifi()
        {
            // Ignores the press while a launch is in progress; IsBusy is cleared as soon as
            // NavigateTo returns.
            if (!IsBusy)
            {
                IsBusy = true;
                var oobeExtCommandEventArgs = new OobeExtCommandEventArgs
                {
                    CanCreateOwsSession = true,
                    AppSettings = this._appSettings
                };
                // Builds the same OOBE arguments as DisplayUSBToWirelessHandler before navigating.
                oobeExtCommandEventArgs.DevicePicked = _deviceManager.SelectedItem as SmartAppDeviceDataContract;
                oobeExtCommandEventArgs.LaunchFrom = OobeLaunchFrom.PrinterSettings.ToString();
                oobeExtCommandEventArgs.onBoardingType = OwsSetupOnboardingType.printerSetup;
                _navigationService.NavigateTo(PageId.OobeInitialize, oobeExtCommandEventArgs);
                IsBusy = false;
            }

        }

         /// <summary>
		/// Check device connection and update current device information in device manager
		/// </summary>
		private async Task CheckPrinterConnection()
        {
            if (CurrentDevice != null)
            {
                // Network takes priority: a device that reports a network connection has only that
                // connection verified, and all others are checked over USB.
                if (CurrentDevice.IsNetworkConnected)
                {
                    // Writes the result back onto the device's discovery data, which
                    // CheckConnectionAndInit then reads through CurrentDevice.IsOnline.
                    CurrentDevice.Discovery.Network.IsOnline = await _connectionHelper.VerifyNetworkConnection(CurrentDevice);
                }
                else
                {
                    CurrentDevice.Discovery.Usb.IsOnline = await _connectionHelper.VerifyUsbConnection(CurrentDevice);
                }
            }
        }

        /// <summary>
        /// Displays the error.
        /// </summary>
        /// <param name="title">Display title text</param>
        /// <param name="errorMsg">Display strings</param>
        private void DisplayError(string title, string errorMsg)
        {
            // Same updates as DisplayErrorDialog but run at once on the caller's thread;
            // CheckConnectionAndInit uses it for the offline case.
            ShowErrorCloseButton = true;
            ErrorTitle = title;
            ErrorMessage = errorMsg;
            ShowErrorDialog = true;
            WaitingForData = false;
        }
    }
}
