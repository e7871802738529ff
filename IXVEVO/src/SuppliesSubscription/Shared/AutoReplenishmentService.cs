/*
 * Client for the auto-replenishment service that asks its service-management endpoint about one
 * printer and derives enrollment from the reply. IsDeviceEnrolled calls GetServiceManagementInfo.
 * That method builds a JSON body from the device details plus the OS region and app language,
 * which InitializeCommonRequestData gathers once. It then configures the shared IHttpProvider
 * through InitializeProvider, posts, and deserializes the reply into ServiceManagementInfo.
 * Missing input, an HTTP error status or any exception all yield null instead of an exception, and
 * IsDeviceEnrolled turns null into false.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SuppliesSubscription.Abstractions;
using IXVEVO.SuppliesSubscription.Shared;


namespace IXVEVO.SuppliesSubscription.Shared
{
#region "SSMClass"
    public class AutoReplenishmentService : IAutoReplenishmentService
    {
        public AutoReplenishmentService(string arsApiKey,
                                        string arsUrl,
                                        IHttpProvider httpProvider,
                                        bool isTestMode,
                                        Jarvis.Logger.ILogHelper logHelper)
        {

            // The API key, URL and provider are required and throw ArgumentNullException.
            // logHelper may be null because every use goes through the null-conditional operator.
            if (arsApiKey == null)
            {
                throw new ArgumentNullException(nameof(arsApiKey));
            }

            if (arsUrl == null)
            {
                throw new ArgumentNullException(nameof(arsUrl));
            }

            if (httpProvider == null)
            {
                throw new ArgumentNullException(nameof(httpProvider));
            }

            _arsApiKey = arsApiKey;
            _httpProvider = httpProvider;
            _logHelper = logHelper;

            // Test mode is helpful for integration testing to point service calls 
            // to a different server.
            if (isTestMode)
            {
                // In test mode a fixed test base URL replaces arsUrl, although arsUrl must still
                // be non-null to pass the check above.
                _arsBaseUrl = "https://ars-test.example/autoreplenishment";
            }
            else
            {
                _arsBaseUrl = arsUrl;
            }
        }

        public Jarvis.Logger.ILogHelper LogHelper { get => _logHelper; 
            set => _logHelper = value; }
        public async Task<bool> IsDeviceEnrolled(string deviceMakeAndModel, string deviceSerialNumber, string deviceProductNumber, string deviceRegion)
        {
            _logHelper?.LogEnter($"AutoReplenishmentService::{nameof(IsDeviceEnrolled)}");
            bool isEnrolled = false;
            var serviceMgmtInfo = await GetServiceManagementInfo(deviceMakeAndModel, deviceSerialNumber, deviceProductNumber, deviceRegion);
            // Enrollment is inferred only from a non-empty serviceSettings.url in the reply; a
            // null reply, missing serviceSettings or an empty url all give false.
            if ((serviceMgmtInfo != null) && (serviceMgmtInfo.serviceSettings != null) && (!String.IsNullOrEmpty(serviceMgmtInfo.serviceSettings.url)))
            {
                isEnrolled = true;
                _logHelper?.LogInfo(LogLevel.Info, $"AutoReplenishmentService::{nameof(IsDeviceEnrolled)} - Device is enrolled in ARS");
            }

            _logHelper?.LogExit($"AutoReplenishmentService::{nameof(IsDeviceEnrolled)}");
            return isEnrolled;
        }

        public async Task<ServiceManagementInfo> GetServiceManagementInfo(string deviceMakeAndModel,
                                                                        string deviceSerialNumber,
                                                                        string deviceProductNumber,
                                                                        string deviceRegion)
        {
            _logHelper?.LogEnter($"AutoReplenishmentService::{nameof(GetServiceManagementInfo)}");
            ServiceManagementInfo serviceMgmtInfo = null;
            // Serial number, make-and-model and product number must be non-empty. deviceRegion is
            // not checked, and interpolating a null region produces an empty country value.
            if (!string.IsNullOrEmpty(deviceSerialNumber) && !string.IsNullOrEmpty(deviceMakeAndModel) && !string.IsNullOrEmpty(deviceProductNumber))
            {
                var requestUri = new Uri(_arsBaseUrl + "/api/v1/servicemanagement");
                
                // This must run before the body is built, because the body interpolates _osCountry
                // and _appLang, which stay null until this method has run once.
                InitializeCommonRequestData();
                // Values are placed straight into the JSON text; for example, serial ABC123 gives
                // "printerSerialNumber":"ABC123". The printer block carries the device country and
                // the user block carries the OS region and app language.
                string bodyJson = $@"{{
  ""printer"":
  {{
    ""printerSerialNumber"":""{deviceSerialNumber}"",
    ""printerMakeAndModel"":""{deviceMakeAndModel}"",
    ""printerProductNumber"":""{deviceProductNumber}"",
    ""country"":""{deviceRegion}""
  }},
  ""user"":
  {{
    ""country"":""{_osCountry}"",
    ""language"":""{_appLang}""
  }}
}}";



                try
                {
                    InitializeProvider(requestUri);
                    var content = _httpProvider.CreateContent(bodyJson);
                    content.ContentTypeHeader = "application/json";
                    // No cancellation token is passed, so the request relies on the provider's own
                    // Timeout set in InitializeProvider.
                    using (var responseMessage = await _httpProvider.PostAsync(requestUri, content, CancellationToken.None,
                        default(TimeSpan)))
                    {
                        if (responseMessage != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Info, () =>
                                $"AutoReplenishmentService::{nameof(GetServiceManagementInfo)} response status = {responseMessage.StatusCode.ToString()}");
                            // A non-success status throws HttpRequestException, which is caught
                            // below, so an error body is never deserialized and the method returns
                            // null.
                            responseMessage.EnsureSuccessStatusCode();

                            // Json.NET returns null for an empty body, which callers handle the
                            // same way as a failure.
                            serviceMgmtInfo =
                                JsonConvert.DeserializeObject<ServiceManagementInfo>(await responseMessage.Content
                                    .ReadAsStringAsync());
                        }
                    }
                }
                catch (HttpRequestException hre)
                {
                    _logHelper?.LogException($"AutoReplenishmentService::{nameof(GetServiceManagementInfo)} http exception occurred", hre);
                }
                catch (Exception e)
                {
                    _logHelper?.LogException($"AutoReplenishmentService::{nameof(GetServiceManagementInfo)} exception occurred", e);
                }
            }
            else
            {
                _logHelper?.LogError($"AutoReplenishmentService::{nameof(GetServiceManagementInfo)} - Device MakeAndModel or serial number is empty.");
            }
            _logHelper?.LogExit($"AutoReplenishmentService::{nameof(GetServiceManagementInfo)}");
            return serviceMgmtInfo;
        }

        private void InitializeCommonRequestData()
        {
            _logHelper?.LogEnter(nameof(InitializeCommonRequestData));
            // Region and language are read once per instance; later calls reuse the cached values.
            if (_commonRequestDataInitialized == false)
            {
                var sysUtils = new HPSystemUtilities();
                _osCountry = sysUtils.SystemInfo.GetCurrentRegion();
                _appLang = SuppliesSubsciptionUtils.GetAppLanguage();

                // The first segment is kept only when the code has two or three hyphen-separated
                // parts; for example, en-US becomes en. A single-part code such as en, or one with
                // four or more parts, is left unchanged.
                String[] parts = _appLang.Split('-');
                if (parts.Length == 2)
                {
                    _appLang = parts[0];
                }
                else if (parts.Length == 3)
                {
                    _appLang = parts[0];
                }
                _commonRequestDataInitialized = true;
            }
            _logHelper?.LogExit(nameof(InitializeCommonRequestData));
        }

        private void InitializeProvider(Uri requestUri)
        {
            _logHelper?.LogEnter(() => $"InitializeProvider requestUri:{requestUri.AbsolutePath}");
            // This runs before every post and reapplies the port, a 30 second timeout, a disabled
            // Expect: 100-continue and the x-api-key default header on the shared provider.
            _httpProvider.InitializeProtocolCapability(requestUri, true);
            _httpProvider.Port = 80;
            _httpProvider.Timeout = new TimeSpan(0, 0, 30);
            _httpProvider.ExpectContinueHeader = false;
            _httpProvider.AddDefaultRequestHeader("x-api-key", _arsApiKey);
            _logHelper?.LogExit(nameof(InitializeProvider));
        }



        /// <summary>
        /// _arsApiKey and _arsBaseUrl are fixed by the constructor. Country and language are filled
        /// in lazily by InitializeCommonRequestData, and the log helper can be replaced through
        /// LogHelper.
        /// </summary>
        private readonly string _arsApiKey;

        private readonly string _arsBaseUrl;
        private Jarvis.Logger.ILogHelper _logHelper;
        private bool _commonRequestDataInitialized = false;
        private string _osCountry;
        private string _appLang;
        private IHttpProvider _httpProvider;
    }
#endregion
}
