/*
 * Opens macOS System Preferences at a pane picked from SysPrefsPanes, either through an
 * x-apple.systempreferences URL or by opening a .prefPane bundle path with NSWorkspace. The result
 * is true only when the chosen pane opened. An unrecognised value or a failed open falls back to
 * the general preferences window and reports false.
 */
using AppKit;
using Foundation;

namespace Gotham_Mac
{
    public static class SysPrefsAppUtils
    {
        public static bool LaunchMacOSSystemPreferences()
        {
            // None opens the general preferences URL, the same one General uses.
            return SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.None);
        }

        public static bool LaunchMacOSSystemPreferencesWithPane(SysPrefsPanes PaneToDisplay)
        {
            bool retStatus = true;
            bool systemPrefsLaunchStatus = false;

            switch (PaneToDisplay)
            {
                case SysPrefsPanes.General:
                    // Opened as a URL. The panes below open their .prefPane file, except
                    // PrivacyLocation, which uses a URL with an anchor for location services.
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference"));
                    break;

                case SysPrefsPanes.BlueTooth:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(bluetooth);
                    break;

                case SysPrefsPanes.DateAndTime:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(datetime);
                    break;

                case SysPrefsPanes.Localization:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(localization);
                    break;

                case SysPrefsPanes.Network:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(network);
                    break;

                case SysPrefsPanes.PrintAndScan:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(printscan);
                    break;

                case SysPrefsPanes.Sound:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(sound);
                    break;

                case SysPrefsPanes.Security:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(security);
                    break;

                case SysPrefsPanes.SharingPref:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(sharing);
                    break;

                case SysPrefsPanes.Camera:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenFile(camera);
                    break;

                case SysPrefsPanes.PrivacyLocation:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference.security?Privacy_LocationServices"));
                    break;
                case SysPrefsPanes.None:
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference"));
                    break;

                // Reached only by a value cast from an integer outside the enum. The general
                // window is still opened, but false is returned whatever that open reports.
                default:
                    retStatus = false;
                    systemPrefsLaunchStatus = NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference"));
                    break;
            }

            // OpenUrl and OpenFile report false when they could not open the target. The
            // fallback's own result is ignored, so false is returned even if the general window
            // opens. In the default case, a failed first open tries the same URL a second time.
            if (!systemPrefsLaunchStatus)
            {
                retStatus = false;
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference"));
            }

            return retStatus;
        }

        /// <summary>
        /// Absolute paths of system preference pane bundles, passed to OpenFile.
        /// </summary>
        private static string bluetooth = "/System/Library/PreferencePanes/Bluetooth.prefPane";
        private static string datetime = "/System/Library/PreferencePanes/DateAndTime.prefPane";
        private static string localization = "/System/Library/PreferencePanes/Localization.prefPane";
        private static string network = "/System/Library/PreferencePanes/Network.prefPane";
        private static string printscan = "/System/Library/PreferencePanes/PrintAndScan.prefPane";
        private static string printfax = "/System/Library/PreferencePanes/PrintAndFax.prefPane";
        private static string sound = "/System/Library/PreferencePanes/Sound.prefPane";
        private static string security = "/System/Library/PreferencePanes/Security.prefPane";
        private static string sharing = "/System/Library/PreferencePanes/SharingPref.prefPane";
        private static string camera = "/System/Library/PreferencePanes/Security.prefPane";

        public enum SysPrefsPanes
        {
            /// <summary>
            /// First member, so it is the default value of the enum.
            /// </summary>
            None,
            General,
            BlueTooth,
            DateAndTime,
            Localization,
            Network,
            PrintAndScan,
            Sound,
            Security,
            SharingPref,
            Camera,
            PrivacyLocation
        }
    }
}
