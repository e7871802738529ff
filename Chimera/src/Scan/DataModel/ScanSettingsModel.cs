/*
 * Fills a ScanSettings with one fixed set of defaults: 300 resolution, color, AdfIfLoaded paper
 * source, simplex document scanning and low compression. File naming, enhancement and auto-heal
 * are on, while edge detection, orientation, multi-page, book scan and import flow are off.
 */
using Chimera.ImageProcessing.DataModel;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using System.Xml.Serialization;

namespace Chimera.Scan.DataModel
{
    public class ScanSettingsModel
    {
        /// <summary>
        /// UI Helper method
        /// </summary>
        static public void InitScanSettings(ref ScanSettings SS)
        {
            // Because SS is passed by ref, these assignments reach the caller's variable even if
            // ScanSettings is a value type. Every field here is overwritten, including
            // ProcessSettings, which gets a fresh ImageProcessSettings.
            SS.Resolution          = 300;
            SS.ScanColorMode       = ColorMode.Color;
            SS.PaperSource         = InputPaperSource.AdfIfLoaded;
            SS.ScanAdfFace         = ScanAdfFace.Simplex;
            SS.Content             = PageContent.Document;
            SS.Compression         = ScanCompression.Low;
            SS.DetectEdges         = false;
            SS.IsOrientationEnabled= false;
            SS.IsFileNamingEnabled = true;
            SS.IsEnhancementEnabled = true;
            SS.ProcessSettings = new ImageProcessSettings();
            SS.IsAutoHealEnabled = true;
            SS.IsMultiPageScan = false;
            SS.IsBookScan = false;
            SS.IsImportFlow = false;
            SS.FirstTimeAutoOrientSetToOff = true;
        }
    }
}
