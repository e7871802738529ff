using System;
using IXVEVO.Jarvis.Logger;
using System.Threading.Tasks;
using PCLStorage;
using System.IO;
using IXVEVO.Jarvis.Storage;
using Chimera.Scan.DataModel;
using Chimera.APIHelper;
using Chimera.ViewModels.Analytics;

namespace Chimera.ImageProcessing
{
    /// <summary>
    /// ImageProcessingModel -  Supports any operation on an image where it has xforms, key crop, measurements, processing, etc
    /// Written in the integer pixel domain 
    /// </summary>
    public class ImageProcessingModel
    {
        // current pixel processing methods originated from Chimera Windows.  Working on convert code as needed
        // to work within PCL and IOS and Android

        private static ImageProcessingModel _instance = null;

        /// <summary>
        /// Once set to true, this stays true for the life of this instance.
        /// </summary>
        private bool _useFastStraightenForAllDisplayRendering = false;
        private WorkingImage _displayOriginalImg;
        private double _displayOriginalImgScale = 1.0;

        private WorkingImage _displayImageBaseImg;
        private WorkingImage _displayImageImg;
        /// <summary>
        /// This lock is static, so auto processing is serialized across all instances and callers.
        /// </summary>
        private static AsyncLock _processLock = new AsyncLock();

        private string _TestFilename;
        private Xform _xform;

        /// <summary>
        /// These are written by DownsampleImage and read by the caller immediately after.
        /// </summary>
        private int _downsampleWidth;
        private int _downsampleHeight;

        public Rect ThumbnailSize { get; set; } = new Rect(0, 0, 50, 50);
        public Rect DisplaySize { get; set; } = new Rect(0, 0, 100, 100);


        private ImageProcessingModel()
        {

            Init();
        }

        /// <summary>
        /// Init replaces the cached display images and the Xform. It does not reset the loaded
        /// original, its scale or the straighten flag.
        /// </summary>
        public void Init()
        {
            _displayImageBaseImg = new WorkingImage();
            _displayImageImg = new WorkingImage();
            _xform = new Xform();
        }

        /// <summary>
        /// Create a new instance of the ImageProcessingModel
        /// </summary>
        public static ImageProcessingModel Instance
        {
            get
            {
                // The instance is created lazily. Assigning null through the setter makes the next
                // get create a fresh one.
                if (_instance == null)
                {
                    _instance = new ImageProcessingModel();
                }
                return _instance;
            }

            set
            {
                _instance = value;
            }
        }


        public bool Mock { get; set; }
        public bool DisplayAsBitmap { get; set; }


        public string TestFilename
        {
            get
            {
                return _TestFilename;
            }

            set
            {
                _TestFilename = value;
                // The name is forwarded to the Xform so it sees the same test file.
                if (_xform != null) { _xform.TestFilename = _TestFilename; }
            }
        }

        public ScanCompression OutputCompression { get; set; }

        public async Task UpdateOriginalSize(CapturedImage image)
        {
            // Mock mode sets fixed dimensions and resolution without touching any file.
            if (Mock)
            {
                image.OriginalFile.Width = 1700;
                image.Width = 1700;

                image.OriginalFile.Height = 2200;
                image.Height = 2200;

                image.Resolution = 200;

                image.CropRect = new Rect(0, 0, 1700, 2200);
            }
            else
            {
                WorkingImage wImg = await LoadWorkingImage(image.OriginalFile.Filename, true);
                image.OriginalFile.Width = wImg.Width;
                image.Width = wImg.Width;

                image.OriginalFile.Height = wImg.Height;
                image.Height = wImg.Height;

                // A resolution of 0 from the file means none was recorded, so the existing
                // resolution is kept.
                if (wImg.Resolution != 0)
                {
                    image.Resolution = wImg.Resolution;
                }

                // Measuring the original resets the crop to the full frame, discarding any earlier
                // crop.
                image.CropRect = new Rect(0, 0, wImg.Width, wImg.Height);
            }
        }

        public async Task<bool> RenderThumbnail(CapturedImage image, bool isInitialThumbnail)
        {
            using (new Logging(this))
            {
                if (Mock)
                {
                    SetMockSize(image);
                    return true;
                }

                bool successful = true;
                WorkingImage baseImg = null;
                try
                {
                    string finalThumbFile = image.ThumbFile.Filename;

                    // make the necessary first render baseline, and save to the baseline file
                    if (!image._thumbXforms._FileBaseCreated || image.Angle != image._thumbXforms._Angle || image.Brightness != image._thumbXforms._Brightness || image.Contrast != image._thumbXforms._Contrast || image.Inverted != image._thumbXforms._Inverted || image.AutoOrient != image._thumbXforms._AutoOrient || !image.CropRect.IsEqual(image._thumbXforms._CropRect))
                    {
                        image._thumbXforms._Angle = image.Angle;
                        image._thumbXforms._CropRect = new Rect(image.CropRect);
                        image._thumbXforms._Brightness = image.Brightness;
                        image._thumbXforms._Contrast = image.Contrast;
                        image._thumbXforms._Inverted = image.Inverted;
                        image._thumbXforms._AutoOrient = image.AutoOrient;

                        // Without load-time downsampling, the target is twice the thumbnail size.
                        // It is then clamped so it never exceeds the original.
                        int desiredWidth = BitmapImage.CanDownsample ? ThumbnailSize.Width : ThumbnailSize.Width * 2;
                        int desiredHeight = BitmapImage.CanDownsample ? ThumbnailSize.Height : ThumbnailSize.Height * 2;

                        if (desiredWidth > image.Width) desiredWidth = image.Width;
                        if (desiredHeight > image.Height) desiredHeight = image.Height;

                        // The first thumbnail takes a shortcut. It downsamples the original
                        // straight to the base file and copies it as the final thumbnail, ignoring
                        // crop, angle, tone, inversion and rotation. _FileBaseCreated stays false,
                        // so the next call builds the real base.
                        if (isInitialThumbnail && BitmapImage.CanDownsample)
                        {
                            await DownsampleImage(image.OriginalFilename, image._ThumbBaseFilename, desiredWidth, desiredHeight, ScanCompression.Low, 100);
                            await CopyFile(image._ThumbBaseFilename, finalThumbFile);

                            // DownsampleImage leaves the resulting size in these fields, so they
                            // must be read right after that call.
                            image._ThumbFile.Width = _downsampleWidth;
                            image._ThumbFile.Height = _downsampleHeight;
                            return successful;
                        }

                        double outScale = 1.0;
                        Rect cRect = new Rect(image.CropRectUpright);

                        if (!cRect.IsEqual(new Rect(0, 0, image.Width, image.Height)) || image.Angle != 0)
                        {
                            baseImg = await LoadWorkingImage(image.OriginalFilename);

                            // The image is scaled down first when the crop is larger than needed.
                            // The crop rect is scaled by the same factor so it still addresses the
                            // scaled pixels.
                            double scale = _xform.CalcScaleFactor(cRect.Width, cRect.Height, desiredWidth, desiredHeight, true);
                            if (scale < 1.0)
                            {
                                WorkingImage scaledImg = new WorkingImage();
                                Rect sRect = new Rect(0, 0, baseImg.Width * scale, baseImg.Height * scale);
                                _xform.Resample(baseImg, scaledImg, sRect, false, true, ref outScale);

                                baseImg = scaledImg;
                                cRect.Scale(scale);
                            }
                            WorkingImage angleImg = new WorkingImage();
                            _xform.CropStraighten(baseImg, angleImg, cRect, image.Angle, _useFastStraightenForAllDisplayRendering);
                            baseImg = angleImg;
                        }
                        else
                        {
                            baseImg = await LoadWorkingImage(image.OriginalFilename, false, desiredWidth, desiredHeight);

                            WorkingImage sampledImg = new WorkingImage();
                            Rect sRect = new Rect(0, 0, desiredWidth, desiredHeight);
                            _xform.Resample(baseImg, sampledImg, sRect, false, true, ref outScale);
                            baseImg = sampledImg;
                        }

                        _TestFilename = image._ThumbBaseFilename;
                        await SaveWorkingImage(baseImg, _TestFilename, ScanCompression.Low, 100);

                        if (image.Brightness != 0 || image.Contrast != 0)
                        {
                            byte[] lut = new byte[256];
                            _xform.CreateLUT(baseImg, image.Brightness, image.Contrast, ref lut);
                            _xform.ApplyLut(baseImg, lut);
                        }

                        if (image.Inverted)
                        {
                            _xform.Invert(baseImg);
                        }

                        await SaveWorkingImage(baseImg, image._ThumbBaseFilename, ScanCompression.Low, 100);

                        image._thumbXforms._FileBaseCreated = true;
                    }

                    // When the base was not rebuilt, the cached base file is reloaded so only
                    // rotation is redone.
                    baseImg = baseImg ?? await LoadWorkingImage(image._ThumbBaseFilename);

                    // save a benchmark of the rotation so we know when we have to regen an image due to rotation
                    image._thumbXforms._Rotation = image.Rotation;

                    // Rotation is applied after the cached base, so changing only rotation never
                    // rebuilds the base.
                    if (image.Rotation != 0)
                    {
                        // apply required rotation for a display image that is unique from its base image
                        WorkingImage rotImg = new WorkingImage();
                        _xform.Rotate(baseImg, rotImg, image.Rotation);
                        baseImg = rotImg;
                    }

                    await SaveWorkingImage(baseImg, finalThumbFile, ScanCompression.Low, 100);

                    image._ThumbFile.Width = baseImg.Width;
                    image._ThumbFile.Height = baseImg.Height;

                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    successful = false;
                }
                return successful;
            }
        }

        public async Task<bool> RenderThumbnailFromDisplay(CapturedImage image)
        {
            using (new Logging(this))
            {
                if (Mock)
                {
                    SetMockSize(image);
                    return true;
                }

                bool successful = true;
                try
                {
                    string finalThumbFile = image.ThumbFile.Filename;

                    // always start from the DisplayBase file
                    WorkingImage baseImg = await LoadWorkingImage(image._DisplayBaseFilename, false, ThumbnailSize.Width, ThumbnailSize.Height);

                    double outScale = 1.0;
                    WorkingImage sampledImg = new WorkingImage();

                    _xform.Resample(baseImg, sampledImg, ThumbnailSize, false, true, ref outScale);
                    baseImg = sampledImg;

                    await SaveWorkingImage(baseImg, image._ThumbBaseFilename, ScanCompression.Low, 100);
                    // Marks the thumbnail base as built, so RenderThumbnail reuses the file
                    // written here.
                    image._thumbXforms._FileBaseCreated = true;

                    WorkingImage displayImg = baseImg;

                    if (image.Rotation != 0)
                    {
                        // apply required rotation for a display image that is unique from its base image
                        WorkingImage rotImg = new WorkingImage();
                        _xform.Rotate(displayImg, rotImg, image.Rotation);
                        displayImg = rotImg;
                        image._thumbXforms._Rotation = image.Rotation;
                    }

                    await SaveWorkingImage(displayImg, finalThumbFile, ScanCompression.Low, 100);

                    image._ThumbFile.Width = displayImg.Width;
                    image._ThumbFile.Height = displayImg.Height;

                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    successful = false;
                }
                return successful;
            }
        }

        /// <summary>
        /// Does the rendering allow CanRenderThumbnailFromDisplay
        /// </summary>
        public bool CanRenderThumbnailFromDisplay => ThumbnailSize.Width < DisplaySize.Width && ThumbnailSize.Height < DisplaySize.Height;

        //
        // This method explicitly loads the original, rotates,etc, preps the object is ready for To__Display and other operations on the image
        // Can only be called when operating on an image marked active for display in the UI
        //
        public async Task<bool> PrepDisplayImage(CapturedImage image, bool useDoubleSize = false)
        {
            // When not rendering as bitmap, nothing is loaded and success is reported.
            if (!DisplayAsBitmap)
                return true;

            using (new Logging(this))
            {
                try
                {
                    Logging.Write("Load Original Image  {0}", image.OriginalFilename);

                    int desiredWidth = DisplaySize.Width;
                    int desiredHeight = DisplaySize.Height;

                    // Double size loads at the original's full dimensions instead of the display
                    // size.
                    if (useDoubleSize)
                    {
                        desiredWidth = image.Width;
                        desiredHeight = image.Height;
                    }
                    _displayOriginalImg = await LoadWorkingImage(image.OriginalFilename, false, desiredWidth, desiredHeight);
                    // This is the ratio of the full original height to the loaded height, e.g.
                    // 2200 / 1100 = 2. Crop mode uses it to map render scale back to original
                    // pixels.
                    _displayOriginalImgScale = (double)image.Height / (double)_displayOriginalImg.Height;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return (false);
                }
            }
            return true;
        }

        // a more descriptive getter
        public WorkingImage DisplayImage => _displayImageImg;
        public WorkingImage OriginalImage => _displayOriginalImg;


        /// <summary>
        /// For any rotation other than 0 or 180, the mock display size is swapped to portrait or
        /// landscape.
        /// </summary>
        private void SetMockSize(CapturedImage image)
        {
            // rotated 90 degrees
            if (image.Rotation == 0 || image.Rotation == 180)
            {
                image._DisplayFile.Width = DisplaySize.Width;
                image._DisplayFile.Height = DisplaySize.Height;
            }
            else
            {
                image._DisplayFile.Width = DisplaySize.Height;
                image._DisplayFile.Height = DisplaySize.Width;
            }
        }

        /// <summary>
        /// Full size render of a displayable image of the original for PDF documents only.  Much smaller than an original
        /// and the result of a flow that promises the EXACT same crop, angle, brighteness and contrast
        /// need to respect the 1.0 rises for downsizing filters
        /// </summary>
        public async Task<bool> RenderDisplayFile(CapturedImage image)
        {
            using (new Logging(this))
            {
                if (Mock)
                {
                    SetMockSize(image);
                    return true;
                }

                // sorry for pasting the requirements of RenderCropModeDisplayImage at the top of this method
                if (DisplayAsBitmap) throw new Exception("DisplayAsBitmap is not allowed for RenderDisplayFile");

                bool successful = true;
                WorkingImage baseImg = null;
                try
                {
                    // if the params for crop, straighten or bright and contrast have changed since the last image rendering, need to update the baseline files.
                    if (!image._displayXforms._FileBaseCreated || image.Angle != image._displayXforms._Angle || image.Brightness != image._displayXforms._Brightness || image.Contrast != image._displayXforms._Contrast || !image.CropRect.IsEqual(image._displayXforms._CropRect))
                    {
                        image._displayXforms._CropRect = new Rect(image.CropRect);
                        image._displayXforms._Angle = image.Angle;
                        image._displayXforms._Brightness = image.Brightness;
                        image._displayXforms._Contrast = image.Contrast;

                        baseImg = await LoadWorkingImage(image.OriginalFilename);
                        double outScale = 1.0;
                        Rect cRect = new Rect(image.CropRectUpright);

                        // we scaled the bitmap to the screen size but we have to render to the original scan size for zoom and pan
                        // render by downscaling, then cropstraightening then upscaling to match the screen (or zoom) size
                        if (!cRect.IsEqual(new Rect(0, 0, image.Width, image.Height)) || image.Angle != 0)
                        {
                            // Same downscale-then-crop-straighten order as the thumbnail. The crop
                            // rect is scaled with the image so the two stay in the same
                            // coordinates.
                            double scale = _xform.CalcScaleFactor(cRect.Width, cRect.Height, DisplaySize.Width, DisplaySize.Height, true);
                            if (scale < 1.0)
                            {
                                WorkingImage scaledImg = new WorkingImage();
                                Rect sRect = new Rect(0, 0, baseImg.Width * scale, baseImg.Height * scale);
                                _xform.Resample(baseImg, scaledImg, sRect, true, true, ref outScale);

                                baseImg = scaledImg;
                                cRect.Scale(scale);
                            }
                            WorkingImage angleImg = new WorkingImage();
                            _xform.CropStraighten(baseImg, angleImg, cRect, image.Angle, _useFastStraightenForAllDisplayRendering);
                            baseImg = angleImg;
                        }
                        else
                        {
                            WorkingImage sampledImg = new WorkingImage();
                            Rect sRect = new Rect(0, 0, DisplaySize.Width, DisplaySize.Height);
                            _xform.Resample(baseImg, sampledImg, sRect, true, true, ref outScale);
                            baseImg = sampledImg;
                        }

                        // apply brightness and contrast ( which is already applied through gamma to the thumbnail since it is derived from the base image.
                        // so only apply if the angle has changed
                        if (image.Brightness != 0 || image.Contrast != 0)
                        {
                            byte[] lut = new byte[256];
                            _xform.CreateLUT(baseImg, image.Brightness, image.Contrast, ref lut);
                            _xform.ApplyLut(baseImg, lut);
                        }

                        await SaveWorkingImage(baseImg, image._DisplayBaseFilename, ScanCompression.Low, 100);

                        image._displayXforms._FileBaseCreated = true;
                    }

                    // A cached base file is reused when none of the baked settings changed.
                    baseImg = baseImg ?? await LoadWorkingImage(image._DisplayBaseFilename);

                    // save a benchmark of the rotation so we know when we have to regen an image due to rotation
                    image._displayXforms._Rotation = image.Rotation;
                    image._displayXforms._Inverted = image.Inverted;

                    if (image.Rotation != 0)
                    {
                        // apply required rotation for a display image that is unique from its base image
                        WorkingImage rotImg = new WorkingImage();
                        _xform.Rotate(baseImg, rotImg, image.Rotation);
                        baseImg = rotImg;
                    }

                    // Inversion is applied after rotation to the per-call copy, so toggling it
                    // does not rebuild the base.
                    if (image.Inverted)
                    {
                        // apply required invsert for a display image that is unique from its base image
                        _xform.Invert(baseImg);
                    }

                    await SaveWorkingImage(baseImg, image._DisplayFile.Filename, ScanCompression.Low, 100);

                    image._DisplayFile.Width = baseImg.Width;
                    image._DisplayFile.Height = baseImg.Height;

                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    successful = false;
                }
                return successful;
            }
        }

        /// <summary>
        /// Supports rotation, crop, cropped straightening, brightness and contrast, built on the RenderTransformTranslate retrieved from Baking (we still haven no idea if this
        /// really needs to be a smaller bitmap than the onscreen 800x1000 max)
        /// </summary>
        public bool RenderCropModeDisplayImage(CapturedImage image)
        {
            // WARNING - This Gen1 code is reluctant to be moved to portable code without a detailed analysis of the trickiness in the 
            // existing algorithm.  It is not PCL legal (uses kernels for cropstraighten) but it can run locally on all mobile polatfroms today.

            using (new Logging(this))
            {
                if (Mock)
                {
                    SetMockSize(image);
                    
                    // Mock crop mode reports a fixed half scale and no offset, so callers have
                    // numbers to work with.
                    image.DisplayRectScale = 0.5;
                    image.DisplayRectOffset = new Rect(0, 0, 0, 0);
                    return (true);
                }

                // sorry for pasting the requirements of RenderCropModeDisplayImage at the top of this method
                if (!DisplayAsBitmap) throw new Exception("DisplayAsBitmap is required for CropMode");

                bool successful = true;
                try
                {
                    // If the base is already cached, the viewport size carries over from the
                    // previous render's _displayImageImg.
                    int finalDisplayWidth = _displayImageImg.Width;
                    int finalDisplayHeight = _displayImageImg.Height;

                    // In crop mode, if the base img needs to be regenerated, generate a 40% larger image to allow zooming in and panning without a refresh

                    if (!image._displayXforms._BitmapBaseCreated)
                    {
                        // The margin is 10% of the mean display dimension. For an 800x1000 display
                        // it is (800+1000)/2*0.10 = 90, so the image is rendered into 710x910 and
                        // the viewport is the image size plus 90.
                        int increasedDisplaysize = (int)((DisplaySize.dWidth + DisplaySize.dHeight) / 2.0 * 0.10);
                        WorkingImage baseImg = new WorkingImage();
                        int W = DisplaySize.Width - increasedDisplaysize;
                        int H = DisplaySize.Height - increasedDisplaysize;

                        // For 90 and 270 degree rotation the target is swapped before rotating.
                        // Rendered as (Height-margin)x(Width-margin), it comes out
                        // (Width-margin)x(Height-margin) after the quarter turn, matching the
                        // display orientation.
                        if (image.Rotation == 90 || image.Rotation == 270)
                        {
                            H = W;
                            W = DisplaySize.Height - increasedDisplaysize;
                        }

                        // render at 90% + 40% = 90
                        double outScale = 1.0;
                        _xform.Resample(_displayOriginalImg, baseImg, new Rect(0, 0, W, H), false, false, ref outScale);
                        // Dividing by the load ratio turns the resample scale into one relative to
                        // the full size original. The crop rect lives in that space. For example,
                        // 0.9 on an image loaded at half size gives 0.45.
                        outScale = outScale / _displayOriginalImgScale;

                        // Rotate the baseImg first so the cropping will work for large cropping proportions
                        if (image.Rotation != 0)
                        {
                            WorkingImage baseRotImg = new WorkingImage();
                            _xform.Rotate(baseImg, baseRotImg, image.Rotation);
                            baseImg = baseRotImg;
                        }

                        // apply brightness and contrast (no crop needed to avoid showing a dark filled border)
                        if (image.Brightness != 0 || image.Contrast != 0)
                        {
                            byte[] lut = new byte[256];
                            _xform.CreateLUT(baseImg, image.Brightness, image.Contrast, ref lut);
                            _xform.ApplyLut(baseImg, lut);
                        }

                        // create a viewport that fits inside the displayable area
                        finalDisplayWidth = baseImg.Width + increasedDisplaysize;
                        finalDisplayHeight = baseImg.Height + increasedDisplaysize;

                        // save the renderout scale or us to convert the crop rect to unzoomed coordinates
                        image.DisplayRectScale = outScale;

                        // now Offset the image so it looks natural when rotated but keeps it at the same height and width.
                        // for the purpose of touch, I want the object centered but I also want to make explicit 
                        int dxOffset = (finalDisplayWidth - baseImg.Width) / 2;
                        int dyOffset = (finalDisplayHeight - baseImg.Height) / 2;
                        image.DisplayRectOffset = new Rect(dxOffset, dyOffset, 0, 0);
                        _displayImageBaseImg.Copy(baseImg);

                        // now compare the base crop against what is supportable, then do that (can happen due to explicit view restore)
                        Rect maxRect = new Rect(dxOffset * -1, dyOffset * -1, finalDisplayWidth, finalDisplayHeight);
                        maxRect.Scale(1.0 / outScale);
                        if (image.CropRect.dLeft < maxRect.dLeft) { image.CropRect.dLeft = maxRect.dLeft; }
                        if (image.CropRect.dTop < maxRect.dTop) { image.CropRect.Top = maxRect.Top; }
                        if (image.CropRect.dRight > maxRect.dRight) { image.CropRect.dRight = maxRect.dRight; }
                        if (image.CropRect.dBottom > maxRect.dBottom) { image.CropRect.dBottom = maxRect.dBottom; }
                        // SetCropRect is called with the clamped rect so the image applies its own
                        // handling of a crop change.
                        image.SetCropRect(image.CropRect);

                        image._displayXforms._BitmapBaseCreated = true;
                    }

                    WorkingImage lastImg = null;

                    lastImg = _displayImageBaseImg;

                    WorkingImage workImg = new WorkingImage(lastImg);
                    
                    // We cannot cache this intermediate data due to the feedback loop 
                    if (image.Angle != 0)
                    {
                        WorkingImage angleImg = new WorkingImage();
                        bool usedSplineMethod = false;

                        _xform.FastStraighten(workImg, angleImg, image.Angle, out usedSplineMethod);

                        // Once FastStraighten reports it fell back to the spline method, the flag
                        // is set. Later crop-straightens for thumbnails and display files use the
                        // fast path too. Nothing in this class clears it, not even Init.
                        if (!_useFastStraightenForAllDisplayRendering & usedSplineMethod)
                        {
                            _useFastStraightenForAllDisplayRendering = true;
                        }
                        workImg = angleImg;
                    }

                    // crop - doing this as 2 operations
                    WorkingImage croppedImg = new WorkingImage();
                    // The straightened image is center-cropped back to the viewport size, so the
                    // output size is independent of the angle.
                    _xform.CenterCrop(workImg, croppedImg, new Rect(0, 0, finalDisplayWidth, finalDisplayHeight));
                    workImg = croppedImg;

                    _displayImageImg.Copy(workImg);

                    // pass this info back like a thumbnail for the processing to use everywhere else
                    image._DisplayFile.Width = finalDisplayWidth;
                    image._DisplayFile.Height = finalDisplayHeight;

                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    successful = false;
                }
                return successful;
            }
        }

        public bool RenderExposureModeDisplayImage(CapturedImage image)
        {
            // WARNING - This Gen1 code is reluctant to be moved to portable code without a detailed analysis of the trickiness in the 
            // existing algorithm.  It is not PCL legal (uses kernels for cropstraighten) but it can run locally on all mobile polatfroms today.

            using (new Logging(this))
            {
                if (Mock)
                {
                    SetMockSize(image);
                    return (true);
                }

                // sorry for pasting the requirements of RenderCropModeDisplayImage at the top of this method
                if (!DisplayAsBitmap) throw new Exception("DisplayAsBitmap is required for ExposureMode");

                bool successful = true;
                try
                {
                    int finalDisplayWidth = _displayImageImg.Width;
                    int finalDisplayHeight = _displayImageImg.Height;

                    // Same shared flag as crop mode. The cached base here holds crop, straighten
                    // and rotation but no tone.
                    if (!image._displayXforms._BitmapBaseCreated)
                    {
                        WorkingImage baseImg = new WorkingImage();

                        // The double size is for auto processing, more accuracy.
                        // going from 380x500 to 1000x1500
                        int W = DisplaySize.Width * 2;
                        int H = DisplaySize.Height * 2;

                        int origW = image.Width;
                        int origH = image.Height;

                        // For a quarter turn, both the target and the original dimensions are
                        // swapped, so the size comparison below is made in the rotated
                        // orientation.
                        if (image.Rotation == 90 || image.Rotation == 270)
                        {
                            H = W;
                            W = DisplaySize.Height * 2;
                            origH = origW;
                            origW = image.Height;
                        }

                        Rect cRect = new Rect(image.CropRectUpright);

                        bool needsCrop = !cRect.IsEqual(new Rect(0, 0, image.Width, image.Height));

                        // Auto processing on the thumbnail on small images no sense double scanning
                        if ((W > origW && H > origH) || (needsCrop && cRect.Height <= (3507)))
                        {
                            W = origW;
                            H = origH;
                        }
                        // render at 90% + 40% = 90
                        double outScale = 1.0;
                        _xform.Resample(_displayOriginalImg, baseImg, new Rect(0, 0, W, H), false, false, ref outScale);

                        // we scaled the bitmap to the screen size but we have to render to the original scan size for zoom and pan
                        // render by downscaling, then cropstraightening then upscaling to match the screen (or zoom) size
                        if (needsCrop || image.Angle != 0)
                        {
                            // The crop rect is scaled by the same factor Resample reported, so it
                            // addresses pixels in the resampled image.
                            cRect.Scale(outScale);
                            WorkingImage workImg = new WorkingImage();
                            _xform.CropStraighten(baseImg, workImg, cRect, image.Angle, false);
                            baseImg = workImg;
                        }

                        // Rotate the baseImg first so the cropping will work for large cropping proportions
                        if (image.Rotation != 0)
                        {
                            WorkingImage workRotImg = new WorkingImage();
                            _xform.Rotate(baseImg, workRotImg, image.Rotation);
                            baseImg = workRotImg;
                        }

                        // create a viewport that fits inside the displayable area
                        finalDisplayWidth = baseImg.Width;
                        finalDisplayHeight = baseImg.Height;

                        _displayImageBaseImg.Copy(baseImg);
                        image._displayXforms._BitmapBaseCreated = true;

                    }

                    // Tone is applied to a fresh copy of the cached base on every call. This keeps
                    // repeated slider changes from compounding.
                    WorkingImage img = new WorkingImage(_displayImageBaseImg);

                    // apply brightness and contrast (no crop needed to avoid showing a dark filled border)
                    if (image.Brightness != 0 || image.Contrast != 0)
                    {
                        byte[] lut = new byte[256];
                        _xform.CreateLUT(img, image.Brightness, image.Contrast, ref lut);
                        _xform.ApplyLut(img, lut);
                    }

                    _displayImageImg.Copy(img);

                    // pass this info back like a thumbnail for the processing to use everywhere else
                    image._DisplayFile.Width = finalDisplayWidth;
                    image._DisplayFile.Height = finalDisplayHeight;

                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    successful = false;
                }
                return successful;
            }
        }



      

        /// <summary>
        /// Clear the crop mode render
        /// </summary>
        public void ClearDisplayImage()
        {
        }


        /// <summary>
        /// Does the metadata on the image dictate a render or a simple copy of the original to _OutputFile when saving a highly compatible image
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private bool NoRenderNeeded(CapturedImage image)
        {
            // The original is copied byte for byte only when nothing would change it. Medium or
            // High compression always forces a re-encode.
            Rect cRect = new Rect(image.CropRectUpright);
            return (cRect.IsEqual(new Rect(0, 0, image.Width,image.Height)) && image.Angle == 0 && image.Brightness == 0 && image.Contrast == 0 && image.Rotation == 0 && !image.Inverted && OutputCompression == ScanCompression.Low);
        }

        private bool Cropped(CapturedImage image)
        {
            Rect cRect = new Rect(image.CropRectUpright);
            return (cRect.Width != image.Width || cRect.Height != image.Height);
        }

        private bool Straightened(CapturedImage image)
        {
            Rect cRect = new Rect(image.CropRectUpright);
            return ( image.Angle != 0);
        }

        private bool BrightnessChanged(CapturedImage image)
        {
            return (image.Brightness != 0);
        }

        private bool ContrastChanged(CapturedImage image)
        {
            return (image.Contrast != 0);
        }

        public async Task<bool> RenderOutputImage(CapturedImage image, string OutputFilename)
        {
            using (new Logging(this))
            {
                bool result = true;

                try
                {
                    if (NoRenderNeeded(image))
                    {
                        // On the copy path, the result is CopyFile's own success flag.
                        result = await CopyFile(image.OriginalFilename, OutputFilename);
                    }
                    else
                    {
                        WorkingImage baseImg = await LoadWorkingImage(image.OriginalFilename);

                        Rect cRect = new Rect(image.CropRectUpright);

                        // render by crop, straighten
                        if (!cRect.IsEqual(new Rect(0, 0, image.Width, image.Height)) || image.Angle != 0)
                        {
                            WorkingImage angleImg = new WorkingImage();
                            _xform.CropStraighten(baseImg, angleImg, cRect, image.Angle, false);
                            baseImg = angleImg;
                        }

                        // apply brightness and contrast ( which is already applied through gamma to the thumbnail since it is derived from the base image.
                        // so only apply if the angle has changed
                        if (image.Brightness != 0 || image.Contrast != 0)
                        {
                            byte[] lut = new byte[256];
                            _xform.CreateLUT(baseImg, image.Brightness, image.Contrast, ref lut);
                            _xform.ApplyLut(baseImg, lut);
                        }

                        if (image.Inverted)
                        {
                            // apply required invsert for a display image that is unique from its base image
                            _xform.Invert(baseImg);
                        }

                        if (image.Rotation != 0)
                        {
                            // apply required rotation for a display image that is unique from its base image
                            WorkingImage rotImg = new WorkingImage();
                            _xform.Rotate(baseImg, rotImg, image.Rotation);
                            baseImg = rotImg;
                        }

                        // Only the final output uses the chosen compression and the image's
                        // quality guess. Intermediates are always saved at Low with 100.
                        await SaveWorkingImage(baseImg, OutputFilename, OutputCompression, image.BestGuessQFactor);
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    result = false;
                }
                return (result);
            }
        }
        /// <summary>
        /// This method autodeskews as appropriate for the metadata set on the CapturedImage.  
        /// </summary>
        public async Task ApplyAutoProcessing(CapturedImage image,System.Threading.CancellationTokenSource cts)
        {
            using (new Logging(this))
            {
                try
                {
                    if (!cts.IsCancellationRequested)
                    {
                        if (image.AutoDeskew)
                        {
                            // The crop rect is captured before waiting on the lock and is passed
                            // to CropStraighten together with the detected angle.
                            Rect cRect = new Rect(image.CropRectUpright);
                            // Each auto step takes the static lock separately and rechecks
                            // cancellation once it holds it, since waiting for the lock can
                            // outlast a cancel. Each step overwrites the original file, so the
                            // next step loads the previous step's output. The order deskew,
                            // orient, tone therefore matters.
                            using (await _processLock.LockAsync())
                            {
                                if (!cts.IsCancellationRequested)
                                {
                                    WorkingImage baseImg = await LoadWorkingImage(image.OriginalFilename);
                                    double angle = _xform.AutoDeskew(baseImg).Result;
                                    // AutoDeskew returning exactly 20 is logged to analytics as 20
                                    // and then discarded, so no straightening is applied. Any
                                    // other result is logged as 0 and applied if nonzero.
                                    if (angle == 20)
                                    {
                                        DataAcquisitionHelper.UpdateAutoProcessingResults("AutoDeskew", 20);
                                        angle = 0;
                                    }
                                    else
                                        DataAcquisitionHelper.UpdateAutoProcessingResults("AutoDeskew", 0);

                                    // apply the deskew angle
                                    if (angle != 0)
                                    {
                                        WorkingImage straightImg = new WorkingImage();
                                        _xform.CropStraighten(baseImg, straightImg, cRect, angle, false);
                                        await SaveWorkingImage(straightImg, image.OriginalFilename, ScanCompression.Low, 100);
                                        straightImg.Clear();
                                        straightImg = null;
                                    }

                                    baseImg.Clear();
                                    baseImg = null;
                                }
                                else
                                    Logging.Write("Cancelled AutoDeskew for File - {0}",image.OriginalFilename);
                            }
                        }

                        if (image.AutoOrient)
                        {
                            using (await _processLock.LockAsync())
                            {
                                if (!cts.IsCancellationRequested)
                                {
                                    WorkingImage baseImg = await LoadWorkingImage(image.OriginalFilename);
                                    int angle = _xform.AutoOrient(baseImg).Result;
                                    switch (angle)
                                    {
                                        case 0:
                                        case 90:
                                        case 180:
                                        case 270:
                                            DataAcquisitionHelper.UpdateAutoProcessingResults("AutoRotate", 0);
                                            break;
                                        // Any angle that is not a quarter turn is logged as 360
                                        // minus the angle and then dropped. For example, 45 is
                                        // logged as 315 and the file is left unrotated. Only 90,
                                        // 180 and 270 ever rotate the file.
                                        default:
                                            DataAcquisitionHelper.UpdateAutoProcessingResults("AutoRotate", 360 - angle);
                                            angle = 0;
                                            break;

                                    }
                                    if (angle != 0)
                                    {
                                        WorkingImage straightImg = new WorkingImage();
                                        _xform.Rotate(baseImg, straightImg, angle);
                                        baseImg = straightImg;
                                        await SaveWorkingImage(baseImg, image.OriginalFilename, ScanCompression.Low, 100);
                                        straightImg.Clear();
                                        straightImg = null;
                                    }
                                    baseImg.Clear();
                                    baseImg = null;
                                }
                                else
                                    Logging.Write("Cancelled AutoOrient for File - {0}",image.OriginalFilename);
                            }
                        }

                        if (image.AutoExpose)
                        {
                            using (await _processLock.LockAsync())
                            {
                                if (!cts.IsCancellationRequested)
                                {
                                    WorkingImage baseImg = await LoadWorkingImage(image.OriginalFilename);
                                        byte[] dataArray = await _xform.AutoTone(baseImg);

                                        // An empty array from AutoTone means no edit was made.
                                        // That is logged as -1 and the original is left untouched.
                                        if (dataArray.Length>0)
                                        {
                                            // The toned pixels replace only Data. Width, height
                                            // and resolution are copied from the source, so
                                            // AutoTone must return an array laid out for the same
                                            // dimensions.
                                            WorkingImage tonedImg = new WorkingImage();
                                            DataAcquisitionHelper.UpdateAutoProcessingResults("AutoBrightness", 0);

                                            tonedImg.Height = baseImg.Height;
                                            tonedImg.Width = baseImg.Width;
                                            tonedImg.Resolution = baseImg.Resolution;
                                            tonedImg.Data = dataArray;
                                            await SaveWorkingImage(tonedImg, image.OriginalFilename, ScanCompression.Low, 100);
                                            tonedImg.Clear();
                                            tonedImg = null;
                                        }
                                        else
                                        {
                                            // if no edits, set the auto process value to negative to show that it was pressed but unsuccessful
                                            DataAcquisitionHelper.UpdateAutoProcessingResults("AutoBrightness", -1);
                                        }

                                    baseImg.Clear();
                                    baseImg = null;

                                }
                                else
                                    Logging.Write("Cancelled AutoExpose for File - {0}",image.OriginalFilename);
                            }
                        }
                    }
                    else
                      Logging.Write("Cancelled AutoProcessing");


                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

            }
        }
        /// <summary>
        /// Load a  bitmap, then convert it to a WorkingImage ( making the data split and values
        /// </summary>
        private async Task<WorkingImage> LoadWorkingImage(string filename, bool determineDimensionsOnly = false, int desiredWidth = 0, int desiredHeight = 0)
        {
            using (new Logging(this))
            {
                WorkingImage wImg = new WorkingImage();
                using (IBitmapImage bmp = new BitmapImage(filename, desiredWidth, desiredHeight))
                {
                    // Only the header is read when the caller asks for dimensions only and the
                    // platform supports it. Otherwise the full pixel array is decoded.
                    if (determineDimensionsOnly && BitmapImage.CanDetermineSize)
                    {
                        await bmp.GetBoundariesOnly();
                    }
                    else
                    {
                        await bmp.ToPixelArrayAsync();
                    }
                    wImg.Width = bmp.Width;
                    wImg.Height = bmp.Height;
                    wImg.Resolution = bmp.Resolution;
                    wImg.Data = bmp.Data;
                }
                return wImg;
            }
        }

        /// <summary>
        /// Save a WorkingImage by converting it to a BitmapImage (dumping data components into a single array, saving and disposing.
        /// </summary>
        private async Task SaveWorkingImage(WorkingImage Img, string filename, ScanCompression outputCompression = ScanCompression.Low, int bestGuessQFactor = 100)
        {
            using (new Logging(this))
            {
                using (BitmapImage bmp = new BitmapImage(filename,Img.Width,Img.Height))
                {
                    bmp.Width = Img.Width;
                    bmp.Height = Img.Height;
                    bmp.Resolution = Img.Resolution;
                    bmp.Data = Img.Data;
                    bmp.Compression = MapScanCompressionToOutputCompression(outputCompression, bestGuessQFactor);
                    await bmp.SaveFile();
                }
            }
        }

        private async Task DownsampleImage(string sourceFile, string destFile, int width, int height, ScanCompression outputCompression = ScanCompression.Low, int bestGuessQFactor = 100)
        {
            using (new Logging(this))
            {
                // The requested width and height are passed to the decoder. The actual output size
                // is read back afterwards.
                using (BitmapImage bmp = new BitmapImage(sourceFile,width,height))
                {
                    bmp.Compression = MapScanCompressionToOutputCompression(outputCompression, bestGuessQFactor);
                    await bmp.DownsampleImage(destFile);
                    _downsampleWidth = bmp.Width;
                    _downsampleHeight = bmp.Height;
                }
            }
        }
        

        private async Task RemoveFile(string filename)
        {
            try
            {
                // An empty name is skipped, and delete failures are only logged.
                if (filename.Length > 0)
                {
                    Logging.Write("Remove File {0}", filename);
                    IFile filein = await FileSystem.Current.GetFileFromPathAsync(filename);
                    if (filein != null)
                    {
                        await filein.DeleteAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        public async Task<bool> CopyFile(string srcPath, string dstPath)
        {
            using (new Logging(this))
            {
                try
                {
                    IFile srcFile = await FileSystem.Current.GetFileFromPathAsync(srcPath);

                    string directorypath = Path.GetDirectoryName(dstPath);
                    IFolder DestFolder = await FileSystem.Current.GetFolderFromPathAsync(directorypath);
                    // An existing destination file is replaced.
                    IFile dstFile = await DestFolder.CreateFileAsync(Path.GetFileName(dstPath), CreationCollisionOption.ReplaceExisting);

                    using (var sSrc = await srcFile.OpenAsync(PCLStorage.FileAccess.Read))
                    using (var sDest = await dstFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                    {
                        await sSrc.CopyToAsync(sDest);
                        await sDest.FlushAsync();
                    }
                }
                catch (IOException iox)
                {
                    Logging.WriteException(iox);
                    return false;
                }
                catch (OutOfMemoryException omx)
                {
                    Logging.WriteException(omx);
                    return false;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Low keeps the quality factor, Medium takes two thirds of it and High one third, using
        /// integer division. 100 gives 100, 66 and 33. Multiplying before dividing keeps more
        /// precision, e.g. 5*2/3 = 3 versus 5/3*2 = 2.
        /// </summary>
        private static int MapScanCompressionToOutputCompression(ScanCompression compression, int bestGuessQFactor)
        {
            int outputCompression = bestGuessQFactor;
            switch (compression)
            {
                case ScanCompression.Medium:
                    outputCompression = bestGuessQFactor*2/3;
                    break;    
                case ScanCompression.High:
                    outputCompression = bestGuessQFactor/3;
                    break;
            }
            Logging.Write("Compression {0}, bestGuessQFactor {1}, resultant compress {2}", compression, bestGuessQFactor, outputCompression);
            return outputCompression;
        }
    }
}
