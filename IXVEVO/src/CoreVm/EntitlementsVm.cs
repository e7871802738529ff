using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.MosaicService;
using Newtonsoft.Json;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// The services the signed-in user is entitled to, from the feature service, and the rules the
    /// tiles read from them.
    /// </summary>
    public class EntitlementsVm : IEntitlements
    {
        /// <summary>
        /// Path of the user's entitlements under the feature service's address.
        /// </summary>
        public const string ENTITLEMENTS_PATH = "v1/entitlements";

        /// <summary>
        /// The entitlement that opens Smart Security.
        /// </summary>
        public const string SMART_SECURITY_ENTITLEMENT = "SmartSecurity";

        private readonly ILogHelper _logHelper;
        private MosaicSwaggerClient _swaggerClient;

        public EntitlementsVm(IHttpProvider httpProvider, ILogHelper logHelper)
        {
            HttpProvider = httpProvider;
            _logHelper = logHelper;
        }

        public IHttpProvider HttpProvider { get; set; }

        public long StartTime { get; set; }

        /// <summary>
        /// The feature service's client over the HTTP provider of this object.
        /// </summary>
        public MosaicSwaggerClient SwaggerClient
        {
            get
            {
                if (_swaggerClient == null || _swaggerClient.Client != HttpProvider)
                {
                    _swaggerClient = new MosaicSwaggerClient(HttpProvider) { BaseUrl = CommonConventionsPerServer.Singleton?.MOSAIC_SERVICE_URL };
                }
                return _swaggerClient;
            }
        }

        public Task<Services> GetEntitlements(string userId = null)
        {
            return GetEntitlements(HttpProvider, userId);
        }

        /// <summary>
        /// Asks the feature service for the user's entitlements; null when it cannot be asked or
        /// does not answer them.
        /// </summary>
        public async Task<Services> GetEntitlements(IHttpProvider http, string userId = null)
        {
            var baseUrl = CommonConventionsPerServer.Singleton?.MOSAIC_SERVICE_URL;
            if (http == null || string.IsNullOrEmpty(baseUrl))
            {
                _logHelper?.LogError("no feature service");
                return null;
            }
            var url = baseUrl + ENTITLEMENTS_PATH + (string.IsNullOrEmpty(userId) ? string.Empty : "?userId=" + Uri.EscapeDataString(userId));
            try
            {
                using (var response = await http.GetAsync(url))
                {
                    if (response == null || !response.IsSuccessStatusCode || response.Content == null)
                    {
                        _logHelper?.LogError(() => $"entitlements not answered: {response?.StatusCode}");
                        return null;
                    }
                    return JsonConvert.DeserializeObject<Services>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                _logHelper?.LogException("GetEntitlements", e);
                return null;
            }
        }

        /// <summary>
        /// HP+ is the connected program.
        /// </summary>
        public static bool IsCurrentUserHpPlus(Services entitlements)
        {
            return entitlements?.PlanInfo?.ProgramLevel == Program_level.Connected;
        }

        /// <summary>
        /// A base user has the plain program or none.
        /// </summary>
        public static bool IsCurrentUserBase(Services entitlements)
        {
            var level = entitlements?.PlanInfo?.ProgramLevel;
            return level == null || level == Program_level.ICDE;
        }

        public static bool IsSmartSecurityAvailable(Services entitlements)
        {
            return entitlements?.Entitlements?.Any(e => string.Equals(e, SMART_SECURITY_ENTITLEMENT, StringComparison.OrdinalIgnoreCase)) ?? false;
        }
    }
}
