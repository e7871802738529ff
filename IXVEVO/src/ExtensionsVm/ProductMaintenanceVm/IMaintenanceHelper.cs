/*
 * Declares a helper holding a maintenance run's state: current and previous MaintenanceState, the
 * current error, job and session URIs, logger, device manager and resource instance. Run is its
 * single awaitable operation.
 */
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    public interface IMaintenanceHelper
    {
        IResourceInstance ResourceInstance { get; set; }
        ILogHelper Logger { get; set; }
        IDeviceManager DeviceManager { get; set; }
        MaintenanceState CurrentState { get; set; }
        MaintenanceState PreviousState { get; set; }
        StatusType CurrentError { get; set; }
        string CurrentJobUri { get; set; }
        string CurrentSessionUri { get; set; }

        Task Run();
    }
}
