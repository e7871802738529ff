using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// The OAuth 2 end points of the account service: where the user signs in, where codes and
    /// refresh tokens become tokens, and who the user is.
    /// </summary>
    public interface IOAuth2Service
    {
        /// <param name="redirectUrl">Where the service sends the browser back with the code.</param>
        /// <param name="scope">The scopes asked for; null asks for the sign-in scopes.</param>
        /// <param name="baseUrl">The account service; null takes the developer setting.</param>
        void Init(string redirectUrl, string scope, string baseUrl, Func<stackTypes, string> clientIdLookup, Func<stackTypes, string> clientSecretLookup);

        bool AreEndpointsInitialized { get; }

        bool IsUsingCachedEndpoints { get; }

        /// <summary>
        /// How long the query for the end points took ("" before the first one).
        /// </summary>
        string EndpointsInitializationTimings { get; }

        string GetServiceRedirectUrl();

        /// <summary>
        /// Opens the address in the sign-in browser and answers the address it ended at.
        /// </summary>
        Task<string> CustomAuthRedirect(string requestUri);

        Task<bool> InitializeEndpoints();

        Task<Uri> GetAuthorizeUrl(string state, IDictionary<string, string> queryParameters);

        /// <summary>
        /// Sends the browser to the authorize address and answers the parameters it came back with.
        /// </summary>
        Task<IDictionary<string, string>> Authorize(Uri authorizeUrl);

        /// <summary>
        /// Throws LoginException when the service refuses the code.
        /// </summary>
        Task<OAuthTokens> ExchangeCode(string code);

        /// <summary>
        /// Throws LoginException when the service refuses the refresh token, or the tenancy.
        /// </summary>
        /// <param name="tenantId">The tenancy the new token is for; null keeps the token's.</param>
        Task<OAuthTokens> RefreshToken(string refreshToken, string tenantId = null);

        Task<JObject> GetUserInfo(string accessToken);

        /// <summary>
        /// The user's tenancies; throws LoginException when the service refuses the token.
        /// </summary>
        Task<List<TenancyInfo>> GetTenancies(string accessToken);
    }
}
