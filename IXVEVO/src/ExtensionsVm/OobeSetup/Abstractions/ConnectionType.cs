namespace IXVEVO.ExtensionsVm.OobeSetup.Abstractions
{
    /// <summary>
    /// The connection chosen for the printer in set-up. Unknown is first, so an unset choice reads
    /// as Unknown.
    /// </summary>
    public enum ConnectionType
    {
        Unknown,
        Wifi,
        Ethernet,
        Usb,
        TempUsb
    }

    /// <summary>
    /// The printer's business model as the cloud reports it. None is first, so a model that was
    /// never asked for reads as None.
    /// </summary>
    public enum BizModelEnum
    {
        None,
        NoInfo,
        Unknown,
        E2E,
        Flex,
        Plus,
        OfficePrinter
    }

    /// <summary>
    /// Raised when a device is added, changed or removed.
    /// </summary>
    public delegate void DeviceChangedHandler(object sender, DeviceChangedEventArgs e);

    /// <summary>
    /// What the firmware update page shows. Unknown is first, so a page that has not checked yet
    /// reads as Unknown.
    /// </summary>
    public enum FirmwareUpdateView
    {
        Unknown,
        None,
        Default,
        Checking,
        Downloading,
        Updating,
        DuneProgress,
        Update,
        Required,
        NoMandatory,
        NoUpdateNeeded,
        Updated,
        Incomplete,
        UpdateIncomplete,
        Mitigation,
        Warning
    }

    /// <summary>
    /// What the cloud pairing page shows.
    /// </summary>
    public enum PairingView
    {
        Unknown,
        Waiting,
        Activated,
        AlreadyPaired,
        Holding,
        Pairing,
        Verify,
        Icc
    }

    /// <summary>
    /// The pairing step an error on the pairing page belongs to.
    /// </summary>
    public enum GenericErrorState
    {
        None,
        Initialize,
        Pairing,
        SkipPairing,
        CancelPairing,
        VerifyActivation
    }
}
