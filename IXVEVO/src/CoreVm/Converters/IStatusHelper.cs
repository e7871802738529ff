/*
 * Maps a status type and an optional IO reference, alert details and supply type to a string.
 */
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm.Converters
{
  public interface IStatusHelper
  {
    string GetString(StatusType statusType, string ioRef = null, ProductAlertDetails alertDetails = null, string supplyType = null);
  }
}
