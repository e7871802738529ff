/*
 * Declares the usage tracker's lifecycle. Initialize hands it an Api and a background task
 * builder, Start takes device, connection and settings services plus optional overrides, and Stop
 * ends it. Status, IsActive and an AutoResetEvent let other code watch its progress.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pdsmq;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.UsageTracking.Abstractions
{
    public interface IUsageTracker
    {
        bool IsApp { get; }              //  Is running from App or External

        void Initialize(Api api, IUtBackgroundTaskBuilder utBackgroundTaskBuilder);
        /// <summary>
        /// isApp defaults to false and the services after it default to null, so a minimal call
        /// passes only the first four arguments.
        /// </summary>
        Task Start(IDeviceManager deviceManager, IConnectionHelper connectionHelper, IAppSettings appSettings, string versionString, bool isApp = false, Api pdsmqApi = null, IUsageTrackerHelper usageTrackerHelper = null, Jarvis.DevSettings.IDeveloperSettings developerSetting = null);
        void Stop();

        Api PdsmqApi { get; }
        IUtBackgroundTaskBuilder UtBackgroundTaskBuilder { get; }
        /// <summary>
        /// An AutoResetEvent releases one waiting thread for each Set and then resets, so each
        /// signal wakes at most one waiter.
        /// </summary>
        AutoResetEvent EventUsageTrackerCompleted { get; set; }
        bool IsActive { get; set; }      //  define if running so other app can stop or start it
        UsageTrackerStatus Status { get; }
    }

    /// <summary>
    /// Unregistered is 0, so an unset status reads as Unregistered.
    /// </summary>
    public enum UsageTrackerStatus
    {
        Unregistered,
        Started,
        Error,
        Canceled,
        Completed
    }
}
