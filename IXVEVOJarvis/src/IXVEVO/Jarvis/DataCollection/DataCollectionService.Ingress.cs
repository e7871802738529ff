/*
 * Gathers telemetry published as CdmEvent into one shared pending list and sends it to the data
 * ingress. OnCdmEvent turns each payload into Pending entries, trims the list to the queue limit,
 * starts the batching timer the first time batching needs it, and then calls SendPending; the
 * timer also calls SendPending on its period, and FlushAccumulator calls it with force.
 * SendPending cuts batches off the front of the list under the list's lock, one run at a time
 * through a one-slot semaphore, and passes each batch to Send. Send asks the valve about each
 * event, posts the allowed notifications, and reports the outcome to every publisher in the batch.
 * When a batch fails, it goes back to the front of the list only if AllowQueue is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json.Linq;
using static IXVEVO.Jarvis.DataCollection.DataCollectionService.ControlledData;

namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// Telemetry: what any publisher publishes as CdmEvent ({"valveControllerMetadata", "events"}
    /// or a printer's prebuilt {"notifications", "trackingIdentifier"}) is gathered here. Each
    /// event goes only when the valve allows its eventCategory for its metadata; the rest are
    /// dropped. With batching, events go once BatchingMinimumEventPerNotification are gathered or
    /// the oldest is BatchingMaximumEventAge seconds old (looked at every
    /// BatchingEvaluationFrequency seconds), at most BatchingMaximumEventPerNotification in one
    /// POST /ingress/v1/notifications {"clientId", "accountId", "notifications"}. What could not
    /// be sent is kept when AllowQueue is set, within QueueMaximumEventCount and
    /// QueueMaximumEventAge. Each publisher is told as CdmEventStatus {"data": {"statusCode",
    /// "eventCount", "trackingIdentifiers"}}.
    /// </summary>
    public partial class DataCollectionService
    {
        /// <summary>
        /// One entry of the pending list: either a publisher's Metadata with its Events array, or
        /// one prebuilt Notification with the tracking identifier published alongside it. Received
        /// is the UTC time that the age limits are measured from.
        /// </summary>
        class Pending
        {
            public string PublisherId;
            public JObject Metadata;
            public JArray Events;
            public JObject Notification;
            public string TrackingIdentifier;
            public DateTime Received;

            /// <summary>
            /// The number of events the entry stands for, used for the batch size, the
            /// minimum-count test and the reported eventCount. It is the Events length, else the
            /// length of the notification's "events" array, else 1, so a notification with no
            /// events array counts as one.
            /// </summary>
            public int Count => Events?.Count ?? ((Notification?["events"] as JArray)?.Count ?? 1);
        }

        /// <summary>
        /// Ordered oldest first. Every read or write of it locks on the list itself.
        /// </summary>
        readonly List<Pending> _pending = new List<Pending>();
        readonly Subscriber _subscriber = Subscriber.Create();
        /// <summary>
        /// A one-slot semaphore, so only one SendPending run cuts and sends batches at a time.
        /// Calls from events, the timer and FlushAccumulator wait their turn rather than being
        /// skipped.
        /// </summary>
        readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Created by the first event that finds batching on, and never replaced afterwards. It
        /// keeps the period from the configuration of that moment.
        /// </summary>
        Timer _batchingTimer;

        /// <summary>
        /// Called from the private constructor, so Shared listens for CdmEvent from the moment it
        /// is created.
        /// </summary>
        void StartIngress()
        {
            _subscriber.Subscribe(JarvisDataCollectionEventName.CdmEvent, null, OnCdmEvent);
        }

        /// <summary>
        /// Sends all gathered events now, batching or not.
        /// </summary>
        public Task FlushAccumulator()
        {
            // Force skips the batching wait test but still groups up to
            // BatchingMaximumEventPerNotification events per POST. The run loops until the list is
            // empty or a send fails, and it does nothing when there is no configuration.
            return SendPending(true);
        }

        void OnCdmEvent(EventInfo eventInfo)
        {
            var data = eventInfo.eventData;
            var entries = new List<Pending>();
            // A payload can carry both shapes, and each shape found adds entries. A payload with
            // neither adds nothing but still triggers a send pass.
            if (data.TryGetValue("events", out var events) && events != null)
            {
                // Missing metadata becomes an empty object, so Send can always convert it to
                // ValveControllerMetaData.
                data.TryGetValue("valveControllerMetadata", out var metadata);
                entries.Add(new Pending
                {
                    PublisherId = eventInfo.publisherId,
                    Metadata = metadata == null ? new JObject() : JObject.FromObject(metadata),
                    Events = JArray.FromObject(events),
                    Received = DateTime.UtcNow
                });
            }
            // Only a sequence of strings is read here, and each string becomes its own entry, so
            // three texts give three entries sharing one tracking identifier. A text that is not
            // valid JSON makes JObject.Parse throw out of this handler before anything from the
            // payload reaches the pending list.
            if (data.TryGetValue("notifications", out var notifications) && notifications is IEnumerable<string> texts)
            {
                data.TryGetValue("trackingIdentifier", out var tracking);
                entries.AddRange(texts.Select(text => new Pending
                {
                    PublisherId = eventInfo.publisherId,
                    Notification = JObject.Parse(text),
                    TrackingIdentifier = tracking as string,
                    Received = DateTime.UtcNow
                }));
            }

            // Read once, so trimming and the timer decision use the same configuration. With no
            // configuration, entries are kept untrimmed and no timer starts.
            var configuration = CurrentConfiguration;
            lock (_pending)
            {
                _pending.AddRange(entries);
                // The limit counts entries, not events, and removes the oldest. With
                // QueueMaximumEventCount 100 and 103 entries, the first 3 go.
                if (configuration != null && _pending.Count > configuration.QueueMaximumEventCount)
                {
                    _pending.RemoveRange(0, _pending.Count - configuration.QueueMaximumEventCount);
                }
                // The timer lets a batch that is below the minimum count still leave once its
                // oldest entry passes BatchingMaximumEventAge, even when no new event arrives.
                if (_batchingTimer == null && configuration != null && configuration.AllowBatching && configuration.BatchingEvaluationFrequency > 0)
                {
                    var period = TimeSpan.FromSeconds(configuration.BatchingEvaluationFrequency);
                    _batchingTimer = new Timer(_ => _ = SendPending(false), null, period, period);
                }
            }
            // Every event also tries a send at once. Without batching this sends one entry per
            // POST; with batching it returns early unless a threshold is met.
            _ = SendPending(false);
        }

        /// <summary>
        /// Each loop round drops entries that are too old, decides whether to wait, cuts a batch
        /// off the front, and sends it outside the lock so new events can be added meanwhile.
        /// </summary>
        async Task SendPending(bool force)
        {
            var configuration = CurrentConfiguration;
            // Without a configuration nothing is sent and the list stays as it is.
            if (configuration == null)
            {
                return;
            }
            await _sending.WaitAsync().ConfigureAwait(false);
            try
            {
                while (true)
                {
                    List<Pending> batch;
                    lock (_pending)
                    {
                        var now = DateTime.UtcNow;
                        // Age removal comes before every test, so entries older than
                        // QueueMaximumEventAge are dropped even when force is set or AllowQueue is
                        // off.
                        _pending.RemoveAll(p => (now - p.Received).TotalSeconds > configuration.QueueMaximumEventAge);
                        if (_pending.Count == 0)
                        {
                            return;
                        }
                        // Waits only while both thresholds are unmet. With a minimum of 10 and a
                        // maximum age of 60 s, 4 events whose oldest is 30 s old wait for the
                        // timer; 10 events, or an oldest entry at 60 s, are sent.
                        if (!force && configuration.AllowBatching
                            && _pending.Sum(p => p.Count) < configuration.BatchingMinimumEventPerNotification
                            && (now - _pending[0].Received).TotalSeconds < configuration.BatchingMaximumEventAge)
                        {
                            return;
                        }
                        // Without batching or force, a batch is a single entry. Otherwise entries
                        // are added while the running event total stays within
                        // BatchingMaximumEventPerNotification, and the first entry is always
                        // taken. With a maximum of 10 and counts 6, 3, 4, take ends at 2 (9
                        // events).
                        int take = 1;
                        if (configuration.AllowBatching || force)
                        {
                            for (int count = _pending[0].Count; take < _pending.Count && count + _pending[take].Count <= configuration.BatchingMaximumEventPerNotification; take++)
                            {
                                count += _pending[take].Count;
                            }
                        }
                        batch = _pending.GetRange(0, take);
                        _pending.RemoveRange(0, take);
                    }

                    // On failure, the batch goes back to the front in its old order when
                    // AllowQueue is set, and the run ends; the rest waits for the next trigger.
                    // Without AllowQueue the batch is gone.
                    if (!await Send(configuration, batch).ConfigureAwait(false))
                    {
                        if (configuration.AllowQueue)
                        {
                            lock (_pending)
                            {
                                _pending.InsertRange(0, batch);
                            }
                        }
                        return;
                    }
                }
            }
            finally
            {
                _sending.Release();
            }
        }

        /// <summary>
        /// False when the batch could not be sent (valve or ingress not reached, or refused).
        /// </summary>
        async Task<bool> Send(Configuration configuration, List<Pending> batch)
        {
            // Set back to 0 when anything throws, from the valve check or from the POST, so
            // publishers then get 0 and the method returns false.
            int statusCode = 0;
            var notifications = new JArray();
            try
            {
                foreach (var pending in batch)
                {
                    // Prebuilt notifications skip the valve and are posted as they were published.
                    if (pending.Notification != null)
                    {
                        notifications.Add(pending.Notification);
                        continue;
                    }
                    var metadata = pending.Metadata.ToObject<ValveControllerMetaData>();
                    var allowed = new JArray();
                    foreach (var ev in pending.Events.OfType<JObject>())
                    {
                        // One valve question per event, which IsDataAllowed answers from its cache
                        // when the same category and metadata were asked recently. A missing
                        // eventCategory is asked as an empty string. A Failure throws, so the
                        // whole batch fails and not only this entry.
                        var result = await IsDataAllowed((string)ev["eventCategory"] ?? string.Empty, metadata).ConfigureAwait(false);
                        if (result is DataAllowedResult.Failure)
                        {
                            throw result.GetErrorValue();
                        }
                        if (result.GetSuccessValue())
                        {
                            allowed.Add(ev);
                        }
                    }
                    // An entry whose events are all refused adds no notification, but its
                    // publisher is still told the batch's status code.
                    if (allowed.Count > 0)
                    {
                        notifications.Add(new JObject { ["valveControllerMetadata"] = pending.Metadata, ["events"] = allowed });
                    }
                }

                // When nothing is left to post, the ingress is not called. The status is 204, so
                // the batch counts as sent.
                if (notifications.Count > 0)
                {
                    var ingress = configuration.dataIngress;
                    var body = new JObject
                    {
                        ["clientId"] = ingress.clientId,
                        ["accountId"] = ConfigurationProvider?.DataCollectionServiceAccountId(),
                        ["notifications"] = notifications
                    };
                    using (var http = new HPHttpProvider { Timeout = RequestTimeout })
                    using (var content = JsonContent(http, body))
                    using (var response = await http.PostAsync(BaseUrl(ingress) + "/ingress/v1/notifications", content).ConfigureAwait(false))
                    {
                        // The status is kept as it stands. Only 200–299 counts as sent, so any
                        // other answer makes SendPending requeue or drop the batch.
                        statusCode = response.StatusCode;
                    }
                }
                else
                {
                    statusCode = 204;
                }
            }
            catch (Exception)
            {
                statusCode = 0;
            }

            // One CdmEventStatus per publisher in the batch. eventCount includes events the valve
            // refused, and trackingIdentifiers skips nulls but repeats an identifier shared by
            // several entries.
            foreach (var publisher in batch.GroupBy(p => p.PublisherId))
            {
                Publisher.Create(publisher.Key).Publish(JarvisDataCollectionEventName.CdmEventStatus, new EventData
                {
                    ["data"] = new JObject
                    {
                        ["statusCode"] = statusCode,
                        ["eventCount"] = publisher.Sum(p => p.Count),
                        ["trackingIdentifiers"] = new JArray(publisher.Select(p => p.TrackingIdentifier).Where(t => t != null))
                    }
                });
            }
            return statusCode >= 200 && statusCode <= 299;
        }
    }
}
