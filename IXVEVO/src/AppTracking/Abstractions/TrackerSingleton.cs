/*
 * Holds one process-wide tracker and decides which callers can reach it. Register stores the
 * tracker together with the on-ramp data (app name, why, how) and the opt-in flag. `Instance`
 * hands out the tracker only while usage data is opted in or forced on. SetUserOptInAsync and
 * RegisterOverride start or shut down the tracker's Pdsmq API when that choice changes. The
 * remaining static methods pass lifecycle calls, UUID lookups and screen timing reports to the
 * registered tracker, and do nothing if none was registered.
 */
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.UsageTracking.Abstractions;
using Pdsmq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVEVO.AppTracking.Abstractions
{
    public class TrackerSingleton
    {
        /// <summary>
        /// Holds the tracker given to Register whether or not the user opted in, so the startup,
        /// shutdown, flush and UUID methods below can reach it at any time.
        /// </summary>
        private static ITracker _instance = null;
        /// <summary>
        /// Backs `Instance`: it holds the same tracker as _instance while opted in or forced, and
        /// null otherwise, so code that goes through `Instance` sees null when the user has not
        /// opted in.
        /// </summary>
        private static ITracker _optionalInstance = null;
        private static object _lockThis = new object();

        #region IXVEVO Approved Data
        private static OnRampInfo _onRampInfo;

        private static bool _isOptin;

        /// <summary>
        /// Reads and writes are serialized on _lockThis; SetUserOptInAsync and
        /// Tracker_Base.Initialize change it through this setter.
        /// </summary>
        public static ITracker Instance {
            get
            {
                lock (_lockThis)
                {
                    return _optionalInstance;
                }
            }
            set
            {
                lock(_lockThis)
                {
                    _optionalInstance = value;
                }
            }
        }
        public static OnRampInfo OnRampData {
            get { return _onRampInfo; }
        }

        public struct OnRampInfo
        {
            public string AppName;
            public Pdsmq.Api.WhyType Why;
            public Pdsmq.Api.HowType How;
        }

        /// <summary>
        /// Stores the tracker, the on-ramp data and the opt-in flag but starts nothing; the Pdsmq
        /// API is started later by StartupAsync or SetUserOptInAsync.
        /// </summary>
        public static void Register(ITracker itracker, OnRampInfo onRampInfo, bool appUsageDataOptin = false)
        {
            _instance = itracker;
            _onRampInfo = onRampInfo;
            _isOptin = appUsageDataOptin;
            _optionalInstance = _isOptin ? itracker : null;
        }
        #endregion

        /// <summary>
        /// Declared `async void`, so callers cannot wait for the startup or shutdown to finish. It
        /// leaves _isOptin untouched, so GetUserOptIn still returns the user's stored choice after
        /// an override.
        /// </summary>
        public static async void RegisterOverride(bool forcedOptin)
        {
            _optionalInstance = forcedOptin ? _instance : null;
            if (_instance!=null)
            {
                if (forcedOptin)
                {
                    await _instance.PdsmqApi.StartupAsync(_onRampInfo.AppName, _onRampInfo.Why, _onRampInfo.How);
                }
                else
                {
                    await _instance.PdsmqApi.ShutdownAsync(2000);
                }
            }
        }

        public static bool GetUserOptIn()
        {
            return _isOptin;
        }

        /// <summary>
        /// Stores the flag before anything else. On opt-in, `Instance` is published only after
        /// startup completes. On opt-out, `Instance` stays set until the shutdown, which waits up
        /// to 10000 ms, returns. With no registered tracker, only the flag and `Instance` change.
        /// </summary>
        public static async Task SetUserOptInAsync(bool isOptin, bool isReconfigure = false)
        {
            _isOptin = isOptin;
            if (_isOptin)
            {
                if (_instance != null)
                {
                    var whyType = _onRampInfo.Why;
                    // Passing isReconfigure=true reports the startup reason as Reconfiguration in
                    // place of the registered Why value.
                    if (isReconfigure)
                    {
                        whyType = Api.WhyType.Reconfiguration;
                    }
                    await _instance.PdsmqApi.StartupAsync(_onRampInfo.AppName, whyType, _onRampInfo.How);
                }
                Instance = _instance;
            }
            else
            {
                if (_instance != null)
                {
                    await _instance.PdsmqApi.ShutdownAsync(10000);
                }
                Instance = null;
            }
        }

        /// <summary>
        /// Forwards to _instance rather than `Instance`, so the call runs regardless of opt-in.
        /// </summary>
        public static async Task StartupAsync(string appName, Api.WhyType whyType, Api.HowType howType, bool trackSystemInfo = false, bool trackPrintQueueInfo = false)
        {
            if (_instance != null)
            {
                await _instance.PdsmqApi.StartupAsync(appName, whyType, howType, trackSystemInfo, trackPrintQueueInfo);
            }
        }

        public static async Task ShutdownAsync(int timeoutMsec = 5000)
        {
            if (_instance != null)
            {
                await _instance.PdsmqApi.ShutdownAsync(timeoutMsec);
            }
        }

        public static async Task FlushAsync(int timeoutMsec = 10000)
        {
            if (_instance != null)
            {
                await _instance.PdsmqApi.FlushAsync(timeoutMsec);
            }
        }

        /// <summary>
        /// Returns null when no tracker is registered, and otherwise whatever the tracker returns.
        /// </summary>
        public static async Task<string> GetAppDeployedUuid()
        {
            string appDeployedUuid = null;
            if (_instance != null)
            {
                appDeployedUuid = await _instance.GetAppDeployedUuid();
            }
            return appDeployedUuid;
        }

        #region Timer

        /// <summary>
        /// Sends the screen-displayed report first, passing localContext but null in place of
        /// globalContext. globalContext appears only in the log line. The logger is optional, and
        /// the message lambda is only run if the logger calls it.
        /// </summary>
        public static async Task SendTimingData(string flow, string screenPath, string screenName, string mode, IDictionary<string,string> localContext = null, string globalContext = null, ILogHelper logger = null)
        {
            if (_instance != null)
            {
                DateTime start = DateTime.MinValue;
                DateTime end = DateTime.MinValue;
                long offset = -1;
                await _instance.PdsmqApi.ScreenDisplayedAsync(flow, screenPath, screenName, mode, localContext, null);

                // Timing is taken from the "Start" and "End" entries. If "End" is absent, end
                // stays at DateTime.MinValue, so offset turns negative and the untimed log is
                // used. DateTime.Parse throws on text it cannot read, and that happens after the
                // report has already been sent.
                if (localContext != null && localContext.ContainsKey("Start"))
                {
                    start = DateTime.Parse(localContext["Start"]);
                    if (localContext.ContainsKey("End"))
                    {
                        end = DateTime.Parse(localContext["End"]);
                    }
                    // Example: Start 10:00:00 and End 10:00:01.5 give 15,000,000 ticks, which is
                    // logged as 1500 ms and 1.5 s. With no "Start", offset stays -1.
                    offset = end.Ticks - start.Ticks;
                }

                if (offset >= 0)
                {
                    TimeSpan timeSpan = new TimeSpan(offset);
                    logger?.LogInfo(LogLevel.defaulton, () => { return "Log pepto ScreenDisplayedAsync - flow:" + flow + ", screen:" + screenName + ", mode:" + mode + ", localContext:" + (localContext == null ? null : string.Join("\t", localContext.ToArray())) + ", global:" + globalContext + " " + (timeSpan.TotalMilliseconds.ToString()) + " ms " + timeSpan.TotalSeconds.ToString() + " s"; });
                }
                else
                {
                    logger?.LogInfo(LogLevel.defaulton, () => { return "Log pepto ScreenDisplayedAsync - flow:" + flow + ", screen:" + screenName + ", mode:" + mode + ", localContext:" + (localContext == null ? null : string.Join("\t", localContext.ToArray())) + ", global:" + globalContext; });
                }
            }
        }
        #endregion

    }
}
