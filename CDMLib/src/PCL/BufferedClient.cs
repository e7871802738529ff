/*
 * Collects events in a thread-safe queue and sends them in batches from a background loop;
 * ShutdownAsync makes a last attempt and writes whatever is left to disk. Startup builds the
 * payload builder and HTTP client, reloads events saved by an earlier run, then starts the loop.
 * The authentication token is shared through the local settings: it is fetched when that setting
 * is empty and cleared when the server refuses it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Manatee.Json;
using Manatee.Json.Serialization;
using Pdsmq.PCL.Properties;

namespace CDMLib.PCL
{
    /// <summary>
    /// Queues tracked events and sends them in one payload to the server named by the factory
    /// setting "ServerUrl", every SendIntervalMsec and at shutdown. Events that could not be sent
    /// are kept in CdmEvents.json in the local settings folder and sent after the next Startup.
    /// </summary>
    internal class BufferedClient
    {
        private static readonly LogHelper Log = new LogHelper(typeof(BufferedClient).FullName);

        private const string PendingEventsFile = "CdmEvents.json";

        private const int SendIntervalMsec = 60000;

        private readonly ConcurrentQueue<CdmEvent> _queue = new ConcurrentQueue<CdmEvent>();

        /// <summary>
        /// One permit, so at most one SendAsync works on the queue at a time; ShutdownAsync also
        /// waits on it for a send still in flight.
        /// </summary>
        private readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);

        private BlockingHttpClient _httpClient;

        private PayloadBuilder _payloadBuilder;

        private CancellationTokenSource _stop;

        private Task _sendLoop;

        public async Task Startup()
        {
            using (Log.DebugMethod())
            {
                _payloadBuilder = new PayloadBuilder();
                string serverUrl = Settings.GetFactoryValue("ServerUrl");
                if (string.IsNullOrWhiteSpace(serverUrl))
                {
                    Log.Warn("No ServerUrl in the factory settings; events are kept until one is set");
                }
                else
                {
                    _httpClient = new BlockingHttpClient(new Uri(serverUrl), OsSpecificGlobal.Instance.GetExecutableName() + "/" + OsSpecificGlobal.Instance.GetAppVersion());
                }
                // Saved events are loaded before the loop starts, so the first send, after 60
                // seconds, includes them.
                await Task.Run(() => LoadPendingEvents()).ConfigureAwait(false);
                _stop = new CancellationTokenSource();
                var stop = _stop.Token;
                _sendLoop = Task.Run(async () =>
                {
                    while (!stop.IsCancellationRequested)
                    {
                        try
                        {
                            await Task.Delay(SendIntervalMsec, stop).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            return;
                        }
                        await SendAsync().ConfigureAwait(false);
                    }
                });
            }
        }

        public void QueueJson(CdmEvent cdmEvent)
        {
            _queue.Enqueue(cdmEvent);
        }

        /// <summary>
        /// Sends what is queued, waiting at most timeoutMsec; what is not sent by then is saved.
        /// </summary>
        public async Task ShutdownAsync(int timeoutMsec)
        {
            using (Log.DebugMethod("timeoutMsec: " + timeoutMsec))
            {
                // Cancelling and then awaiting the loop waits, with no time limit, for any send
                // the loop has running before the last send starts.
                _stop?.Cancel();
                if (_sendLoop != null)
                {
                    await _sendLoop.ConfigureAwait(false);
                }
                var send = SendAsync();
                if (await Task.WhenAny(send, Task.Delay(timeoutMsec)).ConfigureAwait(false) != send)
                {
                    Log.Warn("Sending did not finish within {0} msec", timeoutMsec);
                }
                // Waits up to another timeoutMsec, so a send still running can put a failed batch
                // back before the queue is saved. With 5000, this part of shutdown can take about
                // 10 seconds.
                await _sending.WaitAsync(timeoutMsec).ConfigureAwait(false);
                SavePendingEvents();
            }
        }

        /// <summary>
        /// Sends every queued event in one payload; on failure the events go back in the queue.
        /// </summary>
        private async Task SendAsync()
        {
            // WaitAsync(0) takes the permit without waiting. The call does nothing when another
            // send holds the permit, when there is no client because ServerUrl was blank, or when
            // the queue is empty.
            if (_httpClient == null || _queue.IsEmpty || !await _sending.WaitAsync(0).ConfigureAwait(false))
            {
                return;
            }
            var batch = new ConcurrentQueue<CdmEvent>();
            try
            {
                // Everything queued until the queue is empty goes into one payload; events queued
                // after that wait for the next send.
                while (_queue.TryDequeue(out var cdmEvent))
                {
                    batch.Enqueue(cdmEvent);
                }
                CdmJsonObj payload = _payloadBuilder.Build(batch);
                if (payload == null)
                {
                    Log.Error("No valid payload could be built from {0} events; they are dropped", batch.Count);
                    return;
                }
                if (await AuthorizeAsync().ConfigureAwait(false))
                {
                    HttpResponse response = await _httpClient.Post(new Uri("", UriKind.Relative), payload.ToString(), null).ConfigureAwait(false);
                    // Any 2xx status counts as delivered. A null response, any other status or a
                    // failed authorization falls through to the re-queue below.
                    if (response != null && (int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                    {
                        Log.Debug("Sent {0} events", batch.Count);
                        return;
                    }
                    if (response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
                    {
                        Log.Error(Resources.AuthTokenInvalidOrNoAccess);
                        // The next attempt asks for a new token.
                        Settings.SetLocalValue("AuthenticationToken", string.Empty);
                        Settings.SaveLocalSettings();
                        _httpClient.SetAuthorization(null);
                    }
                }
                Log.Warn("Sending failed; {0} events stay queued", batch.Count);
                // Failed events go to the back of the queue, behind any queued during the attempt,
                // so the server may get them out of order; each keeps its own CdmDateTime.
                foreach (var cdmEvent in batch)
                {
                    _queue.Enqueue(cdmEvent);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                // An exception after the permit is taken is logged, the batch goes back in the
                // queue, and finally releases the permit.
                foreach (var cdmEvent in batch)
                {
                    _queue.Enqueue(cdmEvent);
                }
            }
            finally
            {
                _sending.Release();
            }
        }

        /// <summary>
        /// Uses the token kept in the local settings, or asks the server for one and keeps it.
        /// </summary>
        private async Task<bool> AuthorizeAsync()
        {
            // The token lasts across runs in the local settings. The server is asked for one only
            // when none is stored or after a 401 or 403 cleared it.
            string token = Settings.GetLocalValue("AuthenticationToken", string.Empty);
            if (string.IsNullOrEmpty(token))
            {
                HttpResponse response = await _httpClient.GetAuthorization().ConfigureAwait(false);
                if (response == null || response.StatusCode != HttpStatusCode.OK || string.IsNullOrWhiteSpace(response.Content))
                {
                    Log.Error(Resources.AuthTokenInvalidOrNoAccess);
                    return false;
                }
                token = response.Content.Trim();
                Settings.SetLocalValue("AuthenticationToken", token);
                Settings.SaveLocalSettings();
            }
            _httpClient.SetAuthorization(token);
            return true;
        }

        private string PendingEventsPath => Path.Combine(OsSpecificGlobal.Instance.GetLocalSettingsFolder(), PendingEventsFile);

        private void LoadPendingEvents()
        {
            try
            {
                if (!File.Exists(PendingEventsPath))
                {
                    return;
                }
                var serializer = new JsonSerializer();
                // The file holds one JSON array, as SavePendingEvents writes it. An unreadable
                // file throws, is logged and stays on disk; items read before the failure remain
                // queued.
                foreach (var item in JsonValue.Parse(File.ReadAllText(PendingEventsPath)).Array)
                {
                    var saved = serializer.Deserialize<CdmEventForDeserialization>(item);
                    // The saved time string is passed back in, so a reloaded event keeps the time
                    // it was tracked, not the time it was loaded.
                    _queue.Enqueue(new CdmEvent(saved.EventDetail, saved.Gun, saved.DateTime));
                }
                // Deleting the file after loading keeps the next Startup from queuing the same
                // events twice; unsent events are written again at shutdown.
                File.Delete(PendingEventsPath);
                Log.Debug("Loaded {0} pending events", _queue.Count);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void SavePendingEvents()
        {
            try
            {
                if (_queue.IsEmpty)
                {
                    return;
                }
                var serializer = new JsonSerializer();
                // Enumerating the queue reads it without dequeuing. Each event's own entries
                // become EventDetail beside its GUN and time, the shape LoadPendingEvents reads.
                var pending = new JsonArray(_queue.Select(e => serializer.Serialize(new CdmEventForDeserialization
                {
                    Gun = e.EventGUN,
                    DateTime = e.CdmDateTime,
                    EventDetail = new JsonObject(e)
                })));
                File.WriteAllText(PendingEventsPath, pending.ToString());
                Log.Debug("Saved {0} pending events", pending.Count);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
