using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// Records the app's HTTP exchanges, while logging is on, in an HTTP archive (HAR 1.2) in the
    /// local storage folder, from the events HttpClient sends to its diagnostic listener. Bodies
    /// are not read, so no request or response is changed.
    /// </summary>
    public sealed class HarLogger : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public const string FileName = "HttpArchive.har";
        private const string HttpListenerName = "HttpHandlerDiagnosticListener";
        private const string StopEventName = "System.Net.Http.HttpRequestOut.Stop";

        private readonly object _lock = new object();
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private IDeveloperSettings _devSettings;
        private string _path;
        private JArray _entries;

        public static HarLogger Singleton { get; } = new HarLogger();

        public bool IsInit { get; private set; }

        /// <summary>
        /// Starts recording; the entries an earlier archive in the folder holds are kept.
        /// </summary>
        public Task Init(IHPFileSystem fileSystem, IDeveloperSettings devSettings)
        {
            lock (_lock)
            {
                Close();
                _devSettings = devSettings;
                _path = Path.Combine(fileSystem.GetLocalStorageFolderPath(), FileName);
                _entries = File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path))["log"]?["entries"] as JArray ?? new JArray() : new JArray();
                IsInit = true;
                _subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops recording; the archive holds every exchange recorded so far.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                _subscriptions.ForEach(s => s.Dispose());
                _subscriptions.Clear();
                IsInit = false;
            }
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == HttpListenerName)
            {
                lock (_lock)
                {
                    if (IsInit)
                    {
                        _subscriptions.Add(listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal)));
                    }
                }
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key != StopEventName || _devSettings?.IsLoggingEnabled == false)
            {
                return;
            }
            var request = value.Value?.GetType().GetProperty("Request")?.GetValue(value.Value) as HttpRequestMessage;
            var response = value.Value?.GetType().GetProperty("Response")?.GetValue(value.Value) as HttpResponseMessage;
            var status = value.Value?.GetType().GetProperty("RequestTaskStatus")?.GetValue(value.Value);
            var activity = Activity.Current;
            if (request == null)
            {
                return;
            }
            double time = activity?.Duration.TotalMilliseconds ?? 0;
            var entry = new JObject
            {
                ["startedDateTime"] = (activity?.StartTimeUtc ?? DateTime.UtcNow).ToString("o"),
                ["time"] = time,
                ["request"] = new JObject
                {
                    ["method"] = request.Method.Method,
                    ["url"] = request.RequestUri?.AbsoluteUri,
                    ["httpVersion"] = $"HTTP/{request.Version}",
                    ["cookies"] = new JArray(),
                    ["headers"] = Headers(request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())),
                    ["queryString"] = new JArray((request.RequestUri?.Query ?? string.Empty).TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Split('=', 2)).Select(p => new JObject { ["name"] = Uri.UnescapeDataString(p[0]), ["value"] = p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty })),
                    ["headersSize"] = -1,
                    ["bodySize"] = request.Content?.Headers.ContentLength ?? (request.Content == null ? 0 : -1)
                },
                ["response"] = new JObject
                {
                    ["status"] = response == null ? 0 : (int)response.StatusCode,
                    ["statusText"] = response?.ReasonPhrase ?? status?.ToString() ?? string.Empty,
                    ["httpVersion"] = response == null ? string.Empty : $"HTTP/{response.Version}",
                    ["cookies"] = new JArray(),
                    ["headers"] = Headers(response == null ? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>() : response.Headers.Concat(response.Content.Headers)),
                    ["content"] = new JObject
                    {
                        ["size"] = response?.Content.Headers.ContentLength ?? -1,
                        ["mimeType"] = response?.Content.Headers.ContentType?.ToString() ?? string.Empty
                    },
                    ["redirectURL"] = response?.Headers.Location?.ToString() ?? string.Empty,
                    ["headersSize"] = -1,
                    ["bodySize"] = response?.Content.Headers.ContentLength ?? -1
                },
                ["cache"] = new JObject(),
                ["timings"] = new JObject { ["send"] = 0, ["wait"] = time, ["receive"] = 0 }
            };
            lock (_lock)
            {
                if (!IsInit)
                {
                    return;
                }
                _entries.Add(entry);
                var log = new JObject
                {
                    ["log"] = new JObject
                    {
                        ["version"] = "1.2",
                        ["creator"] = new JObject { ["name"] = nameof(HarLogger), ["version"] = "1.0" },
                        ["entries"] = _entries
                    }
                };
                File.WriteAllText(_path, log.ToString(Formatting.Indented));
            }
        }

        private static JArray Headers(IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers) =>
            new JArray(headers.SelectMany(h => h.Value.Select(v => new JObject { ["name"] = h.Key, ["value"] = v })));

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
