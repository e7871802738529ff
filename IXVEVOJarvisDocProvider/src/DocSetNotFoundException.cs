/*
 * Exception that the doc set manager throws for an unknown doc set id, with the id alone passed as
 * the message; it keeps the standard constructors, including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Jarvis.DocProvider
{
    [Serializable]
    public class DocSetNotFoundException : Exception
    {
        public DocSetNotFoundException()
        {
        }

        public DocSetNotFoundException(string message) : base(message)
        {
        }

        public DocSetNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DocSetNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
