using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.Http;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// One answer of the printer: status, headers and body as text (RawContent keeps the bytes).
    /// </summary>
    public class StringResponseResult
    {
        /// <summary>
        /// The HTTP status; 0 when the printer gave no answer.
        /// </summary>
        public int StatusCode { get; set; }

        public int Code => StatusCode;

        public string Request { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// The content with line breaks and indentation taken out; for a call made through the
        /// data valve, what the valve let through of it (null when it let nothing through).
        /// </summary>
        public string FilteredContent { get; set; }

        public byte[] RawContent { get; set; }

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string ContentTypeHeader { get; set; }

        /// <summary>
        /// What was learnt beside the answer, such as the data valve's refusal ("ErrorDataValve").
        /// </summary>
        public Dictionary<string, string> AdditionalData { get; set; } = new Dictionary<string, string>();

        public string Error { get; set; }

        /// <summary>
        /// What failed the request (time-out, refused connection), when it failed.
        /// </summary>
        public Exception LastError { get; set; }

        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }

    /// <summary>
    /// The printer's answer to a read of its language and country settings.
    /// </summary>
    public class DevSetStringResponseResult : StringResponseResult
    {
    }

    /// <summary>
    /// Options of one device operation.
    /// </summary>
    public class DeviceOperationOptions
    {
        public DeviceOperationOptions()
        {
        }

        public DeviceOperationOptions(TimeSpan? timeoutOverride, int? cachePeriod, HttpCacheMode? cacheModeOverride, bool? valve = null)
        {
            TimeoutOverride = timeoutOverride;
            CachePeriod = cachePeriod;
            CacheModeOverride = cacheModeOverride;
            Valve = valve ?? false;
        }

        public TimeSpan? TimeoutOverride { get; set; }

        /// <summary>
        /// Seconds that a successful answer is kept for the resource from now on.
        /// </summary>
        public int? CachePeriod { get; set; }

        /// <summary>
        /// NoCache and ForceNetwork ask the printer even when a kept answer exists.
        /// </summary>
        public HttpCacheMode? CacheModeOverride { get; set; }

        /// <summary>
        /// When set, the answer is passed through the data valve (FilteredContent).
        /// </summary>
        public bool Valve { get; set; }
    }
}
