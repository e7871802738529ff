using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.DocProviderVm
{
    /// <summary>
    /// An IDoc implementation used for DocProvider sharing which is backed by an streaming source. 
    /// This allow the service to support transferring arbitrary file size without storing them locally.
    /// </summary>
    public class MemoryStreamDoc : IDoc
    {
        public string Id { get; }
        public string MediaType { get; }
        public string FileName { get; }
        public int? SizeInBytes { get; }
        public int? NumberOfPages { get; }


        private readonly IHPFile _fileInfo;
        private readonly ILogHelper _logger;

        /// <summary>
        /// Wraps a file handle so the document is read from storage on demand instead of held in
        /// memory.
        /// </summary>
        public MemoryStreamDoc(IHPFile file, string type, string fileName, int size, ILogHelper logger) //constructor
        {
            _logger = logger;
            _fileInfo = file;

            // New Guid per instance, so a clone never shares the original's Id.
            Id = Guid.NewGuid().ToString();

            MediaType = type;
            FileName = fileName;
            SizeInBytes = size;
        }

        /// <summary>
        /// Public Uri is always null and left out of Json; the explicit IDoc.Uri is stored
        /// separately.
        /// </summary>
        [JsonIgnore]
        public string Uri => null;

        /// <summary>
        /// Becuase we delete the file after share was finished, the uri raise exception waiting for additional service to return updated name
        /// Token is set to be like id in order to prevent removal number from populating the service via Token property
        /// </summary>
        /// <remarks>Issue -> launchParams push SourceDoc = clone instance. The doc is resolved into a webapplication which cache the file name </remarks>
        public string Token { get; set; }

        string IDoc.Uri { get; set; }

        /// <summary>
        /// Gets a stream to the document with raw data that the caller are responsible for disposing.
        /// Note that it could be both in memory streams or network streams.
        /// E.g. calling fileInfo.OpenAsync will always returns a stream that must be disposed by the caller.
        /// </summary>
        /// <returns></returns>
        public async Task<Stream> GetStream()
        {
            try
            {
                _logger?.LogEnter("GetStream called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/MemoryStreamDoc.cs", "GetStream");

                // Each call opens a new read stream that the caller must dispose.
                var stream = await _fileInfo.OpenAsync(JStorageFileAccess.Read);
                // Position is set before the null check below, so a null stream throws here and
                // ends in the catch, which returns null.
                stream.Position = 0; //make sure it points to the first element

                // An empty file is logged but still returned to the caller.
                if (stream == null || stream != null && stream.Length <= 0)
                {
                    _logger?.LogError("Returns empty stream or null", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/MemoryStreamDoc.cs", "GetStream");
                }

                return stream;
            }
            catch (Exception ex)
            {
                // Open or seek failures are logged and reported as null.
                _logger?.LogException("Caught exception", ex, false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/MemoryStreamDoc.cs", "GetStream");

                return null;
            }

        }

        /// <summary>
        /// Returns a copy of the document by invoking the copy constructor.
        /// </summary>
        /// <returns>A doc provider instance.</returns>
        public IDoc Clone()
        {
            _logger?.LogEnter("Clone called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/MemoryStreamDoc.cs", "Clone");

            // The clone reuses the same file handle; SizeInBytes is always set by the constructor,
            // so Value does not throw. Token is not copied.
            return new MemoryStreamDoc(_fileInfo, MediaType, FileName, SizeInBytes.Value, _logger);
        }

        /// <summary>
        /// Gets a copy of the document provider with an open stream to the document.
        /// The caller owner the stream and the document and must take corresponding actions during disposal.
        /// The primary use case for this is using IDoc as property in the launch options.
        /// </summary>
        /// <returns></returns>
        public async Task<Stream> GetStreamAsync()
        {
            _logger?.LogEnter("GetStreamAsync called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/MemoryStreamDoc.cs", "GetStreamAsync");

            // Runs GetStream on the thread pool and unwraps the inner task to return the stream.
            return await Task.Run(() => GetStream());
        }

        // And some type conversions
        async Task<Stream> IDoc.GetStream()
        {
            _logger?.LogEnter("IDoc.GetStream called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/MemoryStreamDoc.cs", "GetStream");

            // Interface entry point, routed through the public GetStream.
            return await Task.Run(() => GetStream());
        }
    }
}
