/*
 * Process-wide crash reporter: InitializeAsync creates the SmartLyticsClient and posts a session,
 * caching app, region, language and OS version in fields that SendCrashAsync later copies into
 * each crash report. SendCrashAsync returns silently while no client exists, so reports made
 * before initialization are dropped. The device setters store their values in fields.
 */
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXVEVO.CrashTracker
{
    public class SmartCrashTracker
    {
        static HttpClient _httpClient = new HttpClient();

        string Id;
        string App;
        string Region;
        string Language;
        string Platform;
        string OsVersion;
        ILogHelper _logHelper;
        bool _isOpted;
        SmartLyticsClient _smartLyticsClient;
        string DeviceName;
        string DeviceConnectivity;

        private SmartCrashTracker()
        {
        }

        private static SmartCrashTracker _instance = null;
        private static readonly object padlock = new object();

        public static SmartCrashTracker Instance
        {
            get
            {
                // The lock is taken on every read, not only on first creation, so concurrent first
                // calls cannot build two instances.
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new SmartCrashTracker();
                    }
                    return _instance;
                }
            }
        }


        /// <summary>
        /// Exceptions here go to the console rather than the caller, so a failure leaves whatever
        /// was assigned before it, such as the log helper, in place.
        /// </summary>
        public async Task InitializeAsync(IHPSystemUtilities systemUtilities, string configConnStr, 
            ILogHelper logHelper, string platform, bool isOpted = true)
        {
            try
            {
                _logHelper = logHelper;
                _isOpted = isOpted;
                _smartLyticsClient = new SmartLyticsClient(configConnStr);

                if (_smartLyticsClient == null)
                {
                    return;
                }

                // Spaces are stripped because this version becomes App and feeds the session
                // partition key.
                var appVersion = systemUtilities.SystemInfo.GetAppVersion(true).Replace(" ", "");
                await PostSession(appVersion, systemUtilities, platform, isOpted);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public async Task PostSession(string appVersion, IHPSystemUtilities systemUtilities, string platform, bool isOpted = true)
        {
            Platform = platform;
            App = appVersion;
            Region = systemUtilities.SystemInfo.GetCurrentRegion();
            Language = systemUtilities.SystemInfo.GetCurrentLanguage();
            OsVersion = await systemUtilities.SystemInfo.GetOsVersion();
            // Date uses the current culture's short date format, so the partition key text depends
            // on locale; Id stays null because SmartLyticsClient.Start overwrites it with its own
            // session GUID.
            Session session = new Session { Id = null, App = appVersion, Region = Region, Language = Language, Platform = Platform, Date = DateTime.Now.ToShortDateString(), Extras = "" };
            if (_smartLyticsClient != null)
            {
                _ = await _smartLyticsClient.Start(session);
            }
        }

        public void SetSelectedDevice(string device)
        {
            DeviceName = device;
        }
        public void SetSelectedDeviceConnectivity(bool? isNetwork)
        {
            if (isNetwork != null)
            {
                // A null argument leaves the previous value unchanged; true maps to "Network",
                // false to "USB".
                DeviceConnectivity = isNetwork == true ? "Network" : "USB";
            }
        }

        public async Task SendCrashAsync(Exception ex)
        {
            if (_smartLyticsClient == null)
            {
                return;
            }

            var logFolder = _logHelper.OobeLogFolder;
            var logFile = _logHelper.OobeLogFileName;
            var oobeFile = Path.Combine(logFolder, logFile);

            // 1. Send Crash Data
            var logOpted = "0";
            // The log argument carries "1" or "0" for the opt-in choice, not the log contents; the
            // log file itself is uploaded only when opted in, after the crash post completes.
            if(_isOpted)
            {
                logOpted = "1";
            }
            var crash = new CrashDTO(App, Platform, OsVersion, Language, Region, logOpted, ex);
            await _smartLyticsClient?.PostCrashAsync(crash);

            if (_isOpted)
            {
                await _smartLyticsClient?.UploadLog(oobeFile);
            }
        }
    }
}
