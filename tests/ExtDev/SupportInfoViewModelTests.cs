/*
 * Tests the support, help-center and software-download addresses that SupportInfoViewModel
 * produces against a CloudResponder. The selected printer, product number 2K4V0A, is held in a
 * DeviceManager built with no device operation. SupportVm builds each view model with a
 * RedirectingHttpProvider so that service calls reach the responder. OptIn writes the usage opt-in
 * under the same file and setting names the view model reads. Each test checks the address
 * returned and what the responder recorded, including the case where no request is sent at all.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.ExtensionsVm.SupportVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.ExtDev
{
    /// <summary>
    /// The support links of the help center, the main page and the activity center, built the way
    /// their screens build SupportInfoViewModel (settings HPSmartSettings.xml, AppUsageDataOptin).
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class SupportInfoViewModelTests : IDisposable
    {
        const string ServicePath = "/wcc-services/profile/devices/supportinfo";
        /// <summary>
        /// Expected whenever the service is not asked or gives no link.
        /// </summary>
        const string GeneralSupportPage = "http://www.vendor.example/support";

        readonly SettingsFixture _settings = new SettingsFixture();
        readonly CloudResponder _cloud = new CloudResponder();
        readonly AppSettings _appSettings;
        /// <summary>
        /// Every dependency is null; the tests set only its selected item.
        /// </summary>
        readonly DeviceManager<SmartAppDeviceDataContract> _deviceManager = new DeviceManager<SmartAppDeviceDataContract>(null, null, null, null, null, null, null);

        public SupportInfoViewModelTests()
        {
            _appSettings = _settings.AppSettings;
            _deviceManager.SelectedItem = new SmartAppDeviceDataContract { ModelName = "Printer 6000", ProductNumber = "2K4V0A" };
        }

        public void Dispose()
        {
            _cloud.Dispose();
            _settings.Dispose();
        }

        SupportInfoViewModel SupportVm(IHPLauncher launcher = null) =>
            new SupportInfoViewModel(_deviceManager, new RedirectingHttpProvider(_cloud.BaseUrl), _appSettings, launcher, null, null, new HPSystemUtilities())
            {
                AppSettingsXml = "HPSmartSettings.xml",
                OptInSettingName = "AppUsageDataOptin"
            };

        /// <summary>
        /// Stores the opt-in as "True" or "False" with version "1.0".
        /// </summary>
        Task OptIn(bool optIn) => _appSettings.SaveAppSetting("HPSmartSettings.xml", "1.0", "AppUsageDataOptin", optIn.ToString());

        [Fact]
        public async Task SupportPageOfTheSelectedPrinterIsAskedOfTheSupportServiceAndLaunched()
        {
            await OptIn(true);
            // SupportLink maps a language code to an address; only en is given here.
            _cloud.Answer(ServicePath, body => (200, "{\"SupportLink\":{\"en\":\"https://support.example/product/2K4V0A\"},\"ProductNumber\":\"2K4V0A\"}"));
            var launcher = new RecordingLauncher();

            // LaunchUri looks up the link and hands it to the launcher, and RecordingLauncher
            // keeps what it receives.
            await SupportVm(launcher).LaunchUri();

            Assert.Equal("https://support.example/product/2K4V0A", Assert.Single(launcher.Launched));
            var (request, sent) = Assert.Single(_cloud.Requests);
            Assert.StartsWith("POST " + ServicePath, request);
            // The body names the product number and the current language as lc.
            Assert.Contains("\"productNumber\":\"2K4V0A\"", sent);
            Assert.Contains("\"lc\":\"" + new SystemInfo().GetCurrentLanguage() + "\"", sent);
        }

        [Fact]
        public async Task WithoutUsageDataOptInThePrinterIsNotSentAndTheGeneralPageIsGiven()
        {
            await OptIn(false);

            // With the opt-in false the general page is returned and no request is sent.
            Assert.Equal(GeneralSupportPage, await SupportVm().GetSupportUrl());
            Assert.Empty(_cloud.Requests);
        }

        /// <summary>
        /// A 500 with an empty body and a 200 whose SupportLink is empty both fall back to the
        /// general page, each after exactly one request.
        /// </summary>
        [Theory]
        [InlineData(500, "")]
        [InlineData(200, "{\"SupportLink\":{}}")]
        public async Task ServiceFailureOrNoLinkGivesTheGeneralPage(int status, string answer)
        {
            await OptIn(true);
            _cloud.Answer(ServicePath, body => (status, answer));

            Assert.Equal(GeneralSupportPage, await SupportVm().GetSupportUrl());
            Assert.Single(_cloud.Requests);
        }

        /// <summary>
        /// When the agent is supported, the link is the agent address with helpcenter as the launch
        /// point; otherwise it is the support page from the service.
        /// </summary>
        [Theory]
        [InlineData(true, "https://agent.example/chat?lp=helpcenter")]
        [InlineData(false, "https://support.example/product/2K4V0A")]
        public async Task HelpCenterOpensTheVirtualAgentWhereItServesTheSystemElseTheSupportPage(bool chatbot, string expected)
        {
            await OptIn(true);
            _cloud.Answer(ServicePath, body => (200, "{\"SupportLink\":{\"en\":\"https://support.example/product/2K4V0A\"}}"));

            // VirtualAgent builds its address from the launchPoint it is given, so lp=helpcenter
            // shows what the view model passed in.
            var link = await SupportVm().GenerateHelpCenterLink(new SystemInfo(), new VirtualAgent { Supported = chatbot });

            Assert.Equal(new Uri(expected), link);
        }

        [Fact]
        public async Task SoftwareDownloadIsTheFullFeatureSoftwareOfThePrinterNotItsFirmware()
        {
            // The FULLFW entry comes first, yet only the FtpURL of the FULL entry is expected.
            _cloud.Answer("/ediags/solutions/software/v2", body => (200,
                "[{\"Type\":\"FULLFW\",\"FtpURL\":\"https://ftp.example/firmware.bin\"},{\"Type\":\"FULL\",\"FtpURL\":\"https://ftp.example/full.pkg\"}]"));

            Assert.Equal("https://ftp.example/full.pkg", await SupportVm().GetSoftwareDownloadUrl());
            // The product number goes in the query of the request line.
            Assert.Contains("productNumber=2K4V0A", Assert.Single(_cloud.Requests).Request);
        }

        /// <summary>
        /// Records each launch and reports success; the Uri overload stores AbsoluteUri.
        /// </summary>
        class RecordingLauncher : IHPLauncher
        {
            public System.Collections.Generic.List<string> Launched { get; } = new System.Collections.Generic.List<string>();
            public bool Launch(string uri) { Launched.Add(uri); return true; }
            public bool Launch(Uri uri) => Launch(uri.AbsoluteUri);
        }

        /// <summary>
        /// IsChatbotSupported returns the field as it was set, and GetVirtualAgentURL returns null
        /// for any product other than 2K4V0A.
        /// </summary>
        class VirtualAgent : IVirtualAgentVm
        {
            public bool Supported;
            public bool IsChatbotSupported(ISystemInfo systemInfo) => Supported;
            public OnlineSupportLinkType GetSupportURLType(SmartAppDeviceDataContract deviceInfo, ISystemInfo systemInfo, uint ioRef = 0, ILogHelper logHelper = null) => OnlineSupportLinkType.ChatBot;
            public Task<string> GetVirtualAgentURL(SmartAppDeviceDataContract deviceInfo, ISystemInfo systemInfo, IAppSettings appSettings, string launchPoint = "alert",
                uint ioRef = 0, bool bPsdrRan = false, bool bTestMode = false, ILogHelper logHelper = null) =>
                Task.FromResult(deviceInfo?.ProductNumber == "2K4V0A" ? "https://agent.example/chat?lp=" + launchPoint : null);
        }
    }
}
