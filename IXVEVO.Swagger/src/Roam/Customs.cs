namespace IXVEVO.Roam
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Policy
    {
        [Newtonsoft.Json.JsonPropertyAttribute("createdTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CreatedTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("lastUpdatedTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LastUpdatedTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("groupId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GroupId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("hardQuotaLimit", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? HardQuotaLimit { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pplAccess", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PplAccess { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("guestAccess", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? GuestAccess { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("allowedPrintOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AllowedPrintOptions AllowedPrintOptions { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("quota", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Quota2 Quota { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("meteringPeriod", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MeteringPeriod { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("links", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Link> Links { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id { get; set; }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Printer
    {
        [Newtonsoft.Json.JsonPropertyAttribute("createdTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CreatedTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("lastUpdatedTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LastUpdatedTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("cloudId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CloudId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("modelName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ModelName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("modelNumber", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ModelNumber { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object Name { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("info", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object Info { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("beaconId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BeaconId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("guest", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Guest { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("accountId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AccountId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("icons", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Icons> Icons { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("uriSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> UriSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("cloudIppPrintUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CloudIppPrintUrl { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("links", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Link> Links { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("jobAccountingDataUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string JobAccountingDataUrl { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("jobAccountingDataSettingsUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string JobAccountingDataSettingsUrl { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printOnTheGoEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PrintOnTheGoEnabled { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("preferredReleaseIntent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreferredReleaseIntent { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("optimizedConnectivity", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? OptimizedConnectivity { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("supportsPull", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SupportsPull { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("supportsPush", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SupportsPush { get; set; }

    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PrinterResolutionDefault
    {
        [Newtonsoft.Json.JsonPropertyAttribute("crossFeedDirection", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CrossFeedDirection { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("feedDirection", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? FeedDirection { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("units", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Units { get; set; }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PrinterResolutionSupported
    {
        [Newtonsoft.Json.JsonPropertyAttribute("crossFeedDirection", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CrossFeedDirection { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("feedDirection", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? FeedDirection { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("units", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Units { get; set; }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Printer_Accounting_Status_Request
    {
        [Newtonsoft.Json.JsonPropertyAttribute("printerIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> PrinterIds { get; set; }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Printer_Capabilities
    {
        [Newtonsoft.Json.JsonPropertyAttribute("cloudId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CloudId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("lastUpdatedTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LastUpdatedTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("expirationTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ExpirationTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("documentFormatRequested", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object DocumentFormatRequested { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("colorSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ColorSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("compressionSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CompressionSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("copiesDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CopiesDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("copiesSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CopiesSupported CopiesSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("documentFormatDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DocumentFormatDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("documentFormatSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> DocumentFormatSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("epclVersionSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object EpclVersionSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("finishingsDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FinishingsDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("finishingsSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> FinishingsSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("identifyActionDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string IdentifyActionDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("identifyActionSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> IdentifyActionSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("jobImpressionsSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object JobImpressionsSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("jobKOctetsSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public JobKOctetsSupported JobKOctetsSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("jobMediaSheetsSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object JobMediaSheetsSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("mediaDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MediaDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("mediaSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> MediaSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("mediaTypeDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MediaTypeDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("mediaTypeSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object MediaTypeSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("multipleDocumentJobsSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? MultipleDocumentJobsSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("multipleOperationTimeOut", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? MultipleOperationTimeOut { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("operationsSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> OperationsSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("orientationRequestedDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string OrientationRequestedDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("orientationRequestedSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> OrientationRequestedSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("outputBinDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string OutputBinDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("outputBinSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> OutputBinSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("outputModeDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string OutputModeDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("outputModeSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> OutputModeSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pagesPerMinute", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? PagesPerMinute { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pagesPerMinuteColor", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? PagesPerMinuteColor { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pageRangesSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PageRangesSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pclmCompressionMethodPreferred", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> PclmCompressionMethodPreferred { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pclmRasterBackSide", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PclmRasterBackSide { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pclmStripHeightPreferred", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? PclmStripHeightPreferred { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pclmStripHeightSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<double> PclmStripHeightSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("pdlOverrideSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PdlOverrideSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printColorModeDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrintColorModeDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printColorModeSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> PrintColorModeSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printQualityDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrintQualityDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printQualitySupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> PrintQualitySupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerUuid", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterUuid { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerInfo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterInfo { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerLocation", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object PrinterLocation { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerMakeAndModel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterMakeAndModel { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerMoreInfo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object PrinterMoreInfo { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerResolutionDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PrinterResolutionDefault PrinterResolutionDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerResolutionSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<PrinterResolutionSupported> PrinterResolutionSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerURISupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> PrinterURISupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("referenceUriSchemesSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> ReferenceUriSchemesSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sidesDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SidesDefault { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sidesSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> SidesSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("uriAuthenticationSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> UriAuthenticationSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("uriSecuritySupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> UriSecuritySupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("preferredReleaseIntent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreferredReleaseIntent { get; set; }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Printer_Default_Capabilities
    {
        [Newtonsoft.Json.JsonPropertyAttribute("mediaSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> MediaSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printColorModeSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> PrintColorModeSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sidesSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> SidesSupported { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("preferredReleaseIntent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreferredReleaseIntent { get; set; }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Printer_Identify
    {
        [Newtonsoft.Json.JsonPropertyAttribute("printerId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("printerUri", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrinterUri { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("actions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Actions { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("message", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("preferredReleaseIntent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreferredReleaseIntent { get; set; }

    }
}
