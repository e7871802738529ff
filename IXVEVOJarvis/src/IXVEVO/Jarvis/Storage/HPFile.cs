using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage
{
    public class HPFile : IHPFile
    {
        #region Private Member Variables

        private readonly ILogHelper _logger;
        private Stream _stream;

        #endregion

        #region Constructor

        public HPFile(string path, ILogHelper logger = null)
        {
            Path = path;
            _logger = logger;
        }

        #endregion

        #region Properties

        public string Path { get; }

        public string FullPath => Path == null ? null : System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public string MediaType { get; set; }

        public ulong? Size { get; set; }

        public string Token { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The file at the path, with its size when it exists.
        /// </summary>
        public static Task<HPFile> FromPathAsync(string path, ILogHelper logger = null)
        {
            var file = new HPFile(path, logger);
            if (File.Exists(path))
            {
                file.Size = (ulong)new FileInfo(path).Length;
            }
            return Task.FromResult(file);
        }

        public Task<Stream> OpenAsync(JStorageFileAccess access = JStorageFileAccess.Read, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _stream?.Dispose();
            _stream = access == JStorageFileAccess.Read
                ? new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(Path, FileMode.OpenOrCreate, access == JStorageFileAccess.Write ? FileAccess.Write : FileAccess.ReadWrite);
            return Task.FromResult(_stream);
        }

        public void WriteBuffer(byte[] buffer, int offset = 0, int count = -1)
        {
            _stream.Write(buffer, offset, count < 0 ? buffer.Length - offset : count);
        }

        public Task<ulong> CurrentStreamPosition() => Task.FromResult((ulong)(_stream?.Position ?? 0));

        public Task CloseAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _stream?.Dispose();
            _stream = null;
            return Task.CompletedTask;
        }

        public async Task DeleteAsync()
        {
            await CloseAsync();
            File.Delete(Path);
        }

        public Task CopyAsync(IHPFile destination)
        {
            _logger?.LogInfo(LogLevel.Debug, () => $"Copy {Path} to {destination.Path}");
            File.Copy(Path, destination.Path, true);
            return Task.CompletedTask;
        }

        public Task WriteAllTextAsync(string text) => File.WriteAllTextAsync(Path, text);

        public DateTime GetLastWriteTime() => File.GetLastWriteTime(Path);

        #endregion
    }
}
