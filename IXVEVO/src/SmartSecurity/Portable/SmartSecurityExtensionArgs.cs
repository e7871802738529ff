/*
 * Carries a SecuritySource and an IDeviceVm together as event data; neither argument is checked
 * for null.
 */
using System;
using IXVEVO.CoreVm;

namespace IXVEVO.SmartSecurity.Portable
{
    public class SmartSecurityExtensionArgs : EventArgs
    {
        public SmartSecurityExtensionArgs(SecuritySource source, IDeviceVm deviceVm)
        {
            Source = source;
            DeviceVm = deviceVm;
        }

        /// <summary>
        /// Handlers can read it, but only the constructor sets it.
        /// </summary>
        public SecuritySource Source { get; private set; }
        public IDeviceVm DeviceVm { get; private set; }
    }
}
