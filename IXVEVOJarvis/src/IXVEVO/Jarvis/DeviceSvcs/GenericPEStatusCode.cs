using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The statuses of the printer engine while it takes a firmware update: downloading it,
    /// receiving it, ending the upgrade.
    /// </summary>
    public static class GenericPEStatusCode
    {
        public const StatusType SftDwnld = StatusType.SftDwnld;

        public const StatusType RcvSftwr = StatusType.RcvSftwr;

        public const StatusType EndSftUpgd = StatusType.EndSftUpgd;
    }
}
