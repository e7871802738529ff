using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using Tests.ExtDev;
using Xunit;

namespace Tests.ExtOws
{
    /// <summary>
    /// The account pages that DashboardViewController opens, built and initialized as it does,
    /// with the cloud base address of the developer settings.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class AccountPagesTests
    {
        [Fact]
        public async Task AccountDashboardPageOpensTheDashboardOfTheCloud()
        {
            using (var settings = new SettingsFixture())
            {
                var devSettings = new DeveloperSettings();
                await devSettings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, "http://127.0.0.1:9");
                CommonConventionsPerServer.Init(devSettings, new SystemInfo(), false);
                var vm = new HpAccountDashboardVm(new LogHelper(devSettings), devSettings, null, settings.AppSettings, new HPSystemUtilities());

                Assert.True(await vm.Init(null, null, null, null, devSettings));
                Assert.Equal("http://127.0.0.1:9/web/account/dashboard/", vm.JWebPageUri);
                Assert.False(vm.WaitingForData);

                // An address given by the caller is shown instead.
                vm.ExternalUrl = "http://127.0.0.1:9/web/account/orders";
                Assert.True(await vm.Init(null, null, null, null, devSettings));
                Assert.Equal("http://127.0.0.1:9/web/account/orders", vm.JWebPageUri);
            }
        }
    }
}
