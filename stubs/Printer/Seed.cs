// Stand-in printer (not a real device): the LEDM and CDM documents it starts with, at the paths the
// program's device services read (IXVEVO.Jarvis.DeviceSvcs.BaseCommunication.DeviceResourcePaths,
// and /ePrint/ePrintConfigDyn.xml named by 032's OwsWebContentVm). Elements are read by local name.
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
                    new XElement(Dd + "SerialNumber", PrinterStandIn.SerialNumber),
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
                        new XElement(Dd3 + "IPVersionConfig",
                            new XElement(Dd3 + "IPVersionSupport", "SupportsIPv4"),
                            new XElement(Dd3 + "IPConfig",
                                new XElement(Dd + "IPAddress", PrinterStandIn.Host),
                                new XElement(Dd + "SubnetMask", "255.0.0.0")))))).ToString();
            r["/ePrint/ePrintConfigDyn.xml"] = new XElement(Ep + "ePrintConfigDyn", Prefixes(Ep, "ep"),
                new XElement(Ep + "RegistrationState", "unregistered"),
                new XElement(Ep + "AllowUpgrade", "enabled")).ToString();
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
                    Service("com.hp.cdm.service.system.version.1", "identity", "/cdm/system/v1/identity"),
                    Service("com.hp.cdm.service.deviceProvisioning.version.1", "printerFingerprint", "/cdm/deviceProvisioning/v1/printerFingerprint"),
                    Service("com.hp.cdm.service.cloudServices.version.1", "postcard", "/cdm/cloudServices/v1/claim/postcard")),
            }.ToJsonString();
            r["/cdm/system/v1/identity"] = new JsonObject
            {
                ["version"] = "1.0.0",
                ["makeAndModel"] = new JsonObject { ["name"] = PrinterStandIn.MakeAndModel, ["family"] = "OfficeJet Stand-in" },
                ["serialNumber"] = PrinterStandIn.SerialNumber,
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
        }

        private static XAttribute[] Prefixes(XNamespace ns, string prefix) => new[]
        {
            new XAttribute(XNamespace.Xmlns + prefix, ns),
            new XAttribute(XNamespace.Xmlns + "dd", Dd),
        };

        private static XElement Tree(string type, string uri) =>
            new XElement(Ledm + "SupportedTree", new XElement(Dd + "ResourceURI", uri), new XElement(Dd + "ResourceType", type));

        private static JsonObject Service(string gun, string rel, string href) => new JsonObject
        {
            ["serviceGun"] = gun,
            ["links"] = new JsonArray(new JsonObject { ["rel"] = rel, ["href"] = href }),
        };
    }
}
