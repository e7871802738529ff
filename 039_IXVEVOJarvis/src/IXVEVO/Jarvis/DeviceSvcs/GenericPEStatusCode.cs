namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The printer engine's firmware update states that the program follows, named as the printer
    /// reports them in its status category; Unknown for every other status.
    /// </summary>
    public enum GenericPEStatusCode
    {
        Unknown,
        SftDwnld,
        RcvSftwr,
        EndSftUpgd,
    }
}
