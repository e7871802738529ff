/*
 * Keeps every doc set in a dictionary keyed by id and publishes an event when a set is created,
 * cloned or removed. Creating, cloning and removing are reachable only through IDocSetManager.
 * DocSetManagerActive exposes the same shared instance that the services use.
 */
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider
{
    class DocSetManager : IDocSetManager
    {
        static DocSetManager _internalInstance;

        readonly IDictionary<string, DocSet> _docSets;

        internal DocSetManager()
        {
            _docSets = new Dictionary<string, DocSet>();
        }

        public List<DocSet> DocSets
        {
            get
            {
                // Returns a snapshot of the current sets; later changes don't affect the returned
                // list.
                return new List<DocSet>(_docSets.Values);
            }
        }

        internal static DocSetManager InternalInstance => _internalInstance ?? (_internalInstance = new DocSetManager());

        DocSet IDocSetManager.CreateDocSet()
        {
            return AddDocSet(new DocSet());
        }
                
        public DocSet GetDocSet(string id)
        {
            if (!_docSets.TryGetValue(id, out DocSet docSet))
            {
                // The exception message is just the missing id.
                throw new DocSetNotFoundException(id);
            }

            return docSet;
        }

        DocSet IDocSetManager.CloneDocSet(string docSetId)
        {
            if (!_docSets.TryGetValue(docSetId, out DocSet docSet))
            {
                throw new DocSetNotFoundException(docSetId);
            }

            // The clone gets its own new id, so the source set stays registered beside it.
            return AddDocSet(docSet.Clone());
        }

        void IDocSetManager.RemoveDocSet(string id)
        {
            if (!_docSets.Remove(id))
            {
                throw new DocSetNotFoundException(id);
            }
            EventServiceHelper.PublishDocSetRemoved(id);
        }

        DocSet AddDocSet(DocSet docSet)
        {
            // The indexer assignment replaces any set already stored under the same id.
            _docSets[docSet.Id] = docSet;
            EventServiceHelper.PublishDocSetCreated(docSet.Id);

            return docSet;
        }
    }

    public static class DocSetManagerActive
    {
        public static IDocSetManager Instance => DocSetManager.InternalInstance;
    }
}
