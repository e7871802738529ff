/*
 * Keeps every subscription in one static list guarded by a lock. Add appends and Remove drops each
 * entry with the same subscriber, event name and publisher id. Deliver copies the matching entries
 * under the lock and calls them after releasing it, so a handler can subscribe or unsubscribe
 * without deadlock and without changing the list being walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Jarvis.EventService
{
    /// <summary>
    /// The process-wide list of subscriptions that publishers deliver to.
    /// </summary>
    static class EventHub
    {
        class Subscription
        {
            public Subscriber Subscriber;
            public string EventName;
            /// <summary>
            /// Null matches events from any publisher.
            /// </summary>
            public string PublisherId;
            public Action<EventInfo> Handler;
        }

        static readonly object _lock = new object();
        static readonly List<Subscription> _subscriptions = new List<Subscription>();

        internal static void Add(Subscriber subscriber, string eventName, string publisherId, Action<EventInfo> handler)
        {
            lock (_lock)
            {
                // Duplicates are kept, so subscribing twice delivers twice, and one Remove drops
                // both.
                _subscriptions.Add(new Subscription { Subscriber = subscriber, EventName = eventName, PublisherId = publisherId, Handler = handler });
            }
        }

        internal static void Remove(Subscriber subscriber, string eventName, string publisherId)
        {
            lock (_lock)
            {
                _subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.EventName == eventName && s.PublisherId == publisherId);
            }
        }

        /// <summary>
        /// Handlers run on the publishing thread, in the order they subscribed.
        /// </summary>
        internal static void Deliver(EventInfo eventInfo)
        {
            List<Subscription> targets;
            lock (_lock)
            {
                targets = _subscriptions.Where(s => s.EventName == eventInfo.eventName
                    && (s.PublisherId == null || s.PublisherId == eventInfo.publisherId)).ToList();
            }

            foreach (var subscription in targets)
            {
                // A handler that throws stops the remaining handlers, and the exception reaches
                // the publisher.
                subscription.Handler?.Invoke(eventInfo);
            }
        }
    }
}
