/*
 * Describes the view model behind the device picker. It has observable device lists a view can
 * bind to (beaconing, found, grouped and connected), and flags for busy, searching, waiting, error
 * and SMB filtering. Async calls load, save, search by IP or hostname, forget and remove devices.
 * Status icon states come in a local set and a matching cloud set.
 */
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.Storage;
using System.Collections.ObjectModel;
using System.Threading.Tasks;


namespace IXVEVO.CoreVm
{
  public enum DeviceStatusIconEnum
  {
    Ready,
    Warning,
    Error,
    NotReady,
    CatridgeMissing,
    /// <summary>
    /// The cloud members repeat the local ones in the same order, five places later: Warning is 1
    /// and CloudWarning is 6, so inserting a local member shifts every cloud value.
    /// </summary>
    CloudReady,
    CloudWarning,
    CloudError,
    CloudNotReady,
    CloudCatridgeMissing
  }

  public enum DevicePickerViewType
  {
    ActivePicker,
    InactivePicker,
    RecentPicker
  }

  public interface IDevicePickerVm
  {
    ObservableCollection<PickerDeviceVm> BeaconingDeviceVmList { get; }

    ObservableCollection<PickerDeviceVm> DeviceVmList { get; }

    ObservableCollection<PickerDeviceVm> GroupDevices { get; }

    /// <summary>
    /// Printer we are currently associated with, if any
    /// </summary>
    ObservableCollection<PickerDeviceVm> ConnectedDevices { get; }

    bool IsBusy { get; set; }

    bool IsManualSearch { get; set; }

    PickerDeviceVm ManualDevice { get; set; }

    bool ShowError { get; set; }

    bool ShowSearchingProgress { get; set; }

    bool WaitingForData { get; set; }

    bool WaitingForBeaconing { get; set; }
    bool IncludeSmb { get; set; }
    bool SmbOnly { get; set; }

    Task ForgetSelectedDeviceAsync(bool selectFirst = false);

    Task GetLastSelectedDeviceID(IAppStorage appStorage);

    void HandleAddPrinterClick();

    Task LoadAppDevicesAsync(bool updateStatus = false);

    Task<bool> LoadBeaconingDevicesAsync();

    Task LoadDevicesAsync();

    void Refresh();

    Task RemoveFromRecents(PickerDeviceVm deviceVm);

    Task SaveDevicesAsync();

    Task SearchForPrinter(string ipOrHostname);
  }
}
