using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using IXVEVO.Jarvis.Logger;

namespace Chimera.Common
{
    /// <summary>
    /// Returns the interface indices of the active IPv4 network interfaces.
    /// </summary>
    internal class Hostnames
    {
        /// <summary>
        /// Get the IPv4 interface indices of all active, non-loopback interfaces.
        /// </summary>
        /// <returns>a list of IPv4 interface indices</returns>
        public static IEnumerable<int> GetIPv4InterfaceIndices()
        {
            // The query is lazy, so interface errors raised while it is being enumerated escape
            // this try block.
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    // skip loopback, non-IPv4 and inactive interfaces
                    .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                 && nic.Supports(NetworkInterfaceComponent.IPv4)
                                 && nic.OperationalStatus == OperationalStatus.Up)
                    .Select(nic => nic.GetIPProperties().GetIPv4Properties().Index);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                // Callers get null, not an empty sequence, when listing interfaces fails.
                return null;
            }
        }

    }
}
