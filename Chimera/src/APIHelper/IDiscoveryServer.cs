using System;
using System.Threading.Tasks;
using Chimera.Discovery.DataModel;

namespace Chimera.APIHelper
{
    public delegate void DeviceFoundEventHandler(object sender, DeviceFoundEventArgs e);

    /// <summary>
    /// Carries a scanner that a discovery server found.
    /// </summary>
    public class DeviceFoundEventArgs : EventArgs
    {
        public DeviceFoundEventArgs(DiscoveredDevice device)
        {
            Device = device;
        }

        public DiscoveredDevice Device { get; private set; }
    }

    /// <summary>
    /// A discovery back end (WS-Discovery or Bonjour): Start searches for the given time and
    /// raises Received once per new scanner.
    /// </summary>
    public interface IDiscoveryServer
    {
        event DeviceFoundEventHandler Received;

        event EventHandler DiscoveryCompleted;

        string wsSearchType { get; set; }

        Guid guid { get; }

        Task<bool> Start(TimeSpan discoveryTime);

        void Stop();

        /// <summary>
        /// Asks one address directly; a back end that cannot do so finds nothing.
        /// </summary>
        Task<DiscoveredDevice> SearchByAddress(string address, int timeout = 5000)
        {
            return Task.FromResult<DiscoveredDevice>(null);
        }

        /// <summary>
        /// Looks for the device with the given endpoint id; a back end that cannot do so finds
        /// nothing.
        /// </summary>
        Task<DiscoveredDevice> SearchByID(string struuid, int timeout = 10000)
        {
            return Task.FromResult<DiscoveredDevice>(null);
        }
    }

    public interface IDiscoveryServerFactory
    {
        IDiscoveryServer CreateWSDiscoveryServer(bool isWSScanOnly);

        IDiscoveryServer CreateBonjourServer(string[] scanServiceTypes);
    }
}
