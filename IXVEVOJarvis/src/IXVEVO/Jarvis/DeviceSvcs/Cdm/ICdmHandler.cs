using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs.Cdm
{
    /// <summary>
    /// Reads and changes the printer's CDM (JSON over HTTP) resources.
    /// </summary>
    public interface ICdmHandler
    {
        Task<JsonResponseResult> Get(DeviceDataContract device, string path, DeviceOperationOptions options = null);

        Task<JsonResponseResult> Patch(DeviceDataContract device, string path, JObject changes, DeviceOperationOptions options = null);

        Task<JsonResponseResult> Post(DeviceDataContract device, string path, JObject body, DeviceOperationOptions options = null);

        /// <summary>
        /// True when /cdm/servicesDiscovery lists a service with this serviceGun.
        /// </summary>
        Task<bool> IsServiceSupported(DeviceDataContract device, string serviceGun);
    }
}
