using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// Only the members marked as ignored are left out of serialization. After loading, they hold
    /// their type defaults until they are filled in again.
    /// </summary>
    public partial class SmartAppDeviceDataContract : DeviceDataContract
    {
        public SmartAppDeviceDataContract() : base()
        {
            Init();
        }

        public SmartAppDeviceDataContract(DiscoveredDevice device) : base(device)
        {
            Init();
        }

        /// <summary>
        /// Both constructors run this after the base constructor, so every new instance starts with
        /// -1 in both fields.
        /// </summary>
        private void Init()
        {
            // -1 marks the tray level as unknown.
            TrayLevelInfo = -1;
            // -1 marks this status as not yet known. It is a separate value from 0.
            SmbOobeComplete = -1;
        }

        /// <summary>
        /// Shows whether OWS is completed or not.
        /// </summary>
        public bool OwsCompleted { get; set; }

        /// <summary>
        /// The number of entries in the OOBE flow.
        /// </summary>
        public int OobeFlowEntries { get; set; }

        /// <summary>
        /// This indicates the completion status of the OOBE if this printer is a Selfserve Management
        /// by an admin. It is only relevant as far as this Vm is concerned if the user happens to be an
        /// administrator
        /// </summary>
        public int SmbOobeComplete { get; set; }

        /// <summary>
        /// A string summarizing the supplies type.
        /// </summary>
        public string SupplyType { get; set; }

        /// <summary>
        /// Indicates if the printer supports internal printing through this application
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsInternalPrinterSupported { get; set; }

        /// <summary>
        /// eprint support state
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public SupportState EPrintSupportState { get; set; }

        /// <summary>
        /// PenCleaning support state
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public SupportState PenCleaningSupportState { get; set; }

        /// <summary>
        /// PenAlignment support state
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public SupportState PenAlignmentSupportState { get; set; }
        
        /// <summary>
        /// Printer EPrintAdmin support state
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public SupportState EPrintAdminSupportState { get; set; }
        
        /// <summary>
        /// True if enabling remote access has been called for this device
        /// </summary>
        [DataMember(Name = "IsEnableRemoteAccessCalled")]
        [XmlElement(ElementName = "IsEnableRemoteAccessCalled")]
        public bool IsEnableRemoteAccessCalled { get; set; }

        /// <summary>
        /// Reports the tray level information of the printer, -1 if unknown
        /// </summary>
        [DataMember(Name = "TrayLevelInfo")]
        [XmlElement(ElementName = "TrayLevelInfo")]
        public int TrayLevelInfo { get; set; }

        /// <summary>
        /// Reports the printer's unique cloud ID
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public string PrinterCloudId { get; set; }

        /// <summary>
        /// Reports the printer's unique ref ID for cloud communication
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public string MnsReferenceId { get; set; }

        /// <summary>
        /// Reports the printer's Plsplatform.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public string PlsPlatform { get; set; }

        /// <summary>
        /// Reports the printer remote online state
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsRemoteOnline { get; set; }

        /// <summary>
        /// Indicates if the printer is service capable
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsCdmCloudServiceSupported { get; set; }

        /// <summary>
        /// Reports the printer's reset help page
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public string ResetHelpPage { get; set; }

        /// <summary>
        /// Reports device firmware update service status
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsCdmFirmwareUpdateServiceSupported { get; set; }
        /// <summary>
        /// This is kept out of serialization like its neighbours. Merging ORs it with the other
        /// record.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsCdmIotPaired { get; set; }

        /// <summary>
        /// Reports whether this printer supports shortcut sync from mobile to printer or not.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool ShortcutSyncSupported { get; set; }

        /// <summary>
        /// Initializa the data contract with another data contract
        /// </summary>
        /// <param name="other"></param>
        /// <param name="preferIpv4"></param>
        /// <param name="forceInit"></param>
        public void InitializeFrom(SmartAppDeviceDataContract other, bool preferIpv4 = true, bool forceInit = false)
        {
            // The base merge runs before the same-printer check and is not guarded by it. Only the
            // fields below depend on that check.
            base.InitializeFrom(other, preferIpv4, forceInit);
            // Unless forceInit is set, details are copied only when both records have equal
            // Discovery values. This keeps details from one printer from being merged into
            // another.
            if( forceInit || this.Discovery.Equals(other.Discovery))
            {
                this.SupplyType = this.SelectValue(this.SupplyType, other.SupplyType);
                // Flags are ORed in this method. Once a flag is true on either record it stays
                // true, and a merge can never turn it back off.
                this.IsInternalPrinterSupported = this.IsInternalPrinterSupported || other.IsInternalPrinterSupported;
                this.EPrintSupportState = this.SelectValue(this.EPrintSupportState, other.EPrintSupportState);
                this.PenCleaningSupportState = this.SelectValue(this.PenCleaningSupportState, other.PenCleaningSupportState);
                this.PenAlignmentSupportState = this.SelectValue(this.PenAlignmentSupportState, other.PenAlignmentSupportState);
                this.EPrintAdminSupportState = this.SelectValue(this.EPrintAdminSupportState, other.EPrintAdminSupportState);
                this.PrinterCloudId = this.SelectValue(this.PrinterCloudId, other.PrinterCloudId);
                this.MnsReferenceId = this.SelectValue(this.MnsReferenceId, other.MnsReferenceId);
                this.OwsCompleted = this.OwsCompleted || other.OwsCompleted;
                this.SmbOobeComplete = this.SelectValue(this.SmbOobeComplete, other.SmbOobeComplete);
                // Only a positive count replaces the current one, and it does so even if it is
                // smaller. For example, 3 merged with 0 stays 3, 3 with 5 becomes 5, and 5 with 2
                // becomes 2.
                if (other.OobeFlowEntries > 0)
                {
                    this.OobeFlowEntries = other.OobeFlowEntries;
                }
                // TrayLevelInfo uses -1 for unknown, so the unknown value reaches SelectValue like
                // any other value.
                this.TrayLevelInfo = this.SelectValue(this.TrayLevelInfo, other.TrayLevelInfo);
                this.IsEnableRemoteAccessCalled = this.IsEnableRemoteAccessCalled || other.IsEnableRemoteAccessCalled;
                this.IsCdmCloudServiceSupported = this.IsCdmCloudServiceSupported || other.IsCdmCloudServiceSupported;
                this.IsCdmFirmwareUpdateServiceSupported = this.IsCdmFirmwareUpdateServiceSupported || other.IsCdmFirmwareUpdateServiceSupported;
                this.IsCdmIotPaired = this.IsCdmIotPaired || other.IsCdmIotPaired;
                this.ShortcutSyncSupported = this.ShortcutSyncSupported || other.ShortcutSyncSupported;
            }
        }
    }
}
