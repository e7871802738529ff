/*
 * Runs an OAuth 2 authorization code sign-in and keeps the account service's end points once they
 * are known. Init stores the redirect address, scope, base address and the two lookups that give
 * the client id and secret. InitializeEndpoints reads the service's openid-configuration into the
 * endpoint fields, and every other public call runs it first. GetAuthorizeUrl builds the sign-in
 * address. Authorize follows that address through the authenticator and returns the redirect's
 * query. ExchangeCode and RefreshToken post a form through RequestTokens, while GetUserInfo and
 * GetTenancies send bearer GETs through GetWithToken.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// OAuth 2 authorization code flow against the account service whose address the developer
    /// setting SignInServiceBaseUrl (or Init) gives; its end points come from its
    /// .well-known/openid-configuration and are kept once read.
    /// </summary>
    public class OAuthHpcApi : IOAuth2Service
    {
        /// <summary>
        /// Used when Init receives a null scope.
        /// </summary>
        const string DefaultScope = "openid profile email offline_access";
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        readonly IOAuthHpcAuthenticatorWrapper _authenticator;
        readonly IDeveloperSettings _developerSettings;
        readonly ILogHelper _logHelper;

        string _redirectUrl;
        string _scope;
        string _baseUrl;
        /// <summary>
        /// The lookups are called on every read of ClientId or ClientSecret, so a change of
        /// StackSetting selects another client id without calling Init again.
        /// </summary>
        Func<stackTypes, string> _clientIdLookup;
        Func<stackTypes, string> _clientSecretLookup;
        string _authorizationEndpoint;
        string _tokenEndpoint;
        string _userInfoEndpoint;
        string _tenanciesEndpoint;

        public OAuthHpcApi(IOAuthHpcAuthenticatorWrapper authenticator, IDeveloperSettings developerSettings, ILogHelper logHelper = null)
        {
            _authenticator = authenticator;
            _developerSettings = developerSettings;
            _logHelper = logHelper;
        }

        /// <summary>
        /// Readiness depends only on the token endpoint. A configuration without token_endpoint
        /// leaves this false, so each later call fetches the configuration again.
        /// </summary>
        public bool AreEndpointsInitialized => _tokenEndpoint != null;

        public bool IsUsingCachedEndpoints { get; private set; }

        public string EndpointsInitializationTimings { get; private set; } = string.Empty;

        /// <summary>
        /// Without developer settings the lookup receives default(stackTypes). Without a lookup the
        /// id is null, and both query building and form building drop null values.
        /// </summary>
        string ClientId => _clientIdLookup?.Invoke(_developerSettings?.StackSetting ?? default(stackTypes));

        string ClientSecret => _clientSecretLookup?.Invoke(_developerSettings?.StackSetting ?? default(stackTypes));

        public void Init(string redirectUrl, string scope, string baseUrl, Func<stackTypes, string> clientIdLookup, Func<stackTypes, string> clientSecretLookup)
        {
            _redirectUrl = redirectUrl;
            _scope = scope ?? DefaultScope;
            _baseUrl = baseUrl;
            _clientIdLookup = clientIdLookup;
            _clientSecretLookup = clientSecretLookup;
        }

        public string GetServiceRedirectUrl()
        {
            return _redirectUrl;
        }

        public async Task<string> CustomAuthRedirect(string requestUri)
        {
            return (await _authenticator.Authenticate(new Uri(requestUri), _redirectUrl)).AbsoluteUri;
        }

        public async Task<bool> InitializeEndpoints()
        {
            // Every call after a successful read returns here without any network traffic.
            if (AreEndpointsInitialized)
            {
                IsUsingCachedEndpoints = true;
                return true;
            }

            // A base address passed to Init takes precedence over the developer setting.
            var baseUrl = _baseUrl ?? _developerSettings?.GetCustomString(DeveloperSettings.SignInServiceBaseUrlKey);
            if (string.IsNullOrEmpty(baseUrl))
            {
                _logHelper?.LogError("No address of the account service (developer setting " + DeveloperSettings.SignInServiceBaseUrlKey + ")");
                return false;
            }

            var watch = Stopwatch.StartNew();
            try
            {
                using (var http = new HPHttpProvider { Timeout = RequestTimeout })
                using (var response = await http.GetAsync(baseUrl.TrimEnd('/') + "/.well-known/openid-configuration"))
                {
                    response.EnsureSuccessStatusCode();
                    var configuration = JObject.Parse(await response.Content.ReadAsStringAsync());
                    _authorizationEndpoint = (string)configuration["authorization_endpoint"];
                    _userInfoEndpoint = (string)configuration["userinfo_endpoint"];
                    _tokenEndpoint = (string)configuration["token_endpoint"];
                    _tenanciesEndpoint = (string)configuration["tenancies_endpoint"];
                }
                IsUsingCachedEndpoints = false;
            }
            catch (Exception ex)
            {
                // Failures are only logged. The result then depends on whether the token endpoint
                // had already been assigned before the failure.
                _logHelper?.LogException("Querying the account service's end points failed", ex);
            }
            // The timing is recorded whether the request succeeded or failed.
            EndpointsInitializationTimings = $"openid-configuration:{watch.ElapsedMilliseconds}ms";
            return AreEndpointsInitialized;
        }

        public async Task<Uri> GetAuthorizeUrl(string state, IDictionary<string, string> queryParameters)
        {
            if (!await InitializeEndpoints())
            {
                return null;
            }
            var query = new Dictionary<string, string>
            {
                ["client_id"] = ClientId,
                ["redirect_uri"] = _redirectUrl,
                ["response_type"] = "code",
                ["scope"] = _scope,
                ["state"] = state
            };
            // A caller's parameter replaces a standard one with the same key. For example, passing
            // "scope" overrides _scope, and passing a null value removes that key from the query.
            foreach (var parameter in queryParameters ?? new Dictionary<string, string>())
            {
                query[parameter.Key] = parameter.Value;
            }
            var builder = new UriBuilder(_authorizationEndpoint)
            {
                Query = string.Join("&", query.Where(q => q.Value != null).Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)))
            };
            return builder.Uri;
        }

        public async Task<IDictionary<string, string>> Authorize(Uri authorizeUrl)
        {
            var landed = await _authenticator.Authenticate(authorizeUrl, _redirectUrl);
            // When no redirect address was set, the landed address does not match and the result
            // is an empty dictionary. The same happens when the authenticator stops on a page
            // before reaching the redirect.
            if (!landed.AbsoluteUri.StartsWith(_redirectUrl ?? "\0", StringComparison.OrdinalIgnoreCase))
            {
                return new Dictionary<string, string>();
            }
            // On success the redirect's query carries the authorization code and the state that
            // GetAuthorizeUrl sent.
            return ParseQuery(landed.Query);
        }

        public Task<OAuthTokens> ExchangeCode(string code)
        {
            return RequestTokens(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = _redirectUrl
            });
        }

        /// <summary>
        /// A null tenantId is left out of the posted form.
        /// </summary>
        public Task<OAuthTokens> RefreshToken(string refreshToken, string tenantId = null)
        {
            return RequestTokens(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["tenant_id"] = tenantId
            });
        }

        public async Task<JObject> GetUserInfo(string accessToken)
        {
            // A missing user info end point yields null here, whereas GetTenancies throws in the
            // same situation.
            if (!await InitializeEndpoints() || _userInfoEndpoint == null)
            {
                return null;
            }
            return JObject.Parse(await GetWithToken(_userInfoEndpoint, accessToken, "user info"));
        }

        /// <summary>
        /// Reads {"tenancies": [{"tenantId", "tenantName", "tenantType", "fqTenantId"}, …]}.
        /// </summary>
        public async Task<List<TenancyInfo>> GetTenancies(string accessToken)
        {
            if (!await InitializeEndpoints() || _tenanciesEndpoint == null)
            {
                throw new LoginException("The account service's tenancies are not known", 0, null, null);
            }
            var json = JObject.Parse(await GetWithToken(_tenanciesEndpoint, accessToken, "tenancies"));
            // A body without a "tenancies" array yields an empty list rather than an error.
            return (json["tenancies"] as JArray ?? new JArray()).Select(t => new TenancyInfo
            {
                OrgId = (string)t["tenantId"],
                OrgName = (string)t["tenantName"],
                OrgType = (string)t["tenantType"],
                FqOrgId = (string)t["fqTenantId"]
            }).ToList();
        }

        async Task<string> GetWithToken(string endpoint, string accessToken, string what)
        {
            using (var http = new HPHttpProvider { Timeout = RequestTimeout })
            {
                http.AuthorizationHeader = new KeyValuePair<string, string>("Bearer", accessToken);
                using (var response = await http.GetAsync(endpoint))
                {
                    // The body is read before the status check so that a refusal can carry it
                    // inside the LoginException.
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new LoginException("The account service refused the " + what, response.StatusCode, body, response.Headers);
                    }
                    return body;
                }
            }
        }

        async Task<OAuthTokens> RequestTokens(Dictionary<string, string> form)
        {
            if (!await InitializeEndpoints())
            {
                throw new LoginException("The account service's end points are not known", 0, null, null);
            }
            // The client id is added here, after the endpoints are known, so each grant sends the
            // id for the current stack. The secret is sent only when the lookup returns a
            // non-empty value.
            form["client_id"] = ClientId;
            if (!string.IsNullOrEmpty(ClientSecret))
            {
                form["client_secret"] = ClientSecret;
            }

            using (var http = new HPHttpProvider { Timeout = RequestTimeout })
            using (var content = http.CreateContent(string.Join("&", form.Where(f => f.Value != null).Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))))
            {
                content.ContentTypeHeader = "application/x-www-form-urlencoded";
                using (var response = await http.PostAsync(_tokenEndpoint, content))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        string error = null;
                        // An error body that is not JSON, or that has no "error" field, leaves
                        // ErrorCode null while still throwing the LoginException.
                        try
                        {
                            error = (string)JObject.Parse(body)["error"];
                        }
                        catch (Exception)
                        {
                        }
                        throw new LoginException($"The account service refused the {form["grant_type"]} grant", response.StatusCode, body, response.Headers) { ErrorCode = error };
                    }
                    var json = JObject.Parse(body);
                    // ExpiresAt is measured from the moment the response arrives. An expires_in of
                    // 3600 gives now plus one hour, and a missing expires_in gives now, so such a
                    // token is already expired.
                    return new OAuthTokens
                    {
                        AccessToken = (string)json["access_token"],
                        RefreshToken = (string)json["refresh_token"],
                        IdToken = (string)json["id_token"],
                        ExpiresAt = DateTime.UtcNow.AddSeconds((int?)json["expires_in"] ?? 0)
                    };
                }
            }
        }

        /// <summary>
        /// Repeated keys keep their last value, keys without "=" map to an empty string, and '+'
        /// becomes a space before unescaping, so an encoded %2B still yields '+'. For example,
        /// "?code=a&amp;state=x+y&amp;code=c&amp;flag" gives code "c", state "x y" and flag "".
        /// </summary>
        static IDictionary<string, string> ParseQuery(string query)
        {
            return query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => Uri.UnescapeDataString(p[0]))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1].Replace('+', ' ')) : string.Empty);
        }
    }
}
