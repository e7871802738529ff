using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;

namespace IXVEVO.Jarvis.DeviceSvcs.BaseCommunication
{
    /// <summary>
    /// Carries the device protocols (LEDM, CDM, IPP) to a printer over HTTP.
    /// </summary>
    public interface IBaseProtocolProvider
    {
        /// <summary>
        /// The application's version, sent as the User-Agent.
        /// </summary>
        string PkgVersion { get; set; }

        /// <summary>
        /// The HTTP provider that requests to the printer go through; null for a printer without an
        /// address.
        /// </summary>
        IHttpProvider GetHttpProvider(DeviceDataContract device);

        /// <summary>
        /// Sends one request to the printer at device's address and answers what came back. A
        /// printer that cannot be reached gives a result with StatusCode 0 and Error set.
        /// </summary>
        Task<StringResponseResult> SendAsync(DeviceDataContract device, string method, string path, string contentType,
            byte[] body, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken));
    }
}
