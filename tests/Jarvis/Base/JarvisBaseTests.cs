/*
 * Tests the base services against real files: developer settings read and written in an app
 * folder, the log they control, app settings, stored credentials, cookies, an HTTP archive, and a
 * Wi-Fi adapter built on nmcli. Each JarvisBaseTests test initializes developer settings under a
 * unique app name so it has its own storage folder, which Dispose deletes, and fresh instances are
 * made afterwards to prove that what one wrote another reads back. The Wi-Fi tests sit in a
 * collection that runs alone, since they swap the process-wide PATH to choose which nmcli, if any,
 * can be found.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json.Linq;
using Tests.Jarvis.Web;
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
        /// <summary>
        /// A guid in the name keeps the folders of different tests and of repeated runs apart.
        /// </summary>
        private readonly string _appName = "JarvisBaseTests-" + Guid.NewGuid().ToString("N");
        private readonly DeveloperSettings _settings;

        public JarvisBaseTests()
        {
            _settings = new DeveloperSettings();
            // Blocking Wait, as a constructor cannot await; the folder paths are used only after
            // this.
            _settings.Initialize(_appName).Wait();
        }

        public void Dispose()
        {
            if (Directory.Exists(_settings.GetLocalStorageFolder()))
            {
                Directory.Delete(_settings.GetLocalStorageFolder(), true);
            }
        }

        private async Task<ILogHelper> StartLogger()
        {
            // Test.log is written under the developer settings folder, where the tests look for
            // it.
            var logger = new LogHelper(_settings) { LogFileName = "Test.log" };
            await logger.InitializeLog();
            return logger;
        }

        [Fact]
        public async Task LineIsLoggedAtALevelThatIsOnAndNotAtOneThatIsOff()
        {
            // With the maximum at Info, Info and Error lines are written and Verbose is not.
            await _settings.UpdateMaxLogLevelValue((int)LogLevel.Info);
            var logger = await StartLogger();

            logger.LogInfo(LogLevel.Info, "line at info");
            logger.LogInfo(LogLevel.Verbose, () => "line at verbose");
            logger.LogError("line at error");

            string log = File.ReadAllText(Path.Combine(_settings.GetDeveloperSettingsFolder(), "Test.log"));
            Assert.Contains("line at info", log);
            Assert.Contains("line at error", log);
            Assert.DoesNotContain("line at verbose", log);
            // The calling test's method name also appears in the log.
            Assert.Contains(nameof(LineIsLoggedAtALevelThatIsOnAndNotAtOneThatIsOff), log);
        }

        [Fact]
        public async Task NothingIsLoggedWhileLoggingIsOff()
        {
            await _settings.UpdateLoggingEnabledValue(false);
            var logger = await StartLogger();

            logger.LogError("an error");

            // With logging off the file is not even created, not just left empty.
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
            // A key never set reads back as null.
            Assert.Null(reread.GetCustomString(DeveloperSettings.SignInServiceBaseUrlKey));
        }

        [Fact]
        public async Task MalformedLoggingDataGivesFileLoadException()
        {
            Directory.CreateDirectory(_settings.GetDeveloperSettingsFolder());
            // A settings file cut off inside Logging, which is not well-formed XML.
            File.WriteAllText(Path.Combine(_settings.GetDeveloperSettingsFolder(), DeveloperSettings.SettingsFileName), "<DevSettings><Logging>");

            // Initializing on that file throws FileLoadException whose message names the settings
            // file.
            var ex = await Assert.ThrowsAsync<FileLoadException>(() => new DeveloperSettings().Initialize(_appName));
            Assert.Contains(DeveloperSettings.SettingsFileName, ex.Message);
        }

        [Fact]
        public async Task AppSettingIsSavedAndReadBackByANewInstance()
        {
            var logger = await StartLogger();
            var fileSystem = new HPFileSystem(_settings, logger);

            var appSettings = new AppSettings(new AppStorage(fileSystem, logger));
            // A setting never saved reads back as null.
            Assert.Null(await appSettings.GetAppSetting("HPSmartSettings.xml", "AppUsageDataOptin"));
            Assert.True(await appSettings.SaveAppSetting("HPSmartSettings.xml", "1.0", "AppUsageDataOptin", "False"));
            // Saving the same key with version 1.1 replaces the 1.0 entry, so one entry with value
            // True and version 1.1 remains.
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
            // The process-wide default points at this test's settings; the collection keeps tests
            // that change it from running at once.
            DeveloperSettings.Default = _settings;
            var manager = new CredentialManager(null);
            manager.StoreCredential(new UserCredential(CredentialType.DeviceAccess, "username", "admin"));
            manager.StoreCredential(new UserCredential(CredentialType.DeviceAccess, "password", "secret"));
            // A second store of the same type and name replaces the value, so password reads back
            // as secret2.
            manager.StoreCredential(new UserCredential(CredentialType.DeviceAccess, "password", "secret2"));

            var reread = new CredentialManager(null);
            Assert.Equal("admin", reread.GetCredential(CredentialType.DeviceAccess, "username").Value);
            Assert.Equal("secret2", reread.GetCredential(CredentialType.DeviceAccess, "password").Value);
            // Removing through the second manager is seen by the first, while the other credential
            // stays.
            reread.RemoveCredential(CredentialType.DeviceAccess, "username");
            Assert.Null(manager.GetCredential(CredentialType.DeviceAccess, "username"));
            Assert.NotNull(manager.GetCredential(CredentialType.DeviceAccess, "password"));
            if (!OperatingSystem.IsWindows())
            {
                string path = Path.Combine(_settings.GetLocalStorageFolder(), CredentialManager.CredentialsFileName);
                // On Unix the credential file's mode is owner read and write only, 0600.
                Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(path));
            }
        }
            [Fact]
        public async Task SettingsAreReadAndWrittenInTheFolderTheProgramsWrapperNames()
        {
            // A folder other than the settings folder, where the wrapper is told to read and
            // write.
            string forced = Path.Combine(_settings.GetLocalStorageFolder(), "Forced");
            Directory.CreateDirectory(forced);
            using (var stream = File.Create(Path.Combine(forced, DeveloperSettings.SettingsFileName)))
            {
                // The forced file sets MaxLogLevel 10.
                new XmlSerializer(typeof(DevSettings)).Serialize(stream, new DevSettings { Logging = new DevSettingsLogging { Enabled = true, MaxLogLevel = 10 } });
            }
            // The wrapper type is looked up by name in the assembly that holds NSWhiteAlert and
            // built with the inner settings, the forced folder and null.
            var wrapperType = typeof(Gotham_Mac.CustomControls.NSWhiteAlert).Assembly.GetType("Gotham_Mac.DeveloperSettingsLogFolderWrapper");
            var wrapper = (IDeveloperSettings)Activator.CreateInstance(wrapperType, _settings, forced, null);
            var previous = DeveloperSettings.Default;
            // The wrapper becomes the default while it is used, and the old default comes back in
            // finally.
            DeveloperSettings.Default = wrapper;
            try
            {
                await wrapper.Initialize(_appName);
                // The 10 comes from the forced file, not the app folder.
                Assert.Equal(10, wrapper.MaxLogLevel);
                await wrapper.UpdateMaxLogLevelValue(4);

                // The log helper the container makes from the inner settings logs there too.
                var logger = new LogHelper(_settings) { LogFileName = "Test.log" };
                await logger.InitializeLog();
                logger.LogError("in the forced folder");
                // A logger given the inner settings, not the wrapper, still writes its file in the
                // forced folder while the wrapper is the default.
                Assert.Contains("in the forced folder", File.ReadAllText(Path.Combine(forced, "Test.log")));
            }
            finally
            {
                DeveloperSettings.Default = previous;
            }
            var reread = new DeveloperSettings();
            await reread.Initialize(_appName);
            // A plain instance reads its own folder and shows 2, not the 4 that the wrapper wrote
            // into the forced file, as the next line checks.
            Assert.Equal(2, reread.MaxLogLevel);
            Assert.Contains("<MaxLogLevel>4</MaxLogLevel>", File.ReadAllText(Path.Combine(forced, DeveloperSettings.SettingsFileName)));
        }

        [Fact]
        public void CookiesAreKeptAndGivenBackPerAddress()
        {
            // A unique host keeps cookies stored by other runs out of the results.
            string host = $"cookies-{Guid.NewGuid():N}.example.test";
            var manager = new HPSystemUtilities().GetCookieMgr(null);
            Assert.True(manager.UpdateCookie($"https://{host}", new HpCookie { Name = "OptanonConsent", Value = "groups=1", Expiry = DateTime.Now.AddDays(1) }));
            // A second cookie with the same name replaces the first, so only groups=2 remains.
            Assert.True(manager.UpdateCookie($"https://{host}", new HpCookie { Name = "OptanonConsent", Value = "groups=2", Expiry = DateTime.Now.AddDays(1) }));
            // An already expired cookie is accepted but is not given back.
            Assert.True(manager.UpdateCookie($"https://{host}", new HpCookie { Name = "OptanonAlertBoxClosed", Expiry = DateTime.Now.AddDays(-1) }));
            // A string that is not an address is refused with false.
            Assert.False(manager.UpdateCookie("not an address", new HpCookie { Name = "OptanonConsent" }));

            // A manager from a new HPSystemUtilities still finds the cookie, so cookies outlive
            // the manager that stored them; a path below the host matches the host's cookie.
            var cookie = Assert.Single(new HPSystemUtilities().GetCookieMgr(null).GetCookies($"https://{host}/page"));
            // The stored cookie takes the host as domain and / as path.
            Assert.Equal(("OptanonConsent", "groups=2", host, "/"), (cookie.Name, cookie.Value, cookie.Domain, cookie.Path));
            Assert.True(cookie.Expiry > DateTime.Now);
            // A different host gets none of these cookies.
            Assert.Empty(manager.GetCookies($"https://other-{host}"));
        }

        [Fact]
        public async Task HttpExchangesAreRecordedInTheArchiveWhileItIsOpen()
        {
            var fileSystem = new HPFileSystem(_settings, null);
            using (var responder = new CloudResponder())
            using (var client = new HttpClient())
            {
                responder.Answer("/status", body => (200, "{}"));
                // Only requests made between Init and Close are recorded; the printer=2 request
                // after Close must not appear.
                await HarLogger.Singleton.Init(fileSystem, _settings);
                try
                {
                    Assert.True(HarLogger.Singleton.IsInit);
                    (await client.GetAsync(responder.BaseUrl + "/status?printer=1")).Dispose();
                }
                finally
                {
                    HarLogger.Singleton.Close();
                }
                (await client.GetAsync(responder.BaseUrl + "/status?printer=2")).Dispose();
            }
            // The archive may hold other entries, so only those for /status are kept; exactly one
            // must be left, the printer=1 request.
            var entries = JObject.Parse(File.ReadAllText(Path.Combine(fileSystem.GetLocalStorageFolderPath(), HarLogger.FileName)))["log"]["entries"]
                .Where(e => ((string)e["request"]["url"]).Contains("/status?printer="))
                .ToList();
            var entry = Assert.Single(entries);
            Assert.Equal("GET", (string)entry["request"]["method"]);
            // The query string is split into name and value pairs; the first value is 1.
            Assert.Equal("1", (string)entry["request"]["queryString"][0]["value"]);
            Assert.Equal(200, (int)entry["response"]["status"]);
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running beside any other, as PATH is
    /// shared by the whole process.
    /// </summary>
    [CollectionDefinition("PATH", DisableParallelization = true)]
    public class PathCollection
    {
    }

    /// <summary>
    /// Runs alone: it points PATH at an empty folder, so that no nmcli is found.
    /// </summary>
    [Collection("PATH")]
    public class WifiAdapterTests
    {
        [Fact]
        public async Task WithoutNmcliTheComputerHasNoWifiNetworksAndJoinsNone()
        {
            var adapter = new WifiAdapter();
            string path = Environment.GetEnvironmentVariable("PATH");
            string empty = Directory.CreateTempSubdirectory().FullName;
            // PATH names only an empty temporary folder, so no nmcli can be started.
            Environment.SetEnvironmentVariable("PATH", empty);
            try
            {
                Assert.Empty(await adapter.GetAvailableNetworksAsync(null, true));
                // Without nmcli, joining a network reports ErrorNetworkNotFound rather than
                // throwing.
                Assert.Equal(WifiConnectResult.ErrorNetworkNotFound, await adapter.ConnectAsync("HomeNetwork", "password"));
                Assert.Null(adapter.GetWifiConnectedSSID(null));
                // Any profiles returned carry no SSID.
                Assert.All(await adapter.GetConnectedProfiles(), p => Assert.Null(p.Ssid));
            }
            finally
            {
                // PATH is restored and the empty folder removed even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(empty);
            }
        }

        [Fact]
        public async Task NetworksAndConnectionsAreReadFromNmcli()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            string folder = Directory.CreateTempSubdirectory().FullName;
            string nmcli = Path.Combine(folder, "nmcli");
            File.WriteAllText(nmcli, "#!/bin/sh\ncase \"$*\" in\n"
                + "  *\"device wifi list\"*) printf 'yes:Home\\\\:Net:WPA2:5180 MHz:AA\\\\:BB\\\\:CC\\\\:00\\\\:11\\\\:22\\nno:Office:WPA2 802.1X:2412 MHz\\nno:Cafe::2437 MHz\\nno:::2412 MHz\\n' ;;\n"
                + "  *\"connection show --active\"*) printf 'Home\\\\:Net:802-11-wireless\\nWired:802-3-ethernet\\nlo:loopback\\n' ;;\n"
                + "  *\"device wifi connect Office\"*) echo 'Error: Connection activation failed: Secrets were required, but not provided.' >&2; exit 4 ;;\n"
                + "  *) exit 10 ;;\nesac\n");
            // The script must be executable to be started from PATH.
            File.SetUnixFileMode(nmcli, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("PATH", folder);
            try
            {
                var adapter = new WifiAdapter();
                var networks = await adapter.GetAvailableNetworksAsync(null, false);
                // Escaped colons are unescaped, so Home:Net is one SSID; the last line, with an
                // empty SSID, is dropped.
                Assert.Equal(new[] { "Home:Net", "Office", "Cafe" }, networks.Select(n => n.SSID));
                // Security WPA2 maps to AesCrypt, WPA2 802.1X to Wpa2, and an empty field to Open.
                Assert.Equal(new[] { WifiEncryptionType.AesCrypt, WifiEncryptionType.Wpa2, WifiEncryptionType.Open }, networks.Select(n => n.EncryptionType));
                // Only the first network is both the one in use (yes) and on a 5 GHz channel (5180
                // MHz).
                Assert.Equal(new[] { true, false, false }, networks.Select(n => n.IsCurrentWifiNetwork && n.Is5GhzSupported));
                // The BSSID comes out with its escaped colons restored.
                Assert.Equal("AA:BB:CC:00:11:22", networks[0].BSSID);

                var profiles = await adapter.GetConnectedProfiles();
                // Of the three active connections, the wireless one gives Home:Net with IsWifi
                // true, the wired one a profile with no SSID, and the loopback no profile.
                Assert.Equal(new[] { ("Home:Net", true), (null, false) }, profiles.Select(p => (p.Ssid, p.IsWifi)));
                WifiEncryptionType encryption = WifiEncryptionType.None;
                // The callback gets the current network's encryption, the AesCrypt from the list.
                Assert.Equal("Home:Net", adapter.GetWifiConnectedSSID(t => encryption = t));
                Assert.Equal(WifiEncryptionType.AesCrypt, encryption);
                Assert.Equal(WifiConnectResult.IncorrectPassword, await adapter.ConnectAsync("Office", "wrong"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }
    }
}
