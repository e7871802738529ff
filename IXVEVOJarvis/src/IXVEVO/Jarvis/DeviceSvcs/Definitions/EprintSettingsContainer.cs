namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// The printer's web services (LEDM ePrintConfigDyn): whether it is registered with the cloud,
    /// why not, and the id the cloud knows it by.
    /// </summary>
    public class EprintSettingsContainer
    {
        public EPrintRegistrationState RegistrationState { get; set; }

        public RegistrationStateReasonEnum StateReason { get; set; }

        public PlatformIdentifierEnum PlatformId { get; set; }

        public string CloudId { get; set; }

        public StringResponseResult LastError { get; set; }
    }
}
