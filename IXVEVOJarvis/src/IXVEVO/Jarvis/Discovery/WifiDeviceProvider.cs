using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    public interface IWifiDeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// Also report the set-up networks of small-business printers.
        /// </summary>
        bool IncludeSmb { get; set; }

        /// <summary>
        /// Also report printers' Wi-Fi Direct networks.
        /// </summary>
        bool IncludeWifiDirect { get; set; }
    }

    /// <summary>
    /// Finds printers by the Wi-Fi networks they open (set-up beacons, Wi-Fi Direct), from the
    /// access points the computer's Wi-Fi adapter sees. This build has no Wi-Fi adapter to scan,
    /// so a search finds no device and ends at once.
    /// </summary>
    public class WifiDeviceProvider : DeviceProviderBase, IWifiDeviceProvider
    {
        public WifiDeviceProvider(ILogHelper logHelper) : base(DeviceProviderId.WiFiAP, logHelper)
        {
        }

        public bool IncludeSmb { get; set; }

        public bool IncludeWifiDirect { get; set; }

        protected override Task SearchAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
