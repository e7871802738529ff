using System;
using System.IO;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Storage;

namespace Tests.ExtDev
{
    /// <summary>
    /// Test helper: the program's app settings (AppSettings over AppStorage and HPFileSystem) in a
    /// folder of its own under the application data folder, removed afterwards.
    /// </summary>
    public sealed class SettingsFixture : IDisposable
    {
        readonly DeveloperSettings _devSettings = new DeveloperSettings();

        public SettingsFixture()
        {
            _devSettings.Initialize("ExtDevTests-" + Guid.NewGuid().ToString("N")).Wait();
            AppSettings = new AppSettings(new AppStorage(new HPFileSystem(_devSettings, null), null));
        }

        public AppSettings AppSettings { get; }

        public void Dispose()
        {
            if (Directory.Exists(_devSettings.GetLocalStorageFolder()))
            {
                Directory.Delete(_devSettings.GetLocalStorageFolder(), true);
            }
        }
    }
}
