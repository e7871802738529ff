// Stand-in for a device's mDNS / DNS-SD answers (not a real device): it listens on UDP port 5353
// (group 224.0.0.251 on loopback and the local interfaces, and unicast) and answers PTR/SRV/TXT/A
// questions for the services the program browses: _uscan._tcp (eSCL), _scanner._tcp (LEDM scan)
// and _ipp._tcp, each on the device's HTTP port with the TXT keys DiscoveredDeviceFactory reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Printer
{
    internal sealed class Mdns
    {
        public const int Port = 5353;
        public static readonly IPAddress Group = IPAddress.Parse("224.0.0.251");
        private const ushort A = 1, Ptr = 12, Txt = 16, Srv = 33, Any = 255;
        private const string ServicesQuery = "_services._dns-sd._udp.local";

        private readonly PrinterStandIn _device;

        public Mdns(PrinterStandIn device)
        {
            _device = device;
        }

        private string Instance => PrinterStandIn.MakeAndModel + " [" + _device.Uuid.ToString("N").Substring(0, 6).ToUpperInvariant() + "]";
        private string HostTarget => _device.DeviceHostName + ".local";

        /// <summary>Each service type the device offers, with its TXT keys.</summary>
        private IEnumerable<(string Type, string[] Txt)> Services()
        {
            var uuid = "UUID=" + _device.Uuid;
            var ty = "ty=" + PrinterStandIn.MakeAndModel;
            var admin = "adminurl=" + _device.BaseUri + "/";
            yield return ("_uscan._tcp.local", new[] { "txtvers=1", ty, "vers=" + Escl.Version, "rs=eSCL", "is=platen,adf", "duplex=T",
                "cs=color,grayscale", "pdl=image/jpeg,image/png,application/pdf", uuid, admin, "representation=" });
            yield return ("_scanner._tcp.local", new[] { "txtvers=1", ty, "mfg=IXVEVO", "mdl=" + PrinterStandIn.ModelName, "button=T", "flatbed=T", "feeder=T", uuid });
            yield return ("_ipp._tcp.local", new[] { "txtvers=1", "qtotal=1", "rp=ipp/print", ty, "product=(" + PrinterStandIn.ModelName + ")",
                "pdl=application/pdf,image/jpeg,image/pwg-raster,image/urf", "Color=T", "Duplex=T", "usb_MFG=IXVEVO", "usb_MDL=" + PrinterStandIn.ModelName,
                "priority=10", uuid, admin, "mac=00:00:00:00:00:00", "note=" });
        }

        public IDisposable Start()
        {
            var udp = new UdpClient(AddressFamily.InterNetwork);
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
            WsDiscovery.JoinGroup(udp, Group);
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            var cts = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    UdpReceiveResult received;
                    try
                    {
                        received = await udp.ReceiveAsync(cts.Token);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    List<byte[]> answers;
                    try
                    {
                        answers = PrinterStandIn.AnswersOfAll(d => d.Mdns.Answer(received.Buffer));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    foreach (var answer in answers)
                    {
                        try
                        {
                            await udp.SendAsync(answer, answer.Length, received.RemoteEndPoint);
                            if (received.RemoteEndPoint.Port == Port)
                            {
                                await udp.SendAsync(answer, answer.Length, new IPEndPoint(Group, Port));
                            }
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
            });
            return new Stopper(() =>
            {
                cts.Cancel();
                udp.Dispose();
            });
        }

        /// <summary>The response to a DNS query message, or null when it asks nothing this device has.</summary>
        private byte[] Answer(byte[] query)
        {
            if (query.Length < 12 || (query[2] & 0x80) != 0)
            {
                return null;
            }
            int id = (query[0] << 8) | query[1];
            // Only the question count is read. Any known-answer records that a querier lists are
            // skipped, so they never suppress a reply, as they would for a standard mDNS
            // responder.
            int questions = (query[4] << 8) | query[5];
            int pos = 12;
            var answers = new List<byte[]>();
            var additional = new List<byte[]>();
            var questionsEcho = new MemoryStream();
            for (int q = 0; q < questions; q++)
            {
                int start = pos;
                var name = ReadName(query, ref pos);
                int type = (query[pos] << 8) | query[pos + 1];
                // The four bytes after the type are skipped unchecked. They hold the class and its
                // unicast-response bit. A standard responder answers only class IN and uses that
                // bit to choose between a unicast and a multicast reply.
                pos += 4;
                questionsEcho.Write(query, start, pos - start);
                foreach (var (service, txt) in Services())
                {
                    var instance = Instance + "." + service;
                    if (Same(name, ServicesQuery) && (type == Ptr || type == Any))
                    {
                        answers.Add(Record(ServicesQuery, Ptr, false, 4500, Name(service)));
                    }
                    else if (Same(name, service) && (type == Ptr || type == Any))
                    {
                        answers.Add(Record(service, Ptr, false, 4500, Name(instance)));
                        additional.Add(SrvRecord(instance));
                        additional.Add(Record(instance, Txt, true, 4500, TxtData(txt)));
                        additional.Add(ARecord());
                    }
                    else if (Same(name, instance))
                    {
                        if (type == Srv || type == Any)
                        {
                            answers.Add(SrvRecord(instance));
                            additional.Add(ARecord());
                        }
                        if (type == Txt || type == Any)
                        {
                            answers.Add(Record(instance, Txt, true, 4500, TxtData(txt)));
                        }
                    }
                }
                if (Same(name, HostTarget) && (type == A || type == Any))
                {
                    answers.Add(ARecord());
                }
            }
            if (answers.Count == 0)
            {
                return null;
            }
            answers = answers.Distinct(new BytesComparer()).ToList();
            additional = additional.Distinct(new BytesComparer()).Where(r => !answers.Contains(r, new BytesComparer())).ToList();
            var ms = new MemoryStream();
            void Short(int v) { ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            Short(id);
            Short(0x8400);
            // The question count is written as zero and questionsEcho is never written to the
            // reply. A standard mDNS responder repeats the question when replying to a legacy
            // querier whose source port is not 5353.
            Short(0);
            Short(answers.Count);
            Short(0);
            Short(additional.Count);
            foreach (var r in answers.Concat(additional))
            {
                ms.Write(r, 0, r.Length);
            }
            return ms.ToArray();
        }

        private static bool Same(string a, string b) => string.Equals(a.TrimEnd('.'), b, StringComparison.OrdinalIgnoreCase);

        private static string ReadName(byte[] m, ref int pos)
        {
            var labels = new List<string>();
            int p = pos;
            bool jumped = false;
            for (int guard = 0; guard < 64; guard++)
            {
                int len = m[p];
                if (len == 0)
                {
                    p++;
                    break;
                }
                if ((len & 0xC0) == 0xC0)
                {
                    int target = ((len & 0x3F) << 8) | m[p + 1];
                    if (!jumped)
                    {
                        pos = p + 2;
                    }
                    jumped = true;
                    p = target;
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(m, p + 1, len));
                p += len + 1;
            }
            if (!jumped)
            {
                pos = p;
            }
            return string.Join(".", labels);
        }

        private static byte[] Name(string name)
        {
            var ms = new MemoryStream();
            foreach (var label in Labels(name))
            {
                var b = Encoding.UTF8.GetBytes(label);
                ms.WriteByte((byte)b.Length);
                ms.Write(b, 0, b.Length);
            }
            ms.WriteByte(0);
            return ms.ToArray();
        }

        private static IEnumerable<string> Labels(string name)
        {
            int service = name.IndexOf("._", StringComparison.Ordinal);
            if (service > 0 && !name.StartsWith("_"))
            {
                yield return name.Substring(0, service);
                name = name.Substring(service + 1);
            }
            foreach (var l in name.Split('.'))
            {
                yield return l;
            }
        }

        private static byte[] Record(string name, ushort type, bool unique, int ttl, byte[] data)
        {
            var ms = new MemoryStream();
            var n = Name(name);
            ms.Write(n, 0, n.Length);
            void Short(int v) { ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            Short(type);
            Short(unique ? 0x8001 : 0x0001);
            Short(ttl >> 16);
            Short(ttl & 0xFFFF);
            Short(data.Length);
            ms.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        /// <summary>The service's port: IPP on 631 when the device listens there, all else on its main port.</summary>
        private byte[] SrvRecord(string instance)
        {
            var target = Name(HostTarget);
            var data = new byte[6 + target.Length];
            int port = instance.EndsWith("._ipp._tcp.local") && _device.Ports.Contains(631) ? 631 : _device.Port;
            data[4] = (byte)(port >> 8);
            data[5] = (byte)port;
            Array.Copy(target, 0, data, 6, target.Length);
            return Record(instance, Srv, true, 120, data);
        }

        private byte[] ARecord() => Record(HostTarget, A, true, 120, IPAddress.Parse(_device.IpAddress).GetAddressBytes());

        private static byte[] TxtData(string[] entries)
        {
            var ms = new MemoryStream();
            foreach (var e in entries)
            {
                var b = Encoding.UTF8.GetBytes(e);
                ms.WriteByte((byte)Math.Min(255, b.Length));
                ms.Write(b, 0, Math.Min(255, b.Length));
            }
            return ms.ToArray();
        }

        private sealed class BytesComparer : IEqualityComparer<byte[]>
        {
            public bool Equals(byte[] x, byte[] y) => x.AsSpan().SequenceEqual(y);
            public int GetHashCode(byte[] b) => b.Length;
        }
    }
}
