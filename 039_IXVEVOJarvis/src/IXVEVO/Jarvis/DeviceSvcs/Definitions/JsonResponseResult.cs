using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// An answer of the printer whose body is JSON (CDM).
    /// </summary>
    public class JsonResponseResult : StringResponseResult
    {
        public JObject Json { get; set; }
    }
}
