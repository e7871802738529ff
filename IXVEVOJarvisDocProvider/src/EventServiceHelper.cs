/*
 * Publishes doc and doc set lifecycle events through one shared publisher, created when the type
 * is first used. Doc events carry docSetId and docId, and set events carry the set id under "id".
 * Each publish sits in a try with an empty catch. A failed event therefore never reaches the
 * DocSet or DocSetManager change that triggered it, and that change has already been made.
 */
using IXVEVO.Jarvis.EventService;

namespace IXVEVO.Jarvis.DocProvider
{
    class EventServiceHelper
    {
        static readonly string DocAdded = "jarvisEventDocAdded";
        static readonly string DocRemoved = "jarvisEventDocRemoved";

        static readonly string DocSetCreated = "jarvisEventDocSetCreated";
        static readonly string DocSetRemoved = "jarvisEventDocSetRemoved";

        static readonly string PublisherId = "com.hp.jarvis.docProvider";
        static readonly Publisher Publisher = Publisher.Create(PublisherId);

        public static void PublishDocAdded(string docSetId, string docId)
        {
            var data = new EventData
            {
                {"docSetId", docSetId},
                {"docId", docId}
            };

            try
            {
                // The null-conditional call skips publishing if Publisher.Create returned null.
                Publisher?.Publish(DocAdded, data);
            }
            catch
            {
            }
        }

        public static void PublishDocRemoved(string docSetId, string docId)
        {
            var data = new EventData
            {
                {"docSetId", docSetId},
                {"docId", docId }
            };

            try
            {
                Publisher?.Publish(DocRemoved, data);
            }
            catch
            {
            }
        }

        public static void PublishDocSetCreated(string docSetId)
        {
            var data = new EventData
            {
                {"id", docSetId }
            };

            try
            {
                Publisher?.Publish(DocSetCreated, data);
            }
            catch
            {
            }
        }

        public static void PublishDocSetRemoved(string docSetId)
        {
            var data = new EventData
            {
                {"id", docSetId }
            };

            try
            {
                Publisher?.Publish(DocSetRemoved, data);
            }
            catch
            {
            }
        }
    }
}
