/*
 * Names four device assignment choices: selected, any, camera or favorite.
 */
using Chimera.Scan.DataModel;

namespace Chimera.ViewModels.Analytics
{
  public enum DeviceAssignments { Selected, Any, Camera, Favorite };
}
