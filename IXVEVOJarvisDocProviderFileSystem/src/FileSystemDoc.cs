/*
 * Wraps a file as an IDoc. It reads name, media type, size and token from the wrapped file and
 * opens its content as a stream on request.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
	public class FileSystemDoc : IDoc
	{
		public string Id { get; }

		public string MediaType => _fileInfo.MediaType;

		public string FileName => _fileInfo.Name;

		public int? SizeInBytes => (int?)_fileInfo.Size;

		public int? NumberOfPages { get; }

		public string Uri { get; set; }

		public string Token => _fileInfo.Token;

		private readonly IHPFile _fileInfo;

		public FileSystemDoc(IHPFile fileInfo)
		{
			_fileInfo = fileInfo;
			// Each instance gets a fresh GUID, so two docs over the same file still have distinct
			// Ids.
			Id = Guid.NewGuid().ToString();
		}

		public static FileSystemDoc Create(HPFile file = null, ILogHelper logger = null)
		{
			// The fields are copied into a new HPFile, so the doc never holds the caller's object;
			// a null file yields a file with a null Path.
			var fileInfo = new HPFile(file?.Path, logger)
				{
					MediaType = file?.MediaType,
					Size = file?.Size,
					Token = file?.Token
				};

			return new FileSystemDoc(fileInfo);
		}

		public static async Task<FileSystemDoc> CreateFromPath(string filePath)
		{
			var fileInfo = await HPFile.FromPathAsync(filePath);
			// The media type is the raw extension with its dot, such as ".pdf" for "a/b.pdf".
			fileInfo.MediaType = Path.GetExtension(filePath);
			return Create(fileInfo);
		}

		/// <summary>
		/// The file is shared, but the clone gets a new Id from the constructor.
		/// </summary>
		public IDoc Clone() => new FileSystemDoc(_fileInfo);

		public async Task<Stream> GetStream()
		{
			return await _fileInfo.OpenAsync();
		}
	}
}
