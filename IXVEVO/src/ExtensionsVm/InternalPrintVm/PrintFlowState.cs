namespace IXVEVO.ExtensionsVm.InternalPrintVm
{
    /// <summary>
    /// States of InternalPrintViewModel's print flow; RunPrintFlowStateMachine handles the
    /// transitions out of each. Unknown is the idle state.
    /// </summary>
    public enum PrintFlowState
    {
        Unknown,
        TriggerPrint,
        PrintingGetDeviceStatus,
        PrintingMonintorStatusUntilReady,
        PrintingMoninotorStatusUntilProcessing,
        PrintingDisplayEror,
        SuccessMonitorStatusUntilErrorOrDone,
        FailGetDeviceStatus,
        FailMonitorStatusUntilReady,
        FailDisplayError,
        FailPrinterOffLine,
        Done,
        Cancel,
        Exit,
    }
}
