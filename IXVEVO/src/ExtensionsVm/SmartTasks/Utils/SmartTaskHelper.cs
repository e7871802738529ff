/*
 * Wraps five generated service clients: vault, sessions, Tenzing at v1 and v3, and Mosaic. Each
 * client is built and configured in the constructor, and the client methods are then used to load
 * repository capabilities, list service features, mark OCR support on a device and download a
 * file. Every Initialize method takes its base address from the CommonConventionsPerServer
 * singleton, sets up protocol capability on the client's transport and sets a default timeout. The
 * three service calls log and rethrow any exception. GetSaveByteArray instead logs the exception
 * and returns null.
 */
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using System;
using System.Threading;
using IXVEVO.SmartTasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using IXVEVO.MosaicService;

namespace IXVEVO.ExtensionsVm.SmartTasks.Utils
{
    /// <summary>
    /// Helper class for Smart Tasks
    /// </summary>
    public class SmartTaskHelper : ISmartTaskHelper
    {
        public const string TENZING_VERSION = "1.0.0";

        private VaultSwaggerClient       _vaultSwaggerClient;
        private TenzingSwaggerClient     _tenzingSwaggerClient;
        private SessionsSwaggerClient    _sessionSwaggerClient;
        /// <summary>
        /// A second Tenzing client of the same type as the v1 client, built on its own provider and
        /// pointed at the v3 path.
        /// </summary>
        private TenzingSwaggerClient     _tenzingSwaggerClientV3;

        
        /// <summary>
        /// Readonly and without a setter, so unlike the other four clients it cannot be swapped
        /// after construction.
        /// </summary>
        private readonly MosaicSwaggerClient _mosaicSwaggerClient;
        
        private readonly IHPSystemUtilities _sysUtils;
        
        private readonly IHPFileSystem _fileSystem;
        /// <summary>
        /// Kept separately from the Mosaic client so GetSaveByteArray can issue a raw GET to any
        /// resource URI outside the generated API.
        /// </summary>
        private readonly IHttpProvider _mosaicHttpProvider;

        private readonly ILogHelper _logger;

        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vaultHttpProvider">Http Provider for Vault Service</param>
        /// <param name="tenzingHttpProvider">Http Provider for Tenzing Service</param>
        /// <param name="mosaicHttpProvider">Http Provider for Mosaic Service</param>
        /// <param name="tenzingHttpProviderV3">Http Provider for Tenzing V3 Service</param>
        /// <param name="sysUtil">Instance of Jarvis SysUtils</param>
        public SmartTaskHelper(IHttpProvider vaultHttpProvider, IHttpProvider tenzingHttpProvider, IHttpProvider mosaicHttpProvider, IHttpProvider tenzingHttpProviderV3, IHPSystemUtilities sysUtil, IHPFileSystem fileSystem, ILogHelper logger)
        {
            _logger               = logger;
            _sysUtils     = sysUtil;
            _fileSystem            = fileSystem;
            _mosaicHttpProvider   = mosaicHttpProvider;


            // Each client must exist before its Initialize call, because that call reads and
            // writes the client's BaseUrl, Client and Timeout.
            _vaultSwaggerClient = new VaultSwaggerClient(vaultHttpProvider);
            InitializeVaultService();

            _tenzingSwaggerClient = new TenzingSwaggerClient(tenzingHttpProvider);
            InitializeTenzingService();

            _tenzingSwaggerClientV3 = new TenzingSwaggerClient(tenzingHttpProviderV3);
            InitializeTenzingServiceV3();

            // The session client is built on the same provider that was passed for the vault
            // service, not on a provider of its own.
            _sessionSwaggerClient = new SessionsSwaggerClient(vaultHttpProvider);
            InitializeSessionService();
            
            _mosaicSwaggerClient = new MosaicSwaggerClient(mosaicHttpProvider);
            InitializeMosaicService();
        }

        #region Properties
        /// <summary>
        /// Gets/Sets Session service timeout value
        /// </summary>
        public TimeSpan SessionServiceTimeout 
        { 
            get
            {
                // Reports TimeSpan.Zero instead of throwing when no client is present, and the
                // setter ignores the value in that case; the other timeout properties follow the
                // same rule.
                return _sessionSwaggerClient?.Timeout ?? TimeSpan.Zero;
            }

            set
            {
                if(_sessionSwaggerClient != null)
                {
                    _sessionSwaggerClient.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets Tenzing service V3 timeout value
        /// </summary>
        public TimeSpan TenzingServiceTimeoutV3
        {
            get
            {
                return _tenzingSwaggerClientV3?.Timeout ?? TimeSpan.Zero;
            }

            set
            {
                if (_tenzingSwaggerClientV3 != null)
                {
                    _tenzingSwaggerClientV3.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets Tenzing service timeout value
        /// </summary>
        public TimeSpan TenzingServiceTimeout 
        { 
            get
            {
                return _tenzingSwaggerClient?.Timeout ?? TimeSpan.Zero;
            }

            set
            {
                if(_tenzingSwaggerClient != null)
                {
                    _tenzingSwaggerClient.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets Vault service timeout value
        /// </summary>
        public TimeSpan VaultServiceTimeout
        {
            get
            {
                return _vaultSwaggerClient?.Timeout ?? TimeSpan.Zero;
            }

            set
            {
                if(_vaultSwaggerClient != null)
                {
                    _vaultSwaggerClient.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets Mosaic service timeout value
        /// </summary>
        public TimeSpan MosaicServiceTimeout 
        { 
            get
            {
                return _mosaicSwaggerClient?.Timeout ?? TimeSpan.Zero;
            }

            set
            {
                if(_mosaicSwaggerClient != null)
                {
                    _mosaicSwaggerClient.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets session service swagger client
        /// </summary>
        public SessionsSwaggerClient SessionSwaggerClient
        {
            get
            {
                return _sessionSwaggerClient;
            }
            set
            {
                // The new client is stored only when a client is already set, so assigning to this
                // property while the field is null has no effect; the other client setters follow
                // the same rule.
                if(_sessionSwaggerClient != null)
                _sessionSwaggerClient = value;
            }
        }

        /// <summary>
        /// Gets/Sets vault service swagger client
        /// </summary>
        public VaultSwaggerClient VaultSwaggerClient
        {
            get
            {
                return _vaultSwaggerClient;
            }
            set 
            {
                if(_vaultSwaggerClient != null)
                _vaultSwaggerClient = value;
            }
        }

        /// <summary>
        /// Gets/Sets tenzing service swagger client
        /// </summary>
        public TenzingSwaggerClient TenzingSwaggerClient
        {
            get
            {
                return _tenzingSwaggerClient;
            }
            set 
            {
                if(_tenzingSwaggerClient != null)
                _tenzingSwaggerClient = value;
            }
        }

        /// <summary>
        /// Gets/Sets tenzing service swagger client for V3
        /// </summary>
        public TenzingSwaggerClient TenzingSwaggerClientV3
        {
            get
            {
                return _tenzingSwaggerClientV3;
            }
            set
            {
                if (_tenzingSwaggerClientV3 != null)
                    _tenzingSwaggerClientV3 = value;
            }
        }


        #endregion

        #region Initialization for Services
        /// <summary>
        /// Initializes Session Service with the given uri
        /// </summary>
        /// <param name="baseUri">String that represents the base url</param>
        public void InitializeSessionService(string baseUri = null)
        {
            // BaseUrl always comes from the conventions, here the session URL plus "v1". The
            // baseUri argument only changes the URI handed to InitializeProtocolCapability and the
            // logged text, not BaseUrl itself.
            _sessionSwaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.AVATAR_SESSIONSVC_URL + "v1";

            _logger?.LogEnter(() =>
            {
                return "baseUri/BaseUrl passed in:" + (baseUri ?? _sessionSwaggerClient.BaseUrl);
            });

            // When baseUri is null, protocol capability is set up for the conventions address. A
            // non-null baseUri that is not an absolute URI makes the Uri constructor throw before
            // the timeout is set.
            _sessionSwaggerClient.Client.InitializeProtocolCapability(new Uri(baseUri ?? _sessionSwaggerClient.BaseUrl), true);
            // Goes through the property, so calling this method again later resets any custom
            // timeout back to 20 seconds.
            SessionServiceTimeout = TimeSpan.FromSeconds(20);

            _logger?.LogExit("InitializeSessionService: Initialization of session service done");
        }

        /// <summary>
        /// Initializes Vault Service with the given uri
        /// </summary>
        /// <param name="baseUri">String that represents the base url</param>
        public void InitializeVaultService(string baseUri = null)
        {
            // The vault address is used as it is, with no version suffix, unlike the session and
            // Tenzing addresses.
            _vaultSwaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.VAULT_BASE_URL;

            _logger?.LogEnter(() =>
            {
                return "baseUri/BaseUrl passed in:" + (baseUri ?? _vaultSwaggerClient.BaseUrl);
            });

            _vaultSwaggerClient.Client.InitializeProtocolCapability(new Uri(baseUri ?? _vaultSwaggerClient.BaseUrl), true);
            VaultServiceTimeout = TimeSpan.FromSeconds(20);

            _logger?.LogExit("InitializeVaultService: Initialization of vault service done");
        }

        /// <summary>
        /// Initializes Tenzing Service with the given uri
        /// </summary>
        /// <param name="baseUri">String that represents the base url</param>
        public void InitializeTenzingService(string baseUri = null)
        {
            _tenzingSwaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.JEES_BASE_URL + "v1";

            _logger?.LogEnter(() =>
            {
                return "baseUri/BaseUrl passed in:" + (baseUri ?? _tenzingSwaggerClient.BaseUrl);
            });

            _tenzingSwaggerClient.Client.InitializeProtocolCapability(new Uri(baseUri ?? _tenzingSwaggerClient.BaseUrl), true);
            // Tenzing calls get 30 seconds, compared with 20 seconds for the vault, session and
            // Mosaic clients.
            TenzingServiceTimeout = TimeSpan.FromSeconds(30);

            _logger?.LogExit("InitializeTenzingService: Initialization of tenzing service done");
        }

        /// <summary>
        /// Initializes Tenzing Service with the given uri
        /// </summary>
        /// <param name="baseUri">String that represents the base url</param>
        public void InitializeTenzingServiceV3(string baseUri = null)
        {
            // Same base as the v1 client with "v3" appended; with a base ending in a slash the two
            // clients differ only in that last segment.
            _tenzingSwaggerClientV3.BaseUrl = CommonConventionsPerServer.Singleton.JEES_BASE_URL + "v3";

            _logger?.LogEnter(() =>
            {
                return "baseUri/BaseUrl passed in:" + (baseUri ?? _tenzingSwaggerClientV3.BaseUrl);
            });

            _tenzingSwaggerClientV3.Client.InitializeProtocolCapability(new Uri(baseUri ?? _tenzingSwaggerClientV3.BaseUrl), true);
            TenzingServiceTimeoutV3 = TimeSpan.FromSeconds(30);

            _logger?.LogExit("InitializeTenzingService: Initialization of tenzing service V3 done");
        }

        /// <summary>
        /// Initializes Mosaic Service with the given uri
        /// </summary>
        /// <param name="baseUri">String that represents the base url</param>
        private void InitializeMosaicService(string baseUri = null)
        {
            _mosaicSwaggerClient.BaseUrl    = CommonConventionsPerServer.Singleton.MOSAIC_SERVICE_URL;

            _logger?.LogEnter(() =>
            {
                return "InitializeMosaicService: baseUri passed in:" + (baseUri ?? _mosaicSwaggerClient.BaseUrl);
            });

            _mosaicSwaggerClient.Client.InitializeProtocolCapability(new Uri(baseUri ?? _mosaicSwaggerClient.BaseUrl), true);
            // Set directly on the client rather than through MosaicServiceTimeout, which gives the
            // same result because the client was just created.
            _mosaicSwaggerClient.Timeout    = TimeSpan.FromSeconds(20);

            _logger?.LogExit("InitializeMosaicService: Initialization of mosaic service done");
        }


        #endregion
        /// <summary>
        /// Get the Tenzing capabilities from discovery service
        /// </summary>
        /// <param name="logonService">Instance of auth service</param>
        /// <returns>Task for the get the tenzing capabilities process</returns>
        public async Task GetTenzingCapabilitiesFromDiscoveryService(ILogonService logonService, ObservableCollection<SupportedRepositoryCapability> tenzingCapabilities)
        {
            _logger?.LogEnter("Enter GetTenzingCapabilitiesFromDiscoveryService");
            try
            {
                // The access code is sent as a bearer token built by plain concatenation. A null
                // logonService ends up in the general catch and is rethrown.
                IXVEVO.SmartTasks.SwaggerResponse<Capability> response = await _tenzingSwaggerClient.CapabilitiesAsync("Bearer " + logonService.AccessCode);

                // Only a 200 with a body changes the collection. Any other status returns quietly
                // without logging, and the caller's collection keeps its previous contents.
                if (response.StatusCode == 200 && response.Result != null)
                {
                    Capability capability = response?.Result;

                    // The null-conditional chain together with == true treats a missing config, a
                    // missing repository list and an empty list the same way, and all three go to
                    // the "empty capabilities" branch.
                    if (capability?.SupportedConfig?.Repositories?.Any() == true)
                    {
                        // With a null target collection nothing is copied and nothing is logged,
                        // even though the response held repositories.
                        if (tenzingCapabilities != null)
                        {
                            // Clearing first makes the collection hold only the latest response
                            // instead of adding to entries from an earlier call.
                            tenzingCapabilities?.Clear();
                            foreach (SupportedRepositoryCapability r in capability.SupportedConfig.Repositories)
                            {
                                if (r != null)
                                {
                                    // Each entry is a new object carrying only Type, IsAuthorized,
                                    // SubFoldersSupported and SupportedInputFileTypes, so the
                                    // caller does not hold the response objects; other properties
                                    // are not copied.
                                    tenzingCapabilities.Add(new SupportedRepositoryCapability { Type = r.Type, IsAuthorized = r.IsAuthorized, SubFoldersSupported = r.SubFoldersSupported, SupportedInputFileTypes = r.SupportedInputFileTypes });
                                }
                            }
                            
                            var repoList = string.Join(", ", capability.SupportedConfig.Repositories.Select(r => r.Type));
                            _logger?.LogInfo(() => "GetTenzingCapabilitiesFromDiscoveryService : repositories supported " + repoList);
                        }
                    }
                    else
                    {
                        _logger?.LogInfo("GetTenzingCapabilitiesFromDiscoveryService : discovery service returns empty capabilities");
                    }
                }
            }
            catch (IXVEVO.SmartTasks.ApiException ex)
            {
                _logger.LogException("Swagger exception while getting tenzing capabilities", ex);
                throw;
            }
            catch (TaskCanceledException)
            {
                _logger.LogError("Task canceled error while getting tenzing capabilities");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogException("Exception while getting tenzing capabilities", ex);
                throw;
            }

            // Reached only when no exception was thrown, including the quiet non-200 path above.
            _logger.LogExit("Exit GetTenzingCapabilitiesFromDiscoveryService");
        }      
        /// <summary>
        /// Gets the service features
        /// </summary>
        /// <returns>Task for the gets the service features</returns>
        public async Task<ObservableCollection<ServiceFeature>> GetServiceFeaturesFromMosaicService()
        {
            _logger?.LogEnter("Enter GetServiceFeaturesFromMosaicService");
            try
            {
                // Region and language are joined into a tag with a hyphen, so language "en" and
                // region "US" give "en-US".
                string countryCode  = _sysUtils.SystemInfo.GetCurrentRegion();
                string languageCode = _sysUtils.SystemInfo.GetCurrentLanguage();

                var response = await _mosaicSwaggerClient.ServiceFeaturesAsync(ServiceName.SmartTasks, languageCode + "-" + countryCode, CommonConventionsPerServer.Singleton.MOSAIC_CLIENT_ID);

                // Returns a new collection only for HTTP 200 with a non-null body; any other
                // status falls through to the null return at the end.
                if(response.StatusCode == (int)HttpStatusCode.OK && response.Result != null)
                {                
                    _logger.LogExit("Exit GetServiceFeaturesFromMosaicService with success");
                    return new ObservableCollection<ServiceFeature>(response.Result);
                }
            }
            catch (IXVEVO.MosaicService.ApiException ex)
            {
                _logger.LogException("Swagger exception while getting service features from Mosaic", ex);
                throw;
            }
            catch (TaskCanceledException)
            {
                _logger.LogError("Task canceled error while getting service features from Mosaic");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogException("Exception while getting service features from Mosaic", ex);
                throw;
            }
            _logger.LogExit("Exit GetServiceFeaturesFromMosaicService");
            // A null result means the call succeeded at the transport level but returned no usable
            // features, which callers must tell apart from an exception.
            return null;
        }

        /// <summary>
        /// Sets the printer features
        /// </summary>
        /// <param name="currentDevice">Instance of DeviceDataContract</param>
        /// <returns>Task for the set printer features process</returns>
        public async Task SetPrinterFeaturesFromMosaicService(DeviceDataContract currentDevice)
        {
            _logger?.LogEnter("Enter SetPrinterFeaturesFromMosaicService");

            // A missing device is logged and the method returns without contacting Mosaic and
            // without throwing.
            if(currentDevice == null)
            {
                _logger?.LogError("SetPrinterFeaturesFromMosaicService: Need to select a device for this operation");
                return;
            }

            try
            {
                string countryCode  = _sysUtils.SystemInfo.GetCurrentRegion();
                string languageCode = _sysUtils.SystemInfo.GetCurrentLanguage();
                List<string> modelList = new List<string>();
                modelList.Add(currentDevice.ModelName);

                // This request joins language and region with an underscore, giving "en_US" for
                // the same inputs that produce "en-US" in GetServiceFeaturesFromMosaicService.
                var response = await _mosaicSwaggerClient.PrinterFeaturesAsync(modelList, languageCode + "_" + countryCode, CommonConventionsPerServer.Singleton.MOSAIC_CLIENT_ID);

                if(response.StatusCode == (int)HttpStatusCode.OK && response.Result != null)
                {
                    // ToList copies each sequence before it is walked, so the loops read a
                    // snapshot of the response lists.
                    foreach(var printerFeature in response.Result.ToList())
                    {
                        foreach(var feature in printerFeature.Features.ToList())
                        {
                            // The feature is matched by comparing its name string with the enum
                            // member name of Ocr, not by comparing enum values.
                            if(feature.FeatureName.ToString().Equals(Enum.GetName(typeof(PrinterFeatureItemFeatureName), PrinterFeatureItemFeatureName.Ocr)))
                            {
                                // This only ever sets true. A device already marked as OCR-capable
                                // stays marked when the response contains no OCR feature, and a
                                // matched feature is not checked further once found.
                                currentDevice.IsOcrSupported    = true;
                            }
                        }
                    }
                }
            }
            catch (IXVEVO.MosaicService.ApiException ex)
            {
                _logger.LogException("Swagger exception while setting printer features from mosaic", ex);
                throw;
            }
            catch (TaskCanceledException)
            {
                _logger.LogError("Task canceled while setting printer features from mosaic");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogException("Exception while setting printer features from mosaic", ex);
                throw;
            }

            _logger.LogExit("Exit SetPrinterFeaturesFromMosaicService");
        }

        /// <summary>
        /// Gets and saves the byte array
        /// </summary>
        /// <param name="resourceUri">File object uri</param>
        /// <param name="stgFolder">IHPFolder folder path where file needs to save</param>
        /// <param name="filename">filename to save with</param>
        /// <returns>Returns the new file uri after write is done</returns>
        public async Task<Uri> GetSaveByteArray(Uri resourceUri, IHPFolder stgFolder, string filename)
        {
            _logger?.LogEnter("GetSaveByteArray");

            // Without a Mosaic HTTP provider nothing is downloaded and the method goes straight to
            // the null return.
            if (_mosaicHttpProvider != null)
            {
                try
                {
                    // ConfigureAwait(false) lets the rest of the method resume off the caller's
                    // context. The using block disposes the response even when the method returns
                    // early from inside it.
                    using (IHttpResponseMessage resp = await _mosaicHttpProvider.GetAsync(resourceUri, CancellationToken.None).ConfigureAwait(false))
                    {
                        _logger?.LogInfo(" GetSaveByteArray before EnsureSuccessStatusCode");
                        // A non-success status throws here. The catch below turns that exception
                        // into a null return rather than passing it to the caller.
                        resp.EnsureSuccessStatusCode();
                        if (resp.Content != null)
                        {
                            byte[] byteArrayResponse = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            // An empty body writes no file and gives null, the same result as a
                            // missing body or a failed request.
                            if (byteArrayResponse.Length > 0)
                            {
                                // ReplaceExisting overwrites a file of the same name in the folder
                                // instead of failing or picking a new name.
                                var file = await stgFolder.CreateFileAsync(filename, JStorageCreationCollisionOption.ReplaceExisting).ConfigureAwait(false);
                                if (file != null)
                                {
                                    _logger?.LogInfo(() => " GetSaveByteArray file created " + filename);
                                }

                                // The stream is disposed before CloseAsync runs, so the bytes have
                                // been written before the file is closed and its path is returned.
                                using (Stream fs = await file.OpenAsync(JStorageFileAccess.Write).ConfigureAwait(false))
                                {
                                    if (fs != null)
                                    {
                                        await fs.WriteAsync(byteArrayResponse, 0, byteArrayResponse.Length).ConfigureAwait(false);
                                    }
                                }
                                await file.CloseAsync();
                                _logger?.LogExit(() => " GetSaveByteArray returns " + file.Path);
                                // The returned Uri is built from the file's path in storage, not
                                // from the download address.
                                return new Uri(file.Path);
                            }
                            else
                                _logger?.LogInfo(" GetSaveByteArray response.Length is <= 0");
                        }
                        else
                            _logger?.LogInfo(" GetSaveByteArray resp.Content is null");
                    }
                }
                catch (Exception ex)
                {
                    // Every failure inside the try, including network errors, bad status codes and
                    // storage errors, is logged and swallowed, so callers only ever see null.
                    _logger?.LogException("baseCommunication GetSaveByteArray threw exception (check proxy settings) ", ex);
                }
            }

            _logger?.LogExit(" GetSaveByteArray returns null");
            return null;
        }
    }
}
