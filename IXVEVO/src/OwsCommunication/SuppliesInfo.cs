using System.Collections.Generic;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// An object to store the relevant supplies information. 
    /// </summary>
    public class SuppliesInfo
    {
        //needed for OnboardingType.Ink. One of "pending", "active", "blocked".
        //IXVEVO Smart client needs to use this if they wish to retain their behavior of being able to 
        //handle new +1 declarations that occur during the onboarding flow.
        public string initialInkSubscriptionDeclaration { get; set; }
        /// <summary>
        /// The four supply lists appear to be parallel, one entry per supply at the same index.
        /// Nothing here enforces equal lengths.
        /// </summary>
        public List<bool> isTrial { get; set; }
        public List<bool> isSETUP { get; set; }
        public List<int> supplyLevels { get; set; }
        public List<string> supplyStates { get; set; }
        //needed for OnboardingType.Ink to determine if +1 offer is needed
        public int unenrolledPages { get; set; }
    }
}
