using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using Xunit;

namespace Tests.VmCore
{
    public class DeviceAuthenticationTests
    {
        [Fact]
        public async Task Prompt_IsShownUntilAnswered_ARefusedPasswordIsAskedAgainAsARetry()
        {
            var auth = new DeviceAuthenticationVm();
            var shown = new List<string>();
            auth.PropertyChanged += (s, e) => { if (e.PropertyName.StartsWith("Show") && auth.IsAnyDialogShowing) shown.Add(e.PropertyName); };

            var first = auth.RequestAsync(nameof(auth.ShowPasswordUi));
            Assert.True(auth.ShowPasswordUi);
            Assert.False(auth.EnableButton);
            auth.Password = "secret";
            auth.ConfirmCommand.Execute(null);
            Assert.True(await first);
            Assert.False(auth.IsAnyDialogShowing);
            Assert.False(auth.Retrying);

            // The printer refused it: the same prompt again says so; cancel answers false and forgets.
            var second = auth.RequestAsync(nameof(auth.ShowPasswordUi));
            Assert.True(auth.Retrying);
            auth.CancelCommand.Execute(null);
            Assert.False(await second);
            Assert.Null(auth.Password);
            Assert.Equal(new[] { "ShowPasswordUi", "ShowPasswordUi" }, shown);
        }

        [Fact]
        public async Task Prompt_SuppressedAdminPassword_AndClearedSession_AnswerFalse()
        {
            var auth = new DeviceAuthenticationVm { SuppressAdminPasswordPrompt = true };
            DeviceAuthenticationRegister.Register(auth);

            Assert.False(await auth.RequestAsync(nameof(auth.ShowEnterAdminPasswordUi)));
            Assert.False(auth.IsAnyDialogShowing);

            var pin = auth.RequestAsync(nameof(auth.ShowPinLabelUi));
            Assert.True(new PageVm().DeviceAuthentication.ShowPinLabelUi);
            auth.ClearAuthenticationSession();
            Assert.False(await pin);
            Assert.False(auth.ShowPinLabelUi);
        }

        /// <summary>Any page view model reaches the registered prompts.</summary>
        private class PageVm : BindableBase
        {
        }
    }
}
