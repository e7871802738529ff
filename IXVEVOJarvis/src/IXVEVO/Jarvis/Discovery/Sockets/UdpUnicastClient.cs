/*
 * Creates its socket on the first send, in the remote's address family, and reads answers on that
 * same socket, so ReceiveAsync needs a prior SendAsync. Dispose drops the socket, and the next
 * send makes a new one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Sockets
{
    public class UdpUnicastClient : IUdpUnicastClient
    {
        private UdpClient _client;

        public Task<int> SendAsync(byte[] datagram, IPEndPoint remote)
        {
            if (_client == null)
            {
                // The socket is not bound here; the send picks the local port that answers come
                // back to.
                _client = new UdpClient(remote.AddressFamily);
            }
            return _client.SendAsync(datagram, datagram.Length, remote);
        }

        public async Task<UdpReceiveResult> ReceiveAsync(CancellationToken token)
        {
            return await _client.ReceiveAsync(token);
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }
}
