using System;
using System.IO;
using System.Reflection;
using System.Threading;
using AppKit;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Discovery.Wsd;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Runs the program's entry point (Gotham_Mac.MainClass.Main) in-process. Main reads the
    /// developer settings file of the running program, so each test puts its own file there and
    /// puts back whatever was there before.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class StartTests : IDisposable
    {
        private static readonly MethodInfo EntryPoint = typeof(Gotham_Mac.CustomControls.NSWhiteAlert).Assembly.EntryPoint;

        private readonly string _settingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "IXVEVO", "Logs", DeveloperSettings.SettingsFileName);
        private readonly string _saved;

        public StartTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
            _saved = File.Exists(_settingsFile) ? File.ReadAllText(_settingsFile) : null;
            // each test is a new start of the program, which has no settings yet
            DeveloperSettings.Default = null;
        }

        public void Dispose()
        {
            if (_saved != null)
                File.WriteAllText(_settingsFile, _saved);
            else
                File.Delete(_settingsFile);
        }

        /// <summary>
        /// Runs Main on its own thread, as the program's main thread. Once Main is in its run loop
        /// it is stopped; answers false when Main did not come back in time.
        /// </summary>
        private static bool RunMain(bool stopRunLoop, out Exception error)
        {
            Exception thrown = null;
            var main = new Thread(() =>
            {
                try { EntryPoint.Invoke(null, new object[] { new string[0] }); }
                catch (TargetInvocationException e) { thrown = e.InnerException; }
            });
            main.Start();
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!main.Join(200) && DateTime.UtcNow < deadline)
            {
                if (stopRunLoop)
                    NSApplication.SharedApplication.Stop(null);
            }
            bool returned = !main.IsAlive;
            if (!returned)
            {
                while (!main.Join(200))
                    NSApplication.SharedApplication.Stop(null);
            }
            error = thrown;
            return returned;
        }

        [Fact]
        public void StartReadsTheShippedSettingsThatPointDiscoveryAtThisMachine()
        {
            // The first start names the folder that the program reads its settings from once its
            // main view starts (ViewController's forced folder); the shipped settings, put there
            // and where Main reads them before that, are read by the next start.
            Assert.True(RunMain(true, out var error));
            Assert.Null(error);
            string programFile = Path.Combine(DeveloperSettings.Default.GetDeveloperSettingsFolder(), DeveloperSettings.SettingsFileName);
            string programSaved = File.Exists(programFile) ? File.ReadAllText(programFile) : null;
            try
            {
                string shipped = Path.Combine(AppContext.BaseDirectory, DeveloperSettings.SettingsFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(programFile));
                File.Copy(shipped, programFile, true);
                File.Copy(shipped, _settingsFile, true);
                DeveloperSettings.Default = null;
                Assert.True(RunMain(true, out error));
                Assert.Null(error);

                var settings = (IDeveloperSettings)EntryPoint.DeclaringType
                    .GetField("_devSettings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal("127.0.0.1:5353", settings.GetCustomString(BonjourPrintersManager.MulticastEndPointKey));
                Assert.Equal("127.0.0.1:3702", settings.GetCustomString(WsdDiscoveryServer.MulticastEndPointKey));
                Assert.StartsWith("http://127.0.0.1:", settings.GetCustomString(DeveloperSettings.SignInServiceBaseUrlKey));
                Assert.StartsWith("http://127.0.0.1:", settings.GetCustomString(DeveloperSettings.CloudServiceBaseUrlKey));
            }
            finally
            {
                if (programSaved != null)
                    File.WriteAllText(programFile, programSaved);
                else
                    File.Delete(programFile);
            }
        }

        [Fact]
        public void MalformedSettingsFileIsReportedAndTheProgramEndsWithoutStarting()
        {
            File.WriteAllText(_settingsFile, "<DevSettings><Logging>");

            // Main shows the alert and returns: it neither throws nor enters the run loop.
            Assert.True(RunMain(false, out var error));
            Assert.Null(error);
        }
    }
}
