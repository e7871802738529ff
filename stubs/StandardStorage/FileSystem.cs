// Stand-in for StandardStorage, the .NET Standard file-system package (no registry serves it
// here): the members CDMLib calls, working on real files and folders through System.IO.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace StandardStorage
{
    /// <summary>
    /// Maps the storage interfaces onto System.IO. FileSystem.Current gives a folder for an
    /// existing directory, and the folder resolves names under its path to files that it can check,
    /// look up or create, each opened as a FileStream. Every method runs synchronously, returns a
    /// completed task and checks cancellation only on entry.
    /// </summary>
    public enum FileAccess { Read, ReadAndWrite }

    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IFileSystem
    {
        Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken));
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();
    }

    internal class DesktopFileSystem : IFileSystem
    {
        /// <summary>Null when there is no folder at the path.</summary>
        public Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new FileSystemFolder(path) : null);
        }
    }

    internal class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            Stream stream = new FileStream(Path, FileMode.Open,
                fileAccess == FileAccess.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite, FileShare.ReadWrite);
            return Task.FromResult(stream);
        }
    }

    internal class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Throws FileNotFoundException when the folder has no such file.</summary>
        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File does not exist: " + path, path);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.OpenIfExists)
                    return Task.FromResult<IFile>(new FileSystemFile(path));
                if (option == CreationCollisionOption.FailIfExists)
                    throw new IOException("File already exists: " + path);
                if (option == CreationCollisionOption.GenerateUniqueName)
                {
                    var stem = System.IO.Path.GetFileNameWithoutExtension(desiredName);
                    var extension = System.IO.Path.GetExtension(desiredName);
                    for (var n = 2; File.Exists(path); n++)
                        path = System.IO.Path.Combine(Path, $"{stem} ({n}){extension}");
                }
            }
            using (new FileStream(path, FileMode.Create))
            {
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }
    }
}
