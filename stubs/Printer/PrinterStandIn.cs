// Stand-in for a network printer and scanner (not a real device): one HTTP listener on 127.0.0.1
// (or, for a device with a name, a loopback address of its own) serves the paths the program's own
// clients call (eSCL, LEDM, WS-Scan SOAP, CDM, IPP), and the discovery responders answer its
// WS-Discovery and mDNS probes on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Printer
{
    /// <summary>
    /// A running stand-in device. Start it with <see cref="Start(int[])"/>, dispose it to stop.
    /// The state a printer keeps is public so that a test can read what the program sent.
    /// </summary>
    public sealed class PrinterStandIn : IDisposable
    {
        public const string Host = "127.0.0.1";
        public const string MakeAndModel = "IXVEVO OfficeJet Stand-in 9000";
        public const string ModelName = "OfficeJet Stand-in 9000";
        public const string SerialNumber = "SN0STANDIN1";
        public const string HostName = "standin-printer";

        private readonly List<HttpListener> _listeners = new List<HttpListener>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly List<Task> _loops = new List<Task>();
        private readonly List<IDisposable> _responders = new List<IDisposable>();
        private readonly Escl _escl;
        private readonly LedmScan _ledmScan;
        private readonly SoapScan _soapScan;
        private readonly Ipp _ipp;
        internal readonly Ledm Ledm;
        private readonly Cdm _cdm;
        internal readonly WsDiscovery WsDiscovery;
        internal Mdns Mdns;
        private Credentials _credentials;

        /// <summary>
        /// The stand-ins of this process that answer discovery. A probe sent to one address and port
        /// reaches one of the sockets bound there, so that socket answers for all of them.
        /// </summary>
        private static readonly List<PrinterStandIn> Discoverable = new List<PrinterStandIn>();

        /// <summary>The ports the HTTP services listen on; the first one is the device's main port.</summary>
        public IReadOnlyList<int> Ports { get; }
        public int Port => Ports[0];
        public string BaseUri => "http://" + IpAddress + ":" + Port;
        /// <summary>The address to give the program's clients: "127.0.0.1:port", or the named device's own address and port.</summary>
        public string Address => IpAddress + ":" + Port;
        /// <summary>
        /// The address the device listens on and reports in every answer: <see cref="Host"/>, or for a
        /// device with a name one of its own, 127.0.0.2 to 127.0.0.254, that the name picks.
        /// </summary>
        public string IpAddress { get; }
        /// <summary>The device's UUID, used in discovery answers, eSCL and IPP.</summary>
        public Guid Uuid { get; } = Guid.NewGuid();
        /// <summary>
        /// The host name and serial number the device reports everywhere: the constants, with "-" and
        /// the name it was started with after them, so that each stand-in with a name is a device of its own.
        /// </summary>
        public string DeviceHostName { get; }
        public string DeviceSerialNumber { get; }

        /// <summary>Sheets lying in the document feeder; each ADF page taken removes one.</summary>
        public int AdfSheets { get; set; }

        /// <summary>Every scan job any scan protocol created, in order.</summary>
        public List<ScanJob> ScanJobs { get; } = new List<ScanJob>();
        /// <summary>Every IPP print job, in order, with its documents as received.</summary>
        public List<PrintJob> PrintJobs { get; } = new List<PrintJob>();
        /// <summary>LEDM and CDM documents as they stand now, by path (seeded, then changed by PUT/PATCH).</summary>
        public Dictionary<string, string> Resources { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Each settings body the program sent, as (method, path, body), in order.</summary>
        public List<(string Method, string Path, string Body)> SettingsReceived { get; } = new List<(string, string, string)>();
        /// <summary>The supplies and their levels, as LEDM, CDM and IPP report them.</summary>
        public List<Supply> Supplies { get; } = new List<Supply>
        {
            new Supply { Label = "K", Color = "Black", Rgb = "#000000", Level = 80 },
            new Supply { Label = "C", Color = "Cyan", Rgb = "#00FFFF", Level = 60 },
            new Supply { Label = "M", Color = "Magenta", Rgb = "#FF00FF", Level = 55 },
            new Supply { Label = "Y", Color = "Yellow", Rgb = "#FFFF00", Level = 70 },
        };

        /// <summary>
        /// How long the device takes for what it was asked to do (a job, a firmware update, a
        /// registration, a diagnosis); then its state moves on.
        /// </summary>
        public TimeSpan StepTime { get; set; } = TimeSpan.FromSeconds(5);

        internal readonly object Lock = new object();

        private PrinterStandIn(int[] ports, string name)
        {
            Ports = ports;
            DeviceHostName = name == null ? HostName : HostName + "-" + name;
            DeviceSerialNumber = name == null ? SerialNumber : SerialNumber + "-" + name;
            IpAddress = name == null ? Host : "127.0.0." + (2 + name.Aggregate(0, (h, c) => (h * 31 + c) % 65521) % 253);
            _escl = new Escl(this);
            _ledmScan = new LedmScan(this);
            _soapScan = new SoapScan(this);
            _ipp = new Ipp(this);
            Ledm = new Ledm(this);
            _cdm = new Cdm(this);
            WsDiscovery = new WsDiscovery(this);
            Seed.Fill(this);
        }

        /// <summary>
        /// Starts the stand-in on its address at the port (0: a free one, see <see cref="Port"/>), with
        /// its discovery responders when <paramref name="discovery"/> is set, under its own
        /// <paramref name="name"/> when one is given.
        /// </summary>
        public static PrinterStandIn Start(int port = 0, bool discovery = false, string pin = null, string adminPassword = null, string name = null)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(name == null ? IPAddress.Loopback : IPAddress.Any, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return Start(new[] { port }, discovery, pin, adminPassword, name);
        }

        /// <summary>
        /// Starts the stand-in with every service answering on each of the ports; with a PIN or an
        /// admin password, its settings writes want it (see <see cref="Credentials"/>).
        /// </summary>
        public static PrinterStandIn Start(int[] ports, bool discovery, string pin = null, string adminPassword = null, string name = null)
        {
            var device = new PrinterStandIn(ports, name);
            device._credentials = new Credentials(pin, adminPassword);
            try
            {
                foreach (var port in ports)
                {
                    var listener = new HttpListener();
                    listener.Prefixes.Add("http://" + device.IpAddress + ":" + port + "/");
                    if (name == null)
                    {
                        listener.Prefixes.Add("http://localhost:" + port + "/");
                    }
                    listener.Start();
                    device._listeners.Add(listener);
                    device._loops.Add(Task.Run(() => device.Serve(listener)));
                }
                if (discovery)
                {
                    lock (Discoverable)
                    {
                        Discoverable.Add(device);
                    }
                    device.Mdns = new Mdns(device);
                    device._responders.Add(device.WsDiscovery.StartUdp());
                    device._responders.Add(device.Mdns.Start());
                }
            }
            catch
            {
                device.Dispose();
                throw;
            }
            return device;
        }

        public void Dispose()
        {
            lock (Discoverable)
            {
                Discoverable.Remove(this);
            }
            _cts.Cancel();
            foreach (var r in _responders)
            {
                r.Dispose();
            }
            foreach (var l in _listeners)
            {
                try { l.Close(); } catch (ObjectDisposedException) { }
            }
        }

        private async Task Serve(HttpListener listener)
        {
            while (!_cts.IsCancellationRequested)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception) when (_cts.IsCancellationRequested || !listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                var req = new Request(ctx);
                bool handled = _credentials.Refuse(req)
                    || _ipp.Handle(req)
                    || _escl.Handle(req)
                    || _ledmScan.Handle(req)
                    || _soapScan.Handle(req)
                    || WsDiscovery.Handle(req)
                    || _cdm.Handle(req)
                    || Ledm.Handle(req);
                if (!handled)
                {
                    req.Send(404);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("stand-in printer: " + e);
                try
                {
                    ctx.Response.StatusCode = 500;
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>The answers of every stand-in of this process that answers discovery, to one probe.</summary>
        internal static List<T> AnswersOfAll<T>(Func<PrinterStandIn, T> answer) where T : class
        {
            lock (Discoverable)
            {
                return Discoverable.Select(answer).Where(a => a != null).ToList();
            }
        }

        /// <summary>Runs the change, under the lock, once <see cref="StepTime"/> has passed (unless the device stopped).</summary>
        internal void Later(Action change)
        {
            Task.Delay(StepTime, _cts.Token).ContinueWith(_ =>
            {
                lock (Lock)
                {
                    change();
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        internal ScanJob AddScanJob(ScanJob job)
        {
            lock (Lock)
            {
                job.Number = ScanJobs.Count + 1;
                ScanJobs.Add(job);
                return job;
            }
        }

        /// <summary>Takes one sheet from the feeder for the job's next page; false when it is empty.</summary>
        internal bool TakeSheet(ScanJob job)
        {
            lock (Lock)
            {
                if (job.Settings.Source != ScanSource.Adf)
                {
                    return job.PagesMade == 0;
                }
                if (job.Settings.Duplex && job.PagesMade % 2 == 1)
                {
                    return true;
                }
                if (AdfSheets <= 0)
                {
                    return false;
                }
                AdfSheets--;
                return true;
            }
        }

        /// <summary>True while the job has another page to give.</summary>
        internal bool HasNextPage(ScanJob job)
        {
            lock (Lock)
            {
                if (job.State == ScanJobState.Canceled)
                {
                    return false;
                }
                if (job.Settings.Source != ScanSource.Adf)
                {
                    return job.PagesMade == 0;
                }
                return AdfSheets > 0 || (job.Settings.Duplex && job.PagesMade % 2 == 1);
            }
        }
    }

    /// <summary>One HTTP exchange: the request read whole, and helpers to answer it.</summary>
    internal sealed class Request
    {
        private readonly HttpListenerContext _ctx;

        public Request(HttpListenerContext ctx)
        {
            _ctx = ctx;
            Method = ctx.Request.HttpMethod.ToUpperInvariant();
            Path = ctx.Request.Url.AbsolutePath;
            Query = ctx.Request.Url.Query;
            ContentType = ctx.Request.ContentType ?? "";
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                Body = ms.ToArray();
            }
        }

        public string Method { get; }
        public string Path { get; }
        public string Query { get; }
        public string ContentType { get; }
        public byte[] Body { get; }
        public string BodyText => Encoding.UTF8.GetString(Body);
        public string Authorization => _ctx.Request.Headers["Authorization"];
        public string HostHeader => _ctx.Request.Headers["Host"] ?? _ctx.Request.LocalEndPoint.ToString();

        public bool Is(string method, string path) =>
            Method == method && string.Equals(Path.TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase);

        public void Send(int status, byte[] body = null, string contentType = null, IDictionary<string, string> headers = null)
        {
            var resp = _ctx.Response;
            resp.StatusCode = status;
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    resp.Headers[h.Key] = h.Value;
                }
            }
            if (contentType != null)
            {
                resp.ContentType = contentType;
            }
            body = body ?? Array.Empty<byte>();
            resp.ContentLength64 = body.Length;
            if (body.Length > 0)
            {
                resp.OutputStream.Write(body, 0, body.Length);
            }
            resp.Close();
        }

        public void SendText(int status, string text, string contentType, IDictionary<string, string> headers = null) =>
            Send(status, Encoding.UTF8.GetBytes(text), contentType, headers);

        public void SendXml(string xml, int status = 200) => SendText(status, xml, "text/xml; charset=utf-8");
    }
}
