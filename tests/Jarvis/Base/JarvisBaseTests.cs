using System;
using System.IO;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using Xunit;

namespace Tests.Jarvis.Base
{
    /// <summary>
    /// Each test works in its own app folder under the application data folder, as the program
    /// does once the developer settings are initialized with its name.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class JarvisBaseTests : IDisposable
    {
        private readonly string _appName = "JarvisBaseTests-" + Guid.NewGuid().ToString("N");
        private readonly DeveloperSettings _settings;

        public JarvisBaseTests()
        {
            _settings = new DeveloperSettings();
            _settings.Initialize(_appName).Wait();
        }

        public void Dispose()
        {
            Directory.Delete(_settings.GetLocalStorageFolder(), true);
        }

        private async Task<ILogHelper> StartLogger()
        {
            var logger = new LogHelper(_settings) { LogFileName = "Test.log" };
            await logger.InitializeLog();
            return logger;
        }

        [Fact]
        public async Task LineIsLoggedAtALevelThatIsOnAndNotAtOneThatIsOff()
        {
            await _settings.UpdateMaxLogLevelValue((int)LogLevel.Info);
            var logger = await StartLogger();

            logger.LogInfo(LogLevel.Info, "line at info");
            logger.LogInfo(LogLevel.Verbose, () => "line at verbose");
            logger.LogError("line at error");

            string log = File.ReadAllText(Path.Combine(_settings.GetDeveloperSettingsFolder(), "Test.log"));
            Assert.Contains("line at info", log);
            Assert.Contains("line at error", log);
            Assert.DoesNotContain("line at verbose", log);
            Assert.Contains(nameof(LineIsLoggedAtALevelThatIsOnAndNotAtOneThatIsOff), log);
        }

        [Fact]
        public async Task NothingIsLoggedWhileLoggingIsOff()
        {
            await _settings.UpdateLoggingEnabledValue(false);
            var logger = await StartLogger();

            logger.LogError("an error");

            Assert.False(File.Exists(Path.Combine(_settings.GetDeveloperSettingsFolder(), "Test.log")));
        }

        [Fact]
        public async Task SettingsFileIsReadBackByANewInstance()
        {
            await _settings.UpdateMaxLogLevelValue(7);
            await _settings.UpdateStackSettingValue(stackTypes.StagingCQA);
            await _settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, "http://127.0.0.1:5000");
            await _settings.UpdateCustomFeatureValue("DoNotRegisterDeviceRootCerts", true);

            var reread = new DeveloperSettings();
            await reread.Initialize(_appName);

            Assert.Equal(7, reread.MaxLogLevel);
            Assert.Equal(stackTypes.StagingCQA, reread.StackSetting);
            Assert.Equal("http://127.0.0.1:5000", reread.GetCustomString(DeveloperSettings.CloudServiceBaseUrlKey));
            Assert.True(reread.IsCustomFeatureEnabled("DoNotRegisterDeviceRootCerts"));
            Assert.Null(reread.GetCustomString(DeveloperSettings.SignInServiceBaseUrlKey));
        }

        [Fact]
        public async Task MalformedLoggingDataGivesFileLoadException()
        {
            Directory.CreateDirectory(_settings.GetDeveloperSettingsFolder());
            File.WriteAllText(Path.Combine(_settings.GetDeveloperSettingsFolder(), DeveloperSettings.SettingsFileName), "<DevSettings><Logging>");

            var ex = await Assert.ThrowsAsync<FileLoadException>(() => new DeveloperSettings().Initialize(_appName));
            Assert.Contains(DeveloperSettings.SettingsFileName, ex.Message);
        }

        [Fact]
        public async Task AppSettingIsSavedAndReadBackByANewInstance()
        {
            var logger = await StartLogger();
            var fileSystem = new HPFileSystem(_settings, logger);

            var appSettings = new AppSettings(new AppStorage(fileSystem, logger));
            Assert.Null(await appSettings.GetAppSetting("HPSmartSettings.xml", "AppUsageDataOptin"));
            Assert.True(await appSettings.SaveAppSetting("HPSmartSettings.xml", "1.0", "AppUsageDataOptin", "False"));
            Assert.True(await appSettings.SaveAppSetting("HPSmartSettings.xml", "1.1", "AppUsageDataOptin", "True"));

            var reread = new AppSettings(new AppStorage(fileSystem, logger));
            var setting = await reread.GetAppSetting("HPSmartSettings.xml", "AppUsageDataOptin");
            Assert.Equal("True", setting.SettingValue);
            Assert.Equal("1.1", setting.SettingVersion);
            Assert.Single(await reread.GetAppSettingsList("HPSmartSettings.xml"));
        }

        [Fact]
        public void CredentialIsStoredReadBackAndRemovedInAFileOnlyTheUserCanRead()
        {
            DeveloperSettings.Default = _settings;
            var manager = new CredentialManager(null);
            manager.StoreCredential(new UserCredential(CredentialType.DeviceAccess, "username", "admin"));
            manager.StoreCredential(new UserCredential(CredentialType.DeviceAccess, "password", "secret"));
            manager.StoreCredential(new UserCredential(CredentialType.DeviceAccess, "password", "secret2"));

            var reread = new CredentialManager(null);
            Assert.Equal("admin", reread.GetCredential(CredentialType.DeviceAccess, "username").Value);
            Assert.Equal("secret2", reread.GetCredential(CredentialType.DeviceAccess, "password").Value);
            reread.RemoveCredential(CredentialType.DeviceAccess, "username");
            Assert.Null(manager.GetCredential(CredentialType.DeviceAccess, "username"));
            Assert.NotNull(manager.GetCredential(CredentialType.DeviceAccess, "password"));
            if (!OperatingSystem.IsWindows())
            {
                string path = Path.Combine(_settings.GetLocalStorageFolder(), CredentialManager.CredentialsFileName);
                Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(path));
            }
        }
    }
}
