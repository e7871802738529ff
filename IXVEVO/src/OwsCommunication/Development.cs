namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// Development-only flags sent with the session. Each defaults to false when left unset.
    /// </summary>
    public class Development
    {
        //Whether to let onboarding clear user/device history, whether to retrieve information from SetupHost 
        public bool forgetDeviceHistory { get; set; }

        //Whether to override upgrade and return FreshInstall when OnboardingService checks whether device is onboarded
        public bool force_fresh_install { get; set; }

        //Whether to return stubbed UCDE
        public bool stub_ucde { get; set; }

        //Whether to pass the service FIPS flag
        public bool fipsflag { get; set; }

    }
}
