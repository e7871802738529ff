using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery
{
    public enum DeviceDiscoveryServicesEventKind
    {
        /// <summary>
        /// A provider found a device; Device is what that provider knows.
        /// </summary>
        DeviceFound,

        /// <summary>
        /// A device no provider had found before in this search; Device is the merged device.
        /// </summary>
        UniqueDevice,

        /// <summary>
        /// Another provider, or another answer, added to a device already found; Device is the
        /// merged device.
        /// </summary>
        DeviceChanged,

        /// <summary>
        /// Every provider of the search has stopped.
        /// </summary>
        DiscoveryComplete,

        /// <summary>
        /// Raised right after DiscoveryComplete, once the service takes new searches again.
        /// </summary>
        DiscoveryServiceCompleted,
    }

    public class DeviceDiscoveryServicesEventArgs : EventArgs
    {
        public DeviceDiscoveryServicesEventArgs(DeviceDiscoveryServicesEventKind kind, DiscoveredDevice device, IDeviceProvider deviceProvider)
        {
            Kind = kind;
            Device = device;
            DeviceProvider = deviceProvider;
        }

        public DeviceDiscoveryServicesEventKind Kind { get; }

        public DiscoveredDevice Device { get; }

        /// <summary>
        /// The provider the event comes from; null for the events that end a search.
        /// </summary>
        public IDeviceProvider DeviceProvider { get; }
    }

    /// <summary>
    /// Runs the registered device providers together and merges what they find.
    /// </summary>
    public interface IDeviceDiscoveryService
    {
        event EventHandler<DeviceDiscoveryServicesEventArgs> DiscoveryEvent;

        IList<IDeviceProvider> DeviceProviders { get; }

        IAssociatedDeviceProvider AssociatedDeviceProvider { get; }

        IConnectionHelper ConnectionHelper { get; }

        bool SearchActive { get; }

        /// <summary>
        /// When two providers give one device different addresses, keep the IPv4 one.
        /// </summary>
        bool PreferIpV4 { get; set; }

        IDeviceProvider GetRegisteredProvider(Guid providerId);

        /// <summary>
        /// Only devices whose manufacturer or model name starts with one of these are reported;
        /// an empty list reports all.
        /// </summary>
        void SetMfgFilters(List<string> manufacturers);

        void SetEnabledProviders(List<Guid> providerIds);

        void SetProviderDurations(Dictionary<Guid, TimeSpan> durations);

        void SetProviderDelayStarts(Dictionary<Guid, TimeSpan> delays);

        /// <summary>
        /// Enables the default providers with their default durations and no delays.
        /// </summary>
        void RestoreDefaultProviderSettings();

        /// <summary>
        /// Starts the enabled providers; false when a search is already running or none is enabled.
        /// </summary>
        bool StartSearch();

        void StopSearch();

        /// <summary>
        /// The device at an address the user gave, or null when nothing there answers.
        /// </summary>
        Task<DiscoveredDevice> SearchByAddress(string address);

        /// <summary>
        /// Searches the network for the device with this id; null when no answer carries it.
        /// </summary>
        Task<DiscoveredDevice> SearchByUuid(string uuid);

        /// <summary>
        /// Asks the device again and updates it in place: at its known address, or, with
        /// <paramref name="searchByUuid"/>, wherever on the network its id answers (for a device
        /// whose address may have changed). A device that does not answer is marked offline.
        /// </summary>
        Task RefreshDeviceAsync(DiscoveredDevice device, bool searchByUuid = false);
    }
}
