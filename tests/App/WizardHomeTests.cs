using AppKit;
using Foundation;
using Stubs.Printer;
using Xunit;

namespace Tests.App
{
    /// <summary>The picker hands the picked printer to the set-up wizard, and the wizard's way home reaches home.</summary>
    [Collection("DeveloperSettings.Default")]
    public class WizardHomeTests : AppRun
    {
        [Fact]
        public void PickingThePrinterOpensTheWizardWithIt_GoingHomeFromThereShowsHome()
        {
            UseShippedSettings();
            using var printer = PrinterStandIn.Start(discovery: true);
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string picked = null, home = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                // the user clicks the printer that discovery lists
                var printerItem = WaitFor(() => OnMain(() =>
                {
                    var devices = main.SubviewController is DevicePicker.PickerViewController picker ? FindView<NSCollectionView>(picker.View) : null;
                    for (nint section = 0; devices != null && section < devices.GetNumberOfSections(); section++)
                        if (devices.GetNumberOfItems(section) > 0)
                            return new NSSet<NSIndexPath>(NSIndexPath.FromItemSection(0, section));
                    return null;
                }));
                NSApplication.SharedApplication.InvokeOnMainThread(() => FindView<NSCollectionView>(main.SubviewController.View).ClickItems(printerItem));
                var wizard = WaitFor(() => OnMain(() => main.SubviewController as global::Oobe.OobeWizardViewController));
                picked = OnMain(() => wizard?.OobeCommandArgs.DevicePicked?.DisplayName);
                // the wizard's pages leave it through the title bar's GoHome
                home = OnMain(() => { wizard.OobeCommandArgs.OobeSetupHelper.ShellTitleBar.GoHome(); return main.SubviewController?.GetType().Name; });
            }));
            Assert.Null(error);
            Assert.Contains("Stand-in", picked);
            Assert.Equal(nameof(MainPage.HomePageViewController), home);
        }
    }
}
