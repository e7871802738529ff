using System.IO;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// The answer of an interception handler to a request of the page: the content and its type.
    /// </summary>
    public class JWebViewDataSource
    {
        public string ContentType { get; set; }

        public Stream DataStream { get; set; }
    }
}
