namespace HPResourceInstance.Abstractions
{
    /// <summary>
    /// Register and lookup key on these values; None and Default are ordinary keys with no special
    /// handling here.
    /// </summary>
    public enum ResourceModuleId
    {
        None,
        PrinterControl,
        ActionCenter,
        ActivityCenter,
        CommonUi,
        CustomerFeedback,
        DevicePicker,
        GetPremiumSoftware,
        HelpAbout,
        HpConnected,
        InternalPrint,
        OobeSetup,
        OwsWebContent,
        Ews,
        NetworkInformation,
        PrinterInformation,
        PrinterSettings,
        Print,
        FilePicker,
        IppPrint,
        PrintQueueMgmt,
        ProductMaintenance,
        PsDr,
        RegionReset,
        Registration,
        ConnectAnywhere,
        ScanCapture,
        ShareTarget,
        SolutionFinder,
        Supplies,
        SupplyDetail,
        Support,
        UniversalFaxDriver,
        UsbToWireless,
        VirtualAlerts,
        DeviceStatus,
        Welcome,
        HelpContent,
        SmartTasks,
        SmartTasksAC,
        SoftFax,
        Personalize,
        JWebViews,
        CloudQueue,
        CloudInvokedFlow,
        Default
    }
}
