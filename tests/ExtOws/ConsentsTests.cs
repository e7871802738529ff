using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Agreements.Consents;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using Tests.ExtDev;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.ExtOws
{
    /// <summary>
    /// The consents of an app instance, asked of the consents service that the responder on
    /// 127.0.0.1 stands in for, at the cloud base address of the developer settings.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class ConsentsTests
    {
        /// <summary>
        /// Connection helper that reports the internet as reachable for any address and fails every
        /// device, network, USB and remote check.
        /// </summary>
        sealed class Online : IConnectionHelper
        {
            public bool IsInternetAvailable(string url = "") => true;
            public bool IsValidIpAddress(string address) => false;
            public Task<bool> VerifyRemoteConnection(string address, bool retry, int port) => Task.FromResult(false);
            public Task<bool> VerifyNetworkConnection(DiscoveredDevice device, bool retry = false) => Task.FromResult(false);
            public Task<bool> VerifyUsbConnection(DiscoveredDevice device) => Task.FromResult(false);
            public Task<bool> VerifyDeviceConnection(DiscoveredDevice device, bool retry = false) => Task.FromResult(false);
            public Task<bool> VerifyNetworkConnection(DeviceDataContract device, bool retry = false) => Task.FromResult(false);
            public Task<bool> VerifyUsbConnection(DeviceDataContract device) => Task.FromResult(false);
            public Task<bool> VerifyDeviceConnection(DeviceDataContract device, bool retry = false) => Task.FromResult(false);
        }

        [Fact]
        public async Task StoredAppInstanceAsksTheServiceAndKeepsTheConsentPages()
        {
            using (var settings = new SettingsFixture())
            using (var cloud = new CloudResponder())
            {
                var devSettings = new DeveloperSettings();
                await devSettings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                CommonConventionsPerServer.Init(devSettings, new SystemInfo(), false);
                // The first answer is refused as a bad request; the consents are then asked for by country.
                var calls = 0;
                // The counter is shared by both requests: call 1 gets 400 with an empty object,
                // and every later call gets the consents answer with relative page paths.
                cloud.Answer("/hpc3/api/v1/consents/urls", _ => ++calls == 1 ? (400, "{}") :
                    (200, "{\"showConsents\":true,\"userConsentUrl\":\"/consents/app\",\"printerConsentUrl\":\"/consents/printer\"}"));
                var helper = new ContentCommonHelper(settings.AppSettings, "1.0") { AppSettingsXml = "HPSmartSettings.xml" };
                Assert.True(await helper.SaveSetting("AlpacaId", "app-1"));

                var vm = new ConsentsVm(new HPHttpProvider(), new SystemInfo(), settings.AppSettings, null);
                // InitializeSettings returns the app instance id it read from the saved setting,
                // here app-1.
                Assert.Equal("app-1", await vm.InitializeSettings("1.0", "HPSmartSettings.xml", new Online(), helper));
                bool show = false;
                string page = null;
                // The two callbacks receive whether to show consents and the user consent page;
                // ShouldShowConsents itself returns true in this run.
                Assert.True(await vm.ShouldShowConsents(false, false, v => show = v, v => page = v));

                Assert.True(show);
                // The page is the base address, then /hpc3, then the relative userConsentUrl
                // /consents/app from the answer.
                Assert.Equal(cloud.BaseUrl + "/hpc3/consents/app", page);
                Assert.Equal(2, cloud.Requests.Count);
                // Request 0 is the refused one and carries no country; request 1 carries both the
                // app instance id and a country.
                Assert.DoesNotContain("country=", cloud.Requests[0].Request);
                Assert.Contains("appInstanceId=app-1", cloud.Requests[1].Request);
                Assert.Contains("country=", cloud.Requests[1].Request);
                // The printerConsentUrl is stored as given, without the base address, under
                // PrinterUsageConsentUrlSetting through the same helper that saved the id.
                Assert.Equal("/consents/printer", (await helper.GetSetting("PrinterUsageConsentUrlSetting"))?.SettingValue);
            }
        }
    }
}
