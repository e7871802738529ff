using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage
{
    public enum FilePickerLocation
    {
        Documents,
        Pictures,
        Music
    }

    public interface IHPFilePicker
    {
        Task<IHPFile> PickSave(string baseName, List<string> extensions, FilePickerLocation location = FilePickerLocation.Documents);

        Task<IHPFolder> PickFolder(FilePickerLocation location);
    }

    /// <summary>
    /// Picks where files are saved without asking: the user's folder for the location, and in it
    /// the given name with the first extension, numbered so no file is overwritten.
    /// </summary>
    public class HPFilePicker : IHPFilePicker
    {
        private readonly string _title;
        private readonly ILogHelper _logger;

        public HPFilePicker(string title, ILogHelper logger)
        {
            _title = title;
            _logger = logger;
        }

        public Task<IHPFile> PickSave(string baseName, List<string> extensions, FilePickerLocation location = FilePickerLocation.Documents)
        {
            string folder = FolderOf(location);
            string extension = extensions?.FirstOrDefault(e => !string.IsNullOrEmpty(e));
            string Name(int n) => (n == 0 ? baseName : $"{baseName} ({n})") + (extension == null ? string.Empty : "." + extension.TrimStart('.'));
            int i = 0;
            while (File.Exists(Path.Combine(folder, Name(i))))
            {
                i++;
            }
            string path = Path.Combine(folder, Name(i));
            _logger?.LogInfo(LogLevel.Debug, () => $"{_title}: save to {path}");
            return Task.FromResult<IHPFile>(new HPFile(path, _logger));
        }

        public Task<IHPFolder> PickFolder(FilePickerLocation location) =>
            Task.FromResult<IHPFolder>(new HPFolder(FolderOf(location), _logger));

        private static string FolderOf(FilePickerLocation location)
        {
            var special = location == FilePickerLocation.Pictures ? Environment.SpecialFolder.MyPictures
                : location == FilePickerLocation.Music ? Environment.SpecialFolder.MyMusic
                : Environment.SpecialFolder.MyDocuments;
            string folder = Environment.GetFolderPath(special);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), location.ToString());
            }
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
