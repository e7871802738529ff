using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// A printer's CDM event notification as the printer prebuilt it: its subscription and the
    /// events it gathered, sent on to the ingress as it is.
    /// </summary>
    public class EventNotification
    {
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; }

        [JsonProperty("events")]
        public List<Event> Events { get; set; } = new List<Event>();
    }

    /// <summary>
    /// One event of a notification; Filter is the data valve filter the printer applied to it.
    /// </summary>
    public class Event
    {
        [JsonProperty("eventCategory")]
        public string EventCategory { get; set; }

        [JsonProperty("sequenceNumber")]
        public long SequenceNumber { get; set; }

        [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Filter { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Details { get; set; }
    }
}
