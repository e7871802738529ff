using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Checks whether the computer has a network and whether a device answers on it.
    /// </summary>
    public interface IConnectionHelper
    {
        /// <summary>
        /// True when a network interface other than loopback is up and has a gateway. No request
        /// is sent; <paramref name="url"/> names the service the caller wants to reach.
        /// </summary>
        bool IsInternetAvailable(string url = "");

        /// <summary>
        /// True for an IPv4 address in dotted form or an IPv6 address, not for a host name.
        /// </summary>
        bool IsValidIpAddress(string address);

        /// <summary>
        /// True when a TCP connection to the address opens; a port in the address ("host:port")
        /// wins over <paramref name="port"/>. With <paramref name="retry"/>, a failed attempt is
        /// made once more.
        /// </summary>
        Task<bool> VerifyRemoteConnection(string address, bool retry, int port);

        /// <summary>
        /// Opens a TCP connection to the device's web server and records the result as the
        /// device's network online state.
        /// </summary>
        Task<bool> VerifyNetworkConnection(DiscoveredDevice device, bool retry = false);

        /// <summary>
        /// Checks the device's USB connection and records the result as its USB online state.
        /// </summary>
        Task<bool> VerifyUsbConnection(DiscoveredDevice device);

        /// <summary>
        /// The network check for a network device, else the USB check.
        /// </summary>
        Task<bool> VerifyDeviceConnection(DiscoveredDevice device, bool retry = false);

        Task<bool> VerifyNetworkConnection(DeviceDataContract device, bool retry = false);

        Task<bool> VerifyUsbConnection(DeviceDataContract device);

        Task<bool> VerifyDeviceConnection(DeviceDataContract device, bool retry = false);
    }
}
