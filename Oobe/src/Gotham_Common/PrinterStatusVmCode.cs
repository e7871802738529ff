using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace Gotham_Common
{
    /// <summary>
    /// The printer statuses a view counts as ready to work (BaseViewController.IsDeviceReady).
    /// </summary>
    public static class PrinterStatusVmCode
    {
        public const StatusType Ready = StatusType.Ready;
        public const StatusType Warning = StatusType.Warning;
    }
}
