/*
 * Defines a document source service under its own id and a matching instance that adds nothing to
 * its base.
 */
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.ExtensionsVm.DocProviderVm
{
    public class DocSourceServiceResponsible : DocSourceService
    {
        /// <summary>
        /// new hides the base SelfServiceId; this value is the one passed to the base constructor.
        /// </summary>
        public new const string SelfServiceId = "DocSourceServiceResponsible";

        public DocSourceServiceResponsible() : base(SelfServiceId)
        {

        }

        public override ServiceInstance Create()
        {
            return new DocSourceServiceInstanceResponsible(this);
        }
    }

    public class DocSourceServiceInstanceResponsible : DocSourceServiceInstance
    {
        public DocSourceServiceInstanceResponsible(Service service) : base(service)
        {

        }
    }
}
