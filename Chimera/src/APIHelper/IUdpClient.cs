using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Chimera.APIHelper
{
    /// <summary>
    /// The UDP socket that WS-Discovery multicasts a probe from and reads the answers on.
    /// </summary>
    public interface IUdpClient : IDisposable
    {
        Socket Client { get; }

        void JoinMulticastGroup(IPAddress multicastAddr);

        void DropMulticastGroup(IPAddress multicastAddr);

        Task<int> SendAsync(byte[] datagram, int bytes, string hostname, int port);

        Task<UdpReceiveResult> ReceiveAsync();
    }

    /// <summary>
    /// IUdpClient over the framework's UdpClient, bound to any free local port.
    /// </summary>
    public class UdpClientAdapter : UdpClient, IUdpClient
    {
    }
}
