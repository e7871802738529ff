using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial interface IDeviceOperation
    {
        #region CDM services and cloud registration

        Task<bool> GetCdmServiceDiscoveryAsJson(DeviceDataContract device, Action<ServicesDiscovery> setServicesDiscovery);

        /// <summary>
        /// True when the printer's services discovery lists CDM cloud services.
        /// </summary>
        Task<bool> IsCdmCloudServiceSupported(DeviceDataContract device, bool force = false);

        Task<bool> IsCdmTelemetryFiltersSupported(DeviceDataContract device);

        Task<bool> IsCdmEventingServiceSubscriptionsSupported(DeviceDataContract device);

        Task<bool> GetCdmSystemConfigurationConstraints(DeviceDataContract device, Action<JsonResponseResult> setResult, DeviceOperationOptions options = null);

        /// <summary>
        /// True when requests to the printer carry an authorization token.
        /// </summary>
        bool IsCdmTokenAvailable(DeviceDataContract device);

        /// <summary>
        /// Reads the printer's cloud registration (CloudServices JSON).
        /// </summary>
        Task<bool> CheckCdmCloudServiceState(DeviceDataContract device, Action<JObject> setState, DeviceOperationOptions options = null, Action<JsonResponseResult> setResult = null);

        /// <summary>
        /// Asks the printer to register with the cloud, then follows the registration: each state
        /// read goes to the callbacks RegisterForDeviceOperationResult gave for the printer.
        /// </summary>
        Task<bool> InitiateCloudServiceRegistration(DeviceDataContract device, Action<IHttpResponseMessage, StringResponseResult> setResponse, DeviceOperationOptions options = null);

        /// <summary>
        /// The callbacks that the printer's firmware update and cloud registration results go to
        /// from now on.
        /// </summary>
        void RegisterForDeviceOperationResult(DeviceDataContract device, Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType,
            Action<JObject> setCloudServicesState, Action<JsonResponseResult> setResult);

        /// <summary>
        /// The callbacks that the printer's network diagnosis and firmware update results go to
        /// from now on.
        /// </summary>
        void RegisterForDeviceOperationResult(DeviceDataContract device, Action<NetworkDiagnosticsStatus> setDiagnosticsStatus, Action<StringResponseResult> setResult,
            Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType);

        Task<bool> GetCdmGen2CloudServicePostcard(DeviceDataContract device, Action<string> setPostcard, Action<StringResponseResult> setResult);

        Task<bool> GetGen2CloudServiceClaimPostcard(DeviceDataContract device, Action<string> setPostcard, Action<StringResponseResult> setResult = null);

        Task<bool> GetIdentificationPostcard(DeviceDataContract device, Action<string> setPostcard, Action<StringResponseResult> setResult, DeviceOperationOptions options = null);

        /// <summary>
        /// Hands the printer the entity configuration the cloud answered to its identification postcard.
        /// </summary>
        Task<bool> SetAckForIdentificationPostcard(DeviceDataContract device, string entityConfiguration, Action<IHttpResponseMessage, StringResponseResult> setResponse, DeviceOperationOptions options = null);

        #endregion

        #region Smart Tasks

        /// <summary>
        /// The signed-in user's Smart Tasks setting (through the cloud device manager).
        /// </summary>
        Task<SmartTasksStatusResponse> GetSmartTasksStatus();

        Task<SmartTasksStatusResponse> UpdateSmartTasksStatus(SmartTasksApiStatus status);

        #endregion

        #region Network diagnosis

        NetworkDiagnosticsSettings CreateNetworkDiagnosticsSettings(object sessionData);

        /// <summary>
        /// Reads the state the printer's last diagnosis left (before), runs a new one and, when
        /// wait is set, waits for its result; both go to the registered callbacks.
        /// </summary>
        Task<StringResponseResult> InitiateNetworkDiagnostics(DeviceDataContract device, NetworkDiagnosticsSettings settings, bool wait, Action<StringResponseResult> setResult);

        Task<bool> GetInternetDiagnostics(DeviceDataContract device, Action<StringResponseResult> setResult, Action<NetworkDiagnosticsStatus> setStatus, Action<int> setResultAgeInSeconds);

        Task<bool> InitiateInternetDiagnostics(DeviceDataContract device, Action<StringResponseResult> setResult);

        #endregion

        #region Calibration

        Task<PenAlignmentMode> GetPenAlignmentMode(DeviceDataContract device);

        Task<PenCalibrationState> GetCalibrationState(DeviceDataContract device);

        /// <summary>
        /// Sets the calibration (of the session, when one is given) to the state; answers the job
        /// the printer started for it, if any.
        /// </summary>
        Task<string> SetCalibrationState(DeviceDataContract device, PenCalibrationState state, string sessionUri = null);

        Task<bool> GetManualSupportedPatterns(DeviceDataContract device, string sessionUri, Action<System.Collections.Generic.List<RowPatterns>> setPatterns);

        Task<bool> SetManualSelectedPatterns(DeviceDataContract device, string sessionUri, System.Collections.Generic.List<RowPatterns> patterns);

        Task<bool> PerfromCdmPenAlignment(DeviceDataContract device, CalibrationType calibrationType);

        #endregion
    }
}
