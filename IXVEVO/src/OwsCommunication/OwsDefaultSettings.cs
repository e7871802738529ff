using System.Collections.Generic;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// Each defaultSettings object represents the API version and timeouts
    /// shared between the Onboarding Service and the IXVEVO Smart Client.
    /// </summary>
    public class OwsDefaultSettings
    {
        /// <summary>
        /// Every version and timeout field is kept as a string as received. Anyone needing numbers
        /// must parse them and handle values that are missing or not numeric.
        /// </summary>
        public string apiVersion { get; set; }
        public string apiMajorVersionNum { get; set; }
        public string apiMinorVersionNum { get; set; }
        public string codeVersion { get; set; }
        /// <summary>
        /// Min, max and default timeout bounds for actions get, carried unvalidated. Nothing here
        /// checks that min &lt;= default &lt;= max.
        /// </summary>
        public string actionsGetTimeoutMin { get; set; }
        public string actionsGetTimeoutMax { get; set; }
        public string actionsGetTimeoutDefault { get; set; }
        public List<string> hpConnectedCountries { get; set; }
        public List<string> inkSubscriptionCountries { get; set; }
        public string accountService { get; set; }
    }
}
