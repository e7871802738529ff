namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    public enum IOTPortalOnboardingStateEnum
    {
        Unknown,
        Unsupported,
        OffNotSetup,
        RegState_Provisioned,
        RegState_Complete,
    }

    /// <summary>
    /// The printer's set-up state (LEDM OOBE Status).
    /// </summary>
    public class OobeConfigContainer
    {
        public bool IsOobeConfigSupported { get; set; }
        public IOTPortalOnboardingStateEnum iOTPortalOnboardingState { get; set; }
        public bool IsOwsSetupComplete { get; set; }
        public bool IsDeviceSetupStatusSupported { get; set; }
        public bool IsSwSetupComplete { get; set; }
        public bool IsIotActivationSupported { get; set; }
        public bool IotActivated { get; set; }

        public override string ToString()
        {
            return $"OobeConfig:{IsOobeConfigSupported} IoT:{iOTPortalOnboardingState} Ows:{IsOwsSetupComplete} Sw:{IsSwSetupComplete} Activated:{IotActivated}";
        }
    }

    /// <summary>
    /// The set-up stage the printer shows on its panel.
    /// </summary>
    public enum OobeNameEnum
    {
        None,
        InsertInk,
        LoadMainTray,
    }

    /// <summary>
    /// Who leads the set-up now (CDM setup status clientCoordination).
    /// </summary>
    public enum ClientCoordination
    {
        ClientNone,
        ControlPanelWaiting,
        CdmLedmWaiting,
        ClientSoftwareActive,
        Cancel,
    }

    public enum CloudPairingAction
    {
        RequestPairing,
        RequestCancellation,
    }

    public enum CloudPairingState
    {
        NotPaired,
        Pairing,
        WaitingForAuthorization,
        FrontChannelPaired,
        Paired,
        RegisteredIoT,
        Complete,
    }

    public enum CloudPairingLastResult
    {
        None,
        Success,
        Failed,
    }

    public enum CloudPairingFailureReason
    {
        None,
        PairingCodeExpired,
        PairingCodeInvalid,
        ProviderUserNotPaired,
    }

    public enum CloudPairingCodeAvailability
    {
        None,
        Printed,
        DirectConnect,
    }

    /// <summary>
    /// The printer's pairing with the cloud (CDM cloudServices iotPairing).
    /// </summary>
    public class CloudPairingResult
    {
        public CloudPairingState State { get; set; }
        public CloudPairingLastResult LastResult { get; set; }
        public CloudPairingFailureReason FailureReason { get; set; }
        public CloudPairingCodeAvailability PairingCodeAvailability { get; set; }
    }

    /// <summary>
    /// A time after which the printer turns itself off, as the printer names it.
    /// </summary>
    public class AutoOffInterval
    {
        public string Interval { get; set; }

        public override string ToString()
        {
            return Interval;
        }
    }

    public enum UserConsentEnum
    {
        Unknown,
        OptedIn,
        OptedOut,
    }

    public enum DevicePurposeEnum
    {
        UNDEFINED,
        HOME,
        HOME_OFFICE,
        SOHO,
        SHOMEO,
        REMOTEWORKER,
        Business,
    }

    /// <summary>
    /// What the user agreed to share about the printer's use.
    /// </summary>
    public class UsageDataCollectionSettingsContainer
    {
        public UserConsentEnum UserConsent { get; set; }
        public DevicePurposeEnum DevicePurpose { get; set; }
        public string NumberOfEmployeesMin { get; set; }
        public string NumberOfEmployeesMax { get; set; }
    }

    /// <summary>
    /// A cartridge as set-up reports it (LEDM ConsumableConfigDyn ConsumableInfo).
    /// </summary>
    public class ConsumerConfigOobeInfoContainer
    {
        public bool IsSetup { get; set; }
        public bool IsTrial { get; set; }
        public double PercentageLevelRemaining { get; set; }
        public string ConsumableStateAsString { get; set; }
    }

    public enum ConsumableSubscriptionStatusEnum
    {
        Unknown,
        NotSubscribed,
        Subscribed,
        Suspended,
    }

    public enum ConsumableStateActionEnum
    {
        None,
        PageSupplyPrintContinue,
        PageSupplyPrintStop,
        Ok,
    }

    /// <summary>
    /// A supply state that waits for the user (LEDM ConsumableInfo ConsumableStateAction), and the
    /// answer chosen for it.
    /// </summary>
    public class PendingConsumableActionData
    {
        public string AcknowledgementType { get; set; }
        /// <summary>
        /// The label code of the supply the action is for; null when the printer names a code the
        /// program does not know.
        /// </summary>
        public ConsumableLableCodesEnum? SupplyColor { get; set; }
        public string SupplyState { get; set; }
        public string SupportMsg { get; set; }
        public ConsumableStateActionEnum DefaultAction { get; set; }
        public ConsumableStateActionEnum SelectedAction { get; set; }
    }
}
