using System.Linq;
using AppKit;
using Foundation;
using Gotham_Mac;
using Stubs.Cloud;
using Xunit;

namespace Tests.App
{
    /// <summary>The main menu, from Main.</summary>
    [Collection("DeveloperSettings.Default")]
    public class MainMenuTests : AppRun
    {
        [Fact]
        public void AboutChosenFromTheAppMenu_ShowsTheProgramsVersion()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string[] shown = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                WaitForMainView(windowsBefore);
                // the user opens the app's menu and chooses About
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    var appMenu = NSApplication.SharedApplication.MainMenu.ItemWithTag(AppDelegate.MITag_AppMenu).Submenu;
                    appMenu.PerformActionForItem(appMenu.IndexOf(appMenu.ItemWithTag(AppDelegate.MITag_About)));
                });
                shown = WaitFor(() => OnMain(() => NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                    .Select(w => w.ContentViewController).OfType<Gotham_Mac.About.AboutViewController>()
                    .Select(about => about.View.Subviews.OfType<NSTextField>().Select(f => f.StringValue).ToArray()).FirstOrDefault()));
            }));
            Assert.Null(error);
            // a plain version, as the bundle gives it: the version the program is known by, with no build number after it
            Assert.Contains("Version " + NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"], shown);
        }
    }
}
