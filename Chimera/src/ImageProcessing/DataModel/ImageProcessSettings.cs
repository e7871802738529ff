using Chimera.Scan.DataModel;

namespace Chimera.ImageProcessing.DataModel
{
    /// <summary>
    /// Colour map applied by automatic processing.
    /// </summary>
    public enum AutoColorMaps { CB };

    /// <summary>
    /// How the page is cropped after the scan.
    /// </summary>
    public enum CropMethods { None };

    /// <summary>
    /// Image processing applied to a scan; ImageProcessSettingsModel fills the defaults.
    /// </summary>
    public struct ImageProcessSettings
    {
        public ColorMode ColorMode;
        public AutoColorMaps AutoColorMap;
        public CropMethods CropMethod;
        public bool AutoOrient;
        public bool AutoExpose;
        public bool Straighten;
        public bool BlankPageDetection;
        public bool PageLift;
        public int Highlight;
        public int Shadow;
        public int Brightness;
        public int Contrast;
        public double Gamma;
        public int Rotation;
        public double Angle;
        public ScanCompression Compression;
    }
}
