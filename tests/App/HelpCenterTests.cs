using System.Linq;
using AppKit;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac.HelpCenter;
using IXVEVO.ExtensionViewModels.CommonUi;
using Stubs.Cloud;
using Xunit;

namespace Tests.App
{
    /// <summary>The help center, from Main.</summary>
    [Collection("DeveloperSettings.Default")]
    public class HelpCenterTests : AppRun
    {
        [Fact]
        public void WithNoNetwork_TheHelpCentersSheetClosesByItsOk()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            int unshared = -1;
            NoInternetViewController sheet = null;
            HelpCenterViewController helpCenter = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                // the computer has no network: the program's main thread, where the help center checks
                // for a network interface with a gateway, is moved to a network namespace of its own
                NSApplication.SharedApplication.InvokeOnMainThread(() => unshared = LeaveTheNetwork());
                NSApplication.SharedApplication.InvokeOnMainThread(() => main.HandleNavigationCommand(main, new NavigationCommandArgs(PageId.HelpCenter)));
                helpCenter = WaitFor(() => OnMain(() => main.SubviewController as HelpCenterViewController));
                sheet = WaitFor(() => OnMain(() => helpCenter.PresentedViewControllers.OfType<NoInternetViewController>().FirstOrDefault()));
                // the user reads the sheet and presses its OK
                NSApplication.SharedApplication.InvokeOnMainThread(() => FindView<PrimaryButton>(sheet.View).PerformClick(null));
                WaitFor(() => OnMain(() => helpCenter.PresentedViewControllers.Length == 0 ? helpCenter : null));
            }));
            Assert.Null(error);
            Assert.Equal(0, unshared);
            Assert.NotNull(sheet);
            Assert.Empty(helpCenter.PresentedViewControllers);
        }
    }
}
