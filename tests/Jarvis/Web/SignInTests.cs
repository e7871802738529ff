using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Storage.Credentials;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class SignInTests : IClassFixture<SignInStandIn>
    {
        const string RedirectUrl = "jweb-test://signin";

        readonly SignInStandIn _standIn;

        public SignInTests(SignInStandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// Each call builds a fresh service. Callers pass one MemoryCredentials to two services to
        /// model a restart, and pass a list to record every LoginChanged event in order; the
        /// null-conditional lets them omit the list.
        /// </summary>
        LogonServiceHpid CreateLogonService(ICredentialManager credentials, List<LoginChangedEventArgs> changes = null)
        {
            var authService = new OAuthHpcApi(new OAuthHpcAuthenticatorWrapper(), null);
            authService.Init(RedirectUrl, null, _standIn.BaseUrl, _ => "test-client", _ => null);
            var logonService = new LogonServiceHpid(authService, credentials);
            logonService.LoginChangedMessage += (sender, e) => changes?.Add(e);
            return logonService;
        }

        [Fact]
        public async Task SignInGivesTheTokenThatGetCurrentAuthorizationReturnsAndSignOutClearsIt()
        {
            var changes = new List<LoginChangedEventArgs>();
            var logonService = CreateLogonService(new MemoryCredentials(), changes);

            var signedIn = await logonService.ShowLoginScreen(null, false, null);
            var authorization = logonService.GetCurrentAuthorization();
            var user = logonService.GetAccessTokenClaim("sub");
            await logonService.Logout();

            Assert.True(signedIn);
            Assert.Equal("Bearer", authorization.Key);
            Assert.False(string.IsNullOrEmpty(authorization.Value));
            Assert.Equal(SignInStandIn.UserId, user);
            // After Logout the authorization is the default pair, with a null key and value.
            Assert.Equal(default(KeyValuePair<string, string>), logonService.GetCurrentAuthorization());
            // Sign-in is expected to raise SignedIn then LoggedIn, and logout to raise SignedOut
            // then LoggedOut.
            Assert.Equal(new[]
            {
                LoginChangedEventArgs.LoginChangeType.SignedIn, LoginChangedEventArgs.LoginChangeType.LoggedIn,
                LoginChangedEventArgs.LoginChangeType.SignedOut, LoginChangedEventArgs.LoginChangeType.LoggedOut
            }, changes.Select(c => c.Type));
        }

        [Fact]
        public async Task SignedInUserIsFoundAgainThroughTheCredentialManager()
        {
            var credentials = new MemoryCredentials();
            var first = CreateLogonService(credentials);
            await first.ShowLoginScreen(null, false, null);

            // A second service over the same store, with no sign-in of its own, models a restart.
            var second = CreateLogonService(credentials);

            Assert.True(await second.IsUserLoggedIn());
            // It is expected to pick up the first service's access token, user id and email from
            // the shared store.
            Assert.Equal(first.AccessCode, second.GetCurrentAuthorization().Value);
            Assert.Equal(SignInStandIn.UserId, second.UserId);
            Assert.Equal("seven@example.com", second.EmailAddress);
        }

        [Fact]
        public async Task ForcedTokenComesFromTheRefreshToken_ALastingOneIsKeptWhenOnlyARefreshIfNeededIsAsked()
        {
            var logonService = CreateLogonService(new MemoryCredentials());
            await logonService.ShowLoginScreen(null, false, null);
            var before = logonService.AccessCode;

            // A ShouldRefresh requirement with 0 is expected to leave a freshly issued token as it
            // is, so AccessCode does not change.
            var kept = await logonService.FetchToken(
                new List<TokenLifetimeRequirement> { new TokenLifetimeRequirement(TokenLifetimeRequirementType.ShouldRefresh, 0) }, false, null);
            var keptToken = logonService.AccessCode;
            // The name the cloud printer calls give after the service refused the token.
            var fetched = await logonService.FetchToken(
                new List<TokenLifetimeRequirement> { new TokenLifetimeRequirement(TokenLifetimeRequirementType.AccessToken) }, false, null);

            Assert.True(kept);
            Assert.Equal(before, keptToken);
            Assert.True(fetched);
            // The AccessToken requirement is expected to fetch a new token through the refresh
            // token, so AccessCode differs from the one before.
            Assert.NotEqual(before, logonService.AccessCode);
        }

        [Fact]
        public async Task RefusedRefreshTokenSignsTheUserOut()
        {
            var credentials = new MemoryCredentials();
            var changes = new List<LoginChangedEventArgs>();
            var logonService = CreateLogonService(credentials, changes);
            await logonService.ShowLoginScreen(null, false, null);
            credentials.StoreCredential(new UserCredential(CredentialType.UserAccount, "RefreshToken", "revoked"));
            var restarted = CreateLogonService(credentials, changes);

            var fetched = await restarted.FetchToken(
                new List<TokenLifetimeRequirement> { new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew) }, false, null);

            Assert.False(fetched);
            Assert.Equal(400, ((LoginException)restarted.LastError).StatusCode);
            Assert.Equal("invalid_grant", ((LoginException)restarted.LastError).ErrorCode);
            // A refused refresh token is expected to end with LoggedOut as the last event and
            // leave no authorization.
            Assert.Equal(LoginChangedEventArgs.LoginChangeType.LoggedOut, changes.Last().Type);
            Assert.Equal(default(KeyValuePair<string, string>), restarted.GetCurrentAuthorization());
        }

        [Fact]
        public async Task TokenIsSwitchedToAnotherTenancyOfTheUserAndNotToOneOfAnother()
        {
            var logonService = CreateLogonService(new MemoryCredentials());
            logonService.AutoUpdateTenancyEnabled = true;
            await logonService.ShowLoginScreen(null, false, null);
            var first = logonService.CurrentTenancy;
            var statusCodes = new List<int>();

            var switched = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, SignInStandIn.OrgTenant, statusCodes.Add);
            var refused = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, "t-other", statusCodes.Add);

            Assert.Equal(new[] { SignInStandIn.PersonalTenant, SignInStandIn.OrgTenant }, logonService.Tenancies.Select(t => t.OrgId));
            Assert.Same(logonService.Tenancies[0], first);
            Assert.Equal("personal", first.OrgType);
            Assert.True(switched);
            Assert.False(refused);
            Assert.Equal(new[] { 200, 403 }, statusCodes);
            // After the refused switch the current tenancy stays the org one, FqTenantId is
            // "urn:tenant:" plus its id, and the user stays logged in.
            Assert.Same(logonService.Tenancies[1], logonService.CurrentTenancy);
            Assert.Equal("urn:tenant:" + SignInStandIn.OrgTenant, logonService.FqTenantId);
            Assert.True(await logonService.IsUserLoggedIn());
        }

        [Fact]
        public async Task SignInWithoutTheServiceFailsWithAnError()
        {
            var changes = new List<LoginChangedEventArgs>();
            var authService = new OAuthHpcApi(new OAuthHpcAuthenticatorWrapper(), null);
            authService.Init(RedirectUrl, null, null, _ => "test-client", _ => null);
            var logonService = new LogonServiceHpid(authService, new MemoryCredentials());
            logonService.LoginChangedMessage += (sender, e) => changes.Add(e);

            Assert.False(await logonService.ShowLoginScreen(null, false, null));
            // Failing sign-in is expected to raise exactly one Error event and to leave the
            // endpoints uninitialized.
            Assert.Equal(LoginChangedEventArgs.LoginChangeType.Error, changes.Single().Type);
            Assert.False(authService.AreEndpointsInitialized);
        }
    }
}
