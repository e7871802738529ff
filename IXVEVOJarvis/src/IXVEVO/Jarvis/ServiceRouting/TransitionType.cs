namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// How the presentation delegate brings a launched service on screen; the callers leave it to
    /// the delegate.
    /// </summary>
    public enum TransitionType
    {
    }
}
