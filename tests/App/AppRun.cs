using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using IXVEVO.Jarvis.DevSettings;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Runs the program's entry point (Gotham_Mac.MainClass.Main) in-process, as the tests of a
    /// job from the program's start do. Main reads the developer settings file of the running
    /// program, so each test puts its own file there and puts back whatever was there before.
    /// Derived classes go in the collection "DeveloperSettings.Default": one program runs at a time.
    /// </summary>
    public abstract class AppRun : IDisposable
    {
        private static readonly MethodInfo EntryPoint = typeof(Gotham_Mac.CustomControls.NSWhiteAlert).Assembly.EntryPoint;

        /// <summary>Where Main reads the developer settings before the main view starts.</summary>
        protected readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "IXVEVO", "Logs", DeveloperSettings.SettingsFileName);
        private readonly string _saved;
        private string _programFile;
        private string _programSaved;

        protected AppRun()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            _saved = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            // each test is a new start of the program, which has no settings yet
            DeveloperSettings.Default = null;
        }

        public virtual void Dispose()
        {
            // the program's settings, with its folders, are not left to the tests that follow
            DeveloperSettings.Default = null;
            Restore(SettingsFile, _saved);
            if (_programFile != null)
                Restore(_programFile, _programSaved);
        }

        private static void Restore(string file, string saved)
        {
            if (saved != null)
                File.WriteAllText(file, saved);
            else
                File.Delete(file);
        }

        /// <summary>
        /// Puts the shipped settings (025_Oobe/LoggingData.xml), changed by <paramref name="edit"/>,
        /// where the next start reads them. A first start names the folder that the program reads
        /// its settings from once its main view starts (ViewController's forced folder); the
        /// file goes there and where Main reads it before that, and the program's saved state goes.
        /// </summary>
        protected void UseShippedSettings(Func<string, string> edit = null)
        {
            if (_programFile == null)
            {
                // its start runs to the main view, so that no start-up work of it is left running into the next start
                int windowsBefore = NSApplication.SharedApplication.Windows.Length;
                Assert.True(RunMain(true, out var error, () => WaitForMainView(windowsBefore)));
                Assert.Null(error);
                _programFile = Path.Combine(DeveloperSettings.Default.GetDeveloperSettingsFolder(), DeveloperSettings.SettingsFileName);
                _programSaved = File.Exists(_programFile) ? File.ReadAllText(_programFile) : null;
                // and the next start is a first one: what earlier runs saved (consents, onboarding done, printers) goes
                foreach (string saved in Directory.GetFiles(DeveloperSettings.Default.GetLocalStorageFolder(), "*.xml"))
                    File.Delete(saved);
            }
            string shipped = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, DeveloperSettings.SettingsFileName));
            if (edit != null)
                shipped = edit(shipped);
            Directory.CreateDirectory(Path.GetDirectoryName(_programFile));
            File.WriteAllText(_programFile, shipped);
            File.WriteAllText(SettingsFile, shipped);
            DeveloperSettings.Default = null;
        }

        /// <summary>
        /// Runs Main on its own thread, as the program's main thread, and calls
        /// <paramref name="whileRunning"/> once Main is started. Then its run loop is stopped; answers
        /// false when Main did not come back in time.
        /// </summary>
        protected static bool RunMain(bool stopRunLoop, out Exception error, Action whileRunning = null)
        {
            Exception thrown = null;
            // a new start is a new program: the one-alert lock that an alert of an earlier run still holds is not its lock
            var alertLock = typeof(Gotham_Common.BaseViewController).GetField("_alertLock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            alertLock.GetType().GetField("_semaphore", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(alertLock, new SemaphoreSlim(1, 1));
            // nor are the main window and its controller that the app delegate kept (statics) of an earlier run's
            foreach (var kept in new[] { "_viewController", "_windowController" })
                typeof(Gotham_Mac.AppDelegate).GetField(kept, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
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

        /// <summary>Waits up to <paramref name="seconds"/> for a value that is not null.</summary>
        protected static T WaitFor<T>(Func<T> value, int seconds = 30) where T : class
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            T found = null;
            while (DateTime.UtcNow < deadline && (found = value()) == null)
                Thread.Sleep(200);
            return found;
        }

        /// <summary>Reads a value on the program's main thread, as its screens do.</summary>
        protected static T OnMain<T>(Func<T> value)
        {
            T result = default;
            NSApplication.SharedApplication.InvokeOnMainThread(() => result = value());
            return result;
        }

        /// <summary>The main window's view controller of the run started after <paramref name="windowsBefore"/> windows, once its page is shown.</summary>
        protected static Gotham_Mac.ViewController WaitForMainView(int windowsBefore) =>
            WaitFor(() => NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                .Select(w => w.ContentViewController).OfType<Gotham_Mac.ViewController>()
                .FirstOrDefault(vc => vc.SubviewController != null));

        /// <summary>The first view of type T in <paramref name="view"/>'s tree.</summary>
        protected static T FindView<T>(NSView view) where T : NSView =>
            view as T ?? view?.Subviews.Select(FindView<T>).FirstOrDefault(v => v != null);
    }
}
