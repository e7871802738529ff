/*
 * Checks whether the update server offers a newer app version and whether this launch follows an
 * upgrade. The server check reads JSON through GetServerMacAppJSONFileContents, which prefers a
 * local override file and otherwise caches one HTTP download in a static string. It then parses a
 * version from that JSON and compares it part by part with the bundle's version, or a
 * user-defaults override, through VersionString1GreaterThanVersionString2. The upgrade check
 * compares the running version with the one last saved in app settings, then saves the running
 * version; static flags make this happen once per process. Settings are read by blocking on async
 * calls.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using DryIoc;
using Gotham_Common;
using Newtonsoft.Json;

namespace Gotham_Mac.UpgradeApp
{
	using System.Collections.Generic;

	public class UpgradeAppModelUtils
	{
	    /// <summary>
	    /// Set after the first RunningNewlyUpgradedApp call, so later calls return the stored
	    /// gIsNewlyUpgraded without touching settings.
	    /// </summary>
	    private static bool gNewlyUpgradedAppBeenThere = false;
	    private static bool gIsNewlyUpgraded = false;
	    /// <summary>
	    /// Cached server response. An empty string means it has not been fetched yet or the fetch
	    /// failed; either case triggers a new download on the next call.
	    /// </summary>
	    private static string gMacAppJSONContentsString = "";

	    /// <summary>
	    /// Runs synchronously, including any network fetch, and calls completionAction on the
	    /// calling thread before returning.
	    /// </summary>
	    public static void UpgradeIsAvailableAsync(BaseViewController parentViewController, Action<bool> completionAction, bool forceReload = false)
	    {
            completionAction(UpgradeAppModelUtils.UpgradeIsAvailable(parentViewController, forceReload));
	    }

	    // returns false if nothing found
	    public static bool UpgradeIsAvailable(BaseViewController parentViewController, bool forceReload = false)
        {
	        // parentViewController may be null; the ?. chains then skip logging.
	        string currAppVersion = GetAppVersionString(parentViewController?.LogHelper);
	        parentViewController?.LogHelper?.LogInfo(()=> {return "UpgradeIsAvailable: currAppVersion = " + currAppVersion; });
	        string serverAppVersion = GetServerAppVersionString(parentViewController, forceReload);
	        parentViewController?.LogHelper?.LogInfo(() => { return "UpgradeIsAvailable: serverAppVersion = " + serverAppVersion; });
	        // Null or empty occurs when the JSON parses but has no Version. A failed parse yields
	        // "0.0" instead, which is not greater than any version whose first part is positive.
	        if (string.IsNullOrEmpty(serverAppVersion))
	        {
	            return false;
	        }
            // Example: server "2.4.0" against current "2.3.104" compares 2 with 2, then 4 with 3,
            // and returns true.
            return UpgradeAppModelUtils.VersionString1GreaterThanVersionString2(serverAppVersion, currAppVersion, parentViewController?.LogHelper);
        }
	    // To determine if true need to read AppPrefs. If false, then we've already been there.
	    public static bool RunningNewlyUpgradedApp(IAppSettings appSettings, ILogHelper logHelper = null)
	    {
	        logHelper?.LogEnter("");
	        // Only the first call per process reads and writes settings.
	        if (!gNewlyUpgradedAppBeenThere)
	        {
                var currAppVersion = GetAppVersionString();
	            // Empty on the first launch, because a missing setting reads as "". The comparison
	            // returns false for an empty second string, so a fresh install does not count as
	            // upgraded.
	            string priorAppVersion = ReadLastSavedAppVersionStringFromAppPrefs(appSettings);
	            logHelper?.LogInfo(()=> { return $"currVersion:{currAppVersion} priorVersion:{priorAppVersion}"; });
	            // Example: current "1.1.0" over prior "1.0.5" gives true, and the same version on
	            // both sides gives false.
	            gIsNewlyUpgraded = VersionString1GreaterThanVersionString2(currAppVersion, priorAppVersion);
	            logHelper?.LogInfo(()=> { return $"Writing ${currAppVersion} to the settings file.";});
	            // Saved after comparing, so the next launch sees this version as the prior one.
	            WriteLastSavedAppVersionStringToAppPrefs(appSettings, currAppVersion);
                gNewlyUpgradedAppBeenThere = true;
	        }
	        logHelper?.LogExit(gIsNewlyUpgraded ? "true" : "false");
	        return gIsNewlyUpgraded;
	    }

        public static bool ReadNeverAgainValueFromAppPrefs(IAppSettings appSettings)
        {
            // Blocks the calling thread until the settings read finishes.
            return Task.Run(async () => { return await ReadBoolValueFromAppSettingsAsync(appSettings, "UANoticesSilenced"); }).Result;
        }

        public static void WriteNeverAgainValueToAppPrefs(IAppSettings appSettings, bool NeverAgainFlagValue)
        {
            // Starts the save and returns without waiting for it to finish.
            WriteBoolToAppSettingsAsync(appSettings, "UANoticesSilenced", NeverAgainFlagValue).ConfigureAwait(false);
            return;
        }

        public static string GetAppVersionString(ILogHelper logHelper = null)
        {
            logHelper?.LogEnter("");
            // Example: marketing version "2.3" and build "104" give "2.3.104".
            string appVString = GetAppMarketingVersion() + "." + GetAppBuildNumber();
            var devAppVersion = GetDevOverrideAppVersionString();
            // A non-empty developer override replaces the bundle version completely.
            if (!string.IsNullOrEmpty(devAppVersion))
            {
                appVString = devAppVersion;
            }
            logHelper?.LogExit(()=> { return "appVString: " + appVString; });
            return appVString;
        }

        public static string GetDevOverrideAppVersionString()
        {
            // Reads the override stored under the key OAV. A missing key becomes "", so callers
            // only need an emptiness check.
            string userDefault = NSUserDefaults.StandardUserDefaults.StringForKey("OAV");
            if (userDefault == null)
            {
                userDefault = "";
            }
            return userDefault;
        }

	    public static void SetDevOverrideAppVersionString(string appVersion)
	    {
            // A null is stored as "", which GetAppVersionString treats as no override.
            if (appVersion == null)
            {
                appVersion = "";
            }
            NSUserDefaults.StandardUserDefaults.SetString(appVersion, "OAV");
        }

        public static string ReadLastSavedAppVersionStringFromAppPrefs(IAppSettings appSettings)
        {
            // Blocks until the read finishes; gives "" when the setting is missing.
            return Task.Run(() => { return ReadStringValueFromAppSettingsAsync(appSettings, "LastLaunchAppVersion"); }).Result;
        }

        public static void WriteLastSavedAppVersionStringToAppPrefs(IAppSettings appSettings, string currVersionString)
        {
            WriteStringToAppSettingsAsync(appSettings, "LastLaunchAppVersion", currVersionString).ConfigureAwait(false);
        }

        public static string GetServerAppVersionString(BaseViewController parentViewController, bool forceReload = false)
        {
            // May download from the server unless the contents are cached or an override file
            // exists.
            string jsonString = GetServerMacAppJSONFileContents(parentViewController, forceReload);
	        parentViewController?.LogHelper?.LogInfo(()=> { return "Upgrade: GetServerAppVersionString() jsonString = " + jsonString; });
            string vstring = ParseAppVersionFromJSONString(jsonString);
            parentViewController?.LogHelper?.LogInfo(()=> { return "Upgrade: GetServerAppVersionString() vtring = " + vstring; });
            return vstring;
        }

        public static string GetServerFTPDownloadURL(BaseViewController parentViewController, bool forceReload = false)
        {
            string jsonString = GetServerMacAppJSONFileContents(parentViewController, forceReload);
	        parentViewController?.LogHelper?.LogInfo(()=> { return "Upgrade: GetServerFTPDownloadURL() jsonString = " + jsonString; });
            // Returns "0.0" when the contents do not deserialize as a list of entries.
            string vstring = ParseFtpDownloadURLFromJSONString(jsonString);
            parentViewController?.LogHelper?.LogInfo(()=> { return "Upgrade: GetServerFTPDownloadURL() vtring = " + vstring; });
            return vstring;
        }

        // Semantic versioning checker
        //     returns TRUE if versionString1 is GREATER than versionString2
        public static bool VersionString1GreaterThanVersionString2(string VersionString1, string VersionString2, ILogHelper logHelper = null)
        {
            logHelper?.LogEnter(()=> {return $"Comparing VersionString1: {VersionString1} to VersionString2: {VersionString2}"; });
            bool isGreater = false;
            // A null or empty second version always gives false, so nothing counts as newer than
            // an unknown version; equal strings also give false.
            if (!string.IsNullOrEmpty(VersionString2))
            {
                var aParts = new string[] {};
                var bParts = new string[] {};
                if (VersionString1 != null)
                {
                    aParts = VersionString1.Split('.');
                }
                if (VersionString2 != null)
                {
                    bParts = VersionString2.Split('.');
                }
                int acnt = aParts.Length;
                int bcnt = bParts.Length;
                // Walks the parts of the first string only, and a part missing from the second
                // counts as 0. So "1.2.3" against "1.2" compares 3 with 0 and returns true. "1.2"
                // against "1.2.3" stops after two equal parts and returns false.
                for (int i = 0; i < acnt; i++)
                {
                    // Once the first string is known to be greater, the remaining parts are
                    // skipped.
                    if (!isGreater)
                    {
                        int a = 0;
                        int b = 0;
                        // When a part of the first string is not an integer, a stays 0 and b is
                        // not parsed, so that position compares 0 with 0 as equal.
                        bool isInt = Int32.TryParse(aParts[i], out a);

                        if (isInt && i < bcnt)
                        {
                            // A non-numeric part of the second string leaves b at 0.
                            Int32.TryParse(bParts[i], out b);
                        }

                        if (a > b)
                        {
                            isGreater = true;
                        }
                        else if (a < b)
                        {
                            // The first smaller part settles the result as false; for example,
                            // "1.2" against "1.3" stops at 2 < 3.
                            break;
                        }
                    }
                }
            }
            logHelper?.LogExit(()=> { return string.Format("Is {0} greater than {1}, {2}", VersionString1, VersionString2, isGreater); });
            return isGreater;
        }
        public static void DoFtpDownload(BaseViewController parentViewController, Action<int, int> progressAction, Action<bool, string, string> downloadCompletionAction)
        {
            var b = false;
            var d = "";
            var localFilePath = "";
            downloadCompletionAction(b, localFilePath, d);
        }

        /// <summary>
        /// Calls the public helpers in turn with a null parent controller, so nothing is logged.
        /// The unforced repeat server calls reuse the cached contents unless a local override file
        /// exists.
        /// </summary>
        public static void utest(IAppSettings appSettings)
        {
            string s;
            bool b;
            
            s = GetAppVersionString();
            s = GetServerAppVersionString(null);  // not forced, will only go to server once
            s = GetServerAppVersionString(null);  // not forced, will only go to server once
            s = GetServerAppVersionString(null, true);  // forced, will go to server

            b = UpgradeIsAvailable(null); // not forced, will only go to server once
            b = UpgradeIsAvailable(null); // not forced, will only go to server once
            b = UpgradeIsAvailable(null, true); // forced, will go to server


            b = RunningNewlyUpgradedApp(appSettings);  // runnung it first time
            b = RunningNewlyUpgradedApp(appSettings);  // running it second time before exit

            s = GetServerFTPDownloadURL(null);

            // "1.2" isn't greater than "1.3" so this should be false
            b = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2", "1.3");

            // reverse of the first
            b = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2.3", "1.2");

            // Equal to each other, too
            b = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2", "1.2");

            // An empty version is not greater than the other
            b = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("", "1.2");

            // make sure null works
            b = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2("1.2.3", null);
            // With a null second version, the comparison returns false before splitting anything.
            b = UpgradeAppModelUtils.VersionString1GreaterThanVersionString2(null, null);

        }

        // assumes boolean value are written as "True" and "False" as strings to app settings file
        static async Task<bool> ReadBoolValueFromAppSettingsAsync(IAppSettings appSettings, string appSettingKey)
        {
            // Any stored value other than exactly bool.FalseString, including "True", reads as
            // true; a missing setting reads as false.
            Setting s = await appSettings.GetAppSetting("HPSmartSettings.xml", appSettingKey);
            if (s != null && !s.SettingValue.Equals(bool.FalseString))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        static async Task WriteBoolToAppSettingsAsync(IAppSettings appSettings, string appSettingKey, bool appSettingValue)
        {
            // Stored as the text of bool.TrueString or bool.FalseString, so the reader can compare
            // against bool.FalseString.
            string valueAsString = (appSettingValue) ? bool.TrueString : bool.FalseString;
            
            var appBundle = Foundation.NSBundle.MainBundle.InfoDictionary;
            // The save also passes the bundle's short version string along with the key and value.
            string appVersion = appBundle["CFBundleShortVersionString"].ToString();
            await appSettings.SaveAppSetting("HPSmartSettings.xml", appVersion, appSettingKey, valueAsString);
        }

        static async Task<string> ReadStringValueFromAppSettingsAsync(IAppSettings appSettings, string appSettingKey)
        {
            Setting s = await appSettings.GetAppSetting("HPSmartSettings.xml", appSettingKey);
            if (s != null)
            {
                // A missing setting gives "" rather than null, which the version comparison treats
                // as unknown.
                return s.SettingValue;
            }
            else
            {
                return "";
            }
        }

        static async Task WriteStringToAppSettingsAsync(IAppSettings appSettings, string appSettingKey, string appSettingValue)
        {
            var appBundle = Foundation.NSBundle.MainBundle.InfoDictionary;
            string appVersion = appBundle["CFBundleShortVersionString"].ToString();
            await appSettings.SaveAppSetting("HPSmartSettings.xml", appVersion, appSettingKey, appSettingValue);
        }

        static string GetAppMarketingVersion()
        {
            var appBundle = Foundation.NSBundle.MainBundle.InfoDictionary;
            // Marketing version from the bundle's Info.plist, for example "2.3".
            return appBundle["CFBundleShortVersionString"].ToString();
        }

        static string GetAppBuildNumber()
        {
            var appBundle = Foundation.NSBundle.MainBundle.InfoDictionary;
            // Build number from the bundle's Info.plist, appended after the marketing version.
            return appBundle["CFBundleVersion"].ToString();
        }

        static string GetMacOSVersionString()
        {
            return NSProcessInfo.ProcessInfo.OperatingSystemVersion.ToString();
        }

        static string GetMacOSMajMinVersionString()
        {
            NSOperatingSystemVersion nsOSVer = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            // Casts each component to int, so major 13 and minor 4 give "13.4".
            return $"{(int) nsOSVer.Major}.{(int) nsOSVer.Minor}";
        }

        /// <summary>
        /// Builds the HTTP request string for the Windows app
        /// </summary>
        /// <returns>The request string.</returns>
        static string GetWinAppHTTPRequestString()
        {
            // Fixed client, os and modelName values; the current system language and region fill
            // the lc and cc query parameters.
            string client = "WinSwSetup20";
            string os = "Windows+NT+6.1";
            SystemInfo sys = new SystemInfo();
            string language = sys.GetCurrentLanguage();
            string region = sys.GetCurrentRegion();
            string modelName = "winswsetup";

            return "https://software.example/ediags/solutions/software/v3?client=" + client +
            "&os=" + os +
            "&lc=" + language +
            "&cc=" + region +
            "&modelName=" + modelName;
        }
        /// <summary>
        /// Builds the HTTP request string for the Mac app
        /// </summary>
        /// <returns>The request string.</returns>
        static string GetAppHTTPRequestString()
        {
            // The base URL is read from CommonConventionsPerServer.Singleton on each call, with a
            // fixed path and query appended.
            string theApi = CommonConventionsPerServer.Singleton.APP_UPDATE_BASEURL +
                   "smart-app/update-needed?os=mac-easyStartPro";

            return theApi;
        }

        static string GetServerMacAppJSONFileContents(BaseViewController parentViewController, bool forceReload = false)
        {
            // This allows for a devloper to test any JSON crafted locally. Convenient.
            IHPFileSystem fs = DryIoc.Resolver.Resolve<IHPFileSystem>(BaseViewController.TheContainer, IfUnresolved.Throw);
            string swlsDummyFile = fs.GetLocalStorageFolderPath() + "/SwlsServerDummyInput.json";

            // When the local override file exists, it is read on every call and bypasses both the
            // cache and forceReload.
            if (File.Exists(swlsDummyFile))
            {
                using (var streamReader = new StreamReader(swlsDummyFile))
                {
                    return streamReader.ReadToEnd();
                }
            }
            else
            {
                // Downloads when nothing is cached, including after a failed fetch left "", or
                // when forceReload is set.
                if (gMacAppJSONContentsString == "" | forceReload)
                {
                    gMacAppJSONContentsString = GetHTTPFileContents(parentViewController, GetAppHTTPRequestString());
                    // Keeps the cache a non-null string for the emptiness test above.
                    if (gMacAppJSONContentsString == null)
                    {
                        gMacAppJSONContentsString = "";
                    }
                }
                return gMacAppJSONContentsString;
            }
        }

        /// <summary>
        /// WebClient.DownloadString blocks until the response arrives. Any exception, such as a
        /// network or HTTP error, is logged, and the empty initial value is returned.
        /// </summary>
        static string GetHTTPFileContents(BaseViewController parentViewController, String requestString)
        {
            parentViewController?.LogHelper?.LogEnter("Upgrade");
            string fileContents = String.Empty;
            try
            {
                var client = new WebClient();
                parentViewController?.LogHelper?.LogInfo(()=> { return "Upgrade: GetHTTPFileContents() for request = " + requestString; });
                fileContents = client.DownloadString(requestString);
                parentViewController?.LogHelper?.LogInfo(()=> { return "Upgrade: GetHTTPFileContents() fileContents = " + fileContents; });
            }
            catch (Exception e)
            {
                parentViewController?.LogHelper?.LogException("Upgrade: GetHTTPFileContents() ", e);
            }
            parentViewController?.LogHelper?.LogExit("Upgrade");
            return fileContents;
        }

        static string GetDownloadFolderPath()
        {
            // Path of the first URL the file manager returns for the user's Downloads folder.
            return NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User)[0].Path;
        }

        static string ParseAppVersionFromJSONString(string jsonStringContent)
        {
            // Stays "0.0" when deserialization fails. If the JSON parses but lacks a version, the
            // null Version is returned instead.
            string theAppVersion = "0.0";
            var vers = DeSerializeVersion(jsonStringContent);
            if (vers != null)
            {
                theAppVersion = vers.Version;
            }
            return theAppVersion;
        }

        static string ParseFtpDownloadURLFromJSONString(string jsonStringContent)
        {
            string theAppVersion = "0.0";
            var entries = DeSerialize(jsonStringContent);
            if (entries != null)
            {
                // Takes the FtpURL of the entry with the highest Version.
                theAppVersion = GetHighestEntry(entries).FtpURL;
            }
            return theAppVersion;
        }
        
        static string CheapJSONExtractValueForKey(string jsonStringContent, string jsonKeyToFind)
        {
            string theVal = "";
            if (!string.IsNullOrEmpty(jsonStringContent) && !string.IsNullOrEmpty(jsonKeyToFind))
            {
                // Treats every comma-separated piece as one key/value pair, so a value that
                // contains a comma is cut at that comma.
                string[] jsonPairs = jsonStringContent.Split(',');
                foreach (string s in jsonPairs)
                {
                    string[] kv = s.Split(':');
                    if (kv != null && kv.Length >= 2)
                    {
                        string key = "";
                        string tmpKey = kv[0];
	                    // Length of the text before the first colon; the +1 below skips that
	                    // colon, so the value keeps any later colons, such as those in a URL.
	                    var pStartSearchPos = tmpKey.Length;
	                    // split logic is to handle missing start quote and does seem to work better
                        string[] keyParts = tmpKey.Split('"');
                        if (keyParts != null)
                        {
                            if (keyParts.Length == 1)
                            {
                                key = keyParts[0];
                            }
                            else
                            {
                                key = keyParts[1];
                            }
                        }
                        
                        if (key.Equals(jsonKeyToFind))
                        {
	                        // split logic is to handle missing quote
                            string[] keyParts2 = s.Substring(pStartSearchPos + 1).Split('"');
                            if (keyParts2 != null)
                            {
                                if (keyParts2.Length == 1)
                                {
                                    theVal = keyParts2[0];
                                    break;
                                }
                                else
                                {
                                    theVal = keyParts2[1];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return theVal;
        }

        public static List<SwlsEntry> DeSerialize(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<SwlsEntry>>(jsonString);
            }
            catch (Exception ex)
            {
                // Deserialization errors are written to the console, and null is returned to mean
                // no entries.
                Console.WriteLine(ex.Message);
            }
            return null;
        }

	    public static SwlsEntry GetHighestEntry(List<SwlsEntry> entries)
	    {
	        SwlsEntry current = null;
	        foreach (SwlsEntry entry in entries)
	        {
	            if (current == null)
	            {
	                current = entry;
	            }
	            else if (new Version(current.Version).CompareTo(new Version(entry.Version)) <= 0)
	            {
	                current = entry;
	            }
	        }
	        return current;
	    }

        public static ServerVersion DeSerializeVersion(string jsonString)
        {
            try
            {
                // The JSON is expected to be a single object with a Version property; errors are
                // written to the console and give null.
                return JsonConvert.DeserializeObject<ServerVersion>(jsonString);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

    }
}
