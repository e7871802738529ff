/*
 * Session record posted at startup; only Id and Pk get explicit JSON names, and the other
 * properties serialize under their C# names.
 */
using Newtonsoft.Json;

namespace IXVEVO.CrashTracker
{
    public class Session
    {        
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }        
        public string Platform { get; set; }
        public string App { get; set; }
        public string Region { get; set; }
        public string Language { get; set; }
        public string Date { get; set; }
        public string Extras { get; set; }

        /// <summary>
        /// Pk is computed on read and is an empty string unless both Date and App are set; for Date
        /// "D" and App "App2.1" it yields "session_d_app2.1", and Trim touches only the outer ends,
        /// so inner spaces survive.
        /// </summary>
        [JsonProperty(PropertyName = "pk")]
        public string Pk
        {
            get
            {
                if (Date != null && App != null)
                {
                    return GetPartitionKey(Date, App);
                }
                else
                {
                    return "";
                }                
            }            
        }

        public static string GetPartitionKey(string date, string app)
        {
            return $"session_{date}_{app}".ToLower().Trim();
        }
    }
}
