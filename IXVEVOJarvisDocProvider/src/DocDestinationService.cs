/*
 * Registers the "DocDestination" service, whose Create builds a destination instance bound to the
 * shared doc set manager.
 */
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocDestinationService : Service
    {
        public DocDestinationService(string serviceId = null) : base(serviceId, "DocDestination")
        {
        }

        public override ServiceInstance Create() => new DocDestinationServiceInstance(this, DocSetManager.InternalInstance);
    }
}
