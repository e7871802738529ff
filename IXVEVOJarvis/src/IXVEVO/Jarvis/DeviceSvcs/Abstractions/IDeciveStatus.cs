using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs.Abstractions
{
    /// <summary>
    /// A printer's status as StatusType names it.
    /// </summary>
    public interface IDeciveStatus
    {
        StatusType Status { get; set; }
    }
}
