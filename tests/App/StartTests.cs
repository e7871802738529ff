using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Linq;
using AppKit;
using IXVEVO.Jarvis.DevSettings;
using Stubs.Printer;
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
        /// Runs Main on its own thread, as the program's main thread, and calls
        /// <paramref name="whileRunning"/> once Main is started. Then its run loop is stopped; answers
        /// false when Main did not come back in time.
        /// </summary>
        private static bool RunMain(bool stopRunLoop, out Exception error, Action whileRunning = null)
        {
            Exception thrown = null;
            var main = new Thread(() =>
            {
                try { EntryPoint.Invoke(null, new object[] { new string[0] }); }
                catch (TargetInvocationException e) { thrown = e.InnerException; }
            });
            main.Start();
            whileRunning?.Invoke();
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

        private static T WaitFor<T>(Func<T> value) where T : class
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            T found = null;
            while (DateTime.UtcNow < deadline && (found = value()) == null)
                Thread.Sleep(200);
            return found;
        }

        private static NSCollectionView FindCollectionView(NSView view) =>
            view as NSCollectionView ?? view.Subviews.Select(FindCollectionView).FirstOrDefault(c => c != null);

        [Fact]
        public void StartWithTheShippedSettings_AddPrinterListsThePrinterDiscoveryFinds()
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
                using var printer = PrinterStandIn.Start(discovery: true);
                int windowsBefore = NSApplication.SharedApplication.Windows.Length;
                nint listed = 0;

                Assert.True(RunMain(true, out error, () =>
                {
                    // the user's Add button in the main window's toolbar opens the device picker
                    var main = WaitFor(() => NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                        .Select(w => w.ContentViewController).OfType<Gotham_Mac.ViewController>()
                        .FirstOrDefault(vc => vc.SubviewController != null));
                    NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                    WaitFor(() =>
                    {
                        NSApplication.SharedApplication.InvokeOnMainThread(() =>
                        {
                            listed = 0;
                            var devices = main.SubviewController is DevicePicker.PickerViewController picker ? FindCollectionView(picker.View) : null;
                            for (nint section = 0; devices != null && section < devices.GetNumberOfSections(); section++)
                                listed += devices.GetNumberOfItems(section);
                        });
                        return listed > 0 ? main : null;
                    });
                }));
                Assert.Null(error);
                Assert.Equal(1, listed);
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
