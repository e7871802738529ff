namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// The state of the printer's web firmware update (LEDM WebFWUpdate State UpdateState); a
    /// state the printer names matches its value case and underscores aside.
    /// </summary>
    public enum FWUpdateStatus
    {
        Unknown,
        STATUS_NONE,
        Idle,
        CheckPending,
        CheckInProgress,
        CheckFailed,
        NoUpdateAvailable,
        Up_To_Date,
        UpdateAvailable,
        UpdateRequired,
        Pending,
        UpdateInProgress,
        STATUS_UPDATING,
        ReadyToReboot,
        STATUS_REBOOT_REQUIRED,
        Successful,
        SuccessPendingOnline,
        ResultOk,
        Failed,
        InitiateStartFailed,
        Cancelled,
        CancelledByInProcess,
        UpdateStatusUnknown,
    }

    /// <summary>
    /// The kind of update the printer offers (LEDM WebFWUpdate UpdateType).
    /// </summary>
    public enum FWUpdateType
    {
        None,
        NoType,
        UPDATE_NONE,
        Unknown,
        Optional,
        Mandatory,
        Automatic,
        OD,
        File,
        HP_RFU_AFU,
        UPDATE_FIRMWARE,
        FWUpdateType_Firmware,
    }

    /// <summary>
    /// How a firmware update during set-up ended.
    /// </summary>
    public enum FirmwareUpdateResult
    {
        Unknown,
        FWUpdate_Success,
        FWUpdate_CheckFailed,
        FWUpdate_IccFailure,
        FWUpdate_LostCommunication,
        FWUpdate_NonSuccessFinalState,
        FWUpdate_NonSuccessUpdateAvailability,
        FWUpdate_NotAvailable,
        FWUpdate_NotIdleORNotAvailable,
        FWUpdate_PrinterDoesNotHaveNetworkAccess,
        FwUpdate_PutNotAcceptedByPrinter,
        MandatoryFWUpdate_NotAvailable,
        TimedOut,
        UserCanceled,
    }
}
