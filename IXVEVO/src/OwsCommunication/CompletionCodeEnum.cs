namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// Result of one onboarding action, sent back to the onboarding service in ActionCompletion.
    /// </summary>
    public enum CompletionCodeEnum
    {
        /// <summary>
        /// Members are numbered by their order, so Unknown is 0, the value of a code never set.
        /// </summary>
        Unknown,
        Success,
        CannotBeDoneAgainAlreadyPerformed,
        CommandDequeued,
        CommandFailedUnknownFailure,
        CommandNotSupported,
        DataValveFiltering,
        EnableFailedFwUpdateReqd,
        FWUpdateNonSucessFinalState,
        FWUpdatePrinterDoesNotHaveNetworkAccess,
        FirmwareUpToDate,
        FwUpdatePutNotAcceptedByPrinter,
        InsufficientPermission,
        InvalidParameter,
        LostCommunication,
        TimedOut,
        UnableToResolveDeviceLocation,
        UnableToSendStatusTask,
        UnableToUpdateFirmware,
        UserCancelled,
        BadFileAccessInSystemPartition
    }
}
