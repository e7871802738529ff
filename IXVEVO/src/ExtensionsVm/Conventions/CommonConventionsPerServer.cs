/*
 * Builds the cloud service addresses and client constants for one server stack and keeps them in
 * the static Singleton. Init must run first; it sets the stack, the app name and a base address
 * that either ends in exactly one slash or is empty. Callers then give Singleton an HTTP provider,
 * and InitFromServiceDiscovery fetches the discovery document under the base and stores each
 * string entry in a name map. Each address property goes through Url, which prefers a discovered
 * entry under the property's own name and otherwise joins the base, a fixed folder and a trailing
 * slash. Client ids and agreement versions are fixed values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.Conventions
{
    /// <summary>
    /// Addresses and client ids of the cloud services for the server stack of the developer
    /// settings. Every service lives in its own folder under the cloud base address (the developer
    /// custom string CloudServiceBaseUrl, e.g. http://127.0.0.1:5000); without one the addresses
    /// are relative and no request can be made. InitFromServiceDiscovery replaces the addresses
    /// with those the service discovery document of the base lists.
    /// </summary>
    public class CommonConventionsPerServer
    {
        /// <summary>
        /// Path of the service discovery document under the cloud base address: a JSON object
        /// whose names are the address names of this class (e.g. "OWS_ROOT").
        /// </summary>
        public const string SERVICE_DISCOVERY_PATH = "servicediscovery";

        /// <summary>
        /// Either empty or the configured base with exactly one trailing slash, so appending a path
        /// never doubles or drops the separator.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// Filled only by InitFromServiceDiscovery and keyed by JSON property name with the default
        /// ordinal, case-sensitive comparer; a later run overwrites names it finds again and keeps
        /// the others.
        /// </summary>
        private readonly Dictionary<string, string> _discovered = new Dictionary<string, string>();
        /// <summary>
        /// Null until SetHttpProvider is called; while it is null, discovery returns false without
        /// making a request.
        /// </summary>
        private IHttpProvider _httpProvider;

        /// <summary>
        /// Null until Init runs; each Init replaces the instance, so discovered addresses and the
        /// HTTP provider set on the old one are lost.
        /// </summary>
        public static CommonConventionsPerServer Singleton { get; private set; }

        /// <summary>
        /// Download address of the setup application; only service discovery sets it.
        /// </summary>
        public static string EASYSTARTPRO_DOWNLOAD_URL { get; private set; }

        /// <summary>
        /// Private, so Init is the only way to create an instance.
        /// </summary>
        private CommonConventionsPerServer(stackTypes stack, string baseUrl, string appName)
        {
            UseServer = stack;
            AppName = appName;
            _baseUrl = string.IsNullOrWhiteSpace(baseUrl) ? string.Empty : baseUrl.TrimEnd('/') + "/";
        }

        /// <summary>
        /// Must run before Singleton is read; calling it again starts over with the settings given.
        /// </summary>
        public static void Init(IDeveloperSettings devSettings, ISystemInfo systemInfo, bool isHighSierra)
        {
            // Without developer settings the stack is Production and the base is null, so every
            // address falls back to a relative folder; a null systemInfo leaves AppName null.
            Singleton = new CommonConventionsPerServer(devSettings?.StackSetting ?? stackTypes.Production,
                devSettings?.GetCustomString(DeveloperSettings.CloudServiceBaseUrlKey), systemInfo?.GetAppName());
        }

        /// <summary>
        /// Reads the service discovery document through the HTTP provider given to SetHttpProvider.
        /// Returns false, and keeps the addresses, when there is no provider or no document.
        /// </summary>
        public static async Task<bool> InitFromServiceDiscovery()
        {
            // Read once so the whole run works on one instance, even if Init replaces Singleton
            // while the request is pending.
            var conventions = Singleton;
            // Also covers Init not having run yet, because the null-conditional makes a null
            // Singleton count as having no provider.
            if (conventions?._httpProvider == null || string.IsNullOrEmpty(conventions._baseUrl))
            {
                return false;
            }
            try
            {
                using (var response = await conventions._httpProvider.GetAsync(conventions._baseUrl + SERVICE_DISCOVERY_PATH))
                {
                    if (response == null || !response.IsSuccessStatusCode || response.Content == null)
                    {
                        return false;
                    }
                    // JObject.Parse throws if the body is not a JSON object; since this happens
                    // before any entry is stored, a bad body changes nothing and the catch returns
                    // false.
                    var document = JObject.Parse(await response.Content.ReadAsStringAsync());
                    foreach (var property in document.Properties())
                    {
                        // Numbers, booleans, objects and nulls are skipped, so a name with such a
                        // value keeps its folder fallback.
                        if (property.Value.Type == JTokenType.String)
                        {
                            conventions._discovered[property.Name] = (string)property.Value;
                        }
                    }
                    // Read from the whole map, so a value found by an earlier run is applied again
                    // even if this document lacks it; the property is static and outlives a new
                    // Init.
                    if (conventions._discovered.TryGetValue(nameof(EASYSTARTPRO_DOWNLOAD_URL), out var downloadUrl))
                    {
                        EASYSTARTPRO_DOWNLOAD_URL = downloadUrl;
                    }
                    // True as soon as the document parses, even if it held no string entries.
                    return true;
                }
            }
            catch (Exception)
            {
                // Network and parse errors alike end here; entries already stored are kept.
                return false;
            }
        }

        /// <summary>
        /// An instance method, so it must be called on Singleton after the Init whose instance
        /// should use it.
        /// </summary>
        public void SetHttpProvider(IHttpProvider httpProvider)
        {
            _httpProvider = httpProvider;
        }

        public stackTypes UseServer { get; }

        public string AppName { get; }

        /// <summary>
        /// The discovered address of that name, else the service folder under the base address.
        /// </summary>
        private string Url(string name, string folder)
        {
            return _discovered.TryGetValue(name, out var url) ? url : _baseUrl + folder + "/";
        }

        #region service addresses

        public string STRATUS_API_URL(stackTypes stack) => Url(nameof(STRATUS_API_URL), "stratus");

        /// <summary>
        /// Each property passes its own name through nameof, so renaming a property changes the key
        /// the discovery document must use for it.
        /// </summary>
        public string APP_UPDATE_BASEURL => Url(nameof(APP_UPDATE_BASEURL), "appupdate");
        public string AUTHZ_BROWSERAUTH_LANDINGPAGE_URL => Url(nameof(AUTHZ_BROWSERAUTH_LANDINGPAGE_URL), "authz/landing");
        public string AVATAR_DEVICECLAIM_URL => Url(nameof(AVATAR_DEVICECLAIM_URL), "avatar/deviceclaim");
        public string AVATAR_SESSIONSVC_URL => Url(nameof(AVATAR_SESSIONSVC_URL), "avatar/session");
        public string CEC_BASE_URL => Url(nameof(CEC_BASE_URL), "cec");
        public string CEC_URL => Url(nameof(CEC_URL), "cec/page");
        public string DATA_COLLECTION_DETAILS_HYPERLINK => Url(nameof(DATA_COLLECTION_DETAILS_HYPERLINK), "web/datacollection");
        public string DEVICE_MGMT_BASE_URL => Url(nameof(DEVICE_MGMT_BASE_URL), "devicemgmt");
        public string EDS_SERVER_URL => Url(nameof(EDS_SERVER_URL), "eds");
        public string HELPCENTER_REDIRECT_URL => Url(nameof(HELPCENTER_REDIRECT_URL), "helpcenter/redirect");
        public string HELP_CENTER_INTEGRATE_URL => Url(nameof(HELP_CENTER_INTEGRATE_URL), "helpcenter/integrate");
        public string HPC3_API_BASE_URI => Url(nameof(HPC3_API_BASE_URI), "hpc3/api");
        public string HPC3_BASE_URI => Url(nameof(HPC3_BASE_URI), "hpc3");
        public string HPC3_DELETE_ACCOUNT_BASE_URL => Url(nameof(HPC3_DELETE_ACCOUNT_BASE_URL), "hpc3/deleteaccount");
        public string HPSMARTCOM_API2_BASEURL => Url(nameof(HPSMARTCOM_API2_BASEURL), "smartapi2");
        public string HP_ACCOUNT_DASHBOARD_URL => Url(nameof(HP_ACCOUNT_DASHBOARD_URL), "web/account/dashboard");
        public string HP_ACCOUNT_MYPRINTERS_URL => Url(nameof(HP_ACCOUNT_MYPRINTERS_URL), "web/account/printers");
        public string HP_SMART_NOTIFICATIONS_ACCOUNT_URL => Url(nameof(HP_SMART_NOTIFICATIONS_ACCOUNT_URL), "web/notifications/account");
        public string HP_SMART_NOTIFICATIONS_SUPPLIES_URL => Url(nameof(HP_SMART_NOTIFICATIONS_SUPPLIES_URL), "web/notifications/supplies");
        public string HP_SMART_PRINTONTHEGO_JOBQUEUE_URL => Url(nameof(HP_SMART_PRINTONTHEGO_JOBQUEUE_URL), "web/printonthego/jobqueue");
        public string HP_SMART_PRINTONTHEGO_PRINTERS_URL => Url(nameof(HP_SMART_PRINTONTHEGO_PRINTERS_URL), "web/printonthego/printers");
        public string INSTANT_INK_BASE_URL => Url(nameof(INSTANT_INK_BASE_URL), "instantink");
        public string IOT_SERVER_URL => Url(nameof(IOT_SERVER_URL), "iot");
        public string IRIS_URL => Url(nameof(IRIS_URL), "iris");
        public string JEES_BASE_URL => Url(nameof(JEES_BASE_URL), "jees");
        public string JSS_BASE_URL => Url(nameof(JSS_BASE_URL), "jss");
        public string JSS_FILE_STATUS_BASE_URL => Url(nameof(JSS_FILE_STATUS_BASE_URL), "jss/filestatus");
        public string JSS_MESSAGE_HUB_URL => Url(nameof(JSS_MESSAGE_HUB_URL), "jss/messagehub");
        public string MOSAIC_SERVICE_URL => Url(nameof(MOSAIC_SERVICE_URL), "mosaic");
        public string NOTIFICATION_SETTINGS_URL => Url(nameof(NOTIFICATION_SETTINGS_URL), "web/settings/notifications");
        public string OWS_ROOT => Url(nameof(OWS_ROOT), "ows");
        public string POTG_AWARENESS_URL => Url(nameof(POTG_AWARENESS_URL), "web/printonthego/awareness");
        public string PRIVACY_SETTINGS_URL => Url(nameof(PRIVACY_SETTINGS_URL), "web/settings/privacy");
        public string ROAM_API_OPITIMIZED_CON_URL => Url(nameof(ROAM_API_OPITIMIZED_CON_URL), "roam/optimized");
        public string ROAM_URL => Url(nameof(ROAM_URL), "roam");
        public string SECURITY_SETTINGS_URL => Url(nameof(SECURITY_SETTINGS_URL), "web/settings/security");
        public string SHORTCUTS_MAIN_URL => Url(nameof(SHORTCUTS_MAIN_URL), "web/shortcuts");
        public string SMB_PORTAL_URL => Url(nameof(SMB_PORTAL_URL), "web/smb");
        public string STRATUS_DEVICE_API_URL => Url(nameof(STRATUS_DEVICE_API_URL), "stratus/device");
        public string STRATUS_DEVICE_PLS_BASEURL => Url(nameof(STRATUS_DEVICE_PLS_BASEURL), "stratus/pls");
        public string STRATUS_SECURITYMGR_API_URL => Url(nameof(STRATUS_SECURITYMGR_API_URL), "stratus/securitymgr");
        public string TOU_HYPERLINK => Url(nameof(TOU_HYPERLINK), "web/termsofuse");
        public string VAULT_BASE_URL => Url(nameof(VAULT_BASE_URL), "vault");

        #endregion

        #region client ids

        public string BRANCH_CLIENT_ID => "smart-mac-branch";
        public string BRANCH_CLIENT_SECRET => string.Empty;
        public string DATAVALVE_CLIENT_ID => "smart-mac-datavalve";
        public string DDS_XAPIKEY => string.Empty;
        public string HPC_CLIENT_ID => "smart-mac";
        public string HPC_CLIENT_SECRET => string.Empty;
        public string HPSMARTCOM_CLIENT_ID => "smart-mac-web";
        public string HPSMARTCOM_CLIENT_SECRET => string.Empty;
        public string JARVIS_TM_CLIENT_ID => "smart-mac-telemetry";
        public string MOSAIC_CLIENT_ID => "smart-mac-mosaic";
        public string ONBOARDINGAGENT_CLIENT_ID => "smart-mac-onboarding";
        public string OWS_CID => "smart-mac-ows";
        public string OWS_CONST => string.Empty;
        public string ROAM_APIKEY => string.Empty;
        public string ROAM_REGION => "us";
        public string TENZING_ORIGINATOR => "smart-app";
        public string TENZING_ORIGINATOR_ORIGINATEDFROM => "mac";

        /// <summary>
        /// Connection string of the crash reports' configuration store; none by default.
        /// </summary>
        public string AZURE_APPCONFIG_CONN_STR => _discovered.TryGetValue(nameof(AZURE_APPCONFIG_CONN_STR), out var value) ? value : null;

        #endregion

        #region versions of the agreements

        /// <summary>
        /// Fixed here and never taken from the discovery map.
        /// </summary>
        public string LATEST_WELCOMEPAGE_VERSION_NUMBER => "1.0";
        public string LATEST_OPTIN_VERSION_NUMBER => "1.0";
        public string LATEST_GRANDFATHERED_VERSION_NUMBER => "1.0";

        #endregion

        /// <summary>
        /// State for the browser sign-in landing page: a fresh nonce, followed by the data given.
        /// </summary>
        public string GenerateLandingPageState(string data)
        {
            // The "N" format gives 32 hex digits with no hyphens or dots.
            var nonce = Guid.NewGuid().ToString("N");
            // Because the nonce contains no dot, the first dot of the state always separates the
            // nonce from the data; null or empty data gives just the nonce.
            return string.IsNullOrEmpty(data) ? nonce : nonce + "." + data;
        }
    }
}
