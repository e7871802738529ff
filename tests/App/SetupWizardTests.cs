using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppKit;
using DevicePicker;
using Foundation;
using Gotham_CustomControls;
using ObjCRuntime;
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
        public void PickingThePrinterWalksTheSetUpPagesToTheDriverInstall()
        {
            using var printer = PrinterStandIn.Start(discovery: true);
            using var cloud = CloudStandIn.Start();
            // the printer takes mandatory firmware updates only, and has none to take
            printer.Resources["/FirmwareUpdate/WebFWUpdate/State"] = printer.Resources["/FirmwareUpdate/WebFWUpdate/State"].Replace("optional", "mandatory");
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            var shown = new List<string>();
            // what the user does on each page, in turn: a button of the wizard, a choice on the page or an alert's button
            var steps = new Queue<(string Page, string Press)>(new[]
            {
                ("NetworkSummary", "Right"), ("ChoiceScreen", "ChoiceScreenPairingBox"), ("ChoiceScreen", "Right"), ("SetRegionLanguage", "Right"),
                ("UpdateSecurity", "Right"), ("UpdateSecurity", "alert 1"), ("Pairing", "Right"), ("Pairing", "Left"), ("Pairing", "alert 1"),
                ("InstallPrinter", "Middle"), ("InstallPrinter", "alert 2"),
            });

            bool ended = RunMain(false, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                NSApplication.SharedApplication.InvokeOnMainThread(() => _ = main.HandleToolbarCommand(null, "Add"));
                var ours = WaitFor(() => OnMain(() =>
                {
                    var devices = main.SubviewController is PickerViewController picker ? FindView<NSCollectionView>(picker.View) : null;
                    var path = devices?.GetIndexPathsForVisibleItems().ToArray<NSIndexPath>().FirstOrDefault(i =>
                        (devices.GetItem(i)?.RepresentedObject as BelleLix.ItemViewModel<PickerDeviceModel, PickerCollectionViewItemViewModel>)?.ItemObject.Address.EndsWith(":" + printer.Port) == true);
                    return path == null ? null : (Action)(() => devices.ClickItems(new NSSet<NSIndexPath>(path)));
                }));
                if (ours != null)
                    NSApplication.SharedApplication.InvokeOnMainThread(ours);
                while (ours != null && steps.Count > 0 && WaitFor(() => OnMain(() => Press(main, steps.Peek(), shown)), 60) != null)
                    steps.Dequeue();
            });
            Assert.Null(error);
            Assert.Equal(new[] { "Initialize", "NetworkSummary", "ChoiceScreen", "SetRegionLanguage", "UpdateSecurity", "FirmwareUpdate", "Pairing", "InstallPrinter" }, shown);
            Assert.Empty(steps);
            // the driver install page's Exit ends the program
            Assert.True(ended);
            // the printer's internet check, the firmware check, the pairing code printed, the pairing skipped
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/IoMgmt/InternetDiagnostics");
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/FirmwareUpdate/WebFWUpdate/State");
            Assert.Contains(printer.SettingsReceived, r => r.Body == "{\"reportId\":\"pairingCode\"}");
            Assert.Contains(printer.SettingsReceived, r => r.Body == "{\"hideSkipPairingOnFrontPanel\":false}");
        }

        /// <summary>Presses the step's button once its page shows it; answers null until then.</summary>
        private static string Press(Gotham_Mac.ViewController main, (string Page, string Press) step, List<string> shown)
        {
            var wizard = main.SubviewController as global::Oobe.OobeWizardViewController;
            string page = wizard?.SubviewController?.GetType().Name.Replace("ViewController", "");
            if (page != null && shown.LastOrDefault() != page)
                shown.Add(page);
            var alert = main.PresentedViewControllers.OfType<CustomAlertViewController>().FirstOrDefault();
            if (page != step.Page || (alert != null) != step.Press.StartsWith("alert"))
                return null;
            if (alert != null)
            {
                alert.GetButton(int.Parse(step.Press.Substring(6))).PerformClick(null);
                return page;
            }
            var button = step.Press == "Right" ? wizard.WizardRightButton : step.Press == "Middle" ? wizard.WizardMiddleButton : step.Press == "Left" ? wizard.WizardLeftButton : null;
            bool visible = step.Press == "Right" ? wizard.RightButtonVisible : step.Press == "Middle" ? wizard.MiddleButtonVisible : wizard.LeftButtonVisible;
            if (button == null)
                // a choice on the page: the user clicks its box
                ((NSView)wizard.SubviewController.GetType().GetProperty(step.Press, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wizard.SubviewController)).GestureRecognizers[0].Recognize();
            else if (visible && button.Enabled)
                NSApplication.SharedApplication.SendAction(new Selector("On" + step.Press + "Button_Click:"), wizard, button);
            else
                return null;
            return page;
        }
    }
}
