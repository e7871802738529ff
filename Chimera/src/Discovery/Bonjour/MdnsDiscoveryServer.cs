/*
 * Turns a Bonjour/mDNS resolver obtained from ApiHelper into an IDiscoveryServer. Start subscribes
 * to the resolver's device-found and completion events, then begins a timed search for the service
 * types given to the constructor. Each found record becomes a DiscoveredDevice and is deduplicated
 * by address against a list kept for the life of the instance. Only first sightings are raised
 * through Received. When the resolver reports completion, or a caller calls Stop, the search is
 * stopped, the handlers are detached, the resolver reference is dropped and DiscoveryCompleted is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Chimera.APIHelper;
using Chimera.Discovery.DataModel;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Logger;

namespace Chimera.Discovery.Bonjour
{
    #region Framework class
    public class MdnsDiscoveryServer : IDiscoveryServer
    {
        /// <summary>
        /// Static, so one helper is shared by every instance. A replacement must be assigned before
        /// Start creates the resolver.
        /// </summary>
        public static IAPIHelper ApiHelper
        {
            get => apiHelper;
            set => apiHelper = value;
        }

        /// <summary>
        /// This list is not cleared by Stop. An address reported in an earlier search is therefore
        /// not raised again by the same instance.
        /// </summary>
        private readonly List<DiscoveredDevice> _uniqueDeviceList = new List<DiscoveredDevice>();
        public MdnsDiscoveryServer(string[] scanServiceTypes)
        {
            _scanServiceTypes = scanServiceTypes;
        }

        public event APIHelper.DeviceFoundEventHandler Received;
        public event EventHandler DiscoveryCompleted;
        public string wsSearchType { get; set; }
        public Task<bool> Start(TimeSpan discoveryTime)
        {
            using (new Logging(this))
            {
                if (_isStarted)
                    return Task.FromResult(false);
                // The resolver is created lazily. Stop sets it to null, so the next Start builds a
                // fresh one.
                if (_client == null)
                    _client = ApiHelper.CreateMdnsResolver();

                _client.DeviceFound += DeviceFoundHandler;
                _client.DiscoveryCompleted += DiscoveryCompletedHandler;
                _client.StartSearch(discoveryTime, _scanServiceTypes.ToList());

                return Task.FromResult(true);
            }
        }

        public void Stop()
        {
            using (new Logging(this))
            {
                // The _isStopping flag blocks reentry. The completion handler calls Stop, and Stop
                // can also be called from outside while a stop is in progress.
                if (_client == null || _isStopping)
                {
                    Logging.Write("client is already null, or we are already trying to stop.");
                    return;
                }

                _isStopping = true;
                // The StopSearch task is not awaited. Handlers are detached immediately
                // afterwards, so events that arrive later are not handled here.
                _client.StopSearch().ConfigureAwait(false);
                _client.DeviceFound -= DeviceFoundHandler;
                _client.DiscoveryCompleted -= DiscoveryCompletedHandler;
                _client = null;
                _isStarted = false;

                // This event is raised only after the client is cleared, so a listener that calls
                // Start from it gets a new resolver.
                DiscoveryCompleted?.Invoke(this, EventArgs.Empty);

                _isStopping = false;
            }
        }

        private void DiscoveryCompletedHandler(object sender, EventArgs args)
        {
            Stop();
        }

        private void DeviceFoundHandler(object sender, IXVEVO.Jarvis.Discovery.Mdns.DeviceFoundEventArgs args)
        {
            // A record that is not a DnsDevice arrives as null and is ignored by
            // NotifyDeviceFound.
            NotifyDeviceFound(args.BonjourDevice as DnsDevice);
        }

        public Guid guid { get; } //private fields

        #endregion

        private bool _isStarted = false;
        private IBonjourPrintersManager _client;
        private int _totalDevResponseCount = 0;
        private string[] _scanServiceTypes;
        private bool _isStopping = false;
        private static IAPIHelper apiHelper = APIHelper.APIHelperInstance.Instance;

        private void NotifyDeviceFound(DnsDevice dnsDevice)
        {


            using (new Logging(this))
            {
                if (dnsDevice != null)
                {
                    bool newOne = false;
                    var device = DiscoveredDeviceFactory.CreateDevice(dnsDevice);
                    if (device != null)
                    {
                        // This counts every record that yields a device, repeats included.
                        // Example: three responses from one printer log "Total Device Responses:
                        // 3, Unique Devices: 1".
                        _totalDevResponseCount++;
                        // The lock makes the duplicate check and the add one step when records
                        // arrive concurrently.
                        lock (_uniqueDeviceList)
                            if (!IsDeviceInUniqueList(device))
                            {
                                newOne = true;
                                _uniqueDeviceList.Add(device);
                            }

                        if (newOne)
                        {
                            Logging.Write("BonjourDeviceProvider:DefaultManager_PrinterFound DeviceFound " + device.Name +
                                       " " + device.Address + " " + device.Description);
                            Received?.Invoke(this, new APIHelper.DeviceFoundEventArgs(device));
                        }
                        Logging.Write("BonjourDeviceProvider:- Total Device Responses: " + _totalDevResponseCount + ", Unique Devices: " +
                                   _uniqueDeviceList.Count);
                    }
                    else
                    {
                        Logging.Write("error: unable to create bonjour device from dnsDevice records. dnsDevice was {0}",dnsDevice.Hostname);
                    }
                }
            }
        }

        private bool IsDeviceInUniqueList(DiscoveredDevice device)
        {
            // Matching is by Address with ordinal, case-sensitive string equality; no other field
            // is compared.
            foreach (var deviceInList in _uniqueDeviceList.Where(deviceInList => deviceInList.Address.Equals(device.Address)))
                return true;
            return false;
        }
    }
}
