using System;
using System.Globalization;
using Manatee.Json;

namespace CDMLib.PCL
{
    /// <summary>
    /// One tracked event: its detail object, the GUN naming the detail's type, and the UTC time it
    /// was tracked.
    /// </summary>
    public class CdmEvent : CdmJsonObj
    {
        public CdmEvent(JsonObject eventDetail, string gun) : this(eventDetail, gun, InitDateTime())
        {
        }

        internal CdmEvent(JsonObject eventDetail, string gun, string dateTime) : base(eventDetail ?? new JsonObject())
        {
            EventGUN = gun;
            CdmDateTime = dateTime;
        }

        public string EventGUN { get; }

        public string CdmDateTime { get; }

        /// <summary>
        /// The current UTC time in ISO 8601 with milliseconds, e.g. "2024-01-02T03:04:05.678Z".
        /// </summary>
        public static string InitDateTime()
        {
            return DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", CultureInfo.InvariantCulture);
        }
    }
}
