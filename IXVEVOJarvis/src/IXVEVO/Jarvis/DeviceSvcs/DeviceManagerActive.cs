namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The device manager that the program registered at its start, for code that has no container.
    /// </summary>
    public static class DeviceManagerActive
    {
        public static IDeviceManager Instance { get; private set; }

        public static void Register(IDeviceManager deviceManager)
        {
            Instance = deviceManager;
        }
    }
}
