/*
 * Gathers the printer resource addresses and content types as constants so the device services
 * share one spelling of each. LEDM and CDM entries are paths relative to the printer's address,
 * the CDM names ending in Gun are serviceGun values rather than paths, and the IPP entries give
 * the print path and its port. CdmHandler, for one, takes CdmServicesDiscovery,
 * CdmSecurityServiceGun and JsonContentType from here.
 */
namespace IXVEVO.Jarvis.DeviceSvcs.BaseCommunication
{
    /// <summary>
    /// Every resource of the printer that the device services read or write, in one place.
    /// LEDM resources are XML, CDM resources JSON; IPP requests are application/ipp.
    /// </summary>
    public static class DeviceResourcePaths
    {
        public const string LedmDiscoveryTree = "/DevMgmt/DiscoveryTree.xml";
        public const string LedmProductConfigDyn = "/DevMgmt/ProductConfigDyn.xml";
        public const string LedmProductStatusDyn = "/DevMgmt/ProductStatusDyn.xml";
        public const string LedmConsumableConfigDyn = "/DevMgmt/ConsumableConfigDyn.xml";
        public const string LedmIoConfigDyn = "/DevMgmt/IOConfigDyn.xml";
        /// <summary>
        /// Unlike the DevMgmt entries, the OOBE, Calibration, IoMgmt, Jobs, Gen2CloudService and
        /// FirmwareUpdate resources carry no .xml suffix, so each path must be used exactly as
        /// written.
        /// </summary>
        public const string LedmOobeStatus = "/OOBE/Status";
        public const string LedmOobeDeviceInfo = "/OOBE/DeviceInfo";
        public const string LedmProductConfigCap = "/DevMgmt/ProductConfigCap.xml";
        public const string LedmProductUsageDyn = "/DevMgmt/ProductUsageDyn.xml";
        public const string LedmUsageDataCollection = "/DevMgmt/UsageDataCollectionSettings.xml";
        public const string LedmCalibrationState = "/Calibration/State";
        public const string LedmInternetDiagnostics = "/IoMgmt/InternetDiagnostics";
        public const string LedmGen2ClaimPostcard = "/Gen2CloudService/Claim/Postcard";
        public const string LedmJobList = "/Jobs/JobList";
        public const string LedmFwUpdateConfig = "/FirmwareUpdate/WebFWUpdate/Config";
        public const string LedmFwUpdateState = "/FirmwareUpdate/WebFWUpdate/State";
        public const string LedmEPrintConfigDyn = "/ePrint/ePrintConfigDyn.xml";
        public const string LedmNetAppsDyn = "/DevMgmt/NetAppsDyn.xml";
        /// <summary>
        /// Wifi0 is the adapter whose networks and active profile the next two paths reach, while
        /// Wifi1 below is the adapter named for Wi-Fi Direct.
        /// </summary>
        public const string LedmWifiAdapter = "/IoMgmt/Adapters/Wifi0";
        public const string LedmWifiNetworks = "/IoMgmt/Adapters/Wifi0/WifiNetworks";
        public const string LedmWifiActiveProfile = "/IoMgmt/Adapters/Wifi0/Profiles/Active";
        public const string LedmWifiDirectAdapter = "/IoMgmt/Adapters/Wifi1";

        /// <summary>
        /// Reading this resource lists the CDM services the printer has, each with a serviceGun,
        /// and CdmHandler.IsServiceSupported searches that list for a match.
        /// </summary>
        public const string CdmServicesDiscovery = "/cdm/servicesDiscovery";
        /// <summary>
        /// Compared as an exact, case-sensitive string against the serviceGun of each discovered
        /// service, so the text must match the printer's own spelling.
        /// </summary>
        public const string CdmSecurityServiceGun = "com.hp.cdm.service.security.version.1";
        public const string CdmSetupStatus = "/cdm/oobe/v1/status";
        public const string CdmCloudServicesGun = "com.hp.cdm.service.cloudServices";
        public const string CdmTelemetryGun = "com.hp.cdm.service.telemetry";
        public const string CdmEventingGun = "com.hp.cdm.service.eventing";
        public const string CdmAvatarRegistration = "/cdm/cloudServices/v1/avatarRegistration";
        public const string CdmSystemConstraints = "/cdm/system/v1/configuration/constraints";
        public const string CdmCalibrate = "/cdm/calibration/v1/calibrate";
        public const string CdmIotPairing = "/cdm/cloudServices/v1/iotPairing";
        public const string CdmReports = "/cdm/report/v1/reports";
        public const string CdmReportPrint = "/cdm/report/v1/print";
        public const string CdmFirmwareUpdateStatus = "/cdm/firmwareUpdate/v1/status";
        public const string CdmFirmwareUpdateCheck = "/cdm/firmwareUpdate/v1/check";
        public const string CdmSystemIdentity = "/cdm/system/v1/identity";
        public const string CdmPrinterFingerprint = "/cdm/deviceProvisioning/v1/printerFingerprint";
        public const string CdmClaimPostcard = "/cdm/cloudServices/v1/claim/postcard";

        public const string IppPrinter = "/ipp/print";
        /// <summary>
        /// 631 is the port registered for IPP, and IppPrinter is the path requested on it.
        /// </summary>
        public const int IppPort = 631;

        /// <summary>
        /// Sent as the request content type; CdmHandler sends JsonContentType only when a request
        /// has a body, and no content type for a bodiless GET.
        /// </summary>
        public const string XmlContentType = "text/xml";
        public const string JsonContentType = "application/json";
        public const string IppContentType = "application/ipp";
    }
}
