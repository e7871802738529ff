/*
 * Lists output file types, each carrying a Display attribute with a label key ending in /Text;
 * Image carries the JPG key.
 */
using Chimera.Scan.DataModel;

namespace IXVEVO.ExtensionsVm.ScanCapture.ViewModels
{
    public enum FileType
    {
        [Display("FileTypePDF/Text")]
        BasicPDF,

        [Display("FileTypeJPG/Text")]
        Image,

        [Display("FileTypeSearchablePDF/Text")]
        SearchablePDF,

        [Display("FileTypeWordDocument/Text")]
        WordDocument,

        [Display("FileTypePlainText/Text")]
        PlainText,
    }
}
