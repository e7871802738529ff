/*
 * Drives printer firmware updates over two protocols. The LEDM methods read and write the
 * update-state and update-config resources, and SetFWUpdateState writes a single UpdateState value
 * for the reset, check and start requests. TriggerAndCheckFwStatus builds on these: it starts an
 * update and then polls GetFirmwareUpdateStatus until a state in _fwFinalStates appears. The CDM
 * methods read the update-status and update-check resources as JSON, and they start a check or an
 * update by PATCHing a state field. Results reach callers through the Action callbacks, while the
 * bool return tells whether the request itself worked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        /// <summary>
        /// The wait between two status reads in TriggerAndCheckFwStatus. Every poll waits this long
        /// before reading, the first poll included.
        /// </summary>
        private static readonly TimeSpan _fwStatusPollInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// States that end the polling loop. The first four count as success there and the other
        /// six as failure, so Up_To_Date and NoUpdateAvailable also make the poll return false.
        /// </summary>
        private static readonly FWUpdateStatus[] _fwFinalStates =
        {
            FWUpdateStatus.Successful, FWUpdateStatus.SuccessPendingOnline, FWUpdateStatus.ReadyToReboot, FWUpdateStatus.STATUS_REBOOT_REQUIRED,
            FWUpdateStatus.Failed, FWUpdateStatus.InitiateStartFailed, FWUpdateStatus.Cancelled, FWUpdateStatus.CancelledByInProcess,
            FWUpdateStatus.NoUpdateAvailable, FWUpdateStatus.Up_To_Date,
        };

        #region Firmware update

        public async Task<bool> GetFirmwareUpdateStatus(DeviceDataContract device, Action<FWUpdateStatus> setFWUpdateStatus, Action<FWUpdateType> setFWUpdateType, Action<string> setTreeAsText = null)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmFwUpdateState, null, r => result = r).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            var status = HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "UpdateState"), FWUpdateStatus.Unknown);
            var type = HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "UpdateType"), FWUpdateType.None);
            setTreeAsText?.Invoke(result.Content);
            setFWUpdateStatus?.Invoke(status);
            setFWUpdateType?.Invoke(type);
            // Besides the caller's callbacks, the device's registered callbacks also get the same
            // state and type, when Callbacks returns any. Other listeners therefore see each read,
            // including every poll made by TriggerAndCheckFwStatus.
            var callbacks = Callbacks(device);
            callbacks?.FWUpdateStatus?.Invoke(status);
            callbacks?.FWUpdateType?.Invoke(type);
            return true;
        }

        public Task<bool> InitiateResetFWUpdateState(DeviceDataContract device)
        {
            return SetFWUpdateState(device, "idle");
        }

        public Task<bool> InitiateCheckFWUpdateAvailibility(DeviceDataContract device)
        {
            return SetFWUpdateState(device, "checkPending");
        }

        public Task<bool> InitiateStartFWUpdate(DeviceDataContract device)
        {
            return SetFWUpdateState(device, "pending");
        }

        /// <summary>
        /// Starts the update unless the printer is already at it, then reads the state every two
        /// seconds until it is final. True when the update ended well.
        /// </summary>
        public async Task<bool> TriggerAndCheckFwStatus(DeviceDataContract device, FWUpdateStatus current, Action<FWUpdateStatus> onUpdateStatus, CancellationToken token, Action<string> raiseXFerData)
        {
            // An update that is already running (UpdateInProgress, STATUS_UPDATING or Pending) is
            // only watched. For any other current state "pending" is written first; if that write
            // fails, InitiateStartFailed is reported and the method ends without polling.
            if (current != FWUpdateStatus.UpdateInProgress && current != FWUpdateStatus.STATUS_UPDATING && current != FWUpdateStatus.Pending
                && !await InitiateStartFWUpdate(device).ConfigureAwait(false))
            {
                onUpdateStatus?.Invoke(FWUpdateStatus.InitiateStartFailed);
                return false;
            }
            // Seeded with the caller's state so that only changes are reported. Example: with
            // current Pending and reads of UpdateInProgress, UpdateInProgress and then Failed, the
            // callback gets UpdateInProgress and Failed, and false is returned.
            FWUpdateStatus last = current;
            while (true)
            {
                // Cancelling the token ends the wait with an OperationCanceledException. Apart
                // from reaching a final state, this is the only way out of the loop, because
                // failed reads just go on polling.
                await Task.Delay(_fwStatusPollInterval, token).ConfigureAwait(false);
                FWUpdateStatus status = FWUpdateStatus.Unknown;
                // The type callback is null here. raiseXFerData receives the raw response text of
                // each poll.
                if (!await GetFirmwareUpdateStatus(device, s => status = s, null, raiseXFerData).ConfigureAwait(false))
                {
                    continue;
                }
                if (status != last)
                {
                    last = status;
                    onUpdateStatus?.Invoke(status);
                }
                if (_fwFinalStates.Contains(status))
                {
                    _logger?.LogInfo(LogLevel.Info, $"firmware update ended: {status}");
                    return status == FWUpdateStatus.Successful || status == FWUpdateStatus.SuccessPendingOnline
                        || status == FWUpdateStatus.ReadyToReboot || status == FWUpdateStatus.STATUS_REBOOT_REQUIRED;
                }
            }
        }

        public async Task<bool> GetFWUpdateInfo(DeviceDataContract device, Action<EnableDisableEnum> setAutomaticUpdate, Action<FWUpdateType> setUpdateType,
            Action<EnableDisableEnum> setAutomaticCheck, Action<string> setTreeAsText, DeviceOperationOptions options = null, Action<StringResponseResult> setResult = null)
        {
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmFwUpdateConfig, options, r => result = r).ConfigureAwait(false);
            // setResult gets the raw response before the null check, so the caller sees it on
            // failure too.
            setResult?.Invoke(result);
            if (doc == null)
            {
                return false;
            }
            setTreeAsText?.Invoke(result.Content);
            // A missing value reaches the callback as Unknown through ToEnableDisable.
            setAutomaticUpdate?.Invoke(ToEnableDisable(HPLedmHandler.Value(doc, "AutomaticUpdate")));
            setUpdateType?.Invoke(HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "UpdateType"), FWUpdateType.None));
            setAutomaticCheck?.Invoke(ToEnableDisable(HPLedmHandler.Value(doc, "AutomaticCheck")));
            return true;
        }

        public Task<bool> SetFWUpdateAutoCheckAndAutoUpdate(DeviceDataContract device, EnableDisableEnum autoCheck, EnableDisableEnum autoUpdate, DeviceOperationOptions options = null)
        {
            // Anything other than Enable, Unknown included, is written as "disabled".
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmFwUpdateConfig, new Dictionary<string, string>
            {
                ["AutomaticCheck"] = autoCheck == EnableDisableEnum.Enable ? "enabled" : "disabled",
                ["AutomaticUpdate"] = autoUpdate == EnableDisableEnum.Enable ? "enabled" : "disabled",
            }, options);
        }

        public async Task<bool> GetCdmFirmwareUpdateStatus(DeviceDataContract device, Action<FirmwareUpdateStatus> setStatus, Action<string> setTreeAsText = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmFirmwareUpdateStatus).ConfigureAwait(false);
            // A response without parsed JSON counts as a failure, and no callback is called.
            if (result.Json == null)
            {
                return false;
            }
            setTreeAsText?.Invoke(result.Content);
            setStatus?.Invoke(CdmJson.ToObject<FirmwareUpdateStatus>(result.Json));
            return true;
        }

        public async Task<bool> GetCdmFirmwareUpdateCheck(DeviceDataContract device, Action<FirmwareUpdateCheck> setCheck, Action<string> setTreeAsText = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmFirmwareUpdateCheck).ConfigureAwait(false);
            if (result.Json == null)
            {
                return false;
            }
            setTreeAsText?.Invoke(result.Content);
            setCheck?.Invoke(CdmJson.ToObject<FirmwareUpdateCheck>(result.Json));
            return true;
        }

        public async Task<bool> InitiateCdmCheckFWUpdateAvailibility(DeviceDataContract device, Action<FirmwareUpdateCheck> setCheck)
        {
            // Only the PATCH result is checked. setCheck then gets a locally built Checking state,
            // not a fresh read of the resource.
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmFirmwareUpdateCheck, new JObject { ["state"] = "checking" }).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                return false;
            }
            setCheck?.Invoke(new FirmwareUpdateCheck { State = FirmwareUpdateCheckState.Checking });
            return true;
        }

        public async Task<bool> InitiateCdmStartFWUpdate(DeviceDataContract device, FirmwareUpdateStatus status, Action<FirmwareUpdateStatus> setStatus)
        {
            var result = await _services.Cdm.Patch(device, DeviceResourcePaths.CdmFirmwareUpdateStatus, new JObject { ["state"] = "initializing" }).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                return false;
            }
            // Once the PATCH succeeds, the given status is reported with State set to
            // Initializing, or a new status is used when the given one is null. Its other fields
            // stay as the caller passed them.
            var started = status ?? new FirmwareUpdateStatus();
            started.State = FirmwareUpdateState.Initializing;
            setStatus?.Invoke(started);
            return true;
        }

        private Task<bool> SetFWUpdateState(DeviceDataContract device, string state)
        {
            // Shared by the reset ("idle"), check ("checkPending") and start ("pending") requests.
            // Each request is one UpdateState value written to the update-state resource.
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmFwUpdateState, new Dictionary<string, string> { ["UpdateState"] = state });
        }

        private static EnableDisableEnum ToEnableDisable(string value)
        {
            // Null gives Unknown. "on", "enabled" or "true", in any case, gives Enable, and any
            // other string gives Disable.
            return value == null ? EnableDisableEnum.Unknown : IsOn(value) ? EnableDisableEnum.Enable : EnableDisableEnum.Disable;
        }

        #endregion
    }
}
