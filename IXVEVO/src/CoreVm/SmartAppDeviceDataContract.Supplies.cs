using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm
{
    public partial class SmartAppDeviceDataContract
    {
        /// <summary>
        /// The supplies last read from the printer, kept with its record.
        /// </summary>
        public List<SupplyDataVm> Supplies { get; set; } = new List<SupplyDataVm>();

        /// <summary>
        /// When the supplies were last read.
        /// </summary>
        public DateTime LastSupplyDate { get; set; }

        /// <summary>
        /// The outcome of the last check of the printer's security settings.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public SecurityAssessmentResult SecuritySettingsResult { get; set; }

        /// <summary>
        /// Reads the product characteristics of this printer through the active device manager into
        /// a copy of this record and returns the copy; the callers take what they need of it.
        /// </summary>
        public async Task<SmartAppDeviceDataContract> GetProductCharacteristics(string modelName, bool forceRead = false, bool updateRecents = false, bool readFromDevice = true)
        {
            var info = new SmartAppDeviceDataContract();
            info.InitializeFrom(this, true, true);
            if (DeviceManagerActive.Instance != null)
            {
                await DeviceManagerActive.Instance.GetProductCharacteristics(info, modelName, forceRead, updateRecents, readFromDevice);
            }
            return info;
        }
    }
}
