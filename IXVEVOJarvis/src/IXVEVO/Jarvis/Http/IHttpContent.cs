using System;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// The body of a request, made by IHttpProvider.CreateContent.
    /// </summary>
    public interface IHttpContent : IDisposable
    {
        string ContentTypeHeader { get; set; }
    }
}
