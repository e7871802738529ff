using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// A document in a doc set; Uri is set once the doc can be read by a web view.
    /// </summary>
    public interface IDoc
    {
        string Id { get; }

        string MediaType { get; }

        string FileName { get; }

        int? SizeInBytes { get; }

        int? NumberOfPages { get; }

        string Uri { get; set; }

        string Token { get; }

        IDoc Clone();

        Task<Stream> GetStream();
    }
}
