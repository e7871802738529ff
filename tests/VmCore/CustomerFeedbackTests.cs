/*
 * Drives CustomerFeedbackViewModel with a stub IConnectionHelper whose internet and network checks
 * return one given availability. The "CustomerFeedbackComplete" app setting is deleted before each
 * test. With the internet, sending is enabled only once both ratings are selected and ShowThankYou
 * is raised. A later view model then finds feedback complete and keeps sending disabled. Without
 * the internet, ShowInternetError is raised, no thanks are shown and completion is not stored.
 */
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.CustomerFeedback;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Xunit;

namespace Tests.VmCore
{
    [Collection("DeveloperSettings.Default")]
    public class CustomerFeedbackTests
    {
        /// <summary>A computer with or without a way to the internet.</summary>
        private class Internet : IConnectionHelper
        {
            /// <summary>
            /// The one answer for every internet and network check; USB checks always answer false.
            /// </summary>
            private readonly bool _available;
            public Internet(bool available) { _available = available; }
            public bool IsInternetAvailable(string url = "") => _available;
            public bool IsValidIpAddress(string address) => true;
            public Task<bool> VerifyRemoteConnection(string address, bool retry, int port) => Task.FromResult(_available);
            public Task<bool> VerifyNetworkConnection(DiscoveredDevice device, bool retry = false) => Task.FromResult(_available);
            public Task<bool> VerifyUsbConnection(DiscoveredDevice device) => Task.FromResult(false);
            public Task<bool> VerifyDeviceConnection(DiscoveredDevice device, bool retry = false) => Task.FromResult(_available);
            public Task<bool> VerifyNetworkConnection(DeviceDataContract device, bool retry = false) => Task.FromResult(_available);
            public Task<bool> VerifyUsbConnection(DeviceDataContract device) => Task.FromResult(false);
            public Task<bool> VerifyDeviceConnection(DeviceDataContract device, bool retry = false) => Task.FromResult(_available);
        }

        private static Task ForgetFeedback()
        {
            // Uses the running program's developer settings, or new ones when there are none, to
            // remove the completion flag from SETTINGS_XML.
            var settings = new AppSettings(new AppStorage(new HPFileSystem(DeveloperSettings.Default ?? new DeveloperSettings(), null), null));
            return settings.DeleteAppSetting(CustomerFeedbackViewModel.SETTINGS_XML, "CustomerFeedbackComplete");
        }

        [Fact]
        public async Task Feedback_IsSentOnceBothRatingsAreGiven_AndNotOfferedAgain()
        {
            await ForgetFeedback();
            // The finally block removes the completion stored by sending even when an assertion
            // fails.
            try
            {
                var vm = new CustomerFeedbackViewModel(null, new Internet(true), new SystemInfo(), null);
                Assert.False(await vm.IsFeedbackAlreadyComplete());
                vm.NPSValue = 9;
                vm.NPSSelected = true;
                // One rating alone leaves sending disabled.
                Assert.False(vm.EnableSendFeedback);
                vm.EaseOfUseValue = "Easy";
                vm.EaseOfUseSelected = true;
                Assert.True(vm.EnableSendFeedback);

                var thanked = new TaskCompletionSource<bool>();
                // The test waits for the ShowThankYou change rather than on SendFeedback itself.
                vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.ShowThankYou)) thanked.TrySetResult(vm.ShowThankYou); };
                // A 600-character comment is sent and expected to lead to the thank-you.
                vm.SendFeedback(new string('x', 600));
                Assert.True(await thanked.Task);
                Assert.False(vm.EnableSendFeedback);

                var later = new CustomerFeedbackViewModel(null, new Internet(true), new SystemInfo(), null);
                Assert.True(await later.IsFeedbackAlreadyComplete());
                // Selecting both ratings again does not enable sending once feedback is complete.
                later.NPSSelected = later.EaseOfUseSelected = true;
                Assert.False(later.EnableSendFeedback);
            }
            finally
            {
                await ForgetFeedback();
            }
        }

        [Fact]
        public async Task Feedback_WithoutTheInternet_ShowsTheErrorAndIsNotKept()
        {
            await ForgetFeedback();
            var vm = new CustomerFeedbackViewModel(null, new Internet(false), new SystemInfo(), null);
            var error = false;
            // Records whether ShowInternetError changed at any point while sending.
            vm.PropertyChanged += (s, e) => error |= e.PropertyName == nameof(vm.ShowInternetError);
            vm.NPSSelected = vm.EaseOfUseSelected = true;

            vm.SendFeedback("comment");

            Assert.True(error);
            Assert.False(vm.ShowThankYou);
            Assert.False(await vm.IsFeedbackAlreadyComplete());
        }
    }
}
