/*
 * Declares the contract for one helper that a printer set-up flow shares. Its properties hold the
 * flow's state, such as the chosen or discovered device, Wi-Fi details, the connection choice,
 * progress and completion flags, and the services it relies on. Its methods cover navigation,
 * device watching, network checks, driver set-up and account steps. Nearly every property has a
 * setter, so code holding the same instance reads and writes one shared state instead of passing
 * values along. The enums after the interface name launch sources, progress states, connection
 * kinds, spinner kinds and network scan sources, and several members are aliases sharing another
 * member's value.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.OwsCommunication;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Ows;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SetupUtils.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup.Abstractions
{
    public interface IOobeSetupHelper
    {
        #region CommonParameters
        ILogHelper Logger { get; set; }
        /// <summary>
        /// A list of pairs rather than a dictionary, so it keeps insertion order and allows the
        /// same key more than once; finding a key means scanning the list.
        /// </summary>
        List<KeyValuePair<string, string>> SaveTimeStamps { get; set; } 
        /// <summary>
        /// The printer's ink offer status as read back after the set-up asked it to suppress its own prompt.
        /// </summary>
        InstantInkOfferStatusEnum oobeInkSubscriptionStatus { get; set; }
        string CurrentFrameTypeName { get; set; }
        OobeProgressStates CurrentState { get; set; }
        IOwsCommunication OwsLib { get; set; }
        /// <summary>
        /// Synchronous, and it accepts the same IHPFile type that GetFirstPrintFile yields and
        /// GetFirstPrintPreviewImagePath takes.
        /// </summary>
        OobeExtCommandEventArgs GetFirstPrintArgs(IHPFile file);
        string NetworkPrinterDisplayName { get; set; }
        string ConnectedSsid { get; set; }
        WifiEncryptionType MappedEncryptionType { get; set; }
        string UserEnteredSsid { get; set; }
        string PrinterIpAddress { get; set; }
        SmartAppDeviceDataContract PrinterInfo { get; set; }
        /// <summary>
        /// Get-only, like Diagnostics, IsDeviceInstalled, IsPsdrInstalling, CumulativeStateString,
        /// IsPhone and EventsInSessionCreation, so callers cannot assign any of these seven through
        /// the interface.
        /// </summary>
        DeviceSsidChecker.AwcVersion AwcType { get; }
        IWifiNetworkInfo ConnectedWifiNetworkInfo { get; set; }
        string ConnectedWifiNetworkSecurityKey { get; set; }
        List<SmartAppDeviceDataContract> WifiNetworksList { get; set; }
        bool ExitOobeSetup { get; set; }
        bool ManualInstallThenExit { get; set; }       
        bool CanCreateOwsSession { get; set; }
        string MatchModel { get; set; }
        string LaunchContext { get; set; }
        bool OdNativeStageLaunched { get; set; }
        IConnectionHelper ConnectionHelper { get; set; }
        IWifiAdapter WifiAdapter { get; set; }
        ISetupUtils SetupUtils { get; set; }
        IHPDiagnostics Diagnostics { get; }        
        IShellTitleBar ShellTitleBar { get; set; }
        IAppStorage AppStorage { get; set; }
        List<VsaCodeInfo> VsaCodes { get; set; }
        SmartAppDeviceDataContract PreviousDevice { get; set; }
        SmartAppDeviceDataContract UsbSaveDevice { get; set; }
        bool PrinterSupports5GhzNetwork { get; set; }
        bool PrinterHasEthernetPort { get; set; }
        bool PrinterSupportsWifi { get; set; }
        SmartAppDeviceDataContract CurrentDevice { get; set; }
        int BeaconingSearchDone { get; set; }
        SmartAppDeviceDataContract DiscoveredPrinterInfo { get; set; }
        List<SmartAppDeviceDataContract> DiscoveredPrinters { get; set; }
        ConnectionType ConnectionTypeSelected { get; set; }
        IDeviceWatcher DeviceWatcher { get; set; }
        int AssociationTimeout { get; set; }
        IDeviceManager DeviceManager { get; set; }
        IDeveloperSettings DeveloperSettings { get; set; }
        INavigationService NavigationService { get; set; }
        bool IsDeviceInstalled { get; }
        bool IsPsdrInstalling { get; }
        HPPsdrResult DriverResult { get; set; }
        bool IsDeviceSaved { get; set; }
        bool IsOwsDone { get; set; }
        int NoOnlineMsgDisplayedCount { get; set; }
        PrinterConnectionType PrinterConnection { get; set; }
        /// <summary>
        /// There is no setter, but a StringBuilder is mutable, so every holder of the helper
        /// appends to and reads the same builder, and calling Clear on it empties the text for all
        /// of them; EventsInSessionCreation works the same way for its list.
        /// </summary>
        StringBuilder CumulativeStateString { get; }
        bool IsPhone { get; }
        bool IsAppSmb { get; set; }
        bool OdFlow { get; set; }
        bool IsPostOobe { get; set; }
        bool IsEthernetOnly { get; set; }
        bool JustChangedToWifiNetwork { get; set; }
        bool WifiDirectDisabled { get; set; }
        bool UserSelectedWifi { get; set; }
        bool OwsCompleted { get; set; }
        bool OwsSkipped { get; set; }
        int NumberOfOobeFlowEntries { get; set; }
        bool IsDevicePicked { get; set; }
        bool IsUSBDevicePicked { get; set; }
        bool IsUserEnteredWifiSsid { get; set; }
        IExtensionCommand ShareTargetCmd { get; set; }
        IExtensionCommand PrintCmd { get; set; }
        IExtensionCommand PrintPhotoDocCmd { get; set; }
        PasswordStatusEnum PrinterEWSPassword { get; set; }
        List<string> SupportedCountries { get; set; }
        List<string> SupportedLanguages { get; set; }
        IHPFileSystem HpFileSystem { get; set; }
        string FirstPrintUrl { get; set; }
        bool IsCdmPrinter { get; set; }
        bool IsCdmOnlyPrinter { get; set; }
        bool IsCdmCloudServicePrinter { get; set; }
        OwsSetupOnboardingType userOnboardingType { get; set; }
        string AlpacaGuid { get; set; }
        BizModelEnum PrinterBizModel { get; set; }
        int PrinterBizModelOffer { get; set; }
        bool IsUsbToEthernet { get; set; }
        bool IsUsbToWifi { get; set; }
        /// <summary>
        /// Keys are unique: Add with an existing key throws, the indexer setter overwrites, and
        /// reading a key that was never stored through the indexer throws KeyNotFoundException, so
        /// TryGetValue is the way to test for an entry.
        /// </summary>
        Dictionary<string, bool> PostOwsActivities { get; set; }
        bool SkipInvitePrint { get; set; }
        bool IsUserOnboardingComplete { get; set; }
        bool NeedToSwitchBackToUSB { get; set; }
        bool PostAfuSkipUserSession { get; set; }
        List<SmartAppDeviceDataContract> ResetBeaconPrinters { get; set; }
        /// <summary>
        /// Keyed by device objects, so a lookup with a different instance describing the same
        /// printer finds the entry only if SmartAppDeviceDataContract overrides Equals and
        /// GetHashCode; otherwise only the exact instance used as the key matches.
        /// </summary>
        Dictionary<SmartAppDeviceDataContract, string> ResetBeaconHelpStrings { get; set; }
        /// <summary>
        /// A struct, so before anything assigns it, it holds a null key and a null value rather
        /// than being null itself.
        /// </summary>
        KeyValuePair<SmartAppDeviceDataContract, string> SelectedResetBeaconHelpString { get; set; }
        bool Display5GHzError { get; set; }
        NetworkRefreshType WifiScanType { get; set; }
        bool PcHasWifiAdapter { get; set; }
        string AppSessionIdFromOD { get; set; }
        bool UserCancelledNtvService { get; set; }
        /// <summary>
        /// Values are stored as object, so readers have to cast or type-test each one, and missing
        /// keys behave as they do for PostOwsActivities.
        /// </summary>
        Dictionary<string, object> SaveResult { get; set; }
        List<OwsEvent> EventsInSessionCreation { get; }
        string CumulativeConnection { get; set; }
        #endregion CommonParameters
        /// <summary>
        /// GoToPage and GoBack return void while GoHome returns a Task, so GoHome is the only one
        /// of the three a caller can await.
        /// </summary>
        void GoToPage(PageId page, OobeExtCommandEventArgs args);
        void GoBack(OobeExtCommandEventArgs args);
        Task GoHome(OobeExtCommandEventArgs args);    
        /// <summary>
        /// Start and stop come as a pair with no arguments, so the watcher they act on is held
        /// inside the helper rather than passed in.
        /// </summary>
        void StartDeviceWatcher();
        void StopDeviceWatcher();
        Task CheckAssociatednessSaveDevice();
        Task SaveRecentSelectedItem();
        /// <summary>
        /// Gives back two booleans: the awaited result and a second one handed to setMismatch,
        /// which lets the caller store that value in its own state.
        /// </summary>
        Task<bool> CheckDiscoveredPrinterIsOnSameWifi(SmartAppDeviceDataContract device, Action<bool> setMismatch);
        Task<bool> CheckIfPrinterIsOnEthernet(SmartAppDeviceDataContract device);
        /// <summary>
        /// Inside an implementing method, the parameter named CurrentDevice hides the CurrentDevice
        /// property, so that name refers to the argument, not the stored device.
        /// </summary>
        Task<string> CreateDisplayNameWithHostname(SmartAppDeviceDataContract CurrentDevice, string displayName);
        /// <summary>
        /// OnCancelEvent and OnExitOobeEvent are public and have the (object, EventArgs) handler
        /// shape, while the events themselves are typed EventHandler&lt;object&gt;.
        /// </summary>
        event EventHandler<object> CancelEvent;
        void OnCancelEvent(object sender, EventArgs e);
        event EventHandler<object> ExitOobeEvent;
        void OnExitOobeEvent(object sender, EventArgs e);
        event DeviceChangedHandler DeviceChangeMessage;
        void InvokeDeviceAdded(SmartAppDeviceDataContract ddc);
        void InvokeDeviceRemoved(SmartAppDeviceDataContract ddc);
        Task<bool> CanShowFirstPrintScreen();
        /// <summary>
        /// Yields the IHPFile that GetFirstPrintPreviewImagePath and GetFirstPrintArgs both accept.
        /// </summary>
        Task<IHPFile> GetFirstPrintFile();
        Task<string> GetFirstPrintPreviewImagePath(IHPFile pdffile);
        /// <summary>
        /// launchFrom is a string, not an OobeLaunchFrom. If a caller passes an enum name, aliased
        /// members such as Beaconing and DPBeaconingClickedEntry share one value, so ToString on
        /// that value may return either name. bForce is false when omitted.
        /// </summary>
        bool StartingFromDevicePicker(string launchFrom, bool bForce = false);
        bool AssociateCurrentPrinterUsingPSDr();
        Task DoPendingSmartDriverInstall();
        Task<bool> CheckIfCdmPrinter();
        /// <summary>
        /// Unlike CheckIfCdmPrinter, which takes no arguments, this one is given the device and the
        /// device manager explicitly, so it can check a device other than the stored one.
        /// </summary>
        Task<bool> CheckIfCdmOnlyPrinter(SmartAppDeviceDataContract device, IDeviceManager deviceManager);
        Task<bool> IsEntEncryption(WifiEncryptionType encryptionType);
        /// <summary>
        /// Returns bool?, so null is a third outcome besides true and false; comparing with == true
        /// treats null as false, and a caller using ?? has to choose its own default.
        /// </summary>
        Task<bool?> IsHpPlusPrinter();
        Task<bool> CheckPrinterBizModel();
        Task<bool> SetupSmartDriver();
        /// <summary>
        /// Gives its result two ways: the awaited list of networks, and a NetworkRefreshType handed
        /// to the typeFound callback.
        /// </summary>
        Task<List<IWifiNetworkInfo>> RefreshNetworks(Action<NetworkRefreshType> typeFound);
        bool Check5GhzError();
        Task<bool> CheckIfOnWifiNetwork();
        Task RemovePrinterFromCarousel();
        /// <summary>
        /// Both callbacks default to null, so a caller may leave either out, and an implementation
        /// has to check for null before invoking one.
        /// </summary>
        Task<bool> CheckSmbOwsOptions(OobeExtCommandEventArgs args, Action<bool> setShowSmbPrinterModal = null,
            Action<string> printerConsentUrl = null);
        /// <summary>
        /// Statuses reach the caller through setStatus, separately from the final bool, so they can
        /// arrive before the task completes.
        /// </summary>
        Task<bool> RunIccAsync(Action<NetworkDiagnosticsStatus> setStatus);
        Task<bool> SetupSignalingService();
        Task<bool> RevokeClientCoordination();
        Task<bool> SkipPairing();
        /// <summary>
        /// Synchronous, and it returns a PageId, the type GoToPage takes, so its result can be
        /// passed straight on; subContext is PageSubId.None when left out.
        /// </summary>
        PageId NextSeahawkPage(PageId currPage, PageSubId subContext = PageSubId.None);
        Task<bool> SetDateTimeOnDevice();
        Task<bool> IsPrinterConnectionAvailable();
        Task SetFlagsForSkipUsbToNetwork();
        Task<bool> SetClientSoftwareActive();
    }

    #region PUBLIC_ENUMERATIONS

    /// <summary>
    /// Members are numbered from 0 in declaration order, so Oobe123EntryPoint is 0,
    /// DPDeviceClickedEntry 6, DPBeaconingClickedEntry 7 and UserOnboardingLaunch 14; the aliases
    /// at the end add no new values.
    /// </summary>
    public enum OobeLaunchFrom
    {
        Oobe123EntryPoint,
        FirstLaunch,
        NewlyInstalled,
        FirstOrFindPrinter,
        PaaSCard,
        DPEntryPoint,
        DPDeviceClickedEntry,
        DPBeaconingClickedEntry,
        SplitViewMenu,
        USBToWifiBanner,
        UsbToWifi,
        UsbToWifiE2EFail,
        PrinterSettings,
        PrintAnywhereLegacy,
        UserOnboardingLaunch,
        UserOnboardingTile,
        UserOnboardingPerson,
        UserOnboardingToast,
        UserOnboardingProtocol,
        UserOnboardingLogout,
        PoobeCec,
        PoobeDsp,
        PoobeEnC,
        DeeplinkFinishSetup,
        DeeplinkSignin,
        DeeplinkSignup,
        DeeplinkFax,
        DeeplinkShortcuts,
        ExpiredBeaconFlow,
        NoWifiBluetoothFlow,
        NoNetworkFlow,
        BackFromNoPrinterFlow,
        BackFromChooseConnectionPage,
        BackFromSetupChoicePage,
        BackFromUsbHelpPage,
        BackFromNetworkHelpPage,
        BackFromWifiHelpPage,
        Deeplink,
        SptReconnect,
        AdvancedSettings,
        AdvancedSettingsPCconnectivity,
        BeaconingLedConnection,
        DevicePickerConnectAnywhereOffline,
        DevicePickerMainPage,
        DevicePickerSettings,
        Easystart,
        FaxFromAnywhere,
        FunctionTile,
        InternetlessOnboarding,
        LegacyOwsLaunch,
        LegacyOwsWelcome,
        MainPage,
        ManuallyAdd,
        OobeLaunchFromPickerNoWifiBluetooth,
        Print,
        Schoolwork,
        SmartApp,
        StartFromTile,
        UseThisPrinter,
        UserOnBoardingConsents,
        WalletPrint,
        WebLinkDeviceCard,
        /// <summary>
        /// Beaconing and BeaconingOobe both equal 7, PrinterPicker and Remote both equal 6, and
        /// UserOnboardingFlow equals 14. A switch cannot list two names of one value as separate
        /// cases, and Enum.ToString on such a value may return any of its names.
        /// </summary>
        Beaconing = DPBeaconingClickedEntry,
        BeaconingOobe = DPBeaconingClickedEntry,
        PrinterPicker = DPDeviceClickedEntry,
        Remote = DPDeviceClickedEntry,
        UserOnboardingFlow = UserOnboardingLaunch
    }

    /// <summary>
    /// Every member is numbered implicitly from 0, so inserting one shifts all later values, and
    /// any number stored or logged earlier would then read as a different state.
    /// </summary>
    public enum OobeProgressStates
    {
        // OOBE Start / Cancel states
        Start,
        Cancel,
        CancelNoDevice,
        CancelNoDriver,
        CancelAssoc,
        Init1,
        Init2,

        // Network Discovery States
        NoNetwFound,
        OnlyEthernetFound,
        WfdBeac,
        WfdDirect,
        BleBeac,
        BleDirect,
        NoWfd,
        NoBle,
        NoPrn,
        BeacSingle,
        BeacMultiple,
        BeacPrnNotListed,
        BeacFromPicker,
        DiscFromPicker,
        SetupNewlyInst,
        DiscSingle,
        DiscMultiple,
        DiscPrnNotListed,
        DiscNoOnline,
        TurnOnPrn,

        // Connection Type
        ChooseConn,
        ConnDet,
        ConnDetWifiYes,
        ConnDetWifiNo,
        ConnDetEthernet,
        ConnDetUsb,

        // Connection Type Selection
        PrnChosen,
        SelWifiPassword,
        NetwPassword,
        DiscPrnChosen,

        // Flex Flow
        ForceWifi,
        ForceEth,
        FlexUsb,
        FlexWifi,
        FlexEth,
        ResetBeac,

        // AWC
        AwcConn,
        AwcConnBle,
        AwcFailWrongCred,
        AwcFailNetwNotFnd,
        AwcFailNetwType5,
        AwcFail,
        BleFail,
        AwcCmplt,
        AwcCmpltNoInternet,
        AwcCmpltNoConnection,
        AwcCmpltNoOptIn,

        // OWS
        StartOws,
        OwsFail,
        OwsFailNoInternet,
        OwsFailMinLEDM,
        OwsFailSession,
        OwsFailUsb,
        OwsCancel,
        OwsCmplt,
        OwsCmpltUsb,
        OwsCmplt2n,

        // Checking Assoc
        CheckAssoc1,
        CheckAssoc2,

        // Security
        SecAwcPushBtnTryAgain,
        SecAwcPushBtnBlockedErr,
        SecAwcPushBtnCanceled,
        SecAwcCheckValidCert,
        SecAwcPin,
        SecAwcPwd,
        SecAwcPinCancel,
        SecAwcPwdCancel,
        SecAwcCancel,
        SecAwcError,
        SecAwcGeneralError,
        SecAwcDecryptError,
        SecAwcParserError,
        SecAwcNetNotFoundError,
        SecAwcServDisabledError,
        SecAwcUnsupNetError,
        SecAwcTimeoutError,
        SecAwcUserCancel,
        SecAwcInvCred,
        SecAwcNoIpAddressOrUuidError,
        SecBlePushBtnTryAgain,
        SecBlePushBtnCanceled,
        SecBleCheckValidCert,
        SecBleCancel,
        SecBlePin,
        SecBlePwd,
        SecBlePinCancel,
        SecBlePwdCancel,
        SecBleError,
        SecBleGeneralError,
        SecBleDecryptError,
        SecBleParserError,
        SecBleNetNotFoundError,
        SecBleServDisabledError,
        SecBleUnsupNetError,
        SecBleTimeoutError,
        SecBleUserCancel,
        SecBleInvCred,
        SecBleNoIpAddressOrUuidError,

        // Troubleshooting
        TroubleSh1,
        TroubleSh2,
        TroubleSh1Again,

        // Saving Printer/Driver
        ManualInstall,
        StartingPsdr,
        WaitingForPsdr,
        WaitForPsdrSuccess,
        WaitForPsdrFailed,
        DevAdded,
        DevInstalled,
        DevUnsupported,

        // Post OOBE Terminal states (all exit now)
        CancelButManInstFail,
        CancelButManInstSuccess,
        CancelButPsdrSuccess,
        CancelButPsdrFail,
        Congrats,
        WowPrint,
        Invite,
        NoWowPrint,
        NoInvite,
        Home,
        User,

        // Post OOBE Activities
        PostAfuOws,
        OwsUserCmplt,
        OwsUserFailMinLEDM,
        OwsUserFailSession,
        SkipRemUsb, // skip remove usb user clicked menu item
        Usb2Netw,   // connected usb user selected wifi menu item
        Netw2Usb,   // connected wifi user selected usb menu item
        RemSmb,     // removing SMB printer after multiuser flow

        // Setup Choice
        SetupChoice,
        OnNetwChoice,
        UsbChoice,
        NewPrnChoice,

        // Streamline Onboarding (OnbDir_RACR1398)
        StartOnbDir,
        EndOnbDir,
        
        // Entrepreneur (PrIntent_RACR1297)
        EntAuthConnected,
        EntAuthSelected,

        // Reset Beacon
        BleReset,
        BleResetFail,
        BleResetCmplt,

        SptReconnectCmplt,

        // Wi-Fi configuration errors (AddCumulativeError), Sb for the Bluetooth LE set-up
        DLProps,
        DLService,
        MultipleNets,
        NetConfig,
        NetConn,
        NetScan,
        NoMatchNets,
        SaveNetConfigNotFound,
        ProfileMissingKeywords,
        ProfileParamsMissing,
        WorkflowNeedsReset,
        SbDLProps,
        SbDLServices,
        SbMultipleNetsMatched,
        SbNetConfig,
        SbNetConn,
        SbNetScan,
        SbNoMatchNets,
        SbSaveNetConfigNotFound,
        SbProfileMissingKeywords,
        SbProfileParamsMissing,
        SbWorkflowNeedsReset,
        Restarting,
        /// <summary>
        /// Shares AwcFailWrongCred's value, so a comparison of CurrentState against either name
        /// also matches the other.
        /// </summary>
        UseWifiSsidAndSecurityKey = AwcFailWrongCred
    }

    public enum PrinterConnectionType
    {
        Unknown,
        Usb,
        Ethernet,
        AlreadyConnectedUsb,
        AlreadyConnectedWifi,
        AlreadyConnectedEthernet,
        BeaconingAwc,
        BeaconingAwcError,
        FrontPanelWirelessSetupWizard,
        NoFrontPanelUsb,
        NotWinUsb,
        UsbSetupOfWireless,
        UsbToWifi,
        UsbSetupOfWirelessError,
        UsbToWifiError,
        /// <summary>
        /// Equals BeaconingAwc, value 6 counting from Unknown at 0, so the two names are
        /// interchangeable in comparisons.
        /// </summary>
        HP_2or3MacroNoAlerts = BeaconingAwc
    }
    
    public enum SpinnerType
    {
        userOnboarding,
        deviceOnboarding,
        /// <summary>
        /// Wait equals userOnboarding (0) and Long equals deviceOnboarding (1), so the type has
        /// only two distinct values.
        /// </summary>
        Wait = userOnboarding,
        Long = deviceOnboarding
    }

    /// <summary>
    /// Unknown is 0, the value default(NetworkRefreshType) yields.
    /// </summary>
    public enum NetworkRefreshType
    {
        Unknown,
        WifiPC,
        WifiAdapterScan,
        BleWifiScan,
        PrinterWifiScan
    }

    #endregion // PUBLIC_ENUMERATIONS
}
