/*
 * Finds an extension's command by string and gives a title and description for any command.
 */
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.CoreVm
{
  public interface IExtensionCapabilitiesVm
  {
    string KeyName { get; set; }

    IExtensionCommand GetCommand(string cmd);

    string GetTitle(IExtensionCommand command);

    string GetDescription(IExtensionCommand command);
  }
}
