/*
 * Gives a destination instance a single doc set. Launch either looks up the set named by the
 * jarvisDocSetId option or creates a new one, and Close returns that set's id in the result data.
 * Subclasses record ids through AddSentDocId, and Close adds them to the result only when their
 * count differs from the doc count. A set not named in ServiceOptions is removed again on any
 * close other than UserSuccess.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocDestinationServiceInstance : DocProviderServiceInstance
    {
        internal DocDestinationServiceInstance(Service service, IDocSetManager docSetManager)
            : base(service, docSetManager)
        {
        }

        protected DocDestinationServiceInstance(Service service) : base(service)
        {
        }

        /// <summary>
        /// Ids are appended in call order and duplicates are kept, so repeats raise the count that
        /// Close compares.
        /// </summary>
        private readonly List<string> _sentDocsIds = new List<string>();
        public DocSet SourceDocSet { get; private set; }

        public override DocSet ResultDocSet => SourceDocSet;

        public IReadOnlyList<string> SentDocsIds => _sentDocsIds;

        public override void Launch(Dictionary<string, object> serviceLaunchOptions = null,
            TransitionType? transitionType = null, object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null)
        {
            // A value that is missing, not a string or empty falls through to creating a fresh set
            // instead of failing.
            if (serviceLaunchOptions != null && serviceLaunchOptions.TryGetValue("jarvisDocSetId", out var docSetIdObject) && docSetIdObject is string docSetId && !string.IsNullOrEmpty(docSetId))
            {
                try
                {
                    SourceDocSet = DocSetManager.GetDocSet(docSetId);
                }
                catch
                {
                    // Any failure to look up the id closes with ServiceError, and base.Launch is
                    // skipped.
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
                resultData = resultData != null ? new Dictionary<string, object>(resultData) : new Dictionary<string, object>();
                resultData["jarvisDocSetId"] = SourceDocSet.Id;
                // Only counts are compared, not ids. With 3 docs and 2 recorded ids the result
                // gets a two-item sentDocsIds array, and with 3 docs and 3 ids the key is left
                // out.
                if (SourceDocSet.Docs.Count != SentDocsIds.Count)
                {
                    resultData["sentDocsIds"] = SentDocsIds.ToArray();
                }
            }

            base.Close(reason, closeServiceStack, resultData);
        }

        protected void AddSentDocId(string docId)
        {
            _sentDocsIds.Add(docId);
        }
    }
}
