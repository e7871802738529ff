using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.Http;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The operations on a printer. Each answers whether it succeeded and hands what it read to
    /// its callback.
    /// </summary>
    public partial interface IDeviceOperation
    {
        /// <summary>
        /// The state of a set-up over Bluetooth LE; nothing here reaches a printer over it, so it
        /// is never raised.
        /// </summary>
        event EventHandler<IXVEVO.Jarvis.Discovery.Ble.HpBleStatus> BleStateChanged;

        #region Product information and status

        /// <summary>
        /// Reads ProductConfigDyn and fills the device's identity (Uuid, names, serial and product
        /// number, firmware) from it.
        /// </summary>
        Task<bool> GetProductInfo(DeviceDataContract device, Action<ProductInfoContainer> setProductInfo, bool valve = false);

        /// <summary>
        /// GetProductInfo for callers that want only the device record filled.
        /// </summary>
        Task<bool> UpdateDeviceFromProductInfo(DeviceDataContract device, CancellationToken token);

        Task<bool> GetMakeAndModel(DeviceDataContract device, Action<string> setMakeAndModel, bool valve = false);

        Task<string> GetProductStatusDynAsText(DeviceDataContract device, bool valve, Action<StringResponseResult> setResult);

        Task<string> GetLedmTreeAsText(DeviceDataContract device, string treeName, bool valve);

        Task<bool> GetLedmStatusAndAlerts(DeviceDataContract device, Action<List<ProductStatus>> setProductStatus, Action<ProductAlertTable> setAlertTable);

        Task<bool> GetSupplyLevelAndCartridgeInfo(DeviceDataContract device, Action<List<SupplyData>> setSupplies);

        Task<bool> GetCdmSystemIdentity(DeviceDataContract device, Action<JsonResponseResult> setResult, Action<ProductInfoContainer> setProductInfo = null,
            Action<string> setTreeAsText = null, DeviceOperationOptions options = null);

        Task<bool> IsCdmServiceSupported<T>(DeviceDataContract device);

        /// <summary>
        /// The HTTP provider that the operations on this printer go through (its response cache too).
        /// </summary>
        IHttpProvider GetHttpProvider(DeviceDataContract device);

        bool IsInvalidIpAddress(string ipAddress);

        Task<bool> ExecuteHttpRequestWithStringResult(DeviceDataContract device, string method, string path, string contentType,
            string payload, bool isJsonPayload, Action<StringResponseResult> setResult, DeviceOperationOptions options = null);

        void EnableAuthenticationHandling(DeviceDataContract device, bool enable);

        #endregion

        #region IPP print

        Task<bool> GetIppStatus(DeviceDataContract device, bool isRemote);

        Task<bool> IsPrinterAcceptingJobs(DeviceDataContract device, bool isRemote);

        Task<bool> GetPrinterReadyCapabilities(DeviceDataContract device, Action<List<IMediaCollection>> setMediaColReady, bool isRemote);

        Task<IIppJobInfo> CreateJobInfo(DeviceDataContract device, bool isRemote);

        Task<bool> ValidateJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote);

        Task<IIppJobInfo> CreateJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote);

        Task<bool> SendJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote);

        Task<bool> CloseJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote);

        #endregion
    }
}
