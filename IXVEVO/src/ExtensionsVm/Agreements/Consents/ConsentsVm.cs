/*
 * Decides whether the consent screens should be shown and which consent page to open, by asking a
 * remote consents service through a generated Swagger client. InitializeSettings must run first:
 * it stores the helpers the other methods use, then loads the persisted "AlpacaId" identifier or
 * fetches one from the tracker and saves it. ShouldShowConsents checks connectivity and calls
 * GetConsentsUrl. GetConsentsUrl lazily builds the client and a cached Basic authorization header,
 * retries the request, saves the four returned URLs through the common helper and reports the
 * answer back through callbacks. The GUID, the auth string and the client are held in fields
 * shared across these calls.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.Definitions;

using IXVEVO.SwaggerServices;

using System.Xml.Serialization;



using IXVEVO.ExtensionViewModels.CommonUi;

using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.AppTracking.Abstractions;




using IXVEVO.ExtensionsVm.Conventions;

using System.Linq;




namespace IXVEVO.ExtensionsVm.Agreements.Consents
{
    /// <summary>
    /// Bindable view model whose GUID and ConsentsUrl can be read from outside but are only set by
    /// its own initialization and lookup methods.
    /// </summary>
    public class ConsentsVm : BindableBase
    {
        /// <summary>
        /// The injected provider only receives the logger here; service requests go through the
        /// provider created in CreateConsentsSwaggerClient.
        /// </summary>
        private IHttpProvider _httpProvider;
        private ISystemInfo _systemInfo;
        /// <summary>
        /// Created on the first GetConsentsUrl call and reused after that; it stays null if
        /// creation failed, so the next call tries again.
        /// </summary>
        private ConsentsSwaggerClient _swaggerClient;
        private IAppSettings _appSettings;

        /// <summary>
        /// Cached Basic authorization header value, built once by GetBase64AuthorizationString.
        /// </summary>
        private string _auth;
        private string _versionString;
        private IConnectionHelper _connectionHelper;
        ContentCommonHelper _commonHelper;

        //Vm
        public ILogHelper Logger { get; private set; }
        /// <summary>
        /// Identifier sent with each consents request, filled by LoadAlpacaGUID or
        /// CreateAlpacaGUID, or as a fallback inside GetConsentsUrl.
        /// </summary>
        public string GUID { get; private set; }
        /// <summary>
        /// Absolute consent page address, built from the base URI and the user consent path after a
        /// successful lookup.
        /// </summary>
        public string ConsentsUrl { get; private set; }
        public string ConsentVersion { get; private set; }
        public long StartTime { get; set; }

        string _settingsFile;
		string _guid;

        string _token;
        string _consentVersion;


        //Constructor
        //================================================================================
        public ConsentsVm(IHttpProvider httpProvider, ISystemInfo systemInfo, IAppSettings appSettings, ILogHelper logHelper)
        {
            // The HTTP provider, system info and settings are required; the log helper may be
            // null, which is why every log call below uses the null-conditional operator.
            if (httpProvider == null) { throw new ArgumentNullException(nameof(httpProvider)); }
            if (systemInfo == null) { throw new ArgumentNullException(nameof(systemInfo)); }
            if (appSettings == null) { throw new ArgumentNullException(nameof(appSettings)); }


            _httpProvider = httpProvider;
            _systemInfo = systemInfo;
            _appSettings = appSettings;

            Logger = logHelper;
            if (logHelper != null)
            {
                // The logger is handed to the injected provider only when one was given, so the
                // provider's own logger is left untouched otherwise.
                _httpProvider.Logger = logHelper;
            }

        }

        //Initialization
        //================================================================================
        public async Task<string> InitializeSettings(string versionString,
                                                 string settingsFileName,
                                                            IConnectionHelper connectionHelper,
                                                    ContentCommonHelper commonHelper)
        {
            Logger?.LogEnter();
            // These fields must be set before ShouldShowConsents runs: GetConsentsUrl dereferences
            // _commonHelper, and all work is skipped when _connectionHelper is null.
            _versionString = versionString;
            _settingsFile = settingsFileName;
            _connectionHelper = connectionHelper;
            _commonHelper = commonHelper;

            // A stored id wins; only when none is stored is a new one fetched from the tracker and
            // persisted, so the same id is reused across launches.
            var alpacaIdLoaded = await LoadAlpacaGUID();
            if (alpacaIdLoaded == false)
            {
                //didn't load id, create new one
                var bCreateAlpacaGUID = await CreateAlpacaGUID();
                if(bCreateAlpacaGUID == false)
                {
                    Logger?.LogError("CreateAlpacaGUID failed !!");
                }
            }

            Logger?.LogExit();
            // May return null when no id was stored and creating one failed; that failure is only
            // logged.
            return GUID;
        }

        public async Task<bool> ShouldShowConsents(bool isUpgrading, bool retargeted, Action<bool> returnShowConsents, Action<string> returnConsentUrl)
        {
            Logger?.LogEnter(() => $"ShouldShowConsents isUpgrading:{isUpgrading} retargeted:{retargeted}");

            bool succeeded = false;
            bool showConsents = false;
            string consentUrl = null;

            // Without a connection helper or internet access the method returns false and neither
            // callback is invoked.
            if (_connectionHelper != null && _connectionHelper.IsInternetAvailable("") == true)
            {
                // Any call that is not an upgrade counts as a fresh install, and that flag is
                // passed on to the service.
                bool freshInstall = true;
                if (isUpgrading)
                {
                    freshInstall = false;
                }

                // The lambdas capture the service's answer in locals, so it is forwarded to the
                // caller only after the whole lookup, including the save, has succeeded.
                var getConsentsUrlCompleted = await GetConsentsUrl(freshInstall, _versionString, (bool value) =>
                {                    
                    showConsents = value;
                }, (string value) =>
                {
                    consentUrl = value;
                });
                succeeded = getConsentsUrlCompleted;

                if (succeeded)
                {                   
                    // On an upgrade whose target changed, the stored consent version is deleted
                    // before the caller learns the result.
                    if (!freshInstall && retargeted)
                    {
                        await _commonHelper.DeleteConsentVersion();
                    }

                    returnShowConsents(showConsents);
                    returnConsentUrl(consentUrl);
                }
                else
                {
                    Logger?.LogError("GetConsentsUrl failed");

                }
            }
            else
            {
                Logger?.LogError("no Internet available");
            }



            Logger?.LogExit(() => $"ret succeeded:{succeeded}");
            return succeeded;
        }


        //Swagger utilities
        //================================================================================
        private async Task<bool> GetConsentsUrl(bool freshInstall, string versionString, Action<bool> returnShowConsents, Action<string> returnConsentUrl)
        {
            // Three attempts at most: the do-while body runs once, then --retries yields 2 and 1,
            // which continue the loop, and 0, which stops it.
            int retries = 3;
            bool done = false;
            // Set after a 400 reply so that the next attempt asks the service with its country
            // flag on.
            bool tryCountry = false;

            try
            {
                try
                {
                    this._versionString = versionString;
                    this._swaggerClient = this._swaggerClient ?? this.CreateConsentsSwaggerClient();
                    this._auth = this.GetBase64AuthorizationString();
                    do
                    {
                        try
                        {
                            var userAgent = await this.FormatUserAgent();
                            this._swaggerClient.Client.UserAgentHeader.Append(userAgent);

                            // If initialization never set an id, or the stored one was empty, the
                            // tracker's deployed id is used for this request; it is kept in GUID
                            // but not saved as a setting.
                            if(String.IsNullOrEmpty(GUID))
                            {
                                Logger?.LogError("Initialization is not done, GUID is null");

                                var deployedUuid = await TrackerSingleton.GetAppDeployedUuid();
                                GUID = deployedUuid;
                            }

                            var guid = GUID;

                            // Any platform other than iOS is reported as Platform.App.
                            var platform = Platform.App;
                            if (this._systemInfo.GetPlatform() == HP_Platform.iOS)
                            {
                                platform = Platform.IOs;
                            }

                            var urlsResponse = await this._swaggerClient.GetConsentsUrlsAsync(_auth,guid,platform,freshInstall,this._systemInfo.GetCurrentLanguage(),this._systemInfo.GetCurrentRegion(),tryCountry);

                            // A null response or result leaves done false, so the loop tries again
                            // at once, without any delay.
                            if (urlsResponse?.Result != null)
                            {
                                done = true;

                                var urlsResult = urlsResponse.Result;

                                var showConsents = urlsResult.ShowConsents;
                                bool shouldShowConsents = false;
                                // ShowConsents is nullable; a missing value means the consents are
                                // not shown.
                                if (showConsents != null)
                                {
                                    shouldShowConsents = showConsents.Value;
                                }

                                var url1 = urlsResult.UserConsentUrl;
                                var url2 = urlsResult.UserConsentUpdateUrl;
                                var url3 = urlsResult.PrinterConsentUrl;                  
                                var url4 = urlsResult.PrinterConsentUpdateUrl;

                                // All four URLs are persisted under the version string; if saving
                                // fails, the attempt counts as failed and is retried.
                                var saved = await _commonHelper.SaveConsentUrls(_versionString, url1, url2, url3, url4);

                                if (!saved)
                                {
                                    done = false;
                                }

                                if (done)
                                {
                                    returnShowConsents(shouldShowConsents);
                                    // TrimEnd keeps the join to one slash: a base ending in '/'
                                    // followed by a path starting with '/' would otherwise produce
                                    // two.
                                    ConsentsUrl = CommonConventionsPerServer.Singleton.HPC3_BASE_URI.TrimEnd('/') + url1;
                                    returnConsentUrl(ConsentsUrl);

                                    Logger?.LogInfo(()=>$"shouldShowConsents:{shouldShowConsents} url:{url1}");
                                }
                                else
                                {
                                    Logger?.LogError("SaveConsentUrls failed");

                                }
                            }
                        }
                        catch (ApiException apie)
                        {
                            // A 400 switches to the country lookup and retries at once; a status
                            // above 500 waits two seconds and retries; any other status is
                            // rethrown to the outer handler, which logs it and ends with false.
                            if (apie.StatusCode == 400)
                            {
                                tryCountry = true;
                            }
                            else if (apie.StatusCode > 500)
                            {
                                //keep trying
                                await Task.Delay(2000);
                            }
                            else
                            {
                                //something else is wrong, throw it
                                throw;
                            }
                        }
                    } while (--retries > 0 && done == false);

                }
                catch (ApiException swe)
                {
                    // Exceptions never escape this method; callers only see done as false.
                    Logger?.LogException(() => $"caught ApiException statuscode:{swe.StatusCode}", swe);
                }

                catch (Exception x)
                {
                    Logger?.LogException("caught exception ", x);
                }
            }
            finally
            {
                Logger?.LogExit(() => $"ret done:{done}");
            }

            return done;
        }


        /// <summary>
        /// Builds the user agent string: AppName/[AppName] AppVer/[AppVer] OS/[OS] OSVer/[OSVer]
        /// </summary>
        /// <returns>The user agent.</returns>
        private async Task<string> FormatUserAgent()
        {
            try
            {
                // Any failure while reading system info is logged, and the method then yields null
                // instead of a user agent string.
                var os = this._systemInfo.GetPlatform().ToString();
                var osVer = await this._systemInfo.GetOsVersion();

                var appVer = _systemInfo.GetAppVersion(true);
                var appName = "AioRemote";

                return $"AppName/{appName} AppVer/{appVer} OS/{os} OSVer/{osVer}";
            }
            catch (Exception x)
            {
                Logger?.LogException("", x);
            }
            return null;
        }

        private async Task<bool> CreateAlpacaGUID()
        {
            Logger?.LogEnter();

            // A null id from the tracker is not saved and reports failure; otherwise the result is
            // whatever SaveSetting returns.
            GUID = await TrackerSingleton.GetAppDeployedUuid();
            bool success;

            if (GUID != null)
            {
                success = await _commonHelper.SaveSetting("AlpacaId", GUID);
            }
            else
            {
                success = false;
            }

            Logger?.LogExit();
            return success;
        }

        private async Task<bool> LoadAlpacaGUID()
        {
            Logger?.LogEnter();

            // Only a missing setting counts as not loaded; a setting with an empty value still
            // returns true and leaves GUID empty, which GetConsentsUrl later handles.
            var alpacaIdSetting = await _commonHelper.GetSetting("AlpacaId");

            if (alpacaIdSetting == null)
            {
                Logger?.LogInfo(LogLevel.Verbose, "No GUID loaded!");
                Logger?.LogExit();
                return false;
            }

            GUID = alpacaIdSetting.SettingValue;
            Logger?.LogInfo(LogLevel.Verbose,()=> "GUID loaded: " + GUID);

            Logger?.LogExit();
            return true;
        }


        private string GetBase64AuthorizationString()
        {
            Logger?.LogEnter();

            // Built once from the client id and secret joined by a colon, UTF-8 encoded and Base64
            // encoded, as HTTP Basic authentication expects; later calls return the cached value.
            if (_auth == null)
            {
                var combinedString = Encoding.UTF8.GetBytes(CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_ID + ":" + CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_SECRET);
                _auth = "Basic " + Convert.ToBase64String(combinedString);
            }

            Logger?.LogExit(()=> "GetBase64AuthorizationString");

            return _auth;
        }




        private ConsentsSwaggerClient CreateConsentsSwaggerClient()
        {
            Logger?.LogEnter();

            ConsentsSwaggerClient swaggerClient = null;
            try
            {
                // A fresh provider is used here; its protocol capability is probed against the
                // client's base URL with throwOnError, so a failed probe lands in the catch below.
                var httpProvider = new HPHttpProvider();

                swaggerClient = new ConsentsSwaggerClient(CommonConventionsPerServer.Singleton.HPC3_API_BASE_URI, httpProvider);
                httpProvider.InitializeProtocolCapability(new Uri(swaggerClient.BaseUrl), throwOnError: true);

                httpProvider.Logger = this.Logger;
                // Requests through this client give up after 30 seconds.
                swaggerClient.Timeout = TimeSpan.FromSeconds(30);
            }
            catch (Exception x)
            {
                Logger?.LogException("", x);

                // On failure the partly built client is disposed and null is returned.
                swaggerClient?.Client?.Dispose();
                swaggerClient = null;

            }
            finally
            {
                Logger?.LogExit(()=> $"CreateConsentsSwaggerClient :" + swaggerClient?.BaseUrl);
            }
            return swaggerClient;
        }

    }
}
