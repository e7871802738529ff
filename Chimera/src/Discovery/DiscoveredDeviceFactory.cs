/*
 * Turns a device found over mDNS into a DiscoveredDevice for the scan device list, or returns null
 * when it should not be listed. CreateDevice copies the identity and address, normalises the model
 * name through BuildModelNameForMapper, and reads flatbed, feeder and duplex support from the
 * device's property map. It then maps each PTR record's service type to eSCL, secure eSCL, SOAP or
 * REST scan types. The static ShowScanProtocols switch adds protocol and capability tags to the
 * name. Every failure path, including exceptions, is logged and yields null.
 */
using System;
using System.Collections.Generic;
using Chimera.Discovery.DataModel;
using IXVEVO.Jarvis.Discovery.Mdns;
using Chimera.Common;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using Chimera.APIHelper;
using Chimera.Discovery.Bonjour;
using PCLStorage;
using System.Linq;
using Chimera.Discovery.WSDiscovery;

namespace Chimera.Discovery
{
    public class DiscoveredDeviceFactory
    {
        /// <summary>
        /// Static, so one setting applies to every call. When true, CreateDevice appends tags such
        /// as " eSCL", "(S)", " SOAP", " REST" and " FAD" to the name, so the shown name no longer
        /// equals the plain identifier.
        /// </summary>
        public static bool ShowScanProtocols = false;

        /// <summary>
        /// Returns null for a null device, a device with no PTR records, a device with no
        /// recognised scan service, or when any step throws. Otherwise the result has at least one
        /// entry in DeviceTypes.
        /// </summary>
        public static DiscoveredDevice CreateDevice(DnsDevice dnsDevice)
        {
            try
            {
                if (dnsDevice == null || dnsDevice.DnsPtrRecords.Count == 0)
                {
                    Logging.Write("DiscoveredDeviceFactory:CreateDevice {0} failed", dnsDevice?.Hostname);
                    if (dnsDevice == null)
                    {
                        Logging.Write("dnsDevice is null");
                    }
                    else
                    {
                        Logging.Write("" + (dnsDevice.DnsPtrRecords.Count == 0 ? "DnsPtrRecords is empty" : ""));
                    }
                    return null;
                }
                // A null ModelName or a null Properties throws here and lands in the catch below,
                // so the record is skipped rather than listed.
                DiscoveredDevice device = new DiscoveredDevice()
                {
                    Name = dnsDevice.Identifier,
                    Address = dnsDevice.IpAddress,
                    DeviceImageUriString = string.Empty,
                    DeviceModelName = BuildModelNameForMapper(dnsDevice.ModelName),
                    ID = dnsDevice.Uuid,
                    HasFlatbed = SupportsFlatbed(dnsDevice.Properties),
                    HasADF = SupportsFeeder(dnsDevice.Properties),
                    HasDuplex = SupportsDuplex(dnsDevice.Properties),
                };

                // Each PTR record adds types on its own and the checks are not exclusive, so a
                // device that advertises several services collects several types.
                foreach (DnsPtrRecord record in dnsDevice.DnsPtrRecords.Values)
                {
                    // A "_uscans." type does not contain "_uscan.", so a secure record matches
                    // only the next check.
                    if (record.ServiceType.Contains("_uscan."))
                    {
                        device.DeviceTypes.Add(DiscoveredDevice.DeviceType.eSCL);
                        if (ShowScanProtocols == true)
                        {
                            device.Name += " eSCL";
                        }
                    }
                    if (record.ServiceType.Contains("_uscans."))
                    {
                        device.DeviceTypes.Add(DiscoveredDevice.DeviceType.eSCLSecure);
                        if (ShowScanProtocols == true)
                        {
                            device.Name += "(S)";
                        }
                    }
                    // A "_scanner" record becomes SOAP when its SRV port is 8289 or 8989, or when
                    // the normalised model name contains "LaserJet" (case sensitive). Otherwise it
                    // becomes REST. A null SrvRecord throws into the catch.
                    if (record.ServiceType.Contains("_scanner"))
                    {
                        if (record.SrvRecord.Port == 8289 || (record.SrvRecord.Port == 8989) || device.DeviceModelName.Contains("LaserJet"))
                        {
                            device.DeviceTypes.Add(DiscoveredDevice.DeviceType.LJSoapScan);
                            if (ShowScanProtocols == true)
                            {
                                device.Name += " SOAP";
                            }
                        }
                        else
                        {
                            device.DeviceTypes.Add(DiscoveredDevice.DeviceType.RESTScan);
                            if (ShowScanProtocols == true)
                            {
                                device.Name += " REST";
                            }
                        }
                    }
                    // This sits inside the loop but acts at most once, because after the first
                    // pass both flags are true. Duplex is left as parsed.
                    if (!device.HasFlatbed && !device.HasADF)
                    {
                        Logging.Write("Device " + device.Name + " bonjour record has no Flatbed/ADF information, defaulting to both");
                        device.HasFlatbed = true;
                        device.HasADF = true;
                    }
                }
                // Builds a capability suffix. For example, flatbed, feeder and duplex give " FAD".
                // Duplex shows only together with a feeder, so flatbed plus duplex gives just "
                // F".
                if (ShowScanProtocols == true)
                {
                    device.Name += " ";
                    if (device.HasFlatbed)
                    {
                        device.Name += "F";
                    }
                    if (device.HasADF)
                    {
                        device.Name += "A";
                        if (device.HasDuplex)
                        {
                            device.Name += "D";
                        }
                    }
                }
                if (device.DeviceTypes.Count == 0)
                {
                    Logging.Write("no supported protocols, don't show in list.");
                    return null;
                }
                return device;
            }
            catch (Exception ex)
            {
                Logging.Write("Exception parsing dnsDevice record {0}.  Will ignore this record.", dnsDevice?.ModelName);
                Logging.WriteException(ex);
            }
            return null;
        }
        /// <summary>
        /// True when "flatbed" is exactly "T" or the "is" value contains "platen". For example,
        /// is=platen,adf makes both this and SupportsFeeder true. A missing key yields false, not
        /// an exception.
        /// </summary>
        private static bool SupportsFlatbed(Dictionary<string, string> props)
        {
            return (props.ContainsKey("flatbed") && props["flatbed"] == "T") ||
                    (props.ContainsKey("is") && props["is"].Contains("platen"));
        }

        /// <summary>
        /// Uses the same pattern with "feeder" and "adf". A lower-case "t" does not count.
        /// </summary>
        private static bool SupportsFeeder(Dictionary<string, string> props)
        {
            return (props.ContainsKey("feeder") && props["feeder"] == "T") ||
                   (props.ContainsKey("is") && props["is"].Contains("adf"));
        }

        /// <summary>
        /// Accepts the key spelled "duplex" or "Duplex", and each needs exactly "T".
        /// </summary>
        private static bool SupportsDuplex(Dictionary<string, string> props)
        {
            return (props.ContainsKey("duplex") && props["duplex"] == "T") ||
                    (props.ContainsKey("Duplex") && props["Duplex"] == "T");
        }

        /// <summary>
        /// Builds the model name in the form expected by the device mapper.
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        private static string BuildModelNameForMapper(string modelName)
        {
            string modelNameRet;
            // Prefixes the manufacturer unless the name already starts with either known prefix,
            // checked case-insensitively. For example, "OfficeJet 8000" becomes "IXVEVO OfficeJet
            // 8000".
            if (!modelName.ToUpperInvariant().StartsWith("IXVEVO ") && !modelName.ToUpperInvariant().StartsWith("VELVITO"))
            {
                modelNameRet = "IXVEVO " + modelName;
            }
            else
            {
                modelNameRet = modelName;
            }
            //Clip modelname since mapper doesn't want this
            var index = modelNameRet.IndexOf("[", StringComparison.Ordinal);
            if (index >= 0)
            {
                // index - 1 also drops the character before "[". For example, "IXVEVO X [AB12]"
                // becomes "IXVEVO X". The "[" is never at index 0 here, because the name always
                // starts with a prefix.
                modelNameRet = modelNameRet.Substring(0, index - 1);
            }

            return modelNameRet;
        }
    } //End class DiscoveredDeviceFactory
}
