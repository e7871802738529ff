/*
 * Provides a test device that answers UDP datagrams on a loopback port chosen by the system. A
 * background loop receives each datagram, passes its bytes to the answer function chosen by a
 * factory, and sends any non-null reply back to the sender's endpoint. The WS-Discovery factory
 * answers a probe with ProbeMatches that echo its MessageID. The mDNS factory answers only PTR
 * queries for _ipp._tcp.local with PTR, SRV, TXT and A records. Dispose cancels the loop and
 * closes the socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Makaretu.Dns;

namespace Tests.Jarvis.Discovery
{
    /// <summary>
    /// Test helpers: a device on 127.0.0.1 that answers WS-Discovery probes or mDNS queries.
    /// </summary>
    internal sealed class Responder : IDisposable
    {
        /// <summary>
        /// Port 0 gives a free port, and EndPoint reports the port that was picked.
        /// </summary>
        private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private Responder(Func<byte[], byte[]> answer)
        {
            Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    // Cancelling the token in Dispose ends the pending receive, and with it the
                    // loop.
                    var request = await _udp.ReceiveAsync(_cts.Token);
                    var reply = answer(request.Buffer);
                    if (reply != null)
                    {
                        // The reply goes to the sender's own socket as unicast, not to a multicast
                        // group.
                        await _udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                    }
                }
            });
        }

        public IPEndPoint EndPoint => (IPEndPoint)_udp.Client.LocalEndPoint;

        public static Responder Wsd(string uuid, string xaddr, string deviceId) => new Responder(request =>
        {
            XNamespace wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
            // The probe's MessageID is echoed in RelatesTo, which is what WsdProbeMatch.Parse
            // checks before accepting a match.
            var messageId = XDocument.Parse(Encoding.UTF8.GetString(request)).Descendants(wsa + "MessageID").Single().Value;
            return Encoding.UTF8.GetBytes(
                "<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope' xmlns:wsa='http://schemas.xmlsoap.org/ws/2004/08/addressing' xmlns:wsd='http://schemas.xmlsoap.org/ws/2005/04/discovery' xmlns:hpd='http://www.hp.com/schemas/imaging/con/discovery/2006/09/19'>" +
                "<soap:Header><wsa:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</wsa:Action>" +
                $"<wsa:RelatesTo>{messageId}</wsa:RelatesTo></soap:Header>" +
                $"<soap:Body><wsd:ProbeMatches><wsd:ProbeMatch><wsa:EndpointReference><wsa:Address>urn:uuid:{uuid}</wsa:Address></wsa:EndpointReference>" +
                $"<wsd:Types>wsdp:Device wprt:PrintDeviceType</wsd:Types><wsd:XAddrs>{xaddr}</wsd:XAddrs>" +
                $"<hpd:VendorExtension><hpd:IPv4Address>{new Uri(xaddr).Authority}</hpd:IPv4Address><hpd:DeviceId>{deviceId}</hpd:DeviceId><hpd:Hostname>printer</hpd:Hostname></hpd:VendorExtension>" +
                "</wsd:ProbeMatch></wsd:ProbeMatches></soap:Body></soap:Envelope>");
        });

        public static Responder Mdns(string instance, string host, int port, params string[] txt) => new Responder(request =>
        {
            var query = (Message)new Message().Read(request);
            // Any other query gets a null reply, so the loop sends nothing back.
            if (!query.Questions.Any(q => q.Type == DnsType.PTR && q.Name == "_ipp._tcp.local"))
            {
                return null;
            }
            var answer = query.CreateResponse();
            // The instance name is prefixed to the type, so Office printer gives Office
            // printer._ipp._tcp.local.
            var service = new DomainName($"{instance}._ipp._tcp.local");
            answer.Answers.Add(new PTRRecord { Name = "_ipp._tcp.local", DomainName = service });
            // SRV ties the service to its host and port, and the A record below resolves that host
            // to loopback.
            answer.AdditionalRecords.Add(new SRVRecord { Name = service, Target = host, Port = (ushort)port });
            answer.AdditionalRecords.Add(new TXTRecord { Name = service, Strings = txt.ToList() });
            answer.AdditionalRecords.Add(new ARecord { Name = host, Address = IPAddress.Loopback });
            return answer.ToByteArray();
        });

        public void Dispose()
        {
            // The token is cancelled before the socket is disposed, so the loop sees the
            // cancellation on its next check.
            _cts.Cancel();
            _udp.Dispose();
        }
    }
}
