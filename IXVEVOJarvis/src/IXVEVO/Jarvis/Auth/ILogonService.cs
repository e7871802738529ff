using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// The signed-in user of the account service and the tokens for the calls made on their behalf.
    /// </summary>
    public interface ILogonService
    {
        IOAuth2Service AuthService { get; }

        string AccessCode { get; }

        string IdToken { get; }

        string UserId { get; }

        string Sub { get; }

        string EmailAddress { get; }

        string GivenName { get; }

        string FamilyName { get; }

        string UserExtendedData { get; set; }

        bool HasLoggedInBefore { get; }

        Exception LastError { get; }

        bool LoginCancelled { get; }

        /// <summary>
        /// The last token came already expired by this computer's clock.
        /// </summary>
        bool TimeCheckError { get; }

        /// <summary>
        /// The parameters that the last sign-in came back to the app with (code, state, error, …).
        /// </summary>
        IDictionary<string, string> LastAuthorizationCallback { get; }

        string ClientAppInstanceId { get; set; }

        string ClientAppVersion { get; set; }

        /// <summary>
        /// The user's tenancies as last read by UpdateTenancy (null before).
        /// </summary>
        List<TenancyInfo> Tenancies { get; }

        /// <summary>
        /// The tenancy the current token is for: the entry of Tenancies with the token's tenant_id
        /// (null when the list does not hold it); before the list is read, one made from the token.
        /// </summary>
        TenancyInfo CurrentTenancy { get; }

        string FqTenantId { get; }

        /// <summary>
        /// While set, the tenancies are read again after each sign-in and whenever a token is at
        /// hand and they have not been read.
        /// </summary>
        bool AutoUpdateTenancyEnabled { get; set; }

        event EventHandler<LoginChangedEventArgs> LoginChangedMessage;

        /// <summary>
        /// Signs the user in through the account service's pages.
        /// </summary>
        /// <param name="onCredential">Gets the access token after a sign-in.</param>
        /// <param name="createAccount">Offer to create an account.</param>
        /// <param name="setStatusCode">Gets the status of the token request.</param>
        /// <param name="hideCreate">Passed to the service as hide_create.</param>
        /// <param name="authQueryParameters">Added to the authorize address.</param>
        /// <param name="loginHint">The user's name to start with.</param>
        Task<bool> ShowLoginScreen(Action<string> onCredential, bool createAccount, Action<int> setStatusCode,
            string hideCreate = null, Dictionary<string, string> authQueryParameters = null, string loginHint = null);

        /// <summary>
        /// Makes sure that a token that meets the requirements is at hand, refreshing it if needed.
        /// </summary>
        /// <param name="allowUserInteraction">Show the sign-in pages when no token can be had otherwise.</param>
        /// <param name="orgId">The organization the token is for; a token for another one is
        /// exchanged for one for this (a refused exchange keeps the current token and answers false).</param>
        /// <param name="setStatusCode">Gets the status of the token request (200 when the token at hand will do).</param>
        Task<bool> FetchToken(List<TokenLifetimeRequirement> requirements, bool allowUserInteraction = false, string orgId = null, Action<int> setStatusCode = null);

        /// <summary>
        /// FetchToken for the tenancy, with a new token when forceNew is set.
        /// </summary>
        Task<bool> RefreshTokenWithTenancy(bool allowUserInteraction, bool forceNew, string tenantId);

        /// <summary>
        /// Reads the user's tenancies from the account service; false (and LastError) when it fails.
        /// </summary>
        Task<bool> UpdateTenancy();

        /// <summary>
        /// Scheme and token for the Authorization header, or an empty pair when no one is signed in.
        /// </summary>
        KeyValuePair<string, string> GetCurrentAuthorization();

        string GetAccessTokenClaim(string claim);

        Task<bool> IsUserLoggedIn();

        Task Logout();
    }
}
