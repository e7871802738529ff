using System.Linq;
using AppKit;
using Gotham_Mac;
using IXVEVO.Jarvis.SysUtils;
using Stubs.Cloud;
using Xunit;

namespace Tests.App
{
    /// <summary>The main menu, from Main.</summary>
    [Collection("DeveloperSettings.Default")]
    public class MainMenuTests : AppRun
    {
        [Fact]
        public void AboutChosenFromTheAppMenu_ShowsTheProgramsVersionAndLicence()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string[] shown = null;
            string licence = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                WaitForMainView(windowsBefore);
                // the user opens the app's menu and chooses About
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    var appMenu = NSApplication.SharedApplication.MainMenu.ItemWithTag(AppDelegate.MITag_AppMenu).Submenu;
                    appMenu.PerformActionForItem(appMenu.IndexOf(appMenu.ItemWithTag(AppDelegate.MITag_About)));
                });
                var about = WaitFor(() => OnMain(() => NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                    .Select(w => w.ContentViewController).OfType<Gotham_Mac.About.AboutViewController>().FirstOrDefault()));
                shown = OnMain(() => about.View.Subviews.OfType<NSTextField>().Select(f => f.StringValue).ToArray());
                licence = OnMain(() => FindView<NSTextView>(about.View).Value);
            }));
            Assert.Null(error);
            Assert.Contains("Version " + SystemInfoStatic.GetAppVersionForDisplay(), shown);
            Assert.StartsWith("MIT License", licence);
        }
    }
}
