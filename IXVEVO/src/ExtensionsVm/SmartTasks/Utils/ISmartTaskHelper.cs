/*
 * Lists what the Smart Tasks view models need from their service helper: a timeout and a client
 * per web service, initializers that take an optional base address, and calls for repository
 * capabilities, service features and saving a downloaded resource. SmartTasksMainViewModel passes
 * both Tenzing clients to SmartTaskJobManager and uses the discovery call to rebuild its
 * repository list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Storage;
using IXVEVO.MosaicService;
using IXVEVO.SmartTasks;

namespace IXVEVO.ExtensionsVm.SmartTasks.Utils
{
    /// <summary>
    /// The Smart Tasks services (vault, jobs, sessions, features) as SmartTaskHelper gives them.
    /// </summary>
    public interface ISmartTaskHelper
    {
        TimeSpan SessionServiceTimeout { get; set; }
        TimeSpan TenzingServiceTimeoutV3 { get; set; }
        TimeSpan TenzingServiceTimeout { get; set; }
        TimeSpan VaultServiceTimeout { get; set; }
        TimeSpan MosaicServiceTimeout { get; set; }
        SessionsSwaggerClient SessionSwaggerClient { get; set; }
        VaultSwaggerClient VaultSwaggerClient { get; set; }
        TenzingSwaggerClient TenzingSwaggerClient { get; set; }
        TenzingSwaggerClient TenzingSwaggerClientV3 { get; set; }

        void InitializeSessionService(string baseUri = null);
        void InitializeVaultService(string baseUri = null);
        void InitializeTenzingService(string baseUri = null);
        void InitializeTenzingServiceV3(string baseUri = null);
        /// <summary>
        /// Returns no value: SmartTasksMainViewModel clears the collection it passes, awaits this
        /// call, then reads the capabilities from that same collection.
        /// </summary>
        Task GetTenzingCapabilitiesFromDiscoveryService(ILogonService logonService, ObservableCollection<SupportedRepositoryCapability> tenzingCapabilities);
        Task<ObservableCollection<ServiceFeature>> GetServiceFeaturesFromMosaicService();
        Task SetPrinterFeaturesFromMosaicService(DeviceDataContract currentDevice);
        Task<Uri> GetSaveByteArray(Uri resourceUri, IHPFolder stgFolder, string filename);
    }
}
