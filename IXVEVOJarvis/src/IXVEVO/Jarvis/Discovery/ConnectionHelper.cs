/*
 * Checks whether devices can be reached: a network device by opening a TCP connection to its web
 * address, and a USB device never. The DiscoveredDevice and DeviceDataContract overloads all end
 * in VerifyRemoteConnection. That method splits an optional port off the address and makes one or
 * two connect attempts. All attempts share one TCP client, guarded by a semaphore.
 * IsInternetAvailable looks only at local interfaces for a gateway and contacts no host.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    public class ConnectionHelper : IConnectionHelper
    {
        /// <summary>
        /// This timeout applies to each connect attempt, so a retry can take up to twice as long.
        /// </summary>
        public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);

        private readonly ITcpStreamClient _tcpClient;
        /// <summary>
        /// Only one connect runs at a time through the single shared _tcpClient.
        /// </summary>
        private readonly SemaphoreSlim _tcpLock = new SemaphoreSlim(1, 1);
        private readonly ILogHelper _logger;

        public ConnectionHelper(ITcpStreamClient tcpClient, ILogHelper logHelper)
        {
            _tcpClient = tcpClient;
            _logger = logHelper;
        }

        public bool IsInternetAvailable(string url = "")
        {
            try
            {
                // True when any interface that is up and not loopback has a gateway other than the
                // unspecified address.
                return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.GetIPProperties().GatewayAddresses.Any(g => !g.Address.Equals(IPAddress.Any) && !g.Address.Equals(IPAddress.IPv6Any)));
            }
            catch (NetworkInformationException)
            {
                // A failed interface query counts as no internet.
                return false;
            }
        }

        public bool IsValidIpAddress(string address)
        {
            // Brackets and spaces are stripped so "[fe80::1]" parses.
            if (string.IsNullOrWhiteSpace(address) || !IPAddress.TryParse(address.Trim().Trim('[', ']'), out var ip))
            {
                return false;
            }
            // IPAddress.TryParse accepts short forms such as "10.1" as IPv4; requiring four
            // dot-separated parts rejects them.
            return ip.AddressFamily == AddressFamily.InterNetworkV6 || address.Split('.').Length == 4;
        }

        public async Task<bool> VerifyRemoteConnection(string address, bool retry, int port)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            var host = address.Trim();
            var colon = host.LastIndexOf(':');
            var hasPort = host.StartsWith("[") ? colon > host.IndexOf(']') : colon > 0 && colon == host.IndexOf(':');
            // A non-numeric suffix leaves host and port as given.
            if (hasPort && int.TryParse(host.Substring(colon + 1), out var explicitPort))
            {
                port = explicitPort;
                host = host.Substring(0, colon);
            }
            // With retry there are two attempts, otherwise one; the first success returns at once.
            for (var attempt = retry ? 2 : 1; attempt > 0; attempt--)
            {
                await _tcpLock.WaitAsync();
                try
                {
                    if (await _tcpClient.ConnectAsync(host, port, ConnectTimeout))
                    {
                        return true;
                    }
                    _logger?.LogInfo(() => $"No connection to {host}:{port}");
                }
                finally
                {
                    // The client is disposed after every attempt, success included, before the
                    // lock is released, so no other caller touches it in between.
                    _tcpClient.Dispose();
                    _tcpLock.Release();
                }
            }
            return false;
        }

        public async Task<bool> VerifyNetworkConnection(DiscoveredDevice device, bool retry = false)
        {
            // A device without an IP address returns false and its IsOnline is left unchanged.
            if (device?.IsNetworkConnected != true)
            {
                return false;
            }
            // Address is preferred because it may carry the web port; 80 applies only when the
            // address has none.
            var online = await VerifyRemoteConnection(device.Network.Address ?? device.Network.IpAddress, retry, 80);
            device.Network.IsOnline = online;
            return online;
        }

        /// <summary>
        /// USB devices are reached through the macOS USB host, which this build does not have, so
        /// no USB device is connected.
        /// </summary>
        public Task<bool> VerifyUsbConnection(DiscoveredDevice device)
        {
            // The USB record is marked offline.
            if (device?.Usb != null)
            {
                device.Usb.IsOnline = false;
            }
            return Task.FromResult(false);
        }

        public Task<bool> VerifyDeviceConnection(DiscoveredDevice device, bool retry = false)
        {
            // A device with an IP address is checked over the network; anything else, null
            // included, takes the USB path and gets false.
            return device?.IsNetworkConnected == true ? VerifyNetworkConnection(device, retry) : VerifyUsbConnection(device);
        }

        /// <summary>
        /// The contract overloads check the contract's Discovery record, so results are written
        /// there.
        /// </summary>
        public Task<bool> VerifyNetworkConnection(DeviceDataContract device, bool retry = false)
        {
            return VerifyNetworkConnection(device?.Discovery, retry);
        }

        public Task<bool> VerifyUsbConnection(DeviceDataContract device)
        {
            return VerifyUsbConnection(device?.Discovery);
        }

        public Task<bool> VerifyDeviceConnection(DeviceDataContract device, bool retry = false)
        {
            return VerifyDeviceConnection(device?.Discovery, retry);
        }
    }
}
