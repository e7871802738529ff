namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// How a printer is reached: its address or host name on the network, or its USB path.
    /// </summary>
    public class DeviceInfo
    {
        public string IpAddress { get; set; }

        public string HostName { get; set; }

        public string WinUsbDeviceInstancePath { get; set; }
    }
}
