using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial interface IDeviceOperation
    {
        #region Internal print and jobs

        /// <summary>
        /// The pages the printer can print by itself. With throwIfTimeout a request that timed out
        /// throws its OperationCanceledException instead of answering false.
        /// </summary>
        Task<bool> GetSupportedReports(DeviceDataContract device, Action<JsonResponseResult> setJson, Action<List<ReportsInfo>> setReports,
            DeviceOperationOptions options = null, bool throwIfTimeout = false);

        /// <summary>
        /// The types of the pages the printer can print by itself; null when it cannot be asked.
        /// </summary>
        Task<List<InternalPrintPageType>> GetInternalPrintCapabilities(DeviceDataContract device, bool valve = false);

        /// <summary>
        /// Has the printer print the report; setJobUri gets the address of the job it made.
        /// </summary>
        Task<bool> InitiateInternalPrintJob(DeviceDataContract device, ReportsInfo report, Action<string> setJobUri, Action<Content> setState = null,
            Action<JsonResponseResult> setJson = null, DeviceOperationOptions options = null);

        /// <summary>
        /// The state of the job at jobUri; setSessionUri gets the calibration session the job
        /// opened, if any.
        /// </summary>
        Task<FWJobState> GetJobState(DeviceDataContract device, string jobUri, Action<string> setSessionUri, Action<string> setTreeAsText = null,
            DeviceOperationOptions options = null);

        Task<bool> CancelPrintJob(DeviceDataContract device, string jobUri);

        /// <summary>
        /// Cancels an IPP job.
        /// </summary>
        Task<bool> CancelPrintJob(DeviceDataContract device, IIppJobInfo job, bool isRemote);

        /// <summary>
        /// A job record for a remote job kept at the cloud IPP resource path, asked for with the
        /// user's authorization.
        /// </summary>
        Task<IIppJobInfo> CreateRemoteIppJobInfo(string remoteIppResourcePath, KeyValuePair<string, string> authorization);

        /// <summary>
        /// Reads the remote job's state into job (jobState, StatusCode).
        /// </summary>
        Task<bool> GetRemotePrintJobStatus(string remoteIppResourcePath, KeyValuePair<string, string> authorization, IIppJobInfo job);

        Task<bool> CancelRemotePrintJob(string remoteIppResourcePath, KeyValuePair<string, string> authorization, IIppJobInfo job);

        Task<bool> AreAllJobsInJobCategoryIdle(DeviceDataContract device, FWJobCategory category, Action<bool> setIsIdle);

        Task<bool> GetPrinterCapabilities(DeviceDataContract device, Action<PrinterCapabilites> setCapabilities, bool isRemote);

        #endregion
    }
}
