/*
 * Resets an ImageProcessSettings value to fixed defaults: colour mode, no cropping, and every
 * automatic correction off. Highlight is 255 and shadow 0, brightness and contrast are 0, gamma is
 * 1.8, there is no rotation or angle, and compression is low.
 */
namespace Chimera.ImageProcessing.DataModel
{
    public class ImageProcessSettingsModel
    {
            /// <summary>
            /// IPS is passed by ref, so the caller's own variable is changed even if
            /// ImageProcessSettings is a struct.
            /// </summary>
            public static void InitImageProcessSettings(ref ImageProcessSettings IPS)
            {
                IPS.ColorMode = Chimera.Scan.DataModel.ColorMode.Color;
                IPS.AutoColorMap = AutoColorMaps.CB;
                IPS.CropMethod = CropMethods.None;
                IPS.AutoOrient = false;
                IPS.AutoExpose = false;
                IPS.Straighten = false;
                IPS.BlankPageDetection = false;
                IPS.PageLift = false;
                IPS.Highlight = 255;
                IPS.Shadow = 0;
                IPS.Brightness = 0;
                IPS.Contrast = 0;
                IPS.Gamma = 1.8;
                IPS.Rotation = 0;
                IPS.Angle = 0;
                IPS.Compression = Chimera.Scan.DataModel.ScanCompression.Low;
            }
    }
}
