using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.CoreVm
{
  /// <summary>
  /// Arguments passed to an extension; the objects are loosely typed and the receiver casts them.
  /// </summary>
  public interface IExtensionArgs
  {
    object DeviceManager { get; }

    object ExtensionCommand { get; }

    IShellTitleBar ShellTitleBar { get; }

    // For custom usage by extensions.
    object OptionalObject { get; }

    // For custom usage by extensions.
    object OptionalObject2 { get; }

    // For custom usage by extensions.
    object WorkingObject { get; set; }
  }
}
