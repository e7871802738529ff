/*
 * Plain property bag that pairs a Gun string and a DateTime string with a JSON object of event
 * detail.
 */
using Manatee.Json;

namespace CDMLib.PCL
{
    public class CdmEventForDeserialization
    {
        public string Gun { get; set; }
        public string DateTime { get; set; }

        public JsonObject EventDetail
        {
            get;
            set;
        }
    }
}
