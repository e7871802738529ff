using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.ExtensionsVm.ScanCapture.DataClasses
{
    /// <summary>
    /// State of the images of one capture session; ImageObjectsLocator hands out one instance at a
    /// time. IsLargeFile is set when an image is too large to process.
    /// </summary>
    public class ImageObjectManager
    {
        private readonly IHPFileSystem _fileSystem;
        private readonly ILogHelper _logger;

        public ImageObjectManager(IHPFileSystem fileSystem, ILogHelper logger)
        {
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public bool IsLargeFile { get; set; }

        /// <summary>
        /// Ends the session: the next session starts with no large-file flag.
        /// </summary>
        public Task Cleanup()
        {
            _logger?.LogEnter(nameof(Cleanup));
            IsLargeFile = false;
            return Task.CompletedTask;
        }
    }
}
