using System.Collections.Generic;

namespace IXVEVO.Jarvis.EventService
{
    /// <summary>
    /// The payload of an event, keyed by name.
    /// </summary>
    public class EventData : Dictionary<string, object>
    {
    }
}
