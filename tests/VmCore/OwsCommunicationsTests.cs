using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// The online set-up session is opened with the onboarding service; the responder on
    /// 127.0.0.1, named by the developer setting CloudServiceBaseUrl, stands in for it.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class OwsCommunicationsTests
    {
        [Fact]
        public async Task CreateSession_PostsTheSessionData_AndFindsTheSessionUrlByItsId()
        {
            // The responder is disposed when the using block ends, so its answers and recorded
            // requests last only for this test.
            using (var cloud = new CloudResponder())
            {
                var settings = new DeveloperSettings();
                // This is awaited so the base URL is stored before Init reads the same settings
                // object on the next line.
                await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                // Every URL in the answers shares this prefix; with base URL B, the first print
                // URL is B/ows/v9/firstprint/s1.
                var root = cloud.BaseUrl + "/ows/v9/";
                cloud.Answer("/ows/v9/config", _ => (200, "{\"accountService\":\"" + cloud.BaseUrl + "/account\"}"));
                // The 201 answer to the POST carries the session id and the two URLs that the
                // asserts below expect OwsCommunications to keep.
                cloud.Answer("/ows/v9/installs", _ => (201, "{\"id\":\"s1\",\"first_print_url\":\"" + root + "firstprint/s1\",\"user_url\":\"" + root + "users/u1\"}"));
                // The lookup answer is keyed by the session id itself, so GetSessionUrl("s1") is
                // expected to return the value stored under "s1".
                cloud.Answer("/ows/v9/installs/s1", _ => (200, "{\"s1\":\"" + root + "installs/s1/session\"}"));
                var fileSystem = new HPFileSystem(settings, null);
                // An empty logon service array is passed because creating a session and looking up
                // its URL need no sign-in here.
                var ows = new OwsCommunications(new HPHttpProvider(), new ILogonService[0], new ConnectionHelper(new TcpStreamClient(), null),
                    new HPSystemUtilities(), new AppSettings(new AppStorage(fileSystem, null)), fileSystem, new LogHelper(null), settings);

                var id = await ows.CreateOwsSession("{\"setupApp\":{\"appName\":\"desktop\"}}");
                var sessionUrl = await ows.GetSessionUrl(id);

                Assert.Equal("s1", id);
                Assert.Equal(root + "firstprint/s1", ows.FirstPrintUrl);
                Assert.Equal(root + "users/u1", ows.UserUrlForPatch);
                Assert.Equal(root + "installs/s1/session", sessionUrl);
                Assert.Equal(sessionUrl, ows.InstallSessionUrl);
                // Single also asserts that exactly one POST was sent, and its body must match the
                // JSON given to CreateOwsSession character for character.
                Assert.Equal("{\"setupApp\":{\"appName\":\"desktop\"}}", cloud.Requests.Single(r => r.Request.StartsWith("POST")).Body);
                // The accountService value comes only from the config answer.
                Assert.Equal(cloud.BaseUrl + "/account", ows.OwsDefaultSettings.accountService);
            }
        }

        [Fact]
        public async Task CreateSession_WithoutAFirstPrintPage_KeepsTheUserUrl()
        {
            using (var cloud = new CloudResponder())
            {
                var settings = new DeveloperSettings();
                await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                // An empty config answer leaves no default settings to read.
                cloud.Answer("/ows/v9/config", _ => (200, "{}"));
                // The answer has no first_print_url, and the user URL must still be kept.
                cloud.Answer("/ows/v9/installs", _ => (201, "{\"id\":\"s1\",\"user_url\":\"" + cloud.BaseUrl + "/ows/v9/users/u1\"}"));
                var fileSystem = new HPFileSystem(settings, null);
                var ows = new OwsCommunications(new HPHttpProvider(), new ILogonService[0], new ConnectionHelper(new TcpStreamClient(), null),
                    new HPSystemUtilities(), new AppSettings(new AppStorage(fileSystem, null)), fileSystem, new LogHelper(null), settings);

                Assert.Equal("s1", await ows.CreateOwsSession("{}"));
                Assert.Equal(cloud.BaseUrl + "/ows/v9/users/u1", ows.UserUrlForPatch);
            }
        }

        [Fact]
        public async Task BrowserSignIn_ThatFinishes_IsReportedAsSuccess()
        {
            using (var cloud = new CloudResponder())
            {
                var settings = new DeveloperSettings();
                // Only the landing path is answered; no base URL setting is needed because the
                // full URL is passed in.
                cloud.Answer("/authz/landing", _ => (200, "{}"));
                var fileSystem = new HPFileSystem(settings, null);
                var logonService = new LogonServiceHpid(new OAuthHpcApi(new OAuthHpcAuthenticatorWrapper(), settings), new MemoryCredentials());
                var ows = new OwsCommunications(new HPHttpProvider(), new ILogonService[] { logonService }, new ConnectionHelper(new TcpStreamClient(), null),
                    new HPSystemUtilities(), new AppSettings(new AppStorage(fileSystem, null)), fileSystem, new LogHelper(null), settings);
                // The private _logonService field is set to the same service instance that was
                // passed in the array, before the launch is called.
                typeof(OwsCommunications).GetField("_logonService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ows, logonService);

                Assert.Equal(CompletionCodeEnum.Success, await ows.LaunchAuthBrowser(cloud.BaseUrl + "/authz/landing"));
                // The responder must have recorded a GET of the landing page, so the browser
                // launch really reached it.
                Assert.Contains(cloud.Requests, r => r.Request.StartsWith("GET /authz/landing"));
            }
        }
    }
}
