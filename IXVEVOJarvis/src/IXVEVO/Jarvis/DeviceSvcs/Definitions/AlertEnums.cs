namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// The alert ids (LEDM ProductStatusAlertID) that the program tells apart; an id read from the
    /// printer matches its value case and underscores aside, and any other id is NoID.
    /// </summary>
    public enum ProductStatusAlertIDEnum
    {
        NoID,
        CheckDoorCover,
        CheckJam1,
        CheckManualFeedSection,
        CheckMediaCount,
        CheckMisfeed,
        CheckMotor,
        CheckRegSection,
        CheckReversalSection,
        CheckWrappingJam,
        CheckingEngine,
        CleaningKit,
        ClearingJam,
        ConsumableMissing,
        DeviceInError,
        DeviceOffline,
        DoorCoverOpen,
        INK_PENS_ARE_OUT_OF_ALIGNMENT,
        IntPageCountErr,
        InterlockOpen,
        LatchOpen,
        LowBattery,
        MediaRemovalFailure,
        NoPaper,
        NonHpOther,
        NonHpToner,
        NotReady,
        OutputBinFull,
        PaperTray1Empty,
        PaperTray2Empty,
        PaperTray3Empty,
        PopulationChange,
        PowerFault,
        PoweringOff,
        PrintDeviceUnreachable,
        PrintMediaTooSmall,
        PrintingPaused,
        RearDoorOpen,
        RemoveJobFromTray1,
        ServiceModuleTurnedOff,
        ServiceModuleTurnedOn,
        StapleCartridgeEmpty,
        StapleCartridgeLow,
        TonerLow,
        ToningEnd,
        TrayLatchMisaligned,
        TrayMisinstalled,
        TrayOpen,
        TrayPositionNotSet,
        VersionError,
        WarmingUp,
    }

    /// <summary>
    /// How urgent an alert is, most urgent first (the action center sorts by it).
    /// </summary>
    public enum AlertSeverity
    {
        Critical,
        FatalError,
        Error,
        Warning,
        Information,
        eAgentHigh,
        eAgentMedium,
        eAgentLow,
        eInfo,
        ePopupOnly,
    }

    public enum AlertDetailTypeEnum
    {
        Reason,
        AlertDetailsMarkerColor,
        AlertDetailsMarkerLocation,
        AlertDetailUserActionType,
        AlertDetailsConsumableType,
        AlertDetailsDoorCoverLocationType,
        AlertDetailsJamLocationType,
        AlertDetailsJamClearAccessLocationType,
        AlertDetailsOutputBinType,
        AlertDetailsInputBinType,
        AlertDetailsMediaType,
        AlertDetailsMediaSize,
        AlertDetailLocationString,
        AlertDetailsSupportMsgCode,
        AlertDetailsSubscriptionError,
    }

    /// <summary>
    /// An answer the user can give to an alert (LEDM AlertDetailsUserAction).
    /// </summary>
    public enum UserAction
    {
        None,
        Ok,
        OK,
        Yes,
        No,
        Cancel,
        Close,
        Help,
        HelpWithCodePath,
        HelpWithFlowPath,
        UAPartOrder,
        OrderPartOnline,
        NoThankYou,
        ClaimRewards,
        ThanksForTheReward,
        DisplayTheMessageOnly,
        TurnOffVirtualAgent,
        AckAutomaticCalibrationSelected,
    }

    public enum AlertDetailsConsumableTypeEnum
    {
        Unknown,
        Inkjet,
        InkCartridge,
        InkTank,
        Toner,
        TonerCartridge,
        RechargeableToner,
        Imaging,
        Drum,
        BirdsDrum,
    }

    public enum AlertDetailsDoorCoverLocationEnum
    {
        Unknown,
        Front,
        RightFrontDoorCover,
        RearDoorCover,
    }

    public enum AlertDetailsJamLocationEnum
    {
        Unknown,
        Tray1,
        ManualFeed,
        Transfer,
        FuserJam,
        DuplexerJam,
        AutoDuplexRoller,
        OutputJam,
        OutputBin2,
    }

    public enum AlertDetailsInputBinEnum
    {
        Unknown,
        Tray1,
        Tray2,
        Tray3,
        ManualFeed,
        OutputBin,
    }

    public enum AlertDetailsMediaTypeEnum
    {
        Unknown,
        Plain,
        Photo,
        Envelope,
        Labels,
    }

    public enum AlertDetailsMediaSizeEnum
    {
        Unknown,
        Letter,
        Legal,
        A4,
        A5,
        Photo4x6,
    }

    public enum AlertDetailsSubscriptionErrorEnum
    {
        Unknown,
        NoInternet,
        UpdIntervention,
    }

    /// <summary>
    /// A supply's label code (LEDM ConsumableLabelCode) by the colour it holds.
    /// </summary>
    public enum ConsumableLableCodesEnum
    {
        Black,
        PhotoBlack,
        Cyan,
        Magenta,
        Yellow,
        CyanMagentaYellow,
    }

    /// <summary>
    /// The outcome of checking a printer's security settings.
    /// </summary>
    public enum SecurityAssessmentResult
    {
        UnknownReason,
    }

    /// <summary>
    /// How the printer asks for its button to be pressed during secure set-up.
    /// </summary>
    public enum SecureConfigPushButtonUiType
    {
        None,
    }

    /// <summary>
    /// A code a printer shows for a Wi-Fi set-up problem.
    /// </summary>
    public class VsaCodeInfo
    {
    }
}
