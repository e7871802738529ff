using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;

namespace Tests.Jarvis.Devices
{
    /// <summary>
    /// Test helper: a printer that answers on 127.0.0.1 what the test gave it for each method and path.
    /// </summary>
    public sealed class DeviceResponder : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<byte[], (string contentType, byte[] body)>> _routes =
            new Dictionary<string, Func<byte[], (string, byte[])>>();

        public DeviceResponder()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        public List<byte[]> Received { get; } = new List<byte[]>();

        public void Answer(string method, string path, string contentType, string body)
        {
            _routes[method + " " + path] = _ => (contentType, Encoding.UTF8.GetBytes(body));
        }

        public void Answer(string method, string path, Func<byte[], (string contentType, byte[] body)> answer)
        {
            _routes[method + " " + path] = answer;
        }

        public DeviceDataContract Device()
        {
            return new DeviceDataContract(new DiscoveredDevice
            {
                Uuid = "uuid:" + Port,
                DisplayName = "Printer " + Port,
                Network = new DiscoveredNetwork { Address = $"127.0.0.1:{Port}", IpAddress = "127.0.0.1", IsOnline = true },
            });
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                lock (Received)
                {
                    Received.Add(body.ToArray());
                }
                if (_routes.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out var answer))
                {
                    var (contentType, bytes) = answer(body.ToArray());
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
