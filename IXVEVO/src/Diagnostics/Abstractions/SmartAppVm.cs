/*
 * Declares contracts only: interfaces, enums, delegates and string constants, with no executable
 * bodies. IHPDiagnostics groups mostly task-returning operations that take print queue names, test
 * identifiers, driver package data and device contracts. The CommonUi types link up in a chain. An
 * IApplicationCapabilities lists IExtensionCapabilities, and each of those holds and creates
 * IExtensionCommand objects. An IFunctionalGroupVm holds IDeviceFunctionVm tiles, each carrying
 * one such command. PageId is the shared key that tiles, commands, view models, back handlers and
 * INavigationService all use, and IShellTitleBar extends that navigation contract with title bar,
 * sign-in and attention members.
 */
namespace IXVEVO.Diagnostics.Abstractions
{
    /// <summary>
    /// Most members return tasks, so their results and exceptions appear only when the task is
    /// awaited. The synchronous members return directly: GetSmartDriverInstallFlag,
    /// SetSmartDriverInstallFlag, CanRunDiagnostics, IsPrinterAssociatedWithPrintQueue,
    /// SetCloudSelfHealResult, LaunchDJRip, SetSmartPrintingRequired and the IsPsdrInstalling
    /// property.
    /// </summary>
    public interface IHPDiagnostics
    {
        /// <summary>
        /// Calling Init() with no argument passes force as false. The returned bool is the only
        /// outcome this signature reports.
        /// </summary>
        System.Threading.Tasks.Task<bool> Init(bool force = false);

        bool GetSmartDriverInstallFlag();

        /// <summary>
        /// A bare SetSmartDriverInstallFlag() passes bSet as false, so a caller that means true
        /// must pass it explicitly.
        /// </summary>
        void SetSmartDriverInstallFlag(bool bSet = false);

        bool CanRunDiagnostics();

        /// <summary>
        /// RunAllTests is the only test runner in this interface that takes a CancellationToken.
        /// Passing CancellationToken.None (the default token value) means the call can never be
        /// cancelled from the caller's side. Progress receives int values, and the result is a list
        /// of DiagnoseResponse, not a single response.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<IXVEVO.Diagnostics.Abstractions.DiagnoseResponse>> RunAllTests(string printQueueName, System.Action<int> Progress, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Takes neither a progress callback nor a token, so through this contract a caller cannot
        /// observe its progress or stop it early.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<IXVEVO.Diagnostics.Abstractions.DiagnoseResponse>> RunJustInstalledTests(string printQueueName);

        /// <summary>
        /// Runs against one TestIdentifer value and, unlike RunAllTests, has no token parameter.
        /// Casting an int outside 0 to 7 to TestIdentifer still compiles but names no member.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.DiagnoseResponse> RunSingleTest(string printQueueName, IXVEVO.Diagnostics.Abstractions.TestIdentifer id, System.Action<int> Progress);

        /// <summary>
        /// ipAddress and uuid are plain strings, so the compiler checks no format for them.
        /// launchFrom may be omitted.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> InstallDriver(string ipAddress, string uuid, string launchFrom = "");

        /// <summary>
        /// Takes a whole DeviceDataContract instead of the address and uuid strings that
        /// InstallDriver takes. Both return InstallPrinterResponse, so a caller can handle the
        /// outcome of either path with the same code.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> AutoInstallDriver(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract currentDevice, string launchFrom = "");

        /// <summary>
        /// Returns a DeviceDataContract rather than a bool, so the caller gets a device object back
        /// from the check, not only a yes or no.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract> CheckIfDeviceIsAssociated(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract currentDevice);

        /// <summary>
        /// Any holder of the interface can write this property, so it is state shared by every
        /// caller. An interface property brings no locking of its own.
        /// </summary>
        bool IsPsdrInstalling { get; set; }

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.WifiPassphraseResponse> GetWirelessPassPhrase();

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.GetNwCategoryResponse> GetNetworkCategory();

        /// <summary>
        /// Handlers attach with += and detach with -= using the same delegate. The payload type is
        /// HPPsdrResult, the same type StartPSDrNTService returns.
        /// </summary>
        event System.EventHandler<IXVEVO.Diagnostics.Abstractions.HPPsdrResult> PsdrDriverInstalled;

        System.Threading.Tasks.Task<bool> IsRoamQueueInstalled();

        /// <summary>
        /// SetDefaultPrintQueue and DeletePrintQueue take the same kind of queue-name string as the
        /// test runners and report only a bool.
        /// </summary>
        System.Threading.Tasks.Task<bool> SetDefaultPrintQueue(string printQueueName);

        System.Threading.Tasks.Task<bool> DeletePrintQueue(string printQueueName);

        /// <summary>
        /// RegisterMonitorService and UnregisterMonitorService take no arguments and both return
        /// HPPsdrResponse, so callers can inspect their outcomes the same way.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.HPPsdrResponse> RegisterMonitorService();

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.HPPsdrResponse> UnregisterMonitorService();

        /// <summary>
        /// This overload competes with the package-info InstallSmartDriver below. A call with a
        /// bool argument binds here. InstallSmartDriver() with no arguments can only bind to the
        /// other overload, because installDirectly here has no default.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> InstallSmartDriver(bool installDirectly);

        /// <summary>
        /// The function name, its parameters and its result all travel as strings, so the compiler
        /// sees none of their structure.
        /// </summary>
        System.Threading.Tasks.Task<string> ExecuteQPBFunction(string functionName, string parameters);

        /// <summary>
        /// token defaults to default(CancellationToken), which equals CancellationToken.None and is
        /// never cancelled. Pass a real token to be able to stop the call. launchfrom may be
        /// omitted.
        /// </summary>
        System.Threading.Tasks.Task<bool> InstallRoamDriverAndMonitoringService(bool installDirectly, string launchfrom = "", System.Threading.CancellationToken token = default(System.Threading.CancellationToken));

        System.Threading.Tasks.Task<bool> IsPsdrServiceRunning();

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.RoamSmartDriverPackageInfo> DownloadSmartDriverPackageInfo();

        /// <summary>
        /// checkRoamQueueExistsBeforeDownload defaults to true, so DownloadSmartDriver() runs with
        /// that option enabled unless false is passed.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.DownloadSmartDriverResponse> DownloadSmartDriver(bool checkRoamQueueExistsBeforeDownload = true);

        /// <summary>
        /// The default is default(RoamSmartDriverPackageInfo): null if that type is a class, a
        /// zero-filled value if it is a struct. Implementations therefore receive that value
        /// whenever the argument is omitted, including from a bare InstallSmartDriver().
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> InstallSmartDriver(IXVEVO.Diagnostics.Abstractions.RoamSmartDriverPackageInfo driverPackageInfo = default(IXVEVO.Diagnostics.Abstractions.RoamSmartDriverPackageInfo));

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> UpgradeSmartDriver();

        System.Threading.Tasks.Task<bool> DeleteRoamQueue();

        /// <summary>
        /// Takes no arguments and returns the same InstallPrinterResponse as InstallSmartDriver,
        /// UpgradeSmartDriver and InstallDriver.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> InstallDownloadedSmartDriver();

        System.Threading.Tasks.Task<bool> SetUserType(IXVEVO.Diagnostics.Abstractions.HPUserType userType);

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.HPPsdrResult> StartPSDrNTService();

        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetInstalledPrintQueues();

        /// <summary>
        /// GetInstalledPrintQueues returns bare name strings. This method returns
        /// PSDrSystemPrintQueue objects instead, and its bool parameter has no default, so every
        /// caller must supply it.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.List<IXVEVO.Diagnostics.Abstractions.PSDrSystemPrintQueue>> GetInstalledSystemPrintQueues(bool includeStandaradOSPrintQueues);

        /// <summary>
        /// The payload is a single string, so whatever structure it carries is invisible to the
        /// compiler.
        /// </summary>
        System.Threading.Tasks.Task<bool> PerformCloudTriggeredSelfHealing(string payload);

        /// <summary>
        /// IsPrinterAssociatedWithPrintQueue is synchronous and answers from a printer name alone.
        /// </summary>
        bool IsPrinterAssociatedWithPrintQueue(string printerName);

        void SetCloudSelfHealResult(string result);

        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> UnInstallDjRipService();

        /// <summary>
        /// This overload has no token, so a call made through it cannot be cancelled by the caller.
        /// progressCallback receives HPPsdrProgressResponse objects, not the int values the test
        /// runners report.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> InstallDjRipService(System.Action<IXVEVO.Diagnostics.Abstractions.HPPsdrProgressResponse> progressCallback);

        /// <summary>
        /// Same as the overload above except that it takes a CancellationToken. Passing
        /// CancellationToken.None makes it behave like the token-less form.
        /// </summary>
        System.Threading.Tasks.Task<IXVEVO.Diagnostics.Abstractions.InstallPrinterResponse> InstallDjRipService(System.Action<IXVEVO.Diagnostics.Abstractions.HPPsdrProgressResponse> progressCallback, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<bool> IsSmartClickInstalled();

        /// <summary>
        /// Synchronous and returns an int, unlike the task-returning members around it.
        /// </summary>
        int LaunchDJRip();

        /// <summary>
        /// A bare SetSmartPrintingRequired() passes installRequired as false, and the call returns
        /// a bool.
        /// </summary>
        bool SetSmartPrintingRequired(bool installRequired = false);
    }

    /// <summary>
    /// Values run from 0 to 7 with no gaps, so default(TestIdentifer) is PrintSpooler. A
    /// zero-initialised field therefore names a real test, not an absent one.
    /// </summary>
    public enum TestIdentifer
    {
        PrintSpooler = 0,
        DeviceManager = 1,
        PrintQueueErrors = 2,
        PortMismatch = 3,
        PrinterOffline = 4,
        PrintJobStuckInQueue = 5,
        DriverCheck = 6,
        PrinterSsidChange = 7,
    }

    /// <summary>
    /// Unknown is 3, not 0, so default(WifiNetworkCategory) and any unset field read as Public
    /// rather than Unknown.
    /// </summary>
    public enum WifiNetworkCategory
    {
        Public = 0,
        Private = 1,
        Domain = 2,
        Unknown = 3,
    }
}
namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Values 0 through 37 are contiguous. Each of the eight Animation members (30 to 37) sits
    /// exactly eight above the static member with the same suffix: EssentialLifestyle is 22 and
    /// AnimationEssentialLifestyle is 30, TwoLineWithOK is 29 and AnimationTwoLineWithOK is 37.
    /// </summary>
    public enum Asset
    {
        SupplyMissing = 0,
        SupplyReplace = 1,
        SuppliesUnknown = 2,
        ShoppingCart = 3,
        ShoppingCartWhite = 4,
        InstantInk = 5,
        Browser = 6,
        Supplies = 7,
        SuppliesWhite = 8,
        ProcessingIcon = 9,
        GreenCheckIcon = 10,
        NotificationError = 11,
        NotificationWarning = 12,
        NotificationInfo = 13,
        NotificationOffer = 14,
        FrontPanel = 15,
        NoFrontPanel = 16,
        Laser = 17,
        Recoverable = 18,
        NonRecoverable = 19,
        Sticker = 20,
        Lock = 21,
        EssentialLifestyle = 22,
        LowEndLaserDocument = 23,
        LowEndLaserDownArrow = 24,
        ProductiveLanguage = 25,
        SuperLowEndLaser = 26,
        SuperLowEndLaser2 = 27,
        SuperLowEndLaserMfp = 28,
        TwoLineWithOK = 29,
        AnimationEssentialLifestyle = 30,
        AnimationLowEndLaserDocument = 31,
        AnimationLowEndLaserDownArrow = 32,
        AnimationProductiveLanguage = 33,
        AnimationSuperLowEndLaser = 34,
        AnimationSuperLowEndLaser2 = 35,
        AnimationSuperLowEndLaserMfp = 36,
        AnimationTwoLineWithOK = 37,
    }

    /// <summary>
    /// Each value is a distinct power of two from 1 to 32, so values combine with | without
    /// overlap. For example, Print | Supply is 17, and (17 &amp; 16) != 0 detects Supply. No member
    /// is 0, so default(AttentionTarget) names nothing. The type lacks FlagsAttribute, so ToString
    /// on 17 yields "17" rather than member names.
    /// </summary>
    public enum AttentionTarget
    {
        Print = 1,
        SmartTasks = 2,
        SoftFax = 4,
        Account = 8,
        Supply = 16,
        TextFiles = 32,
    }

    /// <summary>
    /// Has the same parameter list as System.EventHandler but is a distinct delegate type. An
    /// EventHandler instance cannot be assigned to it without wrapping.
    /// </summary>
    public delegate void ExecuteCallback(object sender, System.EventArgs e);

    public delegate void ExtensionCommandChangedEventHandler(object sender, IXVEVO.ExtensionViewModels.CommonUi.ExtensionCommandChangedEventArgs e);

    /// <summary>
    /// Undefined is 0, so it is the value any unset field of this type holds.
    /// </summary>
    public enum ExtensionCommandEventKind
    {
        Undefined = 0,
        IsActiveStateChanged = 1,
        ActiveCommandRequest = 2,
    }

    /// <summary>
    /// Both methods return a Stream. One selects by a device StatusType, the other by an Asset
    /// value.
    /// </summary>
    public interface ICommonUiHelper
    {
        System.IO.Stream GetSupplyWarningAsset(IXVEVO.Jarvis.DeviceSvcs.Definitions.StatusType state);

        System.IO.Stream GetGraphicAsset(IXVEVO.ExtensionViewModels.CommonUi.Asset asset);
    }

    /// <summary>
    /// Colours, opacity, foreground and the tile glyph travel as strings, so the compiler checks
    /// none of their values. Command, AttentionFlag, TileImage, Enabled, Foreground and IsLocked
    /// have setters; every other member is read-only through this interface.
    /// </summary>
    public interface IDeviceFunctionVm
    {
        System.Uri Icon { get; }

        string Title { get; }

        IXVEVO.ExtensionViewModels.CommonUi.IExtensionCommand Command { get; set; }

        IXVEVO.ExtensionViewModels.CommonUi.AppItem AppItem { get; }

        IXVEVO.ExtensionViewModels.CommonUi.PageId PageId { get; }

        string SortId { get; }

        string TileGlyph { get; }

        bool IsAssociated { get; }

        int TileWidth { get; }

        int TileHeight { get; }

        string TileOpacity { get; }

        bool AttentionFlag { get; set; }

        bool EnableSeparator { get; }

        string TileColor { get; }

        bool TileImage { get; set; }

        string TextColor { get; }

        int ImageWidth { get; }

        int ImageHeight { get; }

        bool Enabled { get; set; }

        string Foreground { get; set; }

        bool GreyTitleIfOfflineDevice { get; }

        bool IsLocked { get; set; }

        /// <summary>
        /// Receives a peer of the same interface type and a device, so one tile can be refreshed
        /// from another without either concrete class being known.
        /// </summary>
        void UpdateFrom(IXVEVO.ExtensionViewModels.CommonUi.IDeviceFunctionVm other, IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract device);

        /// <summary>
        /// Sets the image flag, icon, text and both colours in one call. This matters because Icon,
        /// TileColor and TextColor have no setters in this interface.
        /// </summary>
        void UpdateTile(bool isImage, System.Uri icon, string tileText, string tileColor, string tileTextColor);
    }

    /// <summary>
    /// In C#, an event can be raised only inside its declaring type. The two Invoke methods are
    /// therefore how code holding only this interface fires ExecuteCallbackEvent and
    /// ExtensionCommandChangedEvent.
    /// </summary>
    public interface IExtensionCommand
    {
        string KeyName { get; }

        string AnalyticsLabel { get; set; }

        string DescriptionResId { get; }

        string DisplayNameResId { get; }

        bool IsActive { get; set; }

        System.Uri ImageResourceUri { get; }

        IXVEVO.ExtensionViewModels.CommonUi.PageId CommandPageType { get; }

        string SecondaryWindowTitle { get; }

        /// <summary>
        /// The property is get-only, but IDictionary itself allows Add and indexer writes. A holder
        /// can change its contents unless the returned instance is read-only.
        /// </summary>
        System.Collections.Generic.IDictionary<string, string> CommmandPropertiesDictionary { get; }

        event IXVEVO.ExtensionViewModels.CommonUi.ExecuteCallback ExecuteCallbackEvent;

        void InvokeExecuteCallBackEvent(System.EventArgs args);

        event IXVEVO.ExtensionViewModels.CommonUi.ExtensionCommandChangedEventHandler ExtensionCommandChangedEvent;

        void InvokeExtensionCommandChangedEvent(IXVEVO.ExtensionViewModels.CommonUi.ExtensionCommandChangedEventArgs args);
    }

    /// <summary>
    /// Items raises CollectionChanged when entries are added or removed. Assigning a new collection
    /// through the setter replaces the instance, and observers attached to the old collection see
    /// none of the later changes.
    /// </summary>
    public interface IFunctionalGroupVm
    {
        string Title { get; set; }

        string Tooltip { get; set; }

        string Glyph { get; set; }

        System.Collections.ObjectModel.ObservableCollection<IXVEVO.ExtensionViewModels.CommonUi.IDeviceFunctionVm> Items { get; set; }

        string Opacity { get; }

        string Foreground { get; set; }

        string Background { get; set; }

        bool AttentionFlag { get; set; }

        bool EnableSeparator { get; }

        string ResourceId { get; }

        string TooltipId { get; }
    }

    /// <summary>
    /// Page identity here is a PageId value, so an alias compares equal to its target: a current
    /// page of Home is the same value as Main, both 2.
    /// </summary>
    public interface INavigationService
    {
        IXVEVO.ExtensionViewModels.CommonUi.MasterDetailMode CurrentMasterDetailMode { get; set; }

        IXVEVO.ExtensionViewModels.CommonUi.IViewModel GetViewModel(IXVEVO.ExtensionViewModels.CommonUi.PageId pageKey);

        System.Collections.Generic.IEnumerable<IXVEVO.ExtensionViewModels.CommonUi.IViewModel> GetChildViewModels(IXVEVO.ExtensionViewModels.CommonUi.PageId masterPageKey);

        /// <summary>
        /// NavigateTo returns nothing, while DisplaySecondaryWindow below returns Task&lt;bool&gt;,
        /// so only the secondary-window call gives an awaited outcome.
        /// </summary>
        void NavigateTo(IXVEVO.ExtensionViewModels.CommonUi.PageId pageKey, object parameter);

        System.Threading.Tasks.Task<bool> DisplaySecondaryWindow(IXVEVO.ExtensionViewModels.CommonUi.PageId pageID, object parameter);

        void GoHome();

        void GoBack();

        void GoForward();

        void ClearBackStack();

        void ClearBackStackToHome();

        bool CanGoBack { get; }

        bool CanGoForward { get; }

        bool IsHome { get; }

        IXVEVO.ExtensionViewModels.CommonUi.PageId CurrentNavPageId { get; }

        IXVEVO.ExtensionViewModels.CommonUi.PageId LastNavPageId { get; }

        /// <summary>
        /// IList permits Add and Remove, so holders can change the entries unless the returned list
        /// is read-only.
        /// </summary>
        System.Collections.Generic.IList<IXVEVO.ExtensionViewModels.CommonUi.NavigationArgs> BackStackArgs { get; }
    }

    /// <summary>
    /// ResolveFromContainer&lt;T&gt; has no constraint on T, so any type, interfaces included, may
    /// be requested. ViewModels is exposed as a List, whose contents a holder can change.
    /// </summary>
    public interface IResolver
    {
        System.Collections.Generic.List<IXVEVO.ExtensionViewModels.CommonUi.IViewModel> ViewModels { get; }

        IXVEVO.ExtensionViewModels.CommonUi.IShellTitleBar Shell { get; set; }

        T ResolveFromContainer<T>();

        IXVEVO.Jarvis.Http.IHttpProvider CreateHttpProvider();
    }

    /// <summary>
    /// Inherits every INavigationService member, so any IShellTitleBar, IResolver.Shell included,
    /// can be passed where navigation is expected.
    /// </summary>
    public interface IShellTitleBar : IXVEVO.ExtensionViewModels.CommonUi.INavigationService
    {
        /// <summary>
        /// Four SetTitleBarElements overloads compete. With a single string argument, the
        /// string-only form wins, because it needs no defaults filled in while the named-elements
        /// form would. With a string as the second argument, this form wins, because no other
        /// overload accepts a string there.
        /// </summary>
        void SetTitleBarElements(string title, string splitViewKeyName, bool showHpcLogin = false, bool showReferenceLink = false, System.EventHandler ActivityCenterIconHandler = null, bool showPlus = false, bool showCancel = false, bool showTitleCentered = false);

        /// <summary>
        /// SetTitleBarElements("Scan", PageId.Main) binds here and not to the named-elements form.
        /// Converting PageId to PageId is an identity conversion and beats the conversion to
        /// PageId?.
        /// </summary>
        void SetTitleBarElements(string title, IXVEVO.ExtensionViewModels.CommonUi.PageId pageId, bool showHpcLogin = false, bool showReferenceLink = false, System.EventHandler ActivityCenterIconHandler = null, bool showPlus = false, bool showCancel = false, bool showTitleCentered = false, bool showCloudQueueSettings = false);

        /// <summary>
        /// The form that names its elements. backButtonPageId is nullable so that calls which name
        /// nothing keep to the two overloads above; pageId and oobePage name the page shown,
        /// command the tile command that opened it.
        /// </summary>
        void SetTitleBarElements(string pageTitle = null, IXVEVO.ExtensionViewModels.CommonUi.PageId? backButtonPageId = null, bool showBack = false, bool showCancel = false, System.EventHandler cancelListener = null, bool showBackButton = false, bool showHomeButton = false, bool showCancelButton = false, bool showDoneButton = false, bool isPopUp = false, bool onlyTitle = false, System.Action cancelHandler = null, bool showHelpBtn = false, bool showCancelBtn = false, bool showNextBtn = false, bool showFinishBtn = false, bool cancelVisible = false, bool optionsVisible = false, IXVEVO.ExtensionViewModels.CommonUi.PageId oobePage = IXVEVO.ExtensionViewModels.CommonUi.PageId.None, string command = null, IXVEVO.ExtensionViewModels.CommonUi.PageId pageId = IXVEVO.ExtensionViewModels.CommonUi.PageId.None);

        /// <summary>
        /// The page by its split-view key name.
        /// </summary>
        void SetTitleBarElements(string pageId);

        /// <summary>
        /// Only showInstallPage is required. callLogIn defaults to OwsSetupOnboardingType.unknown,
        /// and the two flags default to false.
        /// </summary>
        void SetMainPageFlag(bool showInstallPage, IXVEVO.OwsCommunication.OwsSetupOnboardingType callLogIn = IXVEVO.OwsCommunication.OwsSetupOnboardingType.unknown, bool callLogOut = false, bool showUserRemovedDlg = false);

        void SetIconDropdownList(System.Collections.Generic.List<IXVEVO.ExtensionViewModels.CommonUi.BellIconDropdownListItem> dropdownList);

        /// <summary>
        /// fElements is a uint and enums do not convert implicitly to integer types, so an
        /// AttentionTarget value would need an explicit cast to be passed here.
        /// SetAttentionNeededForTextFiles has the same shape.
        /// </summary>
        void SetAttentionNeeded(uint fElements, bool bState);

        void SetAttentionNeededForTextFiles(uint fElements, bool bState);

        void DisableNavigation(bool disable);

        /// <summary>
        /// A bare HideNavigation() passes hide as true, so the reverse needs HideNavigation(false).
        /// HideSwBackButton defaults the same way.
        /// </summary>
        void HideNavigation(bool hide = true);

        void ShowShellTitleBar(bool show);

        void HideSwBackButton(bool hide = true);

        /// <summary>
        /// ShellBackEventHandler receives the PageId involved, whereas the override handlers added
        /// below receive a BackEventOverrideArgs object.
        /// </summary>
        void AddBackEventhandler(IXVEVO.ExtensionViewModels.CommonUi.ShellBackEventHandler handler);

        void RemoveBackEventhandler(IXVEVO.ExtensionViewModels.CommonUi.ShellBackEventHandler handler);

        void AddBackEventOverride(IXVEVO.ExtensionViewModels.CommonUi.ShellBackEventOverrideHandler handler);

        void RemoveBackEventOverride(IXVEVO.ExtensionViewModels.CommonUi.ShellBackEventOverrideHandler handler);

        System.Threading.Tasks.Task UpdateHpcUserInfo();

        void ShowDevicePickerEntryPoint(bool show);

        /// <summary>
        /// Takes a System.Action, not ShellCancelEventHandler. Both have no parameters and return
        /// void, but they are distinct delegate types and are not interchangeable without wrapping.
        /// </summary>
        void SetCancelEventhandlerAction(System.Action handler);

        /// <summary>
        /// Acts as the title bar's cancel button was clicked.
        /// </summary>
        void OnCancelClick();

        string DeviceModelTitle { get; set; }

        string CancelButtonTitle { get; set; }

        bool ShowInstallPage { get; set; }

        IXVEVO.OwsCommunication.OwsSetupOnboardingType CallLogIn { get; set; }

        bool CallLogOut { get; set; }

        bool ShowUserRemovedDlg { get; set; }

        void SetDeviceVm(object deviceVm);

        void HideForAnimation(bool hide);

        /// <summary>
        /// Takes the same OwsSetupOnboardingType that SetMainPageFlag uses for callLogIn and
        /// returns a bool.
        /// </summary>
        System.Threading.Tasks.Task<bool> SignInUserOnboarding(IXVEVO.OwsCommunication.OwsSetupOnboardingType onboardingType);

        System.Threading.Tasks.Task LogOutHpcUser();

        /// <summary>
        /// Takes a Newtonsoft JObject, so the shape of the data is checked only at run time.
        /// </summary>
        System.Threading.Tasks.Task<bool> StartHpPlusConversionPoobeFlow(Newtonsoft.Json.Linq.JObject data);

        void ShowTenancyUserRemovedDlg();


        long StartTime { get; }

        void SelectGroup(string groupId);

        /// <summary>
        /// The event name, key and value are three separate strings, so one call carries one key
        /// and value pair.
        /// </summary>
        void PublishJarvisEvent(string eventName, string key, string val);

        void SetMnsSourceData(string sourceData);
    }

    /// <summary>
    /// ShowMasterOnly and ShowMasterAndDetail are independent settable bools, so this interface
    /// itself does not stop both from being true at once.
    /// </summary>
    public interface IViewModel
    {
        IXVEVO.ExtensionViewModels.CommonUi.PageId ThisPageId { get; }

        IXVEVO.ExtensionViewModels.CommonUi.PageId MasterPageId { get; }

        IXVEVO.ExtensionViewModels.CommonUi.INavigationService Navigation { get; set; }

        bool HasMasterPage { get; }

        IXVEVO.ExtensionViewModels.CommonUi.IViewModel MasterPageVm { get; }

        System.Collections.ObjectModel.ObservableCollection<IXVEVO.ExtensionViewModels.CommonUi.MasterItemHeader> MasterGroupsList { get; set; }

        IXVEVO.ExtensionViewModels.CommonUi.MasterItemRec SelectedDetail { get; set; }

        bool IsMasterPage { get; }

        bool ShowMasterOnly { get; set; }

        bool ShowMasterAndDetail { get; set; }

        bool NeedsUpdateMasterDetail { get; }

        /// <summary>
        /// optionalObject defaults to null, so InitMasterDetail() passes null. The method returns a
        /// Task that must be awaited to observe completion.
        /// </summary>
        System.Threading.Tasks.Task InitMasterDetail(object optionalObject = null);

        void UpdateMasterSelection(IXVEVO.ExtensionViewModels.CommonUi.PageId pageId);

        bool IsPageTypeWizard { get; set; }
    }

    /// <summary>
    /// MasterAndDetail is 0, so it is the default value of this type.
    /// </summary>
    public enum MasterDetailMode
    {
        MasterAndDetail = 0,
        MasterOrDetail = 1,
    }

    /// <summary>
    /// Many members are aliases that reuse another member's value. Home, MainArea, MainShell,
    /// MacMainPage and ManagePrintersHome all equal Main (2). Discovery, Id_OobeExtension,
    /// OOBEWizard and MacShellPage_OobePage all equal OobeWizard (75). Aliases compare equal and
    /// cannot appear as separate case labels in one switch. Enum.ToString on a shared value returns
    /// only one of its names.
    /// </summary>
    public enum PageId
    {
        None = 0,
        Mock = 1,
        Main = 2,
        NoPrinter = 3,
        Developer = 4,
        PrinterInfoMaster = 5,
        SendFeedback = 6,
        DataTransmissionOptIn = 7,
        PinToStart = 8,
        Welcome = 9,
        ConnectionHelp = 10,
        ConnectionHelpType = 11,
        WifiConnection = 12,
        PrinterConnection = 13,
        MacConnection = 14,
        WifiDirectConnection = 15,
        WfdStatus = 16,
        WfdConnection = 17,
        GpsProgress = 18,
        SmartTasksActivityCenter = 19,
        TextFilesActivityCenter = 20,
        RemotePrintActivityCenter = 21,
        ActionCenter = 22,
        NoAlerts = 23,
        About = 24,
        HelpGroupItems = 25,
        HelpItemDetail = 26,
        AboutApp = 27,
        SelectNewPrinter = 28,
        PrintFromApp = 29,
        ScanFromPrinter = 30,
        ScanHelp = 31,
        HelpContentGroupPage = 32,
        DevicePicker = 33,
        CloudDevicePicker = 34,
        DpNoPrinter = 35,
        DpNoNetwork = 36,
        DpNoWifiBluetooth = 37,
        ForgetPrinter = 38,
        DocExtract = 39,
        ScanStart = 40,
        CameraCapture = 41,
        ImagesView = 42,
        EditImage = 43,
        MultiImageLargeView = 44,
        ScanCaptureChooseSource = 45,
        ScanResults = 46,
        ScanResultsThumbnails = 47,
        IDCardFrontPage = 48,
        IDCardBackPage = 49,
        HpConnected = 50,
        HpcIntro = 51,
        HpcEprint = 52,
        HpcActivating = 53,
        HpcResult = 54,
        EnableWebServices = 55,
        ActivationSummary = 56,
        HpInstantInkIntro = 57,
        HpInstantInkDashboard = 58,
        HpConnectedProgress = 59,
        HpInstantInkStateMachine = 60,
        HpInstantInkPromo = 61,
        HpMnsDashboard = 62,
        HpMnsSupplyDetail = 63,
        HpcSignOut = 64,
        HpInstantInkBanner = 65,
        PrintAnyWhere = 66,
        CADisabledPage = 67,
        CAEnableWebServices = 68,
        General = 69,
        Services = 70,
        Utility = 71,
        Advanced = 72,
        InternalPrint = 73,
        NetworkInformation = 74,
        OobeWizard = 75,
        OobeInvite = 76,
        OobeInitialize = 77,
        OobeDiscoveredPrinterFound = 78,
        OobePrinterFound = 79,
        OobeChooseConnection = 80,
        OobeUnplugUsbCable = 81,
        OobePrinterConnected = 82,
        OobePrinterNetwork = 83,
        OobeUsbSowSelectWifiNetwork = 84,
        OobeSelectDiscoveredPrinter = 85,
        OobeTurnPrinterOn = 86,
        OobeNoNetwork = 87,
        OobeEthernet = 88,
        OobeSelectBeaconingPrinter = 89,
        OobeUsbToWifiRecommend = 90,
        OobeRemoveUsbInstance = 91,
        OobeWaitForPrinter = 92,
        OobeManualInstall = 93,
        OobeConnections = 94,
        OobeStartOws = 95,
        OobeCongrats = 96,
        OobeOwsDone = 97,
        OobeUserOnboarding = 98,
        OobeForceUsbToNetwork = 99,
        OobeFlexUsbToNetwork = 100,
        OobeFlexUsbToEthernet = 101,
        OobeConnectionEthernet = 102,
        OobeConnectionUsb = 103,
        OobeConnectionWifi = 104,
        OobeConnectionTempUsb = 105,
        OobeUsbSoftLanding = 106,
        OobeResetBeacon = 107,
        OobeSelectWifiPassword = 108,
        OobeSetupChoice = 109,
        OobeNetworkSetupHelp = 110,
        OobeUsbSetupHelp = 111,
        OobeWifiSetupHelp = 112,
        OobeWifiEnterpriseAuth = 113,
        OobeCheckOd = 114,
        OobeBootstrap = 115,
        OobeNetworkSummary = 116,
        OobeProxySetup = 117,
        OobeChoiceScreen = 118,
        OobeOfflineAlert = 119,
        OobeSetRegionLanguage = 120,
        OobeAfuOptin = 121,
        OobeUpdateSecurity = 122,
        OobeFirmwareUpdate = 123,
        OobePairing = 124,
        OobeInstallPrinter = 125,
        OobeSmartAppDownload = 126,
        OobeCloseApp = 127,
        OobeLaunchSmartApp = 128,
        SmbChecklist = 129,
        FilePicker = 130,
        FilePickerIpp = 131,
        PrintSettings = 132,
        PrintChooseSource = 133,
        PrintQueueMgmt = 134,
        PrinterHomePageEws = 135,
        PrinterInformation = 136,
        MyPrinter = 137,
        PrinterSettings = 138,
        SystemSettings = 139,
        ScanToEmailSetup = 140,
        ScanToEmailWizard = 141,
        EmailProfilesList = 142,
        ConfigureEmail = 143,
        SmtpSettings = 144,
        EmailProfileSummary = 145,
        ManageEmailProfile = 146,
        EmailProfileDone = 147,
        ConfigureSettings = 148,
        ScanToFolderSetup = 149,
        ScanToFolderWizard = 150,
        NetworkFolderProfilesList = 151,
        ConfigureNetworkFolderProfile = 152,
        NetworkFolderAuthentication = 153,
        NetworkFolderProfileSummary = 154,
        NetworkFolderProfileDone = 155,
        ConfigureScanSettings = 156,
        ManageNetworkFolderProfile = 157,
        FaxSetup = 158,
        FaxWizard = 159,
        FaxSettings = 160,
        FaxSetupWizardSummary = 161,
        InternetOptions = 162,
        VoiceOptions = 163,
        OtherFaxOptions = 164,
        VoiceCallsOptions = 165,
        VoiceAndInternetOptions = 166,
        FaxSetupWizardDone = 167,
        TestReport = 168,
        SerialTypePhoneSystem = 169,
        ConnectionConfiguration = 170,
        DistinctiveRingOptions = 171,
        ProductMaintenance = 172,
        PsDrProgress = 173,
        DiagnoseAndFix = 174,
        RegistrationProgress = 175,
        RegionReset = 176,
        SolutionFinderSolutions = 177,
        Support = 178,
        SupportProgress = 179,
        ShopForSupplies = 180,
        SupplyDetail = 181,
        UfdProgress = 182,
        VirtualAlertsPromo = 183,
        VirtualAlertsPromoList = 184,
        CustomerFeedback = 185,
        SmartTasks = 186,
        SmartTasksEnableDisable = 187,
        FilePickerIppPreview = 188,
        Shortcuts = 189,
        ShortcutsSession = 190,
        ShortcutsSettings = 191,
        SmartClick = 192,
        HelpCenter = 193,
        SoftFax = 194,
        Personalize = 195,
        CollectionInformation = 196,
        PrivacySettings = 197,
        DeleteAccount = 198,
        AccountDashboard = 199,
        AccountNotifications = 200,
        SupplyNotifications = 201,
        NotificationSettings = 202,
        SmartSecurity = 203,
        SecuritySettings = 204,
        POTGAwareness = 205,
        HideMyPrintersDashBoard = 206,
        CloudQueueDashboard = 207,
        CloudQueueSettings = 208,
        PrivatePickup = 209,
        ManagePersonalizedPromotions = 210,
        ManagePrivacySettings = 211,
        PrinterPrivacySettings = 212,
        InstantInkValueProp = 213,
        HpCEC = 214,
        IrisPage = 215,
        CloudInvokedFlow = 216,
        CifChangeComputerNetwork = 217,
        CifComputerConnection = 218,
        CifChangePrinterNetwork = 219,
        CifPrinterConnection = 220,
        SmartClickInstall = 221,
        OobeDriverUnavailable = 222,
        GetSupportPage = 223,
        CloudScans = 224,
        SptDiagnosePage = 225,
        SptReconnectPage = 226,
        AccountsNotification = 227,
        AccountsSignIn = 228,
        /// <summary>
        /// From here on, members either take an earlier member's value or carry an explicit number,
        /// and the explicit numbers skip some values. Nothing is 229, 232, 233, 234 or 236, for
        /// example, so (PageId)229 names no member and Enum.IsDefined returns false for it.
        /// </summary>
        AfuSetting = OobeAfuOptin,
        BackToMainScreen = 230,
        Browser = 231,
        CheckPrinterLights = OobeWaitForPrinter,
        ChoiceScreen = OobeChoiceScreen,
        ChooseConnection = OobeChooseConnection,
        ChooseOption = 235,
        CloseApp = OobeCloseApp,
        ConfirmEmailWebPage = 237,
        ConnectionEthernet = OobeConnectionEthernet,
        ConnectionTempUsb = OobeConnectionTempUsb,
        ConnectionUsb = OobeConnectionUsb,
        ConnectionWifi = OobeConnectionWifi,
        Dashboard = 243,
        DeviceInformationPage = 244,
        DeviceSelectNoNetwork = DpNoNetwork,
        DeviceSelectNoPrinters = DpNoPrinter,
        DeviceSelectNoWifiBluetooth = DpNoWifiBluetooth,
        DiagnosticAndUsageOptions = 249,
        DiscoveredPrinterFound = OobeDiscoveredPrinterFound,
        Discovery = OobeWizard,
        Empty = 252,
        Error = 253,
        EthernetPrepare = OobeEthernet,
        FeedbackPage = CustomerFeedback,
        FirmwareUpdateSetting = OobeFirmwareUpdate,
        HP1012Setup = 257,
        HPSDiagnose = 258,
        Home = Main,
        Id_EasyStart = 260,
        Id_OobeExtension = OobeWizard,
        Id_PrinterConnectionsExtension = 262,
        InstallPrinterDriver = OobeInstallPrinter,
        Invite = OobeInvite,
        InviteToPrint = 265,
        LPHPShareTargetId = 266,
        LaunchSmart = OobeLaunchSmartApp,
        LearnMorePage = 268,
        LocalPrintPage = 269,
        MODAL_NOTIFICATION_SETTINGS = 270,
        /// <summary>
        /// MODAL_PRINTER_SELECTION and PrinterPicker both equal DevicePicker (33).
        /// </summary>
        MODAL_PRINTER_SELECTION = DevicePicker,
        MODAL_PRIVACY_SETTINGS = 272,
        MODAL_WELCOME = Welcome,
        MacMainPage = Main,
        MacShellPage_OobePage = OobeWizard,
        MacShellPage_OobePageExit = 276,
        MainArea = Main,
        MainShell = Main,
        ManagePrintersHome = Main,
        ManagePrivacy = ManagePrivacySettings,
        ManagePrivacySettingsDrilldown = 282,
        MatchingPrinterFinish = OobePrinterConnected,
        MatchingPrinterFound = OobePrinterFound,
        MatchingPrinterNetworkConnect = OobePrinterNetwork,
        MobileFaxPage = 286,
        MyPrinterAlerts = 287,
        NetworkDiagnostics = 288,
        NetworkSetup = 289,
        NetworkSetupHelp = OobeNetworkSetupHelp,
        NetworkSummary = OobeNetworkSummary,
        NoDeviceHome = 292,
        /// <summary>
        /// NoneOrUnknown (296), Undefined (357) and UnknownPageId (358) differ from None (0) and
        /// from each other, so testing a page id against None alone matches none of them.
        /// </summary>
        NoneOrUnknown = 296,
        /// <summary>
        /// NotificationCenter and Notifications both equal AccountNotifications (200), while
        /// NotificationsPage (300) is a separate value.
        /// </summary>
        NotificationCenter = AccountNotifications,
        Notifications = AccountNotifications,
        NotificationsPage = 300,
        OOBEWizard = OobeWizard,
        /// <summary>
        /// Oobe equals PrivacySettings (197), not OobeWizard (75), so a comparison with PageId.Oobe
        /// matches the same value as PrivacySettings and PersonalizeTilesPrivacy.
        /// </summary>
        Oobe = PrivacySettings,
        OobeAppSetupOrientation = 303,
        OobeInternetSelection = 304,
        OobeLostConnection = 305,
        OptIn = ManagePrivacySettings,
        OwsWowPrintOobeCongratulations = OobeCongrats,
        OwsWowPrintOobeManualInstall = OobeManualInstall,
        OwsWowPrintOwsDone = OobeOwsDone,
        OwsWowPrintStartOws = OobeStartOws,
        OwsWowPrintUserOnboarding = OobeUserOnboarding,
        PCWelcomeUpdateAgreements = 313,
        /// <summary>
        /// PII, PersonalInfo and PiiConsent all equal DataTransmissionOptIn (7).
        /// </summary>
        PII = DataTransmissionOptIn,
        PairPrinter = OobePairing,
        PersonalInfo = DataTransmissionOptIn,
        PersonalizeSettings = 318,
        PersonalizeTilesPrivacy = PrivacySettings,
        PiiConsent = DataTransmissionOptIn,
        PotgConsent = 323,
        PrinterControl = 325,
        PrinterHome = 326,
        PrinterList = 327,
        PrinterPicker = DevicePicker,
        PrinterReady = 329,
        PrinterSettingsPage = 330,
        PrinterSetupError = 331,
        PrivacyLearnMore = 333,
        ProxyServerSetup = OobeProxySetup,
        ResetPrinter = OobeResetBeacon,
        RetrySelectPrinter = 336,
        SMBComputerInformation = 337,
        ScanWiFiDirectResults = 338,
        SelectBeaconingPrinter = OobeSelectBeaconingPrinter,
        SelectDiscoveredPrinter = OobeSelectDiscoveredPrinter,
        SelectPrinter = 341,
        SetRegionLanguage = OobeSetRegionLanguage,
        SetupChoice = OobeSetupChoice,
        Share = 345,
        Shopping = 346,
        SmartAppDownload = OobeSmartAppDownload,
        SmartAppDownloadContinue = 348,
        SmartAppDownloadNotInstall = 349,
        SmartSchoolPage = 350,
        StartRest = 352,
        Supplies = 353,
        SupportWebPage = 355,
        TurnOnPrinter = OobeTurnPrinterOn,
        Undefined = 357,
        UnknownPageId = 358,
        UpdateSecurity = OobeUpdateSecurity,
        UsbSetupHelp = OobeUsbSetupHelp,
        UsbToWifiFlexUsbToEthernet = OobeFlexUsbToEthernet,
        UsbToWifiFlexUsbToNetwork = OobeFlexUsbToNetwork,
        UsbToWifiForceUsbToNetwork = OobeForceUsbToNetwork,
        UsbToWifiRecommend = OobeUsbToWifiRecommend,
        UsbToWifiRemoveDeviceInstance = OobeRemoveUsbInstance,
        UsbToWifiScanForNetworkWirelessDeviceSelect = OobeSelectWifiPassword,
        UsbToWifiSelectWifiNetwork = OobeUsbSowSelectWifiNetwork,
        UsbToWifiSoftLanding = OobeUsbSoftLanding,
        UsbToWifiUnplugTheDevice = OobeUnplugUsbCable,
        WPAConnectionError = OobeWifiEnterpriseAuth,
        WalletPrintPage = 371,
        WelcomeContent = Welcome,
        WelcomePageId = Welcome,
        WiFiOrUsbSetupManually = OobeConnections,
        WifiOptions = 375,
        WifiSelection = 376,
        WifiSetupHelp = OobeWifiSetupHelp,
    }

    /// <summary>
    /// None is 0, so an unset PageSubId reads as None. The other values run from 1 to 8 with no
    /// gaps.
    /// </summary>
    public enum PageSubId
    {
        None = 0,
        AllowChoiceScreen = 1,
        Proxy = 2,
        Unrecoverable = 3,
        Skip = 4,
        Retry = 5,
        Restart = 6,
        Icc = 7,
        AlreadyPaired = 8,
    }


    public delegate void ShellBackEventHandler(IXVEVO.ExtensionViewModels.CommonUi.PageId pageType);

    public delegate void ShellBackEventOverrideHandler(IXVEVO.ExtensionViewModels.CommonUi.BackEventOverrideArgs args);

    /// <summary>
    /// Has no parameters and returns void, yet it is a different type from System.Action, which
    /// SetCancelEventhandlerAction takes.
    /// </summary>
    public delegate void ShellCancelEventHandler();

    /// <summary>
    /// XmlEnum fixes the XML text of each value to "Default" and "User". Renaming a C# member keeps
    /// existing XML readable, but changing a Name string changes what is written and read.
    /// </summary>
    public enum SortType
    {
        [System.Xml.Serialization.XmlEnum(Name = "Default")]
        Default = 0,
        [System.Xml.Serialization.XmlEnum(Name = "User")]
        User = 1,
    }
}
namespace IXVEVO.ExtensionsVm.Abstractions
{
    public interface IGetFullFeatureSoftware
    {
        System.Threading.Tasks.Task<string> GetDownloadSoftwareInfo();
    }

    /// <summary>
    /// The origin string is passed alongside the device, and the result is a Uri rather than a
    /// string.
    /// </summary>
    public interface IShopForSuppliesVm
    {
        System.Threading.Tasks.Task<System.Uri> GetShopForSuppliesUri(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract device, string origin);
    }

    /// <summary>
    /// LaunchUri takes no arguments, so any address it uses has to come from the implementation,
    /// not from the caller.
    /// </summary>
    public interface ISupportViewModel
    {
        System.Threading.Tasks.Task<string> GetSupportUrl();

        System.Threading.Tasks.Task<string> GetSoftwareDownloadUrl();

        System.Threading.Tasks.Task LaunchUri();
    }

    /// <summary>
    /// IsChatbotSupported is synchronous and needs only system info. GetVirtualAgentURL is
    /// asynchronous and also takes device data and app settings.
    /// </summary>
    public interface IVirtualAgentVm
    {
        bool IsChatbotSupported(IXVEVO.Jarvis.SysUtils.ISystemInfo systemInfo);

        /// <summary>
        /// ioRef defaults to 0u and logHelper to null, so both may be omitted, and an
        /// implementation then receives a null logger.
        /// </summary>
        IXVEVO.ExtensionsVm.Abstractions.OnlineSupportLinkType GetSupportURLType(IXVEVO.CoreVm.SmartAppDeviceDataContract deviceInfo, IXVEVO.Jarvis.SysUtils.ISystemInfo systemInfo, uint ioRef = 0u, IXVEVO.Jarvis.Logger.ILogHelper logHelper = null);

        /// <summary>
        /// launchPoint defaults to "alert", and bPsdrRan and bTestMode default to false, so the
        /// shortest call passes only device data, system info and app settings.
        /// </summary>
        System.Threading.Tasks.Task<string> GetVirtualAgentURL(IXVEVO.CoreVm.SmartAppDeviceDataContract deviceInfo, IXVEVO.Jarvis.SysUtils.ISystemInfo systemInfo, IXVEVO.Jarvis.Storage.IAppSettings appSettings, string launchPoint = "alert", uint ioRef = 0u, bool bPsdrRan = false, bool bTestMode = false, IXVEVO.Jarvis.Logger.ILogHelper logHelper = null);
    }

    /// <summary>
    /// None is 0, so it is the value an unset OnlineSupportLinkType holds.
    /// </summary>
    public enum OnlineSupportLinkType
    {
        None = 0,
        StatusBased = 1,
        ChatBot = 2,
        SFS = 3,
        SupportPage = 4,
        KaaS = 5,
    }
}
namespace IXVEVO.ExtensionsVm.ActionCenter
{
    /// <summary>
    /// this is the constants used for action center work flow implementation.
    /// when add a mock or adjust xml file, please use the const as following
    /// </summary>
    public static class ActionCenterElement
    {
        /// <summary>
        /// Each constant's value equals its own identifier, so idOK is "idOK" and nameof(idOK)
        /// gives the same text. Being const, the strings are copied into every assembly that uses
        /// them at compile time, so changing one needs those assemblies rebuilt.
        /// </summary>
        public const string idOK = "idOK";
        public const string idHelp = "idHelp";
        public const string idDelete = "idDelete";
        public const string idEstInkLevels = "idEstInkLevels";
        public const string idIIDisclaimers = "idIIDisclaimers";
        public const string idIISupport = "idIISupport";
        public const string idHPMobileApp = "idHPMobileApp";
        public const string idPrivacy = "idPrivacy";
        public const string idInformationShared = "idInformationShared";
        public const string idContactHP = "idContactHP";
        public const string idDynamicSecurity = "idDynamicSecurity";
        public const string idWIFIPrinting = "idWIFIPrinting";
        public const string idEntry = "idEntry";
        public const string idBuyNow = "idBuyNow";
        public const string idGetSupplies = "idGetSupplies";
        public const string idShopForSupplies = "idShopForSupplies";
        public const string idClaimReward = "idClaimReward";
        public const string idClaimMyReward = "idClaimMyReward";
        public const string idNoThankYou = "idNoThankYou";
        public const string idCancel = "idCancel";
        public const string idClose = "idClose";
        public const string idYes = "idYes";
        public const string idNo = "idNo";
        public const string idMoreInfo = "idMoreInfo";
        public const string idSendInkNow = "idSendInkNow";
        public const string idUnknown = "idUnknown";
        public const string idRecycle = "idRecycle";
        public const string idAntiCounterfeit = "idAntiCounterfeit";
        public const string idColorLok = "idColorLok";
        public const string idHPInstantInk = "idHPInstantInk";
        public const string idHPInstantInkEnroll = "idHPInstantInkEnroll";
        public const string idHPInstantInkBundle = "idHPInstantInkBundle";
        public const string idIILearnMore = "idIILearnMore";
        public const string idSafeModeMoreInfo = "idSafeModeMoreInfo";
        public const string idEstimatedInk = "idEstimatedInk";
        public const string idSureSupply = "idSureSupply";
        public const string idQuietMode = "idQuietMode";
        public const string idHPPrintScanDoctor = "idHPPrintScanDoctor";
        public const string idEWSLink = "idEWSLink";
        public const string idAlignCartridges = "idAlignCartridges";
        public const string idHPSupport = "idHPSupport";
        public const string idViewInformation = "idViewInformation";
        public const string id123HPDotCom = "id123HPDotCom";
        public const string idHPSmartDotCom = "idHPSmartDotCom";
        public const string idHPAccount = "idHPAccount";
        public const string idNext = "idNext";
        public const string idActivate = "idActivate";
        public const string idPrinterSetup = "idPrinterSetup";
        public const string idFWUpdateLearnMore = "idFWUpdateLearnMore";
        public const string idHPPSupport = "idHPPSupport";
        public const string idLimitedWarranty = "idLimitedWarranty";
    }
}
namespace IXVEVO.ExtensionsVm.DocProviderVm
{
    /// <summary>
    /// Defines the <see cref="IDocProviderFileService" />.
    /// </summary>
    public interface IDocProviderFileService
    {
        /// <summary>
        /// The SendFilesToDestination.
        /// </summary>
        /// <param name="folderToken">The folderToken<see cref="string"/>.</param>
        /// <param name="docs">The docs<see cref="IEnumerable{IDoc}"/>.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        System.Threading.Tasks.Task SendFilesToDestination(string folderToken, System.Collections.Generic.IEnumerable<IXVEVO.Jarvis.DocProvider.IDoc> docs);
    }
}
namespace IXVEVO.ExtensionsVm.ExtensionBase
{
    /// <summary>
    /// ExtensionCapabilities and AppItemsList are get-only but return List instances whose contents
    /// can change. The three Func&lt;Task&lt;string&gt;&gt; properties are replaceable delegates,
    /// each invoked to get a task that yields a string.
    /// </summary>
    public interface IApplicationCapabilities
    {
        System.Collections.Generic.List<IXVEVO.ExtensionsVm.ExtensionBase.IExtensionCapabilities> ExtensionCapabilities { get; }

        System.Collections.Generic.List<IXVEVO.ExtensionViewModels.CommonUi.AppItem> AppItemsList { get; }

        IXVEVO.ExtensionViewModels.CommonUi.ApplicationItems AppItems { get; }

        /// <summary>
        /// Takes the device manager, logger, app storage and developer settings as arguments, and
        /// returns a Task that must be awaited before initialisation can be seen as done.
        /// </summary>
        System.Threading.Tasks.Task InitializeAsync(IXVEVO.Jarvis.DeviceSvcs.IDeviceManager deviceManager, IXVEVO.Jarvis.Logger.ILogHelper logHelper, IXVEVO.Jarvis.Storage.IAppStorage appStorage, IXVEVO.Jarvis.DevSettings.IDeveloperSettings developerSettings);

        System.Func<System.Threading.Tasks.Task<string>> ExtensionXmlLoader { get; set; }

        System.Func<System.Threading.Tasks.Task<string>> AppItemsXmlLoader { get; set; }

        System.Func<System.Threading.Tasks.Task<string>> SortedAppItemsXml { get; set; }

        System.Threading.Tasks.Task<System.Collections.Generic.List<IXVEVO.ExtensionViewModels.CommonUi.AppItem>> GetSupportedAppItems();

        System.Threading.Tasks.Task<IXVEVO.ExtensionViewModels.CommonUi.SortedTiles> GetSortedTiles();

        /// <summary>
        /// Receives both the old and the new SortedTiles together with hidden tiles keyed by int,
        /// and reports a single bool.
        /// </summary>
        System.Threading.Tasks.Task<bool> UpdateTiles(IXVEVO.ExtensionViewModels.CommonUi.SortedTiles oldTiles, IXVEVO.ExtensionViewModels.CommonUi.SortedTiles newTiles, System.Collections.Generic.Dictionary<int, IXVEVO.ExtensionViewModels.CommonUi.FunctionTile> hiddenTiles);
    }

    /// <summary>
    /// Commands is a get-only IList of IExtensionCommand. CreateCommand takes a string key and a
    /// string dictionary, the same shapes as an IExtensionCommand's KeyName and
    /// CommmandPropertiesDictionary, plus a device manager.
    /// </summary>
    public interface IExtensionCapabilities
    {
        string KeyName { get; }

        string DescriptionResId { get; }

        string DisplayNameResId { get; }

        System.Collections.Generic.IList<IXVEVO.ExtensionViewModels.CommonUi.IExtensionCommand> Commands { get; }

        HPResourceInstance.Abstractions.IResourceInstance ResourceInstance { get; }

        IXVEVO.ExtensionViewModels.CommonUi.IExtensionCommand CreateCommand(string commandKey, System.Collections.Generic.IDictionary<string, string> properties, IXVEVO.Jarvis.DeviceSvcs.IDeviceManager deviceManager);
    }

    /// <summary>
    /// Both members are settable strings, so any holder can overwrite LaunchFrom and Action after
    /// the arguments are created.
    /// </summary>
    public interface IExtensionCommandEventArgs
    {
        string LaunchFrom { get; set; }

        string Action { get; set; }
    }
}
