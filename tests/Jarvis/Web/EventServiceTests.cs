/*
 * Checks how the event service matches subscriptions. A subscription names an event and optionally
 * a publisher, and it receives only matching publishes made while it is subscribed.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.EventService;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class EventServiceTests
    {
        [Fact]
        public void DocSetCreatedEventReachesItsSubscriber()
        {
            var received = new List<EventInfo>();
            var subscriber = Subscriber.Create();
            // Subscribes under the doc provider's publisher name; creating a doc set publishes
            // this event with the set's id.
            subscriber.Subscribe("jarvisEventDocSetCreated", "com.hp.jarvis.docProvider", received.Add);

            var docSet = DocSetManagerActive.Instance.CreateDocSet();
            // The test expects delivery to have happened before this unsubscribe.
            subscriber.Unsubscribe("jarvisEventDocSetCreated", "com.hp.jarvis.docProvider");

            Assert.Contains(received, e => (string)e.eventData["id"] == docSet.Id);
        }

        [Fact]
        public void SubscriberGetsOnlyTheNamedPublisherAndNothingAfterUnsubscribing()
        {
            var received = new List<EventInfo>();
            var subscriber = Subscriber.Create();
            subscriber.Subscribe("testEventFiltered", "test.publisher.a", received.Add);

            // A publish from another publisher does not match a subscription tied to publisher a.
            Publisher.Create("test.publisher.b").Publish("testEventFiltered", new EventData());
            subscriber.Unsubscribe("testEventFiltered", "test.publisher.a");
            // After unsubscribing, even the named publisher's event is not delivered.
            Publisher.Create("test.publisher.a").Publish("testEventFiltered", new EventData());

            Assert.Empty(received);
        }

        [Fact]
        public void SubscriberWithoutPublisherGetsEveryPublisher()
        {
            var received = new List<EventInfo>();
            // A null publisher name matches every publisher, so both publishes arrive.
            Subscriber.Create().Subscribe("testEventAny", null, received.Add);

            Publisher.Create("test.publisher.x").Publish("testEventAny", new EventData());
            Publisher.Create("test.publisher.y").Publish("testEventAny", new EventData());

            Assert.Equal(2, received.Count);
        }
    }
}
