using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial interface IDeviceOperation
    {
        #region ePrint

        /// <summary>
        /// Reads ePrintConfigDyn; the device's registration state and platform are updated from it.
        /// </summary>
        Task<bool> GetEprintSettings(DeviceDataContract device, Action<EprintSettingsContainer> setEprintSettings, Action<string> setTreeAsText = null, bool valve = false);

        /// <summary>
        /// Asks the printer to register with the cloud; GetEprintSettings tells when it did.
        /// </summary>
        Task<bool> InitiateEPrintRegistrationState(DeviceDataContract device);

        #endregion
    }
}
