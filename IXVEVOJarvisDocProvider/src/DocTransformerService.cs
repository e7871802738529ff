/*
 * Registers the "DocTransformer" service, whose Create returns a transformer instance wired to the
 * shared doc set manager.
 */
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocTransformerService : Service
    {
        public DocTransformerService(string serviceId = null) : base(serviceId, "DocTransformer")
        {
        }

        public override ServiceInstance Create() => new DocTransformerServiceInstance(this, DocSetManager.InternalInstance);
    }
}
