namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The printers that the user's cloud account holds; the program sets the service addresses at
    /// its start.
    /// </summary>
    public interface ICloudDeviceManager
    {
        string DeviceApiBaseUrl { get; set; }

        string SecurityMgrApiBaseUrl { get; set; }

        string HpsmartApiBaseUrl { get; set; }
    }

    public class CloudDeviceManager<T> : ICloudDeviceManager where T : DeviceDataContract, new()
    {
        public string DeviceApiBaseUrl { get; set; }

        public string SecurityMgrApiBaseUrl { get; set; }

        public string HpsmartApiBaseUrl { get; set; }
    }
}
