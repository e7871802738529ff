using System.Xml.Serialization;

namespace IXVEVO.Jarvis.DevSettings
{
    /// <summary>
    /// Server stack the cloud services are taken from. Prod is the short name of Production.
    /// </summary>
    public enum stackTypes
    {
        Production,
        ProductionPreferV6,
        StagingCQA,
        Preload,
        Development,
        Prod = Production
    }

    /// <summary>
    /// Developer features that are kept by name in the settings file.
    /// </summary>
    public enum MiscFeature
    {
    }

    /// <summary>
    /// The developer settings file (LoggingData.xml in the developer settings folder) as it is
    /// stored with the XmlSerializer.
    /// </summary>
    [XmlRoot("DevSettings")]
    public class DevSettings
    {
        public bool DebugOutput { get; set; }

        public DevSettingsLogging Logging { get; set; }

        public DevSettingsMisc Misc { get; set; }

        public DevSettingsServers Servers { get; set; }
    }

    public class DevSettingsLogging
    {
        public bool Enabled { get; set; }

        public int MaxLogLevel { get; set; }

        public bool OobeLogging { get; set; }
    }

    public class DevSettingsMisc
    {
        public bool TestMode { get; set; }

        public bool PhoneMode { get; set; }

        public bool PrototypeMode { get; set; }

        public bool MnsTestServerMode { get; set; }

        public bool ArsTestServerMode { get; set; }

        public bool OfficeMode { get; set; }

        public bool AwcByBleOnlyMode { get; set; }

        public bool SkipOwsCompleted { get; set; }

        public bool CloudFeatureChecking { get; set; }

        [XmlArrayItem("Feature")]
        public string[] CustomFeatures { get; set; }

        [XmlArrayItem("Feature")]
        public string[] MiscFeatures { get; set; }

        /// <summary>Named strings, such as the base addresses of the cloud and sign-in services.</summary>
        [XmlArrayItem("String")]
        public DevSettingsValue[] CustomStrings { get; set; }

        /// <summary>Cloud feature flags, each a boolean or a JSON value.</summary>
        [XmlArrayItem("Feature")]
        public DevSettingsValue[] CloudFeatures { get; set; }
    }

    public class DevSettingsServers
    {
        public stackTypes ServerStack { get; set; }
    }

    public class DevSettingsValue
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
