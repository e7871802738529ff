/*
 * Carries a JWebSource and an IDeviceVm together as event data, both fixed at construction.
 */
using System;
using IXVEVO.CoreVm;

namespace IXVEVO.JWeb.Portable
{
    public class JWebExtensionArgs : EventArgs
    {
        public JWebExtensionArgs(JWebSource source, IDeviceVm deviceVm)
        {
            Source = source;
            DeviceVm = deviceVm;
        }

        /// <summary>
        /// The private setter means only the constructor assigns it.
        /// </summary>
        public JWebSource Source { get; private set; }
        public IDeviceVm DeviceVm { get; private set; }
    }
}
