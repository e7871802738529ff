/*
 * Builds the main window controller the way a storyboard decodes it. It checks that the
 * controller's container gives the device manager the same discovery service that it resolves
 * directly. It also checks that this service reports a device at PrinterStandIn.Host within 20
 * seconds. The constructor copies the shipped developer settings file into the user's
 * application-data folder and clears DeveloperSettings.Default. Dispose puts back the earlier
 * default and the earlier file, or deletes the file if there was none.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DryIoc;
using Foundation;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using Stubs.Printer;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The start's service container, as the Main storyboard makes the main window controller.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class StartContainerTests : IDisposable
    {
        /// <summary>
        /// Lives under application data, in a folder named after the entry assembly, or IXVEVO when
        /// there is no entry assembly.
        /// </summary>
        private readonly string _settingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "IXVEVO", "Logs", DeveloperSettings.SettingsFileName);
        private readonly string _saved;
        private readonly IDeveloperSettings _savedDefault = DeveloperSettings.Default;

        public StartContainerTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
            _saved = File.Exists(_settingsFile) ? File.ReadAllText(_settingsFile) : null;
            File.Copy(Path.Combine(AppContext.BaseDirectory, DeveloperSettings.SettingsFileName), _settingsFile, true);
            DeveloperSettings.Default = null;
        }

        public void Dispose()
        {
            DeveloperSettings.Default = _savedDefault;
            if (_saved != null)
                File.WriteAllText(_settingsFile, _saved);
            else
                File.Delete(_settingsFile);
        }

        [Fact]
        public async Task TheMainWindowsContainer_GivesTheDeviceManagerADiscoveryThatFindsThePrinter()
        {
            using var printer = PrinterStandIn.Start(discovery: true);
            var controller = new Gotham_Mac.MainWindowController(new NSCoder());

            var deviceManager = controller.TheContainer.Resolve<IDeviceManager>();
            var discovery = deviceManager.DeviceDiscoveryService;
            Assert.Same(controller.TheContainer.Resolve<IDeviceDiscoveryService>(), discovery);

            // Continuations run asynchronously, so the awaiting test does not resume inside the
            // discovery event handler.
            var found = new TaskCompletionSource<DiscoveredDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
            discovery.DiscoveryEvent += (sender, e) =>
            {
                if (e.Kind == DeviceDiscoveryServicesEventKind.UniqueDevice && e.Device?.IpAddress == PrinterStandIn.Host)
                    found.TrySetResult(e.Device);
            };
            Assert.True(discovery.StartSearch());
            try
            {
                // WhenAny yields whichever task finishes first; only the found task passes, so the
                // 20-second delay winning fails the test.
                Assert.Same(found.Task, await Task.WhenAny(found.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            }
            finally
            {
                // Stops the search even when the wait or the assert fails.
                discovery.StopSearch();
            }
        }
    }
}
