using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Storage
{
    /// <summary>
    /// A named, versioned app setting.
    /// </summary>
    public class Setting
    {
        public string SettingName { get; set; }

        public string SettingValue { get; set; }

        public string SettingVersion { get; set; }
    }

    public interface IAppSettings
    {
        Task<Setting> GetAppSetting(string settingsFile, string settingName);

        Task<List<Setting>> GetAppSettingsList(string settingsFile);

        Task<bool> SaveAppSetting(string settingsFile, string version, string settingName, string settingValue);

        Task<bool> SaveAppSettingsList(string settingsFile, string version, List<Setting> settings);

        Task<bool> DeleteAppSetting(string settingsFile, string settingName);

        Task<bool> DeleteSettingsFile(string settingsFile);

        Task<bool> HasVisitedPage(string pageName);

        Task<bool> SetPageVisited(string pageName, string level = "AppLevel", string value = "Visit");
    }

    /// <summary>
    /// App settings kept in the named XML file of the app storage, one entry per name.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        /// <summary>The settings file of the visited pages.</summary>
        public const string VisitedPagesFile = "VisitedPages.xml";

        private readonly IAppStorage _appStorage;

        public AppSettings(IAppStorage appStorage)
        {
            _appStorage = appStorage;
        }

        /// <summary>
        /// The setting of that name, or null when the file has none.
        /// </summary>
        public async Task<Setting> GetAppSetting(string settingsFile, string settingName) =>
            (await GetAppSettingsList(settingsFile)).FirstOrDefault(s => s.SettingName == settingName);

        public Task<List<Setting>> GetAppSettingsList(string settingsFile) => _appStorage.Restore<Setting>(settingsFile);

        public Task<bool> SaveAppSetting(string settingsFile, string version, string settingName, string settingValue) =>
            SaveAppSettingsList(settingsFile, version, new List<Setting> { new Setting { SettingName = settingName, SettingValue = settingValue } });

        /// <summary>
        /// Adds the settings to the file, replacing those of the same names; a setting without a
        /// version gets the given one.
        /// </summary>
        public async Task<bool> SaveAppSettingsList(string settingsFile, string version, List<Setting> settings)
        {
            var names = settings.Select(s => s.SettingName).ToList();
            var all = (await GetAppSettingsList(settingsFile)).Where(s => !names.Contains(s.SettingName)).ToList();
            foreach (var setting in settings)
            {
                setting.SettingVersion = setting.SettingVersion ?? version;
                all.Add(setting);
            }
            return await _appStorage.SaveList(settingsFile, all);
        }

        public async Task<bool> DeleteAppSetting(string settingsFile, string settingName)
        {
            var all = await GetAppSettingsList(settingsFile);
            return all.RemoveAll(s => s.SettingName == settingName) > 0 && await _appStorage.SaveList(settingsFile, all);
        }

        public Task<bool> DeleteSettingsFile(string settingsFile) => _appStorage.Delete(settingsFile);

        public async Task<bool> HasVisitedPage(string pageName) => await GetAppSetting(VisitedPagesFile, pageName) != null;

        public Task<bool> SetPageVisited(string pageName, string level = "AppLevel", string value = "Visit") =>
            SaveAppSetting(VisitedPagesFile, level, pageName, value);
    }
}
