/*
 * Decides which first-run and upgrade pages to show by comparing dotted version strings and
 * reading stored settings through the inherited GetSetting calls. A private comparer splits
 * versions on dots and compares the segments as numbers. Each public check combines that comparer
 * with a saved settings version, and most of them also with a stored flag. The current app version
 * given to the constructor is kept for these comparisons and for logging.
 */
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using System;
using IXVEVO.ExtensionsVm.Conventions;
using System.Threading.Tasks;
using Logger = IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses
{
    public class AgreementsHelper : ContentCommonHelper
    {
        private readonly ILogHelper _logHelper;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Current app version; the first-launch check compares it against the saved version, while
        /// the welcome and consent checks only log it.
        /// </summary>
        private readonly string _version;

        /// <summary>
        /// Passes the same settings, version and logger on to the base helper, which supplies the
        /// setting lookups used below, and keeps its own copies.
        /// </summary>
        public AgreementsHelper(string version, IAppSettings settings, ILogHelper logHelper) : base(settings, version, logHelper)
        {
            _version = version;
            _appSettings = settings;
            _logHelper = logHelper;
        }

        /// <summary>
        /// Returns true only when Version1 is strictly newer. Segments are compared left to right
        /// as numbers, a segment missing from Version2 counts as 0, and segments Version2 has
        /// beyond Version1's length are ignored. For example "2.1" vs "2.0.5" is true at the second
        /// segment, while "2" vs "2.1" stops after one equal segment and is false.
        /// </summary>
        private bool IsVersion1GreaterThanVersion2(string Version1, string Version2)
        {
            _logHelper?.LogEnter(() => "Is " + Version1 + " greater than " + Version2);

            bool isGreater = false;
            // A null or empty Version2 skips the comparison, so the result is false.
            if (!String.IsNullOrEmpty(Version2))
            {
                string[] parts1 = new string[0];
                string[] parts2 = new string[0];
                if (Version1 != null) parts1 = Version1.Split('.');
                if (Version2 != null) parts2 = Version2.Split('.');
                int length = parts1.Length;
                int length2 = parts2.Length;
                // The loop runs only over Version1's segments and stops as soon as one segment
                // decides the result; a null Version1 gives no segments and so false.
                for (int i = 0; !isGreater && i < length; i++)
                {
                    UInt16 segment1 = 0;
                    {
                        // UInt16.Parse throws for a segment that is empty, non-numeric or above
                        // 65535.
                        segment1 = UInt16.Parse(parts1[i]);
                    }

                    UInt16 segment2 = 0;
                    if (i < length2)
                    {
                        segment2 = UInt16.Parse(parts2[i]);
                    }

                    if (segment1 > segment2)
                    {
                        isGreater = true;
                    }
                    else if (segment1 < segment2)
                    {
                        // A smaller segment settles the result as not greater, so later segments
                        // must not be consulted.
                        break;
                    }
                }
            }

            _logHelper?.LogExit(() => "ret " + Version1 + " " + (isGreater ? ">" : "<=") + " " + Version2);

            return isGreater;
        }

        /// <summary>
        /// Reports whether the first-launch flow is done. It is false when the
        /// FirstAppLaunchComplete setting is absent or not exactly "True". It is also false during
        /// an upgrade when the current version is newer than the saved one, so the flow runs again
        /// after an upgrade.
        /// </summary>
        public async Task<bool> IsFirstLaunchComplete(string savedVersionString, bool isUpgrading)
        {
            _logHelper?.LogEnter(() => $"savedVersionString:{savedVersionString}, isUpgrading:{isUpgrading}");

            bool firstLaunchCompleteFlag = false;
            Setting firstLaunchCompleteSetting = await GetSetting("FirstAppLaunchComplete");
            if (firstLaunchCompleteSetting == null)
            {
                firstLaunchCompleteFlag = false;
            }
            else
            {
                firstLaunchCompleteFlag = firstLaunchCompleteSetting.SettingValue == bool.TrueString;
                _logHelper?.LogInfo(LogLevel.Info, $"current version is {_version}");
                // Without an upgrade or without a saved version, the stored flag is returned as
                // is.
                if (isUpgrading && !String.IsNullOrEmpty(savedVersionString))
                {
                    _logHelper?.LogInfo(LogLevel.Info, () => $" and saved SettingsVersion:{savedVersionString}");
                    if (IsVersion1GreaterThanVersion2(_version, savedVersionString))
                    {
                        firstLaunchCompleteFlag = false;
                    }
                }
                else
                {
                    _logHelper?.LogInfo(LogLevel.Info, () => $"isUpgrading:{isUpgrading} savedVersionString:{savedVersionString}");
                }
            }
            _logHelper?.LogExit(() => $"ret firstLaunchCompleteFlag:{firstLaunchCompleteFlag}");
            return firstLaunchCompleteFlag;
        }

        /// <summary>
        /// True when the latest welcome page version is newer than the saved settings version; no
        /// stored settings are read.
        /// </summary>
        public bool ShouldShowWelcomeContent(string savedVersionString)
        {
            _logHelper?.LogEnter(() => "savedVersionString:" + savedVersionString);
            bool showWelcome = false;
            if (!String.IsNullOrEmpty(savedVersionString))
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "current setting version is " + _version + " and saved SettingsVersion:" + savedVersionString);
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "current setting version is " + _version);
                // A missing saved version counts as "0.0", so any welcome version with a nonzero
                // segment, such as "1.0", shows the page on a fresh install.
                savedVersionString = "0.0";
            }

            if (IsVersion1GreaterThanVersion2(CommonConventionsPerServer.Singleton.LATEST_WELCOMEPAGE_VERSION_NUMBER, savedVersionString))
            {
                showWelcome = true;
            }

            _logHelper?.LogExit(() => $"ret showWelcome:{showWelcome}");
            return showWelcome;
        }

        /// <summary>
        /// ShowUpdatedConsent forces the consent page. Otherwise the page appears only during an
        /// upgrade, either when the latest opt-in version is newer than the saved version or, if
        /// showIfPreviouslyOptedOut is set, when the stored app-usage opt-in value is "False".
        /// Without an upgrade and without ShowUpdatedConsent the result is false.
        /// </summary>
        public async Task<bool> ShouldShowPeptoConsents(bool isUpgrading, string savedVersionString, bool ShowUpdatedConsent, bool showIfPreviouslyOptedOut)
        {
            _logHelper?.LogEnter(() => $" isUpgrading:{isUpgrading} savedVersionString:{savedVersionString} ShowUpdatedConsent:{ShowUpdatedConsent} showIfPreviouslyOptedOut:{showIfPreviouslyOptedOut} ");
            bool showPeptoOptin = false;
            if (!String.IsNullOrEmpty(savedVersionString))
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "current setting version is " + _version + " and saved SettingsVersion:" + savedVersionString);
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "current setting version is " + _version);
                savedVersionString = "0.0";
            }

            if (ShowUpdatedConsent)
            {
                showPeptoOptin = true;
            }

            if (!showPeptoOptin)
            {
                if (isUpgrading)
                {
                    if (IsVersion1GreaterThanVersion2(CommonConventionsPerServer.Singleton.LATEST_OPTIN_VERSION_NUMBER, savedVersionString))
                    {
                        showPeptoOptin = true;
                    }
                    else if (showIfPreviouslyOptedOut)
                    {
                        // Only reached when the version check did not already decide; a missing
                        // setting leaves the result false.
                        Setting appdata = await GetAppUsageDataOptinSetting();
                        if (appdata != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Info, () => "AppUsageDataOptin:" + appdata.SettingValue);
                            // Compares against the text "False"; any other stored value, including
                            // "True", leaves the page hidden.
                            if (appdata.SettingValue == false.ToString())
                            {
                                showPeptoOptin = true;
                            }
                        }
                    }
                }
            }

            _logHelper?.LogExit(() => $"ret showPeptoOptin:{showPeptoOptin}");
            return showPeptoOptin;
        }

        /// <summary>
        /// Checks run in order. A stored GrandfatheredInLegacyUser setting decides on its own, and
        /// is true only for "True". Failing that, a missing AppUsageDataOptin setting means no
        /// upgrade. Otherwise a saved version that is not newer than the latest grandfathered
        /// version marks the upgrade.
        /// </summary>
        public async Task<bool> IsPreUCDEToPostUCDEUpgrade(string savedVersionString)
        {
            _logHelper?.LogEnter(() => "savedVersionString:" + savedVersionString);
            bool IsPreUCDEToPostUCDEUpgrade = false;
            Setting grandfatheredSetting = await GetSetting("GrandfatheredInLegacyUser");
            if (grandfatheredSetting != null)
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "grandfatheredSetting.SettingValue is " + grandfatheredSetting.SettingValue);
                IsPreUCDEToPostUCDEUpgrade = grandfatheredSetting.SettingValue == bool.TrueString;
            }
            else if (await GetSetting("AppUsageDataOptin") == null)
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "No setting for AppUsageDataOptin so not upgrading");
                IsPreUCDEToPostUCDEUpgrade = false;
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Info, () => $"current version is " + _version);
                // An empty saved version leaves the result false here. For example, a saved "3.0"
                // against a grandfathered "3.0" is not greater, so the result is true, while a
                // saved "3.1" gives false.
                if (!String.IsNullOrEmpty(savedVersionString))
                {
                    _logHelper?.LogInfo(LogLevel.Info, () => " and saved SettingsVersion:" + savedVersionString + " and LATEST_GRANDFATHERED_VERSION_NUMBER:" + CommonConventionsPerServer.Singleton.LATEST_GRANDFATHERED_VERSION_NUMBER);
                    if (!IsVersion1GreaterThanVersion2(savedVersionString, CommonConventionsPerServer.Singleton.LATEST_GRANDFATHERED_VERSION_NUMBER))
                    {
                        IsPreUCDEToPostUCDEUpgrade = true;
                    }
                }
            }
            _logHelper?.LogExit(() => $"ret IsPreUCDEToPostUCDEUpgrade:{IsPreUCDEToPostUCDEUpgrade}");
            return IsPreUCDEToPostUCDEUpgrade;
        }
    }
}
