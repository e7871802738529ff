/*
 * Drives the toolbar's account button through a whole session inside the running program. It opens
 * the sheet, signs in, reads the name shown, signs out and closes the sheet. Then, with the main
 * thread cut off from the network, it checks that the same button raises the program's alert, and
 * cancels it. UI objects are read only through OnMain and clicked only through InvokeOnMainThread.
 * Each wait is given a lambda that returns null until its step has landed. Results are kept in
 * locals and asserted after RunMain returns.
 */
using System.Linq;
using AppKit;
using Foundation;
using Gotham_CustomControls;
using Gotham_Mac;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Auth;
using Stubs.Cloud;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.App
{
    /// <summary>The toolbar's account sheet, from Main, with the sign-in stand-in.</summary>
    [Collection("DeveloperSettings.Default")]
    public class SignInTests : AppRun
    {
        [Fact]
        public void TheToolbarsSignInSheet_SignsInNamesTheUserAndSignsOut_WithNoNetworkTheProgramsAlertShows()
        {
            using var cloud = CloudStandIn.Start();
            using var signIn = new SignInStandIn(SignInStandIn.PersonalTenant + ":personal:Seven");
            // Both local addresses in the shipped settings are pointed at the cloud and sign-in
            // servers started above, so the program talks to them.
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress).Replace("http://127.0.0.1:5100", signIn.BaseUrl));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string named = null, alertTitle = null;
            bool signedInThen = false, signedOutThen = false;
            // Starts at -1, so the later check for 0 also proves that LeaveTheNetwork ran.
            int unshared = -1;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                var account = OnMain(() => Outlet<NSButton>(main.View.Window.WindowController, "LogUserButton"));
                // the user clicks the toolbar's account button: signed out, the sheet offers to sign in
                NSApplication.SharedApplication.InvokeOnMainThread(() => account.PerformClick(null));
                var sheet = WaitFor(() => OnMain(() => main.PresentedViewControllers.OfType<LoginViewController>().FirstOrDefault()));
                NSApplication.SharedApplication.InvokeOnMainThread(() => Outlet<NSButton>(sheet, "SignInButton").PerformClick(null));
                // signed in, the sheet names the user
                named = WaitFor(() => OnMain(() => Outlet<NSTextField>(sheet, "UserNameText") is var name && !name.Hidden ? name.StringValue : null));
                signedInThen = LogonServiceActive.Instance.AccessCode != null;
                NSApplication.SharedApplication.InvokeOnMainThread(() => Outlet<NSButton>(sheet, "SignOutButton").PerformClick(null));
                // Waits for the sign-in button to show again, the sheet's signed-out state, before
                // the access code is checked.
                WaitFor(() => OnMain(() => Outlet<NSButton>(sheet, "SignInButton").Hidden ? null : sheet));
                signedOutThen = LogonServiceActive.Instance.AccessCode == null;
                // Presses the button found in the sheet's last subview; the next wait passes only
                // once the sheet is no longer presented.
                NSApplication.SharedApplication.InvokeOnMainThread(() => FindView<NSButton>(sheet.View.Subviews.Last()).PerformClick(null));
                WaitFor(() => OnMain(() => main.PresentedViewControllers.Contains(sheet) ? null : main));
                // with no network (the main thread in a network namespace of its own), the button shows the program's alert
                NSApplication.SharedApplication.InvokeOnMainThread(() => unshared = LeaveTheNetwork());
                NSApplication.SharedApplication.InvokeOnMainThread(() => account.PerformClick(null));
                var alert = WaitFor(() => OnMain(() => main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault()));
                alertTitle = alert.AlertArgs.Title;
                // which the user cancels
                NSApplication.SharedApplication.InvokeOnMainThread(() => alert.GetButton(2).PerformClick(null));
                WaitFor(() => OnMain(() => main.PresentedViewControllers.Contains(alert) ? null : main));
            }));
            Assert.Null(error);
            Assert.True(signedInThen);
            Assert.Equal("Test User", named);
            Assert.True(signedOutThen);
            Assert.Equal(0, unshared);
            // The title is compared with the printer-control resource string itself, so the check
            // holds in whatever language is loaded.
            Assert.Equal(ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterControl).GetString("LoginUnavailableTitle"), alertTitle);
        }
    }
}
