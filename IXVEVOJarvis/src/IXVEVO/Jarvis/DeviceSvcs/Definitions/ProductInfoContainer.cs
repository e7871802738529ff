/*
 * Describes what a printer reports about itself: its identity, firmware, location, language,
 * password and fax state, and control panel access. The raw product configuration text and the
 * last failed answer are kept beside the parsed fields.
 */
using System;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// Unknown is the zero default. Known, Set, True and False each stay distinct, as does unknown
    /// from Unknown, so the member says which spelling was read.
    /// </summary>
    public enum PasswordStatusEnum
    {
        Unknown,
        unknown,
        Known,
        Set,
        True,
        False,
    }

    /// <summary>
    /// What the printer tells of itself (LEDM ProductConfigDyn).
    /// </summary>
    public class ProductInfoContainer
    {
        public string Uuid { get; set; }
        public string ModelName { get; set; }
        public string ModelNameFamily { get; set; }
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// A DateTime that is never set stays DateTime.MinValue and is not null.
        /// </summary>
        public DateTime FirmwareDate { get; set; }
        public string DeviceLocation { get; set; }
        public string DeviceDescription { get; set; }
        public string DeviceLanguage { get; set; }
        public string CountryAndRegionName { get; set; }
        public PasswordStatusEnum IsPasswordSet { get; set; }
        public EnableDisableEnum IsFaxSupported { get; set; }
        public ControlPanelAccessEnum ControlPanelAccess { get; set; }
        /// <summary>
        /// The whole configuration text as read, kept next to the fields parsed from it.
        /// </summary>
        public string ProductConfigDynAsString { get; set; }
        public StringResponseResult LastError { get; set; }
        /// <summary>
        /// Also DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
}
