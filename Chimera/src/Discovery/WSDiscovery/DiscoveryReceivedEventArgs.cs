/*
 * Event data that carries one discovered device to handlers.
 */
using System;

namespace Chimera.Discovery.WSDiscovery
{
    public class DiscoveryReceivedEventArgs : EventArgs
    {
        public DataModel.DiscoveredDevice Device { get; set; }
    }
}
