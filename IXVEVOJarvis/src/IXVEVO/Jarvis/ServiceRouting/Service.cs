namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// A service that can be launched by its id; each launch runs in an instance that Create makes.
    /// </summary>
    public abstract class Service
    {
        /// <param name="serviceId">The id to launch it by; without one, the service type.</param>
        protected Service(string serviceId, string serviceType)
        {
            ServiceId = serviceId ?? serviceType;
            ServiceType = serviceType;
        }

        public string ServiceId { get; }

        public string ServiceType { get; }

        public ServiceManifest Manifest { get; set; }

        public abstract ServiceInstance Create();
    }
}
