/*
 * Source instance that works on one doc set. Launch takes an existing set from the jarvisDocSetId
 * option or creates a new one, subclasses fill it through AddDoc and RemoveDoc, and Close returns
 * its id as jarvisDocSetId. A set not named in ServiceOptions is removed from the manager on any
 * close reason other than UserSuccess, so an abandoned source leaves no set behind.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocSourceServiceInstance : DocProviderServiceInstance
    {
        internal DocSourceServiceInstance(Service service, IDocSetManager docSetManager)
            : base(service, docSetManager)
        {
        }

        protected DocSourceServiceInstance(Service service) : base(service)
        {
        }

        public DocSet SourceDocSet { get; private set; }

        public override DocSet ResultDocSet => SourceDocSet;

        public override void Launch(Dictionary<string, object> serviceLaunchOptions = null,
            TransitionType? transitionType = null, object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null)
        {
            if (serviceLaunchOptions != null && serviceLaunchOptions.TryGetValue("jarvisDocSetId", out var docSetIdObject) && docSetIdObject is string docSetId && !string.IsNullOrEmpty(docSetId))
            {
                try
                {
                    SourceDocSet = DocSetManager.GetDocSet(docSetId);
                }
                catch
                {
                    // Any exception from the lookup, such as DocSetNotFoundException, closes with
                    // ServiceError and skips base.Launch.
                    Close(ServiceClosedReason.ServiceError);
                    return;
                }
            }
            else
            {
                SourceDocSet = DocSetManager.CreateDocSet();
            }
            base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);
        }

        public override void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            // A set named in ServiceOptions is never removed here, whatever the close reason.
            if (ServiceOptions is null || !ServiceOptions.ContainsKey("jarvisDocSetId"))
            {
                if (reason != ServiceClosedReason.UserSuccess && SourceDocSet != null)
                {
                    DocSetManager.RemoveDocSet(SourceDocSet.Id);
                    SourceDocSet = null;
                }
            }

            if (SourceDocSet != null)
            {
                // The caller's dictionary is copied before the key is added, so the map passed in
                // stays unchanged.
                resultData = resultData != null ? new Dictionary<string, object>(resultData) : new Dictionary<string, object>();
                resultData["jarvisDocSetId"] = SourceDocSet.Id;
            }

            base.Close(reason, closeServiceStack, resultData);
        }
    }
}
