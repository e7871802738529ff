/*
 * Fetches printer resources as raw responses, for the data valve and for diagnostics, without
 * parsing them. Every LEDM method is a GET through the provider's Protocol, built by the private
 * Get helper with Valve taken from the caller's flag. CdmSetupStatus goes through the Cdm client
 * instead. Responses come back as received, failures included; only CheckLanguageCountry
 * repackages its ProductConfigDyn answer as a DevSetStringResponseResult.
 */
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.Jarvis.DeviceSvcs.Services
{
    /// <summary>
    /// Reads printer resources as they are, for the data valve and for diagnostics. Each answers the
    /// printer's response, failed ones included.
    /// </summary>
    public interface IRawCallService
    {
        Task<StringResponseResult> DiscoveryTreeAsText(DeviceDataContract device, bool valve);

        Task<StringResponseResult> FWUpdateInfoAsText(DeviceDataContract device, bool valve);

        Task<DevSetStringResponseResult> CheckLanguageCountry(DeviceDataContract device, bool valve);

        Task<StringResponseResult> DataCollectionSettingsAsText(DeviceDataContract device, bool valve);

        Task<StringResponseResult> OobeStatusAsText(DeviceDataContract device, bool valve);

        Task<JsonResponseResult> CdmSetupStatus(DeviceDataContract device, bool valve);
    }

    public class RawCallService : IRawCallService
    {
        /// <summary>
        /// Supplies both the Protocol client and the Cdm client.
        /// </summary>
        private readonly IDeviceServiceProvider _services;

        public RawCallService(IDeviceServiceProvider services)
        {
            _services = services;
        }

        public Task<StringResponseResult> DiscoveryTreeAsText(DeviceDataContract device, bool valve)
        {
            return Get(device, DeviceResourcePaths.LedmDiscoveryTree, valve);
        }

        public Task<StringResponseResult> FWUpdateInfoAsText(DeviceDataContract device, bool valve)
        {
            return Get(device, DeviceResourcePaths.LedmFwUpdateConfig, valve);
        }

        public async Task<DevSetStringResponseResult> CheckLanguageCountry(DeviceDataContract device, bool valve)
        {
            // Reads the same ProductConfigDyn resource that the LEDM product info uses, but
            // unparsed; the raw content is passed on unchecked.
            var result = await Get(device, DeviceResourcePaths.LedmProductConfigDyn, valve).ConfigureAwait(false);
            // The response fields are copied one by one into the other result type.
            return new DevSetStringResponseResult
            {
                StatusCode = result.StatusCode,
                Request = result.Request,
                Content = result.Content,
                FilteredContent = result.FilteredContent,
                RawContent = result.RawContent,
                Headers = result.Headers,
                ContentTypeHeader = result.ContentTypeHeader,
                Error = result.Error,
                LastError = result.LastError,
            };
        }

        public Task<StringResponseResult> DataCollectionSettingsAsText(DeviceDataContract device, bool valve)
        {
            return Get(device, DeviceResourcePaths.LedmUsageDataCollection, valve);
        }

        public Task<StringResponseResult> OobeStatusAsText(DeviceDataContract device, bool valve)
        {
            return Get(device, DeviceResourcePaths.LedmOobeStatus, valve);
        }

        public Task<JsonResponseResult> CdmSetupStatus(DeviceDataContract device, bool valve)
        {
            return _services.Cdm.Get(device, DeviceResourcePaths.CdmSetupStatus, new DeviceOperationOptions { Valve = valve });
        }

        /// <summary>
        /// Each call builds a new options object that carries only the Valve flag; the GET sends no
        /// content type and no body.
        /// </summary>
        private Task<StringResponseResult> Get(DeviceDataContract device, string path, bool valve)
        {
            return _services.Protocol.SendAsync(device, "GET", path, null, null, new DeviceOperationOptions { Valve = valve });
        }
    }
}
