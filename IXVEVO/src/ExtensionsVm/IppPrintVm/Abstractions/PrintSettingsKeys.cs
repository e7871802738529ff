namespace IXVEVO.ExtensionsVm.IppPrintVm.Abstractions
{
    /// <summary>
    /// String keys for print settings; the values are compared as plain text, so renaming one
    /// breaks any stored or passed settings that use the old value.
    /// </summary>
    public class PrintSettingsKeys
    {
        /*Job Types constant defined to avoid Model type checking in SDK and to willingly set Print type while
         *sending request to SDK for printTicket generation*/

        /// <summary>
        /// Type Key when job type is set to Print Photo
        /// </summary>
        public const string PrintSettingsPhotoKey = "PrintSettingsPhoto";

        /// <summary>
        /// Type Key when job type is set to Print Pdf
        /// </summary>
        public const string PrintSettingsPdfKey = "PrintSettingsPdf";

        /// <summary>
        /// Printer capabilities received from server
        /// </summary>
        public const string PrinterCapabilitesKey = "PrinterCapabilities";

        /// <summary>
        /// Unlike its neighbours this name has no "Key" suffix, but it is used the same way, as a
        /// settings key.
        /// </summary>
        public const string ChosenPhoto = "ChosenPhoto";

        /// <summary>
        /// Print job type Key
        /// </summary>
        public const string PrintJobTypeKey = "PrintingJobType";

        /// <summary>
        /// Key for a document path entry, beside the chosen photo key.
        /// </summary>
        public const string DocumentPath = "DocumentPath";

    }
}
