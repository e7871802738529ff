
/*
 * Keeps one process-wide usage tracker and a collect-usage switch in static fields that any code
 * can read. `Instance` stays null until Register runs.
 */
namespace IXVEVO.UsageTracking.Abstractions
{
    public class UsageTrackerSingleton
    {
        private static IUsageTracker _instance = null;

        /// <summary>
        /// Defaults to true, so usage data is collected unless something turns it off.
        /// </summary>
        private static bool _shouldCollectUsageData = true;
        public static bool ShouldCollectUsageData { get => _shouldCollectUsageData; set => _shouldCollectUsageData = value; }
        public static IUsageTracker Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Replaces any tracker registered earlier, with no locking.
        /// </summary>
        public static void Register(IUsageTracker iUsageTracker)
        {
            _instance = iUsageTracker;
        }

    }
}
