/*
 * Represents a scanner found over WS-Discovery and fills in its scan capabilities. One constructor
 * parses a raw SOAP envelope stream holding a probe or resolve match (IsFixedIP false). The other
 * takes an already parsed probe match (IsFixedIP true). Both set ID and Xaddrs, and the vendor
 * extension supplies the address, model, name and REST/eSCL types. GetMetadata then follows Xaddrs
 * through WSTransferDevice to set the service endpoint, add WSScan or Invalid, and possibly probe
 * SOAP scanning. CheckForEscl queries eSCL capabilities separately. Refresh finds the device again
 * through a new discovery server and copies back its endpoint and types.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using Chimera.Discovery.DataModel;
using IXVEVO.Jarvis.Logger;
using Chimera.APIHelper;
using System.Threading.Tasks;
using System.Collections.Generic;
using Chimera.Common.Serialization.SoapScan;
using System.Linq;

namespace Chimera.Discovery.WSDiscovery
{
    /// <summary>
    /// Only Xaddrs and IsFixedIP are data members here. Because DataContractSerializer does not run
    /// constructors, _isWSScanOnly comes back false after deserialisation.
    /// </summary>
    [DataContract(Name = nameof(WSDiscoveredDevice))]
    [KnownType(typeof(DiscoveredDevice))]
    public class WSDiscoveredDevice : DiscoveredDevice
    {
        /// <summary>
        /// Set only by the constructors. When true, the vendor-extension RESTScan/eSCL types and
        /// the LaserJet SOAP probe in GetMetadata are skipped.
        /// </summary>
        private readonly bool _isWSScanOnly;

        [DataMember]
        public string Xaddrs { get; set; }

        [DataMember]
        public bool IsFixedIP { get; set; }

        /// <summary>
        /// IsOnline is cleared first, so a failed search leaves the device offline. base.Refresh
        /// runs whether or not the device was found. A found device replaces ServiceEndpoint and
        /// DeviceTypes, but fills Name only when it is empty, so an existing name is kept.
        /// </summary>
        public override async Task Refresh()
        {
            using (new Logging(this))
            {
                // A new server is created on every refresh, always with isWSScanOnly false,
                // whatever this device's own flag is.
                var discoveryServer = _apiHelper.DiscoveryServerFactory().CreateWSDiscoveryServer(false);
                IsOnline = false;
                if (IsFixedIP)
                {
                    // A fixed-IP device is looked up at its known address, and that address is not
                    // overwritten.
                    DiscoveredDevice refreshedDevice = await discoveryServer.SearchByAddress(Address, 5000);
                    if (refreshedDevice != null)
                    {
                        if (string.IsNullOrEmpty(Name))
                        {
                            Name = refreshedDevice.Name;
                        }

                        ServiceEndpoint = refreshedDevice.ServiceEndpoint;
                        // The types are replaced rather than merged, so types from the original
                        // parse do not survive a successful refresh.
                        DeviceTypes.Clear();
                        foreach (var dt in refreshedDevice.DeviceTypes)
                        {
                            DeviceTypes.Add(dt);
                        }
                        IsOnline = true;
                    }
                }
                else
                {
                    // Other devices are looked up by endpoint ID, and the address found is
                    // adopted.
                    DiscoveredDevice refreshedDevice = await discoveryServer.SearchByID(ID, Common.Timeouts.StandardTimeout);
                    if (refreshedDevice != null)
                    {
                        Address = refreshedDevice.Address;
                        if (string.IsNullOrEmpty(Name))
                        {
                            Name = refreshedDevice.Name;
                        }

                        ServiceEndpoint = refreshedDevice.ServiceEndpoint;
                        DeviceTypes.Clear();
                        foreach (var dt in refreshedDevice.DeviceTypes)
                        {
                            DeviceTypes.Add(dt);
                        }
                        IsOnline = true;
                    }
                }
                await base.Refresh();
            }
        }

        /// <summary>
        /// Any parse failure is only logged. The result is then a device with an empty model name,
        /// no ID and no types.
        /// </summary>
        public WSDiscoveredDevice(Stream strm, bool isWSScanOnly = false)
        {
            _isWSScanOnly = isWSScanOnly;
            DeviceModelName = string.Empty;
            DeviceImageUriString = string.Empty;


            using (new Logging(this))
            {
                IsFixedIP = false;

                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(Common.Serialization.WsDiscovery.Envelope));
                    
                    var envelope = (Common.Serialization.WsDiscovery.Envelope)xmlSerializer.Deserialize(strm);
                    // A probe match is checked before a resolve match. If both are present, only
                    // the probe match is used.
                    if (envelope.body.ProbeMatchesType != null)
                    {
                        var probeMatch = envelope.body.ProbeMatchesType.ProbeMatch;
                        // Only the first ProbeMatch is read, and any further matches in the same
                        // message are ignored.
                        if (probeMatch != null && probeMatch.Length > 0)
                        {
                            Xaddrs = probeMatch[0].XAddrs;
                            ID = probeMatch[0].EndpointReference.Address.Value;

                            ParseDeviceTypes(probeMatch[0].Types);

                            if (probeMatch[0].Any != null)
                            {
                                TryParseVendorExtension(probeMatch[0].Any);
                            }
                        }
                    }
                    else if (envelope.body.ResolveMatchesType != null)
                    {
                        var resolveMatch = envelope.body.ResolveMatchesType.ResolveMatch;
                        if (resolveMatch != null)
                        {
                            Xaddrs = resolveMatch.XAddrs;
                            ID = resolveMatch.EndpointReference.Address.Value;

                            ParseDeviceTypes(resolveMatch.Types);

                            if (resolveMatch.Any != null)
                            {
                                TryParseVendorExtension(resolveMatch.Any);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        } //End WSDiscoveredDevice constructor

        /// <summary>
        /// Expects probematch and its EndpointReference.Address to be non-null. There is no catch
        /// here, so an exception from them reaches the caller.
        /// </summary>
        public WSDiscoveredDevice(Common.Serialization.WsDiscovery.ProbeMatchType probematch, bool isWSScanOnly = false)
        {
            _isWSScanOnly = isWSScanOnly;
            DeviceModelName = string.Empty;
            DeviceImageUriString = string.Empty;

            using (new Logging(this))
            {
                IsFixedIP = true;

                Xaddrs = probematch.XAddrs;
                ID = probematch.EndpointReference.Address.Value;

                if (probematch.Types != null)
                {
                    ParseDeviceTypes(probematch.Types);
                }

                if (probematch.Any != null)
                {
                    TryParseVendorExtension(probematch.Any);
                }
            }
        }

        /// <summary>
        /// A type list containing ":Computer" marks the device Invalid. No scan type is added here,
        /// so those come from the vendor extension and GetMetadata.
        /// </summary>
        protected void ParseDeviceTypes(string types)
        {
            if (types != null && types.Contains(":Computer"))
            {
                DeviceTypes.Add(DeviceType.Invalid);
            }
        }

        /// <summary>
        /// Only the first element is used: it is written out through OuterXml as UTF-8 and
        /// deserialised as a VendorExtension. An empty array or a bad document throws into the
        /// catch, which keeps any fields already set.
        /// </summary>
        protected void TryParseVendorExtension(System.Xml.XmlElement[] any)
        { 
            using (new Logging(this))
            {
                try
                {
                    if (any != null)
                    {
                        Common.Serialization.WsDiscovery.VendorExtension vendorExtension = null;
                        using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(any[0].OuterXml)))
                        {
                            ms.Seek(0, SeekOrigin.Begin);
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Common.Serialization.WsDiscovery.VendorExtension));
                            vendorExtension = xmlSerializer.Deserialize(ms) as Common.Serialization.WsDiscovery.VendorExtension;
                        }

                        if (vendorExtension != null)
                        {
                            // An IPv4 address is preferred. Otherwise the first IPv6 address is
                            // wrapped in brackets unless it already has them, so "fe80::1" becomes
                            // "[fe80::1]". That is the form SupportsSoapScan needs when it adds
                            // ":8289".
                            if (vendorExtension.IPv4Address != null)
                            {
                                Address = vendorExtension.IPv4Address;
                            }
                            else if (vendorExtension.IPv6Addresses != null)
                            {
                                Address = (vendorExtension.IPv6Addresses[0].Value[0] == '[') ? vendorExtension.IPv6Addresses[0].Value : "[" + vendorExtension.IPv6Addresses[0].Value + "]";
                            }

                            Dictionary<string, string> deviceIdParts = new Dictionary<string, string>();
                            if (vendorExtension.DeviceId != null)
                            {
                                // For example, "MFG:IXVEVO;MDL:OfficeJet 8000;" gives MFG=IXVEVO
                                // and MDL=OfficeJet 8000. Keys are upper-cased and values are kept
                                // as they are. A part with no colon, or with more than one colon,
                                // is skipped. A repeated key keeps its last value.
                                foreach (var part in vendorExtension.DeviceId.Split(';'))
                                {
                                    string[] keyvalue = part.Split(':');
                                    if (keyvalue.Length == 2)
                                    {
                                        deviceIdParts[keyvalue[0].ToUpper()] = keyvalue[1];
                                    }
                                }
                            }

                            string mfg = string.Empty;
                            if (deviceIdParts.ContainsKey("MFG"))
                            {
                                mfg = deviceIdParts["MFG"];
                            }

                            if (deviceIdParts.ContainsKey("MDL"))
                            {
                                DeviceModelName = deviceIdParts["MDL"];
                            }

                            // Only a manufacturer of exactly "IXVEVO" adds the prefix. Unlike the
                            // mDNS path, this check is case sensitive.
                            if (mfg == "IXVEVO" && !DeviceModelName.StartsWith("IXVEVO") && !DeviceModelName.StartsWith("Velvito"))
                            {
                                DeviceModelName = "IXVEVO " + DeviceModelName;
                            }

                            // Both MDL and a hostname are needed. The name uses the raw MDL
                            // without the prefix, for example "OfficeJet 8000 (printer1)".
                            if (deviceIdParts.ContainsKey("MDL") && !string.IsNullOrEmpty(vendorExtension.Hostname))
                            {
                                Name = deviceIdParts["MDL"] + " (" + vendorExtension.Hostname + ")";
                            }

                            if (vendorExtension.Services != null && vendorExtension.Services.Contains("RESTScan") && !_isWSScanOnly)
                            {
                                DeviceTypes.Add(DeviceType.RESTScan);
                            }

                            if (vendorExtension.Services != null && vendorExtension.Services.Contains("eSCL") && !_isWSScanOnly)
                            {
                                this.DeviceTypes.Add(DeviceType.eSCL);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances. Only Refresh uses it, to reach the discovery server
        /// factory.
        /// </summary>
        private static IAPIHelper _apiHelper = APIHelperInstance.Instance;

        /// <summary>
        /// Does nothing without Xaddrs, or when the metadata yields no endpoints. Name and Address
        /// are filled only when they are empty. Scanner and printer service entries both overwrite
        /// ServiceEndpoint, so the last matching entry in enumeration order wins. The Contains
        /// checks keep WSScan and Invalid from being added twice.
        /// </summary>
        public async Task GetMetadata()
        {
            using (new Logging(this))
            {
                if (Xaddrs != null)
                {
                    var wstransfer = new WSTransferDevice();

                    await wstransfer.GetMetadata(ID, Xaddrs);

                    if (wstransfer.endpoints_.Count > 0)
                    {
                        if (string.IsNullOrEmpty(Name))
                        {
                            Name = wstransfer.FriendlyName;
                        }

                        if (string.IsNullOrEmpty(Address))
                        {
                            //wstransfer.Address is the ip of the IP iface used to find the device so we should only use it as a rescue
                            Address = wstransfer.Address;
                        }

                        foreach (var item in wstransfer.endpoints_)
                        {
                            if (item.Key.Contains(":ScannerServiceType"))
                            {
                                ServiceEndpoint = string.Format(item.Value);
                                if (!DeviceTypes.Contains(DeviceType.WSScan))
                                {
                                    DeviceTypes.Add(DeviceType.WSScan);
                                }
                            }

                            if (item.Key.Contains(":PrinterServiceType"))
                            {
                                ServiceEndpoint = string.Format(item.Value);
                                if (!DeviceTypes.Contains(DeviceType.Invalid))
                                {
                                    DeviceTypes.Add(DeviceType.Invalid);
                                }
                            }
                        }

                        // A device with no name is not probed for SOAP scanning. Any exception
                        // escapes to the caller, because there is no catch here.
                        if (!string.IsNullOrEmpty(Name) && Name.ToLower().Contains("laserjet") && !_isWSScanOnly)
                        {
                            // Address may by now come from the vendor extension or from
                            // wstransfer, and it may be a bracketed IPv6 address.
                            if (await SupportsSoapScan(Address))
                            {
                                DeviceTypes.Add(DeviceType.LJSoapScan);
                            }
                        }
                    }
                }
            }
        }

        private async Task<bool> SupportsSoapScan(string server)
        {
            var endpoint = "http://" + server + ":8289";
            using (new Logging(this))
            {
                SoapBase soap = new SoapBase(endpoint);
                Common.Serialization.WsDiscovery.Envelope m_Request = new Common.Serialization.WsDiscovery.Envelope()
                {
                    body = new Common.Serialization.WsDiscovery.Body()
                    {
                        GetScannerElements = new GetScannerElements()
                    }
                };

                try
                {
                    using (var resp = await soap.SoapPost(m_Request, Chimera.Common.Timeouts.LongTimeout))
                    {
                        if (resp != null && resp.StatusCode == 202)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing without an address. It fetches /eSCL/ScannerCapabilities through LEDMHelper
        /// and adds eSCL only when Version parses to at least 2.0 under the invariant culture. For
        /// example, "2.63" qualifies but "1.9" does not. A non-numeric version throws, and the
        /// exception is logged.
        /// </summary>
        public async Task CheckForEscl()
        {
            if (this.Address == null)
            {
                return;
            }

            using (new Logging(this))
            {
                Common.Serialization.LEDM.LEDMHelper ledmHelper = new Common.Serialization.LEDM.LEDMHelper(this.Address);

                try
                {
                    Common.Serialization.LEDM.ScannerCapabilitiesType escl = (Common.Serialization.LEDM.ScannerCapabilitiesType)(await ledmHelper.PerformLEDM("GET",
                                                                       typeof(Common.Serialization.LEDM.ScannerCapabilitiesType),
                                                                       null,
                                                                       null,
                                                                       "eSCL:eSclManifest",
                                                                       "ScannerCapabilities",
                                                                       "/eSCL/ScannerCapabilities",
                                                                       Chimera.Common.Timeouts.StandardTimeout,
                                                                       true
                                                                      ));

                    if (escl != null)
                    {
                        if (Convert.ToDouble(escl.Version, System.Globalization.CultureInfo.InvariantCulture) >= 2.0)
                        {
                            this.DeviceTypes.Add(DeviceType.eSCL);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }
    }
}
