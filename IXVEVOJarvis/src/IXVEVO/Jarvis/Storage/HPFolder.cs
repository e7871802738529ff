using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage
{
    /// <summary>
    /// A folder on disk. Objects are kept in its files as XML written by the
    /// DataContractSerializer, with the additional types the app storage maps for each type.
    /// </summary>
    public class HPFolder : IHPFolder
    {
        private readonly ILogHelper _logger;

        public HPFolder(string path, ILogHelper logger = null)
        {
            Path = path;
            _logger = logger;
        }

        public string Path { get; }

        public string FullPath => System.IO.Path.GetFullPath(Path);

        public string Token => FullPath;

        /// <summary>
        /// Types that may stand in the stored data of a type, e.g. a derived contract type.
        /// </summary>
        internal Dictionary<Type, Type[]> AdditionalTypesMap { get; set; } = new Dictionary<Type, Type[]>();

        public Task<IHPFolder> CreateFolderAsync(string name, JStorageCreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, name ?? string.Empty);
            if (option == JStorageCreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IHPFolder>(new HPFolder(path, _logger) { AdditionalTypesMap = AdditionalTypesMap });
        }

        public Task<IHPFile> CreateFileAsync(string name, JStorageCreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string path = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(Path);
            if (option == JStorageCreationCollisionOption.ReplaceExisting || !File.Exists(path))
            {
                File.Create(path).Dispose();
            }
            return Task.FromResult<IHPFile>(new HPFile(path, _logger));
        }

        /// <summary>
        /// The file of that name, or null when there is none.
        /// </summary>
        public async Task<IHPFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            string path = System.IO.Path.Combine(Path, name);
            return File.Exists(path) ? await HPFile.FromPathAsync(path, _logger) : null;
        }

        public Task<JStorageExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(path) ? JStorageExistenceCheckResult.FileExists
                : Directory.Exists(path) ? JStorageExistenceCheckResult.FolderExists
                : JStorageExistenceCheckResult.NotExist);
        }

        public Task DeleteAsync()
        {
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The list stored in the file, or an empty list when there is no file.
        /// </summary>
        public Task<List<T>> Restore<T>(string fileName)
        {
            string path = System.IO.Path.Combine(Path, fileName);
            if (!File.Exists(path))
            {
                return Task.FromResult(new List<T>());
            }
            using (var reader = XmlReader.Create(path))
            {
                return Task.FromResult((List<T>)Serializer<List<T>>(typeof(T)).ReadObject(reader));
            }
        }

        public Task SaveObject<T>(string fileName, T obj) => SaveList(fileName, new List<T> { obj });

        internal Task SaveList<T>(string fileName, List<T> list)
        {
            Directory.CreateDirectory(Path);
            // written beside the file and moved over it, so a reader on another thread never finds it half written
            string file = System.IO.Path.Combine(Path, fileName), written = file + "." + Guid.NewGuid().ToString("N");
            using (var writer = XmlWriter.Create(written, new XmlWriterSettings { Indent = true }))
            {
                Serializer<List<T>>(typeof(T)).WriteObject(writer, list);
            }
            File.Move(written, file, true);
            return Task.CompletedTask;
        }

        private DataContractSerializer Serializer<TList>(Type itemType)
        {
            Type[] known;
            AdditionalTypesMap.TryGetValue(itemType, out known);
            return new DataContractSerializer(typeof(TList), known ?? new Type[0]);
        }
    }
}
