using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using DeviceAuthentication;
using DryIoc;
using Gotham_Common;
using Gotham_Mac;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using Stubs.Printer;
using Xunit;

namespace Tests.App
{
    /// <summary>The printer's PIN prompt, from Main, when a set-up step writes to a printer that wants its PIN.</summary>
    [Collection("DeveloperSettings.Default")]
    public class DeviceAuthenticationPromptTests : AppRun
    {
        const string Pin = "12345678";

        static T Outlet<T>(NSViewController prompt, string name) =>
            (T)prompt.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(prompt);

        /// <summary>
        /// Waits for a PIN prompt other than <paramref name="before"/>, types the PIN in it and
        /// submits it; answers the prompt and the error it showed.
        /// </summary>
        static (AuthPinViewController, string) Enter(ViewController main, string pin, AuthPinViewController before = null)
        {
            var prompt = WaitFor(() => OnMain(() => main.PresentedViewControllers.OfType<AuthPinViewController>().FirstOrDefault(p => p != before)));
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
        public void SetUpStepWritingToAPrinterWithAPin_AsksForIt_AWrongPinAgainWithItsError_TheRightOneFinishesTheStep()
        {
            UseShippedSettings();
            using var printer = PrinterStandIn.Start(pin: Pin);
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            PageId next = PageId.None;
            string errorShown = null;
            Task apply = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                // the firmware-update step of set-up for the printer picked, as its page joins it:
                // the program's devices, and the page hands its prompts to the main view
                var shell = new MacShellTitleBar();
                shell.NavigationEvent += (s, e) => next = e.Page;
                var helper = new OobeSetupHelper(null, null, null)
                {
                    ShellTitleBar = shell,
                    NavigationService = shell,
                    CurrentDevice = new SmartAppDeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = PrinterStandIn.Host, IsOnline = true } })
                };
                var step = new OobeAfuOptinViewModel(BaseViewController.TheContainer.Resolve<IDeviceManager>(), new LogHelper(null));
                step.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper, LaunchFrom = string.Empty });
                step.DeviceAuthentication.PropertyChanged += (s, e) => main.HandleSubViewCommandRequest(step,
                    new SubViewCommandArgs(SubViewCommand.DeviceAuth, new DeviceAuthCommandArgs(step.DeviceAuthentication, e.PropertyName, "AfuOptinViewController")));
                apply = step.ApplyAfuOptinSetting(true, false);

                var (wrong, _) = Enter(main, "0000");
                (_, errorShown) = Enter(main, Pin, wrong);
                apply.Wait(TimeSpan.FromSeconds(30));
            }));
            Assert.Null(error);
            Assert.True(apply.IsCompletedSuccessfully);
            Assert.Equal("Incorrect PIN", errorShown);
            Assert.Contains(printer.SettingsReceived, s => s.Path == "/FirmwareUpdate/WebFWUpdate/Config" && s.Body.Contains("AutomaticUpdate>enabled"));
            Assert.NotEqual(PageId.None, next);
        }
    }
}
