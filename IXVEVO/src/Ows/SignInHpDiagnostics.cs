using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVEVO.Ows
{
    /// <summary>
    /// What the client tells the onboarding service about a sign-in: how the sign-in service's
    /// end points were found, the token request's status and the browser callback's parameters.
    /// </summary>
    public class SignInHpDiagnostics
    {
        /// <summary>
        /// Each member set to NullValueHandling.Ignore is left out of the written JSON while null,
        /// not written as null.
        /// </summary>
        [JsonProperty("underlying_error", NullValueHandling = NullValueHandling.Ignore)]
        public Underlying_error Underlying_error { get; set; }

        [JsonProperty("authz_endpoints_initialized")]
        public bool Authz_endpoints_initialized { get; set; }

        [JsonProperty("using_cached_authz_endpoints")]
        public bool Using_cached_authz_endpoints { get; set; }

        /// <summary>
        /// An int, so it is always written, as 0 when no status was set.
        /// </summary>
        [JsonProperty("token_operation_statuscode")]
        public int Token_operation_statuscode { get; set; }

        [JsonProperty("metadata_query_timings", NullValueHandling = NullValueHandling.Ignore)]
        public string Metadata_query_timings { get; set; }

        [JsonProperty("authorization_callback_parameters", NullValueHandling = NullValueHandling.Ignore)]
        public Authorization_callback_parameters Authorization_callback_parameters { get; set; }

        /// <summary>
        /// JSON members with no property here are kept in this dictionary and written back out, so
        /// reading and rewriting an object loses none of them.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public class Underlying_error
    {
        [JsonProperty("domain", NullValueHandling = NullValueHandling.Ignore)]
        public string Domain { get; set; }
    }

    public class Authorization_callback_parameters
    {
        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public string State { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore)]
        public string Error_description { get; set; }
    }
}
