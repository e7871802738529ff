/*
 * Numeric ids for printer diagnostics: problems that can be detected, fix actions, operation
 * result codes and user account types. Values are spread in bands, so members are placed by number
 * as well as by name. Problem ids keep general problems low and printer-state problems from 50 up,
 * and result codes keep failures at 100 and above. A stored or sent number stays tied to the same
 * member only while existing members keep their positions.
 */
namespace IXVEVO.Diagnostics.Abstractions
{
  public enum DetectedProblemId
  {
    None,
    Unknown,
    SpoolerNotRunning,
    SpoolerServiceStartupTypeNotAuto,
    JobsStuckInPrintQueue,
    UsePrinterOfflineChecked,
    PortMismatchDetected,
    PortIPAddressUnreachable,
    DeviceInstanceIsDisabled,
    DeviceSWUninstallNeeded,
    DeviceRestartNeeded,
    PrinterConnectionProblem,
    GroupKeyFailure,
    PortDoesNotExist,
    DiscreteDriverUpgradeRequired,
    PrinterIpAddressChanged,
    PrinterSSIDChanged,
    FirmwareUpdateFailed,
    /// <summary>
    /// This is an explicit jump. General problems end at FirmwareUpdateFailed (17) and
    /// printer-state problems run from 50 to 67, which leaves 18 to 49 free, so a new general
    /// problem added before this line leaves these values unchanged.
    /// </summary>
    PrinterStateOffline = 50,
    PrinterStatePaused,
    PrinterStateBusy,
    PrinterStateDoorOpen,
    PrinterStateError,
    PrinterStateNoToner,
    PrinterStateNotAvailable,
    PrinterStateOutOfMemory,
    PrinterStateOutputBinFull,
    PrinterStatePaperJam,
    PrinterStateOutOfPaper,
    PrinterStatePaperProblem,
    PrinterStatePendingDeletion,
    PrinterStateUserIntervention,
    PrinterStateServerOffline,
    PrinterStateNeedDriverUpdate,
    PrinterStatePagePunt,
    PrinterStateServerUnknown
  }

  public enum FixActionId
  {
    /// <summary>
    /// NoAction is 0, so it is the value of an unset field of this type.
    /// </summary>
    NoAction,
    StartSpoolerService,
    SetSpoolerServiceStartupTypeAuto,
    ClearAllPrintJobs,
    SetPrinterStatusOnline,
    UncheckUsePrinterOffline,
    SetPrinterStatusResume,
    CheckDeviceOnline,
    CreateTcpIpPort,
    FindExistingMatchingPrinterPort,
    AssignMatchingPrinterPort,
    AssignNewPrinterPort,
    DeviceEnable,
    AddIPV6ToNDPTablePermanently,
    PingDevice,
    ClearSinglePrintJob,
    GroupKeyFailureMacAddressUnavailable,
    InstallDiscreteDriver,
    DownloadAndStageDiscreteDriver
  }

  public enum HPPsdrResult
  {
    False,
    True,
    Success,
    SuccessUacAccepted,
    NTServiceAlreadyRunning,
    NTServiceStartedUACAccepted,
    NTServiceUpgradedAndRestarted,
    DiagnoseNotStarted,
    FixNotStarted,
    NoProblemFound,
    ProblemFound,
    DriverInstallSuccessFromHPFtp,
    DriverUpgradeInProgressFromWU,
    DriverUpgraded,
    DriverAlreadyUptoDate,
    UpgradeNeeded,
    DjRipAlreadyUptoDate,
    DownloadInProgress,
    InstallCompleted,
    /// <summary>
    /// Splits the codes into two bands. The named non-failure outcomes take 0 to 18, under this cap
    /// of 99, and failures start at Failed (100), e.g. FailedUacDeclined is 105. ProblemFound (10)
    /// lies in the lower band, so that band alone does not mean no problem was found.
    /// </summary>
    MaxSuccessErrorCodeValue = 99,
    Failed = 100,
    FailedInternalError,
    FailedDiagnosticsNotSupported,
    FailedPSDrNTServiceNotRunning,
    FailedPSDrNTServiceUpgradeRestart,
    FailedUacDeclined,
    FailedUacNotAnswered,
    FailedUacNotSupported,
    FailedOldOSVersion,
    FailedAccessDenied,
    FailedOperationTimedout,
    FailedInvalidInputParameters,
    FailedRoamQueueAlreadyExists,
    FailedRoamQueueDoesNotExist,
    FailedInvalidIPaddress,
    FailedInvalidUUID,
    FailedToDiscoverPrinter,
    FailedToCreatePrintQueue,
    FailedToDownloadDriver,
    FailedToExtractDriverArchive,
    FailedToStageDriver,
    FailedDriverAlreadyStaged,
    FailedToUnstageDriver,
    FailedToInstallDriver,
    FailedToCreateLocalPort,
    FailedToSetDefaultPrinter,
    FailedToCheckDriverUpdates,
    FailedDriverOnlyPackageNotAvailable,
    FailedIncompatibleSmartAppVersion,
    FailedInvalidTestId,
    FailedInvalidGroupTestId,
    FailedInvalidPrintQueueName,
    FailedToRetrievePrintQueueName,
    FailedAutoFixNotSupported,
    FailedWirelessNetworkNotConnected,
    FailedWirelessInterfaceNotFound,
    FailedWirelessNetworkNotEncrypted,
    FailedCannotSetNWCategoryToDomain,
    FailedTaskAlreadyExists,
    FailedTaskDoesNotExist,
    FailedRegistryKeyPathDoesNotExist,
    FailedRegistryKeyDoesNotExist,
    FailedInvalidNTServiceHandle,
    FailedToSetRQueuePortInfo,
    FailedToDownloadPackage,
    FailedToExtractArchive,
    FailedToDownloadMetadata
  }

  public enum HPUserType
  {
    /// <summary>
    /// Standard is 0, so default(HPUserType) is Standard, not Unknown (2).
    /// </summary>
    Standard,
    HPPlus,
    Unknown,
    UCDE
  }
}
