/*
 * Specifies how the app decides which functions and tile groups it offers. It holds the user's
 * entitlements and current device, and builds lists of available functions, groups and
 * master-detail groups for a given device. It also maps page ids, command names and
 * group-and-command pairs to extension commands. Tile personalisation is read as SortedTiles,
 * fetched per region and saved as old and new sets plus hidden tiles, with an event for
 * personalisation messages.
 */
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionViewModels.CommonUi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.SuppliesSubscription.Abstractions;

namespace IXVEVO.CoreVm
{
  public interface IApplicationCapabilitiesVm
  {
    Services Entitlements { get; }

    IDeviceVm CurrentDevice { get; }

    /// <summary>
    /// Initializes this instance. It only sets entitlements. It does not compute available functions list
    /// </summary>
    /// <param name="deviceManager"></param>
    /// <returns></returns>
    Task InitializeAsync(IDeviceManager deviceManager, ILogHelper logHelper, IAppStorage appStorage, IDeveloperSettings developerSettings);

    void UpdateEntitlements(Services entitlements);

    Task<List<IDeviceFunctionVm>> GetListAvailableFunctions(IDeviceVm currentDevice);

    Task<List<IFunctionalGroupVm>> GetListAvailableGroups(IDeviceVm currentDevice);

    Task<List<IFunctionalGroupVm>> GetListAvailableMasterDetailGroups(IDeviceVm currentDevice, string forMasterGroup);

    Task<List<AppItem>> GetSupportedAppItems();

    /// <summary>
    /// The payload is typed as object, so a handler has to cast it to whatever the raiser sends.
    /// </summary>
    event EventHandler<object> TilesPersonalizedMessage;

    Task<SortedTiles> GetListToPersonalize(string currentRegion);

    Task UpdatePersonalizeTiles(SortedTiles oldTiles, SortedTiles newTiles, Dictionary<int, FunctionTile> hiddenTiles,
        bool publishEvent = false);

    IExtensionCommand GetCommandFromPageId(PageId pageId);

    IExtensionCommand GetCommandFromCommandKeyName(string commandName);

    Task<bool> CheckSupportedRegionForSoftFax(string currentRegion, bool onlyHome = false);

    Task<SortedTiles> ReadSortedTilesList();

    IExtensionCommand GetSpecifiedCommandForGroup(string groupName, string commandName);

    /// <summary>
    /// Ten of the sixteen parameters are bools, nine of them in a row, so a positional call with
    /// two of them swapped still compiles; naming the arguments keeps such a mix-up visible.
    /// </summary>
    void SetPrerequisites(string homeGeographicRegionUpper, int countOfCarouselItems, Setting virtualAlertPromoOptinSetting,
                          IAutoReplenishmentService autoReplenishmentService, IConnectionHelper connectionHelper,
                          bool isWebCamPresent, bool doesDeviceSupportFaxAndIsEnabled, bool isCurrentRegionIiSupported,
                          bool isCurrentRegionHpcSupported, bool isAnyWizardSupported, bool isAuthorizedPrinter,
                          bool isLegacyUser, bool isUserOnboardingDone, bool isDeviceWithShortcutSync,
                          Setting printerPrivacyUpdateUrlSetting, bool isUserOrgSMB);
  }
}
