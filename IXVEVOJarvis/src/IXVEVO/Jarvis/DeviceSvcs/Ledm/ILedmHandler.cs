using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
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
        Task<StringResponseResult> GetResource(DeviceDataContract device, string path, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// The resource as XML; null when the printer does not answer 200 with XML.
        /// </summary>
        Task<XDocument> GetDocument(DeviceDataContract device, string path, DeviceOperationOptions options = null, Action<StringResponseResult> setResult = null);

        Task<bool> PutDocument(DeviceDataContract device, string path, XDocument document, DeviceOperationOptions options = null, string method = "PUT");

        /// <summary>
        /// Reads the resource, sets each value (by element local name) and writes it back.
        /// </summary>
        Task<bool> SetValues(DeviceDataContract device, string path, IDictionary<string, string> values, DeviceOperationOptions options = null);

        Task<ProductInfoContainer> GetProductInfo(DeviceDataContract device, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken));

        Task<bool> GetProductStatus(DeviceDataContract device, List<ProductStatus> statusList, ProductAlertTable alertTable);

        Task<List<SupplyData>> GetSupplies(DeviceDataContract device);
    }
}
