namespace IXVEVO.Jarvis.EventService
{
    /// <summary>
    /// Publishes events under its id to every subscriber of the event name.
    /// </summary>
    public class Publisher
    {
        Publisher(string id)
        {
            this.id = id;
        }

        public string id { get; }

        public static Publisher Create(string id)
        {
            return new Publisher(id);
        }

        public void Publish(string eventName, EventData data)
        {
            EventHub.Deliver(new EventInfo(eventName, id, data));
        }
    }
}
