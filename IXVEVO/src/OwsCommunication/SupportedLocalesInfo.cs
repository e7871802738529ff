using System.Collections.Generic;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// SupportedLocalesInfo
    /// The onboarding service uses it to determine if it can do account account creation in the 
    /// given country and what language to display for account creation
    /// </summary>
    public class SupportedLocalesInfo
    {
        /// <summary>
        /// Both lists may be null when unset, so readers must check before use.
        /// </summary>
        public List<string> supportedCountries { get; set; }
        public List<string> supportedLanguages { get; set; }
    }
}
