using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage.Credentials;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// Signs the user in and out of the account service with OAuth 2 and keeps the tokens in the
    /// credential manager, so a later start finds the user still signed in. Every change of the
    /// signed-in state is told through LoginChangedMessage: SignedIn/SignedOut for what the user
    /// did, LoggedIn/LoggedOut for whether tokens are at hand.
    /// </summary>
    public class LogonServiceHpid : ILogonService
    {
        const string AccessTokenName = "AccessToken";
        const string RefreshTokenName = "RefreshToken";
        const string IdTokenName = "IdToken";
        const string ExpiresAtName = "AccessTokenExpiresAt";
        const string UserInfoName = "UserInfo";
        const string UserExtendedDataName = "UserExtendedData";

        /// <summary>
        /// Makes the state value of a sign-in; without one a new GUID is used.
        /// </summary>
        public static Func<string> StateFormatter { get; set; }

        readonly ICredentialManager _credentialManager;
        readonly ILogHelper _logHelper;
        /// <summary>
        /// A SemaphoreSlim rather than lock, since it is held across awaits. It keeps sign-in,
        /// refresh and sign-out from mixing tokens.
        /// </summary>
        readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);
        OAuthTokens _tokens;
        JObject _userInfo;
        bool _loaded;
        LoginChangedEventArgs.LoginChangeType _state = LoginChangedEventArgs.LoginChangeType.LoggedOut;
        /// <summary>
        /// The access token sent with the last event, so each event can say whether the token
        /// changed.
        /// </summary>
        string _announcedAccessCode;

        public LogonServiceHpid(IOAuth2Service authService, ICredentialManager credentialManager, ILogHelper logHelper = null)
        {
            AuthService = authService;
            _credentialManager = credentialManager;
            _logHelper = logHelper;
        }

        public event EventHandler<LoginChangedEventArgs> LoginChangedMessage;

        public IOAuth2Service AuthService { get; }

        public string AccessCode => Loaded()?.AccessToken;

        public string IdToken => Loaded()?.IdToken;

        /// <summary>
        /// The user info's sub comes first; without user info, the access token's sub claim is
        /// used.
        /// </summary>
        public string UserId => (string)_userInfo?["sub"] ?? Sub;

        public string Sub => GetAccessTokenClaim("sub");

        public string EmailAddress => (string)_userInfo?["email"];

        public string GivenName => (string)_userInfo?["given_name"];

        public string FamilyName => (string)_userInfo?["family_name"];

        public string UserExtendedData
        {
            get => Load(UserExtendedDataName);
            set => Save(UserExtendedDataName, value);
        }

        /// <summary>
        /// ClearTokens keeps UserInfo, so this stays true after sign-out.
        /// </summary>
        public bool HasLoggedInBefore => Load(UserInfoName) != null;

        public Exception LastError { get; private set; }

        public bool LoginCancelled { get; private set; }

        public bool TimeCheckError { get; private set; }

        public IDictionary<string, string> LastAuthorizationCallback { get; private set; }

        public string ClientAppInstanceId { get; set; }

        public string ClientAppVersion { get; set; }

        public List<TenancyInfo> Tenancies { get; private set; }

        public TenancyInfo CurrentTenancy
        {
            get
            {
                var tenantId = GetAccessTokenClaim("tenant_id");
                if (tenantId == null)
                {
                    return null;
                }
                var tenancies = Tenancies;
                // No tenancies read yet gives a bare TenancyInfo with just the OrgId. Tenancies
                // read but none with this OrgId gives null.
                return tenancies != null ? tenancies.FirstOrDefault(t => t.OrgId == tenantId) : new TenancyInfo { OrgId = tenantId };
            }
        }

        public string FqTenantId => CurrentTenancy?.FqOrgId;

        public bool AutoUpdateTenancyEnabled { get; set; }

        public async Task<bool> ShowLoginScreen(Action<string> onCredential, bool createAccount, Action<int> setStatusCode,
            string hideCreate = null, Dictionary<string, string> authQueryParameters = null, string loginHint = null)
        {
            LastError = null;
            LoginCancelled = false;
            // A copy, so the caller's dictionary is never changed.
            var query = new Dictionary<string, string>(authQueryParameters ?? new Dictionary<string, string>());
            if (createAccount)
            {
                query["screen_hint"] = "signup";
            }
            if (!string.IsNullOrEmpty(hideCreate))
            {
                query["hide_create"] = hideCreate;
            }
            if (!string.IsNullOrEmpty(loginHint))
            {
                query["login_hint"] = loginHint;
            }

            var state = StateFormatter?.Invoke() ?? Guid.NewGuid().ToString("N");
            var authorizeUrl = await AuthService.GetAuthorizeUrl(state, query);
            if (authorizeUrl == null)
            {
                return Fail(new LoginException("The account service cannot be reached", 0, null, null), LoginChangedEventArgs.LoginChangeType.Error);
            }

            LastAuthorizationCallback = await AuthService.Authorize(authorizeUrl);
            LastAuthorizationCallback.TryGetValue("code", out var code);
            LastAuthorizationCallback.TryGetValue("error", out var error);
            if (string.IsNullOrEmpty(code))
            {
                // No error at all is taken as the user closing the page (Abort). access_denied is
                // Declined. Both count as cancelled; any other error does not.
                LoginCancelled = error == "access_denied" || error == null;
                var type = error == null ? LoginChangedEventArgs.LoginChangeType.Abort
                    : error == "access_denied" ? LoginChangedEventArgs.LoginChangeType.Declined
                    : LoginChangedEventArgs.LoginChangeType.Error;
                return Fail(new LoginException("The sign-in did not come back with a code", 0, null, null) { ErrorCode = error }, type);
            }
            // The state sent must come back unchanged, or the code is refused before it is ever
            // exchanged.
            if (!LastAuthorizationCallback.TryGetValue("state", out var returnedState) || returnedState != state)
            {
                return Fail(new LoginException("The sign-in came back with another state", 0, null, null), LoginChangedEventArgs.LoginChangeType.Error);
            }

            OAuthTokens tokens;
            try
            {
                tokens = await AuthService.ExchangeCode(code);
                setStatusCode?.Invoke(200);
            }
            catch (LoginException ex)
            {
                setStatusCode?.Invoke(ex.StatusCode);
                return Fail(ex, LoginChangedEventArgs.LoginChangeType.Error);
            }

            // Tokens and user info are set under the lock. Events are raised only after it is
            // released.
            await _tokenLock.WaitAsync();
            try
            {
                StoreTokens(tokens);
                await LoadUserInfo();
            }
            finally
            {
                _tokenLock.Release();
            }
            if (AutoUpdateTenancyEnabled)
            {
                await UpdateTenancy();
            }
            onCredential?.Invoke(tokens.AccessToken);
            // SignedIn announces the new token, so LoggedIn right after reports the token as
            // unchanged.
            ChangeState(LoginChangedEventArgs.LoginChangeType.SignedIn);
            ChangeState(LoginChangedEventArgs.LoginChangeType.LoggedIn);
            return true;
        }

        public async Task<bool> FetchToken(List<TokenLifetimeRequirement> requirements, bool allowUserInteraction, string orgId, Action<int> setStatusCode = null)
        {
            bool fetched = false;
            await _tokenLock.WaitAsync();
            try
            {
                var tokens = Loaded();
                // A tenancy switch happens only with an orgId, a current token and a tenant_id
                // claim that differs. A switch always goes through refresh.
                var switchTenancy = !string.IsNullOrEmpty(orgId) && tokens?.AccessToken != null && orgId != GetAccessTokenClaim("tenant_id");
                if (tokens?.AccessToken != null && !switchTenancy && Meets(tokens, requirements))
                {
                    // An event is raised only when the state is not already LoggedIn or SignedIn.
                    if (_state != LoginChangedEventArgs.LoginChangeType.LoggedIn && _state != LoginChangedEventArgs.LoginChangeType.SignedIn)
                    {
                        ChangeState(LoginChangedEventArgs.LoginChangeType.LoggedIn);
                    }
                    setStatusCode?.Invoke(200);
                    fetched = true;
                }
                else if (tokens?.RefreshToken != null)
                {
                    try
                    {
                        // The orgId is sent only when switching tenancy.
                        StoreTokens(await AuthService.RefreshToken(tokens.RefreshToken, switchTenancy ? orgId : null));
                        setStatusCode?.Invoke(200);
                        if (_userInfo == null)
                        {
                            await LoadUserInfo();
                        }
                        if (_state != LoginChangedEventArgs.LoginChangeType.LoggedIn && _state != LoginChangedEventArgs.LoginChangeType.SignedIn)
                        {
                            ChangeState(LoginChangedEventArgs.LoginChangeType.LoggedIn);
                        }
                        fetched = true;
                    }
                    catch (LoginException ex) when (switchTenancy)
                    {
                        LastError = ex;
                        setStatusCode?.Invoke(ex.StatusCode);
                        _logHelper?.LogException("Switching the token to tenancy " + orgId + " failed", ex);
                        return false;
                    }
                    catch (LoginException ex)
                    {
                        LastError = ex;
                        setStatusCode?.Invoke(ex.StatusCode);
                        _logHelper?.LogException("Refreshing the token failed", ex);
                        // A refused refresh token will not work again: the user is signed out.
                        if (ex.StatusCode >= 400 && ex.StatusCode < 500)
                        {
                            ClearTokens();
                            ChangeState(LoginChangedEventArgs.LoginChangeType.LoggedOut, ex);
                        }
                    }
                }
            }
            finally
            {
                _tokenLock.Release();
            }

            if (fetched)
            {
                // Tenancies are read only while none are held.
                if (AutoUpdateTenancyEnabled && Tenancies == null)
                {
                    await UpdateTenancy();
                }
                return true;
            }
            // No usable token, and no working refresh, leads to the login screen only when
            // interaction is allowed.
            return allowUserInteraction && await ShowLoginScreen(null, false, setStatusCode);
        }

        public Task<bool> RefreshTokenWithTenancy(bool allowUserInteraction, bool forceNew, string tenantId)
        {
            var requirements = new List<TokenLifetimeRequirement>();
            if (forceNew)
            {
                // ForceNew makes every current token fail Meets, so a refresh is forced.
                requirements.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew));
            }
            return FetchToken(requirements, allowUserInteraction, tenantId);
        }

        public async Task<bool> UpdateTenancy()
        {
            var accessToken = AccessCode;
            if (accessToken == null)
            {
                LastError = new LoginException("No one is signed in", 0, null, null);
                return false;
            }
            try
            {
                Tenancies = await AuthService.GetTenancies(accessToken);
                LastError = null;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                _logHelper?.LogException("Reading the tenancies failed", ex);
                return false;
            }
        }

        public KeyValuePair<string, string> GetCurrentAuthorization()
        {
            var accessToken = AccessCode;
            // With no token this is default: both key and value are null.
            return string.IsNullOrEmpty(accessToken) ? default(KeyValuePair<string, string>) : new KeyValuePair<string, string>("Bearer", accessToken);
        }

        /// <summary>
        /// A claim of the access token's payload, or null.
        /// </summary>
        public string GetAccessTokenClaim(string claim)
        {
            var parts = AccessCode?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                return null;
            }
            try
            {
                // The payload is base64url; these swaps turn it into standard base64.
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                // Pads to a multiple of 4. For example, length 10 gets (4 - 2) % 4 = 2 '=', while
                // length 12 gets none.
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))[claim]?.ToString();
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("The access token cannot be read", ex);
                return null;
            }
        }

        public Task<bool> IsUserLoggedIn()
        {
            // No requirements, so any unexpired token will do. A refresh may happen, but the login
            // screen never shows.
            return FetchToken(new List<TokenLifetimeRequirement>(), false, null);
        }

        public async Task Logout()
        {
            await _tokenLock.WaitAsync();
            try
            {
                ClearTokens();
            }
            finally
            {
                _tokenLock.Release();
            }
            // Events are raised after the lock is released: SignedOut first, then LoggedOut.
            ChangeState(LoginChangedEventArgs.LoginChangeType.SignedOut);
            ChangeState(LoginChangedEventArgs.LoginChangeType.LoggedOut);
        }

        bool Fail(LoginException error, LoginChangedEventArgs.LoginChangeType type)
        {
            LastError = error;
            _logHelper?.LogException("Sign-in failed", error);
            ChangeState(type, error);
            return false;
        }

        void ChangeState(LoginChangedEventArgs.LoginChangeType type, LoginException error = null)
        {
            var previous = _state;
            _state = type;
            var accessCode = AccessCode;
            var accessCodeChanged = accessCode != _announcedAccessCode;
            _announcedAccessCode = accessCode;
            LoginChangedMessage?.Invoke(this, new LoginChangedEventArgs(type, previous, error, accessCode, accessCodeChanged));
        }

        static bool Meets(OAuthTokens tokens, List<TokenLifetimeRequirement> requirements)
        {
            var minimum = TimeSpan.Zero;
            foreach (var requirement in requirements ?? new List<TokenLifetimeRequirement>())
            {
                // Any other requirement type, ForceNew included, means the held token never meets
                // them.
                if (requirement.Type != TokenLifetimeRequirementType.MinimumLifetime && requirement.Type != TokenLifetimeRequirementType.ShouldRefresh)
                {
                    return false;
                }
                // The largest wanted lifetime wins. For example, 60 and 300 require more than 300
                // seconds left.
                minimum = TimeSpan.FromSeconds(Math.Max(minimum.TotalSeconds, requirement.Seconds));
            }
            // An ExpiresAt of DateTime.MinValue, given when the stored value cannot be parsed,
            // always fails, so a refresh is made.
            return tokens.ExpiresAt > DateTime.UtcNow + minimum;
        }

        OAuthTokens Loaded()
        {
            // The store is read once per instance. Credentials changed elsewhere later are not
            // seen.
            if (!_loaded)
            {
                _loaded = true;
                var accessToken = Load(AccessTokenName);
                var refreshToken = Load(RefreshTokenName);
                // With neither token stored, _tokens and _userInfo stay as they are.
                if (accessToken != null || refreshToken != null)
                {
                    _tokens = new OAuthTokens
                    {
                        AccessToken = accessToken,
                        RefreshToken = refreshToken,
                        IdToken = Load(IdTokenName),
                        ExpiresAt = long.TryParse(Load(ExpiresAtName), out var ticks) ? new DateTime(ticks, DateTimeKind.Utc) : DateTime.MinValue
                    };
                    var userInfo = Load(UserInfoName);
                    _userInfo = userInfo == null ? null : JObject.Parse(userInfo);
                }
            }
            return _tokens;
        }

        void StoreTokens(OAuthTokens tokens)
        {
            // A refresh answer may leave out the refresh token, which then stays the same.
            tokens.RefreshToken = tokens.RefreshToken ?? _tokens?.RefreshToken;
            _tokens = tokens;
            _loaded = true;
            // Set when a token arrives already expired by the local clock.
            TimeCheckError = tokens.ExpiresAt <= DateTime.UtcNow;
            Save(AccessTokenName, tokens.AccessToken);
            Save(RefreshTokenName, tokens.RefreshToken);
            Save(IdTokenName, tokens.IdToken);
            // Stored as UTC ticks, which Loaded reads back with DateTimeKind.Utc.
            Save(ExpiresAtName, tokens.ExpiresAt.Ticks.ToString());
        }

        async Task LoadUserInfo()
        {
            try
            {
                // A failure is only logged. The sign-in or refresh still goes on, with _userInfo
                // left as it was.
                _userInfo = await AuthService.GetUserInfo(_tokens.AccessToken);
                if (_userInfo != null)
                {
                    Save(UserInfoName, _userInfo.ToString(Newtonsoft.Json.Formatting.None));
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("Reading the user info failed", ex);
            }
        }

        void ClearTokens()
        {
            // Marks the store as read, so the cleared fields are not filled again from it later.
            Loaded();
            _tokens = null;
            _userInfo = null;
            Tenancies = null;
            // UserInfo is not in this list and stays stored.
            foreach (var name in new[] { AccessTokenName, RefreshTokenName, IdTokenName, ExpiresAtName, UserExtendedDataName })
            {
                Save(name, null);
            }
        }

        string Load(string name)
        {
            return _credentialManager?.GetCredential(CredentialType.UserAccount, name)?.Value;
        }

        /// <summary>
        /// A null value removes what was kept.
        /// </summary>
        void Save(string name, string value)
        {
            // With no credential manager nothing is kept, and Load always returns null.
            if (value == null)
                _credentialManager?.RemoveCredential(CredentialType.UserAccount, name);
            else
                _credentialManager?.StoreCredential(new UserCredential(CredentialType.UserAccount, name, value));
        }
    }
}
