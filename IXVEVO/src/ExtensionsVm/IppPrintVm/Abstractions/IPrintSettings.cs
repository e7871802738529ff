using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.IppPrintVm.Abstractions
{
    /// <summary>
    /// The identifiers of the options chosen for a print job, as saved between jobs.
    /// </summary>
    public interface IPrintSettings
    {
        string ColorModeId { get; set; }

        string MediaSizeId { get; set; }

        string MediaTypeId { get; set; }

        string MediaSourceId { get; set; }

        string DuplexPrinting { get; set; }

        OrientationSupported OrientationId { get; set; }

        PrintQualitySupported PrintQualityId { get; set; }
    }

    /// <summary>
    /// The settings, printer capabilities and job type of the last print job, each saved and loaded
    /// under one of the PrintSettingsKeys.
    /// </summary>
    public interface ILastSelectedSettings
    {
        IPrintSettings LastPrintSettings { get; set; }

        PrinterCapabilites LastPrinterCapabilites { get; set; }

        PrintingJobType LastPrintJobType { get; set; }

        Task SaveLastSettings(string key);

        Task LoadLastSettings(string key);
    }

    /// <summary>
    /// An image to print and its preview.
    /// </summary>
    public interface IPrintImageItem
    {
        string ImagePath { get; set; }

        object BmpImageSource { get; set; }

        object WriteableImage { get; set; }
    }
}
