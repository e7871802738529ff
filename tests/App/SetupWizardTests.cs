using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppKit;
using DevicePicker;
using Foundation;
using Gotham_CustomControls;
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
                while (steps.Count > 0 && WaitFor(() => OnMain(() => Press(main, steps.Peek(), shown, printer.Port)), 90) != null)
                    steps.Dequeue();
            });
            Assert.Null(error);
            // the wizard's Home, then the alert's Exit, leads home; the printer picked again starts the wizard anew
            Assert.Equal(new[] { "Picker", "Initialize", "NetworkSummary", "HomePage", "Picker", "Initialize", "NetworkSummary", "ChoiceScreen", "SetRegionLanguage", "UpdateSecurity", "FirmwareUpdate", "Pairing", "InstallPrinter" }, shown);
            Assert.Empty(steps);
            // the driver install page's Exit ends the program
            Assert.True(ended);
            // the printer's internet check, the language picked, the firmware check and the update it offered, the pairing code printed, the pairing skipped
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/IoMgmt/InternetDiagnostics");
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/DevMgmt/ProductConfigDyn.xml" && r.Body.Contains(">de<"));
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/FirmwareUpdate/WebFWUpdate/State" && r.Body.Contains(">pending<"));
            Assert.Contains(printer.SettingsReceived, r => r.Body == "{\"reportId\":\"pairingCode\"}");
            Assert.Contains(printer.SettingsReceived, r => r.Body == "{\"hideSkipPairingOnFrontPanel\":false}");
        }

        /// <summary>Does the step once its page shows what it needs; answers null until then.</summary>
        private static string Press(Gotham_Mac.ViewController main, (string Page, string Press) step, List<string> shown, int port)
        {
            var wizard = main.SubviewController as global::Oobe.OobeWizardViewController;
            string page = (wizard != null ? wizard.SubviewController : main.SubviewController)?.GetType().Name.Replace("ViewController", "");
            if (page != null && shown.LastOrDefault() != page && (shown.Count > 0 || page == step.Page))
                shown.Add(page);
            var alert = main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault();
            if (page != step.Page || (alert != null) != step.Press.StartsWith("alert"))
                return null;
            if (alert != null)
            {
                alert.GetButton(int.Parse(step.Press.Substring(6))).PerformClick(null);
                return page;
            }
            if (step.Press == "Add" || step.Press == "Home")
            {
                _ = main.HandleToolbarCommand(null, step.Press);
                return page;
            }
            if (step.Press == "printer")
            {
                // the user clicks this printer among those that discovery lists
                var devices = FindView<NSCollectionView>(main.SubviewController.View);
                var path = devices?.GetIndexPathsForVisibleItems().ToArray<NSIndexPath>().FirstOrDefault(i =>
                    (devices.GetItem(i)?.RepresentedObject as BelleLix.ItemViewModel<PickerDeviceModel, PickerCollectionViewItemViewModel>)?.ItemObject.Address.EndsWith(":" + port) == true);
                if (path == null)
                    return null;
                devices.ClickItems(new NSSet<NSIndexPath>(path));
                return page;
            }
            if (step.Press.EndsWith("PopupId"))
            {
                // the user opens the page's pop-up and chooses the item after the one shown (the last is the hint)
                var popup = WithIdentifier(wizard.SubviewController.View, step.Press) as NSPopUpButton;
                if (popup == null || popup.Hidden || !popup.Enabled || popup.ItemCount < 3)
                    return null;
                popup.Menu.PerformActionForItem((popup.IndexOfSelectedItem + 1) % (popup.ItemCount - 1));
                return page;
            }
            var button = step.Press == "Right" ? wizard.WizardRightButton : step.Press == "Middle" ? wizard.WizardMiddleButton : step.Press == "Left" ? wizard.WizardLeftButton : null;
            bool visible = step.Press == "Right" ? wizard.RightButtonVisible : step.Press == "Middle" ? wizard.MiddleButtonVisible : wizard.LeftButtonVisible;
            if (button == null)
                // a choice on the page: the user clicks its box
                ((NSView)wizard.SubviewController.GetType().GetProperty(step.Press, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wizard.SubviewController)).GestureRecognizers[0].Recognize();
            else if (visible && button.Enabled)
                button.PerformClick(null);
            else
                return null;
            return page;
        }

        private static NSView WithIdentifier(NSView view, string identifier) =>
            view?.Identifier == identifier ? view : view?.Subviews.Select(v => WithIdentifier(v, identifier)).FirstOrDefault(v => v != null);
    }
}
