/*
 * Holds timing, priority and classification for an activity record; construction calls Reset to
 * set default values.
 */
using System;

namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
    public class ActivityRecBase
    {
        /// <summary>
        /// Classification of jobs.
        /// </summary>
        public enum KindEnum
        {
            eUnknown = 0 , 
            ePrintJob = 1, 
            eSmartTask=2
        };

        public DateTime Created { get; set; }
        public DateTime Completed{ get; set; }
        public int Priority{ get; set; }
        public KindEnum Classification { get; set; }


        /// <summary>
        /// Reset for a new request
        /// </summary>
        protected virtual void Reset()
        {
            // Created uses local time (DateTime.Now), not UTC.
            Created = DateTime.Now;
            // Completed stays DateTime.MinValue until code assigns a completion time.
            Completed = DateTime.MinValue;
            Classification = KindEnum.eUnknown;
            Priority = Int32.MaxValue;
        }

        public ActivityRecBase()
        {
            // Reset is virtual, so a derived override runs here before the derived constructor
            // body.
            Reset();
        }
    }
}
