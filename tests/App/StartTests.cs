using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using IXVEVO.Jarvis.DevSettings;
using Stubs.Cloud;
using Stubs.Printer;
using Xunit;

namespace Tests.App
{
    /// <summary>The program's start, from Main.</summary>
    [Collection("DeveloperSettings.Default")]
    public class StartTests : AppRun
    {
        [Fact]
        public void StartWithTheShippedSettings_AddPrinterListsThePrinterDiscoveryFinds()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            using var printer = PrinterStandIn.Start(discovery: true);
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            nint listed = 0;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user's Add button in the main window's toolbar opens the device picker
                var main = WaitForMainView(windowsBefore);
                // The command's result is discarded; the picker is checked through the view
                // instead.
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                WaitFor(() =>
                {
                    // The collection view is read on the main thread. The count is written there
                    // and read by WaitFor afterwards.
                    NSApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        // The count is reset on each poll so that tiles are not added up across
                        // polls.
                        listed = 0;
                        var devices = main.SubviewController is DevicePicker.PickerViewController picker ? FindView<NSCollectionView>(picker.View) : null;
                        // other stand-in printers on this machine may be listed too: count this one's tiles
                        for (nint section = 0; devices != null && section < devices.GetNumberOfSections(); section++)
                            for (nint item = 0; item < devices.GetNumberOfItems(section); item++)
                                if ((devices.GetItem(NSIndexPath.FromItemSection(item, section)).RepresentedObject as BelleLix.ItemViewModel<DevicePicker.PickerDeviceModel, DevicePicker.PickerCollectionViewItemViewModel>)
                                    ?.ItemObject.Device.DeviceModel.Discovery.Address == printer.Address)
                                    listed++;
                    });
                    return listed > 0 ? main : null;
                });
            }));
            Assert.Null(error);
            // Exactly one tile: the same printer must not be listed twice.
            Assert.Equal(1, listed);
        }

        [Fact]
        public void MalformedSettingsFileIsReportedAndTheProgramEndsWithoutStarting()
        {
            // The elements are never closed, so the file cannot be parsed as XML.
            File.WriteAllText(SettingsFile, "<DevSettings><Logging>");
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;

            // Main shows the alert and returns: it neither throws nor enters the run loop.
            Assert.True(RunMain(false, out var error));
            Assert.Null(error);
            // Only windows opened by this run are searched. The first text field holds the alert's
            // title and the second its message.
            var shown = NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                .SelectMany(w => w.ContentView.Subviews).OfType<NSTextField>().Select(f => f.StringValue).ToList();
            Assert.Equal(DeveloperSettings.SettingsFileName, shown[0]);
            Assert.StartsWith(SettingsFile + " is not a valid settings file", shown[1]);
        }
    }
}
