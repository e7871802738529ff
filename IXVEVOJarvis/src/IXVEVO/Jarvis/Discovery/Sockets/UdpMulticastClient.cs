using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Sockets
{
    public class UdpMulticastClient : IUdpMulticastClient
    {
        private UdpClient _client;
        private IPEndPoint _group;

        public void Open(IPEndPoint group)
        {
            _group = group;
            // Port 0 lets the system pick the local port, and the wildcard address follows the
            // target's address family.
            _client = new UdpClient(new IPEndPoint(group.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
            if (IsMulticast(group.Address))
            {
                _client.MulticastLoopback = true;
                _client.JoinMulticastGroup(group.Address);
            }
        }

        public Task<int> SendAsync(byte[] datagram)
        {
            return _client.SendAsync(datagram, datagram.Length, _group);
        }

        public async Task<UdpReceiveResult> ReceiveAsync(CancellationToken token)
        {
            return await _client.ReceiveAsync(token);
        }

        public void Dispose()
        {
            try
            {
                // The null check lets Dispose run before Open. A failure to leave the group is
                // ignored so that the socket is still closed.
                if (_client != null && IsMulticast(_group.Address))
                {
                    _client.DropMulticastGroup(_group.Address);
                }
            }
            catch (SocketException)
            {
            }
            _client?.Dispose();
            _client = null;
        }

        internal static bool IsMulticast(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return address.IsIPv6Multicast;
            }
            // 224.0.0.0/4
            return (address.GetAddressBytes()[0] & 0xF0) == 0xE0;
        }
    }
}
