/*
 * Runs one search across several providers and merges what they report into a list of unique
 * devices. StartSearch subscribes OnProviderEvent to each enabled provider and starts it. Each
 * DeviceFound that passes the manufacturer filter is raised as-is, merged by unique id, then
 * raised as UniqueDevice or DeviceChanged. Each SearchStopped unsubscribes; when the last running
 * provider stops, DiscoveryComplete and DiscoveryServiceCompleted are raised. The _running list
 * under _lock drives SearchActive and refuses overlapping searches. SearchByUuid and
 * RefreshDeviceAsync find a single device again through the network providers or the manual
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    public class DeviceDiscoveryService : IDeviceDiscoveryService
    {
        /// <summary>
        /// The providers a search uses unless told otherwise. The Wi-Fi access point and
        /// Bluetooth LE providers are searched by the set-up flow itself.
        /// </summary>
        public static readonly List<Guid> DefaultProviders = new List<Guid>
        {
            DeviceProviderId.Bonjour,
            DeviceProviderId.Wsd,
            DeviceProviderId.Manual,
            DeviceProviderId.Associated,
            DeviceProviderId.Usb,
            DeviceProviderId.IppUsb,
        };

        /// <summary>
        /// The providers that can find a device again by its id.
        /// </summary>
        private static readonly Guid[] NetworkProviders = { DeviceProviderId.Bonjour, DeviceProviderId.Wsd, DeviceProviderId.Manual };

        /// <summary>
        /// Guards _uniqueDevices and _running, because provider events arrive on thread-pool
        /// threads.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<IDeviceProvider> _providers;
        /// <summary>
        /// Holds merged copies, not the providers' instances; it is cleared at each StartSearch.
        /// </summary>
        private readonly List<DiscoveredDevice> _uniqueDevices = new List<DiscoveredDevice>();
        /// <summary>
        /// Providers whose SearchStopped has not arrived yet.
        /// </summary>
        private readonly List<IDeviceProvider> _running = new List<IDeviceProvider>();
        private readonly ILogHelper _logger;
        private List<string> _mfgFilters = new List<string>();

        public DeviceDiscoveryService(IEnumerable<IDeviceProvider> providers, IConnectionHelper connectionHelper, ILogHelper logHelper)
        {
            _logger = logHelper;
            _providers = providers.ToList();
            ConnectionHelper = connectionHelper;
            // Every provider starts with the default enablement, duration and zero delay.
            RestoreDefaultProviderSettings();
        }

        public event EventHandler<DeviceDiscoveryServicesEventArgs> DiscoveryEvent;

        public IList<IDeviceProvider> DeviceProviders => _providers.AsReadOnly();

        public IAssociatedDeviceProvider AssociatedDeviceProvider => GetRegisteredProvider(DeviceProviderId.Associated) as IAssociatedDeviceProvider;

        public IConnectionHelper ConnectionHelper { get; }

        public bool SearchActive
        {
            get
            {
                lock (_lock)
                {
                    return _running.Count > 0;
                }
            }
        }

        public bool PreferIpV4 { get; set; }

        public IDeviceProvider GetRegisteredProvider(Guid providerId)
        {
            return _providers.FirstOrDefault(p => p.ProviderGuid == providerId);
        }

        public void SetMfgFilters(List<string> manufacturers)
        {
            // The list is copied, so later changes to the caller's list do not affect filtering;
            // null means no filter.
            _mfgFilters = manufacturers?.ToList() ?? new List<string>();
        }

        public void SetEnabledProviders(List<Guid> providerIds)
        {
            foreach (var provider in _providers)
            {
                // Providers missing from the list are disabled.
                provider.IsEnabled = providerIds.Contains(provider.ProviderGuid);
            }
        }

        public void SetProviderDurations(Dictionary<Guid, TimeSpan> durations)
        {
            // Providers missing from the dictionary keep their current duration.
            foreach (var provider in _providers.Where(p => durations.ContainsKey(p.ProviderGuid)))
            {
                provider.SearchDuration = durations[provider.ProviderGuid];
            }
        }

        public void SetProviderDelayStarts(Dictionary<Guid, TimeSpan> delays)
        {
            foreach (var provider in _providers.Where(p => delays.ContainsKey(p.ProviderGuid)))
            {
                provider.DelayStart = delays[provider.ProviderGuid];
            }
        }

        public void RestoreDefaultProviderSettings()
        {
            SetEnabledProviders(DefaultProviders);
            // Resets every registered provider to DefaultSearchDuration and no start delay.
            SetProviderDurations(_providers.ToDictionary(p => p.ProviderGuid, p => DeviceProviderBase.DefaultSearchDuration));
            SetProviderDelayStarts(_providers.ToDictionary(p => p.ProviderGuid, p => TimeSpan.Zero));
        }

        public bool StartSearch()
        {
            List<IDeviceProvider> providers;
            lock (_lock)
            {
                // A new search is refused while any provider of the previous one is still running,
                // and when no provider is enabled.
                if (_running.Count > 0)
                {
                    return false;
                }
                providers = _providers.Where(p => p.IsEnabled).ToList();
                if (providers.Count == 0)
                {
                    return false;
                }
                _uniqueDevices.Clear();
                // Providers are recorded as running inside the lock, before any of them can raise
                // SearchStopped.
                _running.AddRange(providers);
            }
            _logger?.LogInfo(() => $"StartSearch providers:{string.Join(",", providers.Select(p => p.GetType().Name))} filters:{string.Join(",", _mfgFilters)}");
            foreach (var provider in providers)
            {
                // Subscribing before StartSearch ensures no event of the background search is
                // missed.
                provider.DeviceDiscoveryEvent += OnProviderEvent;
                provider.StartSearch();
            }
            return true;
        }

        public void StopSearch()
        {
            List<IDeviceProvider> running;
            lock (_lock)
            {
                // A copy is iterated because providers leave _running as their SearchStopped
                // arrives; completion is reported through those events, not here.
                running = _running.ToList();
            }
            foreach (var provider in running)
            {
                provider.StopSearch();
            }
        }

        private void OnProviderEvent(object sender, DeviceDiscoveryEventArgs args)
        {
            var provider = (IDeviceProvider)sender;
            if (args.Kind == DeviceDiscoveryEventKind.DeviceFound && args.Device != null)
            {
                // Filtered devices are neither raised nor merged.
                if (!PassesMfgFilters(args.Device))
                {
                    _logger?.LogInfo(() => $"Filtered out {args.Device}");
                    return;
                }
                // The provider's own record is raised first, before merging.
                Raise(DeviceDiscoveryServicesEventKind.DeviceFound, args.Device, provider);
                DiscoveredDevice merged;
                bool isNew;
                lock (_lock)
                {
                    // The same device means equal Uuids, or the same IP address when either Uuid
                    // is empty.
                    merged = _uniqueDevices.FirstOrDefault(d => d.EqualsUniqueId(args.Device));
                    isNew = merged == null;
                    if (isNew)
                    {
                        // A copy is stored so the provider's object is not changed by later
                        // merges.
                        merged = new DiscoveredDevice(args.Device);
                        _uniqueDevices.Add(merged);
                    }
                    else
                    {
                        // The kept address pair is restored as a unit after the merge, so Address
                        // and IpAddress come from the same report.
                        var keptAddress = merged.Network.Address;
                        var keptIp = merged.Network.IpAddress;
                        merged.InitializeFrom(args.Device, false);
                        if (PreferIpV4 && IsIpV4(args.Device.IpAddress) && !IsIpV4(keptIp))
                        {
                            merged.Network.IpAddress = args.Device.Network.IpAddress;
                            merged.Network.Address = args.Device.Network.Address;
                        }
                        else if (keptIp != null)
                        {
                            merged.Network.IpAddress = keptIp;
                            merged.Network.Address = keptAddress;
                        }
                    }
                }
                // The same merged instance is raised each time the device is seen again.
                Raise(isNew ? DeviceDiscoveryServicesEventKind.UniqueDevice : DeviceDiscoveryServicesEventKind.DeviceChanged, merged, provider);
            }
            else if (args.Kind == DeviceDiscoveryEventKind.SearchStopped)
            {
                // The handler is removed as the provider stops, so its next search reports only if
                // StartSearch subscribes again.
                provider.DeviceDiscoveryEvent -= OnProviderEvent;
                bool last;
                lock (_lock)
                {
                    // Only the removal that empties _running counts as the end; a provider that
                    // was not in the list does not trigger completion.
                    last = _running.Remove(provider) && _running.Count == 0;
                }
                if (last)
                {
                    _logger?.LogInfo("Discovery complete");
                    Raise(DeviceDiscoveryServicesEventKind.DiscoveryComplete, null, null);
                    Raise(DeviceDiscoveryServicesEventKind.DiscoveryServiceCompleted, null, null);
                }
            }
        }

        private bool PassesMfgFilters(DiscoveredDevice device)
        {
            // No filters, or a device giving neither manufacturer nor model, passes.
            if (_mfgFilters.Count == 0 || (string.IsNullOrEmpty(device.Manufacturer) && string.IsNullOrEmpty(device.ModelName)))
            {
                return true;
            }
            // Case-insensitive prefix match; for example, filter "ab" passes the model "Abc 100".
            return _mfgFilters.Any(f => (device.Manufacturer ?? string.Empty).StartsWith(f, StringComparison.OrdinalIgnoreCase)
                                        || (device.ModelName ?? string.Empty).StartsWith(f, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsIpV4(string address)
        {
            return IPAddress.TryParse(address ?? string.Empty, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork;
        }

        private void Raise(DeviceDiscoveryServicesEventKind kind, DiscoveredDevice device, IDeviceProvider provider)
        {
            // Raised on the provider's thread, outside the lock.
            DiscoveryEvent?.Invoke(this, new DeviceDiscoveryServicesEventArgs(kind, device, provider));
        }

        public Task<DiscoveredDevice> SearchByAddress(string address)
        {
            var manual = GetRegisteredProvider(DeviceProviderId.Manual) as ManualDeviceProvider;
            // Without a registered manual provider the result is null.
            return manual != null ? manual.SearchByAddress(address) : Task.FromResult<DiscoveredDevice>(null);
        }

        public async Task<DiscoveredDevice> SearchByUuid(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return null;
            }
            // Completed by the first matching device, or with null once every provider has
            // stopped.
            var found = new TaskCompletionSource<DiscoveredDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only registered network providers are used, whether enabled or not.
            var providers = NetworkProviders.Select(GetRegisteredProvider).Where(p => p != null).ToList();
            var stopped = 0;
            ProviderDiscoveryEventHandler handler = (sender, args) =>
            {
                if (args.Kind == DeviceDiscoveryEventKind.DeviceFound && string.Equals(args.Device?.Uuid, uuid, StringComparison.OrdinalIgnoreCase))
                {
                    found.TrySetResult(args.Device);
                }
                else if (args.Kind == DeviceDiscoveryEventKind.SearchStopped && Interlocked.Increment(ref stopped) == providers.Count)
                {
                    found.TrySetResult(null);
                }
            };
            foreach (var provider in providers)
            {
                provider.DeviceDiscoveryEvent += handler;
                if (provider.SearchActive)
                {
                    // A search already running reports to this handler too, and ends by itself.
                    continue;
                }
                provider.StartSearch();
            }
            // With no provider, nothing would complete the task, so null is set here.
            if (providers.Count == 0)
            {
                found.TrySetResult(null);
            }
            // The only time limit is the providers' own search durations.
            var device = await found.Task;
            // Providers are not stopped here; they run until their durations end.
            foreach (var provider in providers)
            {
                provider.DeviceDiscoveryEvent -= handler;
            }
            return device;
        }

        public async Task RefreshDeviceAsync(DiscoveredDevice device, bool searchByUuid = false)
        {
            if (device == null)
            {
                return;
            }
            DiscoveredDevice found = null;
            // A Uuid search runs only when asked and a Uuid exists; otherwise a network device is
            // looked up by IP through the manual provider.
            if (searchByUuid && !string.IsNullOrEmpty(device.Uuid))
            {
                found = await SearchByUuid(device.Uuid);
            }
            else if (device.IsNetworkConnected)
            {
                found = await SearchByAddress(device.Network.IpAddress);
            }
            if (found != null)
            {
                // With overwrite, the fresh values replace the stored ones.
                device.InitializeFrom(found, true);
            }
            else if (device.Network != null)
            {
                // When the device is not found, it is only marked offline and its other data is
                // kept.
                device.Network.IsOnline = false;
            }
        }
    }
}
