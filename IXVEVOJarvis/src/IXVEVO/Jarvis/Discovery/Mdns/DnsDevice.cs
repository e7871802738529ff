using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.Discovery.Mdns
{
    /// <summary>
    /// One host that answered an mDNS query, with the services it offers.
    /// </summary>
    public class DnsDevice
    {
        /// <summary>
        /// The host name from the SRV records, e.g. "printer.local".
        /// </summary>
        public string Hostname { get; set; }

        /// <summary>
        /// The service instance label, e.g. "Office printer" of "Office printer._ipp._tcp.local".
        /// </summary>
        public string Identifier { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// The port of the device's first service.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// From the TXT key "ty", else "product" without its parentheses.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// From the TXT key "UUID".
        /// </summary>
        public string Uuid { get; set; }

        /// <summary>
        /// The TXT keys and values of all of the host's services.
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The host's services, keyed by instance name.
        /// </summary>
        public Dictionary<string, DnsPtrRecord> DnsPtrRecords { get; } = new Dictionary<string, DnsPtrRecord>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One service instance: its type (the PTR record's owner) and where it listens.
    /// </summary>
    public class DnsPtrRecord
    {
        /// <summary>
        /// e.g. "_ipp._tcp.local"
        /// </summary>
        public string ServiceType { get; set; }

        /// <summary>
        /// e.g. "Office printer._ipp._tcp.local"
        /// </summary>
        public string InstanceName { get; set; }

        public DnsSrvRecord SrvRecord { get; set; }
    }

    public class DnsSrvRecord
    {
        public string Target { get; set; }

        public int Port { get; set; }
    }

    public class DeviceFoundEventArgs : EventArgs
    {
        public DeviceFoundEventArgs(DnsDevice device)
        {
            BonjourDevice = device;
        }

        public DnsDevice BonjourDevice { get; }
    }
}
