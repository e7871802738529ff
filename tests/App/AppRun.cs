using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using DevicePicker;
using Foundation;
using Gotham_CustomControls;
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

        /// <summary>Where Main reads the developer settings before the main view starts (the user's application data folder, made if new).</summary>
        protected readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            EntryPoint.Module.Assembly.GetName().Name, "Logs", DeveloperSettings.SettingsFileName);
        private readonly Assembly _testHost = Assembly.GetEntryAssembly();
        private readonly string _saved;
        private string _programFile;
        private string _programSaved;

        protected AppRun()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            _saved = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            // each test is a new start of the program, which has no settings yet
            DeveloperSettings.Default = null;
            // and the program is the process's entry, as when it is started: its name, version and folders are its own
            Assembly.SetEntryAssembly(EntryPoint.Module.Assembly);
        }

        public virtual void Dispose()
        {
            // the program's settings, with its folders, are not left to the tests that follow
            DeveloperSettings.Default = null;
            Assembly.SetEntryAssembly(_testHost);
            // nor is the main thread of the run, which has ended: the code the tests that follow call has no UI thread
            System.Threading.Tasks.Task.Run(() => IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.Init(null)).Wait();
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
        /// Puts the shipped settings (Oobe/LoggingData.xml), changed by <paramref name="edit"/>,
        /// where the next start reads them: in the folder that the program reads its settings from
        /// once its main view starts (ViewController's forced folder, the one under Application
        /// Support whose Logs holds them), and where Main reads them before that; the program's
        /// saved state goes. Where no start has made that folder yet, the program is started as the
        /// README's Start says, and stopped once it has.
        /// </summary>
        protected void UseShippedSettings(Func<string, string> edit = null)
        {
            if (_programFile == null)
            {
                _programFile = ProgramSettingsFile() ?? FirstStart();
                _programSaved = File.ReadAllText(_programFile);
                // and the next start is a first one: what earlier runs saved (consents, onboarding done, printers) goes
                foreach (string saved in Directory.GetFiles(Path.GetDirectoryName(Path.GetDirectoryName(_programFile)), "*.xml"))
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

        /// <summary>The settings file in the program's folder under Application Support, once a start has made it.</summary>
        private static string ProgramSettingsFile()
        {
            string support = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support");
            return Directory.Exists(support)
                ? Directory.GetDirectories(support).Select(d => Path.Combine(d, "Logs", DeveloperSettings.SettingsFileName)).SingleOrDefault(File.Exists)
                : null;
        }

        /// <summary>
        /// The program's first start, in a process of its own: it makes its folder with default
        /// settings, which name no cloud, so its welcome page stays behind the alert that it cannot
        /// reach one; it is stopped (Ctrl-C in the README) once the settings are written.
        /// </summary>
        private static string FirstStart()
        {
            using var first = Process.Start("dotnet", EntryPoint.Module.Assembly.Location);
            string made = WaitFor(() => ProgramSettingsFile() is string file && File.ReadAllText(file).TrimEnd().EndsWith("</DevSettings>") ? file : null, 60);
            first.Kill(true);
            first.WaitForExit();
            Assert.NotNull(made);
            return made;
        }

        /// <summary>
        /// Runs Main on its own thread, as the program's main thread, and calls
        /// <paramref name="whileRunning"/> once Main is started. Then its run loop is stopped; answers
        /// false when Main did not come back in time.
        /// </summary>
        protected static bool RunMain(bool stopRunLoop, out Exception error, Action whileRunning = null)
        {
            Exception thrown = null;
            // a new start is a new program: the main window and its controller that the app delegate kept (statics) are not an earlier run's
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

        private const int CLONE_NEWNET = 0x40000000;

        [DllImport("libc", SetLastError = true)]
        private static extern int unshare(int flags);

        /// <summary>
        /// Called on the program's main thread, takes it off the network (a network namespace of its
        /// own, which needs root): the computer has no network there. Answers 0 when done.
        /// </summary>
        protected static int LeaveTheNetwork() => unshare(CLONE_NEWNET);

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

        /// <summary>The outlet <paramref name="name"/> that the storyboard gave <paramref name="owner"/>.</summary>
        protected static T Outlet<T>(NSObject owner, string name) =>
            (T)owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>The first view of type T in <paramref name="view"/>'s tree.</summary>
        protected static T FindView<T>(NSView view) where T : NSView =>
            view as T ?? view?.Subviews.Select(FindView<T>).FirstOrDefault(v => v != null);

        /// <summary>
        /// Does a step of a walk through set-up once its page shows what it needs: the toolbar's Add or Home, the
        /// printer on <paramref name="port"/> among those that discovery lists, a pop-up's next item, a box on the
        /// page, a button of the wizard that shows or an alert's button. Adds each page shown to
        /// <paramref name="shown"/>; answers the page (after a wizard button, with the titles of the buttons that
        /// showed), null until then.
        /// </summary>
        protected static string Press(Gotham_Mac.ViewController main, (string Page, string Press) step, List<string> shown, int port)
        {
            var wizard = main.SubviewController as global::Oobe.OobeWizardViewController;
            string page = (wizard != null ? wizard.SubviewController : main.SubviewController)?.GetType().Name.Replace("ViewController", "");
            if (page != null && shown.LastOrDefault() != page && (shown.Count > 0 || page == step.Page))
                shown.Add(page);
            var alert = main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault();
            if (page != step.Page || (alert != null) != step.Press.StartsWith("alert"))
                return null;
            if (alert != null)
            {
                alert.GetButton(int.Parse(step.Press.Substring(6))).PerformClick(null);
                return page;
            }
            if (step.Press == "Add" || step.Press == "Home")
            {
                _ = main.HandleToolbarCommand(null, step.Press);
                return page;
            }
            if (step.Press == "printer")
            {
                // the user clicks this printer among those that discovery lists
                var devices = FindView<NSCollectionView>(main.SubviewController.View);
                var path = devices?.GetIndexPathsForVisibleItems().ToArray<NSIndexPath>().FirstOrDefault(i =>
                    (devices.GetItem(i)?.RepresentedObject as BelleLix.ItemViewModel<PickerDeviceModel, PickerCollectionViewItemViewModel>)?.ItemObject.Address.EndsWith(":" + port) == true);
                if (path == null)
                    return null;
                devices.ClickItems(new NSSet<NSIndexPath>(path));
                return page;
            }
            if (step.Press.EndsWith("PopupId"))
            {
                // the user opens the page's pop-up and chooses the item after the one shown (the last is the hint)
                var popup = WithIdentifier(wizard.SubviewController.View, step.Press) as NSPopUpButton;
                if (popup == null || popup.Hidden || !popup.Enabled || popup.ItemCount < 3)
                    return null;
                popup.Menu.PerformActionForItem((popup.IndexOfSelectedItem + 1) % (popup.ItemCount - 1));
                return page;
            }
            var buttons = new[] { wizard.WizardLeftButton, wizard.WizardMiddleButton, wizard.WizardRightButton };
            var button = step.Press == "Right" ? buttons[2] : step.Press == "Middle" ? buttons[1] : step.Press == "Left" ? buttons[0] : null;
            if (button == null)
                // a choice on the page: the user clicks its box
                ((NSView)wizard.SubviewController.GetType().GetProperty(step.Press, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wizard.SubviewController)).GestureRecognizers[0].Recognize();
            else if (!button.Hidden && button.Enabled)
            {
                page += ": " + string.Join(", ", buttons.Where(b => !b.Hidden).Select(b => b.Title));
                button.PerformClick(null);
            }
            else
                return null;
            return page;
        }

        private static NSView WithIdentifier(NSView view, string identifier) =>
            view?.Identifier == identifier ? view : view?.Subviews.Select(v => WithIdentifier(v, identifier)).FirstOrDefault(v => v != null);
    }
}
