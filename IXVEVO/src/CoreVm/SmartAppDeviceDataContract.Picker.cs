using System;
using System.Xml.Serialization;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// What the device picker reads of a device record: how it was found, and word that it
    /// changed.
    /// </summary>
    public partial class SmartAppDeviceDataContract
    {
        /// <summary>
        /// Raised on the UI thread when discovery brought new data for this device.
        /// </summary>
        public event EventHandler DeviceChanged;

        public void UniqueDeviceChanged()
        {
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        [XmlIgnore]
        public Guid ProviderId => Discovery?.ProviderGuid ?? Guid.Empty;

        [XmlIgnore]
        public bool IsUsbProvider => ProviderId == IXVEVO.Jarvis.Discovery.DeviceProviderId.Usb || ProviderId == IXVEVO.Jarvis.Discovery.DeviceProviderId.IppUsb;

        /// <summary>
        /// A record that no provider found, only kept from earlier.
        /// </summary>
        [XmlIgnore]
        public bool IsGhostProvider => ProviderId == Guid.Empty;

        [XmlIgnore]
        public IXVEVO.Jarvis.DeviceSvcs.Definitions.PlatformIdentifierEnum DeviceType => PlatformId;

        [XmlIgnore]
        public string ConnectionType => Discovery?.ConnectionInfo;

        /// <summary>
        /// Takes the other record's data; updateAllDdcProperties also takes what was read from the
        /// printer when the records differ, and updateName false keeps the name shown.
        /// </summary>
        public void InitializeFrom(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract other, bool updateAllDdcProperties, bool updateName)
        {
            var displayName = DisplayName;
            if (other is SmartAppDeviceDataContract smartDevice)
            {
                InitializeFrom(smartDevice, true, updateAllDdcProperties);
            }
            else
            {
                base.InitializeFrom(other, true, updateAllDdcProperties);
            }
            if (!updateName)
            {
                DisplayName = displayName;
            }
        }
    }
}
