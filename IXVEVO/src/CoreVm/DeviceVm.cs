using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.SuppliesSubscription.Abstractions;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using AlertDetails = IXVEVO.Jarvis.DeviceSvcs.Definitions.ProductAlertDetails;
using IXVEVO.CoreVm.Converters;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.Runtime.CompilerServices;
using IXVEVO.Jarvis.Http;
using System.Security.Cryptography;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;

using Newtonsoft.Json;
using IXVEVO.Diagnostics.Abstractions;

namespace IXVEVO.CoreVm
{
  /// <summary>
  /// None is the first member and so the default.
  /// </summary>
  public enum AlertDetailsEnum
  {
    None,
    UserActionList,
    ConsumableType,
    DoorCoverLocation,
    JamLocation,
    JamClearAccessLocation,
    OutputBin,
    InputBin,
    MediaType,
    MediaSize,
    LocationString,
    MarkerColorString,
    MarkerLocationString,
    SupportMsgCode
  }

  public enum MnsTileType
  {
    GetSupplies,
    InstantInk,
    PrintPlans
  }

  /// <summary>
  /// View model for one printer: its status, supplies, subscription state and icons.
  /// </summary>
  public interface IDeviceVm
  {
    SmartAppDeviceDataContract DeviceModel { get; }

    string Name { get; set; }

    string DisplayName { get; }

    string ModelName { get; }

    string Address { get; set; }

    string HostName { get; }

    string DeviceImageLarge { get; }

    string DeviceImageSmall { get; }

    string DeviceImageSquare { get; }

    bool SuppliesLowOrMissing { get; set; }

    bool HasSubscriptionSupply { get; set; }

    bool ShowOrderSuppliesButton { get; }

    bool BadCartridges { get; set; }

    bool HasSomeTriColorCartridge { get; set; }

    IDeviceStatus PrinterStatus { get; set; }

    IConnectionHelper ConnectionHelper { get; set; }

    IAutoReplenishmentService AutoReplenishService { get; set; }

    void SetStatus(StatusType status);

    ICompositeStatusVm CompositeStatusVm { get; set; }

    bool IsOnline { get; }

    /// <summary>
    /// The status icon of the device status. If the device is not Ready it could be in an error or warning state.
    /// </summary>
    Stream DeviceStatusIcon { get; }

    DeviceStatusIconEnum DeviceStatusIconState { get; }

    /// <summary>
    /// The connection icon of the device not the current state of the device. Device may or may not be connected at a given time.
    /// </summary>
    Stream DeviceConnectionIcon { get; }

    bool IsUpdOrEprintDriverInstalled { get; set; }

    bool DeviceUpdateInProgress { get; }

    /// <summary>
    /// ToString is listed here so that implementations must supply it.
    /// </summary>
    string ToString();

    /// <summary>
    /// Called when this device becomes current device.
    /// It ensures that the device is connected,
    /// Updates values stored in DeviceModel and
    /// Updates values stored in class fields.
    ///
    /// It should be called only once.
    /// </summary>
    /// <returns></returns>
    Task Initialize();

    BindableCommand UpdateDeviceStatusCommand { get; }

    /// <summary>
    /// calledFromSupplies tells the method whether the call comes from the supplies update.
    /// </summary>
    Task UpdateDeviceStatus(bool calledFromSupplies);

    BindableCommand UpdateDeviceSuppliesCommand { get; }

    ObservableCollection<SupplyDataVm> SuppliesData { get; }

    bool SuppliesAvailable { get; set; }

    bool ShouldGetNewSupplies { get; set; }

    int TrayLevel { get; set; }

    bool IsInstantInkEligible { get; set; }

    bool IsInstantInkEnrolled { get; set; }

    bool ShouldShowInIncrementsOfTen { get; set; }

    string AutoReplenishSettingsButtonUrl { get; set; }

    DeviceStatusIconEnum UpdateDeviceStatusIcon();

    ConnectedRemotePrinter RemotePrinter { get; set; }

    /// <summary>
    /// Each of these updates reports through its bool result.
    /// </summary>
    Task<bool> UpdateDeviceSupplies();

    Task<bool> UpdateDevicePaperLevels();

    Task<bool> UpdateInstantInkCapability(bool isCurrentRegionIISupported);

    Task<bool> UpdateDeviceArsEnrollment(bool virtualAlertPromoOptinSetting);

    Task UpdateSetupButton(CarouselDeviceVm newDeviceVm);

    /// <summary>
    /// testSecurityBadges defaults to false. The name ends in Async but the method returns a result
    /// directly, not a Task.
    /// </summary>
    SecurityAssessmentResult GetSmartSecurityResultAsync(bool testSecurityBadges = false);
  }
}
