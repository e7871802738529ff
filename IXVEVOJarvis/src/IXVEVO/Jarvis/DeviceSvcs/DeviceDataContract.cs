/*
 * Keeps one printer's record: how it was discovered, what it reported about itself, its capability
 * and cloud flags, and the logic that merges newer information into it. Both constructors assign a
 * fresh DeviceGuid, and the one taking a DiscoveredDevice copies that device's name, Uuid, model
 * and host name. Read-only properties such as IsOnline and Manufacturer pass through to Discovery,
 * falling back to false or null when it is missing. InitializeFrom first merges discovery data,
 * then uses Equals to decide whether the remaining fields belong to the same printer; SelectValue
 * keeps empty incoming values from overwriting known ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// A printer as the application keeps it: how it was found (Discovery) and what was read from it.
    /// It is stored with the user's devices, so every kept member is a public settable property.
    /// </summary>
    [DataContract]
    public class DeviceDataContract
    {
        public DeviceDataContract()
        {
            // Each new record gets its own identifier; DataContractSerializer does not run
            // constructors, so a deserialized record keeps its stored DeviceGuid.
            DeviceGuid = Guid.NewGuid();
            // A non-null Discovery lets the pass-through properties and the IpAddress setter work
            // on a bare record; the other constructor replaces this object.
            Discovery = new DiscoveredDevice();
        }

        public DeviceDataContract(DiscoveredDevice device) : this()
        {
            // A null device leaves Discovery null, so the flags below read false, IpAddress reads
            // null and setting it has no effect.
            Discovery = device;
            if (device != null)
            {
                DisplayName = device.DisplayName;
                Uuid = device.Uuid;
                ModelName = device.ModelName;
                // HostName stays null when the device has no network section.
                HostName = device.Network?.DnsHostName;
            }
        }

        #region Discovery

        [DataMember]
        public DiscoveredDevice Discovery { get; set; }

        /// <summary>
        /// Each pass-through flag reads false rather than throwing when Discovery is null.
        /// </summary>
        [XmlIgnore]
        public bool IsOnline => Discovery?.IsOnline ?? false;

        [XmlIgnore]
        public bool IsNetworkConnected => Discovery?.IsNetworkConnected ?? false;

        [XmlIgnore]
        public bool IsUsbConnected => Discovery?.IsUsbConnected ?? false;

        [XmlIgnore]
        public bool IsAssociated => Discovery?.IsAssociated ?? false;

        /// <summary>
        /// The device's network address; setting it keeps it with the discovery data.
        /// </summary>
        [XmlIgnore]
        public string IpAddress
        {
            get => Discovery?.IpAddress;
            set
            {
                if (Discovery != null)
                {
                    // The network section is created on first set so the address has somewhere to
                    // go; when Discovery itself is null the value is dropped.
                    Discovery.Network = Discovery.Network ?? new DiscoveredNetwork();
                    Discovery.Network.IpAddress = value;
                }
            }
        }

        [XmlIgnore]
        public bool IsBluetoothConnected => Discovery?.IsBluetoothConnected ?? false;

        [XmlIgnore]
        public string Manufacturer => Discovery?.Manufacturer;

        #endregion

        #region Identity

        [DataMember] public Guid DeviceGuid { get; set; }
        [DataMember] public string Uuid { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string HostName { get; set; }
        [DataMember] public string ModelName { get; set; }
        [DataMember] public string ModelSeriesName { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public string ProductNumber { get; set; }
        [DataMember] public string ServiceId { get; set; }
        [DataMember] public string FirmwareVersion { get; set; }
        [DataMember] public DateTime FirmwareDate { get; set; }
        [DataMember] public string CountryAndRegionName { get; set; }
        [DataMember] public string DeviceLanguage { get; set; }
        [DataMember] public string Postcard { get; set; }
        [DataMember] public string TenancyId { get; set; }
        [DataMember] public string WinUsbDeviceInstancePath { get; set; }
        [DataMember] public string DeviceImageSmall { get; set; }
        [DataMember] public string DeviceImageLarge { get; set; }

        /// <summary>
        /// The UTF-8 bytes of the path are Base64-encoded, and an unset path gives an empty string;
        /// for example "AB" gives bytes 0x41 0x42, which encode to "QUI=".
        /// </summary>
        [XmlIgnore]
        public string Base64WinUsbDeviceInstancePath => string.IsNullOrEmpty(WinUsbDeviceInstancePath)
            ? string.Empty
            : Convert.ToBase64String(Encoding.UTF8.GetBytes(WinUsbDeviceInstancePath));

        #endregion

        #region Capabilities

        [DataMember] public SupportState LedmSupportState { get; set; }
        [DataMember] public SupportState WifiSupportState { get; set; }
        [DataMember] public SupportState IsIppSupported { get; set; }
        [DataMember] public EPrintRegistrationState EPrintRegistrationState { get; set; }
        [DataMember] public InstantInkCapability IsInstantInkCapable { get; set; }
        [DataMember] public InstantInkOfferStatusEnum InstantInkOfferSetting { get; set; }
        [DataMember] public PlatformIdentifierEnum PlatformId { get; set; }

        /// <summary>
        /// The printer's state as last read from it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember] public DevicePrinterState Status { get; set; } = new DevicePrinterState();

        /// <summary>
        /// The printer's connected network ports as last read from it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember] public List<IPSettings> NetworkList { get; set; } = new List<IPSettings>();

        /// <summary>
        /// The printer's settings as last read from it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember] public ProductSettingsContainer ProductSettings { get; set; }
        /// <summary>
        /// InitializeFrom copies PlatformId only when the other record sets this flag, so even a
        /// PlatformId equal to the enum's default can be taken over, which SelectValue would skip.
        /// </summary>
        [DataMember] public bool PlatformIdSpecified { get; set; }
        [DataMember] public bool IsScanSupported { get; set; }
        [DataMember] public bool IsWiaScanSupported { get; set; }
        [DataMember] public bool IsOcrSupported { get; set; }
        [DataMember] public bool IsCaptureAppSupported { get; set; }
        [DataMember] public bool IsSmartSecuritySupported { get; set; }
        [DataMember] public bool IsSmartDriverSupported { get; set; }
        [DataMember] public bool IsOfflinceCompatible { get; set; }
        [DataMember] public bool IsPrinterInstallWizardSupported { get; set; }
        /// <summary>
        /// Null means not known; a merge keeps the current value whenever the incoming one is null.
        /// </summary>
        [DataMember] public bool? IsSmartClickEnabled { get; set; }
        [DataMember] public bool IsSmbDevice { get; set; }
        [DataMember] public bool IsTonerDevice { get; set; }
        [DataMember] public bool IsDesignJetDevice { get; set; }

        #endregion

        #region Cloud

        [DataMember] public bool IsRemotePrinter { get; set; }
        [DataMember] public bool IsRemoteOnly { get; set; }
        [DataMember] public bool IsClaimedPrinter { get; set; }
        [DataMember] public bool IsRemovedFromTenancy { get; set; }
        [DataMember] public bool IsCloudPullSupported { get; set; }
        [DataMember] public bool IsCloudPullSettable { get; set; }
        [DataMember] public bool IsCloudPullEnabled { get; set; }
        [DataMember] public bool IsCloudPushSupported { get; set; }

        #endregion

        /// <summary>
        /// Merges what other knows into this record. Discovery data is always merged; the rest only
        /// for the same printer (same Uuid, or same discovery), unless forceInit is set.
        /// </summary>
        public void InitializeFrom(DeviceDataContract other, bool preferIpv4 = true, bool forceInit = false)
        {
            // Merging a record into itself or from null changes nothing.
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }
            if (Discovery == null)
            {
                // With no discovery data of its own, this record takes the other's object itself,
                // so both records then share it.
                Discovery = other.Discovery;
            }
            else if (other.Discovery != null && !ReferenceEquals(Discovery, other.Discovery))
            {
                // Otherwise the other's discovery data is merged into this record's own object;
                // when both already share one object there is nothing to merge.
                Discovery.InitializeFrom(other.Discovery);
            }
            // This check runs after the discovery merge, so when either Uuid is empty the
            // comparison sees the merged discovery data; forceInit skips the check entirely.
            if (!forceInit && !Equals(other))
            {
                return;
            }
            // Each field takes the other's value only when it is set; current "X" with other ""
            // stays "X", and with other "Y" becomes "Y".
            Uuid = SelectValue(Uuid, other.Uuid);
            DisplayName = SelectValue(DisplayName, other.DisplayName);
            HostName = SelectValue(HostName, other.HostName);
            ModelName = SelectValue(ModelName, other.ModelName);
            ModelSeriesName = SelectValue(ModelSeriesName, other.ModelSeriesName);
            SerialNumber = SelectValue(SerialNumber, other.SerialNumber);
            ProductNumber = SelectValue(ProductNumber, other.ProductNumber);
            ServiceId = SelectValue(ServiceId, other.ServiceId);
            FirmwareVersion = SelectValue(FirmwareVersion, other.FirmwareVersion);
            // A FirmwareDate of DateTime.MinValue, the type's default, counts as unset and never
            // replaces a known date.
            FirmwareDate = SelectValue(FirmwareDate, other.FirmwareDate);
            CountryAndRegionName = SelectValue(CountryAndRegionName, other.CountryAndRegionName);
            DeviceLanguage = SelectValue(DeviceLanguage, other.DeviceLanguage);
            Postcard = SelectValue(Postcard, other.Postcard);
            TenancyId = SelectValue(TenancyId, other.TenancyId);
            WinUsbDeviceInstancePath = SelectValue(WinUsbDeviceInstancePath, other.WinUsbDeviceInstancePath);
            DeviceImageSmall = SelectValue(DeviceImageSmall, other.DeviceImageSmall);
            DeviceImageLarge = SelectValue(DeviceImageLarge, other.DeviceImageLarge);
            // For enum fields, an incoming value equal to the enum's zero default counts as unset
            // and leaves the current value.
            LedmSupportState = SelectValue(LedmSupportState, other.LedmSupportState);
            WifiSupportState = SelectValue(WifiSupportState, other.WifiSupportState);
            IsIppSupported = SelectValue(IsIppSupported, other.IsIppSupported);
            EPrintRegistrationState = SelectValue(EPrintRegistrationState, other.EPrintRegistrationState);
            IsInstantInkCapable = SelectValue(IsInstantInkCapable, other.IsInstantInkCapable);
            InstantInkOfferSetting = SelectValue(InstantInkOfferSetting, other.InstantInkOfferSetting);
            if (other.PlatformIdSpecified)
            {
                PlatformId = other.PlatformId;
                PlatformIdSpecified = true;
            }
            // Only a known incoming value replaces the current one.
            IsSmartClickEnabled = other.IsSmartClickEnabled ?? IsSmartClickEnabled;
            // These flags are combined with OR: once a record reports true it stays true, and an
            // incoming false never clears it.
            IsScanSupported |= other.IsScanSupported;
            IsWiaScanSupported |= other.IsWiaScanSupported;
            IsOcrSupported |= other.IsOcrSupported;
            IsCaptureAppSupported |= other.IsCaptureAppSupported;
            IsSmartSecuritySupported |= other.IsSmartSecuritySupported;
            IsPrinterInstallWizardSupported |= other.IsPrinterInstallWizardSupported;
            IsSmbDevice |= other.IsSmbDevice;
            IsTonerDevice |= other.IsTonerDevice;
            IsDesignJetDevice |= other.IsDesignJetDevice;
            IsRemotePrinter |= other.IsRemotePrinter;
            IsClaimedPrinter |= other.IsClaimedPrinter;
            IsCloudPullSupported |= other.IsCloudPullSupported;
            IsCloudPullSettable |= other.IsCloudPullSettable;
            IsCloudPullEnabled |= other.IsCloudPullEnabled;
            IsCloudPushSupported |= other.IsCloudPushSupported;
            // A printer seen locally is no longer remote only.
            IsRemoteOnly = IsRemoteOnly && other.IsRemoteOnly;
            // Unlike the flags above, this one is copied as it is, so a merge can clear it as well
            // as set it.
            IsRemovedFromTenancy = other.IsRemovedFromTenancy;
        }

        /// <summary>
        /// Takes the identity that the printer told of itself (what it left empty stays as it was).
        /// </summary>
        public void InitializeFrom(ProductInfoContainer info)
        {
            // A null info leaves the record unchanged.
            if (info == null)
            {
                return;
            }
            Uuid = SelectValue(Uuid, info.Uuid);
            ModelName = SelectValue(ModelName, info.ModelName);
            // The series name is taken from the info's ModelNameFamily.
            ModelSeriesName = SelectValue(ModelSeriesName, info.ModelNameFamily);
            SerialNumber = SelectValue(SerialNumber, info.SerialNumber);
            ProductNumber = SelectValue(ProductNumber, info.ProductNumber);
            FirmwareVersion = SelectValue(FirmwareVersion, info.FirmwareVersion);
            FirmwareDate = SelectValue(FirmwareDate, info.FirmwareDate);
            DeviceLanguage = SelectValue(DeviceLanguage, info.DeviceLanguage);
            CountryAndRegionName = SelectValue(CountryAndRegionName, info.CountryAndRegionName);
        }

        /// <summary>
        /// The other value where it is set (not null, empty or the type's default), else the current one.
        /// </summary>
        protected T SelectValue<T>(T current, T other)
        {
            // For reference types default(T) is null, so only the string check adds anything; for
            // value types the default, such as 0, false or DateTime.MinValue, counts as unset and
            // the current value is returned.
            if (other == null || (other is string s && string.IsNullOrEmpty(s)) || Equals(other, default(T)))
            {
                return current;
            }
            return other;
        }

        /// <summary>
        /// Two records are the same printer when their Uuids match (case aside), or, where either has
        /// none, when their discovery data is the same; a discovered device is compared with this
        /// record's discovery data.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The same instance is always equal.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj is DiscoveredDevice discovered)
            {
                // A DiscoveredDevice is matched only against this record's discovery data, and
                // never when Discovery is null.
                return Discovery != null && Discovery.Equals(discovered);
            }
            if (!(obj is DeviceDataContract other))
            {
                return false;
            }
            // Uuids decide only when both records have one; for example "urn:uuid:ABC " and "abc"
            // both normalize to "abc" and match.
            if (!string.IsNullOrEmpty(Uuid) && !string.IsNullOrEmpty(other.Uuid))
            {
                return string.Equals(NormalizedUuid(Uuid), NormalizedUuid(other.Uuid), StringComparison.OrdinalIgnoreCase);
            }
            // When either Uuid is missing, the discovery data decides, and a record without
            // Discovery matches nothing here.
            return Discovery != null && Discovery.Equals(other.Discovery);
        }

        /// <summary>
        /// The discovered device is this record's printer by its unique id.
        /// </summary>
        public bool EqualsUniqueId(DiscoveredDevice other)
        {
            // This returns false when the record has no discovery data.
            return Discovery != null && Discovery.EqualsUniqueId(other);
        }

        public override int GetHashCode()
        {
            // A constant hash means records that Equals treats as the same printer, whether by
            // Uuid or by discovery data, always share a hash code; hashed collections then fall
            // back to Equals for every comparison.
            return 0;
        }

        public override string ToString()
        {
            // A missing IpAddress or name shows as empty text in the result.
            return $"{DisplayName} ({ModelName}) {IpAddress}";
        }

        private static string NormalizedUuid(string uuid)
        {
            // "urn:" is removed before "uuid:", so "URN:UUID:ABC" becomes "urn:uuid:abc", then
            // "uuid:abc", then "abc".
            return uuid.Trim().ToLowerInvariant().Replace("urn:", "").Replace("uuid:", "");
        }
    }
}
