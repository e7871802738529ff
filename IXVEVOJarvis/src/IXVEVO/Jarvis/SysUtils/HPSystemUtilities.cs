using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.SysUtils
{
    public interface IHPSystemUtilities
    {
        ISystemInfo SystemInfo { get; }

        IHPLauncher Launcher { get; }

        IWifiAdapter WifiAdapter { get; }

        IHPCookieManager GetCookieMgr(ILogHelper logger);

        Task<bool> IsCameraAvailable();

        Task<bool> IsCameraEnabled();
    }

    public class HPSystemUtilities : HPSystemUtilities_Base, IHPSystemUtilities
    {
        public ISystemInfo SystemInfo { get; } = new SystemInfo();

        public IHPLauncher Launcher { get; } = new HPLauncher();

        public IWifiAdapter WifiAdapter { get; } = new WifiAdapter();

        public IHPCookieManager GetCookieMgr(ILogHelper logger) => new HPCookieManager(logger);

        /// <summary>
        /// True when the system lists a video capture device.
        /// </summary>
        public Task<bool> IsCameraAvailable() =>
            Task.FromResult(Directory.Exists("/dev") && Directory.EnumerateFiles("/dev", "video*").Any());

        public Task<bool> IsCameraEnabled() => IsCameraAvailable();
    }

    public class HPSystemUtilities_Base
    {
        /// <summary>
        /// A network a printer opens while it waits to be set up: its name starts with
        /// "myprinter-beacon" or "DIRECT-", the prefixes the set-up flow tells apart.
        /// </summary>
        public static bool IsBeaconNetwork(string ssid) => ssid.IsBeaconNetwork();
    }

    public static class SsidExtensions
    {
        public static bool IsBeaconNetwork(this string ssid) =>
            !string.IsNullOrEmpty(ssid) && (ssid.StartsWith("myprinter-beacon", System.StringComparison.Ordinal)
                || ssid.StartsWith("DIRECT-", System.StringComparison.Ordinal));
    }

    /// <summary>
    /// The program's timer service; no caller asks it for anything yet.
    /// </summary>
    public interface IHPTimerService
    {
    }

    public class HPTimerService : IHPTimerService
    {
    }

    /// <summary>
    /// The program's background task helper; no caller asks it for anything yet.
    /// </summary>
    public interface IBackgroundTaskHelper
    {
    }

    public class BackgroundTaskHelper : IBackgroundTaskHelper
    {
    }
}
