namespace IXVEVO.Jarvis.DeviceSvcs.CdmTelemetryTypes
{
    // The telemetry events that the program sends in CDM form: each public property is one field
    // of the event (its name in lower camel case), Version the version of the event's schema.

    public enum HpcLoginSummaryLoginAction
    {
        login,
        logout
    }

    public enum HpcLoginSummaryLoginMethod
    {
        auto,
        manual
    }

    /// <summary>
    /// One sign-in or sign-out of the user's account.
    /// </summary>
    public class HpcLoginSummary
    {
        public string Version { get; set; }

        public string AppFlowScreenName { get; set; }

        public HpcLoginSummaryLoginAction LoginAction { get; set; }

        public HpcLoginSummaryLoginMethod LoginMethod { get; set; }

        public string Result { get; set; }
    }

    public enum PrintQueueInfoPrintQueueConnectionType
    {
        Network,
        Usb,
        Bluetooth
    }

    public enum PrintQueueInfoPrintQueuePortMon
    {
        Prl
    }

    /// <summary>
    /// One print queue of this computer and the printer behind it.
    /// </summary>
    public class PrintQueueInfo
    {
        public string Version { get; set; }

        public string DevUuid { get; set; }

        public string PrintQueueContainerId { get; set; }

        public string PrintQueueModelName { get; set; }

        public string PrintQueueManufacturer { get; set; }

        public PrintQueueInfoPrintQueueConnectionType PrintQueueConnectionType { get; set; }

        public bool IsPrintQueueOnline { get; set; }

        public string PrintQueueDriverVersion { get; set; }

        public PrintQueueInfoPrintQueuePortMon PrintQueuePortMon { get; set; }

        public bool IsPrintQueueDefault { get; set; }
    }
}
