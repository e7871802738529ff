/*
 * Builds on the usage-tracking background task interface with a logger, app settings, a version
 * string and a Pdsmq API supplied to the constructor. Every method only logs entry and exit.
 * RegisterAsync always reports false.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.UsageTracking;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.UsageTracking
{
    public class UtBackgroundTaskBuilder : IXVEVO.UsageTracking.Abstractions.IUtBackgroundTaskBuilder
    {
        private const string UT_BKTASK_REGISTER_SCHEMA_NAME = "utbackgroundtaskregister_summary";
        private const string UT_BKTASK_REGISTER_SCHEMA_VERSION = "1.0";
        private const string USAGE_SETTINGS_FILE = "UsageSettings.xml";
        private const string REGISTERED_UT_BACKGROUND_TASK_TIMER = "RegisteredUtBackgroundTaskTimer";
        private const string FORCED_UT_BACKGROUND_TASK_TIMER = "ForcedUtBackgroundTaskTimer";
        /// <summary>
        /// 60*48 = 2880, the number of minutes in 48 hours, used as the freshness time when
        /// RegisterAsync is called without one.
        /// </summary>
        private const UInt32 USAGETRACKING_DEFAULT_48HOURS_TIMER = 2880; // 60*48
        private const string USAGETRACKING_TIME_TRIGGER_NAME = "PrintNotificationsBackgroundTask";
        private const string USAGETRACKING_TIME_TRIGGER_ENTRYPOINT = "IXVEVO.Libs.BackgroundTask.PrintNotificationsBackgroundTask";

        private readonly ILogHelper _logHelper;
        private readonly IAppSettings _appSettings;
        private readonly string _versionString;
        private readonly Pdsmq.Api _pdsmqApi;

        public UtBackgroundTaskBuilder(ILogHelper logHelper, IAppSettings appSettings, string versionString, Pdsmq.Api pdsmqApi)
        {
            _logHelper = logHelper;
            _appSettings = appSettings;
            _versionString = versionString;
            _pdsmqApi = pdsmqApi;
        }

        /// <summary>
        /// Delegates to the overload with the 2880 default.
        /// </summary>
        public async Task<bool> RegisterAsync()
        {
            return await RegisterAsync(USAGETRACKING_DEFAULT_48HOURS_TIMER);
        }

        /// <summary>
        /// success stays false and resultString stays "unknown", so the exit log reads, for
        /// example, "Register Success=False timer=2880 ResultString=unknown". Nothing is awaited,
        /// so the method completes synchronously. The logger is optional throughout this class.
        /// </summary>
        public async Task<bool> RegisterAsync(UInt32 freshnessTime)
        {
            _logHelper?.LogEnter("Register");

            bool success = false;

            string resultString = IXVEVO.AppTracking.Abstractions.GenericTaskResult.unknown.ToString();

            _logHelper?.LogExit(() => { return "Register Success=" + success.ToString() + " timer=" + freshnessTime.ToString() + " ResultString=" + resultString; });

            return success;
        }

        /// <summary>
        /// Logs entry and exit only, and completes synchronously.
        /// </summary>
        public async Task UnregisterAsync()
        {
            _logHelper?.LogEnter("Unregister");

            _logHelper?.LogExit("UnRegister");
        }

        /// <summary>
        /// Logs entry and exit only.
        /// </summary>
        public async Task CheckForUtRegistrationUpdateAsync()
        {
            _logHelper?.LogEnter("CheckForUtRegistrationUpdateAsync");

            _logHelper?.LogExit("CheckForUtRegistrationUpdateAsync");
        }

        /// <summary>
        /// Logs entry and exit only.
        /// </summary>
        public async Task CheckForUtRegistrationOverrideAsync()
        {
            _logHelper?.LogEnter("CheckForUtRegistrationOverrideAsync");

            _logHelper?.LogExit("CheckForUtRegistrationOverrideAsync");
        }

    }
}
