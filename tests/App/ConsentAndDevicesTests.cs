using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using AppKit;
using DevicePicker;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using Gotham_Mac.SmartWebView;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Auth;
using MainPage;
using Oobe;
using Oobe.HpcOwsWowPrint;
using Stubs.Cloud;
using Stubs.Printer;
using Tests.Jarvis.Web;
using WebKit;
using Xunit;

namespace Tests.App
{
    /// <summary>After the welcome page, from Main: the consent leads through the user onboarding to home, a picked printer is saved as the program's printer.</summary>
    [Collection("DeveloperSettings.Default")]
    public class ConsentAndDevicesTests : AppRun
    {
        [Fact]
        public void AcceptingTheConsentLeadsThroughTheUserOnboardingAndItsSignInToHome()
        {
            using var cloud = CloudStandIn.Start();
            using var signIn = new SignInStandIn(SignInStandIn.PersonalTenant + ":personal:Seven");
            // the online set-up service leads the user onboarding: its value proposition page, the sign-in, the completion
            cloud.OwsActions["users"] = new List<string> { "StartWebFrame:valueprop", "SignInHp", "SetUserOnboardingCompleted", "StopWebFrame" };
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress).Replace("http://127.0.0.1:5100", signIn.BaseUrl));
            // The window count from before Main runs is handed to WaitForMainView as its baseline.
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            // These are filled inside the UI callback and asserted after RunMain returns; asked
            // also serves as the handler's once-only flag.
            string shown = null, asked = null;
            BaseViewController home = null;

            // The test needs both a true result from RunMain and a null error from it.
            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                // the welcome page shows the cloud's consent form; the user ticks every box and submits it
                var page = WaitFor(() => OnMain(() => FindView<SmartAppWebView>(main.SubviewController?.View) is WKWebView web && web.Content?.Contains("<form") == true ? web : null));
                // The regex takes name="word" value="..." attribute pairs in that order; each
                // value is HTML-decoded, then URL-escaped, so name="token" value="a&amp;b" becomes
                // token=a%26b.
                var fields = Regex.Matches(page.Content, "name=\"(\\w+)\" value=\"([^\"]*)\"").Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
                var submit = new NSUrl("submit?" + string.Join("&", fields) + "&required=on&analytics=on&advertising=on&personalization=on", page.Url);
                // The web view is only touched on the main thread.
                NSApplication.SharedApplication.InvokeOnMainThread(() => page.LoadRequest(new NSUrlRequest(submit)));
                // set-up starts with the user's onboarding, whose page shows the service's value proposition page
                var onboarding = WaitFor(() => OnMain(() => main.SubviewController is OobeWizardViewController wizard && wizard.SubviewController is UserOnboardingViewController ? wizard : null));
                // Content naming valueprop shows the first scripted step ran; the whole content is
                // kept for the "users session" check.
                shown = WaitFor(() => OnMain(() => FindView<SmartAppWebView>(onboarding.SubviewController?.View)?.Content is string content && content.Contains("valueprop") ? content : null));
                // the user presses Home as the onboarding, its actions done, goes home: the page asks
                ((MacShellTitleBar)onboarding.OobeCommandArgs.OobeSetupHelper.ShellTitleBar).HideNavigationEvent += (s, e) =>
                {
                    // The handler runs on each navigation hide but acts once, and only after the
                    // cloud reports every step of the single users session done; Single expects
                    // exactly one users session.
                    if (asked == null && cloud.OwsSessions.Single(o => o.Kind == "users").Steps.All(o => o.Done))
                    {
                        // The returned task is dropped, and the alert is read straight after, so
                        // the question must already be presented when this call returns.
                        _ = main.HandleToolbarCommand(null, "Home");
                        // With no alert, asked becomes the empty string rather than null, so the
                        // handler still acts only once and the title assertion fails.
                        asked = main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault()?.AlertArgs.Title ?? string.Empty;
                    }
                };
                // Home must show even though the question is still open.
                home = WaitFor(() => OnMain(() => main.SubviewController as HomePageViewController));
                // home already, the user closes the question by its Back
                var question = OnMain(() => main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault());
                NSApplication.SharedApplication.InvokeOnMainThread(() => question?.GetButton(3).PerformClick(null));
                // Waits until the question is no longer presented; when no question was found,
                // Contains(null) is false and the wait ends at once.
                WaitFor(() => OnMain(() => main.PresentedViewControllers.Contains(question) ? null : main));
            }));
            Assert.Null(error);
            // Exactly one consent was recorded, and its analytics box was ticked.
            Assert.True(cloud.Consents.Values.Single().Analytics);
            Assert.Contains("users session", shown);
            // the service has the onboarding done, sign-in and completion reported as succeeded, and the user is signed in
            var session = cloud.OwsSessions.Single(s => s.Kind == "users");
            Assert.All(session.Steps, s => Assert.True(s.Done));
            // Only the sign-in and completion steps report a completionCode; each must be 1.
            Assert.All(session.Steps.Where(s => s.Command == "SignInHp" || s.Command == "SetUserOnboardingCompleted"), s => Assert.Equal(1, (int)s.Result["completionCode"]));
            Assert.Equal(SignInStandIn.UserId, LogonServiceActive.Instance.UserId);
            // The question's title is the set-up resources' CancelNotCompleteTitle text.
            Assert.Equal(ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup).GetString("CancelNotCompleteTitle.Text"), asked);
            Assert.NotNull(home);
        }

        /// <summary>
        /// The onboarding is scripted with its value proposition page only, so it never completes;
        /// set-up leaves it for its first page, comes back to a new onboarding page, and Home there
        /// must ask.
        /// </summary>
        [Fact]
        public void TheUserOnboardingShownAgainInOneSetUp_AsksOnHomeWhetherToLeave()
        {
            using var cloud = CloudStandIn.Start();
            cloud.OwsActions["users"] = new List<string> { "StartWebFrame:valueprop" };
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string asked = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user accepts the consent; set-up starts with the user's onboarding
                var main = WaitForMainView(windowsBefore);
                var page = WaitFor(() => OnMain(() => FindView<SmartAppWebView>(main.SubviewController?.View) is WKWebView web && web.Content?.Contains("<form") == true ? web : null));
                var fields = Regex.Matches(page.Content, "name=\"(\\w+)\" value=\"([^\"]*)\"").Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
                // Only the required box is ticked; the optional consents stay off.
                var submit = new NSUrl("submit?" + string.Join("&", fields) + "&required=on", page.Url);
                NSApplication.SharedApplication.InvokeOnMainThread(() => page.LoadRequest(new NSUrlRequest(submit)));
                var wizard = WaitFor(() => OnMain(() => main.SubviewController is OobeWizardViewController w && w.SubviewController is UserOnboardingViewController ? w : null));
                // The first page is kept so that the page set-up comes back to can be told apart
                // from it by reference.
                var first = OnMain(() => wizard.SubviewController);
                // set-up leaves the onboarding for its first step and, the onboarding not done, comes back to it
                NSApplication.SharedApplication.InvokeOnMainThread(() => wizard.OobeCommandArgs.OobeSetupHelper.GoToPage(IXVEVO.ExtensionViewModels.CommonUi.PageId.OobeInitialize, wizard.OobeCommandArgs));
                // again != first needs a new controller instance, not the old page still shown.
                WaitFor(() => OnMain(() => wizard.SubviewController is UserOnboardingViewController again && again != first ? again : null));
                // there the user presses Home
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Home"));
                // the page asks whether to leave
                asked = WaitFor(() => OnMain(() => main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault()?.AlertArgs.Title), 10);
                // The question is closed by its Back once its title is read.
                NSApplication.SharedApplication.InvokeOnMainThread(() => main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault()?.GetButton(3).PerformClick(null));
            }));
            Assert.Null(error);
            Assert.Equal(ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup).GetString("CancelNotCompleteTitle.Text"), asked);
        }

        [Fact]
        public void PickedPrintersAreSavedAsTheProgramsPrinters()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            using var first = PrinterStandIn.Start(discovery: true, name: "first");
            using var second = PrinterStandIn.Start(discovery: true, name: "second");
            Func<PickerDeviceModel, bool> ours = d => d.Address == first.Address || d.Address == second.Address;
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            // listed holds the latest read before a pick, again the read after both picks.
            List<PickerDeviceModel> listed = null, again = null;
            string[] shared = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user opens the picker, sees both printers and picks the first; once set-up has shown its first page for it, the second
                var main = WaitForMainView(windowsBefore);
                foreach (var printer in new[] { first, second })
                {
                    listed = Picker(main, p => p.Count(ours) == 2, out var devices);
                    // First throws when the printer's address is not among the listed entries.
                    var picked = listed.First(d => d.Address == printer.Address);
                    // Clicks, on the main thread, the visible item whose model is the picked
                    // entry.
                    NSApplication.SharedApplication.InvokeOnMainThread(() => devices.ClickItems(new NSSet<NSIndexPath>(
                        devices.GetIndexPathsForVisibleItems().ToArray<NSIndexPath>().First(i => Item(devices, i) == picked))));
                    // The wizard showing NetworkSummaryViewController, matched by its type name,
                    // marks that set-up has taken the pick; global:: resolves Oobe from the root
                    // namespace.
                    WaitFor(() => OnMain(() => (main.SubviewController as global::Oobe.OobeWizardViewController)?.SubviewController?.GetType().Name == "NetworkSummaryViewController" ? main : null), 60);
                }
                // the picker opened again reads the saved printers: both, each at its address, the second the program's printer
                again = Picker(main, p => p.Count(ours) == 2 && p.Any(d => d.Device.IsCurrentDevice), out _);
                // home, the user chooses Share printer from the menu: the share picker offers the invitation to the printer
                var before = NSSharingServicePicker.Shown;
                // Home is pressed, then the home page is awaited before the menu is used.
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Home"));
                WaitFor(() => OnMain(() => main.SubviewController as HomePageViewController));
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    // Finds the main-menu submenu that holds the InviteToPrint item by its tag;
                    // top items without a submenu give null, hence m?.
                    var menu = NSApplication.SharedApplication.MainMenu.Items.Select(i => i.Submenu).First(m => m?.ItemWithTag(AppDelegate.MITag_InviteToPrint) != null);
                    // Runs the item's action as a menu choice, found by the item's index in its
                    // submenu.
                    menu.PerformActionForItem(menu.IndexOf(menu.ItemWithTag(AppDelegate.MITag_InviteToPrint)));
                });
                // A Shown value other than the one captured before means a new share picker
                // appeared; its items are read as strings.
                shared = WaitFor(() => OnMain(() => NSSharingServicePicker.Shown != before ? NSSharingServicePicker.Shown.Items.Select(i => i.ToString()).ToArray() : null));
            }));
            Assert.Null(error);
            // each by its own host name (mDNS gives it with ".local") and display name
            Assert.StartsWith(first.DeviceHostName, again.Single(d => d.Address == first.Address).Device.HostName);
            Assert.StartsWith(second.DeviceHostName, again.Single(d => d.Address == second.Address).Device.HostName);
            Assert.Equal(2, again.Where(ours).Select(d => d.DisplayName).Distinct().Count());
            // Exactly one listed entry is current, and it is the last one picked.
            Assert.Equal(second.Address, again.Single(d => d.Device.IsCurrentDevice).Address);
            // the invitation names the printer's model
            Assert.StartsWith(string.Format(ResourceModule.GetRegisteredInstance(ResourceModuleId.ShareTarget).GetString("Invitation.Text"), PrinterStandIn.MakeAndModel), shared?[0]);
        }

        [Fact]
        public void SearchingByAddress_ABadOneShowsThePickersErrorText_OneWhereAPrinterAnswersShowsItsHostName()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            using var printer = PrinterStandIn.Start(discovery: true);
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string shown = null, expected = null, found = null;
            bool[] hiddenBefore = null, hiddenWithError = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user opens the picker, types an address that names no printer and presses Return
                var main = WaitForMainView(windowsBefore);
                // A predicate that accepts anything, even an empty list, only waits for the
                // picker's collection view.
                Picker(main, p => true, out var devices);
                var search = OnMain(() => FindView<NSSearchField>(main.SubviewController.View));
                // the picker's message row and its error icon
                var row = OnMain(() => new NSView[] { search.Superview.Subviews.OfType<NSTextField>().First(t => !(t is NSSearchField)), search.Superview.Subviews.OfType<NSImageView>().First(v => !(v is ProgressIndicator)) });
                // Both must be hidden before any search.
                hiddenBefore = OnMain(() => row.Select(v => v.Hidden).ToArray());
                // Setting the text and clicking the field submits it as Return would.
                NSApplication.SharedApplication.InvokeOnMainThread(() => { search.StringValue = "no-such-printer.invalid"; search.PerformClick(search); });
                expected = ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker).GetString("SearchErrorId/Text");
                // Waits for a text field beside the search field to show the DevicePicker
                // SearchErrorId text.
                shown = WaitFor(() => OnMain(() => search.Superview.Subviews.OfType<NSTextField>().FirstOrDefault(t => !(t is NSSearchField) && t.StringValue == expected)?.StringValue));
                hiddenWithError = OnMain(() => row.Select(v => v.Hidden).ToArray());
                // then this machine's name, where the printer answers (the picker takes the first Return after a search as
                // that search's end, the next one searches): the field shows the printer's own host name
                NSApplication.SharedApplication.InvokeOnMainThread(() => { search.StringValue = "localhost"; search.PerformClick(search); search.PerformClick(search); });
                found = WaitFor(() => OnMain(() => search.StringValue == PrinterStandIn.HostName ? search.StringValue : null));
            }));
            Assert.Null(error);
            Assert.False(string.IsNullOrEmpty(shown));
            Assert.Equal(new[] { true, true }, hiddenBefore);
            Assert.Equal(new[] { false, false }, hiddenWithError);
            Assert.NotNull(found);
        }

        [Fact]
        public void PrinterIsntListed_OpensTheAddPrinterSheet_ItsSearchShowsTheError_FindingThePrinterClosesItAndThePickerListsIt()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            using var printer = PrinterStandIn.Start(discovery: true);
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            IResourceInstance texts = null;
            string title = null, errorText = null;
            AddPrinterViewController closed = null, again = null;
            List<PickerDeviceModel> listed = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user opens the picker and, once its discovery has ended, clicks the link under its list
                var main = WaitForMainView(windowsBefore);
                Picker(main, p => true, out var devices);
                // The link is used only once the picker's discovery has ended.
                var picker = WaitFor(() => OnMain(() => main.SubviewController is PickerViewController p && !p.Discovering ? p : null));
                texts = ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
                // Calls the link's click handler on the main thread; it is kept as a local
                // function so it can be clicked again after the sheet closes.
                void ClickLink() => NSApplication.SharedApplication.InvokeOnMainThread(() => Outlet<HyperLinkText>(picker, "SetupNewButton").HyperLink_Click(null, EventArgs.Empty));
                ClickLink();
                var sheet = WaitFor(() => OnMain(() => picker.PresentedViewControllers.OfType<AddPrinterViewController>().FirstOrDefault()));
                title = OnMain(() => Outlet<NSTextField>(sheet, "TitleText").StringValue);
                // an address where no printer answers, then the stand-in printer's
                void Search(string address) => NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    // Fills the address field, then clicks Search, both on the main thread.
                    Outlet<NSTextField>(sheet, "EntryTextField").StringValue = address;
                    Outlet<BlueButtonWithText>(sheet, "SearchButton").PerformClick(null);
                });
                Search("no-such-printer.invalid");
                // The status text must be visible and hold the picker's SearchErrorId text.
                errorText = WaitFor(() => OnMain(() => Outlet<NSTextField>(sheet, "StatusText") is var t && !t.Hidden && t.StringValue == texts.GetString("SearchErrorId/Text") ? t.StringValue : null));
                Search(printer.IpAddress);
                // The sheet counts as closed when the picker presents nothing; it is returned so
                // the wait gets a non-null value.
                closed = WaitFor(() => OnMain(() => picker.PresentedViewControllers.Length == 0 ? sheet : null));
                listed = WaitFor(() => OnMain(() => devices.GetIndexPathsForVisibleItems().ToArray<NSIndexPath>().Select(i => Item(devices, i)).Where(d => d != null).ToList() is var l && l.Any() ? l : null));
                // once closed, the link opens the sheet again
                ClickLink();
                again = WaitFor(() => OnMain(() => picker.PresentedViewControllers.OfType<AddPrinterViewController>().FirstOrDefault()));
            }));
            Assert.Null(error);
            // The sheet's title is the picker's PrinterNotListed.Content text.
            Assert.Equal(texts.GetString("PrinterNotListed.Content"), title);
            Assert.NotNull(errorText);
            Assert.NotNull(closed);
            Assert.Equal(printer.Address, listed.Single().Address);
            Assert.NotNull(again);
        }

        /// <summary>
        /// Checks that after the sheet is dismissed and presented again, one click on its link
        /// raises LaunchOobeEvent exactly once.
        /// </summary>
        [Fact]
        public void AddPrinterSheetShownAgain_ItsLinkStartsSetUpOnce()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            // -1 tells a count never read from a count of zero.
            int launched = -1;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                var picker = WaitFor(() => OnMain(() => main.SubviewController as PickerViewController));
                NSApplication.SharedApplication.InvokeOnMainThread(() => Outlet<HyperLinkText>(picker, "SetupNewButton").HyperLink_Click(null, EventArgs.Empty));
                var sheet = WaitFor(() => OnMain(() => picker.PresentedViewControllers.OfType<AddPrinterViewController>().FirstOrDefault()));
                // the sheet is hidden and shown again, then the user clicks the link under its search
                launched = OnMain(() =>
                {
                    // Subscribing, dismissing, re-presenting and clicking run in one main-thread
                    // call, so count holds only this click's launches.
                    int count = 0;
                    sheet.LaunchOobeEvent += (s, e) => count++;
                    picker.DismissViewController(sheet);
                    picker.PresentViewControllerAsSheet(sheet);
                    Outlet<HyperLinkText>(sheet, "LaunchOobeLink").HyperLink_Click(null, EventArgs.Empty);
                    return count;
                });
            }));
            Assert.Null(error);
            Assert.Equal(1, launched);
        }

        /// <summary>
        /// Points discovery at a socket of the test's own and checks that the picker turns its
        /// spinner while it searches and shows its no-printers message once discovery ends.
        /// </summary>
        [Fact]
        public void WithNoPrinterFoundThePickerSaysSo()
        {
            // discovery asks a socket of the test's own, where no printer answers (other tests' printers answer on the shipped end points)
            using var nowhere = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            string silent = nowhere.Client.LocalEndPoint.ToString();
            using var cloud = CloudStandIn.Start();
            // Both shipped discovery end points are redirected to the silent socket.
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress).Replace("127.0.0.1:5353", silent).Replace("127.0.0.1:3702", silent));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            bool hiddenWhileSearching = false;
            NSTextField message = null;
            ProgressIndicator spinner = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user opens the picker; once discovery ends with nothing found, its message shows
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                // The message is found by its literal text; FirstOrDefault gives null until the
                // picker's view holds it.
                message = WaitFor(() => OnMain(() => (main.SubviewController as PickerViewController)?.View.Subviews.OfType<NSTextField>().FirstOrDefault(t => t.StringValue == "No printers found")));
                // Read straight after it is found, while discovery is still running, and asserted
                // hidden.
                hiddenWhileSearching = OnMain(() => message.Hidden);
                // its spinner turns while it discovers
                spinner = WaitFor(() => OnMain(() => FindView<ProgressIndicator>(message.Superview) is ProgressIndicator p && !p.Hidden && message.Hidden ? p : null));
                // Waits, with a longer limit, for discovery to end and the message to show.
                WaitFor(() => OnMain(() => message.Hidden ? null : message), 45);
            }));
            Assert.Null(error);
            Assert.True(hiddenWhileSearching);
            Assert.NotNull(spinner);
            Assert.False(message.Hidden);
            // By the time the message shows, the spinner must be hidden.
            Assert.True(spinner.Hidden);
        }

        /// <summary>
        /// Reads the item's RepresentedObject as the item wrapper and answers its device model;
        /// null when there is no item at that path or it wraps something else.
        /// </summary>
        private static PickerDeviceModel Item(NSCollectionView collection, NSIndexPath path) =>
            (collection.GetItem(path)?.RepresentedObject as BelleLix.ItemViewModel<PickerDeviceModel, PickerCollectionViewItemViewModel>)?.ItemObject;

        /// <summary>The printers the picker lists once the toolbar's Add opened it and <paramref name="done"/> holds.</summary>
        private static List<PickerDeviceModel> Picker(Gotham_Mac.ViewController main, Func<List<PickerDeviceModel>, bool> done, out NSCollectionView collection)
        {
            // Add is pressed on every call, so each call opens the picker again.
            NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
            NSCollectionView devices = null;
            var items = WaitFor(() => OnMain(() =>
            {
                // devices is set again on every poll, so the collection handed out is the one from
                // the read that passed.
                devices = main.SubviewController is PickerViewController picker ? FindView<NSCollectionView>(picker.View) : null;
                var found = devices?.GetIndexPathsForVisibleItems().ToArray<NSIndexPath>().Select(i => Item(devices, i)).Where(d => d != null).ToList();
                // Null keeps WaitFor polling; an empty list passes only when done accepts it.
                return found != null && done(found) ? found : null;
            }));
            // The out parameter is set after the wait, as C# does not let a lambda capture an out
            // parameter.
            collection = devices;
            return items;
        }
    }
}
