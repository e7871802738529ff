/*
 * Defines the crash record for Newtonsoft.Json, where each JsonProperty attribute fixes the
 * lowercase JSON key, so renaming a C# property leaves the wire format unchanged.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IXVEVO.CrashTracker
{
    public class Crash
    {
       
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "loc")]
        public string Loc { get; set; }

        [JsonProperty(PropertyName = "lochash")]
        public string LocHash { get; set; }

        [JsonProperty(PropertyName = "app")]
        public string App { get; set; }

        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; }

        [JsonProperty(PropertyName = "osversion")]
        public string OsVersion { get; set; }

        [JsonProperty(PropertyName = "log")]
        public string Log { get; set; }

        [JsonProperty(PropertyName = "region")]
        public string Region { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "connection")]
        public string Connection { get; set; }

        [JsonProperty(PropertyName = "stack")]
        public string Stack { get; set; }

        /// <summary>
        /// Created is a 32-bit int, unlike the string fields, and serializes as 0 unless something
        /// assigns it.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public int Created { get; set; }

        /// <summary>
        /// A new Crash starts with one extras entry mapping "0" to "0", so it always serializes a
        /// non-empty extras object; replacing the dictionary drops that entry, while adding keys
        /// keeps it.
        /// </summary>
        [JsonProperty(PropertyName = "extras")]
        public Dictionary<string, string> Extras { get; set; } = new Dictionary<string, string> 
        {
            {"0","0" }
        };
    }
}
