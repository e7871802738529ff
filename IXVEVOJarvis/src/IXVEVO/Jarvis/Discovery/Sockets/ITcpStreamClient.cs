using System;
using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Sockets
{
    /// <summary>
    /// A TCP connection to one port of a device.
    /// </summary>
    public interface ITcpStreamClient : IDisposable
    {
        /// <summary>
        /// Returns false when the host refuses, cannot be reached, or does not answer in time.
        /// </summary>
        Task<bool> ConnectAsync(string host, int port, TimeSpan timeout);

        Stream Stream { get; }
    }
}
