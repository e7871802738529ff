/*
 * Doc held entirely in a byte array and identified by a GUID made at construction; NumberOfPages
 * and Token are never assigned and stay null.
 */
using System.IO;
using System.Threading.Tasks;
using System;

namespace IXVEVO.Jarvis.DocProvider
{
    public class InMemoryDoc : IDoc
    {
        readonly byte[] _data;

        public InMemoryDoc(string fileName, string mediaType, byte[] data)
        {
            Id = Guid.NewGuid().ToString();
            FileName = fileName;
            MediaType = mediaType;
            _data = data;
        }

        public string Id { get; }

        public string MediaType { get; }

        public string FileName { get; }

        /// <summary>
        /// Null data reports 0 rather than null.
        /// </summary>
        public int? SizeInBytes => _data?.Length ?? 0;

        public int? NumberOfPages { get; }

        public string Uri { get; set; }

        public string Token { get; }

        public IDoc Clone()
        {
            // The clone gets a new Id but shares the same byte array.
            return new InMemoryDoc(FileName, MediaType, _data);
        }

        public Task<Stream> GetStream()
        {
            // Each call wraps the array in a new stream at position 0, so separate requests don't
            // share a read position.
            return Task.FromResult<Stream>(new MemoryStream(_data));
        }
    }
}
