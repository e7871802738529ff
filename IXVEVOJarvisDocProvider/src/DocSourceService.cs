/*
 * Registers the "DocSource" service, whose Create builds source instances that use the shared doc
 * set manager.
 */
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocSourceService : Service
    {
        public DocSourceService(string serviceId = null) : base(serviceId, "DocSource")
        {
        }

        public override ServiceInstance Create() => new DocSourceServiceInstance(this, DocSetManager.InternalInstance);
    }
}
