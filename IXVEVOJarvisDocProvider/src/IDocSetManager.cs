/*
 * Keeps the list of doc sets and creates, looks up, clones and removes them by id.
 */
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider
{
    public interface IDocSetManager
    {
        List<DocSet> DocSets { get; }

        DocSet CreateDocSet();

        DocSet GetDocSet(string id);

        DocSet CloneDocSet(string docSetId);

        void RemoveDocSet(string id);
    }
}
