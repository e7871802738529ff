using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using Gotham_Common;
using IXVEVO.ExtensionViewModels.CommonUi;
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
            // Filled on the main thread and read after RunMain returns; it is an nint to match the
            // collection view's counts.
            nint listed = 0;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user's Add button in the main window's toolbar opens the device picker
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                WaitFor(() =>
                {
                    NSApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        // Reset on every poll, so tiles counted in an earlier poll are not counted
                        // again.
                        listed = 0;
                        // Null until the picker is the shown page; the loop's condition then stops
                        // at once and nothing is counted.
                        var devices = main.SubviewController is DevicePicker.PickerViewController picker ? FindView<NSCollectionView>(picker.View) : null;
                        // other stand-in printers on this machine may be listed too: count this one's tiles
                        for (nint section = 0; devices != null && section < devices.GetNumberOfSections(); section++)
                            for (nint item = 0; item < devices.GetNumberOfItems(section); item++)
                                if ((devices.GetItem(NSIndexPath.FromItemSection(item, section)).RepresentedObject as BelleLix.ItemViewModel<DevicePicker.PickerDeviceModel, DevicePicker.PickerCollectionViewItemViewModel>)
                                    ?.ItemObject.Device.DeviceModel.Discovery.Address == printer.Address)
                                    listed++;
                    });
                    // Any matching tile ends the wait, but the final assert wants exactly one, so
                    // two tiles for this printer's address fail the test.
                    return listed > 0 ? main : null;
                });
            }));
            Assert.Null(error);
            Assert.Equal(1, listed);
        }

        [Fact]
        public void SupplyDetailsFirstShownWhileTheWindowIsMinimized_ShowTheirPageOnceItIsRestored()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            Gotham_Mac.DashboardViewController dashboard = null;
            bool emptyWhileMinimized = false;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user minimizes the main window, and the supply details page opens in it
                var main = WaitForMainView(windowsBefore);
                // The window's delegate is called directly below, so the window is never really
                // minimized.
                var window = OnMain(() => (NSWindowDelegate)main.View.Window.Delegate);
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    // Minimized first, so the supply details page is opened while the window
                    // counts as minimized.
                    window.DidMiniaturize(null);
                    main.HandleNavigationCommand(main, new NavigationCommandArgs(PageId.SupplyDetail));
                });
                dashboard = WaitFor(() => OnMain(() => main.SubviewController as Gotham_Mac.DashboardViewController));
                // A null view model here shows the page held back from loading while minimized.
                emptyWhileMinimized = OnMain(() => dashboard._vm == null);
                // restored, the window shows the page again: its view leaves the window and comes back
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    window.DidDeminiaturize(null);
                    var page = dashboard.View;
                    var parent = page.Superview;
                    // Done in the same main-thread block as DidDeminiaturize, so the view
                    // re-enters its window only after the window counts as restored.
                    page.RemoveFromSuperview();
                    parent.AddSubview(page);
                });
                // Waits until the view model exists and holds a page URI.
                WaitFor(() => OnMain(() => dashboard._vm?.JWebPageUri));
            }));
            Assert.Null(error);
            Assert.True(emptyWhileMinimized);
            Assert.NotNull(FindView<IXVEVO.Jarvis.WebView.JWebView>(dashboard.View));
            Assert.NotNull(dashboard._vm?.JWebPageUri);
        }

        [Fact]
        public void MalformedSettingsFileIsReportedAndTheProgramEndsWithoutStarting()
        {
            // The root and Logging elements are never closed, so the file is not well-formed XML.
            File.WriteAllText(SettingsFile, "<DevSettings><Logging>");
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;

            // Main shows the alert and returns: it neither throws nor enters the run loop.
            Assert.True(RunMain(false, out var error));
            Assert.Null(error);
            // Text fields of the windows opened since the start, which here are those of the
            // alert; the asserts rely on the name field coming before the message.
            var shown = NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                .SelectMany(w => w.ContentView.Subviews).OfType<NSTextField>().Select(f => f.StringValue).ToList();
            Assert.Equal(DeveloperSettings.SettingsFileName, shown[0]);
            Assert.StartsWith(SettingsFile + " is not a valid settings file", shown[1]);
        }
    }
}
