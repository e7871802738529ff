/*
 * Transforms an existing doc set named by the jarvisDocSetId option; if no set can be found, the
 * instance closes with ServiceError at once. When createNewDocSet is false, results go into the
 * source set itself. When it is true, they go into a new set, which is a clone of the source if
 * Delegate.ShouldCloneSourceDocSet is true and empty otherwise. Close reports sourceJarvisDocSetId
 * and jarvisDocSetId, but on a close other than UserSuccess a newly made result set is removed
 * instead.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocTransformerServiceInstance : DocProviderServiceInstance
    {
        internal DocTransformerServiceInstance(Service service, IDocSetManager docSetManager)
            : base(service, docSetManager)
        {
        }

        protected DocTransformerServiceInstance(Service service) : base(service)
        {
        }

        bool _shouldCreateNewDocSet;
        DocSet _resultDocSet;

        public DocSet SourceDocSet { get; private set; }

        public override DocSet ResultDocSet => _resultDocSet;

        /// <summary>
        /// Delegate is read only in Launch, so it must be set before Launch to affect cloning.
        /// </summary>
        public IDocTransformerServiceInstanceDelegate Delegate { get; set; }

        public override void Launch(Dictionary<string, object> serviceLaunchOptions = null,
            TransitionType? transitionType = null, object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null)
        {
            SourceDocSet = GetSourceDocSet(serviceLaunchOptions);
            if (SourceDocSet == null)
            {
                Close(ServiceClosedReason.ServiceError);
                return;
            }

            _shouldCreateNewDocSet = GetCreateNewDocSetFlag(serviceLaunchOptions);
            // For example, createNewDocSet true with no delegate gives an empty new set, while
            // false ignores the delegate and reuses SourceDocSet.
            _resultDocSet = _shouldCreateNewDocSet
                ? Delegate?.ShouldCloneSourceDocSet == true
                    ? DocSetManager.CloneDocSet(SourceDocSet.Id)
                    : DocSetManager.CreateDocSet()
                : SourceDocSet;
            base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);
        }

        public override void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            // Always a fresh dictionary, so the caller's map is never changed and keys can be
            // added even when none was passed.
            resultData = resultData != null ? new Dictionary<string, object>(resultData) : new Dictionary<string, object>();
            var sourceJarvisDocSetId = SourceDocSet?.Id;
            if (sourceJarvisDocSetId != null)
            {
                resultData["sourceJarvisDocSetId"] = sourceJarvisDocSetId;
            }

            var resultJarvisDocSetId = ResultDocSet?.Id;
            if (resultJarvisDocSetId != null)
            {
                // When the result is the source set itself, it is never removed here; only a set
                // this instance created is dropped on other close reasons.
                if (_shouldCreateNewDocSet && reason != ServiceClosedReason.UserSuccess)
                {
                    DocSetManager.RemoveDocSet(resultJarvisDocSetId);
                    _resultDocSet = null;
                }
                else
                {
                    resultData["jarvisDocSetId"] = resultJarvisDocSetId;
                }
            }

            base.Close(reason, closeServiceStack, resultData);
        }

        DocSet GetSourceDocSet(Dictionary<string, object> serviceLaunchOptions)
        {
            if (serviceLaunchOptions != null &&
                serviceLaunchOptions.TryGetValue("jarvisDocSetId", out var docSetIdObject) &&
                docSetIdObject is string docSetId && !string.IsNullOrEmpty(docSetId))
            {
                try
                {
                    return DocSetManager.GetDocSet(docSetId);
                }
                catch
                {
                    // Any lookup failure becomes null, which Launch turns into a ServiceError
                    // close.
                    return null;
                }
            }

            return null;
        }

        bool GetCreateNewDocSetFlag(Dictionary<string, object> serviceLaunchOptions)
        {
            if (serviceLaunchOptions != null &&
                serviceLaunchOptions.TryGetValue("createNewDocSet", out var createObject) &&
                createObject is bool createNewDocSet)
            {
                return createNewDocSet;
            }

            return false;
        }
    }
}
