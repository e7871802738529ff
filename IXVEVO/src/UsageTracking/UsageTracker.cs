using IXVEVO.Jarvis.Logger;
using IXVEVO.UsageTracking.Abstractions;

namespace IXVEVO.UsageTracking
{
    public class UsageTracker : UsageTracker_Base, IUsageTracker
    {
        static IUsageTracker _instance;
        /// <summary>
        /// Hides the base class's Instance, so callers using UsageTracker get one shared tracker,
        /// created on first read and returned on each later read.
        /// </summary>
        public new static IUsageTracker Instance
        {
            get
            {
                if(_instance == null)
                {
                    // The cast cannot yield null, since UsageTracker implements IUsageTracker.
                    _instance = new UsageTracker() as IUsageTracker;
                }
                return _instance;
            }
        }

        public UsageTracker()
        {
        }
    }
}
