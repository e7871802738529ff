/*
 * Shapes for the CDM service discovery and cloud registration answers, mapped from JSON by
 * property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes
{
    /// <summary>
    /// The CDM services a printer offers (CDM servicesDiscovery).
    /// </summary>
    public class ServicesDiscovery
    {
        /// <summary>
        /// Starts as an empty list, so a body without services leaves it empty instead of null, and
        /// Links below behaves the same way.
        /// </summary>
        [JsonProperty("services")]
        public List<ServiceDescription> Services { get; set; } = new List<ServiceDescription>();
    }

    public class ServiceDescription
    {
        [JsonProperty("serviceGun")]
        public string ServiceGun { get; set; }

        [JsonProperty("links")]
        public List<ServiceLink> Links { get; set; } = new List<ServiceLink>();
    }

    public class ServiceLink
    {
        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }
    }

    /// <summary>
    /// None comes first and is therefore the default that a missing state reads as. Several states
    /// appear in more than one spelling, and each spelling is a distinct member.
    /// </summary>
    public enum RegistrationState
    {
        None,
        Unknown,
        unknown,
        Unregistered,
        printerNotRegistered,
        Registering,
        Registered,
        CloudAccountCreationComplete,
        complete,
    }

    public class CloudServicesRegistration
    {
        public RegistrationState RegistrationState { get; set; }

        /// <summary>
        /// Nullable, unlike RegistrationState, so a missing step stays null rather than None.
        /// </summary>
        public RegistrationState? RegistrationStepCompleted { get; set; }
    }

    /// <summary>
    /// The printer's registration with the cloud (CDM cloudServices avatarRegistration).
    /// </summary>
    public class CloudServices
    {
        [JsonProperty("version")]
        public string version { get; set; }

        public FeatureEnabled CloudServicesEnabled { get; set; }

        public CloudServicesRegistration Registration { get; set; }
    }
}
