namespace IXVEVO.DataCollection
{
    /// <summary>
    /// The screen modes under which the start of each set-up flow is recorded; callers take their
    /// names (nameof) as the mode of the ScreenDisplayed event.
    /// </summary>
    public partial class DataCollection
    {
        public string StartOobeFlow => nameof(StartOobeFlow);

        public string StartUserOnboardingFlow => nameof(StartUserOnboardingFlow);

        public string StartDeeplinkSignInFlow => nameof(StartDeeplinkSignInFlow);

        public string StartDeeplinkSignUpFlow => nameof(StartDeeplinkSignUpFlow);

        public string StartDeeplinkAddPrinterFlow => nameof(StartDeeplinkAddPrinterFlow);

        public string StartDeeplinkFinishSetupFlow => nameof(StartDeeplinkFinishSetupFlow);
    }
}
