/*
 * Exercises DeviceAuthenticationVm: RequestAsync shows the prompt named by a Show property, and
 * its task answers true on confirm and false on cancel, on a suppressed prompt or on a cleared
 * session. The constructor registers the printer settings resource module, whose texts fill the
 * lock-out title and detail; the collection attribute runs the registry users one after another.
 * The last test starts a PUT to a local printer that wants an admin password, answers three wrong
 * passwords and checks that the lock-out prompt follows, that the write ends in 403, and that the
 * printer stores no settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using Stubs.Printer;
using Xunit;

namespace Tests.VmCore
{
    [Collection("ResourceModuleRegistry")]
    public class DeviceAuthenticationTests
    {
        public DeviceAuthenticationTests()
        {
            HPResourceInstance.Abstractions.ResourceModule.Register<PrinterSettingsResources.OSX.PrinterSettingsResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
        }

        [Fact]
        public async Task Prompt_IsShownUntilAnswered_ARefusedPasswordIsAskedAgainAsARetry()
        {
            var auth = new DeviceAuthenticationVm();
            var shown = new List<string>();
            // Records only changes made while a dialog is showing, so hiding a prompt is not
            // counted and each entry is one showing.
            auth.PropertyChanged += (s, e) => { if (e.PropertyName.StartsWith("Show") && auth.IsAnyDialogShowing) shown.Add(e.PropertyName); };

            // The task stays pending until the prompt is answered, which is why it is awaited only
            // after confirming.
            var first = auth.RequestAsync(nameof(auth.ShowPasswordUi));
            Assert.True(auth.ShowPasswordUi);
            // The button stays disabled while no password has been typed.
            Assert.False(auth.EnableButton);
            auth.Password = "secret";
            auth.ConfirmCommand.Execute(null);
            Assert.True(await first);
            Assert.False(auth.IsAnyDialogShowing);
            Assert.False(auth.Retrying);

            // The printer refused it: the same prompt again says so; cancel answers false and forgets.
            var second = auth.RequestAsync(nameof(auth.ShowPasswordUi));
            // Asking for the same prompt again after a confirmed answer marks it as a retry, so
            // the prompt can tell the user the password was refused.
            Assert.True(auth.Retrying);
            auth.CancelCommand.Execute(null);
            Assert.False(await second);
            Assert.Null(auth.Password);
            // Two entries means the password prompt was shown once for each request.
            Assert.Equal(new[] { "ShowPasswordUi", "ShowPasswordUi" }, shown);
        }

        [Fact]
        public async Task Prompt_SuppressedAdminPassword_AndClearedSession_AnswerFalse()
        {
            var auth = new DeviceAuthenticationVm { SuppressAdminPasswordPrompt = true };
            // Registering makes this instance the one that other view models reach, as the fresh
            // PageVm check below shows.
            DeviceAuthenticationRegister.Register(auth);

            Assert.False(await auth.RequestAsync(nameof(auth.ShowEnterAdminPasswordUi)));
            Assert.False(auth.IsAnyDialogShowing);

            var pin = auth.RequestAsync(nameof(auth.ShowPinLabelUi));
            Assert.True(new PageVm().DeviceAuthentication.ShowPinLabelUi);
            // Clearing the session answers the pending PIN request with false and hides its
            // prompt.
            auth.ClearAuthenticationSession();
            Assert.False(await pin);
            Assert.False(auth.ShowPinLabelUi);
        }

        [Fact]
        public async Task PrinterWantingItsAdminPassword_AsksForIt_AndAfterWrongTriesShowsItsLockOut()
        {
            using var printer = PrinterStandIn.Start(adminPassword: "secret");
            var auth = new DeviceAuthenticationVm();
            DeviceAuthenticationRegister.Register(auth);
            var device = new SmartAppDeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = PrinterStandIn.Host } });
            // The write is started and not awaited, so the prompts it raises can be answered below
            // while it waits.
            var write = new BaseProtocolProvider(null, () => new HPHttpProvider()).SendAsync(device, "PUT", DeviceResourcePaths.LedmFwUpdateConfig,
                DeviceResourcePaths.XmlContentType, Encoding.UTF8.GetBytes("<WebFWUpdateConfig/>"));

            // Polls up to 100 times at 50 ms intervals (about 5 s) for the prompt, then asserts
            // that it showed.
            async Task Shown(Func<bool> prompt)
            {
                for (int i = 0; i < 100 && !prompt(); i++)
                    await Task.Delay(50);
                Assert.True(prompt());
            }
            // Each wrong password brings the password prompt back; after the third, the lock-out
            // prompt appears instead.
            for (int i = 0; i < 3; i++)
            {
                await Shown(() => auth.ShowPasswordUi);
                auth.Password = "wrong";
                auth.ConfirmCommand.Execute(null);
            }
            await Shown(() => auth.ShowLockOutUi);
            // Read while the lock-out is showing, before cancel answers it.
            var lockOut = new[] { auth.TitleText, auth.DetailText };
            auth.CancelCommand.Execute(null);

            // The write ends with the printer's 403, and the printer records no settings.
            Assert.Equal(403, (await write).StatusCode);
            Assert.Empty(printer.SettingsReceived);
            // the lock-out says so in the printer settings' texts, with its icon
            Assert.Equal(new[] { "The printer is locked", "Too many wrong tries. The printer takes no more for a while; try again later." }, lockOut);
            Assert.NotNull(auth.ErrorIcon);
        }

        /// <summary>Any page view model reaches the registered prompts.</summary>
        private class PageVm : BindableBase
        {
        }
    }
}
