/*
 * Declares the storage contracts. IHPFolder, which HPFolder implements on disk, creates and finds
 * IHPFile objects and stores lists of objects in its files. IHPFile carries a file's path,
 * metadata and stream operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Storage
{
    /// <summary>
    /// A file on disk. OpenAsync opens the file's stream, which WriteBuffer,
    /// CurrentStreamPosition and CloseAsync then use.
    /// </summary>
    public interface IHPFile
    {
        string Path { get; }

        string FullPath { get; }

        string Name { get; }

        string MediaType { get; set; }

        ulong? Size { get; set; }

        string Token { get; set; }

        Task<Stream> OpenAsync(JStorageFileAccess access = JStorageFileAccess.Read, CancellationToken cancellationToken = default);

        void WriteBuffer(byte[] buffer, int offset = 0, int count = -1);

        Task<ulong> CurrentStreamPosition();

        Task CloseAsync(CancellationToken cancellationToken = default);

        Task DeleteAsync();

        Task CopyAsync(IHPFile destination);

        Task WriteAllTextAsync(string text);

        DateTime GetLastWriteTime();
    }

    public interface IHPFolder
    {
        string Path { get; }

        /// <summary>A token by which the folder is reached again: its path.</summary>
        string Token { get; }

        string FullPath { get; }

        /// <summary>
        /// HPFolder's ReplaceExisting deletes an existing folder and all its contents before
        /// creating it again.
        /// </summary>
        Task<IHPFolder> CreateFolderAsync(string name, JStorageCreationCollisionOption option);

        Task<IHPFile> CreateFileAsync(string name, JStorageCreationCollisionOption option, CancellationToken cancellationToken = default);

        /// <summary>
        /// HPFolder answers null for a missing name, whereas IHPFileSystem.GetFileFromPathAsync
        /// throws.
        /// </summary>
        Task<IHPFile> GetFileAsync(string name, CancellationToken cancellationToken = default);

        Task<JStorageExistenceCheckResult> CheckExistsAsync(string name);

        Task DeleteAsync();

        Task<List<T>> Restore<T>(string fileName);

        /// <summary>
        /// HPFolder stores the object as a one-item list, so Restore&lt;T&gt; on that file gives it
        /// back as a list of one.
        /// </summary>
        Task SaveObject<T>(string fileName, T obj);
    }
}
