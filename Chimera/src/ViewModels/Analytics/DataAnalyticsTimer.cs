using System;
using System.Runtime.CompilerServices;
using Chimera.Common;

namespace Chimera.ViewModels.Analytics
{
    /// <summary>
    /// A helper class that times an operation and reports the elapsed time to the analytics service when disposed.
    /// </summary>
    public class DataAnalyticsTimer: IDisposable
    {
        /// <summary>
        /// This holds milliseconds from Environment.TickCount. Subtracting in unchecked int still
        /// gives the right elapsed time across the counter's wrap.
        /// </summary>
        private readonly int _startTime;
        private readonly string _category;
        private readonly string _action;
        private readonly int _expectedTimeoutSeconds = 0;
        public string ActionExtra { get; set; } = "";

        /// <summary>
        /// Constructor for the Data Analytics
        /// </summary>
        public DataAnalyticsTimer(string category, int expectedTimeoutSeconds, [CallerMemberName] string action=null)
        {

            _startTime = Environment.TickCount;
            _category = category;
            _action = action;
            _expectedTimeoutSeconds = expectedTimeoutSeconds;
        }

        /// <summary>
        /// Value to be reported to the server.
        /// </summary>
        public int Value { get; set; }

        public void Dispose()
        {

            var totalMilliseconds = Environment.TickCount - _startTime;
            // Integer division truncates, so 2999 ms gives 2 and the label "2-3 seconds". An
            // elapsed time at or above the expected seconds adds "Timed Out", so an expected value
            // of 0 always does.
            var elapsedSeconds = totalMilliseconds / 1000;

            string label =
                $"{_action} {elapsedSeconds}-{elapsedSeconds+1} seconds. {(elapsedSeconds >= _expectedTimeoutSeconds ? "Timed Out" : "")}";

            // An event is sent on every Dispose call, so use one using block per timing.
            DataAcquisitionService.Instance.TrackEventInformation(_category,
                _action + ActionExtra, label, Value);
        }
    }
}
