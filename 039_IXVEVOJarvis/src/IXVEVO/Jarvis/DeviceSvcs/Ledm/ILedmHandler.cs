using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs.Ledm
{
    /// <summary>
    /// Reads the printer's LEDM (XML over HTTP) resources.
    /// </summary>
    public interface ILedmHandler
    {
        /// <summary>
        /// GETs an LEDM resource; null when the printer does not answer 200.
        /// </summary>
        Task<StringResponseResult> GetResource(DeviceDataContract device, string path, DeviceOperationOptions options = null);

        Task<ProductInfoContainer> GetProductInfo(DeviceDataContract device, DeviceOperationOptions options = null);

        Task<bool> GetProductStatus(DeviceDataContract device, List<ProductStatus> statusList, ProductAlertTable alertTable);

        Task<List<SupplyData>> GetSupplies(DeviceDataContract device);
    }
}
