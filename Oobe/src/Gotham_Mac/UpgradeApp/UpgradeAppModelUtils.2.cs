/*
 * Decides whether a newer app build is available and whether this launch is the first since an
 * upgrade. UpgradeIsAvailable compares the local version (bundle marketing version plus build
 * number, or a user-defaults override) with the version parsed from a server JSON response.
 * GetServerMacAppJSONFileContents supplies that response, either cached in a static string or read
 * fresh from a local file. RunningNewlyUpgradedApp compares the local version with the one saved
 * in app settings at the previous launch, saves the current one, and caches its answer in static
 * flags for the rest of the process. Settings reads block on their async calls, while writes start
 * the save and return without awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using DryIoc;
using Foundation;
using Gotham_Common;
using CoreFoundation;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsCK;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.CloudServices;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SessionManager;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Catalog;
using AppKit;
using IXVEVO.Jarvis.SysUtils;

namespace Gotham_Mac.UpgradeApp
{
    public class UpgradeAppModelUtils
    {
        /// <summary>
        /// Set by the first RunningNewlyUpgradedApp call, so the settings comparison and write
        /// happen once per process; later calls return the cached gIsNewlyUpgraded.
        /// </summary>
        static bool gNewlyUpgradedAppBeenThere = false;
        static bool gIsNewlyUpgraded = false;

        /// <summary>
        /// Cached server response; an empty string means it was not yet fetched or the last fetch
        /// failed, so the next call fetches again.
        /// </summary>
        static string gMacAppJSONContentsString = "";
        
        /// <summary>
        /// Runs the check synchronously on the calling thread and invokes completionAction before
        /// returning.
        /// </summary>
        public static void UpgradeIsAvailableAsync(BaseViewController parentViewController, Action<bool> completionAction,bool forceReload = false)
        {
            bool upgradeIsAvail = UpgradeAppModelUtils.UpgradeIsAvailable(parentViewController,forceReload);
            completionAction(upgradeIsAvail);
        }

        /// <summary>
        /// Returns true only when the server version is strictly greater than the local one. For
        /// example, server 5.2.0 against local 5.1.9 compares 5 = 5, then 2 &gt; 1, and gives true.
        /// An empty server version, as when the payload has no Version value, returns false.
        /// </summary>
        public static bool UpgradeIsAvailable(BaseViewController parentViewController, bool forceReload = false)
        {
            string currAppVersion = GetAppVersionString(parentViewController?.LogHelper);
            parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "UpgradeIsAvailable: currAppVersion = " + currAppVersion);
            string serverAppVersion = GetServerAppVersionString(parentViewController,forceReload);
            parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "UpgradeIsAvailable: serverAppVersion = " + serverAppVersion);

            if (string.IsNullOrEmpty(serverAppVersion)) return false;

            return UpgradeAppModelUtils.VersionString1GreaterThanVersionString2(serverAppVersion, currAppVersion, parentViewController?.LogHelper);
        }


        /// <summary>
        /// Example: with 5.1.3 saved and 5.2.0 running, the first call returns true and saves
        /// 5.2.0; on the next launch of 5.2.0 the saved value matches, so it returns false. With
        /// nothing saved, the read yields an empty string and the comparison returns false.
        /// </summary>
        public static bool RunningNewlyUpgradedApp(IXVEVO.Jarvis.Storage.IAppSettings appSettings, ILogHelper logHelper = null)
        {
            logHelper?.LogEnter();

            if(gNewlyUpgradedAppBeenThere == false)
            {
                string currAppVersion = UpgradeAppModelUtils.GetAppVersionString(null);
                string priorAppVersion = UpgradeAppModelUtils.ReadLastSavedAppVersionStringFromAppPrefs(appSettings);

                logHelper?.LogInfo(LogLevel.Debug, () => "currVersion:" + currAppVersion + " priorVersion:" + priorAppVersion);

                gIsNewlyUpgraded = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2(currAppVersion, priorAppVersion);

                logHelper?.LogInfo(LogLevel.Debug, () => "Writing $" + currAppVersion + " to the settings file.");
                // The save task is started but not awaited, so this method returns before the
                // write finishes.
                UpgradeAppModelUtils.WriteLastSavedAppVersionStringToAppPrefs(appSettings,currAppVersion);

                gNewlyUpgradedAppBeenThere = true;
            }
            logHelper?.LogExit(gIsNewlyUpgraded ? "true" : "false");
            return gIsNewlyUpgraded;
        }


        public static bool ReadNeverAgainValueFromAppPrefs (IXVEVO.Jarvis.Storage.IAppSettings appSettings)
        {
            // Blocks the caller on Result until the settings read completes; exceptions from the
            // read surface wrapped in an AggregateException.
            return Task.Run(async () => await UpgradeAppModelUtils.ReadBoolValueFromAppSettingsAsync(appSettings, "UANoticesSilenced")).Result;
        }

        public static void WriteNeverAgainValueToAppPrefs(IXVEVO.Jarvis.Storage.IAppSettings appSettings,bool NeverAgainFlagValue)
        {
            // The returned task is not awaited; ConfigureAwait here does not make the caller wait
            // for the save.
            UpgradeAppModelUtils.WriteBoolToAppSettingsAsync(appSettings,"UANoticesSilenced", NeverAgainFlagValue).ConfigureAwait(false);
        }


        public static string GetAppVersionString(ILogHelper logHelper = null)
        {
            logHelper?.LogEnter();

            // Example: marketing version 5.2 and build 117 give 5.2.117; a non-empty OAV user
            // default replaces the whole string.
            string appVString = UpgradeAppModelUtils.GetAppMarketingVersion() + "." + UpgradeAppModelUtils.GetAppBuildNumber();
            string devOverrideAppVersionString = UpgradeAppModelUtils.GetDevOverrideAppVersionString();
            if (devOverrideAppVersionString != null && devOverrideAppVersionString.Length > 0)
            {
                appVString = devOverrideAppVersionString;
            }

            logHelper?.LogExit(() => "appVString: " + appVString);
            return appVString;
        }

        public static string GetDevOverrideAppVersionString()
        {
            // StringForKey returns null when the key is absent; that becomes an empty string,
            // which GetAppVersionString treats as no override.
            string devOverrideAppVersionString = NSUserDefaults.StandardUserDefaults.StringForKey("OAV");
            if(devOverrideAppVersionString == null)
            {
                devOverrideAppVersionString = "";
            }
            return devOverrideAppVersionString;
        }
        public static void SetDevOverrideAppVersionString(string appVersion)
        {
            // Storing an empty string, including for null input, clears the override in effect,
            // because empty values are ignored when the version is read.
            if (appVersion == null)
            {
                appVersion = "";
            }
            NSUserDefaults.StandardUserDefaults.SetString(appVersion, "OAV");
        }
        
        public static string ReadLastSavedAppVersionStringFromAppPrefs(IXVEVO.Jarvis.Storage.IAppSettings appSettings)
        {
            // Yields an empty string when no setting exists for the key.
            return Task.Run(() => UpgradeAppModelUtils.ReadStringValueFromAppSettingsAsync(appSettings, "LastLaunchAppVersion")).Result;
        }

        public static void WriteLastSavedAppVersionStringToAppPrefs(IXVEVO.Jarvis.Storage.IAppSettings appSettings, string currVersionString)
        {
            UpgradeAppModelUtils.WriteStringToAppSettingsAsync(appSettings, "LastLaunchAppVersion",currVersionString).ConfigureAwait(false);
        }


        /// <summary>
        /// Uses the cached or local-file JSON, so repeated calls don't refetch unless forceReload
        /// is true; the result is the payload's Version, or 0.0 when it can't be deserialized.
        /// </summary>
        public static string GetServerAppVersionString(BaseViewController parentViewController,bool forceReload = false)
        {
            string jsonString = UpgradeAppModelUtils.GetServerMacAppJSONFileContents(parentViewController,forceReload);
            parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "Upgrade: GetServerAppVersionString() jsonString = " + jsonString);
            string vstring = UpgradeAppModelUtils.ParseAppVersionFromJSONString(jsonString);
            parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "Upgrade: GetServerAppVersionString() vtring = " + vstring);
            return vstring;
        }


        /// <summary>
        /// Reads the same JSON as a list of entries and returns the download URL of the
        /// highest-version entry; it falls back to 0.0 when parsing fails or the list is empty.
        /// </summary>
        public static string GetServerFTPDownloadURL(BaseViewController parentViewController,bool forceReload = false)
        {
            string jsonString = UpgradeAppModelUtils.GetServerMacAppJSONFileContents(parentViewController,forceReload);
            parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "Upgrade: GetServerFTPDownloadURL() jsonString = " + jsonString);
            string vstring =  UpgradeAppModelUtils.ParseFtpDownloadURLFromJSONString(jsonString);
            parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "Upgrade: GetServerFTPDownloadURL() vtring = " + vstring);
            return vstring;
        }

        //If version1 > version2 return true
        public static bool VersionString1GreaterThanVersionString2(string VersionString1, string VersionString2, ILogHelper logHelper = null)
        {
            // Compares dot-separated components from left to right as integers and stops at the
            // first difference; a missing component counts as 0. Examples: 1.2 vs 1.3 is false at
            // the second component; 1.2.3 vs 1.2 is true because 3 > 0; 1.2 vs 1.2 is false; an
            // empty or null second string returns false without comparing.
            logHelper?.LogEnter(() => "Comparing VersionString1: " + VersionString1 + " to VersionString2: " + VersionString2);
            bool isGreater = false;
            if (!string.IsNullOrEmpty(VersionString2))
            {
                string[] ver1Array = new string[0];
                string[] ver2Array = new string[0];
                if (VersionString1 != null)
                {
                    ver1Array = VersionString1.Split('.');
                }
                if (VersionString2 != null)
                {
                    ver2Array = VersionString2.Split('.');
                }

                int numComponentsVer1 = ver1Array.Length;
                int numComponentsVer2 = ver2Array.Length;

                // Only version 1's components are walked, so extra trailing components in version
                // 2 can't change the outcome once the shared ones are equal; 1.2 vs 1.2.3 is
                // false.
                for (int i = 0; !isGreater && i < numComponentsVer1; i++)
                {
                    int v1 = 0;
                    bool didParseVer1 = int.TryParse(ver1Array[i], out v1);
                    int v2 = 0;
                    // When a component of version 1 doesn't parse, v1 and v2 both stay 0 and the
                    // loop moves on, so an empty string vs 1.2 is false.
                    if ((didParseVer1) && (i < numComponentsVer2))
                    {
                        int.TryParse(ver2Array[i], out v2);
                    }
                    if (v1 > v2)
                    {
                        isGreater = true;
                        break;
                    }
                    else if (v1 < v2)
                    {
                        //if this version component is less, then don't bother with other components
                        break;
                    }
                }
            }
            logHelper?.LogExit(() => String.Format("Is {0} greater than {1}, {2}", VersionString1, VersionString2, isGreater));
            return isGreater;
        }

        public static void DoFtpDownload(BaseViewController parentViewController, Action<int,int> progressAction, Action<bool, string, string> downloadCompletionAction)
        {
            bool didDownload = false;
            string errorMessage = "";
            string downloadFilePathString = "";
            downloadCompletionAction.Invoke(didDownload, downloadFilePathString, errorMessage);
        }
        public static void utest(IXVEVO.Jarvis.Storage.IAppSettings appSettings)
        {
            UpgradeAppModelUtils.GetAppVersionString();
            UpgradeAppModelUtils.GetServerAppVersionString(null);
            UpgradeAppModelUtils.GetServerAppVersionString(null);
            UpgradeAppModelUtils.GetServerAppVersionString(null,true);

            UpgradeAppModelUtils.UpgradeIsAvailable(null);
            UpgradeAppModelUtils.UpgradeIsAvailable(null);
            UpgradeAppModelUtils.UpgradeIsAvailable(null,true);
            
            UpgradeAppModelUtils.RunningNewlyUpgradedApp(appSettings);
            UpgradeAppModelUtils.RunningNewlyUpgradedApp(appSettings);
            
            UpgradeAppModelUtils.GetServerFTPDownloadURL(null);
            
            UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2","1.3");
            UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2.3","1.2");
            UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2", "1.2");
            UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("", "1.2");
            UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2.3", null);
            UpgradeAppModelUtils.VersionString1GreaterThanVersionString2(null, null);
        }




        /// <summary>
        /// A missing setting reads as false; any stored value other than exactly bool.FalseString
        /// reads as true.
        /// </summary>
        static async Task<bool> ReadBoolValueFromAppSettingsAsync(IXVEVO.Jarvis.Storage.IAppSettings appSettings, String appSettingKey)
        {
            var appSettingQueryResult = await appSettings.GetAppSetting("HPSmartSettings.xml",  appSettingKey );
            return appSettingQueryResult != null && !appSettingQueryResult.SettingValue.Equals(bool.FalseString) ? true : false;
        }

        static async Task WriteBoolToAppSettingsAsync(IXVEVO.Jarvis.Storage.IAppSettings appSettings, String appSettingKey, bool appSettingValue)
        {
            // Booleans are stored as bool.TrueString or bool.FalseString, which matches the exact
            // comparison the reader uses; each save also passes the bundle's short version string.
            string saveValue = (appSettingValue == true) ? bool.TrueString : bool.FalseString;
            string appVersionShort = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
            await appSettings.SaveAppSetting("HPSmartSettings.xml", appVersionShort, appSettingKey, saveValue);
        }

        /// <summary>
        /// Returns an empty string when the setting is absent.
        /// </summary>
        static async Task<String> ReadStringValueFromAppSettingsAsync(IXVEVO.Jarvis.Storage.IAppSettings appSettings, String appSettingKey)
        {
            var appSettingQueryResult = await appSettings.GetAppSetting("HPSmartSettings.xml", appSettingKey);
            string retval = "";
            if (appSettingQueryResult != null)
            {
                retval = appSettingQueryResult.SettingValue;
            }
            return retval;
        }

        static async Task WriteStringToAppSettingsAsync(IXVEVO.Jarvis.Storage.IAppSettings appSettings, String appSettingKey, String appSettingValue)
        {
            string appVersionShort = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
            await appSettings.SaveAppSetting("HPSmartSettings.xml", appVersionShort, appSettingKey, appSettingValue);
        }



        static string GetAppMarketingVersion()
        {
            return NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
        }
        
        static string GetAppBuildNumber()
        {
            return NSBundle.MainBundle.InfoDictionary["CFBundleVersion"].ToString();
        }

        static string GetMacOSVersionString()
        {
            return NSProcessInfo.ProcessInfo.OperatingSystemVersion.ToString();
        }

        /// <summary>
        /// Example: OS version 13.4.1 gives 13.4.
        /// </summary>
        static string GetMacOSMajMinVersionString()
        {
            NSOperatingSystemVersion os = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            return os.Major.ToString() + "."  + os.Minor.ToString();

        }

        /// <summary>
        /// Builds a query from fixed client, OS and model values plus the current language and
        /// region from SystemInfo; the values are appended without URL encoding.
        /// </summary>
        static string GetWinAppHTTPRequestString()
        {
            var clientParam = "WinSwSetup20";
            var osParam = "Windows+NT+6.1";

            SystemInfo winSysInfo = new SystemInfo();
            var languageParam = winSysInfo.GetCurrentLanguage();
            var regionParam = winSysInfo.GetCurrentRegion();
            var modelParam = "winswsetup";

            var HTTPRequestString = "https://swls.example/ediags/solutions/software/v3" +
                                    "?client=" + clientParam +
                                    "&os=" + osParam +
                                    "&lc=" + languageParam +
                                    "&cc=" + regionParam +
                                    "&modelName=" + modelParam;
            return HTTPRequestString;
        }
        
        static string GetAppHTTPRequestString()
        {
            // Appends a fixed path and query to the update base URL configured for the current
            // server.
            var HTTPRequestString = CommonConventionsPerServer.Singleton.APP_UPDATE_BASEURL + "smart-app/update-needed?os=mac-easyStartPro";
            return HTTPRequestString;
        }


        /// <summary>
        /// A JSON file in the local storage folder takes priority and is reread on every call
        /// without touching the cache; otherwise the server is queried only when the cache is empty
        /// or forceReload is set.
        /// </summary>
        static string GetServerMacAppJSONFileContents(BaseViewController parentViewController,bool forceReload = false)
        {
            String macAppJSONFilePath = DryIoc.Resolver.Resolve<IHPFileSystem>(BaseViewController.TheContainer).GetLocalStorageFolderPath() + "/SwlsServerDummyInput.json";

            if (System.IO.File.Exists(macAppJSONFilePath))
            {
                using (var streamReader = new StreamReader(macAppJSONFilePath))
                {
                    return streamReader.ReadToEnd();
                }
            }
            else
            {
                // The non-short-circuit | evaluates both operands, which gives the same result as
                // || here.
                if (gMacAppJSONContentsString == "" | forceReload == true)
                {
                    gMacAppJSONContentsString = GetHTTPFileContents(parentViewController, GetAppHTTPRequestString());
                    // A null download is stored as an empty string, so the cache stays non-null
                    // and the next call retries.
                    if (gMacAppJSONContentsString == null)
                    {
                        gMacAppJSONContentsString = "";
                    }
                }
                return gMacAppJSONContentsString;
            }
        }

        /// <summary>
        /// Network and HTTP errors are logged and swallowed, and string.Empty is returned; the
        /// caller then keeps an empty cache and retries next time.
        /// </summary>
        static String GetHTTPFileContents(BaseViewController parentViewController,String requestString)
        {
            parentViewController?.LogHelper?.LogEnter("Upgrade");
            String fileContents = string.Empty;
            try
            {
                WebClient wc = new WebClient();

                parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "Upgrade: GetHTTPFileContents() for request = " + requestString);

                fileContents = wc.DownloadString(requestString);

                parentViewController?.LogHelper?.LogInfo(LogLevel.Debug, () => "Upgrade: GetHTTPFileContents() fileContents = " + fileContents);
            }
            catch (Exception e)
            {
                parentViewController?.LogHelper?.LogException("Upgrade: GetHTTPFileContents() ", e, false);
            }
            parentViewController?.LogHelper?.LogExit("Upgrade");
            return fileContents;
        }

        
        static string GetDownloadFolderPath()
        {
            // Takes the first Downloads folder URL in the user domain and returns its file-system
            // path.
            var downloadFolderURL = NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User)[0];
            return downloadFolderURL.Path;
        }
        

        static string ParseAppVersionFromJSONString(string jsonStringContent)
        {
            // Returns 0.0 when deserialization fails; if the payload lacks a Version value, the
            // property's null is returned instead.
            string retVal = "0.0";
            ServerVersion serverVersion = DeSerializeVersion(jsonStringContent);
            if (serverVersion != null)
            {
                retVal = serverVersion.Version;
            }
            return retVal;
        }

        static string ParseFtpDownloadURLFromJSONString(string jsonStringContent)
        {
            string retVal = "0.0";
            var entries = DeSerialize(jsonStringContent);
            if (entries != null)
            {
                //Find latest entry, we'll search in case they rearrange it for us
                var highestEntry = GetHighestEntry(entries);
                if (highestEntry != null)
                {
                    retVal = highestEntry.FtpURL;
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Extracts a value by plain string splitting. For {"version":"1.2"}, the comma split gives
        /// one piece; its colon split gives the key part {"version", whose quote split yields
        /// version. The value is the text after that key part and one colon, "1.2"}, whose quote
        /// split yields 1.2. A value containing commas is cut at the first comma, and an empty
        /// string is returned when the key isn't found.
        /// </summary>
        static string CheapJSONExtractValueForKey(string jsonStringContent,string jsonKeyToFind)
        {
            string retVal = "";
            if (!string.IsNullOrEmpty(jsonStringContent) && !string.IsNullOrEmpty(jsonKeyToFind))
            {
                string[] jsonKeyValuePairs = jsonStringContent.Split(',');

                foreach (string jsonKeyValuePair in jsonKeyValuePairs)
                {
                    string[] jsonSubargs = jsonKeyValuePair.Split(':');
                    if (jsonSubargs.Length >= 2)
                    {
                        string foundJSONKey = "";
                        string keyString = jsonSubargs[0];
                        int keyStringLength = keyString.Length;
                        string[] keyTokens = keyString.Split('"');

                        if (keyTokens.Length > 0)
                        {
                            // An unquoted key yields one token, which is used whole; a quoted
                            // key's name is the text between its first two quotes.
                            if (keyTokens.Length == 1)
                            {
                                foundJSONKey = keyTokens[0];
                            }
                            else
                            {
                                foundJSONKey = keyTokens[1];
                            }
                        }
                        if (foundJSONKey.Equals(jsonKeyToFind))
                        {
                            //Seek past the end of the key string independent of how many leading/trailing quotes there were
                            string valueString = jsonKeyValuePair.Substring(keyStringLength + 1);
                            string[] valueTokens = valueString.Split('"');
                            if (valueTokens.Length > 0)
                            {
                                if (valueTokens.Length == 1)
                                {
                                    retVal = valueTokens[0];
                                    break;
                                }
                                else
                                {
                                    retVal = valueTokens[1];
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when the JSON can't be deserialized, after writing the error message to the
        /// console.
        /// </summary>
        public static List<SwlsEntry> DeSerialize(string jsonString)

        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SwlsEntry>>(jsonString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }
        /// <summary>
        /// Picks the entry whose Version is highest by System.Version ordering; on equal versions
        /// the later entry wins because of the &lt;= 0 test. Example: 2.0, 3.1, 3.1 returns the
        /// third entry. Each Version must parse as a System.Version with at least two numeric
        /// components, or its constructor throws. An empty list returns null.
        /// </summary>
        public static SwlsEntry GetHighestEntry(List <SwlsEntry> entries)
        {
            SwlsEntry retVal = null;

            foreach(var entry in entries)
            {
                if(retVal == null)
                {
                    retVal = entry;
                }
                else
                {
                    var prev_hi = new Version(retVal.Version);
                    var curr = new Version(entry.Version);

                    if (prev_hi.CompareTo(curr) <= 0)
                    {
                        retVal = entry;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Works the same way as DeSerialize for a single object: a failure prints the message and
        /// returns null.
        /// </summary>
        public static ServerVersion DeSerializeVersion(string jsonString)

        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ServerVersion>(jsonString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }


    }

    /// <summary>
    /// JSON model for one server entry; the shown code reads only Version and FtpURL, and the
    /// object-typed properties accept any JSON value shape.
    /// </summary>
    public class SwlsEntry
    {
        public string SoftwareId { get; set; }

        public string PID { get; set; }

        public object ProductNumber { get; set; }

        public string ModelName { get; set; }

        public object lc { get; set; }

        public object cc { get; set; }

        public string Type { get; set; }

        public string Identifier { get; set; }

        public string IdentifierType { get; set; }

        public string Version { get; set; }

        public string MinVersion { get; set; }

        public string Function { get; set; }

        public string FtpURL { get; set; }

        public object HelpURL { get; set; }

        public object Title { get; set; }

        public object Description { get; set; }
    }


    /// <summary>
    /// JSON model for the version payload read by ParseAppVersionFromJSONString.
    /// </summary>
    public class ServerVersion
    {
        public string Version { get; set; }
    }


}
