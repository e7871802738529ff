using System.Net;

namespace CDMLib.PCL
{
    /// <summary>
    /// Status code and body text of one request sent by <see cref="BlockingHttpClient"/>.
    /// </summary>
    public class HttpResponse
    {
        public HttpResponse(HttpStatusCode statusCode, string content)
        {
            StatusCode = statusCode;
            Content = content;
        }

        public HttpStatusCode StatusCode { get; }

        public string Content { get; }
    }
}
