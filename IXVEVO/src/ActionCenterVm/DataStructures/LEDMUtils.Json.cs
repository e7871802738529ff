using Newtonsoft.Json;

namespace IXVEVO.ActionCenterVm.DataStructures
{
    public partial class LEDMUtils
    {
        /// <summary>
        /// The LEDM document that the JSON saved to file holds, as the XML that the device
        /// operations read.
        /// </summary>
        private static object CreateLEDMDataFromString(string ledmJson)
        {
            return JsonConvert.DeserializeXNode(ledmJson);
        }
    }
}
