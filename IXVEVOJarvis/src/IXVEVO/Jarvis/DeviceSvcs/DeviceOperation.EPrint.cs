/*
 * Reads and writes the printer's ePrint registration over LEDM on the dynamic ePrint configuration
 * resource. GetEprintSettings fetches that document, maps its registration fields into an
 * EprintSettingsContainer and also stores the registration state, and the platform id when
 * present, on the device record. InitiateEPrintRegistrationState writes "registering" to the same
 * resource to start a registration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        #region ePrint

        public async Task<bool> GetEprintSettings(DeviceDataContract device, Action<EprintSettingsContainer> setEprintSettings, Action<string> setTreeAsText = null, bool valve = false)
        {
            // Filled by the GetDocument callback; when no document comes back it is handed to the
            // caller as LastError, so the reason for the failure can be shown.
            StringResponseResult result = null;
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmEPrintConfigDyn, new DeviceOperationOptions { Valve = valve }, r => result = r).ConfigureAwait(false);
            if (doc == null)
            {
                setEprintSettings?.Invoke(new EprintSettingsContainer { LastError = result });
                return false;
            }
            var settings = new EprintSettingsContainer
            {
                RegistrationState = ToRegistrationState(HPLedmHandler.Value(doc, "RegistrationState")),
                StateReason = HPLedmHandler.ParseEnum<RegistrationStateReasonEnum>(HPLedmHandler.Value(doc, "RegistrationStateReason")),
                PlatformId = HPLedmHandler.ParseEnum<PlatformIdentifierEnum>(HPLedmHandler.Value(doc, "PlatformIdentifier")),
                CloudId = HPLedmHandler.Value(doc, "PrinterID"),
            };
            // The device record is updated as a side effect of every successful read, not only
            // through the callback.
            device.EPrintRegistrationState = settings.RegistrationState;
            // PlatformId is copied only when the element exists, so a missing element leaves the
            // device's earlier value and its Specified flag untouched.
            if (HPLedmHandler.Value(doc, "PlatformIdentifier") != null)
            {
                device.PlatformId = settings.PlatformId;
                device.PlatformIdSpecified = true;
            }
            setTreeAsText?.Invoke(result.Content);
            setEprintSettings?.Invoke(settings);
            return true;
        }

        public Task<bool> InitiateEPrintRegistrationState(DeviceDataContract device)
        {
            return _services.Ledm.SetValues(device, DeviceResourcePaths.LedmEPrintConfigDyn,
                new Dictionary<string, string> { ["RegistrationState"] = "registering" });
        }

        /// <summary>
        /// LEDM states: registered, unregistered, registering (still Unknown), expired.
        /// </summary>
        private static EPrintRegistrationState ToRegistrationState(string state)
        {
            // Two spellings each map to Deregistered and to RegistrationExpired. Null yields None,
            // which stays distinct from Unknown; Unknown covers every other string, for example
            // "registering".
            switch (state)
            {
                case "registered":
                    return EPrintRegistrationState.Registered;
                case "unregistered":
                case "deregistered":
                    return EPrintRegistrationState.Deregistered;
                case "expired":
                case "registrationExpired":
                    return EPrintRegistrationState.RegistrationExpired;
                case null:
                    return EPrintRegistrationState.None;
                default:
                    return EPrintRegistrationState.Unknown;
            }
        }

        #endregion
    }
}
