using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.SysUtils
{
    /// <summary>
    /// Platform of the app. The names that share a value are the names the callers use for it;
    /// this client reports Windows on Windows and Mac elsewhere.
    /// </summary>
    public enum HP_Platform
    {
        Unknown = 0,
        invalid = Unknown,
        Mac = 1,
        MacOS = Mac,
        mac_OSX = Mac,
        PM_OSX = Mac,
        Windows = 2,
        windows_UWP = Windows,
        PM_WINDOWS = Windows,
        WindowsPhone = 3,
        iOS = 4,
        PM_IOS = iOS,
        Android = 5,
        PM_ANDROID = Android,
        RemoteMac = 6
    }

    public enum Processor
    {
        Unknown,
        X86,
        X64,
        Arm,
        Arm64
    }

    public interface ISystemInfo
    {
        string GetAppName();

        string GetAppVersion(bool full = true);

        Task<string> GetOsVersion();

        HP_Platform GetPlatform();

        Processor GetProcessorArchitecture();

        string GetCurrentRegion();

        string GetCurrentLanguage();

        string GetMacAddress();
    }

    public class SystemInfo : ISystemInfo
    {
        public string GetAppName() => SystemInfoStatic.GetAppName();

        public string GetAppVersion(bool full = true) => SystemInfoStatic.GetAppVersion(full);

        public Task<string> GetOsVersion() => SystemInfoStatic.GetOsVersion();

        public HP_Platform GetPlatform() => OperatingSystem.IsWindows() ? HP_Platform.Windows : HP_Platform.Mac;

        public Processor GetProcessorArchitecture()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X86: return Processor.X86;
                case Architecture.X64: return Processor.X64;
                case Architecture.Arm: return Processor.Arm;
                case Architecture.Arm64: return Processor.Arm64;
                default: return Processor.Unknown;
            }
        }

        /// <summary>
        /// Two-letter region of the user's culture; US when the culture names none.
        /// </summary>
        public string GetCurrentRegion()
        {
            var culture = CultureInfo.CurrentCulture;
            return culture.Name.Length == 0 || culture.IsNeutralCulture ? "US" : new RegionInfo(culture.Name).TwoLetterISORegionName;
        }

        /// <summary>
        /// Two-letter language of the user's culture; en when the culture names none.
        /// </summary>
        public string GetCurrentLanguage()
        {
            var culture = CultureInfo.CurrentUICulture;
            return culture.Name.Length == 0 ? "en" : culture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Hardware address of the first working network interface that is not the loopback,
        /// as AA:BB:CC:DD:EE:FF, or empty when there is none.
        /// </summary>
        public string GetMacAddress()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(b => b.Length > 0);
            return address == null ? string.Empty : string.Join(":", address.Select(b => b.ToString("X2")));
        }
    }

    /// <summary>
    /// The app's name, version and copyright from the entry assembly, and the OS version.
    /// </summary>
    public static class SystemInfoStatic
    {
        private static Assembly App => Assembly.GetEntryAssembly() ?? typeof(SystemInfoStatic).Assembly;

        public static string GetAppName() =>
            App.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? App.GetName().Name;

        /// <summary>
        /// Major.minor.build.revision, or major.minor.build when not full.
        /// </summary>
        public static string GetAppVersion(bool full = true)
        {
            var version = App.GetName().Version ?? new Version(1, 0, 0, 0);
            return version.ToString(full ? 4 : 3);
        }

        public static string GetAppVersionForDisplay() => GetAppVersion(false);

        public static string GetAppCopyrightString() =>
            App.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;

        public static Task<string> GetOsVersion() => Task.FromResult(Environment.OSVersion.Version.ToString());
    }
}
