namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// How a device request uses the response cache.
    /// </summary>
    public enum HttpCacheMode
    {
        None,
        IfProvided,
        NoCache,
        ForceNetwork,
        ForceSaveDataInCache
    }
}
