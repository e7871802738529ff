/*
 * Sends WS-Discovery Probes and turns the replies into WsdProbeMatch objects. SearchAsync opens
 * the multicast client on MulticastEndPoint, sends one probe and raises ProbeMatchReceived for
 * every match until the token fires. ProbeAsync sends one probe straight to a single host through
 * the unicast client and returns its first match. Each probe carries a fresh message id, so
 * WsdProbeMatch.Parse drops replies to other probes, and each method disposes its client when it
 * ends.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery.Wsd
{
    public class WsdDiscoveryServer : IWsdDiscoveryServer
    {
        /// <summary>
        /// The standard WS-Discovery IPv4 group and port.
        /// </summary>
        public static readonly IPEndPoint DefaultMulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 3702);

        /// <summary>
        /// The developer settings' custom string that replaces the WS-Discovery group, as
        /// "address:port" (e.g. "127.0.0.1:3702" for a device on this computer).
        /// </summary>
        public const string MulticastEndPointKey = "WsdEndPoint";

        /// <summary>
        /// The types asked for: any device of the devices profile.
        /// </summary>
        public const string ProbeTypes = "wsdp:Device";

        private readonly IUdpMulticastClient _multicastClient;
        private readonly IUdpUnicastClient _unicastClient;
        private readonly ILogHelper _logger;

        public WsdDiscoveryServer(IUdpMulticastClient multicastClient, IUdpUnicastClient unicastClient, IDeveloperSettings developerSettings = null, ILogHelper logHelper = null)
        {
            _multicastClient = multicastClient;
            _unicastClient = unicastClient;
            _logger = logHelper;
            // EndPointSetting gets the developer settings, the key and the default group. The
            // setter can still replace the result.
            MulticastEndPoint = BonjourPrintersManager.EndPointSetting(developerSettings, MulticastEndPointKey, DefaultMulticastEndPoint);
        }

        public IPEndPoint MulticastEndPoint { get; set; }

        public event EventHandler<WsdProbeMatchEventArgs> ProbeMatchReceived;

        public async Task SearchAsync(CancellationToken token)
        {
            var messageId = "urn:uuid:" + Guid.NewGuid();
            try
            {
                _logger?.LogInfo(() => $"WS-Discovery probe to {MulticastEndPoint}");
                _multicastClient.Open(MulticastEndPoint);
                await _multicastClient.SendAsync(Encoding.UTF8.GetBytes(WsdProbeMatch.CreateProbe(messageId, ProbeTypes)));
                // The loop normally ends when the token fires: the pending ReceiveAsync throws
                // OperationCanceledException, which is caught below. A socket error or a closed
                // socket ends the search just as quietly.
                while (!token.IsCancellationRequested)
                {
                    var result = await _multicastClient.ReceiveAsync(token);
                    // A datagram that is not a matching ProbeMatches gives an empty list, and one
                    // reply can hold several matches.
                    foreach (var match in WsdProbeMatch.Parse(Encoding.UTF8.GetString(result.Buffer), messageId, result.RemoteEndPoint.Address))
                    {
                        ProbeMatchReceived?.Invoke(this, new WsdProbeMatchEventArgs(match));
                    }
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                // Runs on every exit, so the group is left and the socket closed even after
                // cancellation.
                _multicastClient.Dispose();
            }
        }

        public async Task<WsdProbeMatch> ProbeAsync(string address, TimeSpan timeout)
        {
            IPAddress ip;
            // Brackets are trimmed so that "[fe80::1]" parses. Anything that is not a literal
            // address goes to DNS outside the try below, so resolution errors reach the caller.
            if (!IPAddress.TryParse(address?.Trim('[', ']'), out ip))
            {
                var addresses = await Dns.GetHostAddressesAsync(address);
                ip = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                if (ip == null)
                {
                    return null;
                }
            }
            var messageId = "urn:uuid:" + Guid.NewGuid();
            using (var cts = new CancellationTokenSource(timeout))
            {
                try
                {
                    // The directed probe goes to the host itself on MulticastEndPoint's port,
                    // which is 3702 by default.
                    await _unicastClient.SendAsync(Encoding.UTF8.GetBytes(WsdProbeMatch.CreateProbe(messageId, ProbeTypes)), new IPEndPoint(ip, MulticastEndPoint.Port));
                    while (true)
                    {
                        // Replies with no match for this message id are skipped. When the timeout
                        // fires, the cancellation lands in the catch and null is returned.
                        var result = await _unicastClient.ReceiveAsync(cts.Token);
                        var match = WsdProbeMatch.Parse(Encoding.UTF8.GetString(result.Buffer), messageId, result.RemoteEndPoint.Address).FirstOrDefault();
                        if (match != null)
                        {
                            return match;
                        }
                    }
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is SocketException || ex is ObjectDisposedException)
                {
                    return null;
                }
                finally
                {
                    // The next ProbeAsync gets a new socket, because UdpUnicastClient creates one
                    // on its first send.
                    _unicastClient.Dispose();
                }
            }
        }

        public void Dispose()
        {
            _multicastClient.Dispose();
            _unicastClient.Dispose();
        }
    }
}
