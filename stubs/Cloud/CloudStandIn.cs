// Stand-in for the cloud services that the program talks to (not any real service): one HTTP
// listener on 127.0.0.1 serves, each in its folder under the base address (as
// CommonConventionsPerServer names them), the paths that the program's own cloud clients call, and
// keeps what those services keep: the printers users claimed, the sessions and jobs created, the
// consents given, the events received. A call for the signed-in user takes the bearer token that
// the sign-in stand-in issued (an unsigned JWT: its sub is the user, tenant_id the tenancy).
// Billing answers "not enrolled, not paid" unless a test's own call on this object sets otherwise.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Stubs.Cloud
{
    /// <summary>
    /// A running stand-in cloud. Start it with <see cref="Start(int[])"/>, dispose it to stop. The
    /// state the services keep is public so that a test can read what the program sent, and set
    /// what only a test may set (entitlements, Instant Ink enrolment, orders).
    /// </summary>
    public sealed partial class CloudStandIn : IDisposable
    {
        public const string Host = "127.0.0.1";

        private readonly List<HttpListener> _listeners = new List<HttpListener>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly List<Service> _services;

        internal readonly object Lock = new object();

        /// <summary>The ports served; the first one is the base address of the cloud services.</summary>
        public IReadOnlyList<int> Ports { get; }

        /// <summary>The value for the developer setting CloudServiceBaseUrl.</summary>
        public string BaseAddress => "http://" + Host + ":" + Ports[0];

        /// <summary>Addresses the service discovery document names instead of the folders.</summary>
        public Dictionary<string, string> Discovery { get; } = new Dictionary<string, string>();

        /// <summary>Each request served, as "METHOD path", in order.</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>How long a job (a render, a Smart Task) takes before it is done.</summary>
        public TimeSpan StepTime { get; set; } = TimeSpan.FromSeconds(2);

        private CloudStandIn(int[] ports)
        {
            Ports = ports;
            _services = new List<Service>
            {
                new Devices(this),
                new RemotePrint(this),
                new CloudIpp(this),
                new DataValve(this),
                new Account(this),
                new SmartTasks(this),
                new Ows(this),
                new WebPages(this),
            };
        }

        /// <summary>Starts the stand-in on 127.0.0.1 at a free port (see <see cref="BaseAddress"/>).</summary>
        public static CloudStandIn Start()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return Start(port);
        }

        /// <summary>Starts the stand-in with every service answering on each of the ports.</summary>
        public static CloudStandIn Start(params int[] ports)
        {
            var cloud = new CloudStandIn(ports);
            try
            {
                foreach (var port in ports)
                {
                    var listener = new HttpListener();
                    listener.Prefixes.Add("http://" + Host + ":" + port + "/");
                    listener.Prefixes.Add("http://localhost:" + port + "/");
                    listener.Start();
                    cloud._listeners.Add(listener);
                    Task.Run(() => cloud.Serve(listener));
                }
            }
            catch
            {
                cloud.Dispose();
                throw;
            }
            return cloud;
        }

        public void Dispose()
        {
            _cts.Cancel();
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
                lock (Lock)
                {
                    Requests.Add(req.Method + " " + req.Path);
                }
                if (req.Is("GET", "/servicediscovery"))
                {
                    lock (Lock)
                    {
                        req.SendJson(200, new JsonObject(Discovery.Select(d => new KeyValuePair<string, JsonNode>(d.Key, d.Value))));
                    }
                    return;
                }
                if (!_services.Any(s => s.Handle(req)))
                {
                    req.SendJson(404, new JsonObject { ["error"] = "not_found", ["path"] = req.Path });
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("stand-in cloud: " + e);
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

        /// <summary>Runs the change, under the lock, once <see cref="StepTime"/> has passed (unless the cloud stopped).</summary>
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

        internal static string NewId() => Guid.NewGuid().ToString("N");

        /// <summary>An app instance id or printer UUID without its "urn:" and "uuid:" prefixes.</summary>
        internal static string Subject(string id) => id?.Replace("urn:", "").Replace("uuid:", "");
    }

    /// <summary>One cloud service: answers the requests under its folders and leaves the rest.</summary>
    internal abstract class Service
    {
        protected Service(CloudStandIn cloud)
        {
            Cloud = cloud;
        }

        protected CloudStandIn Cloud { get; }

        public abstract bool Handle(Request req);
    }

    /// <summary>The signed-in user that a bearer token names.</summary>
    public sealed class CloudUser
    {
        public string Id { get; set; }
        public string TenantId { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
    }

    /// <summary>One HTTP exchange: the request read whole, and helpers to answer it.</summary>
    internal sealed class Request
    {
        private readonly HttpListenerContext _ctx;
        private JsonNode _json;
        private bool _jsonRead;

        public Request(HttpListenerContext ctx)
        {
            _ctx = ctx;
            Method = ctx.Request.HttpMethod.ToUpperInvariant();
            Path = ctx.Request.Url.AbsolutePath;
            Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
            ContentType = ctx.Request.ContentType ?? "";
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                Body = ms.ToArray();
            }
            User = UserOf(ctx.Request.Headers["Authorization"]);
        }

        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Query { get; }
        public string ContentType { get; }
        public byte[] Body { get; }
        public string BodyText => Encoding.UTF8.GetString(Body);
        public string Header(string name) => _ctx.Request.Headers[name];

        /// <summary>The user of a valid bearer token; null without one.</summary>
        public CloudUser User { get; }

        /// <summary>The address the client used for this service, as "http://host:port".</summary>
        public string Root => "http://" + (_ctx.Request.Headers["Host"] ?? (CloudStandIn.Host + ":" + _ctx.Request.LocalEndPoint.Port));

        /// <summary>The body as JSON; null when it is none.</summary>
        public JsonNode Json
        {
            get
            {
                if (!_jsonRead)
                {
                    _jsonRead = true;
                    try
                    {
                        _json = Body.Length == 0 ? null : JsonNode.Parse(Body);
                    }
                    catch (JsonException)
                    {
                        _json = null;
                    }
                }
                return _json;
            }
        }

        public bool Is(string method, string path) =>
            Method == method && string.Equals(Path.TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The path's segments that the pattern's "*" stand for, or null when the method or the
        /// path does not match ("**" at the end takes the rest of the path).
        /// </summary>
        public string[] Match(string method, string pattern)
        {
            if (Method != method)
            {
                return null;
            }
            var parts = Path.Trim('/').Split('/');
            var wanted = pattern.Trim('/').Split('/');
            var found = new List<string>();
            for (int i = 0; i < wanted.Length; i++)
            {
                if (wanted[i] == "**" && i == wanted.Length - 1)
                {
                    found.Add(string.Join("/", parts.Skip(i).Select(Uri.UnescapeDataString)));
                    return found.ToArray();
                }
                if (i >= parts.Length)
                {
                    return null;
                }
                if (wanted[i] == "*")
                {
                    found.Add(Uri.UnescapeDataString(parts[i]));
                }
                else if (!string.Equals(wanted[i], parts[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return parts.Length == wanted.Length ? found.ToArray() : null;
        }

        /// <summary>The signed-in user, or null after answering 401 when the request has none.</summary>
        public CloudUser RequireUser()
        {
            if (User == null)
            {
                SendJson(401, new JsonObject { ["error"] = "invalid_token" });
            }
            return User;
        }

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
            Send(status, Encoding.UTF8.GetBytes(text ?? string.Empty), contentType, headers);

        public void SendJson(int status, JsonNode json, IDictionary<string, string> headers = null) =>
            SendText(status, json?.ToJsonString(Plain) ?? "null", "application/json", headers);

        private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public void Redirect(string location) => Send(302, null, null, new Dictionary<string, string> { ["Location"] = location });

        private static CloudUser UserOf(string authorization) =>
            authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? UserOfToken(authorization.Substring(7).Trim()) : null;

        /// <summary>
        /// The user that a token of the sign-in stand-in names: its payload is read and its exp
        /// checked; it carries no signature.
        /// </summary>
        internal static CloudUser UserOfToken(string token)
        {
            var parts = token?.Split('.') ?? Array.Empty<string>();
            if (parts.Length < 2)
            {
                return null;
            }
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload += new string('=', (4 - payload.Length % 4) % 4);
                var claims = JsonNode.Parse(Convert.FromBase64String(payload)) as JsonObject;
                var sub = (string)claims?["sub"];
                var exp = claims?["exp"]?.GetValue<long>();
                if (string.IsNullOrEmpty(sub) || (exp != null && exp < DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
                {
                    return null;
                }
                return new CloudUser { Id = sub, TenantId = (string)claims["tenant_id"], Email = (string)claims["email"], Token = token };
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
