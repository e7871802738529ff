using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The data valve, which takes out of a printer's answer what may not leave the computer
    /// before the answer is passed on (device calls made with DeviceOperationOptions.Valve). The
    /// program hands in its data collector.
    /// </summary>
    public interface IDeviceDataValveClient
    {
        /// <summary>
        /// The filtered tree by resource, or "ErrorDataValve" with the valve's error; null or empty
        /// when the valve gave no answer.
        /// </summary>
        Task<Dictionary<string, string>> FilterPrinterTreeAsync(string hrefValue, string httpRequestMethodValue, string treeValue, string contentTypeValue,
            string makeAndModelValue, string productNumberValue, string skuIdentifier, string firmwareVersionValue, string cdmDiscoveryTreeValue, object metadata);
    }
}
