using System;
using System.IO;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json;
namespace IXVEVO.ExtensionsVm.DocProviderVm
{
    /**
     * An IDoc implementation used for DocProvider sharing 
     */
    public class FileDocUtility : IDoc
    {
        /*We need id to remove file after share back*/
        public string Id { get; }

        /// <summary>
        /// FileName, SizeInBytes and NumberOfPages are never set here, so they stay null for text
        /// documents.
        /// </summary>
        public string MediaType { get; }
        public string FileName { get; }
        public int? SizeInBytes { get; }
        public int? NumberOfPages { get; }


        private readonly string _text;
        private readonly ILogHelper _logger;

        /// <summary>
        /// A new Guid per instance, so every clone has a different Id.
        /// </summary>
        public FileDocUtility(string text, ILogHelper logger) //constructor
        {
            _logger = logger;

            Id = Guid.NewGuid().ToString();

            MediaType = "text/plain";
            _text = text;
        }

        /// <summary>
        /// The public Uri is always null and skipped by Json; the explicit IDoc.Uri is a separate
        /// settable property.
        /// </summary>
        [JsonIgnore]
        public string Uri => null;

        /// <summary>
        /// Because we delete the file after share was finished, the uri raise exception waiting for additional service to return updated name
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
            _logger?.LogEnter("GetStream Called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/FileDocUtility.cs", "GetStream");

            try
            {
                // The writer is not disposed, because disposing it would also close the stream
                // handed to the caller.
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);

                // StreamWriter defaults to UTF-8 without a byte order mark, so the stream holds
                // the text's UTF-8 bytes.
                await writer.WriteAsync(_text);
                await writer.FlushAsync();

                // An empty or null text produces a zero-length stream; this is logged but still
                // returned.
                if (stream == null || stream?.Length <= 0)
                {
                    _logger?.LogError("Returns empty stream or null", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/FileDocUtility.cs", "GetStream");
                }

                if (stream != null)
                {
                    // Rewind after writing, or readers would start at the end and see no data.
                    stream.Position = 0;

                }


                return stream;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null result, so callers must handle
                // null.
                _logger?.LogException("Caught exception", ex, false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/FileDocUtility.cs", "GetStream");

                return null;
            }

        }

        /// <summary>
        /// Gets a copy of the document provider with an open stream to the document.
        /// The caller owner the stream and the document and must take corresponding actions during disposal.
        /// The primary use case for this is using IDoc as property in the launch options.
        /// </summary>
        /// <returns></returns>
        public async Task<Stream> GetStreamAsync()
        {
            _logger?.LogEnter("GetStreamAsync called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/FileDocUtility.cs", "GetStreamAsync");

            // Runs GetStream on the thread pool; Task.Run unwraps the inner task, so the result is
            // the stream itself.
            return await Task.Run(() => GetStream());
        }

        /// <summary>
        /// Returns a copy of the document by invoking the copy constructor.
        /// </summary>
        /// <returns>A doc provider instance.</returns>
        public IDoc Clone()
        {
            _logger?.LogEnter("Clone called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/FileDocUtility.cs", "Clone");

            // The copy shares the text and logger but gets a new Id, and Token is not copied.
            return new FileDocUtility(_text, _logger);
        }

        // And some type conversions
        async Task<System.IO.Stream> IDoc.GetStream()
        {
            _logger?.LogEnter("IDoc.GetStream called", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/FileDocUtility.cs", "GetStream");

            // Same as GetStreamAsync; the interface method routes through the public GetStream.
            return await Task.Run(() => GetStream());
        }


    }
}
