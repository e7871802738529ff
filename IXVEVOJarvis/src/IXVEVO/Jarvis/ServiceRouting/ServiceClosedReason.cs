namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// Why a service instance was closed.
    /// </summary>
    public enum ServiceClosedReason
    {
        UserSuccess,
        Completed,
        ServiceFinished,
        ServiceError,
        clientClosed
    }
}
