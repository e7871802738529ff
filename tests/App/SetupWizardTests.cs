using System.Collections.Generic;
using System.Linq;
using AppKit;
using Stubs.Cloud;
using Stubs.Printer;
using Xunit;

namespace Tests.App
{
    /// <summary>Setting up a printer from the toolbar's Add, from Main: the wizard's pages as the user goes through them.</summary>
    [Collection("DeveloperSettings.Default")]
    public class SetupWizardTests : AppRun
    {
        [Fact]
        public void GoingHomeFromTheWizardShowsHome_PickingThePrinterAgainWalksTheSetUpPagesToTheDriverInstall()
        {
            using var printer = PrinterStandIn.Start(discovery: true);
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            var shown = new List<string>();
            var pressed = new List<string>();
            string ipShown = null;
            // what the user does on each page, in turn: the toolbar's Add or Home, the printer in the picker, a button
            // of the wizard, a choice on the page, another language in the page's pop-up or an alert's button
            var steps = new Queue<(string Page, string Press)>(new[]
            {
                ("Picker", "printer"), ("NetworkSummary", "Home"), ("NetworkSummary", "alert 1"), ("HomePage", "Add"), ("Picker", "printer"),
                ("NetworkSummary", "Right"), ("ChoiceScreen", "ChoiceScreenPairingBox"), ("ChoiceScreen", "Right"),
                ("SetRegionLanguage", "LanguagePopupId"), ("SetRegionLanguage", "alert 2"), ("SetRegionLanguage", "Right"),
                ("UpdateSecurity", "Right"), ("UpdateSecurity", "alert 1"), ("FirmwareUpdate", "Right"), ("Pairing", "Right"), ("Pairing", "Left"), ("Pairing", "alert 1"),
                ("InstallPrinter", "Middle"), ("InstallPrinter", "alert 2"),
            });

            bool ended = RunMain(false, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                while (steps.Count > 0 && WaitFor(() => OnMain(() =>
                {
                    // the network summary is used once its details are in (its Continue shows; while it waits for them it
                    // takes no Home), and what its IP address field shows then is kept
                    if (main.SubviewController is global::Oobe.OobeWizardViewController wizard && wizard.SubviewController is global::Oobe.SmbOnboarding.NetworkSummaryViewController summary)
                    {
                        if (wizard.WizardRightButton.Hidden)
                            return null;
                        ipShown = Outlet<NSTextField>(summary, "IpAddress").StringValue;
                    }
                    return Press(main, steps.Peek(), shown, printer.Port);
                }), 90) is string done)
                {
                    pressed.Add(done);
                    steps.Dequeue();
                }
            });
            Assert.Null(error);
            // the wizard's Home, then the alert's Exit, leads home; the printer picked again starts the wizard anew
            Assert.Equal(new[] { "Picker", "Initialize", "NetworkSummary", "HomePage", "Picker", "Initialize", "NetworkSummary", "ChoiceScreen", "SetRegionLanguage", "UpdateSecurity", "FirmwareUpdate", "Pairing", "InstallPrinter" }, shown);
            Assert.Empty(steps);
            // the wizard's buttons that show where one is pressed, by their titles: the Left button is hidden
            // until pairing shows its Skip there
            Assert.Equal(new[] { "NetworkSummary: Continue", "ChoiceScreen: Continue", "SetRegionLanguage: Continue", "UpdateSecurity: Enable", "FirmwareUpdate: Continue",
                "Pairing: Skip, Continue", "Pairing: Skip, Continue", "InstallPrinter: Install, Exit" }, pressed.Where(p => p.Contains(':')));
            // the network summary shows the printer's network: its IP address
            Assert.Equal(printer.IpAddress, ipShown);
            // the driver install page's Exit ends the program
            Assert.True(ended);
            // the printer's internet check, the language picked, the firmware check and the update it offered, the pairing code printed, the pairing skipped
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/IoMgmt/InternetDiagnostics");
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/DevMgmt/ProductConfigDyn.xml" && r.Body.Contains(">de<"));
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/FirmwareUpdate/WebFWUpdate/State" && r.Body.Contains(">pending<"));
            Assert.Contains(printer.SettingsReceived, r => r.Body == "{\"reportId\":\"pairingCode\"}");
            Assert.Contains(printer.SettingsReceived, r => r.Body == "{\"hideSkipPairingOnFrontPanel\":false}");
        }
    }
}
