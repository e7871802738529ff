using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Sockets
{
    /// <summary>
    /// A UDP socket that sends a request to one host and reads the answers it sends back.
    /// </summary>
    public interface IUdpUnicastClient : IDisposable
    {
        Task<int> SendAsync(byte[] datagram, IPEndPoint remote);

        Task<UdpReceiveResult> ReceiveAsync(CancellationToken token);
    }
}
