using System.Net.Http;
using System.Net.Http.Headers;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// Holds the body's bytes, so the same content can be sent again on a retry.
    /// </summary>
    class BufferedHttpContent : IHttpContent
    {
        readonly byte[] _data;

        public BufferedHttpContent(byte[] data, string contentType)
        {
            _data = data ?? new byte[0];
            ContentTypeHeader = contentType;
        }

        public string ContentTypeHeader { get; set; }

        internal System.Net.Http.HttpContent ToNetContent()
        {
            var content = new ByteArrayContent(_data);
            if (!string.IsNullOrEmpty(ContentTypeHeader))
            {
                content.Headers.TryAddWithoutValidation("Content-Type", ContentTypeHeader);
            }
            return content;
        }

        public void Dispose()
        {
        }
    }
}
