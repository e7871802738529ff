using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Sockets
{
    /// <summary>
    /// A UDP socket that sends a request to a multicast group (or to any one address that stands in
    /// for the group) and reads the answers that come back to it.
    /// </summary>
    public interface IUdpMulticastClient : IDisposable
    {
        /// <summary>
        /// Opens the socket on an ephemeral port, joining the group when it is a multicast address.
        /// </summary>
        void Open(IPEndPoint group);

        Task<int> SendAsync(byte[] datagram);

        /// <summary>
        /// Waits for the next datagram; ends with OperationCanceledException when the token fires.
        /// </summary>
        Task<UdpReceiveResult> ReceiveAsync(CancellationToken token);
    }
}
