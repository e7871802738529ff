/*
 * Models the CDM firmware update status and check resources. Each enum's first member is the
 * default that a missing value takes.
 */
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes
{
    /// <summary>
    /// Unknown is 0, so a status without a state reads as Unknown.
    /// </summary>
    public enum FirmwareUpdateState
    {
        Unknown,
        Idle,
        Initializing,
        Downloading,
        VerifyingDownloadedData,
        InProgress,
    }

    public enum FirmwareUpdateStatusUpdateType
    {
        Unknown,
        Optional,
        Mandatory,
    }

    public enum FirmwareUpdateStatusLastUpdateResult
    {
        Unknown,
        Pass,
        Failed,
    }

    public enum FirmwareUpdateCheckState
    {
        Unknown,
        Idle,
        Checking,
        UpdateAvailable,
    }

    public enum FirmwareUpdateCheckLastResult
    {
        Unknown,
        AlreadyNewest,
        UpdateAvailable,
        Failed,
    }

    /// <summary>
    /// Holds both Enabled/Disabled and Yes/No, so code testing a feature must allow for either
    /// pair, and NotApplicable is the default.
    /// </summary>
    public enum FeatureEnabled
    {
        NotApplicable,
        Enabled,
        Disabled,
        Yes,
        No,
    }

    /// <summary>
    /// CDM firmwareUpdate status: what the printer is doing with an update and how the last ended.
    /// </summary>
    public class FirmwareUpdateStatus
    {
        public FirmwareUpdateState State { get; set; }
        public FirmwareUpdateStatusUpdateType UpdateType { get; set; }
        /// <summary>
        /// Nullable so that a status without progress can be told apart from 0 percent.
        /// </summary>
        public int? DownloadProgressPercent { get; set; }
        public FirmwareUpdateStatusLastUpdateResult LastUpdateResult { get; set; }
        public string FromVersion { get; set; }
        public string ToVersion { get; set; }
        public string FailureReason { get; set; }

        /// <summary>
        /// Serializes through CdmJson.Settings: camelCase names, enums as camelCase strings, and
        /// null members such as an absent DownloadProgressPercent left out, e.g.
        /// {"state":"downloading","updateType":"optional",...}.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, CdmJson.Settings);
        }
    }

    /// <summary>
    /// CDM firmwareUpdate check: whether the printer looked for an update and found one.
    /// </summary>
    public class FirmwareUpdateCheck
    {
        public FirmwareUpdateCheckState State { get; set; }
        public FirmwareUpdateCheckLastResult LastResult { get; set; }
        /// <summary>
        /// Reuses FeatureEnabled, so a required update may read as either Yes or Enabled.
        /// </summary>
        public FeatureEnabled SetupUpdateRequired { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, CdmJson.Settings);
        }
    }
}
