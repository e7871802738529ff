namespace IXVEVO.Jarvis.HttpSvcs
{
    /// <summary>
    /// State of a job printed through the cloud, as kept in IConnectedRemoteJob.StatusID of the
    /// stored remote jobs. Submitted is a job the printer has taken and is still working on; its
    /// value is the one the activity list shows and sorts as in progress (SEND_STARTING).
    /// </summary>
    public enum HpConnectedJobState : uint
    {
        Submitted = 30003
    }
}
