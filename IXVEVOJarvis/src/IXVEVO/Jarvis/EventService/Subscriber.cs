using System;

namespace IXVEVO.Jarvis.EventService
{
    /// <summary>
    /// Receives the events it subscribed to, by event name and publisher id; a null publisher id
    /// takes the event from every publisher.
    /// </summary>
    public class Subscriber
    {
        Subscriber()
        {
        }

        public static Subscriber Create()
        {
            return new Subscriber();
        }

        public void Subscribe(string eventName, string publisherId, Action<EventInfo> handler)
        {
            EventHub.Add(this, eventName, publisherId, handler);
        }

        public void Unsubscribe(string eventName, string publisherId)
        {
            EventHub.Remove(this, eventName, publisherId);
        }
    }
}
