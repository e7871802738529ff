namespace IXVEVO.Ows
{
    /// <summary>
    /// How the client reached what an OwsEvent reports.
    /// </summary>
    public enum OwsEventProtocol
    {
        Unknown,
        Internal,
        HTTP,
        CDM,
        LEDM,
        EWS,
        UsbHidHmd,
        UsbHidLegacy,
        UIForNonData
    }
}
