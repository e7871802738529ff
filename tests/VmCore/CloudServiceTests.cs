/*
 * Tests that the cloud conventions, the connected service and the instant ink helper take their
 * answers from a local CloudResponder, whose base URL is written into developer settings. CloudAt
 * does that setup in a set order: the custom base URL is stored, then
 * CommonConventionsPerServer.Init builds the singleton from those settings, then an HTTP provider
 * is attached. Each test disposes the responder through using. The class is in the
 * DeveloperSettings.Default collection, so xunit runs it one at a time with the other classes that
 * change the same settings and singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SysUtils;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// The cloud services are reached at the base address of the developer settings; the responder
    /// on 127.0.0.1 stands in for them.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class CloudServiceTests
    {
        /// <summary>
        /// Returns the responder undisposed; the calling test owns it and ends it with using.
        /// </summary>
        private static async Task<CloudResponder> CloudAt()
        {
            var cloud = new CloudResponder();
            var settings = new DeveloperSettings();
            // The URL must be stored before Init reads these settings, or the addresses would not
            // point at the responder.
            await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
            CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
            CommonConventionsPerServer.Singleton.SetHttpProvider(new HPHttpProvider());
            return cloud;
        }

        [Fact]
        public async Task ServiceDiscovery_ReplacesTheAddressesItLists_AndKeepsTheOthers()
        {
            using (var cloud = await CloudAt())
            {
                var root = cloud.BaseUrl + "/";
                Assert.Equal(root + "ows/", CommonConventionsPerServer.Singleton.OWS_ROOT);

                // The answer lists two known keys and an unrelated numeric count;
                // INSTANT_INK_BASE_URL is absent, so it must keep its settings-derived value, root
                // plus "instantink/".
                cloud.Answer("/servicediscovery", _ => (200,
                    "{\"OWS_ROOT\":\"" + root + "onboarding/v2/\",\"EASYSTARTPRO_DOWNLOAD_URL\":\"" + root + "setup.pkg\",\"count\":3}"));

                Assert.True(await CommonConventionsPerServer.InitFromServiceDiscovery());
                Assert.Equal(root + "onboarding/v2/", CommonConventionsPerServer.Singleton.OWS_ROOT);
                // EASYSTARTPRO_DOWNLOAD_URL is read as a static member, unlike OWS_ROOT, which is
                // read on the singleton.
                Assert.Equal(root + "setup.pkg", CommonConventionsPerServer.EASYSTARTPRO_DOWNLOAD_URL);
                Assert.Equal(root + "instantink/", CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL);
            }
        }

        [Fact]
        public async Task Gen2ClaimedPrinters_AreTheUsersAuthorizedPrinters()
        {
            using (var cloud = await CloudAt())
            {
                // An empty printers array makes the expected result an empty list.
                cloud.Answer("/hpc3/api/api/3/helper/print-anywhere/authorized-printers", _ => (200, "{\"version\":\"1.0\",\"printers\":[]}"));
                // Encodes a JSON part as base64url without padding, the segment form of a JWT; the
                // token joins an unsigned header, a subject claim and a literal signature text.
                string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                var token = Part("{\"alg\":\"none\"}") + "." + Part("{\"sub\":\"user-1\"}") + ".sig";
                var credentials = new MemoryCredentials(token);
                // The expiry is stored as UTC ticks one hour ahead; the request that follows is
                // expected to carry exactly this token.
                credentials.StoreCredential(new UserCredential(CredentialType.UserAccount, "AccessTokenExpiresAt", DateTime.UtcNow.AddHours(1).Ticks.ToString()));
                var settings = new DeveloperSettings();
                var service = new ConnectedService(new HPHttpProvider(), new HPFileSystem(settings, null), settings, null);

                Assert.Empty(await service.GetGen2ClaimedPrinters(new LogonServiceHpid(null, credentials)));
                // Single also checks that exactly one authorized request reached the responder.
                Assert.Equal("Bearer " + token, cloud.Authorizations.Single());
            }
        }

        [Fact]
        public async Task InstantInk_LeastCostPlan_IsTheCheapestPlanOfAllOffers()
        {
            using (var cloud = await CloudAt())
            {
                // Two offers: ink plans at 499 and 299 cents and a toner plan at 999; the minimum
                // across all of them is 299, which is neither the first plan nor one in the last
                // offer.
                cloud.Answer("/instantink/api/offers", _ => (200,
                    "{\"offerInfo\":{\"offer\":[{\"ink\":{\"plan\":[{\"priceCents\":499},{\"priceCents\":299}]}},{\"toner\":{\"plan\":[{\"priceCents\":999}]}}]}}"));
                var instantInk = new HpcInstantInk(new HPHttpProvider(), new HPSystemUtilities());
                var user = new UserCredential(CredentialType.UserAccount, "access", "token");

                Assert.Equal(299, await instantInk.GetLeastCostPlanPriceInCents("GB", user));
                // Without a signed-in user no offer is asked for.
                Assert.Equal(0, await instantInk.GetLeastCostPlanPriceInCents("GB", null));
            }
        }
    }
}
