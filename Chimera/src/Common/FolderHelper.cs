/*
 * Finds and creates the folder where scans are saved and the folder that holds samples, both under
 * PCLStorage local storage, and creates new files in the scan folder. GetNewDestFile depends on
 * GetDestinationFolder. That method tries local storage first and, if this throws, falls back to a
 * folder named after the app bundle inside the user's Application Support directory. Every folder
 * is created with OpenIfExists, so repeated calls reuse the existing folder.
 */
using System;
using System.Threading.Tasks;
using PCLStorage;
using Foundation;
using System.IO;

namespace Chimera.Common
{
    public static class FolderHelper
    {
        /// <summary>
        /// Name of the scan subfolder. It is settable, so changing it moves where
        /// GetDestinationFolder and GetNewDestFile put their output.
        /// </summary>
        public static string ScanDestFolder { get; set; } = ".ralmezo";

        public static string GetPicturesFolder => FileSystem.Current.LocalStorage.Path;

        public static string GetSampleFolderPath()
        {
            return FileSystem.Current.LocalStorage.Path;
        }

        public static async Task<IFolder> GetDestinationFolder()
        {
            try
            {
                return await FileSystem.Current.LocalStorage.CreateFolderAsync(ScanDestFolder, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception)
            {
                //we follow the sandbox rule
                var DocumentsDirectory = NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User)[0].Path;

                string exeName = NSBundle.MainBundle.InfoDictionary["CFBundleName"].ToString();

                var applicationDocumentsDirectory = Path.Combine(DocumentsDirectory, exeName);

                var destination = await FileSystem.Current.GetFolderFromPathAsync(applicationDocumentsDirectory);
                return await destination.CreateFolderAsync(ScanDestFolder, CreationCollisionOption.OpenIfExists);

            }
        }

        public static async Task<IFolder> GetSampleFolder()
        {
            var samplePath = GetSampleFolderPath();
            var sampleFolder = await FileSystem.Current.GetFolderFromPathAsync(samplePath);
            return await sampleFolder.CreateFolderAsync(".ralmezoSample", CreationCollisionOption.OpenIfExists);
        }

        public static async Task<IFile> GetNewDestFile()
        {
            var destFolder = await GetDestinationFolder();
            string filename = UniqueFileName.Filename();
            // GenerateUniqueName makes the file system choose another name if the generated
            // filename already exists, so an existing file is not overwritten.
            return await destFolder.CreateFileAsync(filename, CreationCollisionOption.GenerateUniqueName);
        }

    }
}
