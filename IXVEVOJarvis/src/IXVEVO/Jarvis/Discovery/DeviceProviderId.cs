/*
 * Fixed ids for the device providers. Each provider passes its own id to DeviceProviderBase, as
 * BleProvider does with BluetoothLe, and a DiscoveredDevice keeps the id of the provider that
 * found it in ProviderGuid.
 */
using System;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// The ids under which the device providers are registered, one per way of finding a device.
    /// </summary>
    public static class DeviceProviderId
    {
        /// <summary>
        /// None of these ids is Guid.Empty. InitializeFrom without overwrite treats Guid.Empty as
        /// "no provider yet", so a device that any provider found keeps its ProviderGuid.
        /// </summary>
        public static readonly Guid Bonjour = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a01");
        public static readonly Guid Wsd = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a02");
        public static readonly Guid Manual = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a03");
        public static readonly Guid Associated = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a04");
        public static readonly Guid Usb = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a05");
        public static readonly Guid IppUsb = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a06");
        public static readonly Guid WiFiAP = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a07");
        public static readonly Guid BluetoothLe = new Guid("6f1b2c30-51a8-4a0e-9a52-3d1c8e3b0a08");
    }
}
