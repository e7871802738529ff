/*
 * Writes two cookies for a web page's scheme and host: a consent cookie, whose groups value
 * depends on the app's AppUsageDataOptin setting, and an alert-closed cookie. It can also report
 * whether a cloud feature flag is on. UpdateCookiesWithWebView runs three steps in order.
 * UpdateCookiesinWkWebView puts the cookies into the shared NSHttpCookieStorage.
 * CheckAndUpdateCookieBanner writes them through the system cookie manager on the UI thread.
 * SetWebDataSource copies the stored cookies into the default WKWebsiteDataStore and attaches that
 * store to whichever web view was registered through SetWKWebViewMac or SetJWebViewMac. Those two
 * static fields are the only state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebView;
using Foundation;
using WebKit;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// Holds only static members, so each registered web view is process-wide and a later
    /// registration replaces an earlier one.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Set by SetWKWebViewMac; SetWebDataSource uses it in preference to _jWebView when both
        /// are set.
        /// </summary>
        private static WKWebView _smartWebView;
        /// <summary>
        /// Set by SetJWebViewMac; SetWebDataSource uses it only while _smartWebView is null.
        /// </summary>
        private static JWebView _jWebView;
        /// <summary>
        /// Writes the consent and alert-closed cookies through the cookie manager for the scheme
        /// and host of uri, unless an unexpired alert-closed cookie is already stored. Nothing
        /// happens when sysUtils is null, uri is null or empty, or GetCookieMgr returns null.
        /// </summary>
        public static async Task CheckAndUpdateCookieBanner(string uri, IHPSystemUtilities sysUtils, IAppSettings appSettings, ILogHelper logger)
        {
            logger?.LogEnter(() => { return "URI = " + uri; });

            if (sysUtils != null && !string.IsNullOrEmpty(uri))
            {
                // Thread safe - execute all UI interactions on the main UI thread.
                await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                {
                    // Starts blank and is replaced by a stored consent cookie when one exists, so
                    // that cookie's domain and path carry over into the update.
                    HpCookie result = new HpCookie();
                    var cookieMgr = sysUtils.GetCookieMgr(logger);
                    if (cookieMgr != null)
                    {
                        var weburi = new Uri(uri);
                        string cookieUri = weburi.Scheme + "://" + weburi.Host;

                        List<HpCookie> cookies = cookieMgr.GetCookies(cookieUri);

                        logger?.LogInfo(LogLevel.Trace, () => { return $"saved cookies : {cookies?.Count()}"; });

                        if (cookies != null && cookies.Count > 0)
                        {
                            // Only the first matching cookie is examined below, so any later
                            // duplicates are ignored.
                            var foundClosed = cookies.Where(cookie => cookie != null && cookie.Name == "OptanonAlertBoxClosed");
                            if (foundClosed != null && foundClosed.Any())
                            {
                                // A null expiry compares false here and counts as expired. An
                                // expired cookie falls through, but the consent lookup in the else
                                // branch is skipped, so result stays blank.
                                if (foundClosed.First().Expiry > DateTime.Now)
                                {
                                    logger?.LogInfo(LogLevel.Trace, () => { return $"Cookie popup is closed {foundClosed.First().ToString()} expires:{foundClosed.First().Expiry} Now:{DateTime.Now}"; });
                                    // This return leaves only the UI-thread callback: no cookie is
                                    // written and the 2.6 second delay is skipped.
                                    return;
                                }
                            }
                            else
                            {
                                var foundConsent = cookies.Where(cookie => cookie != null && cookie.Name == "OptanonConsent");
                                if (foundConsent != null && foundConsent.Any())
                                {
                                    logger?.LogInfo(LogLevel.Trace, () => { return $"Cookie consent {foundConsent.First().ToString()} expires:{foundConsent.First().Expiry} Now:{DateTime.Now}"; });
                                    result = foundConsent.First();
                                }
                            }
                        }

                        bool success = false;
                        // if user has opted in to send data
                        Setting setting = await ReadPeptoOptInSetting(appSettings, logger);
                        // A null setting means no consent cookie is written, but the alert-closed
                        // cookie below is still written.
                        if (setting != null)
                        {
                            result.Name = "OptanonConsent";
                            // A reused stored cookie keeps its own domain and path; a fresh one
                            // gets the uri host and the root path.
                            if (string.IsNullOrEmpty(result.Domain))
                            {
                                result.Domain = weburi?.Host;
                            }
                            if (string.IsNullOrEmpty(result.Path))
                            {
                                result.Path = "/";
                            }
                            // Expiry is one day after the current local time.
                            result.Expiry = DateTime.Now.AddDays(1f);

                            string valueGroup = null;
                            // Exact, case-sensitive match against "True"; any other value,
                            // including "true" or an empty string, takes the else branch.
                            if (setting.SettingValue == bool.TrueString)
                            {
                                valueGroup = "1:1,2:1,4:0,3:0";  //see details at http://info.onetrust.com/Optanon_Support_OneTrust_Cookie_Consent.html#categories
                            }
                            else
                            {
                                valueGroup = "1:1,2:0,4:0,3:0";  //see details at http://info.onetrust.com/Optanon_Support_OneTrust_Cookie_Consent.html#categories
                            }
                            // The groups list is URL-encoded, so colons become %3A and commas %2C;
                            // the opted-in case gives groups=1%3A1%2C2%3A1%2C4%3A0%2C3%3A0.
                            result.Value = "groups=" + WebUtility.UrlEncode(valueGroup);
                            success = cookieMgr.UpdateCookie(cookieUri, result);
                            logger?.LogInfo(LogLevel.Trace, () => { return $"UpdateCookie {result.ToString()} expires:{result.Expiry} returned:{success} Now:{DateTime.Now}"; });
                        }
                        // Built fresh each time and written whether or not the setting was found;
                        // its Value is left unset.
                        var popupCookie = new HpCookie();
                        popupCookie.Name = "OptanonAlertBoxClosed";
                        if (string.IsNullOrEmpty(popupCookie.Domain))
                        {
                            popupCookie.Domain = weburi?.Host;
                        }
                        if (string.IsNullOrEmpty(popupCookie.Path))
                        {
                            popupCookie.Path = "/";
                        }
                        popupCookie.Expiry = DateTime.Now.AddDays(1f);
                        success = cookieMgr.UpdateCookie(cookieUri, popupCookie);
                        logger?.LogInfo(LogLevel.Trace, () => { return $"UpdateCookie {popupCookie.ToString()} expires:{popupCookie.Expiry} returned:{success} Now:{DateTime.Now}"; });

                        // Holds the UI-thread callback for 2.6 seconds after the writes, so the
                        // awaiting caller resumes only after that pause.
                        await Task.Delay(2600);
                    }
                });
            }
            logger?.LogExit("");
        }

        /// <summary>
        /// Returns the AppUsageDataOptin setting from the settings file named below, or null when
        /// appSettings is null or the entry is missing. Both cookie writers treat null as "write no
        /// consent cookie".
        /// </summary>
        public static async Task<Setting> ReadPeptoOptInSetting(IAppSettings appSettings, ILogHelper logger)
        {
            logger?.LogEnter();
            if (appSettings != null)
            {
              
                logger?.LogInfo(LogLevel.Trace, () => { return $"GetAppSetting AppUsageDataOptin "; });
                string fileName = "HPPrinterControlSettings.xml";
                // This second assignment is the name actually passed to GetAppSetting and shown in
                // the error log.
                fileName = "HPSmartSettings.xml";
				var setting = await appSettings.GetAppSetting(fileName, "AppUsageDataOptin");
                if (setting == null)
                {
                    logger?.LogError(() => { return $"Failed to get app settings for AppUsageDataOptin from {fileName}"; });
                }
                logger?.LogExit(() => { return $"ret {setting?.SettingValue}"; });
                return setting;
            }
            else
            {
                logger?.LogError("Failed _appSettings is null");
            }
            logger?.LogExit("ret null");
            return null;
        }

        /// <summary>
        /// Builds a one-entry list of the form Name/Version Platform/OsVersion, removing spaces
        /// from the app name only. For example, app "My App", version "2.1", platform P and OS "17"
        /// give "MyApp/2.1 P/17". Returns null when systemInfo is null.
        /// </summary>
        public static async Task<List<string>> GetUserAgent(ISystemInfo systemInfo, ILogHelper logger)
        {
            logger?.LogEnter();
            if (systemInfo != null)
            {
                var userAgent = new List<string>();
                // A null app name becomes an empty string in the concatenation below, giving a
                // value that starts with "/".
                var appName = systemInfo.GetAppName()?.Replace(" ", "");
                var appVer = systemInfo.GetAppVersion(true);
                var platName = systemInfo.GetPlatform().ToString();
                var osVer = await systemInfo.GetOsVersion();

                userAgent.Add(appName + "/" + appVer + " " + platName + "/" + osVer);

                logger?.LogInfo(LogLevel.Trace, () => { return $"userAgent " + userAgent[0] + " "; });

                return userAgent;
            }
            else
            {
                logger?.LogExit("");
            }
            return null;
        }

        /// <summary>
        /// Returns the cloud feature flag named ldflag, or false when ldflag is null. devFlag is
        /// not changed in this method, so the result equals ldFlagEnabled.
        /// </summary>
        public static bool IsFeatureFlagEnabled(IDeveloperSettings devSettings, ILogHelper logger, string flag, string ldflag = null)
        {
            logger?.LogEnter();
            bool flagEnabled = false;
            bool devFlag = false;
            string message = string.Empty;

            bool ldFlagEnabled = false;
            if (ldflag != null) // if LD flag is not supplied, no need to check it
            {
                // The three callbacks only append success, default-result and reason details to
                // message, which the trace log below prints.
                ldFlagEnabled = devSettings.IsCloudFeatureEnabled(ldflag,
                false,
                (bool value) =>
                {
                    message += string.Format("isSuccessResult = {0} ", value);
                },
                (bool value) =>
                {
                    message += string.Format("isDefaultResult = {0} ", value);
                },
                (string value) =>
                {
                    message += "reason = " + value + " ";
                });

                logger?.LogInfo(LogLevel.Trace, () =>
                {
                    return ldflag + " is turned " + (ldFlagEnabled ? "on" : "off") + " in LaunchDarkly settings. AdditionalInfo = " + message;
                });
            }

            // Non-short-circuit OR of two plain bools, which gives the same result as || here.
            flagEnabled = ldFlagEnabled | devFlag;
            logger?.LogExit(() => { return $"flagEnabled: {flagEnabled}, ldFlagEnabled: {ldFlagEnabled}, devFlag: {devFlag}"; });
            return flagEnabled;
        }

        /// <summary>
        /// Reads the local custom feature setting for flag and logs whether it is on.
        /// </summary>
        private static bool CheckDevFlag(IDeveloperSettings devSettings, ILogHelper logger, string flag)
        {
            bool devFlag = devSettings.IsCustomFeatureEnabled(flag);
            logger?.LogInfo(LogLevel.Trace, () => { return flag + " is turned " + (devFlag ? "on" : "off") + " in developer settings"; });
            return devFlag;
        }

        /// <summary>
        /// Registers the web view that SetWebDataSource configures; passing null clears it.
        /// </summary>
        public static void SetWKWebViewMac(WKWebView smartWebView)
        {
            _smartWebView = smartWebView;
        }

        /// <summary>
        /// Registers the fallback web view that SetWebDataSource configures when no WKWebView is
        /// registered.
        /// </summary>
        public static void SetJWebViewMac(JWebView jWebView)
        {
            _jWebView = jWebView;
        }

        /// <summary>
        /// Builds the same cookie values as CheckAndUpdateCookieBanner, but from fresh cookies
        /// without reading stored ones, and writes them into NSHttpCookieStorage through
        /// SyncCookiesWithWkWebViewAsync.
        /// </summary>
        public static async Task UpdateCookiesinWkWebView(string uriString, IAppSettings appSettings, ILogHelper logger, IHPSystemUtilities sysUtils)
        {
            logger?.LogEnter();
            try
            {
                HpCookie cookie = new HpCookie();
                // A null or malformed uriString throws here and is caught below, so no cookie is
                // written.
                var weburi = new Uri(uriString);
                // if user has opted in to send data
                Setting setting = await ReadPeptoOptInSetting(appSettings, logger);
                if (setting != null)
                {
                    cookie.Name = "OptanonConsent";
                    if (string.IsNullOrEmpty(cookie.Domain))
                    {
                        cookie.Domain = weburi?.Host;
                    }
                    if (string.IsNullOrEmpty(cookie.Path))
                    {
                        cookie.Path = "/";
                    }
                    cookie.Expiry = DateTime.Now.AddDays(1f);

                    string valueGroup = null;
                    if (setting.SettingValue == bool.TrueString)
                    {
                        valueGroup = "1:1,2:1,4:0,3:0";  //see details at http://info.onetrust.com/Optanon_Support_OneTrust_Cookie_Consent.html#categories
                    }
                    else
                    {
                        valueGroup = "1:1,2:0,4:0,3:0";  //see details at http://info.onetrust.com/Optanon_Support_OneTrust_Cookie_Consent.html#categories
                    }
                    cookie.Value = "groups=" + WebUtility.UrlEncode(valueGroup);
                    await SyncCookiesWithWkWebViewAsync(cookie, logger, uriString, sysUtils, appSettings);

                    logger?.LogInfo(LogLevel.Trace, () => { return $"SyncCookie one WithWkWebView {cookie.ToString()} expires:{cookie.Expiry} Now:{DateTime.Now}"; });
                }
                // Written even when the opt-in setting is missing.
                var popupCookie = new HpCookie();
                popupCookie.Name = "OptanonAlertBoxClosed";
                if (string.IsNullOrEmpty(popupCookie.Domain))
                {
                    popupCookie.Domain = weburi?.Host;
                }
                if (string.IsNullOrEmpty(popupCookie.Path))
                {
                    popupCookie.Path = "/";
                }
                popupCookie.Expiry = DateTime.Now.AddDays(1f);
                await SyncCookiesWithWkWebViewAsync(popupCookie, logger, uriString, sysUtils, appSettings);

                logger?.LogInfo(LogLevel.Trace, () => { return $"SyncCookie two WithWkWebView {cookie.ToString()} expires:{cookie.Expiry} Now:{DateTime.Now}"; });

            }
            catch (System.Exception e)
            {
                logger?.LogException("Exception in UpdateCookiesinWkWebView", e);
            }
            logger?.LogExit();
        }
        /// <summary>
        /// Converts hpCookie to an NSHttpCookie, stores it in the shared cookie storage, waits two
        /// seconds, then reads back the cookies for uriString. If none come back, it calls
        /// CheckAndUpdateCookieBanner to write the cookies through the cookie manager instead.
        /// </summary>
        private static async Task SyncCookiesWithWkWebViewAsync(HpCookie hpCookie, ILogHelper logger, string uriString, IHPSystemUtilities sysUtils, IAppSettings appSettings)
        {
            logger?.LogEnter();
            try
            {
                int index = 0;
                // Sized for exactly the five properties set below; keys and values stay paired by
                // position as index advances from 0 to 5.
                var keys = new string[5];
                var values = new object[5];

                keys[index] = NSHttpCookie.KeyName;
                values[index++] = hpCookie.Name;

                keys[index] = NSHttpCookie.KeyValue;
                // A null value, as on the alert-closed cookie, is replaced by the current local
                // time as text.
                if (hpCookie.Value == null) {

                    values[index++] = DateTime.Now.ToString();
                } else {

                    values[index++] = hpCookie.Value;
                }
                
                keys[index] = NSHttpCookie.KeyPath;
                values[index++] = hpCookie.Path;
                
                keys[index] = NSHttpCookie.KeyDomain;
                values[index++] = hpCookie.Domain;

                keys[index] = NSHttpCookie.KeyExpires;
                
                // A null expiry falls back to one day from now.
                if (hpCookie.Expiry == null)
                {
					DateTime dateTime = DateTime.Now + TimeSpan.FromDays(1);
                   
                    // SpecifyKind only relabels the local time as UTC without converting it, so at
                    // UTC+2 a local 10:00 becomes an NSDate for 10:00 UTC.
                    values[index++] = ((NSDate)DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
                }
                else
                {
                  
					// .DateTime drops the offset of Expiry before the same relabeling as UTC.
					values[index++] = ((NSDate)DateTime.SpecifyKind(hpCookie.Expiry.Value.DateTime, DateTimeKind.Utc));
                }
                #pragma warning disable 618
                NSHttpCookie _nsHttpCookie = new NSHttpCookie(NSDictionary.FromObjectsAndKeys(values, keys));
                #pragma warning restore 618
                
                if (_nsHttpCookie != null)
                {
                    logger?.LogEnter("Set cookie in NSHttpCookieStorage");
                    NSHttpCookieStorage.SharedStorage.SetCookie(_nsHttpCookie);
                }
                

                // Waits two seconds before reading the shared storage back.
                await Task.Delay(2000);

                //Get list of cookies associated with the current  url
                NSHttpCookie[] savedCookies = Foundation.NSHttpCookieStorage.SharedStorage.CookiesForUrl(NSUrl.FromString(uriString));
                logger?.LogInfo(LogLevel.Trace, () => { return $"savedCookies  in WkWebView {savedCookies?.Count()}"; });

                // A null or empty readback sends the same uri through the cookie-manager path.
                if(savedCookies == null || savedCookies?.Count() <=0){

                    await CheckAndUpdateCookieBanner(uriString, sysUtils, appSettings, logger);
                }

               
                logger?.LogInfo(LogLevel.Trace, () => { return $"SetCookie  in WkWebView " + hpCookie.ToString(); });
                
            }
            catch (System.Exception e)
            {
                logger?.LogException("Exception in SaveCookiesToWkWebView", e);
            }

            logger?.LogExit();
        }

        /// <summary>
        /// Copies each cookie stored for uriString into the default WKWebsiteDataStore and assigns
        /// that store to the registered web view. If neither web view is registered, only the copy
        /// happens. Exceptions are logged, and the 10 ms delay and exit log run either way.
        /// </summary>
        private static async Task SetWebDataSource(string uriString, ILogHelper logger) {

            logger?.LogEnter("Enter SetWebDataSource");
            try
            {
                NSHttpCookie[] savedCookies = Foundation.NSHttpCookieStorage.SharedStorage.CookiesForUrl(NSUrl.FromString(uriString));
                logger?.LogInfo(LogLevel.Trace, () => { return $"savedCookies  in WkWebView {savedCookies?.Count()}"; });

                WKWebsiteDataStore store = WKWebsiteDataStore.DefaultDataStore;
                foreach(var cookie in savedCookies){
                    // The completion handler is null, so the loop does not wait for each copy to
                    // finish.
                    store.HttpCookieStore.SetCookie(cookie, null);
                }

                if (_smartWebView != null) {
                    logger?.LogEnter("Set datastore in _smartWebView");

                    _smartWebView.Configuration.WebsiteDataStore = store;
                    // A new process pool is assigned together with the data store.
                    _smartWebView.Configuration.ProcessPool = new WKProcessPool();
                }else if(_jWebView != null) {
                    logger?.LogEnter("Set datastore in jwebview");

                    _jWebView.WkWebView.Configuration.WebsiteDataStore = store;
                    _jWebView.WkWebView.Configuration.ProcessPool = new WKProcessPool();
                }
            } catch (System.Exception e) {
                logger?.LogException("Exception in SetWebDataSource", e);
            }
            await Task.Delay(10);
            logger?.LogExit("Exit SetWebDataSource");
        }
        /// <summary>
        /// Entry point; a null or empty uriString does nothing. NSHttpCookieStorage is filled first
        /// so that SetWebDataSource, which runs last, copies what UpdateCookiesinWkWebView stored.
        /// Exceptions from any step are logged here.
        /// </summary>
        public static async Task UpdateCookiesWithWebView(string uriString, IAppSettings appSettings, ILogHelper logger, IHPSystemUtilities sysUtils) {
            logger?.LogEnter("Enter UpdateCookiesWithWebView");
            try {
                if (!String.IsNullOrEmpty(uriString)) {
                    await UpdateCookiesinWkWebView(uriString, appSettings, logger, sysUtils);
                    await CheckAndUpdateCookieBanner(uriString, sysUtils, appSettings, logger);
                    await SetWebDataSource(uriString, logger);
                   
                }
            } catch (System.Exception e) {
                logger?.LogException("Exception in UpdateCookiesWithWebView", e);
            }
            logger?.LogExit("Exit UpdateCookiesWithWebView");
        }
    }
}
