using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Discovery.Wsd
{
    public class WsdProbeMatchEventArgs : EventArgs
    {
        public WsdProbeMatchEventArgs(WsdProbeMatch match)
        {
            Match = match;
        }

        public WsdProbeMatch Match { get; }
    }

    /// <summary>
    /// Sends WS-Discovery Probes and reads the ProbeMatches that answer them.
    /// </summary>
    public interface IWsdDiscoveryServer : IDisposable
    {
        /// <summary>
        /// Where multicast probes go: the WS-Discovery group, or an address that stands in for it.
        /// Its port is also the port of directed probes.
        /// </summary>
        IPEndPoint MulticastEndPoint { get; set; }

        event EventHandler<WsdProbeMatchEventArgs> ProbeMatchReceived;

        /// <summary>
        /// Probes the group and raises ProbeMatchReceived for each match until the token fires.
        /// </summary>
        Task SearchAsync(CancellationToken token);

        /// <summary>
        /// Probes one host; returns its first match, or null when it does not answer in time.
        /// </summary>
        Task<WsdProbeMatch> ProbeAsync(string address, TimeSpan timeout);
    }
}
