using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXVEVO.Jarvis.SwaggerSvcs.Portal
{
    // The portal's printer resources as the program reads them with JsonConvert: the property
    // names match the service's JSON names (snake case), letter case aside.

    /// <summary>
    /// A link of a portal resource: its relation (such as "device", "printer_info",
    /// "device_status", "ipp_endpoint") and address.
    /// </summary>
    public class Link
    {
        public string Rel { get; set; }

        public string Href { get; set; }
    }

    /// <summary>
    /// The printers that the signed-in user may use, with the links of the user's storage.
    /// </summary>
    public class AuthorizedPrinters
    {
        public string Version { get; set; }

        public List<Link> Links { get; set; }

        public List<AuthorizedPrinter> Printers { get; set; }
    }

    public class AuthorizedPrinter
    {
        /// <summary>The user's roles for the printer (owner, shared user).</summary>
        public List<string> Roles { get; set; }

        public ClaimedPrinter Ownership { get; set; }

        public ClaimedPrinterInfo Printer_info { get; set; }

        public ClaimedPrinterDeviceStatus Device_status { get; set; }

        public PrinterSolutions Pls { get; set; }

        public bool? supportsSmartSecurity { get; set; }

        public string deviceSecurityAssessmentResult { get; set; }

        /// <summary>The printer's awareness pages, by category (such as "print_anywhere").</summary>
        public List<Awareness> Awareness { get; set; }
    }

    public class Awareness
    {
        public string Category { get; set; }

        public string Url { get; set; }
    }

    public class PrinterSolutions
    {
        public ICollection<string> Solutions { get; set; }
    }

    /// <summary>
    /// A printer claimed by the user.
    /// </summary>
    public class ClaimedPrinter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Registration_status { get; set; }

        public bool Ink_capable { get; set; }

        public List<Link> Links { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClaimedPrinterInfoPreferredReleaseIntent
    {
        Prompt,
        SecureOnly
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClaimedPrinterInfoPrintOnTheGoSupport
    {
        Full
    }

    public class ClaimedPrinterInfoImages
    {
        /// <summary>Image addresses, smallest first.</summary>
        public ICollection<string> Image { get; set; }
    }

    public class ClaimedPrinterInfo
    {
        public string Printer_id { get; set; }

        public string Printer_uuid { get; set; }

        public string Serial_number { get; set; }

        public string Make_and_model { get; set; }

        public string Make_and_model_family { get; set; }

        public string Bonjour_name { get; set; }

        public ClaimedPrinterInfoImages Images { get; set; }

        public bool? Enabled { get; set; }

        public bool? OptimizedConnectivity { get; set; }

        public bool? RequireConnectivityOptimizationForPrint { get; set; }

        public bool? IsWFH { get; set; }

        public ClaimedPrinterInfoPreferredReleaseIntent? PreferredReleaseIntent { get; set; }

        public ClaimedPrinterInfoPrintOnTheGoSupport? PrintOnTheGoSupport { get; set; }

        public ICollection<string> Solutions { get; set; }

        public List<Link> Links { get; set; }
    }

    public class ClaimedPrinterDeviceStatus
    {
        public string Connection_state { get; set; }

        public string Printer_state { get; set; }

        public List<Link> Links { get; set; }
    }

    public class ClaimedPrinterDetailedStatus
    {
        public string last_poll_time { get; set; }
    }

    /// <summary>
    /// A device's state; its links lead to the printer's info and status.
    /// </summary>
    public class ClaimedPrinterState
    {
        public string sn_key { get; set; }

        public string claim_code { get; set; }

        public List<StateLink> links { get; set; }
    }

    public class StateLink
    {
        public string rel { get; set; }

        public string href { get; set; }
    }

    /// <summary>
    /// What a cloud printer supports and prints by default.
    /// </summary>
    public class ClaimedPrinterSettings
    {
        public PrintSupportedSettings print_supported_settings { get; set; }

        public PrintDefaultSettings print_default_settings { get; set; }
    }

    public class PrintSupportedSettings
    {
        public PrintQualities print_qualities { get; set; }

        public ColorOptions color_options { get; set; }

        public int? copies_supported { get; set; }

        public DocumentFormats document_format_supported { get; set; }

        public InputBins input_bins { get; set; }
    }

    /// <summary>
    /// The printer's trays: what each supports, and the default one.
    /// </summary>
    public class InputBins
    {
        public List<InputBin> input_bin { get; set; }

        public InputBinDefault input_bin_default { get; set; }
    }

    public class InputBin
    {
        public PlexSupported plex_supported { get; set; }
    }

    public class PlexSupported
    {
        public List<string> plex { get; set; }
    }

    public class InputBinDefault
    {
        public string input_bin_name { get; set; }

        public string plex_default { get; set; }

        public MediaCombination default_media_combination { get; set; }
    }

    public class MediaCombination
    {
        public string media_size_name { get; set; }

        public string media_size_type { get; set; }
    }

    public class PrintQualities
    {
        public ICollection<string> print_quality { get; set; }

        public override string ToString() => print_quality == null ? string.Empty : string.Join(",", print_quality);
    }

    public class ColorOptions
    {
        public ICollection<string> color_supported { get; set; }
    }

    public class DocumentFormats
    {
        public ICollection<string> document_format { get; set; }
    }

    public class PrintDefaultSettings
    {
        public string print_quality_default { get; set; }

        public string color_default { get; set; }

        public int? copies_default { get; set; }

        public InputBins input_bins { get; set; }
    }

    /// <summary>
    /// The links of the user's cloud storage.
    /// </summary>
    public class StorageLinks
    {
        public string version { get; set; }

        public List<CsLink> links { get; set; }
    }

    public class CsLink
    {
        public string rel { get; set; }

        public string href { get; set; }
    }

    /// <summary>
    /// What the cloud storage answers for a new file: the links to upload it and read it back.
    /// </summary>
    public class StorageFileLinks
    {
        public List<CsLink> links { get; set; }
    }

    /// <summary>
    /// A render or print job of the cloud service, as submitting or polling it answers.
    /// </summary>
    public class SubmittedJob
    {
        public CsJob job { get; set; }
    }

    public class CsJob
    {
        public string id { get; set; }

        /// <summary>Such as "DONE" or "ABORTED".</summary>
        public string status { get; set; }

        public List<CsLink> links { get; set; }

        public List<CsJobOutput> outputs { get; set; }

        public List<CsJobError> errors { get; set; }
    }

    public class CsJobOutput
    {
        public string mime_type { get; set; }

        public List<CsLink> links { get; set; }
    }

    public class CsJobError
    {
        public string code { get; set; }
    }
}
