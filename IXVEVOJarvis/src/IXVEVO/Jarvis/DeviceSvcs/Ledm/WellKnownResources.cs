using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;

namespace IXVEVO.Jarvis.DeviceSvcs.Ledm
{
    /// <summary>
    /// An LEDM resource: its type as the printer's DiscoveryTree and alerts name it, and its path.
    /// </summary>
    public class LedmResource
    {
        public LedmResource(string resourceType, string resourceUri)
        {
            ResourceType = resourceType;
            ResourceURI = resourceUri;
        }

        public string ResourceType { get; }

        public string ResourceURI { get; }
    }

    public static class WellKnownResources
    {
        public static readonly LedmResource ProductStatusDyn = new LedmResource("ledm:hpLedmProductStatusDyn", DeviceResourcePaths.LedmProductStatusDyn);

        public static readonly LedmResource ConsumableConfigDyn = new LedmResource("ledm:hpLedmConsumableConfigDyn", DeviceResourcePaths.LedmConsumableConfigDyn);
    }
}
