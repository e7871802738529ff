using System;

namespace IXVEVO.Jarvis.Discovery
{
    public enum DeviceDiscoveryEventKind
    {
        SearchStarted,
        DeviceFound,
        SearchStopped,
    }

    public class DeviceDiscoveryEventArgs : EventArgs
    {
        public DeviceDiscoveryEventArgs(DeviceDiscoveryEventKind kind, DiscoveredDevice device = null)
        {
            Kind = kind;
            Device = device;
        }

        public DeviceDiscoveryEventKind Kind { get; }

        public DiscoveredDevice Device { get; }
    }

    public delegate void ProviderDiscoveryEventHandler(object sender, DeviceDiscoveryEventArgs args);

    /// <summary>
    /// One way of finding devices. A search runs for <see cref="SearchDuration"/> after
    /// <see cref="DelayStart"/>, or until <see cref="StopSearch"/>, raising DeviceFound for each
    /// device and SearchStopped once at its end.
    /// </summary>
    public interface IDeviceProvider
    {
        Guid ProviderGuid { get; }

        /// <summary>
        /// The provider's <see cref="DeviceProviderId"/>, which names it in logs and lists.
        /// </summary>
        Guid Description { get; }

        bool IsEnabled { get; set; }

        bool SearchActive { get; }

        TimeSpan SearchDuration { get; set; }

        TimeSpan DelayStart { get; set; }

        event ProviderDiscoveryEventHandler DeviceDiscoveryEvent;

        void StartSearch();

        void StopSearch();
    }
}
