using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using Gotham_Mac;
using Gotham_Mac.SmartWebView;
using Gotham_Mac.WelcomeContent.Views;
using HPResourceInstance.Abstractions;
using Stubs.Cloud;
using WebKit;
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
                ChooseFromAppMenu(AppDelegate.MITag_About);
                var about = WaitFor(() => OnMain(() => NSApplication.SharedApplication.Windows.Skip(windowsBefore)
                    .Select(w => w.ContentViewController).OfType<Gotham_Mac.About.AboutViewController>().FirstOrDefault()));
                shown = OnMain(() => about.View.Subviews.OfType<NSTextField>().Select(f => f.StringValue).ToArray());
                licence = OnMain(() => FindView<NSTextView>(about.View).Value);
            }));
            Assert.Null(error);
            // the program's version, which the project leaves at its default, with no build number after it
            Assert.Contains("Version 1.0.0", shown);
            Assert.StartsWith("MIT License", licence);
        }

        [Fact]
        public void DataTransmissionChosenFromTheAppMenu_ShowsItsTitle_TheUsersChoiceIsSaved()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            NSButton again = null;
            string title = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = HomeAfterConsent(windowsBefore);
                // the user opens Data transmission, ticks its box and goes home
                var optIn = PiiCheckbox(main);
                // the page's title, its first text
                title = WaitFor(() => OnMain(() => main.SubviewController is PiiViewController pii
                    && pii.View.Subviews.OfType<NSTextField>().First().StringValue is { Length: > 0 } text ? text : null), 10);
                Assert.Equal(NSCellStateValue.Off, OnMain(() => optIn.State));
                NSApplication.SharedApplication.InvokeOnMainThread(() => optIn.PerformClick(optIn));
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Home"));
                WaitFor(() => OnMain(() => main.SubviewController is PiiViewController ? null : main.SubviewController));
                // opened again, the page shows the saved choice
                again = WaitFor(() => PiiCheckbox(main) is NSButton box && OnMain(() => box.State) == NSCellStateValue.On ? box : null, 10);
            }));
            Assert.Null(error);
            Assert.Equal(ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup).GetString("DataTransmitOptInTitle.Text"), title);
            Assert.NotNull(again);
        }

        [Fact]
        public void CustomerFeedbackChosenFromTheAppMenu_ThanksOnceSent_TheScoreAndTextReachTheCloud()
        {
            // the cloud stand-in serves the services and, on the port CdmConfig.xml names, the events
            using var cloud = CloudStandIn.Start(8470);
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string comment = "Feedback " + Guid.NewGuid().ToString("N"), sent = null, count = null;
            bool thanksHiddenBeforeSend = false;
            NSView thanksShown = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = HomeAfterConsent(windowsBefore);
                ChooseFromAppMenu(AppDelegate.MITag_CustomerFeedback);
                var page = WaitFor(() => OnMain(() => main.SubviewController is CustomerFeedbackViewController feedback
                    && FindView<NSComboBox>(feedback.View)?.Count > 0 ? feedback : null));
                // the thank-you view, which holds the Back button, is not shown over the form
                var back = OnMain(() => Buttons(page.View).Single(b => b.Action?.Name == "OnBackAction:"));
                thanksHiddenBeforeSend = OnMain(() => back.Superview.Hidden);
                // the user tries the scores 2 and 0 twice, gives a score of 9, picks an ease of use, types a comment and sends
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    var view = page.View;
                    foreach (int score in new[] { 2, 0, 2, 0, 9 })
                        Buttons(view).Single(b => b.ButtonType == NSButtonType.Radio && b.Tag == score).PerformClick(null);
                    var ease = FindView<NSComboBox>(view);
                    ease.SelectItem(ease.Count - 1);
                    ease.PerformClick(ease);
                    var field = view.Subviews.OfType<NSTextField>().Single(f => f.StringValue == string.Empty && !(f is NSComboBox));
                    field.StringValue = comment;
                    field.TextDidChange(null);
                    count = Outlet<NSTextField>(page, "CharacterCountTitle").StringValue;
                    Buttons(view).Single(b => b.Enabled && b.Action?.Name == "OnSendFeedBackClick:").PerformClick(null);
                });
                // thanked, the user goes back, and the page's report goes out with the page change
                thanksShown = WaitFor(() => OnMain(() => back.Superview.Hidden ? null : back.Superview));
                NSApplication.SharedApplication.InvokeOnMainThread(() => back.PerformClick(null));
                sent = WaitFor(() => cloud.CdmEvents.ToArray().Select(e => e.Payload).FirstOrDefault(p => p.Contains(comment)));
            }));
            Assert.Null(error);
            Assert.True(thanksHiddenBeforeSend);
            Assert.NotNull(thanksShown);
            Assert.Contains("CustomerFeedback", sent);
            Assert.Matches("\"Nps\"\\s*:\\s*\"9\"", sent);
            // the count shown once the comment is typed: 400 less its length
            Assert.Equal(string.Format(ResourceModule.GetRegisteredInstance(ResourceModuleId.BasicSettings).GetString("OptionalFeedbackCharacterLimit.Text"), 400 - comment.Length), count);
        }

        [Fact]
        public void QuittingTheProgram_UsageTrackingShutsDown_ItsShutdownEventReachesTheCloud()
        {
            // the cloud stand-in serves the services and, on the port CdmConfig.xml names, the events
            using var cloud = CloudStandIn.Start(8470);
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;

            Assert.True(RunMain(false, out var error, () =>
            {
                // past the welcome page with analytics given, usage tracking runs; then the user quits (the app menu's Quit)
                HomeAfterConsent(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication));
            }));
            Assert.Null(error);
            Assert.Contains(cloud.CdmEvents.ToArray(), e => Regex.IsMatch(e.Payload, "\"event\"\\s*:\\s*\"shutdown\""));
        }

        /// <summary>Chooses the item with the tag from the app's menu, as the user does.</summary>
        private static void ChooseFromAppMenu(int tag) => NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            var appMenu = NSApplication.SharedApplication.MainMenu.ItemWithTag(AppDelegate.MITag_AppMenu).Submenu;
            appMenu.PerformActionForItem(appMenu.IndexOf(appMenu.ItemWithTag(tag)));
        });

        /// <summary>The checkbox of the Data transmission page, chosen from the app's menu, once the page shows the stored choice.</summary>
        private static NSButton PiiCheckbox(Gotham_Mac.ViewController main)
        {
            ChooseFromAppMenu(AppDelegate.MITag_DTOptIn);
            return WaitFor(() => OnMain(() => main.SubviewController is PiiViewController pii && pii.DataTransmitOptInText != null
                ? Buttons(pii.View).Single(b => b.ButtonType == NSButtonType.Switch) : null));
        }

        private static NSButton[] Buttons(NSView view) =>
            view.Subviews.SelectMany(v => v is NSButton b ? new[] { b } : Buttons(v)).ToArray();

        /// <summary>
        /// The new user's way past the welcome page to home: its consent submitted, analytics given.
        /// </summary>
        private static Gotham_Mac.ViewController HomeAfterConsent(int windowsBefore)
        {
            var main = WaitForMainView(windowsBefore);
            var page = WaitFor(() => OnMain(() => FindView<SmartAppWebView>(main.SubviewController?.View) is WKWebView web && web.Content?.Contains("<form") == true ? web : null));
            var fields = Regex.Matches(page.Content, "name=\"(\\w+)\" value=\"([^\"]*)\"").Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
            var submit = new NSUrl("submit?" + string.Join("&", fields) + "&required=on&analytics=on", page.Url);
            NSApplication.SharedApplication.InvokeOnMainThread(() => page.LoadRequest(new NSUrlRequest(submit)));
            // the consent leads on to set-up, or home; from set-up the user goes home
            var next = WaitFor(() => OnMain(() => main.SubviewController is global::Oobe.OobeWizardViewController or MainPage.HomePageViewController ? main.SubviewController : null));
            if (next is global::Oobe.OobeWizardViewController)
            {
                // the toolbar's Home, and the alert's Exit where the wizard asks
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Home"));
                var alert = WaitFor(() => OnMain<NSViewController>(() => main.SubviewController is MainPage.HomePageViewController ? main.SubviewController
                    : main.PresentedViewControllers.OfType<Gotham_CustomControls.CustomAlertViewController>().FirstOrDefault()));
                if (alert is Gotham_CustomControls.CustomAlertViewController exit)
                    NSApplication.SharedApplication.InvokeOnMainThread(() => exit.GetButton(1).PerformClick(null));
            }
            WaitFor(() => OnMain(() => main.SubviewController as MainPage.HomePageViewController));
            return main;
        }
    }
}
