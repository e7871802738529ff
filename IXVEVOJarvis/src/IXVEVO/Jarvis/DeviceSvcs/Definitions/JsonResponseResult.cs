using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// An answer of the printer whose body is JSON (CDM).
    /// </summary>
    public class JsonResponseResult : StringResponseResult
    {
        public JObject Json { get; set; }

        /// <summary>
        /// The JSON object the printer answered (CDM answers carry no envelope to take off).
        /// </summary>
        public JObject FilteredJson => Json;
    }
}
