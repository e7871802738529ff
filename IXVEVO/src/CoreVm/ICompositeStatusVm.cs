/*
 * Bundles a printer's status. Its first four properties match the inputs of
 * IStatusHelper.GetString, and the rest are association, driver and progress-ring flags.
 */
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm
{
  public interface ICompositeStatusVm
  {
    StatusType PrinterStatus { get; set; }

    string IoRef { get; set; }

    ProductAlertDetails AlertDetails { get; set; }

    bool IsAssociated { get; set; }

    string SupplyType { get; set; }

    bool IsUpdOrEprintDriverInstalled { get; set; }

    bool ShowProgressRing { get; set; }

    string ToString();
  }

}
