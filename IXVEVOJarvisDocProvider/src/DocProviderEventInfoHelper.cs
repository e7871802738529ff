/*
 * Extension that reads the doc set id from an event's extraData dictionary; a payload of another
 * shape, or a missing key, throws.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.EventService;

namespace IXVEVO.Jarvis.DocProvider
{
    public static class DocProviderEventInfoHelper
    {
        public static string GetDocSetId(this EventInfo eventInfo)
        {
            return (string)((Dictionary<string, object>)eventInfo.eventData["extraData"])["jarvisDocSetId"];
        }
    }
}
