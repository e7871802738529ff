/*
 * Lists compression levels, each carrying a Display attribute with its label key.
 */
using Chimera.Scan.DataModel;

namespace IXVEVO.ExtensionsVm.ScanCapture.ViewModels
{
    public enum FileCompression
    {
        [Display("CompressionNone")]
        None,

        [Display("CompressionLow")]
        Low,

        [Display("CompressionMedium")]
        Medium,

        [Display("CompressionHigh")]
        High
    }
}
