/*
 * Runs each provider's search on a background task. StartSearch marks the provider active and
 * creates a fresh cancellation source. RunSearchAsync waits DelayStart, raises SearchStarted, arms
 * the source for SearchDuration and awaits the provider's SearchAsync. However it ends (timeout,
 * StopSearch, early return or exception), finally clears the state and raises SearchStopped, which
 * the discovery service counts on. _lock guards SearchActive and _searchCts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// The search cycle every provider shares: delay, search until the duration ends or the search
    /// is stopped, then SearchStopped. Each provider only says how it searches.
    /// </summary>
    public abstract class DeviceProviderBase : IDeviceProvider
    {
        public static readonly TimeSpan DefaultSearchDuration = TimeSpan.FromSeconds(10);

        private readonly object _lock = new object();
        private CancellationTokenSource _searchCts;

        protected DeviceProviderBase(Guid providerGuid, ILogHelper logHelper)
        {
            ProviderGuid = providerGuid;
            Logger = logHelper;
        }

        protected ILogHelper Logger { get; }

        public Guid ProviderGuid { get; }

        public Guid Description => ProviderGuid;

        public bool IsEnabled { get; set; } = true;

        public bool SearchActive { get; private set; }

        public TimeSpan SearchDuration { get; set; } = DefaultSearchDuration;

        public TimeSpan DelayStart { get; set; } = TimeSpan.Zero;

        public event ProviderDiscoveryEventHandler DeviceDiscoveryEvent;

        public void StartSearch()
        {
            CancellationTokenSource cts;
            lock (_lock)
            {
                // A second start while active is ignored; it neither restarts nor extends the
                // search.
                if (SearchActive)
                {
                    return;
                }
                SearchActive = true;
                cts = _searchCts = new CancellationTokenSource();
            }
            // StartSearch returns at once, and all events are raised from the thread pool.
            Task.Run(() => RunSearchAsync(cts));
        }

        public void StopSearch()
        {
            lock (_lock)
            {
                // Does nothing when no search runs. Cancelling under the lock cannot hit a
                // disposed source, because finally clears _searchCts under the same lock before
                // disposing it.
                _searchCts?.Cancel();
            }
        }

        private async Task RunSearchAsync(CancellationTokenSource cts)
        {
            try
            {
                // A stop during the delay skips SearchStarted, but SearchStopped is still raised.
                await Task.Delay(DelayStart, cts.Token);
                Logger?.LogInfo(() => $"{GetType().Name} search started for {SearchDuration}");
                Raise(DeviceDiscoveryEventKind.SearchStarted, null);
                // The timer starts after the delay, so a search lasts up to DelayStart plus
                // SearchDuration, e.g. 2 s + 10 s = 12 s.
                cts.CancelAfter(SearchDuration);
                await SearchAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so SearchStopped still follows.
                Logger?.LogException($"{GetType().Name} search failed", ex);
            }
            finally
            {
                lock (_lock)
                {
                    // The state is cleared before SearchStopped, so a handler may start a new
                    // search at once.
                    SearchActive = false;
                    _searchCts = null;
                }
                cts.Dispose();
                Logger?.LogInfo(() => $"{GetType().Name} search stopped");
                Raise(DeviceDiscoveryEventKind.SearchStopped, null);
            }
        }

        /// <summary>
        /// Searches until the token fires, reporting each device through <see cref="OnDeviceFound"/>.
        /// It may return earlier when it has nothing more to find.
        /// </summary>
        protected abstract Task SearchAsync(CancellationToken token);

        protected void OnDeviceFound(DiscoveredDevice device)
        {
            // The caller's device object is stamped with this provider before it is raised.
            device.ProviderGuid = ProviderGuid;
            device.DiscoveryProviderDescText = GetType().Name;
            Logger?.LogInfo(() => $"{GetType().Name} found {device}");
            Raise(DeviceDiscoveryEventKind.DeviceFound, device);
        }

        private void Raise(DeviceDiscoveryEventKind kind, DiscoveredDevice device)
        {
            DeviceDiscoveryEvent?.Invoke(this, new DeviceDiscoveryEventArgs(kind, device));
        }
    }
}
