/*
 * Opens a new TcpClient for each connect attempt. It reports a refusal, an unreachable host or a
 * timeout as false instead of throwing, and hands out Stream only while that client is connected.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Sockets
{
    public class TcpStreamClient : ITcpStreamClient
    {
        private TcpClient _client;

        public Stream Stream => _client?.Connected == true ? _client.GetStream() : null;

        public async Task<bool> ConnectAsync(string host, int port, TimeSpan timeout)
        {
            // A second call closes the earlier connection first.
            _client?.Dispose();
            _client = new TcpClient();
            using (var cts = new CancellationTokenSource(timeout))
            {
                try
                {
                    // Brackets are trimmed so that a URL-style IPv6 host such as "[fe80::1]" is
                    // passed bare. The token cancels the attempt once timeout passes, which lands
                    // in the catch.
                    await _client.ConnectAsync(host.Trim('[', ']'), port, cts.Token);
                    return true;
                }
                catch (Exception ex) when (ex is SocketException || ex is OperationCanceledException)
                {
                    return false;
                }
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }
}
