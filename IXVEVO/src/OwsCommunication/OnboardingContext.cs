/*
 * Onboarding context for a session. The experience and entry enums are always written;
 * bizModelHint and entryUrl are omitted when null.
 */
using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication
{
    public class OnboardingContext
    {
        [JsonProperty("experience")]
        public ExperienceTypeEnum experience { get; set; }

        [JsonProperty("entry")]
        public EntryTypeEnum entry { get; set; }

        [JsonProperty("bizModelHint", NullValueHandling = NullValueHandling.Ignore)]
        public string bizModelHint { get; set; }

        [JsonProperty("entryUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string entryUrl { get; set; }
    }
}
