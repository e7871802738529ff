using System.Collections.Generic;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// The pages a printer prints by itself (CDM report ids); a report id the printer names matches
    /// its value case aside.
    /// </summary>
    public enum InternalPrintPageType
    {
        Unknown,
        InternalPrintPage,
        Demo,
        DemoPage,
        PrinterStatus,
        NetworkConfiguration,
        PrintQuality,
        WirelessTest,
        Diagnostic,
        WebAccessReport,
        PairingCode,
        PenAlignment,
        CalibrationPage,
        CleaningLevelSelect,
        CleaningVerificationPage,
        PenCleaningLevel1,
        PenCleaningLevel2,
        PenCleaningLevel3,
        PenDiagnoticPage,
    }

    /// <summary>
    /// A page the printer can print: its id as the printer names it, and its type.
    /// </summary>
    public class ReportsInfo
    {
        public string Id { get; set; }

        public InternalPrintPageType InternalPrintPage { get; set; }

        public override string ToString()
        {
            return $"{Id} ({InternalPrintPage})";
        }
    }

    /// <summary>
    /// The state of a job on the printer (LEDM Job JobState).
    /// </summary>
    public enum FWJobState
    {
        Unknown,
        Processing,
        Complete,
        Incomplete,
        Paused,
        Canceled,
        Cancelled,
        Aborted,
        ServiceRequested,
        InputMediaMissingError,
        InputMediaIncorrectError,
        JobFailedError,
    }

    /// <summary>
    /// A kind of job on the printer (LEDM Job JobCategory). Id is the printer's own internal and
    /// diagnostic print jobs (reports, alignment, cleaning).
    /// </summary>
    public enum FWJobCategory
    {
        Id,
        Print,
        Scan,
        Copy,
        Fax,
    }

    /// <summary>
    /// What a printer offers for a print job (IPP printer attributes).
    /// </summary>
    public class PrinterCapabilites
    {
        public List<string> MediaSizesSupported { get; set; }
        public List<string> MediaTypesSupported { get; set; }
        public List<string> MediaSourcesSupported { get; set; }
        public List<string> ColorModesSupported { get; set; }
        public List<string> DocFormatSupported { get; set; }
        public List<string> PrintQualitiesSupported { get; set; }
        public string CopiesSupported { get; set; }
        public ushort Copies { get; set; }
        public string ColorMode { get; set; }
    }
}
