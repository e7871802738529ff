using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXVEVO.Jarvis.SwaggerSvcs.Portal
{
    /// <summary>
    /// The user's program level: ICDE for a plain account, Connected for one in the connected
    /// program.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Program_level
    {
        ICDE,
        Connected
    }

    public class PlanInfo
    {
        [JsonProperty("programLevel")]
        public Program_level? ProgramLevel { get; set; }
    }

    /// <summary>
    /// The services that the signed-in user is entitled to.
    /// </summary>
    public class Services
    {
        [JsonProperty("entitlements")]
        public ICollection<string> Entitlements { get; set; }

        [JsonProperty("planInfo")]
        public PlanInfo PlanInfo { get; set; }
    }
}
