/*
 * Holds system facts and writes them as one flat JSON object with camel-case keys.
 */
using Manatee.Json;

namespace CDMLib.PCL
{
    /// <summary>
    /// System facts reported in the systemInformation event.
    /// </summary>
    public class SysInfo
    {
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public string OsArchitecture { get; set; }
        public string ModelName { get; set; }
        public int ProcessorCount { get; set; }
        public string Locale { get; set; }
        public string TimeZone { get; set; }

        /// <summary>
        /// The "version" entry is fixed text unrelated to OsVersion, and processorCount is written
        /// as a JSON number.
        /// </summary>
        public JsonObject ToJson()
        {
            return new JsonObject
            {
                { "version", "1.0.0" },
                { "osName", OsName },
                { "osVersion", OsVersion },
                { "osArchitecture", OsArchitecture },
                { "modelName", ModelName },
                { "processorCount", ProcessorCount },
                { "locale", Locale },
                { "timeZone", TimeZone }
            };
        }
    }
}
