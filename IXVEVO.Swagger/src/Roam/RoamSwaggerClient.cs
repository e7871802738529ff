namespace IXVEVO.Roam
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.Http;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Client of the print service: the signed-in user, the user's print jobs and the account's
    /// settings.
    /// </summary>
    public class RoamSwaggerClient : SwaggerClientBase
    {
        public RoamSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// GET users/self
        /// </summary>
        public Task<SwaggerResponse<User>> GetUserSelfAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<User>("GET", "users/self", cancellationToken: cancellationToken);
        }

        /// <summary>
        /// GET users/{userId}/jobs: one page of the user's jobs in the given status, for a printer
        /// when one is named.
        /// </summary>
        public Task<SwaggerResponse<JobCollection>> GetJobCollectionAsync(string userId, string status, int? size, int? page, string sort,
            string printerId, string authorization, string xCorrelationId, string xRequestId, string platform, string platformVersion,
            string apiVersion, string appName, string appVersion, CancellationToken cancellationToken = default)
        {
            return SendAsync<JobCollection>("GET", $"users/{System.Uri.EscapeDataString(userId ?? string.Empty)}/jobs",
                new Dictionary<string, object>
                {
                    ["status"] = status,
                    ["size"] = size,
                    ["page"] = page,
                    ["sort"] = sort,
                    ["printerId"] = string.IsNullOrEmpty(printerId) ? null : printerId
                },
                null,
                Headers(authorization, new Dictionary<string, string>
                {
                    ["X-Correlation-ID"] = NullIfEmpty(xCorrelationId),
                    ["X-Request-ID"] = NullIfEmpty(xRequestId),
                    ["X-Platform"] = NullIfEmpty(platform),
                    ["X-Platform-Version"] = NullIfEmpty(platformVersion),
                    ["X-Api-Version"] = NullIfEmpty(apiVersion),
                    ["X-App-Name"] = NullIfEmpty(appName),
                    ["X-App-Version"] = NullIfEmpty(appVersion)
                }),
                cancellationToken);
        }

        /// <summary>
        /// GET accounts/{accountId}
        /// </summary>
        public Task<SwaggerResponse<AccountDetail>> GetAccountAsync(string authorization, string accountId, CancellationToken cancellationToken = default)
        {
            return SendAsync<AccountDetail>("GET", $"accounts/{System.Uri.EscapeDataString(accountId ?? string.Empty)}", null, null,
                Headers(authorization, new Dictionary<string, string>()), cancellationToken);
        }

        /// <summary>
        /// PATCH accounts/{accountId} with the settings to change.
        /// </summary>
        public Task<SwaggerResponse<AccountDetail>> PatchAccountAsync(AccountDetail body, string authorization, string accountId, CancellationToken cancellationToken = default)
        {
            return SendAsync<AccountDetail>("PATCH", $"accounts/{System.Uri.EscapeDataString(accountId ?? string.Empty)}", null, body,
                Headers(authorization, new Dictionary<string, string>()), cancellationToken);
        }

        /// <summary>
        /// The token given to a call goes as its bearer authorization.
        /// </summary>
        static Dictionary<string, string> Headers(string authorization, Dictionary<string, string> headers)
        {
            if (!string.IsNullOrEmpty(authorization))
            {
                headers["Authorization"] = authorization.StartsWith("Bearer ") ? authorization : "Bearer " + authorization;
            }
            return headers;
        }

        static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class JobCollection
    {
        [JsonProperty("content")]
        public ICollection<JObject> Content { get; set; }

        [JsonProperty("page")]
        public PageInfo Page { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PageInfo
    {
        [JsonProperty("totalElements")]
        public int? TotalElements { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class AccountDetail
    {
        [JsonProperty("allowPersistentConnectionProfile", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AllowPersistentConnectionProfile { get; set; }

        [JsonProperty("lastUpdatedTime", NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? LastUpdatedTime { get; set; }
    }
}
