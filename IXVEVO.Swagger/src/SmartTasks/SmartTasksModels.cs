namespace IXVEVO.SmartTasks
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A Smart Task as the vault keeps it: what the job does with the scan (SmartTaskConfig) and
    /// the name of its files. Members that the app does not read travel on unchanged.
    /// </summary>
    public class SmartTask
    {
        [JsonProperty("smartTaskConfig")]
        public SmartTaskConfig SmartTaskConfig { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalProperties { get; set; }
    }

    public class SmartTaskConfig
    {
        [JsonProperty("email")]
        public object Email { get; set; }

        [JsonProperty("repositories")]
        public ICollection<object> Repositories { get; set; }

        [JsonProperty("faxes")]
        public ICollection<object> Faxes { get; set; }

        [JsonProperty("prints")]
        public ICollection<object> Prints { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalProperties { get; set; }
    }

    /// <summary>
    /// A scan shortcut of the vault; SmartTask is the task's JSON.
    /// </summary>
    public class Shortcut
    {
        [JsonProperty("smartTask")]
        public object SmartTask { get; set; }
    }

    /// <summary>
    /// What the job service is asked to run, and what the app already did of it.
    /// </summary>
    public class SmartTaskJobTicket
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("originator")]
        public Originator Originator { get; set; }

        [JsonProperty("smartTask")]
        public SmartTask SmartTask { get; set; }

        [JsonProperty("smartTaskPerformed")]
        public SmartTaskPerformed SmartTaskPerformed { get; set; }
    }

    public class Originator
    {
        [JsonProperty("originatorDetailType")]
        public string OriginatorDetailType { get; set; }

        [JsonProperty("originatedFrom")]
        public string OriginatedFrom { get; set; }
    }

    public class SmartTaskPerformed
    {
        [JsonProperty("printStatuses")]
        public ObservableCollection<PrintStatus> PrintStatuses { get; set; }
    }

    public class PrintStatus
    {
        [JsonProperty("status")]
        public SubtaskStatus Status { get; set; }

        [JsonProperty("appliedPrintConfig")]
        public object AppliedPrintConfig { get; set; }
    }

    public class SubtaskStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// A job that the service created, and its state.
    /// </summary>
    public class SmartTaskJob
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("state")]
        public JobState State { get; set; }
    }

    public class JobState
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }

    public class ActionRequest
    {
        [JsonProperty("action")]
        public string Action { get; set; }
    }

    /// <summary>
    /// What the job service supports: the repositories that jobs can save to.
    /// </summary>
    public class Capability
    {
        [JsonProperty("supportedConfig")]
        public SupportedConfig SupportedConfig { get; set; }
    }

    public class SupportedConfig
    {
        [JsonProperty("repositories")]
        public ICollection<SupportedRepositoryCapability> Repositories { get; set; }
    }

    public class SupportedRepositoryCapability
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("isAuthorized")]
        public bool? IsAuthorized { get; set; }

        [JsonProperty("subFoldersSupported")]
        public bool? SubFoldersSupported { get; set; }

        [JsonProperty("supportedInputFileTypes")]
        public ICollection<string> SupportedInputFileTypes { get; set; }
    }

    /// <summary>
    /// A session of the session service: the printer (Target) whose scans go to the signed-in
    /// user, with the printer's claim postcard.
    /// </summary>
    public class Session
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("target")]
        public string Target { get; set; }

        [JsonProperty("targetFriendlyName")]
        public string TargetFriendlyName { get; set; }

        [JsonProperty("claimPostcard")]
        public string ClaimPostcard { get; set; }

        [JsonProperty("expiration")]
        public long? Expiration { get; set; }

        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SessionState State { get; set; }

        [JsonProperty("links")]
        public ICollection<Link> Links { get; set; } = new List<Link>();
    }

    public enum SessionState
    {
        [System.Runtime.Serialization.EnumMember(Value = @"active")]
        Active = 0,
    }

    public class Link
    {
        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("href")]
        public System.Uri Href { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum OcrConfigSmartName
    {
        [System.Runtime.Serialization.EnumMember(Value = @"file_name")]
        file_name = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"auto_name")]
        auto_name = 1,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum OcrConfigOcrOutputFileType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"pdf")]
        pdf = 0,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SmartTaskFileType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"pdf")]
        pdf = 0,
    }

    /// <summary>
    /// Color of a print step; its callers read the name ("False" prints in grey).
    /// </summary>
    public enum PrintConfigColor
    {
        False = 0,

        True = 1,
    }
}
