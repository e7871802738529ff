/*
 * Holds one discovered scanner: its identity, the scan protocols it speaks, its flatbed/ADF/duplex
 * capabilities and a display description. CreateDevice fills a device from a discovery contract
 * through Init. Init parses mDNS IPP key=value records and service names, then WSD vendor
 * extensions and endpoints, into DeviceTypes and the capability flags. When that leaves no
 * protocol, or only WSScan, CreateDevice probes the device over HTTP: eSCL first, then REST scan,
 * then SOAP for names containing "laserjet". At most one protocol is added by probing. The
 * Description and Favorite setters raise change notifications for bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Chimera.Common;
using Chimera.Common.Serialization.LEDM;
using Chimera.Common.Serialization.SoapScan;
using Chimera.Common.Serialization.WsDiscovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;

namespace Chimera.Discovery.DataModel
{

    /// <summary>
    /// Payload for the Changed event, which the Description setter raises.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {

        public DiscoveredDevice Device { get; set; }
    };

    public class DiscoveredDevice : BindableBase
    {
        public enum DeviceType
        {
            RESTScan,
            WSScan,
            eSCL,
            eSCLSecure,
            LJSoapScan,
            Camera,
            WIA,
            Invalid,
        }

        /// <summary>
        /// When this static flag is true, InitMdnsProperties appends protocol and capability tags
        /// to Name, for example " eSCL F".
        /// </summary>
        public static bool ShowScanProtocols= false;

        private bool _favorite;

        public event DeviceChangedEventHandler Changed;
        private string _description = "";
        protected List<DeviceType> deviceTypes_ = new List<DeviceType>();

        public DiscoveredDevice()
        {
        }
        public DiscoveredDevice(DiscoveredDevice dd)
        {
            // Do a deep copy of a the given object.
            Name = dd.Name;
            Address = dd.Address;
            _description = dd.Description;
            _favorite = dd.Favorite;
            ServiceEndpoint = dd.ServiceEndpoint;

            SerialNumber = dd.SerialNumber;
            ID = dd.ID;
            DeviceTypes = dd.DeviceTypes;
            WFD = dd.WFD;
            WFD_ID = dd.WFD_ID;
            HasADF = dd.HasADF;
            HasFlatbed = dd.HasFlatbed;
            HasDuplex = dd.HasDuplex;
            DeviceImageUriString = dd.DeviceImageUriString;
            DeviceModelName = dd.DeviceModelName;
            NetworkName = dd.NetworkName;
        }

        /// <summary>
        /// Returns null when ddc is null or has no discovery address. Otherwise it returns a
        /// device, even if no protocol was found.
        /// </summary>
        public static async Task<DiscoveredDevice> CreateDevice(DeviceDataContract ddc)
        {
            if (ddc == null) return null;

            DiscoveredDevice created = null;
            if (!String.IsNullOrEmpty(ddc.Discovery.Address))
            {
                created = new DiscoveredDevice();
                created.Init(ddc);

                // Probing runs only when discovery records gave no protocol or gave WSScan alone.
                // The probes are tried in order, and the first success ends the search.
                if (created.DeviceTypes.Count == 0 || created.DeviceTypes.All(t => t == DeviceType.WSScan))
                {
                    if (await SupportsEscl(created.Address))
                    {
                        Logging.Write("CreateDevice : Device supports Escl");
                        created.DeviceTypes.Add(DeviceType.eSCL);
                    }
                    else if (await SupportsRestScan(created.Address))
                    {
                        created.DeviceTypes.Add(DeviceType.RESTScan);
                    }
                    else if (created.Name.ToLower().Contains("laserjet"))
                    {
                        Logging.Write("CreateDevice name contains laserjet");
                        if (await SupportsSoapScan(created.Address))
                        {
                            Logging.Write("CreateDevice : Device supports SoapScan");
                            created.DeviceTypes.Add(DeviceType.LJSoapScan);
                        }
                    }
                }
                
            }
            Logging.Write("ScanName : " + ddc.Discovery.Usb.ScanName);
                
            return created;
        }
        
        
        public void Init(DeviceDataContract ddc)
        {
            Name = ddc.DisplayName;
            Address = ddc.Discovery.Address;
            _favorite = false;
            SerialNumber = ddc.SerialNumber;
            ID = ddc.Uuid;
            DeviceImageUriString = ddc.DeviceImageSmall;
            DeviceModelName = ddc.ModelName;
            IsOnline = ddc.IsOnline;
            WFD = false;
            // Mdns
            Dictionary<string, string> ippProps = null;
            // Properties stay null when there are no IPP records, and InitMdnsProperties then
            // keeps the current capability flags.
            if (ddc.Discovery.MdnsIppProperties != null && ddc.Discovery.MdnsIppProperties.Any())
            {
                // Each entry is "key=value", for example "is=platen,adf", which gives key "is" and
                // value "platen,adf". Text after the first '=' is kept whole, so "a=b=c" stores "b=c".
                // An entry without '=' stores an empty value, and only the first of a repeated key
                // is kept.
                ippProps = new Dictionary<string, string>();
                foreach (var s in ddc.Discovery.MdnsIppProperties)
                {
                    var kv = s.Split(new[] {'='}, 2);
                    if (!ippProps.ContainsKey(kv[0]))
                        ippProps[kv[0]] = kv.Length > 1 ? kv[1] : "";
                }
            }

            InitMdnsProperties(ippProps, ddc.Discovery.MdnsServiceTypes);

            // WSD
            string wsdVendorExtServices = string.Join(' ', ddc.Discovery.WsdExtServiceTypes);
            InitWsdProperties(wsdVendorExtServices, ddc.Discovery.WsdServiceTypes);
        }
        public void InitWsdProperties(String wsdVendorExtServices, List<string> wsdServiceEndpoints)
        {
            // These are substring tests: any extension text containing "RESTScan" or "eSCL"
            // enables that type once.
            if (wsdVendorExtServices.Contains("RESTScan") && !DeviceTypes.Contains(DeviceType.RESTScan))
            {
                DeviceTypes.Add(DeviceType.RESTScan);
            }
            if (wsdVendorExtServices.Contains("eSCL") && !DeviceTypes.Contains(DeviceType.eSCL))
            {
                DeviceTypes.Add(DeviceType.eSCL);
            }


            foreach (var wsdServiceEndpoint in wsdServiceEndpoints)
            {
                if (wsdServiceEndpoint.Contains(":ScannerServiceType"))
                {
                    // An endpoint must split into exactly two parts on '='. An entry with no '='
                    // or with more than one '=' is skipped. When several scanner endpoints match,
                    // the last one wins.
                    var parsed = wsdServiceEndpoint.Split(new[] {'='});
                    if (parsed.Length == 2)
                    {
                        ServiceEndpoint = String.Format(@parsed[1]);
                        if (!DeviceTypes.Contains(DeviceType.WSScan))
                        {
                            DeviceTypes.Add(DeviceType.WSScan);
                        }
                    }
                }
            }
        }

        public void InitMdnsProperties(Dictionary<string, string> ippProps, List<string> serviceTypes)
        {
            if (ippProps != null)
            {
                // Each flag is set from the parsed IPP properties. The rules are in
                // SupportsFlatbed, SupportsFeeder and SupportsDuplex.
                HasFlatbed = SupportsFlatbed(ippProps);
                HasADF = SupportsFeeder(ippProps);
                HasDuplex = SupportsDuplex(ippProps);
            }

            foreach (var service in serviceTypes)
            {
                // The trailing dot keeps "_uscan." from matching "_uscans.", so plain and secure
                // eSCL are told apart.
                if (service.Contains("_uscan."))
                {
                    DeviceTypes.Add(DeviceType.eSCL);
                    if (ShowScanProtocols)
                        Name += " eSCL";
                }

                if (service.Contains("_uscans."))
                {
                    DeviceTypes.Add(DeviceType.eSCLSecure);
                    if (ShowScanProtocols)
                        Name += "(S)";
                }

                if (service.Contains("_scanner"))
                {
                    // Ports 8289 or 8989 in the service text, or "LaserJet" in the name
                    // (case-sensitive), select SOAP. Any other "_scanner" service is taken as
                    // REST.
                    if (service.Contains("/8289") || service.Contains("/8989") || Name.Contains("LaserJet"))
                    {
                        DeviceTypes.Add(DeviceType.LJSoapScan);
                        if (ShowScanProtocols)
                            Name += " SOAP";
                    }
                    else
                    {
                        DeviceTypes.Add(DeviceType.RESTScan);
                        if (ShowScanProtocols)
                            Name += " REST";
                    }
                }

                // This fallback runs inside the service loop, so it applies only when at least one
                // service type is listed.
                if (!HasFlatbed && !HasADF)
                {
                    // Bonjour IPP record for this device does not have the Flatbed/ADF value defined.
                    // Default to both flatbed and ADF supported, which is what a LJ M132,M230,8600 Currently has.
                    // Avoids the issue where the Bonjour IPP record parsing finds no Flatbed/ADF in the parsed FeaturesSupported parameters.
                    Logging.Write("Device " + Name + " bonjour record has no Flatbed/ADF information, defaulting to both");
                    HasFlatbed = true;
                    HasADF = true;
                }
            }

            // The tags are built from the final flags. Example: flatbed, ADF and duplex give "
            // FAD". D appears only after A, so a device without ADF never shows duplex.
            if (ShowScanProtocols)
            {
                Name += " ";
                if (HasFlatbed) Name += "F";
                if (HasADF)
                {
                    Name += "A";
                    if (HasDuplex)
                        Name += "D";
                }

            }
        }

        /// <summary>
        /// This uses property initializers, so Description passes through its setter and is cleaned
        /// and truncated again.
        /// </summary>
        public DiscoveredDevice Copy()
        {
            return new DiscoveredDevice()
            {
                Name = Name,
                Address = Address,
                Description = Description,
                Favorite = Favorite,
                ServiceEndpoint = ServiceEndpoint,
                SerialNumber = SerialNumber,
                ID = ID,
                DeviceTypes = DeviceTypes,
                WFD = WFD,
                WFD_ID = WFD_ID,
                HasADF = HasADF,
                HasFlatbed = HasFlatbed,
                HasDuplex = HasDuplex,
                DeviceImageUriString = DeviceImageUriString,
                DeviceModelName = DeviceModelName,
                NetworkName = NetworkName,
            };
        }

        /// <summary>
        /// GETs /eSCL/ScannerCapabilities and accepts only a reported Version of 2.4 or higher,
        /// parsed with invariant culture. Example: "2.5" passes and "2.0" fails. A missing or
        /// unparsable version, or any request error, gives false.
        /// </summary>
        private static async Task<bool> SupportsEscl(string address)
        {
            if (address == null)
                return false;
            
            var ledmHelper = new LEDMHelper(address);

            try
            {
                var capabilities =
                    (ScannerCapabilitiesType)
                    await
                        ledmHelper.PerformLEDM("GET", typeof(ScannerCapabilitiesType), null, null, "eSCL:eSclManifest",
                            "ScannerCapabilities",
                            "/eSCL/ScannerCapabilities", Timeouts.StandardTimeout, true);
                if (capabilities != null &&
                    (Convert.ToDouble(capabilities.Version, System.Globalization.CultureInfo.InvariantCulture) >= 2.4))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
            return false;
        }

        /// <summary>
        /// Any ScanCaps document returned from /Scan/ScanCaps counts as support, whatever its
        /// content.
        /// </summary>
        private static async Task<bool> SupportsRestScan(string address)
        {
            if (address == null)
                return false;

            var ledmHelper = new LEDMHelper(address);
            try
            {
                var capabilities =
                    (ScanCaps)
                    await
                        ledmHelper.PerformLEDM("GET", typeof(ScanCaps), null, null,
                            "ledm:hpLedmScanJobManifest", "ScanCaps",
                            "/Scan/ScanCaps", Timeouts.StandardTimeout, true);
                if (capabilities != null)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
            return false;
        }


        /// <summary>
        /// Posts an empty GetScannerElements SOAP request to port 8289 with the long timeout. Only
        /// HTTP status 202 counts as support; any exception gives false.
        /// </summary>
        private static async Task<bool> SupportsSoapScan(string server)
        {
            var soapBase = new SoapBase("http://" + server + ":8289");

            // create the body of the POST
            var envelope = new Envelope()
            {
                body = new Body()
                {
                    GetScannerElements = new GetScannerElements()
                    {
                    }
                }
            };

            // try/catch just in case it doesn't support this SOAP request.
            try
            {
                using (var response = await soapBase.SoapPost(envelope, Timeouts.LongTimeout))
                {
                    if (response != null && response.StatusCode == 202)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            return false;
        }

        #region public properties
        public string Name { get; set; } = "";
        public string Address { get; set; } = "";

        public List<DeviceType> DeviceTypes
        {
            get { return deviceTypes_; }
            set { deviceTypes_ = value; }

        }

        public string ServiceEndpoint { get; set; } = "";
        public string ID { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public String DeviceImageUriString { get; set; }
        public String DeviceModelName { get; set; }

        /// <summary>
        /// Flatbed, ADF and duplex default to true and stay true unless IPP properties are parsed.
        /// </summary>
        public bool HasFlatbed { get; set; } = true;
        public bool HasADF { get; set; } = true;
        public bool HasDuplex { get; set; } = true;

        public string Description
        {
            get { return _description; }
            set
            {
                // If the string only has "invalid" ASCII characters take it as empty string
                var allWhitespace = false; // Trim() only trims low ASCII
                // The loop looks for any character with code 33 or higher, that is, above space.
                // Despite its name, allWhitespace becomes true when such a character is found. A
                // value made only of spaces, tabs or control characters, such as " \t", is stored
                // as "".
                foreach (char c in value)  // Foreach over a string produces UTF-16 characters, which is what we want.
                    if (c >= 33)
                    {
                        allWhitespace = true;
                        break;
                    }
                if (!allWhitespace) value = "";
                _description = value;

                // Reduce very long description strings since:
                // most displays can only display so much and if the string is too long we may run out of memory.
                const int maxDescriptionLen = 100;
                // Descriptions are capped at 100 UTF-16 characters.
                if (_description.Length > maxDescriptionLen) {
                    int newLen = maxDescriptionLen;
                    if (Char.IsSurrogatePair(_description[maxDescriptionLen - 2], _description[maxDescriptionLen - 1])) {
                        ++newLen;
                    }
                    _description = _description.Substring(0, newLen);
                }

                // Changed is raised on every assignment, even when the value is unchanged, and is
                // followed by PropertyChanged.
                if (Changed != null)
                {
                    DeviceChangedEventArgs args = new DeviceChangedEventArgs { Device = this };
                    Changed(this, args);
                }
                OnPropertyChanged(@"Description");
            }
        }

        public bool Favorite
        {
            get { return _favorite; }
            set
            {
                // This setter does not compare with the old value, so PropertyChanged fires on
                // every assignment.
                _favorite = value;
                OnPropertyChanged(@"Favorite");
            }
        }

        public bool WFD { get; set; } = false;
        public String WFD_ID { get; set; } = null;

        /// <summary>
        /// Changes to IsOnline raise no notification, so bindings will not see them update.
        /// </summary>
        public bool IsOnline
        {
            get { return IsOnline_; }
            set
            {
                IsOnline_ = value;
            }
        }

        protected bool IsOnline_ = true;

        /// <summary>
        /// The base implementation does nothing and completes immediately. Subclasses can override
        /// it to re-query the device.
        /// </summary>
        public virtual Task Refresh()
        {
            return Task.FromResult(0); 
        }

        public string NetworkName { get; set; }

        #endregion

        // Device Types
        private static bool SupportsFlatbed(Dictionary<string, string> props)
        {
            // Flatbed needs "flatbed" equal to "T" exactly, or an "is" value containing "platen".
            // Example: "is=platen,adf" enables both flatbed and feeder.
            return props.ContainsKey("flatbed") && props["flatbed"] == "T" ||
                   props.ContainsKey("is") && props["is"].Contains("platen");
        }

        private static bool SupportsFeeder(Dictionary<string, string> props)
        {
            return props.ContainsKey("feeder") && props["feeder"] == "T" ||
                   props.ContainsKey("is") && props["is"].Contains("adf");
        }

        private static bool SupportsDuplex(Dictionary<string, string> props)
        {
            // Only "duplex" and "Duplex" are checked, and each value must be exactly "T".
            return props.ContainsKey("duplex") && props["duplex"] == "T" ||
                   props.ContainsKey("Duplex") && props["Duplex"] == "T";
        }

    }
}
