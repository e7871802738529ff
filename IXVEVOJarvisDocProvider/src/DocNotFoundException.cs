/*
 * Exception that DocSet throws when a doc id is not in the set, on lookup and on removal; it keeps
 * the standard exception constructors, including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Jarvis.DocProvider
{
    [Serializable]
    public class DocNotFoundException : Exception
    {
        public DocNotFoundException()
        {
        }

        public DocNotFoundException(string message) : base(message)
        {
        }

        public DocNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DocNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
