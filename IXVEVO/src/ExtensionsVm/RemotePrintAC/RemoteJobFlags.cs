namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
    /// <summary>
    /// Bits of IConnectedRemoteJob.Flags. New jobs start with SEEN_BY_USER set; it is cleared once
    /// the list has been shown.
    /// </summary>
    public enum RemoteJobRecFlags : uint
    {
        MARKED_FOR_REMOVAL = 1,
        SEEN_BY_USER = 16,
        ACKED_BY_USER = 32,
        HIDDEN = 64
    }

    /// <summary>
    /// Bits of ConnectedRemoteJobStorage.Flags.
    /// </summary>
    public enum ConnectedRemoteJobStorageFlags : uint
    {
        NONE = 0,
        READING_JOB_DATA = 0x0001,
        USE_TEST_DATA = 0x0002,
        SHOW_STATUS_ID = 0x0004
    }

    /// <summary>
    /// Status ids of a remote job as ActivityViewRec shows them. Stored ids at or below IPP_EXPIRED
    /// or above IPP_SUCCESS are asked for again (SEND_STARTING) when the store is loaded.
    /// </summary>
    public enum RemoteJobStatusIDs : uint
    {
        IPP_EXPIRED = 30000,
        EMAIL_ERROR = 30002,
        EMAIL_OUTOFPAPER = 30002,
        EMAIL_OUTOFINK = 30002,
        SEND_STARTING = 30003,
        EMAIL_STARTED = 30003,
        IPP_SUCCESS = 30004,
        EMAIL_CONNECTED = 30005,
        EMAIL_CANCELED = 30009
    }

    /// <summary>
    /// orientation-requested of a remote job: 1 portrait, 2 landscape.
    /// </summary>
    public enum IppOrientation
    {
        LANDSCAPE = 2
    }

    /// <summary>
    /// print-quality of a remote job: 1 high, 2 normal, 3 draft.
    /// </summary>
    public enum IppPrintQuality : uint
    {
        NORMAL = 2
    }

    public partial class ConnectedRemoteJobStorage
    {
        public const uint NotificationFlags_ExpiredJob = (uint)RemoteJobRecFlags.MARKED_FOR_REMOVAL;
        public const uint NotificationFlags_HiddenByUser = (uint)RemoteJobRecFlags.HIDDEN;
        public const uint NotificationFlags_NotificationPreviouslyMadeByService = (uint)RemoteJobRecFlags.ACKED_BY_USER;
        public const uint ConnectedRemoteJobStorageFlags_ReadingJobData = (uint)ConnectedRemoteJobStorageFlags.READING_JOB_DATA;
        public const uint ConnectedRemoteJobStorageFlags_DebugFlag = (uint)ConnectedRemoteJobStorageFlags.SHOW_STATUS_ID;
    }
}
