using System;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// How the printer is sold: E2E (with its supplies service), Flex (the user chooses).
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BizModelType
    {
        Unknown,
        E2E,
        Flex
    }

    /// <summary>
    /// The cloud's answer for a printer's business model, and the offer that goes with it.
    /// </summary>
    public class BizModel
    {
        [JsonProperty("bizModel")]
        public BizModelType Model { get; set; }

        [JsonProperty("offer")]
        public int Offer { get; set; }
    }

    /// <summary>
    /// The printers that the user's cloud account holds; the program sets the service addresses at
    /// its start.
    /// </summary>
    public interface ICloudDeviceManager
    {
        string DeviceApiBaseUrl { get; set; }

        string SecurityMgrApiBaseUrl { get; set; }

        string HpsmartApiBaseUrl { get; set; }

        /// <summary>
        /// Asks the device service for the business model of the printer that the identification
        /// postcard (base64) names; null when it gives none. setResponse gets the service's answer.
        /// </summary>
        Task<BizModel> GetBizModel(string postcard, string productNumber, Action<StringResponseResult> setResponse);
    }

    public class CloudDeviceManager<T> : ICloudDeviceManager where T : DeviceDataContract, new()
    {
        public const string BizModelPath = "/v1/bizmodel";

        private readonly Func<IHttpProvider> _createHttpProvider;
        private readonly ILogHelper _logger;

        public CloudDeviceManager(Func<IHttpProvider> createHttpProvider, ILogHelper logger)
        {
            _createHttpProvider = createHttpProvider;
            _logger = logger;
        }

        public string DeviceApiBaseUrl { get; set; }

        public string SecurityMgrApiBaseUrl { get; set; }

        public string HpsmartApiBaseUrl { get; set; }

        public async Task<BizModel> GetBizModel(string postcard, string productNumber, Action<StringResponseResult> setResponse)
        {
            if (string.IsNullOrWhiteSpace(postcard) || string.IsNullOrWhiteSpace(DeviceApiBaseUrl))
            {
                return null;
            }
            string url = DeviceApiBaseUrl.TrimEnd('/') + BizModelPath;
            var body = new JObject { ["postcard"] = postcard };
            if (!string.IsNullOrEmpty(productNumber))
            {
                body["productNumber"] = productNumber;
            }
            var result = new StringResponseResult { Request = "POST " + url };
            IHttpProvider http = _createHttpProvider();
            try
            {
                var authorization = LogonServiceActive.Instance?.GetCurrentAuthorization() ?? default;
                if (!string.IsNullOrEmpty(authorization.Value))
                {
                    http.AuthorizationHeader = authorization;
                }
                using (var content = http.CreateContent(body.ToString(Formatting.None)))
                {
                    content.ContentTypeHeader = "application/json";
                    using (var response = await http.PostAsync(url, content).ConfigureAwait(false))
                    {
                        result.StatusCode = response.StatusCode;
                        foreach (var header in response.Headers)
                        {
                            result.Headers[header.Key] = header.Value;
                        }
                        result.Content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is InvalidOperationException)
            {
                result.Error = ex.Message;
                result.LastError = ex;
            }
            setResponse?.Invoke(result);
            BizModel model = null;
            if (result.IsSuccess && !string.IsNullOrWhiteSpace(result.Content))
            {
                try
                {
                    model = JsonConvert.DeserializeObject<BizModel>(result.Content);
                }
                catch (JsonException ex)
                {
                    _logger?.LogException("GetBizModel", ex);
                }
            }
            _logger?.LogInfo(LogLevel.Debug, $"GetBizModel {result.StatusCode}: {model?.Model} {model?.Offer}");
            return model;
        }
    }
}
