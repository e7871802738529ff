namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// Where a service that runs as a web app is described.
    /// </summary>
    public class ServiceManifest
    {
        public string Url { get; set; }
    }
}
