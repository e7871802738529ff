using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.SmartAppChimera.Definitions
{
    /// <summary>
    /// Device error values as the maintenance helpers compare them with their CurrentError.
    /// </summary>
    public static class DeviceErrorsEnum
    {
        /// <summary>
        /// No error: a status query that found none leaves CurrentError at UnknownCondition.
        /// </summary>
        public const StatusType NONE = StatusType.UnknownCondition;
    }
}
