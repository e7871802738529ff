/*
 * Ordered collection of docs, keyed by doc id, under a GUID or caller-given set id; every add or
 * remove publishes an event. Docs hands out a snapshot, and Clone builds a new set of cloned docs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Jarvis.DocProvider
{
    public class DocSet
    {
        private readonly IList<IDoc> _docsList;

        internal DocSet() : this(Guid.NewGuid().ToString())
        {
        }

        internal DocSet(string id)
        {
            _docsList = new List<IDoc>();

            Id = id;
        }

        public string Id { get; }

        public IReadOnlyList<IDoc> Docs
        {
            get
            {
                // Returns a new list on each read, so callers can enumerate it while docs are
                // added or removed.
                return _docsList.ToList();
            }
        }

        public IDoc GetDoc(string id)
        {
            var doc = _docsList.FirstOrDefault(d => d.Id == id);
            if (doc == null)
            {
                throw new DocNotFoundException("Doc with id: " + id + " not found");
            }

            return doc;
        }

        internal void AddDoc(IDoc doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException();
            }

            // When no doc has this id, FirstOrDefault yields null and IndexOf returns -1, because
            // AddDoc never stores null.
            var index = _docsList.IndexOf(_docsList.FirstOrDefault(d => d.Id == doc.Id));
            if (index == -1)
            {
                _docsList.Add(doc);
            }
            else
            {
                // A doc with an existing id replaces the old one in the same position, and the
                // added event is still published.
                _docsList[index] = doc;
            }

            EventServiceHelper.PublishDocAdded(Id, doc.Id);
        }

        internal void RemoveDoc(string id)
        {
            var doc = _docsList.FirstOrDefault(d => d.Id == id);
            // An unknown id makes doc null, Remove(null) returns false and the not-found exception
            // follows.
            if (!_docsList.Remove(doc))
            {
                throw new DocNotFoundException("Doc with id: " + id + " not found");
            }

            EventServiceHelper.PublishDocRemoved(Id, id);
        }

        internal DocSet Clone()
        {
            var docSet = new DocSet();
            foreach (var doc in _docsList)
            {
                // Each added event here carries the new set's id and is published before the
                // manager announces that set's creation.
                docSet.AddDoc(doc.Clone());
            }

            return docSet;
        }
    }
}
