using System.Collections.Generic;

namespace IXVEVO.Jarvis.EventService
{
    /// <summary>
    /// What a subscriber receives: the event's name, who published it and its data.
    /// </summary>
    public class EventInfo
    {
        public EventInfo(string eventName, string publisherId, Dictionary<string, object> eventData)
        {
            this.eventName = eventName;
            this.publisherId = publisherId;
            this.eventData = eventData ?? new Dictionary<string, object>();
        }

        public string eventName { get; }

        public string publisherId { get; }

        public Dictionary<string, object> eventData { get; }
    }
}
