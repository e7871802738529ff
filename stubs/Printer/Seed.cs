// Stand-in printer (not a real device): the LEDM and CDM documents it starts with, at the paths the
// program's device services read (IXVEVO.Jarvis.DeviceSvcs.BaseCommunication.DeviceResourcePaths,
// and /ePrint/ePrintConfigDyn.xml named by IXVEVO's OwsWebContentVm). Elements are read by local name.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Stubs.Printer
{
    /// <summary>A supply as the printer reports it through LEDM, CDM and IPP.</summary>
    public sealed class Supply
    {
        public string Label { get; set; }
        public string Color { get; set; }
        public string Rgb { get; set; }
        public int Level { get; set; }
    }

    internal static class Seed
    {
        private static readonly XNamespace Ledm = "http://www.hp.com/schemas/imaging/con/ledm/2007/09/21";
        private static readonly XNamespace Dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";
        private static readonly XNamespace Dd3 = "http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06";
        private static readonly XNamespace Prdcfg = "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16";
        private static readonly XNamespace PrdInfo = "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05";
        private static readonly XNamespace Psdyn = "http://www.hp.com/schemas/imaging/con/ledm/productstatusdyn/2007/10/31";
        private static readonly XNamespace Ccdyn = "http://www.hp.com/schemas/imaging/con/ledm/consumableconfigdyn/2007/11/19";
        private static readonly XNamespace Iocfg = "http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2009/03/17";
        private static readonly XNamespace Ep = "http://www.hp.com/schemas/imaging/con/eprint/2010/04/30";
        private static readonly XNamespace Io = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30";
        private static readonly XNamespace Wifi = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26";

        /// <summary>The reports the printer prints on request (CDM reportId).</summary>
        public static readonly string[] Reports = { "printerStatus", "networkConfiguration", "printQuality", "wirelessTest", "webAccessReport", "pairingCode" };

        /// <summary>
        /// Every document gets fixed contents, apart from this device's serial number, UUID,
        /// address and supply list, whereas a real printer reports its own live state. Each
        /// document is stored as text once, so a later change to Supplies or to other device
        /// properties does not show in it unless other code rewrites that entry.
        /// </summary>
        public static void Fill(PrinterStandIn d)
        {
            var r = d.Resources;
            var version = new XElement(Dd + "Version", new XElement(Dd + "Revision", "SVN-IPG-LEDM.216"), new XElement(Dd + "Date", "2011-02-08"));
            r["/DevMgmt/ProductConfigDyn.xml"] = new XElement(Prdcfg + "ProductConfigDyn", Prefixes(Prdcfg, "prdcfgdyn2"), new XAttribute(XNamespace.Xmlns + "prdcfgdyn", PrdInfo),
                new XElement(PrdInfo + "ProductInformation",
                    new XElement(Dd + "MakeAndModel", PrinterStandIn.MakeAndModel),
                    new XElement(Dd + "Description", PrinterStandIn.ModelName),
                    new XElement(Dd + "ProductNumber", "STANDIN01"),
                    new XElement(Dd + "MakeAndModelFamily", "OfficeJet Stand-in"),
                    new XElement(Dd + "SerialNumber", d.DeviceSerialNumber),
                    new XElement(Dd + "UUID", d.Uuid.ToString()),
                    new XElement(Dd + "Version", new XElement(Dd + "Revision", "STANDIN_1.0"), new XElement(Dd + "Date", "2024-01-15"))),
                new XElement(Prdcfg + "ProductSettings",
                    new XElement(Dd + "DeviceLocation", ""),
                    new XElement(Dd + "DeviceLanguage", "en"),
                    new XElement(Dd + "CountryAndRegionName", "unitedStates"),
                    new XElement(Dd + "PasswordStatus", "notSet"))).ToString();
            r["/DevMgmt/ProductStatusDyn.xml"] = new XElement(Psdyn + "ProductStatusDyn", Prefixes(Psdyn, "psdyn"),
                version,
                new XElement(Psdyn + "Status", new XElement(Dd + "StatusCategory", "ready")),
                new XElement(Psdyn + "AlertTable", new XElement(Dd + "ModificationNumber", 1))).ToString();
            // Levels are taken from Supplies as they stand when Fill runs. Every cartridge is
            // reported in state ok, with its list index as its station.
            r["/DevMgmt/ConsumableConfigDyn.xml"] = new XElement(Ccdyn + "ConsumableConfigDyn", Prefixes(Ccdyn, "ccdyn"),
                version,
                d.Supplies.Select((s, i) => new XElement(Ccdyn + "ConsumableInfo",
                    new XElement(Dd + "ConsumableTypeEnum", "ink"),
                    new XElement(Dd + "ConsumableLabelCode", s.Label),
                    new XElement(Dd + "ConsumableStation", i),
                    new XElement(Dd + "MarkerColor", s.Color),
                    new XElement(Dd + "ConsumableState", "ok"),
                    new XElement(Dd + "ConsumablePercentageLevelRemaining", s.Level)))).ToString();
            r["/DevMgmt/IOConfigDyn.xml"] = new XElement(Iocfg + "IOConfigDyn", Prefixes(Iocfg, "iocfgdyn2"), new XAttribute(XNamespace.Xmlns + "io", Dd3),
                version,
                new XElement(Dd3 + "IOAdaptorConfig",
                    new XElement(Dd3 + "NetworkAdaptorConfig",
                        new XElement(Dd3 + "DeviceConnectivityPortType", "ethernet"),
                        new XElement(Dd + "MacAddress", "000000000000"),
                        new XElement(Dd3 + "IPVersionConfig",
                            new XElement(Dd3 + "IPVersionSupport", "SupportsIPv4"),
                            new XElement(Dd3 + "IPConfig",
                                new XElement(Dd + "IPAddress", d.IpAddress),
                                new XElement(Dd + "SubnetMask", "255.0.0.0")))))).ToString();
            r["/ePrint/ePrintConfigDyn.xml"] = new XElement(Ep + "ePrintConfigDyn", Prefixes(Ep, "ep"),
                new XElement(Ep + "RegistrationState", "unregistered"),
                new XElement(Ep + "RegistrationStateReason", "none"),
                new XElement(Ep + "PrinterID", ""),
                new XElement(Ep + "AllowUpgrade", "enabled")).ToString();
            r["/DevMgmt/NetAppsDyn.xml"] = Doc("NetAppsDyn",
                E("ProxyConfig", E("ProxySupport", "off"), E("ProxyServer", ""), E("ProxyPort", 0), E("ProxyUserName", ""), E("ProxyPassword", "")),
                E("BonjourServiceName", PrinterStandIn.ModelName + " [" + d.DeviceSerialNumber + "]"));
            r["/DevMgmt/ProductConfigCap.xml"] = Doc("ProductConfigCap",
                E("DeviceLanguageSupport", new[] { "en", "de", "fr", "es", "it" }.Select(l => E("DeviceLanguage", l))),
                E("CountryAndRegionSupport", new[] { "unitedStates", "unitedKingdom", "germany", "france", "spain", "italy" }.Select(c => E("CountryAndRegionName", c))),
                E("AutoOffTimeSupport", new[] { "twoHours", "fourHours", "eightHours", "never" }.Select(t => E("AutoOffTime", t))),
                E("CurrentAutoOffTime", "twoHours"),
                E("LanguageWriteAccess", "true"),
                E("CountryAndRegionWriteAccess", "true"));
            r["/DevMgmt/UsageDataCollectionSettings.xml"] = Doc("UsageDataCollectionSettings",
                E("UserConsent", "unknown"), E("DevicePurpose", "UNDEFINED"), E("NumberOfEmployeesMin", ""), E("NumberOfEmployeesMax", ""));
            r["/DevMgmt/ProductUsageDyn.xml"] = Doc("ProductUsageDyn", E("PrinterSubunit", E("UnenrolledImpressions", 0)));
            r["/OOBE/Status"] = Doc("OobeStatus",
                E("IOTPortalOnboardingState", "offNotSetup"), E("OwsSetupComplete", "false"), E("SwSetupComplete", "false"), E("IotActivated", "false"), E("OobeStage", "None"));
            r["/OOBE/DeviceInfo"] = Doc("DeviceInfo", E("LiveUIVersion", "1.0"));
            r["/FirmwareUpdate/WebFWUpdate/State"] = Doc("WebFWUpdateState", E("UpdateState", "idle"), E("UpdateType", "optional"));
            r["/FirmwareUpdate/WebFWUpdate/Config"] = Doc("WebFWUpdateConfig", E("AutomaticCheck", "enabled"), E("AutomaticUpdate", "disabled"), E("UpdateType", "optional"));
            r["/Calibration/State"] = Doc("Calibration", E("CalibrationState", "Idle"), E("AlignmentMode", "Scan"));
            r["/IoMgmt/InternetDiagnostics"] = Doc("InternetDiagnostics", E("DiagnosticsStatus", "notTested"), E("ResultAgeInSeconds", 0));
            r["/Gen2CloudService/Claim/Postcard"] = Doc("ClaimPostcard", E("Postcard", System.Convert.ToBase64String(d.Uuid.ToByteArray())));
            r["/IoMgmt/Adapters/Wifi0"] = Adapter("Wifi0", "on", new XElement(Io + "SupportedVariants",
                new[] { "802.11b", "802.11g", "802.11n", "802.11a" }.Select(v => new XElement(Wifi + "IEEE802.11Variant", v))));
            r["/IoMgmt/Adapters/Wifi1"] = Adapter("Wifi1", "off");
            // A fixed list of three networks, two of them sharing one SSID on different channels,
            // whereas a real printer lists the networks it can see. Each SSID is written as the
            // hexadecimal form of its UTF-8 bytes.
            r["/IoMgmt/Adapters/Wifi0/WifiNetworks"] = new XElement(Io + "WifiNetworks", new XAttribute(XNamespace.Xmlns + "io", Io), new XAttribute(XNamespace.Xmlns + "wifi", Wifi),
                Network("Home", 6, "aes", "wpa2Personal"),
                Network("Home", 36, "aes", "wpa2Personal"),
                Network("Cafe", 11, "none", "open")).ToString();
            r["/IoMgmt/Adapters/Wifi0/Profiles/Active"] = new XElement(Io + "Profile", new XAttribute(XNamespace.Xmlns + "io", Io), new XAttribute(XNamespace.Xmlns + "wifi", Wifi),
                new XElement(Io + "AdapterProfile", new XElement(Io + "WifiProfile",
                    new XElement(Wifi + "SSID", ""),
                    new XElement(Wifi + "CommunicationMode", "infrastructure"),
                    new XElement(Wifi + "EncryptionType", "none"),
                    new XElement(Wifi + "AuthenticationMode", "open")))).ToString();
            r["/DevMgmt/DiscoveryTree.xml"] = new XElement(Ledm + "DiscoveryTree", Prefixes(Ledm, "ledm"),
                version,
                Tree("ledm:hpLedmProductConfigDyn", "/DevMgmt/ProductConfigDyn.xml"),
                Tree("ledm:hpLedmProductStatusDyn", "/DevMgmt/ProductStatusDyn.xml"),
                Tree("ledm:hpLedmConsumableConfigDyn", "/DevMgmt/ConsumableConfigDyn.xml"),
                Tree("ledm:hpLedmIoConfigDyn", "/DevMgmt/IOConfigDyn.xml"),
                Tree("ledm:hpLedmEPrintConfigDyn", "/ePrint/ePrintConfigDyn.xml"),
                Tree("ledm:hpLedmScanJobManifest", "/Scan/ScanCaps"),
                Tree("eSCL:eSclManifest", "/eSCL/ScannerCapabilities")).ToString();

            r["/cdm/servicesDiscovery"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["services"] = new JsonArray(
                    Service("com.hp.cdm.service.system.version.1", ("identity", "/cdm/system/v1/identity"), ("constraints", "/cdm/system/v1/configuration/constraints")),
                    Service("com.hp.cdm.service.deviceProvisioning.version.1", ("printerFingerprint", "/cdm/deviceProvisioning/v1/printerFingerprint")),
                    Service("com.hp.cdm.service.cloudServices.version.1", ("postcard", "/cdm/cloudServices/v1/claim/postcard"),
                        ("avatarRegistration", "/cdm/cloudServices/v1/avatarRegistration"), ("iotPairing", "/cdm/cloudServices/v1/iotPairing")),
                    Service("com.hp.cdm.service.oobe.version.1", ("status", "/cdm/oobe/v1/status")),
                    Service("com.hp.cdm.service.firmwareUpdate.version.1", ("status", "/cdm/firmwareUpdate/v1/status"), ("check", "/cdm/firmwareUpdate/v1/check")),
                    Service("com.hp.cdm.service.report.version.1", ("reports", "/cdm/report/v1/reports"), ("print", "/cdm/report/v1/print")),
                    Service("com.hp.cdm.service.calibration.version.1", ("calibrate", "/cdm/calibration/v1/calibrate"))),
            }.ToJsonString();
            r["/cdm/system/v1/identity"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["makeAndModel"] = new JsonObject { ["name"] = PrinterStandIn.MakeAndModel, ["family"] = "OfficeJet Stand-in" },
                ["serialNumber"] = d.DeviceSerialNumber,
                ["productNumber"] = "STANDIN01",
                ["deviceUuid"] = d.Uuid.ToString(),
                ["firmwareVersion"] = "STANDIN_1.0",
                ["countryRegion"] = "US",
                ["language"] = "en",
            }.ToJsonString();
            r["/cdm/deviceProvisioning/v1/printerFingerprint"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["fingerprint"] = d.Uuid.ToString("N"),
            }.ToJsonString();
            r["/cdm/cloudServices/v1/claim/postcard"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["postcard"] = System.Convert.ToBase64String(d.Uuid.ToByteArray()),
                ["state"] = "unclaimed",
            }.ToJsonString();
            r["/cdm/system/v1/configuration/constraints"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["validators"] = new JsonArray(
                    new JsonObject { ["propertyPointer"] = "/language", ["options"] = new JsonArray("en", "de", "fr", "es", "it") },
                    new JsonObject { ["propertyPointer"] = "/countryRegion", ["options"] = new JsonArray("US", "GB", "DE", "FR", "ES", "IT") }),
            }.ToJsonString();
            r["/cdm/oobe/v1/status"] = new JsonObject
            {
                ["setupComplete"] = false,
                ["softwareSetupComplete"] = false,
                ["clientCoordination"] = "clientNone",
                ["allowsInternetDuringOobe"] = true,
                ["networkConfigCompleted"] = false,
            }.ToJsonString();
            r["/cdm/cloudServices/v1/iotPairing"] = new JsonObject
            {
                ["state"] = "notPaired",
                ["lastResult"] = "none",
                ["failureReason"] = "none",
                ["pairingCodeAvailability"] = "none",
                ["hideSkipPairingOnFrontPanel"] = false,
            }.ToJsonString();
            r["/cdm/cloudServices/v1/avatarRegistration"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["cloudServicesEnabled"] = "disabled",
                ["registration"] = new JsonObject { ["registrationState"] = "unregistered" },
            }.ToJsonString();
            r["/cdm/report/v1/reports"] = new JsonObject
            {
                ["reports"] = new JsonArray(Reports.Select(id => (JsonNode)new JsonObject { ["reportId"] = id }).ToArray()),
            }.ToJsonString();
            r["/cdm/firmwareUpdate/v1/status"] = new JsonObject
            {
                ["state"] = "idle",
                ["updateType"] = "optional",
                ["lastUpdateResult"] = "unknown",
                ["fromVersion"] = "STANDIN_1.0",
            }.ToJsonString();
            r["/cdm/firmwareUpdate/v1/check"] = new JsonObject
            {
                ["state"] = "idle",
                ["lastResult"] = "unknown",
                ["setupUpdateRequired"] = "no",
            }.ToJsonString();
        }

        private static XAttribute[] Prefixes(XNamespace ns, string prefix) => new[]
        {
            new XAttribute(XNamespace.Xmlns + prefix, ns),
            new XAttribute(XNamespace.Xmlns + "dd", Dd),
        };

        private static XElement Tree(string type, string uri) =>
            new XElement(Ledm + "SupportedTree", new XElement(Dd + "ResourceURI", uri), new XElement(Dd + "ResourceType", type));

        private static JsonObject Service(string gun, params (string Rel, string Href)[] links) => new JsonObject
        {
            ["serviceGun"] = gun,
            ["links"] = new JsonArray(links.Select(l => (JsonNode)new JsonObject { ["rel"] = l.Rel, ["href"] = l.Href }).ToArray()),
        };

        /// <summary>A document whose elements are all in the dictionaries namespace.</summary>
        private static string Doc(string root, params object[] content) =>
            new XElement(Dd + root, new XAttribute(XNamespace.Xmlns + "dd", Dd), content).ToString();

        private static XElement E(string name, params object[] content) => new XElement(Dd + name, content);

        private static string Adapter(string name, string power, params object[] content) =>
            new XElement(Io + "Adapter", new XAttribute(XNamespace.Xmlns + "io", Io), new XAttribute(XNamespace.Xmlns + "wifi", Wifi),
                new XElement(Io + "Name", name),
                new XElement(Io + "PowerState", power),
                new XElement(Io + "AdminDisabled", "false"),
                content).ToString();

        private static XElement Network(string ssid, int channel, string encryption, string authentication) =>
            new XElement(Io + "WifiNetwork",
                new XElement(Wifi + "SSID", System.Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(ssid))),
                new XElement(Wifi + "Channel", channel),
                new XElement(Wifi + "EncryptionType", encryption),
                new XElement(Wifi + "AuthenticationMode", authentication),
                new XElement(Wifi + "CommunicationMode", "infrastructure"));
    }
}
