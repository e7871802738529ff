using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.VmCore
{
    /// <summary>
    /// Test helper: cloud services on 127.0.0.1 that answer each GET path with the text given.
    /// </summary>
    public sealed class CloudResponder : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();

        public CloudResponder()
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

        public List<string> Asked { get; } = new List<string>();

        public void Answer(string path, string json)
        {
            _answers[path] = json;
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
                lock (Asked)
                {
                    Asked.Add(context.Request.Url.PathAndQuery);
                }
                if (_answers.TryGetValue(context.Request.Url.AbsolutePath, out var json))
                {
                    var bytes = Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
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
