using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage
{
    public interface IAppStorage
    {
        /// <summary>
        /// For a stored type, the types that may stand in its data.
        /// </summary>
        Dictionary<Type, Type[]> AdditionalTypesMap { get; }

        Task<List<T>> Restore<T>(string fileName);

        Task<bool> SaveList<T>(string fileName, List<T> list);

        Task<bool> Delete(string fileName);

        Task<string> SaveZip(string zipFilePath, string[] excludedExtensions);
    }

    /// <summary>
    /// Lists of objects kept as XML files in the local storage folder.
    /// </summary>
    public class AppStorage : IAppStorage
    {
        private readonly IHPFileSystem _fileSystem;
        private readonly ILogHelper _logHelper;

        public AppStorage(IHPFileSystem fileSystem, ILogHelper logHelper)
        {
            _fileSystem = fileSystem;
            _logHelper = logHelper;
        }

        public Dictionary<Type, Type[]> AdditionalTypesMap { get; } = new Dictionary<Type, Type[]>();

        private HPFolder Folder => new HPFolder(_fileSystem.GetLocalStorageFolderPath(), _logHelper) { AdditionalTypesMap = AdditionalTypesMap };

        public Task<List<T>> Restore<T>(string fileName) => Folder.Restore<T>(fileName);

        public async Task<bool> SaveList<T>(string fileName, List<T> list)
        {
            try
            {
                await Folder.SaveList(fileName, list);
                return true;
            }
            catch (Exception ex)
            {
                _logHelper?.LogException($"SaveList {fileName} failed", ex);
                return false;
            }
        }

        public Task<bool> Delete(string fileName)
        {
            string path = Path.Combine(_fileSystem.GetLocalStorageFolderPath(), fileName);
            bool existed = File.Exists(path);
            File.Delete(path);
            return Task.FromResult(existed);
        }

        /// <summary>
        /// Zips the files of the local storage folder and its subfolders, but for those with the
        /// excluded extensions and zip files, into the given file or, for null, a time-stamped
        /// zip in the local storage folder. Gives the path of the zip.
        /// </summary>
        public Task<string> SaveZip(string zipFilePath, string[] excludedExtensions)
        {
            string folder = _fileSystem.GetLocalStorageFolderPath();
            zipFilePath = zipFilePath ?? Path.Combine(folder, $"Logs_{DateTime.Now:yyyyMMdd_HHmmss}.zip");
            var excluded = (excludedExtensions ?? new string[0]).Select(e => "." + e.TrimStart('.')).Append(".zip");
            using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    if (!excluded.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase) && file != zipFilePath)
                    {
                        zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file));
                    }
                }
            }
            _logHelper?.LogInfo(LogLevel.Info, () => "Saved " + zipFilePath);
            return Task.FromResult(zipFilePath);
        }
    }

    /// <summary>
    /// The app storage of the program, registered once it is set up.
    /// </summary>
    public static class AppStorageSingleton
    {
        public static IAppStorage Instance { get; private set; }

        public static void Register(IAppStorage appStorage)
        {
            Instance = appStorage;
        }
    }
}
