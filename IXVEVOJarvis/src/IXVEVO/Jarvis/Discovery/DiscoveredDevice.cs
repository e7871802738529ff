using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IXVEVO.Jarvis.Definitions;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// What discovery knows about one device: how it was found (the provider) and how it can be
    /// reached (network, USB, Wi-Fi access point, Bluetooth LE), with the raw service records of
    /// the protocol that found it. A device found by several providers is merged into one through
    /// <see cref="InitializeFrom(DiscoveredDevice, bool)"/>.
    /// </summary>
    public class DiscoveredDevice
    {
        public DiscoveredDevice()
        {
            Network = new DiscoveredNetwork();
            Usb = new DiscoveredUsb();
            WiFi = new DiscoveredWiFi();
            Bluetooth = new DiscoveredBluetooth();
            SystemDevices = new List<SystemDevice>();
            MdnsServiceTypes = new List<string>();
            MdnsIppProperties = new List<string>();
            WsdServiceTypes = new List<string>();
            WsdExtServiceTypes = new List<string>();
        }

        /// <summary>
        /// A copy of what <paramref name="other"/> knows.
        /// </summary>
        public DiscoveredDevice(DiscoveredDevice other) : this()
        {
            InitializeFrom(other);
        }

        /// <summary>
        /// A copy of how the application's record of a device was found, with the record's names.
        /// </summary>
        public DiscoveredDevice(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract device) : this(device.Discovery)
        {
            Uuid = string.IsNullOrEmpty(device.Uuid) ? Uuid : device.Uuid;
            DisplayName = string.IsNullOrEmpty(device.DisplayName) ? DisplayName : device.DisplayName;
            ModelName = string.IsNullOrEmpty(device.ModelName) ? ModelName : device.ModelName;
        }

        /// <summary>
        /// The device's unique id: the mDNS "UUID" TXT value, or the WS-Discovery endpoint address
        /// without its "urn:uuid:" prefix.
        /// </summary>
        public string Uuid { get; set; }

        public string DisplayName { get; set; }

        public string ModelName { get; set; }

        public string Manufacturer { get; set; }

        /// <summary>
        /// The product number the device gave to IP discovery (mDNS "ty"/"product", WS-Discovery
        /// "MDL"), empty when the device named no supported protocol.
        /// </summary>
        public string IpDiscoveryProductId { get; set; }

        /// <summary>
        /// The provider that found the device (a <see cref="DeviceProviderId"/> value).
        /// </summary>
        public Guid ProviderGuid { get; set; }

        public Guid ProviderId => ProviderGuid;

        public string DiscoveryProviderDescText { get; set; }

        /// <summary>
        /// True when the device is installed as a print queue of this computer.
        /// </summary>
        public bool IsAssociated { get; set; }

        public DiscoveredNetwork Network { get; set; }

        public DiscoveredUsb Usb { get; set; }

        public DiscoveredWiFi WiFi { get; set; }

        public DiscoveredBluetooth Bluetooth { get; set; }

        /// <summary>
        /// The print queues of this computer that lead to the device.
        /// </summary>
        public List<SystemDevice> SystemDevices { get; set; }

        /// <summary>
        /// mDNS service instance types, e.g. "_ipp._tcp.local" or "_uscan._tcp.local".
        /// </summary>
        public List<string> MdnsServiceTypes { get; set; }

        /// <summary>
        /// mDNS TXT strings, each "key=value".
        /// </summary>
        public List<string> MdnsIppProperties { get; set; }

        /// <summary>
        /// WS-Discovery hosted services, each "type=address", e.g.
        /// "wscn:ScannerServiceType=http://host:port/WebServices/ScannerService".
        /// </summary>
        public List<string> WsdServiceTypes { get; set; }

        /// <summary>
        /// Service names from the vendor extension of a WS-Discovery ProbeMatch, e.g. "eSCL".
        /// </summary>
        public List<string> WsdExtServiceTypes { get; set; }

        public bool IsNetworkConnected => !string.IsNullOrEmpty(Network?.IpAddress);

        public bool IsUsbConnected => Usb?.IsConnected == true;

        public bool IsBluetoothConnected => Bluetooth != null && Bluetooth.DeviceId != Guid.Empty;

        public bool IsOnline => (Network?.IsOnline ?? false) || (Usb?.IsOnline ?? false);

        /// <summary>
        /// The address that reaches the device's web server: the network address when it has one,
        /// otherwise the USB one.
        /// </summary>
        public string Address => IsNetworkConnected ? Network.Address : Usb?.Address;

        public string IpAddress => Network?.IpAddress;

        public string Ssid => WiFi?.Ssid;

        public string ConnectionInfo =>
            IsNetworkConnected ? $"network {Network.Address}" : IsUsbConnected ? $"usb {Usb.Address}" : IsBluetoothConnected ? $"ble {Bluetooth.DeviceId}" : !string.IsNullOrEmpty(WiFi?.Ssid) ? $"wifi {WiFi.Ssid}" : "none";

        /// <summary>
        /// The same device: equal Uuids, or, when either has none, the same network address.
        /// </summary>
        public bool EqualsUniqueId(DiscoveredDevice other)
        {
            if (other == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(Uuid) && !string.IsNullOrEmpty(other.Uuid))
            {
                return string.Equals(Uuid, other.Uuid, StringComparison.OrdinalIgnoreCase);
            }
            return IsNetworkConnected && string.Equals(IpAddress, other.IpAddress, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The same model, reached the same way (network or USB).
        /// </summary>
        public bool IsSameModelConnectionAndTypeAs(DiscoveredDevice other)
        {
            return other != null
                   && string.Equals(ModelName, other.ModelName, StringComparison.OrdinalIgnoreCase)
                   && IsNetworkConnected == other.IsNetworkConnected
                   && IsUsbConnected == other.IsUsbConnected;
        }

        /// <summary>
        /// Takes over what <paramref name="other"/> knows. With <paramref name="overwrite"/> every
        /// value of other replaces this one's; without it, only values this device lacks are taken,
        /// and the online state and service records are always refreshed.
        /// </summary>
        public void InitializeFrom(DiscoveredDevice other, bool overwrite = true)
        {
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }
            string Pick(string mine, string theirs) => overwrite ? (string.IsNullOrEmpty(theirs) ? mine : theirs) : (string.IsNullOrEmpty(mine) ? theirs : mine);

            Uuid = Pick(Uuid, other.Uuid);
            DisplayName = Pick(DisplayName, other.DisplayName);
            ModelName = Pick(ModelName, other.ModelName);
            Manufacturer = Pick(Manufacturer, other.Manufacturer);
            IpDiscoveryProductId = Pick(IpDiscoveryProductId, other.IpDiscoveryProductId);
            DiscoveryProviderDescText = Pick(DiscoveryProviderDescText, other.DiscoveryProviderDescText);
            if (overwrite || ProviderGuid == Guid.Empty)
            {
                ProviderGuid = other.ProviderGuid;
            }
            IsAssociated = IsAssociated || other.IsAssociated;

            if (other.IsNetworkConnected)
            {
                Network = Network ?? new DiscoveredNetwork();
                Network.Address = Pick(Network.Address, other.Network.Address);
                Network.IpAddress = Pick(Network.IpAddress, other.Network.IpAddress);
                Network.DnsHostName = Pick(Network.DnsHostName, other.Network.DnsHostName);
                Network.DnsServiceName = Pick(Network.DnsServiceName, other.Network.DnsServiceName);
                Network.Mac = Pick(Network.Mac, other.Network.Mac);
                Network.IsOnline = other.Network.IsOnline;
            }
            if (other.IsUsbConnected)
            {
                Usb = other.Usb;
            }
            if (!string.IsNullOrEmpty(other.WiFi?.Ssid))
            {
                WiFi = other.WiFi;
            }
            if (other.IsBluetoothConnected)
            {
                Bluetooth = other.Bluetooth;
            }
            foreach (var systemDevice in other.SystemDevices ?? new List<SystemDevice>())
            {
                if (!SystemDevices.Any(s => s.Path == systemDevice.Path))
                {
                    SystemDevices.Add(systemDevice);
                }
            }
            MdnsServiceTypes = Merge(MdnsServiceTypes, other.MdnsServiceTypes);
            MdnsIppProperties = Merge(MdnsIppProperties, other.MdnsIppProperties);
            WsdServiceTypes = Merge(WsdServiceTypes, other.WsdServiceTypes);
            WsdExtServiceTypes = Merge(WsdExtServiceTypes, other.WsdExtServiceTypes);
        }

        private static List<string> Merge(List<string> mine, List<string> theirs)
        {
            return (mine ?? new List<string>()).Union(theirs ?? new List<string>()).ToList();
        }

        public override bool Equals(object obj)
        {
            var other = obj as DiscoveredDevice;
            return other != null && (ReferenceEquals(this, other) || (EqualsUniqueId(other) && IsNetworkConnected == other.IsNetworkConnected));
        }

        public override int GetHashCode()
        {
            return (Uuid ?? IpAddress ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return $"{DisplayName} ({ModelName}) uuid:{Uuid} {ConnectionInfo} online:{IsOnline}";
        }
    }

    /// <summary>
    /// How the device is reached on the network.
    /// </summary>
    public class DiscoveredNetwork
    {
        /// <summary>
        /// The host and port of the device's web server ("192.0.2.7" or "192.0.2.7:8080"); the
        /// port is left out when it is 80.
        /// </summary>
        public string Address { get; set; }

        public string IpAddress { get; set; }

        public string Ip => IpAddress;

        /// <summary>
        /// The host name the device gave (mDNS SRV target, or the WS-Discovery vendor extension).
        /// </summary>
        public string DnsHostName { get; set; }

        /// <summary>
        /// The mDNS service instance name, e.g. "Office printer._ipp._tcp.local".
        /// </summary>
        public string DnsServiceName { get; set; }

        public string DnsMdns => DnsHostName;

        public string Mac { get; set; }

        public bool IsOnline { get; set; }
    }

    /// <summary>
    /// How the device is reached over USB.
    /// </summary>
    public class DiscoveredUsb
    {
        public string Address { get; set; }

        public bool IsConnected { get; set; }

        public bool IsOnline { get; set; }

        /// <summary>
        /// Where this computer reaches the USB printer in this session; not kept with stored devices.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public Uri MacDeviceAddress { get; set; }

        public string ScanName { get; set; }

        public string WinUsbDeviceInstancePath { get; set; }
    }

    /// <summary>
    /// The access point the device opens (Wi-Fi Direct, or a set-up beacon).
    /// </summary>
    public class DiscoveredWiFi
    {
        public string Ssid { get; set; }

        public DeviceSsidChecker.WirelessMode Mode { get; set; }

        public DeviceSsidChecker.AwcVersion AwcType { get; set; }

        public bool IsSmb { get; set; }

        public string ProductSku { get; set; }

        /// <summary>
        /// The access point as the Wi-Fi scan saw it; not kept with stored devices.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public IWifiNetworkInfo Info { get; set; }
    }

    public class DiscoveredBluetooth
    {
        public Guid DeviceId { get; set; }
    }

    /// <summary>
    /// A print queue of this computer.
    /// </summary>
    public class SystemDevice
    {
        /// <summary>
        /// The queue's device URI.
        /// </summary>
        public string Path { get; set; }

        public string PrinterPort { get; set; }

        public string ContainerId { get; set; }
    }
}
