namespace IXVEVO.Jarvis.ServiceRouting
{
    public enum ServiceInstanceState
    {
        Created,
        Launched,
        Presenting,
        Closed
    }
}
