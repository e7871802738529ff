namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{

    /// <summary>
    /// Cleaning goes through levels in this order. Undefined is last, so the default value is
    /// CplFirst, not Undefined.
    /// </summary>
    public enum CleanPenLevel
    {
        CplFirst,
        CplSecond,
        CplThird,
        Undefined
    }

    /// <summary>
    /// States for one maintenance run, grouped by operation. Numeric values follow declaration
    /// order, so insert new members with care.
    /// </summary>
    public enum MaintenanceState
    {
        // Calibration / Alignment states
        StartPenAlingnmentPage,
        StartMonitorJob,
        WaitingOnJobDone,
        AlignmentPagePrintingError,
        StartAlignmentFailGetStatus,
        CheckPenAlignmentCalibrationState,
        AnotherCalibrationInProgress,
        StartLaserCalibration,
        WaitingOnCalibrationStateChange,
        StartCdmPrintAlignmentPage,
        StartCdmCalibrartion,

        // Semi Auto Alignment states
        PromptForSemiAutoPrint,     // User must put plain paper in tray prior select Done to print the first page
        StartPrintAlingmentPage,
        StartScanAlingmentPage,
        PromptForSemiAutoScan,      // User must select Done after placing the page facedown on the scanner glass
        TransitionToPromptForSemiAutoPrint,
        TransitionToPromptForSemiAutoScan,
        FailDisplayScanError,
        DoneSemiAuto,
        ExitSemiAuto,

        // Manual Alignment states
        TransitionToManualPatternsPrint,
        StartManualPatternsPrint,
        TransitionToChoosePatternPrompt,
        PromptForPatternChoices,
        RePromptForPatternChoices,
        TransitionToSetManualPattern,
        ManualAlignmentFailed,
        DoneManual,
        ExitManual,

        // Cleaning states
        FrontPanelPrompt,           // User must put plain paper in tray prior select Done to start the cleaning process
        StartCleaning,
        StartMonitorPrintPage,
        PrintingPenCleanigPage,
        InitiateCleanningLevel,
        InitiateCleanningLevelVerification,
        PromptForNextCleaningLevel,
        FrontPanelInterventionNeeded,
        DoneCleaning,
        ExitCleaning,

        // Error states
        DisplayStatusError,
        CheckDeviceStatus,
        CheckDeviceState,
        PrinterBusy,
        WaitingOnJobDisplayError,
        FailPrinterOffLine,
        FailGetDeviceStatus,
        FailDisplayError,
        WaitingOnJobGetDeviceStatus,
        SuccessMonitorStatusUntilErrorOrDone,

        // Terminal states (all exit now)
        UserCancel,
        Done,
        Exit,
        ErrorState,
        Unknown
    }

    /// <summary>
    /// AutoAlignment is first and is therefore the default. Undefined must be assigned explicitly.
    /// </summary>
    public enum MaintenanceType
    {
        AutoAlignment,
        SemiAutoAlignment,
        ManualAlignment,
        PenCleaning,
        LaserCleaning,
        Calibration,
        Undefined
    }
}
