using System.Collections.Generic;
using System.Linq;
using AppKit;
using DeviceAuthentication;
using Gotham_Mac;
using HPResourceInstance.Abstractions;
using Stubs.Cloud;
using Stubs.Printer;
using Xunit;

namespace Tests.App
{
    /// <summary>The printer's PIN prompt, from Main, when set-up writes to a printer that wants its PIN.</summary>
    [Collection("DeveloperSettings.Default")]
    public class DeviceAuthenticationPromptTests : AppRun
    {
        const string Pin = "12345678";

        /// <summary>
        /// Waits for a PIN prompt other than <paramref name="before"/>, types the PIN in it and
        /// submits it; answers the prompt and the error it showed.
        /// </summary>
        static (AuthPinViewController, string) Enter(ViewController main, string pin, AuthPinViewController before = null)
        {
            var prompt = WaitFor(() => OnMain(() => main.PresentedViewControllers.OfType<AuthPinViewController>().FirstOrDefault(p => p != before)), 60);
            Assert.NotNull(prompt);
            return (prompt, OnMain(() =>
            {
                string shown = Outlet<NSTextField>(prompt, "IncorrectPinTextView").StringValue;
                var field = Outlet<NSSecureTextField>(prompt, "PinText");
                field.StringValue = pin;
                field.TextDidChange(null);
                var submit = Outlet<NSButton>(prompt, "ContinueBtn");
                Assert.True(submit.Enabled);
                submit.PerformClick(null);
                return shown;
            }));
        }

        [Fact]
        public void SettingUpAPrinterWithAPin_AsksForIt_AWrongPinAgainWithItsError_TheRightOneIsTaken()
        {
            using var printer = PrinterStandIn.Start(discovery: true, pin: Pin);
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            string errorShown = null;
            string[] shown = null, expected = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                // the user picks the printer from the toolbar's Add and goes through set-up to the firmware page
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                var pages = new List<string>();
                foreach (var step in new[] { ("Picker", "printer"), ("NetworkSummary", "Right"), ("ChoiceScreen", "ChoiceScreenPairingBox"), ("ChoiceScreen", "Right"),
                    ("SetRegionLanguage", "Right"), ("UpdateSecurity", "Right"), ("UpdateSecurity", "alert 1") })
                    Assert.NotNull(WaitFor(() => OnMain(() => Press(main, step, pages, printer.Port)), 60));

                // its firmware check is a write that the printer takes with its PIN only: a wrong one, then the right one
                var (wrong, _) = Enter(main, "0000");
                (_, errorShown) = Enter(main, Pin, wrong);
                shown = OnMain(() => new[] { Outlet<NSTextField>(wrong, "TitleView").StringValue, Outlet<NSTextField>(wrong, "DescriptionView").StringValue,
                    Outlet<NSImageView>(wrong, "StickerViewItem").Image?.GetType().Name, Outlet<NSImageView>(wrong, "LockImageView").Image?.GetType().Name });
                var texts = ResourceModule.GetRegisteredInstance(ResourceModuleId.DeviceAuthenticationVM);
                expected = new[] { texts.GetString("PinTitle.Text"), texts.GetString("PinDetail.Text"), nameof(NSImage), nameof(NSImage) };
                WaitFor(() => printer.SettingsReceived.ToArray().Any(r => r.Path == "/FirmwareUpdate/WebFWUpdate/State") ? printer : null);
            }));
            Assert.Null(error);
            Assert.Equal("Incorrect PIN", errorShown);
            Assert.Equal(expected, shown);
            Assert.All(expected, Assert.NotNull);
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/FirmwareUpdate/WebFWUpdate/State");
        }
    }
}
