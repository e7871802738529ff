using System;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Logger;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.ScanCapture.DataClasses
{
    /// <summary>
    /// Class ImageObjectsLocator.
    /// </summary>
    public class ImageObjectsLocator
    {
        /// <summary>
        /// Shared by every caller until CleanUpManagerInstance runs; there is no locking, so two
        /// threads calling the getter at once could each build a manager.
        /// </summary>
        private static ImageObjectManager _objectsManager;

        /// <summary>
        /// Gets the image object manager instance.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>ImageObjectManager.</returns>
        public static ImageObjectManager GetImageObjectManagerInstance(
            IHPFileSystem fileSystem,
            ILogHelper logger)
        {
            // Arguments are used only on the first call; later calls return the existing manager
            // even if they pass a different file system or logger.
            if (_objectsManager == null)
            {
                _objectsManager = new ImageObjectManager(fileSystem, logger);
            }

            return _objectsManager;
        }

        /// <summary>
        /// Cleanups the manager instance.
        /// </summary>
        public static async Task CleanUpManagerInstance()
        {
            if (_objectsManager != null)
            {
                // The field is cleared only after Cleanup finishes, so a getter call during the
                // await still receives the manager being cleaned up.
                await _objectsManager.Cleanup();
                _objectsManager = null;
            }
        }
    }
}
