using System;
using IXVEVO.CoreVm;

namespace HpConnected.Portable
{
    /// <summary>
    /// What the supplies dashboard is opened with: where it was opened from, the printer, and the
    /// place in the dashboard (jump id) or the deep link that led to it.
    /// </summary>
    public class MnsDashboardExtensionArgs : EventArgs
    {
        public MnsDashboardExtensionArgs(MNSSource source, IDeviceVm deviceVm, string jumpId = null, object optionalObject = null, string deeplink = null)
        {
            Source = source;
            DeviceVm = deviceVm;
            JumpId = jumpId;
            OptionalObject = optionalObject;
            Deeplink = deeplink;
        }

        public MNSSource Source { get; private set; }

        public IDeviceVm DeviceVm { get; private set; }

        public string JumpId { get; private set; }

        public object OptionalObject { get; private set; }

        public string Deeplink { get; private set; }
    }
}
