using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage
{
    public interface IHPFileSystem
    {
        string GetLocalStorageFolderPath();

        Task<IHPFolder> GetLocalStorageFolderAsync();

        Task<IHPFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default);

        Task<IHPFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default);

        IHPFilePicker CreateFilePicker(string title);
    }

    /// <summary>
    /// Files and folders on disk; the local storage folder is the app's folder under the user's
    /// application data folder, as the developer settings give it.
    /// </summary>
    public class HPFileSystem : IHPFileSystem
    {
        private readonly IDeveloperSettings _devSettings;
        private readonly ILogHelper _logger;

        public HPFileSystem(IDeveloperSettings devSettings, ILogHelper logger)
        {
            _devSettings = devSettings;
            _logger = logger;
        }

        public string GetLocalStorageFolderPath()
        {
            string path = (_devSettings ?? DeveloperSettings.Default)?.GetLocalStorageFolder()
                ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Directory.CreateDirectory(path);
            return path;
        }

        public Task<IHPFolder> GetLocalStorageFolderAsync() =>
            Task.FromResult<IHPFolder>(new HPFolder(GetLocalStorageFolderPath(), _logger));

        /// <summary>
        /// The file at the path; a missing file gives a FileNotFoundException.
        /// </summary>
        public async Task<IHPFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("No such file", path);
            }
            return await HPFile.FromPathAsync(path, _logger);
        }

        /// <summary>
        /// The folder at the path; a missing folder gives a DirectoryNotFoundException.
        /// </summary>
        public Task<IHPFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }
            return Task.FromResult<IHPFolder>(new HPFolder(path, _logger));
        }

        public IHPFilePicker CreateFilePicker(string title) => new HPFilePicker(title, _logger);
    }

    /// <summary>
    /// The file system of the program, registered once it is set up.
    /// </summary>
    public static class HPFileSystemSingleton
    {
        public static IHPFileSystem Instance { get; private set; }

        public static void Register(IHPFileSystem fileSystem)
        {
            Instance = fileSystem;
        }
    }
}
