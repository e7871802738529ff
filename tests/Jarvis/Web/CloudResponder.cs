using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Jarvis.Web
{
    /// <summary>
    /// Test helper: a cloud service on 127.0.0.1 that answers each path with what the test gives
    /// for it and keeps what was asked.
    /// </summary>
    public sealed class CloudResponder : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Func<string, (int Status, string Body)>> _answers = new Dictionary<string, Func<string, (int, string)>>();

        public CloudResponder()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        /// <summary>Method, path and query, and body of each request, in order.</summary>
        public List<(string Request, string Body)> Requests { get; } = new List<(string, string)>();

        /// <summary>The Authorization header of each request (null when none), in order.</summary>
        public List<string> Authorizations { get; } = new List<string>();

        /// <summary>Answers requests for the path (without query) with what the function gives for the body.</summary>
        public void Answer(string path, Func<string, (int Status, string Body)> answer)
        {
            lock (_answers)
            {
                _answers[path] = answer;
            }
        }

        async Task Serve()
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
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = await reader.ReadToEndAsync();
                }
                Func<string, (int, string)> answer;
                lock (_answers)
                {
                    Requests.Add((context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery, body));
                    Authorizations.Add(context.Request.Headers["Authorization"]);
                    _answers.TryGetValue(context.Request.Url.AbsolutePath, out answer);
                }
                var (status, text) = answer?.Invoke(body) ?? (404, "");
                var bytes = Encoding.UTF8.GetBytes(text ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
