using System;
using IXVEVO.Jarvis.Discovery;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// A device that no provider had found before in this search, as the picker keeps it.
    /// </summary>
    public class UniqueDeviceDiscoveredEventArgs : EventArgs
    {
        public SmartAppDeviceDataContract Device { get; set; }

        public IDeviceProvider DeviceProvider { get; set; }
    }

    /// <summary>
    /// What is known of a unique device now, with the provider that told it.
    /// </summary>
    public class UniqueDeviceStateArgs : EventArgs
    {
        public SmartAppDeviceDataContract Device { get; set; }

        public IDeviceProvider DeviceProvider { get; set; }
    }

    /// <summary>
    /// A device already found whose data changed.
    /// </summary>
    public class UniqueDeviceChangedArgs : EventArgs
    {
        public SmartAppDeviceDataContract Device { get; set; }
    }
}
