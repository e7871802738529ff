/*
 * Decides which feature tiles, grid groups and commands the app shows for the current printer and
 * user, and keeps the personalized tile layout in step with those rules. It wraps an
 * IApplicationCapabilities that supplies the app-item catalogue, the extension commands and the
 * stored SortedTiles list. SetPrerequisites has to run before any list is built, because
 * IsOkToDisplay and CheckSupportedRegions reject everything until it has. InitializeAsync also has
 * to run first, since it stores the developer settings IsOkToDisplay reads and builds the
 * extension wrappers the command lookups search. The carousel and grid builders refresh shared
 * per-device flags (claim, private pickup, AP version, cloud scan, WFH) before filtering the
 * catalogue through IsOkToDisplay, while the master-detail builders reuse whatever values those
 * left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.Diagnostics;
using IXVEVO.CoreVm;
using System.Text;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Http;
using IXVEVO.ExtensionsVm.ExtensionBase;
using System.Collections.ObjectModel;
using IXVEVO.SuppliesSubscription.Abstractions;
using IXVEVO.AppTracking.Abstractions;

namespace IXVEVO.CoreVm
{
    public class ApplicationCapabilitiesVm : IApplicationCapabilitiesVm
    {
        /// <summary>
        /// Source of the app-item catalogue (AppItems.Groups and AppItemsList), the extension
        /// capabilities and the persisted SortedTiles. The list builders read their groups from
        /// _appCaps.AppItems.Groups directly, not through the AppItems property of this class.
        /// </summary>
        private IApplicationCapabilities _appCaps;
        private IDeviceManager _deviceManager;
        private ILogHelper _logHelper;
        private IDeveloperSettings _devSettings;
        /// <summary>
        /// Filled in InitializeAsync with one wrapper per extension capability, and searched by
        /// KeyName in GetExtCapabilityVm. Items whose extension has no wrapper here are dropped
        /// with an error log. A second InitializeAsync call appends another set, and lookups take
        /// the first match.
        /// </summary>
        private readonly List<IExtensionCapabilitiesVm> _extCapabilitiesVms = new List<IExtensionCapabilitiesVm>();

        private ISystemInfo _systemInfo;
        /// <summary>
        /// Read once in the constructor. It stays at its default when no ISystemInfo is given, and
        /// it is compared with Arm64 by the IsDisableOnArm test in IsOkToDisplay.
        /// </summary>
        private Processor _processor;
        /// <summary>
        /// Set false in the constructor and not changed anywhere else in this class; it is only
        /// passed through to each DeviceFunctionVm.
        /// </summary>
        private bool _isPhone;

        /// <summary>
        /// The value SetPrerequisites received as homeGeographicRegionUpper. It drives the region
        /// tests in IsOkToDisplay, the SoftFax default in UpdateServiceTiles and the "CN" unlock
        /// rule for lockable items.
        /// </summary>
        private string _homeGeographicRegion;
        /// <summary>
        /// Only read by the fallback at the end of IsOkToDisplay. When it is 0 or 1, an item that
        /// failed nothing but the last test can still be shown.
        /// </summary>
        private int _countOfCarouselItems;

        /// <summary>
        /// Its SettingValue is compared with the strings "True" and "False", which are what
        /// bool.ToString() returns, in IsIiEnrolledAndNoOtherServices.
        /// </summary>
        private Setting _virtualAlertPromoOptinSetting;

        /// <summary>
        /// Counts as present only when it is non-null and its SettingValue is non-empty; see
        /// CheckPrinterPrivacyUrlExists.
        /// </summary>
        private Setting _printerPrivacyUpdateUrlSetting;

        private IAutoReplenishmentService _autoReplenishmentService;
        private bool _isWebcamPresent;

        private IConnectionHelper _connectionHelper;

        /// <summary>
        /// The list GetListAvailableFunctions returns. Callers get this field itself, so the next
        /// call clears and refills the same object. The exception is when no SortedTiles exist,
        /// because the field is then replaced by that call's temporary list.
        /// </summary>
        private List<IDeviceFunctionVm> _deviceFunctions = new List<IDeviceFunctionVm>();

        private List<IFunctionalGroupVm> _functionalGroups = new List<IFunctionalGroupVm>();
        /// <summary>
        /// Shared by GetListAvailableMasterDetailGroups and GetListAvailableMasterDetailGroupItems.
        /// Each one clears and returns it, so a list returned by one is emptied and refilled when
        /// either of them runs again.
        /// </summary>
        private List<IFunctionalGroupVm> _masterDetailGroups = new List<IFunctionalGroupVm>();
        private List<IDeviceFunctionVm> _controlFunctions = new List<IDeviceFunctionVm>();
        private bool _isCurrentRegionIiSupported;

        private bool _isCurrentRegionHpcSupported;

        private bool _isAnyWizardSupported;

        /// <summary>
        /// Written by UpdateServiceTiles from the SmartTasks tile and read by the
        /// IsShowWhenSmartTasksEnabled test. It keeps its last value (initially false) when no
        /// SortedTiles exist or they lack that tile.
        /// </summary>
        private bool _isSTenabledForAllPrinters;

        /// <summary>
        /// Written by UpdateServiceTiles from the SoftFax tile and read by the
        /// IsShowWhenSoftFaxEnabled test. It keeps its last value (initially false) when no
        /// SortedTiles exist or they lack that tile.
        /// </summary>
        private bool _isSoftFaxEnabledForAllPrinters;

        /// <summary>
        /// Refreshed by GetListAvailableFunctions through IsUserLoggedIn() and by
        /// GetListAvailableGroups through AccessCode != null. The master-detail builders use
        /// whichever value was set last.
        /// </summary>
        private bool _isUserLoggedIn;
        
        private bool _isGen2OrUcdePrinter;
        private bool _isLegacyUser;
        private bool _isUserOnboardingComplete;
        /// <summary>
        /// Set true by SetPrerequisites and never cleared in this class. While it is false,
        /// IsOkToDisplay returns false for every item and CheckSupportedRegions reports every item
        /// as unsupported.
        /// </summary>
        private bool _preReqSet;

        private bool _hasLoggedInBefore;
        private bool _doesDeviceSupportFaxAndIsEnabled;

        /// <summary>
        /// Platform from ISystemInfo, left at its default if none was supplied. Several builders
        /// have only Windows and Mac branches, so any other value adds no functions in those
        /// places.
        /// </summary>
        private HP_Platform _os;

        /// <summary>
        /// Set by SetClaimedPrinter. A device that already carries a RemotePrinter counts as
        /// claimed, and _isOwner below means that printer's role is AuthorizedRoles.Owner.
        /// </summary>
        private bool _isClaimedPrinter;

        private bool _isOwner;

        /// <summary>
        /// Computed by SetPrivatePickup. The On flag reflects the current setting, while the
        /// Capable flag below also counts printers on which the setting could be switched on.
        /// </summary>
        private bool _isPrivatePickupOn;
        private bool _isPrivatePickupCapable;

        /// <summary>
        /// Set by SetAuthorizedPrinterVersion from the major number of the AP links version. Both
        /// flags stay false until one call succeeds, and a major version of 0 leaves them
        /// unchanged.
        /// </summary>
        private bool _isAPv1;
        private bool _isAPv2OrHigher;

        /// <summary>
        /// True only when the claimed printer's solution list names connect-anywhere but not POTG.
        /// </summary>
        private bool _isConnectAnywhereOnly;

        private bool _isWFH;

        /// <summary>
        /// Reset to false at the start of every SetPrintAnywhereEntitlement call and turned on only
        /// by the solution list or an AP links major version of exactly 2.
        /// </summary>
        private bool _isPOTGAvailable;

        private bool _isSMBUser;

        private bool _isDeviceWithShortcutSync;

        /// <summary>
        /// Copied from the connected service's cloud scan support on every builder refresh, and
        /// false when no device manager or service is available.
        /// </summary>
        private bool _isUserHasCloudScanEntitlement;

        /// <summary>
        /// Starts with an empty delegate so it can be raised without a null check.
        /// UpdatePersonalizeTiles raises it with the new SortedTiles as the payload.
        /// </summary>
        public event EventHandler<Object> TilesPersonalizedMessage = delegate {};

        /// <summary>
        /// Only the processor and platform are captured here. _logHelper stays null until
        /// InitializeAsync, so any _logHelper?. call made before then does nothing.
        /// </summary>
        public ApplicationCapabilitiesVm(IApplicationCapabilities appCaps, ISystemInfo systemInfo)
        {
            _appCaps = appCaps;
            _systemInfo = systemInfo;
            if (systemInfo != null)
            {
                _processor = _systemInfo.GetProcessorArchitecture();
                _os = systemInfo.GetPlatform();
            }
            _isPhone = false;
        }

        /// <summary>
        /// Must run before the list builders. It initializes the capabilities source with the same
        /// services, then wraps every extension capability for lookup by KeyName, asks for the
        /// supported app items, and loads entitlements if a user is already logged in. The time
        /// taken is logged against the Ticks read at entry.
        /// </summary>
        public async Task InitializeAsync(IDeviceManager deviceManager, ILogHelper logHelper, IAppStorage appStorage, IDeveloperSettings developerSettings)
        {
            _deviceManager = deviceManager;
            _logHelper = logHelper;
            _devSettings = developerSettings;
            var start = DateTime.Now.Ticks;
            await _appCaps.InitializeAsync(deviceManager, logHelper, appStorage, developerSettings);

            if (_appCaps.ExtensionCapabilities != null)
            {
                foreach (var extensionCapabilities in _appCaps.ExtensionCapabilities)
                {
                    _extCapabilitiesVms.Add(new ExtensionCapabilitiesVm(extensionCapabilities));
                }
            }

            // Called for its effect on _appCaps; the returned list is not kept here.
            await _appCaps.GetSupportedAppItems();

            // The signed-in user's entitlements, from the feature service.
            var logonService = LogonServiceActive.Instance;
            // Entitlements are requested only when a logon service exists and reports a logged-in
            // user. Otherwise the base-user defaults from the field initializers stay in force.
            if (logonService != null && await logonService.IsUserLoggedIn())
            {
                UpdateEntitlements(await new EntitlementsVm(new HPHttpProvider(), logHelper).GetEntitlements(logonService.UserId));
            }
            _logHelper?.LogTiming("done with Initialization", start);
        }

        private bool _isCurrentUserHpPlus;

        /// <summary>
        /// Starts true, so until entitlements load every user counts as a base user.
        /// IsEnableForUcdeHPPlusUser items fail and IsDisableForUcdeHPPlusUser items pass under
        /// that default.
        /// </summary>
        private bool _isCurrentUserBase = true;
        private bool _usingEntitlements;
        private bool _showSuppliesTile;
        private bool _showInstantInkTile;
        private bool _showPrintPlansTile;
        private bool _showSecurity;
        private string _printPlansTileColorString = string.Empty;
        /// <summary>
        /// Replaces the entitlement state as a whole. ResetEntitlements runs on both branches, so
        /// flags from a previous user never carry over. With a non-null argument the HP+, base and
        /// smart-security flags are recomputed, and _usingEntitlements becomes true, which the
        /// entitled, Instant Ink and SmartSecurity rules in IsOkToDisplay depend on. Passing null
        /// leaves a base user with entitlements switched off.
        /// </summary>
        public void UpdateEntitlements(IXVEVO.Jarvis.SwaggerSvcs.Portal.Services entitlements)
        {
            _logHelper?.LogEnter();
            Entitlements = entitlements;
            if (Entitlements == null)
            {
                ResetEntitlements();
            }
            else
            {
                ResetEntitlements();
                try
                {
                    _isCurrentUserHpPlus = EntitlementsVm.IsCurrentUserHpPlus(entitlements);
                    _isCurrentUserBase = EntitlementsVm.IsCurrentUserBase(entitlements);
                    _showSecurity = EntitlementsVm.IsSmartSecurityAvailable(entitlements);
                    _usingEntitlements = true;
                }
                catch (Exception e)
                {
                    // If any EntitlementsVm helper throws, _usingEntitlements goes back to false
                    // so the entitlement-based paths in IsOkToDisplay stay closed. Flags assigned
                    // before the throw keep the values they were given.
                    _usingEntitlements = false;
                    _logHelper?.LogException(() => $"found {Entitlements.Entitlements?.Count()}", e);
                }
            }
            _logHelper?.LogExit("");
        }

        /// <summary>
        /// Restores the base-user defaults: not HP+, supplies, Instant Ink, print-plans and
        /// security tiles off, and entitlements not in use. Because _isCurrentUserBase becomes true
        /// again, HP+-only items fail and base-only items pass.
        /// </summary>
        private void ResetEntitlements()
        {
            _isCurrentUserBase = true;
            _isCurrentUserHpPlus = false;
            _showSuppliesTile = false;
            _showInstantInkTile = false;
            _showPrintPlansTile = false;
            _showSecurity = false;
            _usingEntitlements = false;
        }
        private IDeviceVm _currentDevice;
        /// <summary>
        /// The device passed to the most recent SetClaimedPrinter call, which
        /// GetListAvailableFunctions and GetListAvailableGroups make. It can be null.
        /// </summary>
        public IDeviceVm CurrentDevice { get { return _currentDevice; } }

        /// <summary>
        /// Every read goes through to _appCaps.AppItemsList.
        /// </summary>
        public List<AppItem> AppItems { get { return _appCaps.AppItemsList; } private set { } }

        public List<IExtensionCapabilitiesVm> ExtCapabilitiesVms => _extCapabilitiesVms;

        public Services Entitlements { get; private set; }

        /// <summary>
        /// Builds the main carousel tiles for currentDevice. First it refreshes login and
        /// entitlement state, then the per-device flags, then the SmartTasks and SoftFax flags from
        /// the stored tiles. Next it filters the first ungrouped, non-command group through
        /// IsOkToDisplay, and finally it orders the result by the stored SortedTiles. currentDevice
        /// may be null, in which case items that need a device fail. When no such group exists, the
        /// cleared list comes back empty.
        /// </summary>
        public async Task<List<IDeviceFunctionVm>> GetListAvailableFunctions(IDeviceVm currentDevice)
        {
            if (AppItems == null)
            {
                AppItems = await _appCaps.GetSupportedAppItems();
            }
            _deviceFunctions.Clear();

            var logonService = LogonServiceActive.Instance;
            if (logonService != null)
            {
                // When a logon service exists, login is read from it here. A logged-out user loses
                // all entitlements, so entitled tiles and IXVEVO+ rules fall back to base-user
                // defaults.
                _isUserLoggedIn = await logonService.IsUserLoggedIn();
                if (!_isUserLoggedIn)
                {
                    //if the user is not logged in, we need to clear out the entitlements so we don't show anything that's bad.
                    UpdateEntitlements(null);
                }

                // HasLoggedInBefore is copied only when it is true. A false value never clears the
                // flag, so once a previous login is seen, lockable items stay unlocked for the
                // life of this instance.
                if (logonService.HasLoggedInBefore)
                {
                    _hasLoggedInBefore = true;
                    _logHelper?.LogInfo(LogLevel.Info, "HasLoggedInBefore is true");
                }
            }

            //need to do this first to set what our Claimed printer state is
            await SetClaimedPrinter(currentDevice);

            // SetPrivatePickup, SetPrintAnywhereEntitlement and SetClaimedPrinterToWFH all read
            // currentDevice.RemotePrinter. SetClaimedPrinter may have just filled it from the
            // cloud claim check, so these calls must stay after it.
            await SetPrivatePickup(currentDevice);

            await SetShortcutSync(currentDevice);

            // Takes no device: the AP version comes from the connected service's links and applies
            // to whichever printer is current.
            await SetAuthorizedPrinterVersion();

            await SetPrintAnywhereEntitlement(currentDevice);

            // Cloud Scan entitlement
            await SetCloudScanEntitlement();

            SetClaimedPrinterToWFH(currentDevice);

            List<IDeviceFunctionVm> tmpDeviceFunctions = new List<IDeviceFunctionVm>();
            // Only the first group that is neither grouped nor a command group feeds the carousel.
            // Any later group matching the same filter is ignored.
            var firstGroup = _appCaps.AppItems.Groups.Where(functionGroup =>
                functionGroup.IsGrouped == false && functionGroup.AreCommands == false);
            // Materializes the query once, so the count that is logged and the first element come
            // from the same list.
            IList<Group> enumerable = firstGroup as IList<Group> ?? firstGroup.ToList();
            Group theGroup = enumerable.FirstOrDefault();
            _logHelper?.LogInfo(LogLevel.Info, () => $"found {enumerable.Count()}");

            SortedTiles sortTilesList = await _appCaps.GetSortedTiles();//get the list of SortedTiles to see if they have have an opinion on the display of any of the apps
            // Built from the list before UpdateServiceTiles can change it, and handed to
            // UpdateTiles as the old state when a save is needed.
            SortedTiles oldList = new SortedTiles(sortTilesList);
            // Must run before the item loop. It sets the SmartTasks and SoftFax flags that
            // IsOkToDisplay tests, and its result says whether it wrote an enabled state into a
            // tile that now needs saving.
            bool saveNeeded = await UpdateServiceTiles(currentDevice, sortTilesList);

            if (theGroup != null)
            {
                foreach (var appItem in theGroup.GroupedItems)
                {
                    // Each item is judged against the device and the flags refreshed above. An
                    // item that fails is only logged and never reaches tmpDeviceFunctions.
                    if (await IsOkToDisplay(appItem, currentDevice))
                    {
                        // On Windows a tile needs its extension wrapper and command, or the item
                        // is dropped with an error log. On Mac the tile is built with no image,
                        // title or command. Any other platform adds nothing.
                        if (_os == HP_Platform.Windows)
                        {
                            var extCapabilityVm = GetExtCapabilityVm(appItem.Extension);
                            if (extCapabilityVm != null)
                            {
                                var command = extCapabilityVm.GetCommand(appItem.Command);
                                if (command != null)
                                {
                                    var title = extCapabilityVm.GetTitle(command);

                                    PageId pageId = PageId.None;
                                    // Enum.TryParse overwrites pageId with the enum's zero value
                                    // when the text does not parse, and null text does not parse.
                                    Enum.TryParse(appItem.PageId, out pageId);
                                    // The print-plans tile takes the stored colour only when one
                                    // is set; an empty string leaves the item's own
                                    // TileColorString.
                                    if(appItem.Command == "HpMnsPrintPlansTile" && !String.IsNullOrEmpty(_printPlansTileColorString))
                                    {
                                        appItem.TileColorString = _printPlansTileColorString;
                                    }
                                    // The item's SortId is passed through so that the SortedTiles
                                    // pass below can match stored tiles to functions.
                                    tmpDeviceFunctions.Add(new DeviceFunctionVm(command.ImageResourceUri, title, command, appItem, pageId, appItem.SortId, currentDevice?.DeviceModel, _isPhone, _logHelper));
                                    //NOTE unlike legacy and gotham ParCarousel, uom supports a single copy of each app on the maincarousel since we support tiles instead
                                }
                                else
                                {
                                    _logHelper?.LogError(() => $" Failed to Find the command for {extCapabilityVm.KeyName}");
                                }
                            }
                            else
                            {
                                _logHelper?.LogError(() => $" Failed to find extension {appItem.Extension}");
                            }
                        }
                        else if (_os == HP_Platform.Mac)
                        {
                                PageId pageId = PageId.None;
                                Enum.TryParse(appItem.PageId, out pageId);
                                tmpDeviceFunctions.Add(new DeviceFunctionVm(null, string.Empty, null, appItem, pageId, appItem.SortId, currentDevice?.DeviceModel, _isPhone, _logHelper));
                                //NOTE unlike legacy and gotham ParCarousel, uom supports a single copy of each app on the maincarousel since we support tiles instead
                        }
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Info, () => $"appItem {appItem.Command} is not available for currentdevice ");
                    }
                }

                // With stored tiles, the output follows the order of the tiles, not the catalogue.
                // Example: tiles A (enabled), B (toggle hidden) and C (enabled), with functions
                // for A, B, C and D, give A then C. B is hidden and D has no tile, so both are
                // dropped.
                if (sortTilesList != null)
                {
                    foreach (var tile in sortTilesList.Tiles)
                    {
                        _logHelper?.LogInfo(LogLevel.Info, () => $"functionTile:{tile}");
                        // A tile contributes only if its toggle is visible and switched on. A
                        // function whose tile is switched off is left out even though it passed
                        // IsOkToDisplay.
                        if (!tile.IsToggleHidden && tile.IsToggleEnabled)
                        {
                            var match = tmpDeviceFunctions.Where(df => df.SortId == tile.SortId);
                            // match is a deferred LINQ query, so Count() and First() each run it
                            // again over tmpDeviceFunctions. Where never returns null, so the null
                            // checks always pass.
                            if (match != null && match.Count() == 1)
                            {
                                _deviceFunctions.Add(match.First());
                            }
                            else if (match != null && match.Count() > 1)//test for issue where too sortids matched
                            {
                                // When several functions share one SortId, only the
                                // MnsGetSuppliesTile case adds anything: the first match is added
                                // once if it has that command. Other duplicates are only logged.
                                if ((!_deviceFunctions.Contains(match.First()) &&   //check that we are not adding the 
                                     (match.First().AppItem.Command == "MnsGetSuppliesTile")))  //desired behavior for this one specific case is to show the Get Supplies Tile when we want to show both  
                                {  //we need to manually add it or the tests for the visibility toggles become confusing to the user as the visibility option dissapears just becasue the Get Supplies tile is checked
                                    _deviceFunctions.Add(match.First());
                                }
                                var mat = String.Join(",", match?.Select(s => s?.AppItem?.Command));
                                _logHelper?.LogInfo(LogLevel.Info, () => $"multiple tiles enabled for sortId:{tile.SortId} matches:{mat}");
                            }
                        }

                    }
                    // Saves the SmartTasks or SoftFax state UpdateServiceTiles wrote. The copy
                    // taken before that update is passed as the old state, with no hidden tiles.
                    if (saveNeeded)
                    {
                        await _appCaps.UpdateTiles(oldList, sortTilesList, null);
                    }
                    var sortedOrder = string.Join(",", _deviceFunctions?.Select(s => s.SortId));
                    _logHelper?.LogInfo(LogLevel.Info, () => $"Tiles order: {sortTilesList}");
                    _logHelper?.LogInfo(LogLevel.Info, () => $"TileFunctions count:{_deviceFunctions?.Count} order: {sortedOrder}");
                }
                else
                {//firt time we need to save the configuration
                    // Without stored tiles, every function that passed IsOkToDisplay is shown in
                    // catalogue order, and the field now refers to the temporary list itself.
                    _deviceFunctions = tmpDeviceFunctions;
                     _logHelper?.LogInfo(LogLevel.Info, "No SortedTiles list found add all");
                }

                // phs analytics 
                if (TrackerSingleton.Instance != null && TrackerSingleton.Instance.ShouldTrackDisplayedTiles)
                {
                    // SortType is cast to the CommonUi enum. With no stored tiles or no sort type,
                    // the enum's zero value is tracked.
                    var sortType = sortTilesList?.SortType != null ? (IXVEVO.ExtensionViewModels.CommonUi.SortType)sortTilesList.SortType : 0;
                    // TrackTilesDisplayed is async void, so it is not awaited. It runs until its
                    // first await, and the carousel list returns without waiting for the analytics
                    // calls to finish.
                    TrackTilesDisplayed(_deviceFunctions, sortType);
                }
            }

            return _deviceFunctions;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. A missing device manager or connected
        /// service yields false.
        /// </summary>
        private async Task SetCloudScanEntitlement()
        {
            _logHelper?.LogEnter();

            _isUserHasCloudScanEntitlement = _deviceManager?.ConnectedService?.IsCloudScanSupported() ?? false;

            _logHelper?.LogExit(()=> $"_isUserHasCloudScanEntitlement:{_isUserHasCloudScanEntitlement}");
        }

        /// <summary>
        /// Sets the POTG and connect-anywhere flags from the claimed printer's solution list. When
        /// the printer has no solution list, it falls back to the AP links, and only a major
        /// version of exactly 2 makes POTG available: "2.0" gives true and "3.0" gives false.
        /// Without a device or remote printer, both flags end false.
        /// </summary>
        private async Task SetPrintAnywhereEntitlement(IDeviceVm currentDevice)
        {
            _logHelper?.LogEnter();
            _isPOTGAvailable = false;
            if(currentDevice != null && currentDevice.RemotePrinter != null)
            {
                var solutions = currentDevice.RemotePrinter.Printer_info?.Solutions;
                if(solutions != null)
                {
                    // Example: solutions containing only connectanywhere give
                    // connect-anywhere-only true and POTG false. Solutions containing both
                    // connectanywhere and potg give false and true.
                    if(solutions.Contains("ws-hp.com/connectanywhere") && !solutions.Contains("ws-hp.com/potg"))
                    {
                        _isConnectAnywhereOnly = true;
                    }
                    else
                    {
                        _isConnectAnywhereOnly = false;
                    }
                    if(solutions.Contains("ws-hp.com/potg"))
                    {
                        _isPOTGAvailable = true;
                    }
                }
                else
                {
                    _isConnectAnywhereOnly = false;
                    // Any failure is logged and leaves POTG false. System.Version needs at least
                    // major.minor, so a bare "2" lands here. Awaiting the call when the device
                    // manager or service is null throws a NullReferenceException, which also ends
                    // here.
                    try
                    {
                        var links = await _deviceManager?.ConnectedService?.GetApV2Links(LogonServiceActive.Instance);
                        if(links != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Debug, () => "Version:" + links?.version);
                            var version = new Version(links?.version);
                            _logHelper?.LogInfo(LogLevel.Debug, "Solutions is null and currentDevice.RemotePrinter is not null so APv2");
                            _isPOTGAvailable = version.Major == 2;
                        }
                    }
                    catch(Exception e)
                    {
                        _logHelper?.LogException("", e);
                    }
                }
            }
            else
            {
                _isConnectAnywhereOnly = false;
            }
            _logHelper?.LogExit(() => $"_isDisableforConnectAnywhereOnly:{_isConnectAnywhereOnly}, _isPOTGAvailable:{_isPOTGAvailable}");

        }

        public async Task<List<AppItem>> GetSupportedAppItems()
        {
            return await _appCaps.GetSupportedAppItems();
        }

        /// <summary>
        /// Classifies the AP version by the links' major number. 1 sets APv1, 2 or more sets
        /// APv2OrHigher, and null links default to APv2. When an exception occurs, for example from
        /// unparseable version text or a null device manager or service, the flags keep their
        /// previous values, which start as both false.
        /// </summary>
        private async Task SetAuthorizedPrinterVersion()
        {
            _logHelper?.LogEnter();

            try
            {
                var links = await _deviceManager?.ConnectedService?.GetApV2Links(LogonServiceActive.Instance);
                if(links != null)
                {
                    _logHelper?.LogInfo(LogLevel.Debug, () => "Version:" + links?.version);
                    var version = new Version(links?.version);
                    // A major version of 0 matches neither branch, so both flags keep whatever the
                    // previous call left.
                    if (version?.Major == 1)
                    {
                        _isAPv2OrHigher = false;
                        _isAPv1 = true;
                    }
                    else if (version?.Major >= 2)
                    {
                        _isAPv1 = false;
                        _isAPv2OrHigher = true;
                    }
                }
                else//ports isn't returning the link data default to APv2
                {
                    _isAPv1 = false;
                    _isAPv2OrHigher = true;
                    _logHelper?.LogInfo(LogLevel.Debug, "GetApV2Links:returned null");
                }
            }
            catch(Exception e)
            {
                _logHelper?.LogException("", e);

            }

            _logHelper?.LogExit(() => $"_isAPv1:{_isAPv1}, _isAPv2OrHigher:{_isAPv2OrHigher}");
        }

        /// <summary>
        /// Decides claim and ownership. A device that already carries a RemotePrinter is claimed.
        /// Otherwise, for a logged-in user with a device model, the device manager's claim check
        /// runs, and on success the returned printer is stored on the device VM and in the DDC so
        /// later steps see it. A logged-in user without a device model leaves both flags as they
        /// were. CurrentDevice is updated on every path.
        /// </summary>
        private async Task SetClaimedPrinter(IDeviceVm currentDevice)
        {
            _logHelper?.LogEnter();

            if (currentDevice != null && currentDevice.RemotePrinter != null)
            {
                _isClaimedPrinter = true;
                _isOwner = currentDevice.RemotePrinter.GetRole() == AuthorizedRoles.Owner;
            }
            else if(_isUserLoggedIn)
            {
                //if the user is logged in but there is no remote printer, send an update check in cloud with whatever intent we may happen to have from our DDC
                ConnectedRemotePrinter claimedPrinter = null;
                if(currentDevice?.DeviceModel != null)
                {
                    // The claim check reports the printer through the callback. Success also
                    // requires that printer to be non-null, otherwise the device is treated as
                    // unclaimed and not owned.
                    if (await _deviceManager.UpdateIsClaimedPrinter(currentDevice?.DeviceModel, value => claimedPrinter = value)
                        && claimedPrinter != null)
                    {
                        _isClaimedPrinter = true;
                        // Copy the remote printer data from update claim back to the currentDevice VM.
                        currentDevice.RemotePrinter = claimedPrinter;
                        //update our DDC with the returned data from the most recent check in with EDC/cloud, doing it here since the caller 
                        //likely doesn't have the necessary objects to remember to do this.
                        _deviceManager.UpdateDdcFromRemotePrinter(currentDevice?.DeviceModel, claimedPrinter);
                        _isOwner = currentDevice.RemotePrinter != null && currentDevice.RemotePrinter.GetRole() == AuthorizedRoles.Owner;
                    }
                    else
                    {
                        _isClaimedPrinter = false;
                        _isOwner = false;
                    }
                }
            }
            else
            {
                _isClaimedPrinter = false;
                _isOwner = false;
            }

            _currentDevice = currentDevice;
            _logHelper?.LogExit(()=> $"isClaimedPrinter:{_isClaimedPrinter} isOwner:{_isOwner}");

        }

        /// <summary>
        /// Comparing with true treats a null anywhere in the chain as not WFH, so a missing device,
        /// remote printer or printer info all give false.
        /// </summary>
        private void SetClaimedPrinterToWFH(IDeviceVm currentDevice)
        {
            _logHelper?.LogEnter();
            _isWFH = false;
            if(true == currentDevice?.RemotePrinter?.Printer_info?.IsWFH)
            {
                _isWFH = true;
            }
            _logHelper?.LogExit(()=> $"isWFH:{_isWFH}");

        }
        /// <summary>
        /// Both flags are cleared first, so without a remote printer the device is neither on nor
        /// capable. With one, the DeviceModel cloud-pull flag is trusted first. The printer info
        /// fields are consulted only when that flag is off, and if they turn private pickup on, the
        /// DDC is updated to match.
        /// </summary>
        private async Task SetPrivatePickup(IDeviceVm currentDevice)
        {
            // Task.Delay(0) returns an already completed task, so the rest of the method still
            // runs synchronously.
            await Task.Delay(0);
            _logHelper?.LogEnter();

            _isPrivatePickupOn = false;
            _isPrivatePickupCapable = false;

            if (currentDevice != null && currentDevice.RemotePrinter != null)
            {
                // DeviceModel is dereferenced here without a null check, so this branch needs a
                // device model whenever a RemotePrinter is set.
                _isPrivatePickupOn = currentDevice.DeviceModel.IsCloudPullEnabled;

                if (!_isPrivatePickupOn)
                {
                    _logHelper?.LogInfo(LogLevel.Debug, () => $"Private pickup was false, checkin printer info to verify. _isPrivatePickupOn :{_isPrivatePickupOn}");

                    //these tests are inverse so that future changes to the enum list are preserved, default is null and mapped to false
                    //we need to keep the same number of DDC fields in ApV1 and ApV2 for the EndDevice role to work right
                    var enabled = currentDevice.RemotePrinter?.Printer_info?.Enabled == true;
                    // Release intent decides when the printer is enabled and has an intent:
                    // SecureOnly or Prompt mean on, and any other value means off. If the printer
                    // is disabled or has no intent, a non-null POTG support value of Full means
                    // on.
                    if (enabled && currentDevice.RemotePrinter?.Printer_info?.PreferredReleaseIntent != null)
                    {
                        _isPrivatePickupOn = currentDevice.RemotePrinter?.Printer_info?.PreferredReleaseIntent == ClaimedPrinterInfoPreferredReleaseIntent.SecureOnly || currentDevice.RemotePrinter?.Printer_info?.PreferredReleaseIntent == ClaimedPrinterInfoPreferredReleaseIntent.Prompt;
                    }
                    else if (currentDevice.RemotePrinter?.Printer_info?.PrintOnTheGoSupport != null)
                    {
                        _isPrivatePickupOn = currentDevice.RemotePrinter?.Printer_info?.PrintOnTheGoSupport == ClaimedPrinterInfoPrintOnTheGoSupport.Full;
                    }
                    if (_isPrivatePickupOn)
                    {
                        _deviceManager.UpdateDdcFromRemotePrinter(currentDevice.DeviceModel, currentDevice.RemotePrinter);
                    }
                    _logHelper?.LogInfo(LogLevel.Debug, () => $"Private pickup was false, checkin printer info to verify. _isPrivatePickupOn :{_isPrivatePickupOn}");
                }

                // Capable counts a printer that is settable, already enabled, or found to be on
                // above. Example: IsCloudPullSettable false, IsCloudPullEnabled false, and release
                // intent Prompt on an enabled printer give On true and therefore Capable true.
                _isPrivatePickupCapable = currentDevice.DeviceModel.IsCloudPullSettable || currentDevice.DeviceModel.IsCloudPullEnabled || _isPrivatePickupOn;

                _logHelper?.LogInfo(LogLevel.Debug, () => $"Remote printer not null && IsCloudPullEnabled is {currentDevice.DeviceModel?.IsCloudPullEnabled}, _isPrivatePickupOn :{_isPrivatePickupOn}");
            }
            _logHelper?.LogExit(() => $"isPrivatePickupOn:{_isPrivatePickupOn}");
        }

        /// <summary>
        /// Is the current device capable of shortcut synchronization
        /// </summary>
        private async Task SetShortcutSync(IDeviceVm currentDevice)
        {
            // Changes no state. _isDeviceWithShortcutSync comes from SetPrerequisites, and this
            // method only logs it next to the model's ShortcutSyncSupported value.
            _logHelper?.LogEnter();

            _logHelper?.LogExit(() => $"isDeviceWithShortcutSync:{_isDeviceWithShortcutSync} DeviceModel?.ShortcutSyncSupported :{currentDevice?.DeviceModel?.ShortcutSyncSupported}");
        }

        /// <summary>
        /// Sends analytics for the displayed tiles. It clears ShouldTrackDisplayedTiles before
        /// anything else, so only the first carousel build after the flag is set gets tracked, even
        /// if a later step throws. Every tile's command goes into the comma-separated sorted_tiles
        /// value, but only Mns, InstantInk and Supplies commands also get an ad-displayed event.
        /// </summary>
        private async void TrackTilesDisplayed(List<IDeviceFunctionVm> deviceFunctions, IXVEVO.ExtensionViewModels.CommonUi.SortType sortType)
        {
            try
            {
                TrackerSingleton.Instance.ShouldTrackDisplayedTiles = false;
                StringBuilder newTilesList = new StringBuilder();
                foreach (IDeviceFunctionVm df in _deviceFunctions)
                {
                    bool track = false;
                    string controlName = df.AppItem.Command;
                    string label = "Supplies";
                    string source = "Unknown";
                    // The checks run in order. A command containing both Mns and Supplies, such as
                    // MnsGetSuppliesTile, is labelled Supplies with source Mns. An InstantInk
                    // command gets label InstantInk and source Unknown, and any other command is
                    // not sent as an ad.
                    if (controlName.Contains("Mns"))
                    {
                        track = true;
                        source = "Mns";
                    }
                    else if (controlName.Contains("InstantInk"))
                    {
                        track = true;
                        label = "InstantInk";
                    }
                    else if (controlName.Contains("Supplies"))
                    {
                        track = true;
                    }

                    if (track && TrackerSingleton.Instance != null)
                    {
                        await TrackerSingleton.Instance.PdsmqApi.AdDisplayedAsync(Pdsmq.Api.AdType.Icon, label, "generic", source, TrackerSingleton.Instance.AppFlow, null, "MainPage", null, controlName, null, null);
                    }

                    // Example: commands A, B and C produce "A,B,C", with no leading or trailing
                    // comma.
                    if (newTilesList.Length == 0)
                    {
                        newTilesList.Append(controlName);
                    }
                    else
                    {
                        newTilesList.Append("," + controlName);
                    }
                }
                string tilesToTrack = newTilesList.ToString();
                newTilesList.Clear();
                if (TrackerSingleton.Instance != null)
                {
                    // The shared LocalContext is cleared before the two keys are set, so the
                    // screen event carries only sorted_tiles and sort_type, and it is cleared
                    // again afterwards.
                    TrackerSingleton.Instance.LocalContext.Clear();
                    TrackerSingleton.Instance.LocalContext["sorted_tiles"] = tilesToTrack;
                    TrackerSingleton.Instance.LocalContext["sort_type"] = sortType.ToString();
                    await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "MainPage", "SortedTiles", TrackerSingleton.Instance.LocalContext);
                    TrackerSingleton.Instance.LocalContext.Clear();
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed here, because nothing escapes an async void
                // method to a caller that could catch it.
                _logHelper?.LogException("Track Tiles displayed exception", e);
            }
        }

        /// <summary>
        /// Derives the app-wide SmartTasks and SoftFax flags from their tiles, and returns true
        /// when it wrote an enabled state into a tile. The user's own choice sets the flag whenever
        /// one exists. Otherwise SmartTasks defaults to on, and SoftFax defaults to on only if the
        /// home region supports it. Example: SoftFax never changed by the user,
        /// IsFeatureEnabledByDefault false and a supported home region give enabled true, so the
        /// tile is marked changed and enabled and the result is true.
        /// </summary>
        private async Task<bool> UpdateServiceTiles(IDeviceVm currentDevice, SortedTiles sortedTiles)
        {
            _logHelper?.LogEnter();

            bool saveNeeded = false;
            if (sortedTiles != null)
            {
                var softFax = sortedTiles.GetTile("SoftFax");
                if (softFax != null)
                {
                    if (softFax.IsFeatureChangedByUser)
                    {
                        _isSoftFaxEnabledForAllPrinters = softFax.IsFeatureEnabledByUser;
                    }
                    else
                    {
                        // CheckSupportedRegionForSoftFax returns false when SetPrerequisites has
                        // not run or the catalogue has no SoftFax item, so SoftFax then ends
                        // disabled.
                        _isSoftFaxEnabledForAllPrinters = true;
                        //check to see if we are capable of this feature, default to enabled
                        if (!await CheckSupportedRegionForSoftFax(_homeGeographicRegion, true))  //note here that since we are evaluating a global setting we use the home region to check for capability and not the real zone since we really want to display nothing
                        {
                            _isSoftFaxEnabledForAllPrinters = false;
                        }
                    }
                    // This check also runs when the user chose the value. A user-enabled SoftFax
                    // tile that is off by default therefore sets saveNeeded on every call.
                    if (!softFax.IsFeatureEnabledByDefault && _isSoftFaxEnabledForAllPrinters)//make sure that if the entitlement says to turn it on that we save that to the service layer.
                    {
                        softFax.IsFeatureChangedByUser = true;
                        softFax.IsFeatureEnabledByUser = true;
                        saveNeeded = true;
                    }
                }
                var smartTask = sortedTiles.GetTile("SmartTasks");
                if (smartTask != null)
                {
                    if (smartTask.IsFeatureChangedByUser)
                    {
                        _isSTenabledForAllPrinters = smartTask.IsFeatureEnabledByUser;
                    }
                    else
                    {
                        _isSTenabledForAllPrinters = true;
                        // For SmartTasks the write-back happens only when the user never changed
                        // the tile, unlike SoftFax above.
                        if (!smartTask.IsFeatureEnabledByDefault && _isSTenabledForAllPrinters)//make sure that if the entitlement says to turn it on that we save that to the service layer.
                        {
                            smartTask.IsFeatureChangedByUser = true;
                            smartTask.IsFeatureEnabledByUser = true;
                            saveNeeded = true;
                        }
                    }
                }
            }
            _logHelper?.LogExit(()=> $"ret SmartTask:{_isSTenabledForAllPrinters} SoftFax:{_isSoftFaxEnabledForAllPrinters}");
            return saveNeeded;
        }

        /// <summary>
        /// Builds the grid groups, meaning the grouped, non-command groups that are not in
        /// master-detail. It refreshes claim, private pickup, AP version, cloud scan and WFH state
        /// as the carousel builder does. It does not refresh entitlements, the print-anywhere flags
        /// or the SmartTasks and SoftFax flags, which keep their values from the last
        /// GetListAvailableFunctions call. A group is returned only if at least one of its items
        /// passes IsOkToDisplay.
        /// </summary>
        public async Task<List<IFunctionalGroupVm>> GetListAvailableGroups(IDeviceVm currentDevice)
        {
            if (AppItems == null)
            {
                // .Result blocks the calling thread until the app items are returned.
                AppItems = _appCaps.GetSupportedAppItems().Result;
            }

            _functionalGroups.Clear();

            if (LogonServiceActive.Instance != null)
            {
                // Login here is only a non-null AccessCode. There is no async check and no
                // entitlement reset, unlike GetListAvailableFunctions.
                _isUserLoggedIn = LogonServiceActive.Instance.AccessCode != null;
            }

            //get availablity information...
            //need to do this first to set what our Claimed printer state is
            await SetClaimedPrinter(currentDevice);
            await SetPrivatePickup(currentDevice);

            await SetShortcutSync(currentDevice);

            await SetAuthorizedPrinterVersion();

            // Cloud Scan entitlement
            await SetCloudScanEntitlement();

            SetClaimedPrinterToWFH(currentDevice);
            var gridGroups = _appCaps.AppItems.Groups.Where(gridGroup => gridGroup.IsGrouped == true && gridGroup.AreCommands == false && gridGroup.IsInMasterDetail == false);
            foreach (var theGroup in gridGroups)
            {
                // Groups that need a device are skipped when currentDevice is null; the other
                // groups are evaluated with a null device.
                if (theGroup.IsDeviceRequired == false || (theGroup.IsDeviceRequired && currentDevice != null))
                {
                    ObservableCollection<IDeviceFunctionVm> gridFunctions = new ObservableCollection<IDeviceFunctionVm>();
                    foreach (var appItem in theGroup.GroupedItems)
                    {
                        if (await IsOkToDisplay(appItem, currentDevice))
                        {
                            IExtensionCapabilitiesVm extCapabilityVm = GetExtCapabilityVm(appItem.Extension);
                            if (extCapabilityVm != null)
                            {
                                var command = extCapabilityVm.GetCommand(appItem.Command);
                                if (command != null)
                                {
                                    var title = extCapabilityVm.GetTitle(command);
                                    PageId pageId = PageId.None;
                                    Enum.TryParse(appItem.PageId, out pageId);
                                    // Grid functions get an empty SortId because SortedTiles does
                                    // not order them. There is no platform branch here, so Mac
                                    // items also need the extension command to appear.
                                    gridFunctions.Add(new DeviceFunctionVm(command.ImageResourceUri, title, command, appItem, pageId, string.Empty, currentDevice?.DeviceModel, _isPhone, _logHelper));
                                }
                                else
                                {
                                    _logHelper?.LogError(() => $" Failed to Find the command for {extCapabilityVm.KeyName}");
                                }
                            }
                            else
                            {
                                _logHelper?.LogError(() => $"Failed to find extension {appItem.Extension}");
                            }
                        }
                    }
                    if (gridFunctions.Count > 0)
                    {
                        _functionalGroups.Add(new FunctionalGroupVm(theGroup, gridFunctions));
                    }
                }
            }
            return _functionalGroups;

        }

        /// <summary>
        /// Builds the menu groups of one master-detail page: grouped items in master-detail whose
        /// IsMasterGroup equals forMasterGroup, ignoring case. It refreshes none of the device or
        /// user flags, so IsOkToDisplay uses whatever the last carousel or grid build set. Windows
        /// resolves extension commands, Mac builds bare functions, and other platforms add nothing.
        /// </summary>
        public async Task<List<IFunctionalGroupVm>> GetListAvailableMasterDetailGroups(IDeviceVm currentDevice, string forMasterGroup)
        {
            if (AppItems == null)
            {
                AppItems = _appCaps.GetSupportedAppItems().Result;
            }

            _masterDetailGroups.Clear();

            //this code block is used when the MasterDetail needs to draw the menu portion
            var gridGroups = _appCaps.AppItems.Groups.Where(gridGroup => gridGroup.IsGrouped == true && gridGroup.IsInMasterDetail == true && (gridGroup.IsMasterGroup?.ToLower().Equals(forMasterGroup?.ToLower()) ?? false));
            foreach (var theGroup in gridGroups)
            {
                if (theGroup.IsDeviceRequired == false || (theGroup.IsDeviceRequired && currentDevice != null))
                {
                    ObservableCollection<IDeviceFunctionVm> gridFunctions = new ObservableCollection<IDeviceFunctionVm>();
                    foreach (var appItem in theGroup.GroupedItems)
                    {
                        if (await IsOkToDisplay(appItem, currentDevice))
                        {
                            if (_os == HP_Platform.Windows)
                            {
                                IExtensionCapabilitiesVm extCapabilityVm = GetExtCapabilityVm(appItem.Extension);
                                if (extCapabilityVm != null)
                                {
                                    var command = extCapabilityVm.GetCommand(appItem.Command);
                                    if (command != null)
                                    {
                                        var title = extCapabilityVm.GetTitle(command);
                                        PageId pageId = PageId.None;
                                        Enum.TryParse(appItem.PageId, out pageId);
                                        gridFunctions.Add(new DeviceFunctionVm(command.ImageResourceUri, title, command, appItem, pageId, string.Empty, currentDevice?.DeviceModel, _isPhone, _logHelper));
                                    }
                                    else
                                    {
                                        _logHelper?.LogError(() => $" Failed to Find the command for {extCapabilityVm.KeyName}");
                                    }
                                }
                                else
                                {
                                    _logHelper?.LogError(() => $"Failed to find extension {appItem.Extension}");
                                }
                            }
                            else if (_os == HP_Platform.Mac)
                            {
                                    PageId pageId = PageId.None;
                                    Enum.TryParse(appItem.PageId, out pageId);
                                    // On Mac the function carries only the app item and page id,
                                    // with no image, title or command.
                                    gridFunctions.Add(new DeviceFunctionVm(null, string.Empty, null, appItem, pageId, string.Empty, currentDevice?.DeviceModel, _isPhone, _logHelper));
                            }
                        }
                    }
                    if (gridFunctions.Count > 0)
                    {
                        _masterDetailGroups.Add(new FunctionalGroupVm(theGroup, gridFunctions));
                    }
                }
            }
            return _masterDetailGroups;
        }

        /// <summary>
        /// Uses the same group filter as GetListAvailableMasterDetailGroups, but builds every
        /// passing item from the app item alone, with no extension lookup, on every platform. It
        /// clears and returns the same _masterDetailGroups list that the other method returns.
        /// </summary>
        public async Task<List<IFunctionalGroupVm>> GetListAvailableMasterDetailGroupItems(IDeviceVm currentDevice, string forMasterGroup)
        {
            if (AppItems == null)
            {
                AppItems = _appCaps.GetSupportedAppItems().Result;
            }

            _masterDetailGroups.Clear();

            //this code block is used when the MasterDetail displays items when they are already on that page
            //it is used by All on touch tablets
            //by adding the apps in the current group forMasterGroup
            var gridGroups = _appCaps.AppItems.Groups.Where(gridGroup => gridGroup.IsGrouped == true && gridGroup.IsInMasterDetail == true && (gridGroup.IsMasterGroup?.ToLower().Equals(forMasterGroup?.ToLower()) ?? false));
            foreach (var theGroup in gridGroups)
            {
                if (theGroup.IsDeviceRequired == false || (theGroup.IsDeviceRequired && currentDevice != null))
                {
                    ObservableCollection<IDeviceFunctionVm> gridFunctions = new ObservableCollection<IDeviceFunctionVm>();
                    foreach (var appItem in theGroup.GroupedItems)
                    {
                        if (await IsOkToDisplay(appItem, currentDevice))
                        {
                            PageId pageId = PageId.None;
                            Enum.TryParse(appItem.PageId, out pageId);
                            gridFunctions.Add(new DeviceFunctionVm(null, string.Empty, null, appItem, pageId, string.Empty, currentDevice?.DeviceModel, _isPhone, _logHelper));
                        }
                    }
                    if (gridFunctions.Count > 0)
                    {
                        _masterDetailGroups.Add(new FunctionalGroupVm(theGroup, gridFunctions));
                    }
                }
            }
            return _masterDetailGroups;
        }

        /// <summary>
        /// Get the IExtensionCommand based on the pageId.
        /// </summary>
        /// <param name="pageId">The Id of the requested page.</param>
        /// <returns>The command that matches the given name or null if that command is not found.</returns>
        public IExtensionCommand GetCommandFromPageId(PageId pageId)
        {
            // Searches the extensions in order and takes the first command with this page type; no
            // later extension is searched once one matches. The command is kept only if some
            // supported app item names it, either by PageId text or by Command equal to KeyName.
            // Example: a command for PageId.SoftFax is returned only when AppItemsList holds an
            // item whose PageId is "SoftFax" or whose Command is that command's KeyName.
            long start = DateTime.Now.Ticks;
            IExtensionCommand foundCommand = null;
            if (_appCaps?.ExtensionCapabilities != null)
            {
                foreach (var extCap in _appCaps.ExtensionCapabilities)
                {
                    foundCommand = extCap.Commands.FirstOrDefault(c => c.CommandPageType == pageId);
                    if (foundCommand != null)
                    {
                        _logHelper?.LogInfo(LogLevel.Info, () => $"GetCommandFromPageId command for PageId={pageId}");
                        break;
                    }
                }
            }
            if (foundCommand == null)
            {
                _logHelper?.LogError(() => $"Failed to find command for PageId={pageId}");
            }
            else
            {
                bool supported = false;
                foreach(var appItem in _appCaps.AppItemsList)
                {
                    if(appItem.PageId == foundCommand.CommandPageType.ToString() || appItem.Command == foundCommand.KeyName)
                    {
                        supported = true;
                        break;
                    }
                }
                if(!supported)
                {
                    foundCommand = null;
                    _logHelper?.LogError(() => $"Failed to find SUPPORTED command for PageId={pageId}");
                }
            }
            _logHelper?.LogTiming("done with GetCommandFromPageId", start);
            return foundCommand;

        }

        /// <summary>
        /// Get the IExtensionCommand fromthe given Command Key name.
        /// </summary>
        /// <param name="commandName">The name of the command.</param>
        /// <returns>The command that matches the given commandName or null if that command is not found.</returns>
        public IExtensionCommand GetCommandFromCommandKeyName(string commandName)
        {
            // Returns the first command whose KeyName equals commandName exactly (an ordinal,
            // case-sensitive comparison), from the first extension that has one. Unlike
            // GetCommandFromPageId, it does not check the supported app items, so a command with
            // no catalogue entry is still returned.
            long start = DateTime.Now.Ticks;
            IExtensionCommand foundCommand = null;
            if (_appCaps?.ExtensionCapabilities != null)
            {
                foreach (var extCap in _appCaps.ExtensionCapabilities)
                {
                    var commandFound = extCap.Commands.Where(cmd => cmd.KeyName.Equals(commandName));
                    var cmds = commandFound as IList<IExtensionCommand> ?? commandFound.ToList();
                    if (cmds.Any())
                    {
                        foundCommand = cmds.FirstOrDefault();
                        _logHelper?.LogInfo(LogLevel.Info, () => "found result:" + foundCommand.KeyName);
                        break;
                    }
                }
            }
            if (foundCommand == null)
            {
                _logHelper?.LogError(() => "Failed to find command for commandName=" + commandName);
            }
            _logHelper?.LogTiming("done with GetCommandFromCommandKeyName", start);
            return foundCommand;
        }

        public IExtensionCommand GetSpecifiedCommandForGroup(string groupName, string commandName)
        {
            // Finds the item whose Command is commandName in the first group whose ResourceId
            // equals groupName. The item is dropped if office mode disables it or, outside office
            // mode, if IsEnabled is false. The command is then resolved by name across all
            // extensions. Only these enablement checks apply, not the IsOkToDisplay rules, and the
            // lookup runs only if ExtensionCapabilities is non-null at that point.
            long start = DateTime.Now.Ticks;

            IExtensionCommand foundCommand = null;
            if (_appCaps.ExtensionCapabilities == null)
            {
                var resultGrpFunctions = _appCaps.GetSupportedAppItems().Result;
            }
            // Only the first matching group and the first matching item are used. A null AppItems
            // yields no item and therefore a null command.
            var foundAppItem = _appCaps.AppItems?.Groups.Where(groups => groups.ResourceId.Equals(groupName)).FirstOrDefault()
                ?.GroupedItems.Where(item => item.Command.Equals(commandName)).FirstOrDefault();

            if (foundAppItem != null)
            {
                if (_devSettings.IsOfficeModeOn)
                {
                    if ((bool)foundAppItem.IsDisableForOfficeMode)
                    {
                        foundAppItem = null;
                    }
                }
                else if (foundAppItem.IsEnabled == false)
                {
                    foundAppItem = null;
                }
            }
            if (foundAppItem != null)
            {
                _logHelper?.LogInfo(LogLevel.Info, ()=> "found appItem that match Command:" + commandName);

            }

            if (foundAppItem != null && _appCaps.ExtensionCapabilities != null)
            {
                foundCommand = GetCommandFromCommandKeyName(commandName);
            }
            _logHelper?.LogTiming("done with GetSpecifiedCommandForGroup", start);

            return foundCommand;
        }

        /// <summary>
        /// Prepares the stored SortedTiles for the personalization view by overlaying each
        /// catalogue item's visibility, title, description and colours onto its tile.
        /// currentRegion, not the home region, is what the per-region toggles are checked against.
        /// Returns null when no tiles are stored, and no overlay happens in that case.
        /// </summary>
        public async Task<SortedTiles> GetListToPersonalize(string currentRegion)
        {
            _logHelper?.LogEnter();
            if (AppItems == null)
            {
                AppItems = await _appCaps.GetSupportedAppItems();
            }

            //get current sorted tile setup
            var firstGroup = _appCaps.AppItems.Groups.Where(functionGroup =>
                functionGroup.IsGrouped == false && functionGroup.AreCommands == false);
            IList<Group> enumerable = firstGroup as IList<Group> ?? firstGroup.ToList();
            Group theGroup = enumerable.FirstOrDefault();
            _logHelper?.LogInfo(LogLevel.Info, () => $"found {enumerable.Count()}");
            SortedTiles sortTilesList = await _appCaps.GetSortedTiles();
            if (sortTilesList != null)
            {
                foreach (var st in sortTilesList.Tiles)
                {
                    // For the FunTile and Dsp tiles, HideInPersonalize is set to whether the
                    // user's organization is SMB; UpdateSupportedToggle then hides their toggles
                    // when it is true.
                    if (st.SortId == "FunTile" || st.SortId == "Dsp")
                    {
                        st.HideInPersonalize = UserOrgs.IsUserOrgSmb;
                    }
                }
            }
            if (theGroup != null && sortTilesList != null)
            {
                //overlay current sortTiles data onto the appItems list so it can be sent to the view
                foreach (var appItem in theGroup.GroupedItems)
                {
                    // On Windows, an item without an extension wrapper or command gets no overlay,
                    // and its tile keeps its stored values.
                    if (_os == HP_Platform.Windows)
                    {
                        IExtensionCapabilitiesVm extCapabilityVm = GetExtCapabilityVm(appItem.Extension);
                        if (extCapabilityVm != null)
                        {
                            var command = extCapabilityVm.GetCommand(appItem.Command);
                            if (command != null)
                            {
                                var title = extCapabilityVm.GetTitle(command);
                                var description = extCapabilityVm.GetDescription(command);
                                UpdateSupportedToggle(currentRegion, sortTilesList, appItem, title, description);
                            }
                        }
                    }
                    else if (_os == HP_Platform.Mac)
                    {
                        // Mac skips items whose DisableForMac text is "true" in any letter case; a
                        // null value counts as not disabled.
                        if (appItem.DisableForMac == null ||
                            !(appItem.DisableForMac).Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            UpdateSupportedToggle(currentRegion, sortTilesList, appItem, string.Empty, string.Empty);
                        }
                    }
                }
            }

            _logHelper?.LogExit(()=> $"ret {sortTilesList}");
            return sortTilesList;
        }


        /// <summary>
        /// Writes one item's state onto the first tile with the same SortId; items without a SortId
        /// or a matching tile are ignored. A tile whose item fails the office-mode or enabled check
        /// is hidden and receives no colours. Otherwise HideInPersonalize hides the tile, or else
        /// HidePerRegion hides it when the region check fails. With neither, IsToggleHidden keeps
        /// its stored value.
        /// </summary>
        private void UpdateSupportedToggle(string currentRegion, SortedTiles sortTilesList, AppItem appItem, string title, string desc)
        {
            if (appItem != null && !String.IsNullOrEmpty(appItem.SortId))
            {
                var match = sortTilesList.Tiles.Where(st => st.SortId == appItem.SortId);
                if (match != null && match.Count() >= 1)
                {
                    var mt = match.First();
                    if (!IsOkToDisplayPersonalizeTile(appItem))
                    {
                        mt.IsToggleHidden = true;
                        return;
                    }
                    else
                    {
                        if (mt.HideInPersonalize)
                        {
                            mt.IsToggleHidden = true;
                        }
                        else if (mt.HidePerRegion)
                        {
                            mt.IsToggleHidden = !CheckSupportedRegions(appItem, currentRegion);
                        }
                        // A tile with a ResourceId keeps its own title; only tiles without one
                        // take the extension title, which is empty on Mac.
                        if (String.IsNullOrEmpty(mt.ResourceId))
                        {
                            mt.Title = title;
                        }
                        mt.Description = desc;
                    }
                    // Colour, glyph, image and text colour are copied for every tile that passed
                    // the enablement check, whether or not its toggle ends up hidden.
                    mt.TileColor = appItem.TileColorString;
                    mt.TileGlyph = appItem.TileGlyphString;
                    mt.TileImage = appItem.TileImageValue;
                    mt.TextColor = appItem.TextColorString;
                }
            }
        }
        /// <summary>
        /// Saves through _appCaps, and raises TilesPersonalizedMessage only when the save reports
        /// success and publishEvent is true. A failed save raises nothing.
        /// </summary>
        public async Task UpdatePersonalizeTiles(SortedTiles oldTiles, SortedTiles newTiles, Dictionary<int, FunctionTile> hiddenTiles, bool publishEvent = false)
        {
            if (await _appCaps.UpdateTiles(oldTiles, newTiles, hiddenTiles))
            {
                if (publishEvent)
                {
                    TilesPersonalizedMessage(this, newTiles);
                }
            }
        }

        public async Task<SortedTiles> ReadSortedTilesList()
        {
            return await _appCaps.GetSortedTiles();
        }

        /// <summary>
        /// Stores the caller-computed region, carousel, device and user facts that IsOkToDisplay
        /// and the region checks read, then marks the prerequisites as set. It must be called
        /// before any list builder, because until then every item is rejected. Values are not
        /// validated, and a later call simply overwrites them.
        /// </summary>
        public void SetPrerequisites(
            string homeGeographicRegionUpper, 
            int countOfCarouselItems, 
            Setting virtualAlertPromoOptinSetting, 
            IAutoReplenishmentService autoReplenishmentService, 
            IConnectionHelper connectionHelper, 
            bool isWebCamPresent, 
            bool doesDeviceSupportFaxAndIsEnabled, 
            bool isCurrentRegionIiSupported, 
            bool isCurrentRegionHpcSupported, 
            bool isAnyWizardSupported, 
            bool isGen2OrUcdePrinter, 
            bool isLegacyUser, 
            bool isUserOnboardingComplete,
            bool isDeviceWithShortcutSync,
            Setting printerPrivacyUpdateUrlSetting,
            bool isUserOrgSMB)
        {
            _homeGeographicRegion = homeGeographicRegionUpper;
            _countOfCarouselItems = countOfCarouselItems;
            _virtualAlertPromoOptinSetting = virtualAlertPromoOptinSetting;
            _autoReplenishmentService = autoReplenishmentService;
            _connectionHelper = connectionHelper;
            _isWebcamPresent = isWebCamPresent;
            _doesDeviceSupportFaxAndIsEnabled = doesDeviceSupportFaxAndIsEnabled;
            _isCurrentRegionHpcSupported = isCurrentRegionHpcSupported;
            _isCurrentRegionIiSupported = isCurrentRegionIiSupported;
            _isAnyWizardSupported = isAnyWizardSupported;

            _isGen2OrUcdePrinter = isGen2OrUcdePrinter;
            _isLegacyUser = isLegacyUser;
            _isUserOnboardingComplete = isUserOnboardingComplete;

            _isDeviceWithShortcutSync = isDeviceWithShortcutSync;

            _printerPrivacyUpdateUrlSetting = printerPrivacyUpdateUrlSetting;

            _isSMBUser = isUserOrgSMB;

            _preReqSet = true;
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"SetPrerequisites count:{countOfCarouselItems} region:{_homeGeographicRegion}, ii:{isCurrentRegionIiSupported}, hpc:{isCurrentRegionHpcSupported}" +
                                                      $"gen2ucde:{isGen2OrUcdePrinter} legacy:{isLegacyUser} user:{isUserOnboardingComplete} sync:{isDeviceWithShortcutSync} smb:{isUserOrgSMB}");

        }

        /// <summary>
        /// Decides whether one catalogue item may be shown for deviceVm, and sets the item's
        /// IsLocked flag as a side effect. The item must pass a fixed chain of tests, each of the
        /// form !flag || condition, so an item that does not set a flag skips that test. Several
        /// tests also pass when the item needs no device and none is given. After the chain come
        /// the lock rules, the SmartSecurity entitlement rule and overrides for a few named
        /// commands.
        /// </summary>
        private async Task<bool> IsOkToDisplay(AppItem appItem, IDeviceVm deviceVm)
        {
            if (!_preReqSet)
            {
                _logHelper?.LogError("PreReqs have not been set this call will fail");
                return false;
            }
            bool okToAdd = false;
            // testNum starts at 1 and gains one per test passed. The entitlement test adds two. An
            // item that passes everything reaches 44 just before okToAdd is set. Adding, removing
            // or reordering a test shifts every later value, including the 43 checked in the
            // fallback below.
            int testNum = 1;
            if (appItem != null)
            {
                bool enabled = false;
                // In office mode only IsDisableForOfficeMode decides; IsEnabled and the
                // per-platform disable flags are not consulted.
                if(_devSettings.IsOfficeModeOn)
                {
                    if (appItem.IsDisableForOfficeMode == false)
                    {
                        enabled = true;
                    }
                }
                else if (appItem.IsEnabled == true)
                {
                    enabled = true;

                    //need to add the option to disable between windows and mac builds to this scheme if we want to support this. For uom we do not need this right now
                    if(_os == HP_Platform.Mac && appItem.IsDisableForMac)
                    {
                        enabled = false;
                    }
                    if(_os == HP_Platform.Windows && appItem.IsDisableForWin)
                    {
                        enabled = false;
                    }
                }
                if (enabled)
                {
                    testNum++;
                    // Only Arm64 blocks an IsDisableOnArm item, and _processor keeps its default
                    // when no ISystemInfo was supplied.
                    if (appItem.IsDisableOnArm == false || ( appItem.IsDisableOnArm == true && _processor != Processor.Arm64))
                    {
                        testNum++;
                        // An entitled item needs entitlements in use, completed onboarding and a
                        // non-base user. Example: an HP+ user after onboarding passes, but the
                        // same user fails before entitlements have loaded, because
                        // _usingEntitlements is still false.
                        if (!appItem.IsEntitled || (appItem.IsEntitled && _usingEntitlements && _isUserOnboardingComplete && !_isCurrentUserBase))//this is the equivalent of ArePrequisitesMet in gotham
                        {
                            testNum++;
                            testNum++;
                            // A device-required item needs both a device VM and its DeviceModel; a
                            // VM without a model fails here.
                            if (!appItem.IsDeviceRequired || (appItem.IsDeviceRequired && deviceVm != null && deviceVm.DeviceModel != null))
                            {
                                testNum++; // This belongs in ArePrerequisitesMet
                                if (!appItem.IsPrinterPrivacyUpdateUrlExists || (appItem.IsPrinterPrivacyUpdateUrlExists && CheckPrinterPrivacyUrlExists()))
                                {
                                    testNum++;
                                    // An IsDisableForUsbPrinter item passes only if it also sets
                                    // IsDeviceRequired and the device reports a network
                                    // connection. Comparing with true treats a missing model as
                                    // not connected.
                                    if (!appItem.IsDisableForUsbPrinter || (appItem.IsDeviceRequired && appItem.IsDisableForUsbPrinter && deviceVm?.DeviceModel?.IsNetworkConnected == true))
                                    {
                                        testNum++;
                                        // Likewise, an IsGen2OrUcdeDeviceRequired item must also
                                        // set IsDeviceRequired. The gen2/UCDE fact comes from
                                        // SetPrerequisites, not from deviceVm.
                                        if (!appItem.IsGen2OrUcdeDeviceRequired || (appItem.IsDeviceRequired && appItem.IsGen2OrUcdeDeviceRequired && _isGen2OrUcdePrinter))
                                        {
                                            testNum++;
                                            // A remote-only item passes when it needs no device
                                            // and none is given, or when CheckIsRemotePrinter
                                            // accepts the device.
                                            if (!appItem.IsEnableOnlyForRemotePrinter || ((!appItem.IsDeviceRequired && deviceVm == null) || (appItem.IsEnableOnlyForRemotePrinter && CheckIsRemotePrinter(deviceVm))))
                                            {
                                                testNum++;
                                                // The inverse rule: it passes with no device for
                                                // device-less items, or when a device model exists
                                                // and is not a cloud-push remote printer.
                                                if (!appItem.IsDisableForRemotePrinter
                                                    || ((!appItem.IsDeviceRequired && deviceVm == null) || (appItem.IsDisableForRemotePrinter && (deviceVm?.DeviceModel != null && appItem.IsDisableForRemotePrinter && !CheckIsRemotePrinter(deviceVm)))))//this bit should not be needed, but is here just to be consistent with gotham ParCarouselvm.cs
                                                {
                                                    testNum++;
                                                    // May query the printer through CheckIsYetiPrinter,
                                                    // which records a positive answer on the device
                                                    // model.
                                                    if ((!appItem.IsDisableForYetiPrinter || (!appItem.IsDeviceRequired && deviceVm == null) || (appItem.IsDisableForYetiPrinter && !(await CheckIsYetiPrinter(deviceVm)))))
                                                    {
                                                        testNum++;
                                                        if (!appItem.IsPiwSupportRequired || ((!appItem.IsDeviceRequired && deviceVm == null) || (appItem.IsPiwSupportRequired && deviceVm?.DeviceModel != null && deviceVm.DeviceModel.IsPrinterInstallWizardSupported)))
                                                        {
                                                            testNum++;
                                                            // A fax item must also set IsDeviceRequired, and
                                                            // whether the device supports and has enabled fax
                                                            // comes from SetPrerequisites.
                                                            if (!appItem.IsFaxSupportRequired || (appItem.IsDeviceRequired && appItem.IsFaxSupportRequired && _doesDeviceSupportFaxAndIsEnabled))
                                                            {
                                                                testNum++;
                                                                // An inkjet-disabled item passes only on toner
                                                                // devices, or with no device when none is needed.
                                                                if (!appItem.IsDisableForInkjet || ((!appItem.IsDeviceRequired && deviceVm == null) || (appItem.IsDeviceRequired && appItem.IsDisableForInkjet && deviceVm?.DeviceModel?.IsTonerDevice == true)))
                                                                {
                                                                    testNum++;
                                                                    // Region tests here use the home region stored by
                                                                    // SetPrerequisites, never a current region.
                                                                    if (!appItem.IsSupportedRegionsOnly || (appItem.IsSupportedRegionsOnly && appItem.IsCurrentRegionSupported(_homeGeographicRegion)))
                                                                    {
                                                                        testNum++;
                                                                        if (!appItem.IsEnabledForHpcRegion || (appItem.IsEnabledForHpcRegion && _isCurrentRegionHpcSupported))
                                                                        {
                                                                            testNum++;
                                                                            // An Instant Ink region item passes either through
                                                                            // entitlements (the item uses entitlements,
                                                                            // entitlements are active and onboarding is
                                                                            // complete) or when the home region supports Instant
                                                                            // Ink.
                                                                            if (!appItem.IsEnabledForIInkRegion || ((appItem.IsEnabledForIInkRegion && appItem.IsUsingEntitlements && _usingEntitlements && _isUserOnboardingComplete) || (appItem.IsEnabledForIInkRegion && _isCurrentRegionIiSupported)))
                                                                            {
                                                                                testNum++;
                                                                                // An Instant Ink device item passes with no device
                                                                                // for device-less items, through the same
                                                                                // entitlement path, or when IsIiCapablePrinter
                                                                                // accepts the device.
                                                                                if (!appItem.IsInstantInkCapableDeviceRequired || ((!appItem.IsDeviceRequired && deviceVm == null) || ((appItem.IsInstantInkCapableDeviceRequired && appItem.IsUsingEntitlements && _usingEntitlements && _isUserOnboardingComplete) || (appItem.IsInstantInkCapableDeviceRequired && IsIiCapablePrinter(deviceVm)))))
                                                                                {
                                                                                    testNum++; //this is also in ArePrequisities
                                                                                    // Hides the item exactly when there is an Instant
                                                                                    // Ink capable printer in a supported region, unless
                                                                                    // the entitlement path applies. Example: a capable
                                                                                    // printer, a supported region and no entitlements
                                                                                    // give false; the same printer in an unsupported
                                                                                    // region gives true.
                                                                                    if (!appItem.IsDisableForIIRegionIfNoDeviceOrIiCapableDevice || ((appItem.IsDisableForIIRegionIfNoDeviceOrIiCapableDevice && appItem.IsUsingEntitlements && _usingEntitlements && _isUserOnboardingComplete) || (appItem.IsDisableForIIRegionIfNoDeviceOrIiCapableDevice && (deviceVm?.DeviceModel == null || !IsIiCapablePrinter(deviceVm) || (IsIiCapablePrinter(deviceVm) && !_isCurrentRegionIiSupported)))))
                                                                                    {
                                                                                        testNum++;
                                                                                        // This flag and the SoftFax flag below come from
                                                                                        // UpdateServiceTiles, so they reflect the last
                                                                                        // carousel build.
                                                                                        if (!appItem.IsShowWhenSmartTasksEnabled || (appItem.IsShowWhenSmartTasksEnabled && _isSTenabledForAllPrinters))
                                                                                        {
                                                                                            testNum++;
                                                                                            if (!appItem.IsShowWhenSoftFaxEnabled || (appItem.IsShowWhenSoftFaxEnabled && _isSoftFaxEnabledForAllPrinters))
                                                                                            {
                                                                                                testNum++;
                                                                                                if (!appItem.IsAnyWizardSupportRequired || (appItem.IsAnyWizardSupportRequired && _isAnyWizardSupported))
                                                                                                {
                                                                                                    testNum++;
                                                                                                    if (!appItem.IsWebCamRequired || (appItem.IsWebCamRequired && _isWebcamPresent))
                                                                                                    {
                                                                                                        testNum++;
                                                                                                        // Logged in here means both a login and completed
                                                                                                        // onboarding.
                                                                                                        if (!appItem.IsLoginRequired || (appItem.IsLoginRequired && _isUserLoggedIn && _isUserOnboardingComplete))
                                                                                                        {
                                                                                                            testNum++;
                                                                                                            // Claim, owner and private pickup state come from
                                                                                                            // SetClaimedPrinter and SetPrivatePickup, run
                                                                                                            // earlier by the builder.
                                                                                                            if (!appItem.IsClaimPrinterRequired || (appItem.IsClaimPrinterRequired && _isClaimedPrinter))
                                                                                                            {
                                                                                                                testNum++;
                                                                                                                if (!appItem.IsPrivatePickupOnRequired || (appItem.IsPrivatePickupOnRequired && _isPrivatePickupOn))
                                                                                                                {
                                                                                                                    testNum++;
                                                                                                                    if (!appItem.IsHideWhenPrivatePickupOn || (appItem.IsHideWhenPrivatePickupOn && !_isPrivatePickupOn))
                                                                                                                    {
                                                                                                                        testNum++;
                                                                                                                        // The two HP+ tests mirror each other: one needs a
                                                                                                                        // non-base user and the other a base user, so an
                                                                                                                        // item that sets both flags can never pass.
                                                                                                                        if (!appItem.IsEnableForUcdeHPPlusUser || (appItem.IsEnableForUcdeHPPlusUser && !_isCurrentUserBase))
                                                                                                                        {
                                                                                                                            testNum++;
                                                                                                                            if (!appItem.IsDisableForUcdeHPPlusUser || (appItem.IsDisableForUcdeHPPlusUser && _isCurrentUserBase))
                                                                                                                            {
                                                                                                                                testNum++;
                                                                                                                                // DeviceModel.IsSmartSecuritySupported can be
                                                                                                                                // rewritten by the SmartSecurity rule after this
                                                                                                                                // chain, which changes this test's outcome on later
                                                                                                                                // calls for the same device.
                                                                                                                                if (!appItem.IsSmartSecuritySupported || (appItem.IsSmartSecuritySupported && (deviceVm?.DeviceModel != null && deviceVm.DeviceModel.IsSmartSecuritySupported)))
                                                                                                                                {
                                                                                                                                    testNum++;
                                                                                                                                    if (!appItem.IsOwnerRequired || (appItem.IsOwnerRequired && _isOwner))
                                                                                                                                    {
                                                                                                                                        testNum++;
                                                                                                                                        if (!appItem.IsEnableForYetiPrinter || (appItem.IsEnableForYetiPrinter && await CheckIsYetiPrinter(deviceVm)))
                                                                                                                                        {
                                                                                                                                            testNum++;
                                                                                                                                            if (!appItem.IsPrivatePickupCapRequired || (appItem.IsPrivatePickupCapRequired && _isPrivatePickupCapable))
                                                                                                                                            {
                                                                                                                                                testNum++;
                                                                                                                                                // Both AP flags stay false until
                                                                                                                                                // SetAuthorizedPrinterVersion succeeds, so both AP
                                                                                                                                                // tests pass before then.
                                                                                                                                                if (!appItem.IsDisableForAPv1 || (appItem.IsDisableForAPv1 && !_isAPv1))
                                                                                                                                                {
                                                                                                                                                    testNum++;
                                                                                                                                                    if (!appItem.IsDisableForAPv2OrHigher || (appItem.IsDisableForAPv2OrHigher && !_isAPv2OrHigher))
                                                                                                                                                    {
                                                                                                                                                        testNum++;
                                                                                                                                                        if (!appItem.IsEnableForDeviceWithShortcutSync || (appItem.IsEnableForDeviceWithShortcutSync && _isDeviceWithShortcutSync))
                                                                                                                                                        {
                                                                                                                                                            testNum++;
                                                                                                                                                            if (!appItem.IsDisableforConnectAnywhereOnly || (appItem.IsDisableforConnectAnywhereOnly && !_isConnectAnywhereOnly))
                                                                                                                                                            {
                                                                                                                                                                testNum++;
                                                                                                                                                                 if (!appItem.IsDisableforPOTGUnAvailable || (appItem.IsDisableforPOTGUnAvailable && _isPOTGAvailable))
                                                                                                                                                                {
                                                                                                                                                                    testNum++;

                                                                                                                                                                    if (!appItem.IsEnableWhenCloudScanEntitlementPresent || (appItem.IsEnableWhenCloudScanEntitlementPresent &&  _isUserHasCloudScanEntitlement ))
                                                                                                                                                                    {
                                                                                                                                                                        testNum++;
                                                                                                                                                                        if (!appItem.IsDisableForSMBUsers || (appItem.IsDisableForSMBUsers && !_isSMBUser))
                                                                                                                                                                        {
                                                                                                                                                                            testNum++;
                                                                                                                                                                            // Three cases pass: a smart-click printer with a
                                                                                                                                                                            // smart-click item; a smart-click printer with a
                                                                                                                                                                            // non-smart-click item that is not hidden for smart
                                                                                                                                                                            // click; or a non-smart-click printer (including no
                                                                                                                                                                            // device, or any platform but Windows) with a
                                                                                                                                                                            // non-smart-click item. A smart-click item therefore
                                                                                                                                                                            // shows only with a Windows smart-click printer.
                                                                                                                                                                            if ((CheckIsSmartClickPrinter(deviceVm) && appItem.IsSmartClickEnabled) ||
                                                                                                                                                                                ((CheckIsSmartClickPrinter(deviceVm) && appItem.IsSmartClickEnabled == false && appItem.IsHideWhenSmartClickPrinter == false) || CheckIsSmartClickPrinter(deviceVm) == false && appItem.IsSmartClickEnabled == false))
                                                                                                                                                                            {
                                                                                                                                                                                testNum++;
                                                                                                                                                                                if (!appItem.IsDisableForWFH || (appItem.IsDisableForWFH && !_isWFH))
                                                                                                                                                                                {
                                                                                                                                                                                    testNum++;
                                                                                                                                                                                    // This is the last test. Failing it alone leaves
                                                                                                                                                                                    // testNum at 43, which the carousel fallback below
                                                                                                                                                                                    // uses.
                                                                                                                                                                                    if (!appItem.IsHideWhenPlusSelected || (appItem.IsHideWhenPlusSelected && deviceVm != null && deviceVm.DeviceModel != null))
                                                                                                                                                                                    {
                                                                                                                                                                                        testNum++;
                                                                                                                                                                                        okToAdd = true;
                                                                                                                                                                                    }
                                                                                                                                                                                }
                                                                                                                                                                            }

                                                                                                                                                                        }
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Lock rules for items that are shown. Example: a lockable item, a non-legacy user who
            // is not logged in, home region "GB" and no earlier login give IsLocked true; the same
            // case with home region "CN" gives false.
            if (okToAdd)
            {
                bool isUserLoggedIn = _isUserLoggedIn && _isUserOnboardingComplete;
                if (appItem.IsLockedWhenNoLogin && !isUserLoggedIn)
                {
                    appItem.IsLocked = true;
                }
                else if (appItem.IsLockable && !_isLegacyUser && !isUserLoggedIn)
                {
                    if (_homeGeographicRegion == "CN")
                    {
                        appItem.IsLocked = false;
                    }
                    else if (_hasLoggedInBefore)
                    {
                        appItem.IsLocked = false;
                    }
                    else
                    {
                        appItem.IsLocked = true;
                    }
                }
                else
                {
                    appItem.IsLocked = false;
                }
            }
            // With entitlements active and onboarding complete, SmartSecurity also needs the
            // security entitlement and a device model. The outcome is written back to the model's
            // IsSmartSecuritySupported, which the chain's smart-security test reads on later
            // calls.
            if (okToAdd && _usingEntitlements && _isUserOnboardingComplete && appItem.Command == "SmartSecurity")
            {
                if (!_showSecurity)
                {
                    okToAdd = false;
                }
                else if (deviceVm?.DeviceModel == null)
                {
                    okToAdd = false;
                }

                if (deviceVm?.DeviceModel != null)
                {
                    deviceVm.DeviceModel.IsSmartSecuritySupported = okToAdd;
                }
            }

            // Overrides for rejected items. A rejected SmartSecurity item shows only when the
            // developer custom feature IsTestSecurityBadges is on. HpcSignOut shows in an HPC
            // region for a logged-in user who has not finished onboarding, which is a case the
            // login test rejects.
            if (!okToAdd)
            {
                //override - for Testing enable test badge on carousel item via devSet toggle
                if (appItem.Command.Equals("SmartSecurity"))
                {
                    okToAdd = (_devSettings?.IsCustomFeatureEnabled("IsTestSecurityBadges") ?? false);
                }

                if (appItem.Command.Equals("HpcSignOut") && _isCurrentRegionHpcSupported && _isUserLoggedIn && !_isUserOnboardingComplete)
                {
                    okToAdd = true;
                }

                // testNum shows how far the item got. Examples: an item disabled in the catalogue
                // logs 1, one rejected on Arm64 logs 2, one failing the entitlement test logs 3,
                // and one failing the device test logs 5.
                string logStr = string.Format("IsOkToDisplay({0}) failed testNum = {1}", appItem.Command, testNum);
                _logHelper?.LogInfo(LogLevel.Info, logStr);

                // 43 means every test passed except the final one, so only a missing device
                // blocked the item. When the carousel holds at most one item, such items are shown
                // anyway.
                if (testNum == 43 && _countOfCarouselItems <= 1 && appItem.IsShowWhenOnlyPlusInCarousel)
                {
                    okToAdd = true;
                }

                // Only logs diagnostics for rejected file-picker items; okToAdd is not changed.
                if (!okToAdd && appItem.PageId != null && appItem.PageId.Contains("FilePicker") && deviceVm != null && deviceVm.DeviceModel != null)
                {
                    _logHelper?.LogInfo(LogLevel.Verbose, () => $"{appItem.PageId} rp:{deviceVm.DeviceModel.IsRemotePrinter} " +
                                             "gen:" + (deviceVm.DeviceModel.PlatformIdSpecified ? deviceVm.DeviceModel.PlatformId.ToString() : "unknown"));

                }
            }
            return okToAdd;
        }


        /// <summary>
        /// The lighter check used for personalization: only office mode and the enabled flag, with
        /// none of the device, region or user tests from IsOkToDisplay.
        /// </summary>
        private bool IsOkToDisplayPersonalizeTile(AppItem appItem)
        {
            bool ret = false;
            if (appItem != null)
            {
                if (_devSettings.IsOfficeModeOn)
                {
                    if (appItem.IsDisableForOfficeMode == false)
                    {
                        ret = true;
                    }
                }
                else if (appItem.IsEnabled == true)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// A remote printer needs a RemotePrinter object and cloud push support, plus either
        /// IsRemotePrinter or IsRemoteOnly on the model. Comparing with true makes any missing
        /// piece count as false.
        /// </summary>
        private bool CheckIsRemotePrinter(IDeviceVm deviceVm)
        {
            if (deviceVm?.DeviceModel?.IsRemotePrinter == true && deviceVm?.RemotePrinter != null && deviceVm?.DeviceModel?.IsCloudPushSupported == true)
            {
                return true;
            }
            if (deviceVm?.DeviceModel?.IsRemoteOnly == true && deviceVm?.RemotePrinter != null && deviceVm?.DeviceModel?.IsCloudPushSupported == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Windows can report a smart-click printer, so on other platforms this always returns
        /// false.
        /// </summary>
        private bool CheckIsSmartClickPrinter(IDeviceVm deviceVm)
        {
            if (deviceVm != null && deviceVm.DeviceModel != null && deviceVm.DeviceModel.IsSmartClickEnabled == true && _os == HP_Platform.Windows)
            {
               return true ;
            }
            return false;
        }

        /// <summary>
        /// A printer is treated as Yeti when cloud service support is already recorded, or when
        /// PlsPlatform is "gen2Yeti" in any letter case. Otherwise an online device is queried and
        /// the answer is stored on the model. A stored false does not stop later queries, because
        /// only true is checked first. An offline device returns false without a query.
        /// </summary>
        private async Task<bool> CheckIsYetiPrinter(IDeviceVm deviceVm)
        {
            if (deviceVm?.DeviceModel?.IsCdmCloudServiceSupported == true || string.Equals(deviceVm?.DeviceModel?.PlsPlatform, "gen2Yeti", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (deviceVm?.DeviceModel?.IsOnline == true)
            {
                deviceVm.DeviceModel.IsCdmCloudServiceSupported = await _deviceManager.DeviceOperationService.IsCdmCloudServiceSupported(deviceVm.DeviceModel);
                if (deviceVm?.DeviceModel?.IsCdmCloudServiceSupported == true)
                {
                    return true;
                }
            }
            return false;

        }

        private bool CheckPrinterPrivacyUrlExists()
        {
            _logHelper?.LogEnter();
            bool ret = false;
            if (_printerPrivacyUpdateUrlSetting != null && !String.IsNullOrEmpty(_printerPrivacyUpdateUrlSetting.SettingValue))
            {
                ret = true;
            }
            _logHelper?.LogExit(()=> $"ret {ret}");
            return ret;
        }

        /// <summary>
        /// Returns true at once, without calling the service, when the device, its model, the
        /// replenishment service or the opt-in setting is missing, or when the setting's value is
        /// "False". Otherwise, true needs no subscription supply, a value of exactly "True" and a
        /// not-enrolled answer from the service. Example: the value "true" in lower case matches
        /// neither string, so the result is false.
        /// </summary>
        private async Task<bool> IsIiEnrolledAndNoOtherServices(IDeviceVm deviceVm)
        {
            _logHelper?.LogEnter();
            // If we don't have necessary services - assume strange behavior and return.
            bool isEnrolledAndNoServices =
                (deviceVm == null)
                || (deviceVm?.DeviceModel == null) 
                || (_autoReplenishmentService == null) 
                || (_virtualAlertPromoOptinSetting == null) 
                || ((_virtualAlertPromoOptinSetting != null) && (_virtualAlertPromoOptinSetting.SettingValue == false.ToString()));

            if (!isEnrolledAndNoServices)
            {
                // If this is an II printer and SUS is not setup and we have opted in - ask II plugin if we should turn it off.
                isEnrolledAndNoServices = (_autoReplenishmentService != null)
                                   && (deviceVm.DeviceModel != null)
                                   && (!deviceVm.HasSubscriptionSupply)
                                   && ((_virtualAlertPromoOptinSetting != null) && (_virtualAlertPromoOptinSetting.SettingValue == true.ToString()))
                                   && (deviceVm.DeviceModel != null)
                                   && (!await _autoReplenishmentService.IsDeviceEnrolled(deviceVm.DeviceModel.ModelName, deviceVm.DeviceModel.SerialNumber, deviceVm.DeviceModel.ProductNumber, deviceVm.DeviceModel.CountryAndRegionName));
            }

            if (isEnrolledAndNoServices)
            {
                _logHelper?.LogExit(()=> "true");
                return true;
            }

            _logHelper?.LogExit(()=> "false");
            return false;
        }

        /// <summary>
        /// Any one of these makes the printer Instant Ink capable: one of the three capable enum
        /// values, a subscription supply, eligibility, or an offer setting other than NONE. A
        /// missing device model gives false.
        /// </summary>
        private bool IsIiCapablePrinter(IDeviceVm deviceVm)
        {
            _logHelper?.LogEnter();

            // Check a couple of parameters to see if are an II printer
            if ((deviceVm?.DeviceModel != null) && (deviceVm.DeviceModel.IsInstantInkCapable == InstantInkCapability.Capable ||
                                                    deviceVm.DeviceModel.IsInstantInkCapable == InstantInkCapability.CapableOnOobe ||
                                                    deviceVm.DeviceModel.IsInstantInkCapable == InstantInkCapability.CapableNoPromo ||
                                                    deviceVm.HasSubscriptionSupply ||
                                                    deviceVm.IsInstantInkEligible ||
                                                    deviceVm.DeviceModel.InstantInkOfferSetting != InstantInkOfferStatusEnum.NONE)
                                 )
            {
                _logHelper?.LogExit("true");
                return true;
            }

            _logHelper?.LogExit("false");
            return false;
        }

        /// <summary>
        /// Uses the first item in the carousel group whose PageId text equals PageId.SoftFax's
        /// name, and returns false when there is no such item or group. onlyHome selects the
        /// home-region-only rule in CheckSupportedRegions.
        /// </summary>
        public async Task<bool> CheckSupportedRegionForSoftFax(string currentRegion, bool onlyHome = false)
        {
            bool supported = false;
            if (AppItems == null)
            {
                AppItems = await _appCaps.GetSupportedAppItems();
            }

            var firstGroup = _appCaps.AppItems.Groups.Where(functionGroup =>
                functionGroup.IsGrouped == false && functionGroup.AreCommands == false);
            IList<Group> enumerable = firstGroup as IList<Group> ?? firstGroup.ToList();
            Group theGroup = enumerable.FirstOrDefault();
            if (theGroup != null)
            {
                foreach (var appItem in theGroup.GroupedItems)
                {
                    if (appItem.PageId == PageId.SoftFax.ToString())
                    {
                        supported = CheckSupportedRegions(appItem, currentRegion, onlyHome);
                        break;
                    }
                }
            }
            return supported;
        }

        /// <summary>
        /// Starts from supported and removes support at the first rule that fails. It returns false
        /// when SetPrerequisites has not run or appItem is null. With onlyHome, only
        /// IsSupportedRegionsOnHomeOnly is checked; otherwise the region list, the HPC region and
        /// the Instant Ink region are checked in that order.
        /// </summary>
        private bool CheckSupportedRegions(AppItem appItem, string currentRegion, bool onlyHome = false)
        {
            bool supported = true;
            if (appItem != null && _preReqSet == true)
            {
                if (onlyHome)
                {
                    if (appItem.IsSupportedRegionsOnHomeOnly && !appItem.IsCurrentRegionSupportedOnHome(currentRegion))
                    {
                        supported = false;
                    }
                }
                else
                {
                    if (appItem.IsSupportedRegionsOnly && !appItem.IsCurrentRegionSupported(currentRegion))
                    {
                        supported = false;
                    }
                    else if (appItem.IsEnabledForHpcRegion && !_isCurrentRegionHpcSupported)
                    {
                        supported = false;
                    }
                    else if (appItem.IsEnabledForIInkRegion && !_isCurrentRegionIiSupported)
                    {

                        supported = false;
                    }
                }
            }
            else
            {
                _logHelper?.LogError(()=>$"Call SetPrerequisites before this call");
                supported = false;
            }
            return supported;
        }

        /// <summary>
        /// Matches KeyName exactly and takes the first match. An empty wrapper list means
        /// InitializeAsync has not filled it, and that is logged as an error.
        /// </summary>
        private IExtensionCapabilitiesVm GetExtCapabilityVm(string key)
        {
            if (ExtCapabilitiesVms != null && ExtCapabilitiesVms.Count > 0)
            {
                var extCapabilties = ExtCapabilitiesVms.Where(capability => capability.KeyName.Equals(key));
                var extCapaFirstOrDefault = extCapabilties.FirstOrDefault();
                if (extCapaFirstOrDefault == null)
                {
                    _logHelper?.LogError(() => "Failed to find ExtensionCapabilitiesVm " + key);
                }
                return extCapaFirstOrDefault;
            }
            else
            {
                _logHelper?.LogError($"IntializeAsync was probably not called, ExtensionCapabilitiesVm is null");
                return null;
            }
        }

        /// <summary>
        /// Builds the command controls from the first ungrouped group whose AreCommands is true,
        /// into _controlFunctions, which is cleared and returned on each call. Unlike the carousel
        /// builder, it has no platform branch and refreshes no state first.
        /// </summary>
        private async Task<List<IDeviceFunctionVm>> GetListAvailableControls(IDeviceVm currentDevice)
        {
            if (AppItems == null)
            {
                AppItems = _appCaps.GetSupportedAppItems().Result;
            }

            _controlFunctions.Clear();

            var controlGroups = _appCaps.AppItems.Groups.Where(functionGroup =>
                functionGroup.IsGrouped == false && functionGroup.AreCommands == true);
            IList<Group> enumerable = controlGroups as IList<Group> ?? controlGroups.ToList();
            Group theGroup = enumerable.FirstOrDefault();
            _logHelper?.LogInfo(LogLevel.Info, () => $"found {enumerable.Count()}");
            if (theGroup != null)
            {
                foreach (var appItem in theGroup.GroupedItems)
                {
                    if (await IsOkToDisplay(appItem, currentDevice))
                    {
                        IExtensionCapabilitiesVm extCapabilityVm = GetExtCapabilityVm(appItem.Extension);
                        if (extCapabilityVm != null)
                        {
                            var command = extCapabilityVm.GetCommand(appItem.Command);
                            if (command != null)
                            {
                                var title = extCapabilityVm.GetTitle(command);
                                PageId pageId = PageId.None;
                                Enum.TryParse(appItem.PageId, out pageId);
                                _controlFunctions.Add(new DeviceFunctionVm(command.ImageResourceUri, title, command, appItem, pageId, string.Empty, currentDevice?.DeviceModel, _isPhone, _logHelper));
                            }
                            else
                            {
                                _logHelper?.LogError($" Failed to Find the command for {extCapabilityVm.KeyName}");
                            }
                        }
                        else
                        {
                            _logHelper?.LogError(()=> $" Failed to find extension {appItem.Extension}");
                        }
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Info, () => $"appItem {appItem.Command} is not available for currentdevice ");
                    }
                }
            }

            return _controlFunctions;
        }

    }
}
