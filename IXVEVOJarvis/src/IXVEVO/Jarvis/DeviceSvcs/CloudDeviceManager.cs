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
    /// The user's Smart Tasks setting as the security manager keeps it.
    /// </summary>
    public enum SmartTasksApiStatus
    {
        Unknown,
        SettingNotExist,
        SettingEnabled,
        SettingDisabled
    }

    /// <summary>
    /// The security manager's answer about the Smart Tasks setting (Unknown when it gave none).
    /// </summary>
    public class SmartTasksStatusResponse
    {
        public SmartTasksApiStatus Result { get; set; }

        public int StatusCode { get; set; }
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

        /// <summary>
        /// Reads the signed-in user's Smart Tasks setting from the security manager.
        /// </summary>
        Task<SmartTasksStatusResponse> GetSmartTasksStatus();

        /// <summary>
        /// Writes the signed-in user's Smart Tasks setting (enabled or disabled).
        /// </summary>
        Task<SmartTasksStatusResponse> UpdateSmartTasksStatus(SmartTasksApiStatus status);
    }

    public class CloudDeviceManager<T> : ICloudDeviceManager where T : DeviceDataContract, new()
    {
        public const string BizModelPath = "/v1/bizmodel";
        public const string SmartTasksSettingPath = "/v1/settings/smarttasks";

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
            var body = new JObject { ["postcard"] = postcard };
            if (!string.IsNullOrEmpty(productNumber))
            {
                body["productNumber"] = productNumber;
            }
            var result = await Send("POST", DeviceApiBaseUrl.TrimEnd('/') + BizModelPath, body).ConfigureAwait(false);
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

        /// <summary>
        /// 404 means the user has no such setting yet; otherwise the answer's status is
        /// "enabled" or "disabled".
        /// </summary>
        public async Task<SmartTasksStatusResponse> GetSmartTasksStatus()
        {
            if (string.IsNullOrWhiteSpace(SecurityMgrApiBaseUrl))
            {
                return new SmartTasksStatusResponse();
            }
            var result = await Send("GET", SecurityMgrApiBaseUrl.TrimEnd('/') + SmartTasksSettingPath, null).ConfigureAwait(false);
            return SmartTasksStatusOf(result);
        }

        public async Task<SmartTasksStatusResponse> UpdateSmartTasksStatus(SmartTasksApiStatus status)
        {
            if (string.IsNullOrWhiteSpace(SecurityMgrApiBaseUrl) || (status != SmartTasksApiStatus.SettingEnabled && status != SmartTasksApiStatus.SettingDisabled))
            {
                return new SmartTasksStatusResponse();
            }
            var body = new JObject { ["status"] = status == SmartTasksApiStatus.SettingEnabled ? "enabled" : "disabled" };
            var result = await Send("PUT", SecurityMgrApiBaseUrl.TrimEnd('/') + SmartTasksSettingPath, body).ConfigureAwait(false);
            return SmartTasksStatusOf(result);
        }

        private SmartTasksStatusResponse SmartTasksStatusOf(StringResponseResult result)
        {
            var response = new SmartTasksStatusResponse { StatusCode = result.StatusCode };
            if (result.StatusCode == 404)
            {
                response.Result = SmartTasksApiStatus.SettingNotExist;
            }
            else if (result.IsSuccess)
            {
                try
                {
                    string status = (string)JObject.Parse(result.Content ?? string.Empty)["status"];
                    response.Result = string.Equals(status, "enabled", StringComparison.OrdinalIgnoreCase) ? SmartTasksApiStatus.SettingEnabled
                        : string.Equals(status, "disabled", StringComparison.OrdinalIgnoreCase) ? SmartTasksApiStatus.SettingDisabled
                        : SmartTasksApiStatus.Unknown;
                }
                catch (JsonException ex)
                {
                    _logger?.LogException("SmartTasks setting", ex);
                }
            }
            return response;
        }

        /// <summary>
        /// One call to a cloud service, as the signed-in user when there is one.
        /// </summary>
        private async Task<StringResponseResult> Send(string method, string url, JObject body)
        {
            var result = new StringResponseResult { Request = method + " " + url };
            IHttpProvider http = _createHttpProvider();
            IHttpContent content = null;
            try
            {
                var authorization = LogonServiceActive.Instance?.GetCurrentAuthorization() ?? default;
                if (!string.IsNullOrEmpty(authorization.Value))
                {
                    http.AuthorizationHeader = authorization;
                }
                if (body != null)
                {
                    content = http.CreateContent(body.ToString(Formatting.None));
                    content.ContentTypeHeader = "application/json";
                }
                using (var response = await (method == "GET" ? http.GetAsync(url) : method == "PUT" ? http.PutAsync(url, content) : http.PostAsync(url, content)).ConfigureAwait(false))
                {
                    result.StatusCode = response.StatusCode;
                    foreach (var header in response.Headers)
                    {
                        result.Headers[header.Key] = header.Value;
                    }
                    result.Content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is InvalidOperationException)
            {
                result.Error = ex.Message;
                result.LastError = ex;
            }
            finally
            {
                content?.Dispose();
            }
            _logger?.LogInfo(LogLevel.Debug, $"{result.Request} -> {result.StatusCode}");
            return result;
        }
    }
}
