using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial interface IDeviceOperation
    {
        #region Firmware update

        Task<bool> GetFirmwareUpdateStatus(DeviceDataContract device, Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType, Action<string> setTreeAsText = null);

        /// <summary>
        /// Puts the update back to idle.
        /// </summary>
        Task<bool> InitiateResetFWUpdateState(DeviceDataContract device);

        /// <summary>
        /// Has the printer look for an update; GetFirmwareUpdateStatus tells what it found.
        /// </summary>
        Task<bool> InitiateCheckFWUpdateAvailibility(DeviceDataContract device);

        Task<bool> InitiateStartFWUpdate(DeviceDataContract device);

        /// <summary>
        /// Starts the update and follows it until it ends or token is cancelled; each new status
        /// goes to onUpdateStatus and each status read to raiseXFerData.
        /// </summary>
        Task<bool> TriggerAndCheckFwStatus(DeviceDataContract device, FWUpdateStatus current, Action<FWUpdateStatus> onUpdateStatus, CancellationToken token, Action<string> raiseXFerData);

        /// <summary>
        /// Reads the update configuration: whether the printer updates and checks by itself.
        /// </summary>
        Task<bool> GetFWUpdateInfo(DeviceDataContract device, Action<EnableDisableEnum> setAutomaticUpdate, Action<FWUpdateType> setUpdateType,
            Action<EnableDisableEnum> setAutomaticCheck, Action<string> setTreeAsText, DeviceOperationOptions options = null, Action<StringResponseResult> setResult = null);

        Task<bool> SetFWUpdateAutoCheckAndAutoUpdate(DeviceDataContract device, EnableDisableEnum autoCheck, EnableDisableEnum autoUpdate, DeviceOperationOptions options = null);

        Task<bool> GetCdmFirmwareUpdateStatus(DeviceDataContract device, Action<FirmwareUpdateStatus> setStatus, Action<string> setTreeAsText = null);

        Task<bool> GetCdmFirmwareUpdateCheck(DeviceDataContract device, Action<FirmwareUpdateCheck> setCheck, Action<string> setTreeAsText = null);

        Task<bool> InitiateCdmCheckFWUpdateAvailibility(DeviceDataContract device, Action<FirmwareUpdateCheck> setCheck);

        Task<bool> InitiateCdmStartFWUpdate(DeviceDataContract device, FirmwareUpdateStatus status, Action<FirmwareUpdateStatus> setStatus);

        #endregion
    }
}
