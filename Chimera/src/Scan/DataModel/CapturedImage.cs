/*
 * Represents one scanned page: its original image file, derived display and thumbnail files, and
 * the user's edit settings, raising property-change notifications through BindableBase. Rendering
 * is delegated to the shared ImageProcessingModel instance, which receives the image itself and
 * writes to the paths GenerateFileNames derives from the basename under JobFolder.
 * DisplayRendering and ThumbnailRendering choose which backing ViewableFile is copied into the
 * single active file object that DisplayFile or ThumbFile returns, so callers render first and
 * then read those properties. The crop rectangle is stored in upright coordinates and is mapped
 * through the current rotation whenever it is read or written.
 */
namespace Chimera.Scan.DataModel
{
    using Chimera.Common;
    using Chimera.ImageProcessing;
    using global::Common;
    using IXVEVO.Jarvis.Logger;
    using PCLStorage;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Runtime.CompilerServices;

    public class CapturedImage : BindableBase
    {
        public bool ZoomFileCreated
        {
            get;
            set;
        }

        /// <summary>
        /// Shared placeholder path for the initial thumb, display and original renditions; when it
        /// is empty, InitImageData points the thumbnail at the original image instead.
        /// </summary>
        static public String BlankFilename = "";
        /// <summary>
        /// Shared by all instances; GenerateFileNames creates a .display subfolder under this path
        /// in local storage for every image's derived files.
        /// </summary>
        static public String JobFolder
        {
            get; set;
        } = "";
        private bool _Selected          = false;
        private bool _Editing           = false;
        private PageContent _PageContent= PageContent.Document;
        private ColorMode _ColorMode = ColorMode.Color;
        private int _Width    = 1;
        private int _Height   = 1;
        private int _Resolution;
        private String _OriginalFilename = "";
        private ViewableFile _OriginalFile = null;

        // Main Image
        private ViewableFile _ActiveDisplayFile = new ViewableFile();
        private ViewableFile _displayFile = null;
        /// <summary>
        /// Used by CropRectDisplay to map image pixels to screen position: screen = image *
        /// DisplayRectScale + DisplayRectOffset.
        /// </summary>
        public double DisplayRectScale { get; set; } = 1.0;
        public Rect DisplayRectOffset { get; set; } = new Rect(0, 0, 1, 1);
        public String _DisplayBaseFilename = "";
        public String _TestFilename;
        public ViewableXforms _displayXforms = new ViewableXforms();

        // Thumbnail Rendering
        private ViewableFile _ActiveThumbFile = new ViewableFile();
        private ViewableFile _thumbFile = null;
        public String _ThumbBaseFilename = "";
        public ViewableXforms _thumbXforms = new ViewableXforms();

        /// <summary>
        /// Defaults to 100; set by the IFile constructor and carried over by Copy.
        /// </summary>
        private int _bestGuessQFactor = 100;
        private String _Basename = "";
        private double _Angle = 0.0;
        /// <summary>
        /// Kept in upright (unrotated) image coordinates; CropRect and CropRectDisplay rotate it on
        /// read and unrotate on write.
        /// </summary>
        private Rect _CropRect = new Rect();

        private ImageRendering _DisplayRendering = ImageRendering.Original;
        private ImageRendering _ThumbnailRendering = ImageRendering.Original;
        private int _Rotation = 0;
        private bool _Inverted = false;
        private int _Brightness = 0;
        private int _Contrast = 0;
        private bool _AutoExpose = false;
        private bool _AutoOrient = false;
        private bool _AutoDeskew = false;
        private int _Midtone = 0;
        private bool _cropMode = false;
        private bool _exposureMode = false;
        private ImageProcessingModel _ImageProcessingModel;

        /// <summary>
        /// Selects the backing file for DisplayFile and ThumbFile. DisplayFile has no case for
        /// Blank and keeps its previous contents, while ThumbFile treats Blank like Thumb.
        /// </summary>
        public enum ImageRendering
        {
            Original,
            Thumb,
            Display,
            Blank
        }

        public CapturedImage()
        {
            InitData();
        }

        /// <summary>
        /// Path-based construction asks the model to update the original size before it renders the
        /// thumbnail; neither task is awaited, so both may finish after the constructor returns.
        /// </summary>
        public CapturedImage(String imagePath, int width, int height, int resolution)
        {
            InitData();
            _Basename = System.IO.Path.GetFileName(imagePath);
            _OriginalFilename = imagePath;
            _OriginalFile = new ViewableFile(_OriginalFilename, width, height,
                                                    ImageRendering.Original);
            InitImageData(width, height, resolution);
            GenerateFileNames().Forget();
            GenerateInitialThumbnail(updateOriginalSize: true).Forget();
        }
        /// <summary>
        /// The qFactor is stored for BestGuessQFactor. Passing false for generateThumbnailNow
        /// defers thumbnail rendering to a later GenerateThumbnail call, although file names are
        /// still generated.
        /// </summary>
        public CapturedImage(PCLStorage.IFile file, int width, int height, int resolution, int qFactor, bool generateThumbnailNow = true)
        {
            InitData();
            _Basename        = file.Name;
            _OriginalFilename= file.Path;
            _bestGuessQFactor= qFactor;
            _OriginalFile    = new ViewableFile(_OriginalFilename, width, height,
                                                        ImageRendering.Original);
            InitImageData(width, height, resolution);
            GenerateFileNames().Forget();
            if (generateThumbnailNow)
                GenerateInitialThumbnail(updateOriginalSize: false).Forget();
        }

        public CapturedImage(CapturedImage Img)
        {
            // Set here because this path skips InitData, and both Copy's callers and
            // CopyInitSequence need the model.
            _ImageProcessingModel = ImageProcessingModel.Instance;
            Copy(Img);
            // Runs after Copy so it renames the source's basename and original path; as an async
            // void call it is not awaited, and the file copy and thumbnail render may finish after
            // the constructor returns.
            CopyInitSequence();
        }

        public async Task GenerateThumbnail()
        {
            await GenerateInitialThumbnail(updateOriginalSize: false);
        }

        private async void CopyInitSequence()
        {
            var src = this._OriginalFilename;
            // Strips the basename characters from the end of the path, which yields the containing
            // folder only when the original path ends with the basename.
            var dest = this._OriginalFilename.Remove(_OriginalFilename.Length - _Basename.Length);
            // Inserts "Copy" before the extension, so "page1.jpg" becomes "page1Copy.jpg" in the
            // same folder.
            _Basename = System.IO.Path.GetFileNameWithoutExtension(_Basename) + "Copy" + System.IO.Path.GetExtension(_Basename);
            _OriginalFilename = System.IO.Path.Combine(dest, _Basename);
            _OriginalFile = new ViewableFile(_OriginalFilename, Width, Height,
                                                    ImageRendering.Original);
            await _ImageProcessingModel.CopyFile(src, _OriginalFilename);
            // Resets the display transform state so nothing from the source's display file is
            // treated as already rendered for the copy.
            _displayXforms = new ViewableXforms();
            _DisplayRendering = ImageRendering.Original;
            await GenerateInitialThumbnail(updateOriginalSize: false);
        }

        /// <summary>
        /// Resets every edit setting to its default and points all three renditions at
        /// BlankFilename at 150x150. It also sets width and height to 0, overriding the field
        /// initializers of 1.
        /// </summary>
        private void InitData()
        {
            _ImageProcessingModel = ImageProcessingModel.Instance;
            _Selected = false;
            _Editing = false;
            _PageContent = PageContent.Document;
            _ColorMode = ColorMode.Color;
            _Width = 0;
            _Height = 0;
            _OriginalFilename = "";
            _DisplayBaseFilename = "";
            _ThumbBaseFilename = "";
            _Basename = "";
            _Angle = 0.0;
            _CropRect = new Rect();
            _Rotation = 0;
            _Inverted = false;
            _Brightness = 0;
            _Contrast = 0;
            _AutoExpose = false;
            _AutoOrient = false;
            _AutoDeskew = false;
            _Midtone = 0;

            // Intial render of image
            _thumbFile = new ViewableFile(BlankFilename, 150, 150, ImageRendering.Original);

            // Intial render of display
            _displayFile = new ViewableFile(BlankFilename, 150, 150, ImageRendering.Display);

            _OriginalFile = new ViewableFile(BlankFilename, 150, 150, ImageRendering.Original);
        }

        private void InitImageData(int width, int height, int resolution)
        {
            _Width = width;
            _Height = height;
            _Resolution = resolution;
            // Starts with the crop covering the whole image, for example (0, 0, 2480, 3508) for a
            // 2480x3508 page.
            _CropRect = new Rect(0, 0, _Width, _Height);

            if (BlankFilename == "")
            {
                // Without a blank placeholder, the thumbnail shows the original image until a real
                // thumbnail exists; ClearThumbFile relies on this path match so that it never
                // deletes the original.
                _thumbFile = new ViewableFile(_OriginalFilename, width, height, ImageRendering.Original);
                Logging.Write("Blank initial File is not setup");
            }
        }

        /// <summary>
        /// Copies edit settings and file names. It deep-copies the crop rect and the three
        /// ViewableFiles through their copy constructors. Rendering states, xform objects,
        /// crop/exposure modes and ZoomFileCreated are not copied, so they keep this instance's
        /// current values.
        /// </summary>
        public void Copy(CapturedImage Img)
        {
            _Selected = Img._Selected;
            _Editing = Img._Editing;
            _PageContent = Img._PageContent;
            _ColorMode = Img._ColorMode;
            _Width = Img._Width;
            _Height = Img._Height;
            _Resolution = Img._Resolution;
            _bestGuessQFactor = Img._bestGuessQFactor;
            _OriginalFilename = Img._OriginalFilename;
            _DisplayBaseFilename = Img._DisplayBaseFilename;
            _ThumbBaseFilename = Img._ThumbBaseFilename;
            _Basename = Img._Basename;
            _Angle = Img._Angle;
            _Rotation = Img._Rotation;
            _Inverted = Img._Inverted;
            _Brightness = Img._Brightness;
            _Contrast = Img._Contrast;
            _AutoExpose = Img._AutoExpose;
            _AutoOrient = Img._AutoOrient;
            _AutoDeskew = Img._AutoDeskew;
            _Midtone = Img._Midtone;
            _CropRect = new Rect(Img._CropRect);
            _displayFile = new ViewableFile(Img._displayFile);
            _thumbFile = new ViewableFile(Img._thumbFile);
            _OriginalFile = new ViewableFile(Img._OriginalFile);
        }

        /// <summary>
        /// Compares only the editable settings. The crop is compared in its stored upright form,
        /// and selection, editing, dimensions, resolution and file names are ignored.
        /// </summary>
        public bool IsEqualProperties(CapturedImage Img)
        {
            return ((_PageContent == Img._PageContent) &&
                    (_ColorMode == Img._ColorMode) &&
                    (_Angle == Img._Angle) &&
                    (_Rotation == Img._Rotation) &&
                    (_Inverted == Img._Inverted) &&
                    (_Brightness == Img._Brightness) &&
                    (_Contrast == Img._Contrast) &&
                    (_AutoExpose == Img._AutoExpose) &&
                    (_AutoOrient == Img._AutoOrient) &&
                    (_AutoDeskew == Img._AutoDeskew) &&
                    (_CropRect.IsEqual(Img._CropRect)) &&
                    (_Midtone == Img._Midtone));
        }

        public bool PropertiesAreDefault
        {
            get
            {
                // A fresh instance supplies the defaults, so this getter allocates an object and
                // runs InitData on every read.
                CapturedImage defaultImage = new CapturedImage();
                // These assignments reach the new instance's stored rect only because its rotation
                // is 0, so RotateRect returns the stored object itself rather than a new one.
                defaultImage.CropRect.Left = 0;
                defaultImage.CropRect.Top = 0;
                defaultImage.CropRect.Width = _Width;
                defaultImage.CropRect.Height = _Height;
                return (IsEqualProperties(defaultImage));
            }
        }

        async Task CopyFile(string srcPath, string dstPath)
        {
            try
            {
                IFile srcFile = await FileSystem.Current.GetFileFromPathAsync(srcPath);
                IFile dstFile = await FileSystem.Current.GetFileFromPathAsync(dstPath);
                // A missing destination is created in its parent folder; if that folder cannot be
                // found, the open below fails and the exception is logged.
                if (dstFile == null)
                {
                    IFolder dstFolder = await FileSystem.Current.GetFolderFromPathAsync(System.IO.Path.GetDirectoryName(dstPath));
                    if (dstFolder != null)
                        dstFile = await dstFolder.CreateFileAsync(System.IO.Path.GetFileName(dstPath),
                                                                   CreationCollisionOption.OpenIfExists);
                }
                // The streams are opened before the using blocks, so a failure opening the
                // destination leaves the source stream outside any using block; any failure ends
                // only in a log entry.
                var sSrc = await srcFile.OpenAsync(PCLStorage.FileAccess.Read);
                var sDst = await dstFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);
                using (sSrc)
                using (sDst)
                {
                    await sSrc.CopyToAsync(sDst);
                    await sDst.FlushAsync();
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        async Task DeleteFile(string path)
        {
            try
            { 
                // A missing file or a failed delete is logged rather than thrown.
                IFile dstFile = (await FileSystem.Current.GetFileFromPathAsync(path));
                await dstFile.DeleteAsync();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public int BestGuessQFactor { get { return _bestGuessQFactor; } }

        public bool CropMode
        {
            get { return _cropMode; }
            set
            {
                _cropMode = value;
                // Clears the display transforms' _BitmapBaseCreated flag on every assignment, even
                // when the mode does not change.
                _displayXforms._BitmapBaseCreated = false;
            }
        }

        public bool ExposureMode
        {
            get { return _exposureMode; }
            set
            {
                _exposureMode = value;
                _displayXforms._BitmapBaseCreated = false;
            }
        }

        /// <summary>
        /// Returns the scale that fits the whole page in the model's display area. For a 1000x800
        /// area and a 2000x1000 page, the page ratio 0.5 is not above 0.8, so the scale is
        /// 1000/2000 = 0.5. For a 1000x2000 page, 2.0 &gt; 0.8, so the scale is 800/2000 = 0.4.
        /// </summary>
        private double ScaleFactor()
        {
            double DisplayRegion_x = _ImageProcessingModel.DisplaySize.Width;
            double DisplayRegion_y = _ImageProcessingModel.DisplaySize.Height;
            double Region_Ratio = DisplayRegion_y / DisplayRegion_x;
            double Document_Ratio = (double)Height / (double)Width;
            double ScaleFactor = DisplayRegion_x / Width;
            if (Document_Ratio > Region_Ratio)
                ScaleFactor = DisplayRegion_y / Height;
            return ScaleFactor;
        }

        public async Task RenderDisplay()
        {
            using (new Logging(this, "RenderDisplay"))
            {
                try
                {
                    // Crop and exposure modes always re-render through their own model calls and
                    // skip the reuse check below, as well as the ZoomFileCreated reset.
                    if (_cropMode)
                    {
                        _ImageProcessingModel.RenderCropModeDisplayImage(this);
                        _DisplayRendering = ImageRendering.Display;
                        DisplayFile.OPC(_cropMode);
                        return;
                    }
                    if (_exposureMode)
                    {
                        _ImageProcessingModel.RenderExposureModeDisplayImage(this);
                        _DisplayRendering = ImageRendering.Display;
                        DisplayFile.OPC(_exposureMode);
                        return;
                    }

                    var lastRender = _DisplayRendering;
                    bool displayChanged = false;
                    // An unedited page that must be shrunk to fit is shown directly from the
                    // original file, and no display file is produced.
                    if (PropertiesAreDefault && ScaleFactor() < 1)
                    {
                        _DisplayRendering = ImageRendering.Original;
                    }
                    else
                    {
                        IFile dispFile = null;
                        // A lookup failure counts the same as a missing file.
                        try { dispFile = await FileSystem.Current.GetFileFromPathAsync(_displayFile.Filename); }
                        catch (Exception) { };
                        // The existing display file is reused only when its recorded transforms
                        // match the current angle, brightness, contrast, inversion, rotation and
                        // rotated crop. Midtone, color mode and page content are not part of this
                        // check.
                        bool xformMatch = _displayXforms._FileBaseCreated &&
                                       _displayXforms._Angle == Angle &&
                                       _displayXforms._Brightness == Brightness &&
                                       _displayXforms._Contrast == Contrast &&
                                       _displayXforms._Inverted == Inverted &&
                                       _displayXforms._Rotation == Rotation &&
                                       _displayXforms._CropRect.IsEqual(CropRect);

                        if (dispFile == null || !xformMatch)
                        {
                            // When the file is gone, the transform record is reset so that its
                            // flags cannot claim a base that no longer exists.
                            if (dispFile == null)
                                _displayXforms = new ViewableXforms();
                            var result = await _ImageProcessingModel.RenderDisplayFile(this);
                            // A failed render falls back to showing the original.
                            _DisplayRendering = result ? ImageRendering.Display : ImageRendering.Original;
                            displayChanged = true;
                        }
                        else
                        {
                            _DisplayRendering = ImageRendering.Display;
                        }
                    }
                    Logging.Write($"%%% DisplayRender from {lastRender}  to  {_DisplayRendering}");
                    // Any new render or change of source invalidates the zoom file and notifies
                    // bindings on the active display file.
                    if (displayChanged || lastRender != _DisplayRendering)
                    {
                        ZoomFileCreated = false;
                        DisplayFile.OPC(false);
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }

        /// <summary>
        /// Renders the output image into the display file path at most once, until RenderDisplay or
        /// forceRender clears ZoomFileCreated.
        /// </summary>
        async public Task RenderOutputDisplay(bool forceRender)
        {
            using (new Logging(this, "RenderOutputDisplay"))
            {
                try
                {
                    IFile dispFile = null;
                    try { dispFile = await FileSystem.Current.GetFileFromPathAsync(_displayFile.Filename); }
                    catch (Exception) { };
                    if (dispFile == null)
                        _displayXforms = new ViewableXforms();
                    if (forceRender)
                        ZoomFileCreated = false;
                    if (!ZoomFileCreated)
                    {
                        await _ImageProcessingModel.RenderOutputImage(this, _displayFile.Filename);
                        _DisplayRendering = ImageRendering.Display;
                        ZoomFileCreated = true;
                        Logging.Write("RenderOutputDisplay - _zoomFileCreated : {0}", ZoomFileCreated);
                        DisplayFile.OPC(false);
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }

        private async Task GenerateFileNames()
        {
            // Every derived name keeps the basename's extension, so "page1.jpg" yields
            // page1_Thumb.jpg, page1_ThumbBase.jpg, page1_Display.jpg and page1_DisplayBase.jpg
            // inside JobFolder/.display.
            var displayPath = System.IO.Path.Combine(JobFolder, ".display");
            var displayFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync(displayPath, CreationCollisionOption.OpenIfExists);
            var thumbFileName = System.IO.Path.GetFileNameWithoutExtension(_Basename) + "_Thumb" + System.IO.Path.GetExtension(_Basename);
            var thumbFilePath = System.IO.Path.Combine(displayFolder.Path, thumbFileName);
            _thumbFile.Filename = thumbFilePath;
            var thumbBaseFileName = System.IO.Path.GetFileNameWithoutExtension(_Basename) + "_ThumbBase" + System.IO.Path.GetExtension(_Basename);
            var thumbBasePath = System.IO.Path.Combine(displayFolder.Path, thumbBaseFileName);
            _ThumbBaseFilename = thumbBasePath;
            var displayFileName = System.IO.Path.GetFileNameWithoutExtension(_Basename) + "_Display" + System.IO.Path.GetExtension(_Basename);
            var displayFilePath = System.IO.Path.Combine(displayFolder.Path, displayFileName);
            _displayFile.Filename = displayFilePath;
            var displayBaseFileName = System.IO.Path.GetFileNameWithoutExtension(_Basename) + "_DisplayBase" + System.IO.Path.GetExtension(_Basename);
            var displayBasePath = System.IO.Path.Combine(displayFolder.Path, displayBaseFileName);
            _DisplayBaseFilename = displayBasePath;
            _TestFilename = System.IO.Path.Combine(displayFolder.Path, "TestFile.jpg");
            // The model holds one test filename for all images, so whichever image last generated
            // names or entered editing owns it.
            _ImageProcessingModel.TestFilename = _TestFilename;
        }

        async public Task ProcessImage(bool autoOrient = false, bool autoExpose = false, bool straighten = false, System.Threading.CancellationTokenSource cts = null)
        {
            using (new Logging(this, "ProcessImage"))
            {
                try
                {
                    // The flags are stored even when the height check below skips auto processing.
                    _AutoOrient = autoOrient;
                    _AutoExpose = autoExpose;
                    _AutoDeskew = straighten;
                    // Auto processing runs only when AutoXCapabilityChecker accepts the image
                    // height; cts may be null.
                    if (AutoXCapabilityChecker.CanPerformAutoX(Height))
                    {
                        await _ImageProcessingModel.ApplyAutoProcessing(this, cts);
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }

        async Task GenerateInitialThumbnail(bool updateOriginalSize)
        {
            try
            {
                if (updateOriginalSize)
                {
                    await _ImageProcessingModel.UpdateOriginalSize(this);
                }
                // Names must exist before rendering, because the thumbnail is written to the path
                // set here.
                await GenerateFileNames();
                // Set optimistically before rendering and reverted to Original if the model
                // reports failure.
                _ThumbnailRendering = ImageRendering.Thumb;
                bool result = await _ImageProcessingModel.RenderThumbnail(this, true);
                if (!result)
                    _ThumbnailRendering = ImageRendering.Original;
                ThumbFile.OPC(false);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        async public Task AddInitialThumbnail(String thumbFile, int thumbSize)
        {
            try
            {
                // Both renditions start from the original, so a null or empty thumbFile leaves the
                // page showing its original image.
                _ThumbnailRendering = CapturedImage.ImageRendering.Original;
                _DisplayRendering = CapturedImage.ImageRendering.Original;

                await GenerateFileNames();
                if (!String.IsNullOrEmpty(thumbFile))
                {
                    await CopyFile(thumbFile, _thumbFile.Filename);
                    // The supplied thumbnail is treated as square, thumbSize on each side.
                    _thumbFile.Width = thumbSize;
                    _thumbFile.Height = thumbSize;
                    _ThumbnailRendering = CapturedImage.ImageRendering.Thumb;
                    // Marks the thumbnail base as present, so the copied file counts as an
                    // existing render.
                    _thumbXforms._FileBaseCreated = true;
                }
                ThumbFile.OPC(false);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        async public Task ReRenderThumbnailafterProcessing()
        {
            try
            {
                // The original's size is re-read only when auto orient is set.
                if (_AutoOrient)
                    await _ImageProcessingModel.UpdateOriginalSize(this);

                // On success, ThumbnailRendering keeps its current value; only a failure changes
                // it, to Original.
                var result = await _ImageProcessingModel.RenderThumbnail(this, true);
                if (!result)
                    _ThumbnailRendering = ImageRendering.Original;

                ThumbFile.OPC(false);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        async public Task ReRenderThumbnail(bool editing)
        {
            try
            {
                _ThumbnailRendering = ImageRendering.Thumb;
                bool result = true;
                if (editing)
                {
                    // An unedited page shows the original as its thumbnail and skips rendering
                    // entirely.
                    if (PropertiesAreDefault)
                    {
                        _ThumbnailRendering = ImageRendering.Original;
                    }
                    else if (!_ImageProcessingModel.CanRenderThumbnailFromDisplay)
                    {
                        // Forces the model to rebuild the thumbnail base instead of deriving it
                        // from the display render.
                        _thumbXforms._FileBaseCreated = false;
                        result = await _ImageProcessingModel.RenderThumbnail(this, false);
                    }
                    else
                    {
                        result = await _ImageProcessingModel.RenderThumbnailFromDisplay(this);
                    }

                }
                else
                {
                    result = await _ImageProcessingModel.RenderThumbnail(this, false);
                }
                if (!result)
                    _ThumbnailRendering = ImageRendering.Original;

                ThumbFile.OPC(false);
                // Unless an edit session already has a real display render, the display falls back
                // to the original for default settings and to the thumbnail otherwise.
                if (!editing || _DisplayRendering != ImageRendering.Display)
                    _DisplayRendering = (PropertiesAreDefault) ? ImageRendering.Original : ImageRendering.Thumb;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        private void OPC([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(propertyName);
        }

        public bool Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                OPC();
            }
        }

        public bool Editing
        {
            get { return _Editing; }
            set
            {
                _Editing = value;
                // Entering edit mode points the shared model's test file at this image's file;
                // leaving it changes nothing and raises no notification.
                if (_Editing)
                    _ImageProcessingModel.TestFilename = _TestFilename;
            }
        }

        public PageContent Content
        {
            get { return _PageContent; }
            set
            {
                if (_PageContent != value)
                {
                    _PageContent = value;
                    OPC();
                }
            }
        }

        public ColorMode ColorMode
        {
            get { return _ColorMode; }
            set
            {
                if (_ColorMode != value)
                {
                    _ColorMode = value;
                    OPC();
                }
            }
        }

        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        public int Resolution
        {
            get { return _Resolution; }
            set { _Resolution = value; }
        }

        // assumes 24-bit RGB
        public int Size
        {
            // Three bytes per pixel, so a 100x50 image gives 15000.
            get { return _Width * _Height * 3; }
        }

        public double Angle
        {
            get { return _Angle; }
            set
            {
                if (_Angle != value)
                {
                    _Angle = value;
                    // Of the edit setters, only Angle marks the thumbnail base as stale.
                    _thumbXforms._FileBaseCreated = false;
                    OPC("Angle");
                }
            }
        }

        public int Rotation
        {
            get { return _Rotation; }
            set
            {
                // Snaps to a right angle before comparing, so setting 100 when the rotation is
                // already 90 raises no notification.
                int val = NormalizedAngle(value);
                if (_Rotation != val)
                {
                    _Rotation = NormalizedAngle(value);
                    OPC();
                }
            }
        }

        public Rect CropRect
        {
            get
            {
                // Maps the stored upright rect into the rotated frame.
                return RotateRect(_CropRect, Rotation);
            }
            set
            {
                // Comparison uses the rotated form, so assigning the value just read is a no-op.
                if (!RotateRect(_CropRect, Rotation).Equals(value))
                {
                    SetCropRect(value);
                    OPC();
                }
            }
        }
        public void SetCropRect(Rect CR)
        {
            // Negating the rotation selects the inverse case in RotateRect, which converts a
            // rotated-frame rect back to upright coordinates.
            _CropRect = RotateRect(CR, Rotation * -1);
        }
        public Rect CropRectDisplay
        {
            get
            {
                // With scale 0.5 and offset (20, 10), an image crop at (100, 40) sized 200x80
                // appears at (70, 30) sized 100x40.
                var cr = CropRect;
                var w = cr.dWidth * DisplayRectScale;
                var h = cr.dHeight * DisplayRectScale;
                var x = cr.dLeft * DisplayRectScale + DisplayRectOffset.dLeft;
                var y = cr.dTop * DisplayRectScale + DisplayRectOffset.dTop;
                var r = new Rect(x, y, w, h);
                return r;

            }
            set
            {
                // Assignments outside crop mode are ignored.
                if (_cropMode)
                {
                    var current = CropRectDisplay;
                    // When the new width and height are both within 1 unit of the current ones,
                    // the current size is kept exactly, so small rounding drift from the scale
                    // does not creep into the crop size.
                    var isResizing = (IsApproximatelyEqual(current.dWidth, value.dWidth, 1.0) &&
                                      IsApproximatelyEqual(current.dHeight, value.dHeight, 1.0));
                    var w = value.dWidth / DisplayRectScale;
                    var h = value.dHeight / DisplayRectScale;
                    if (isResizing)
                    {
                        w = current.dWidth / DisplayRectScale;
                        h = current.dHeight / DisplayRectScale;
                    }
                    // Inverts the display mapping, so (70, 30) with scale 0.5 and offset (20, 10)
                    // gives (100, 40).
                    var x = (value.dLeft - DisplayRectOffset.dLeft) / DisplayRectScale;
                    var y = (value.dTop - DisplayRectOffset.dTop) / DisplayRectScale;
                    var r = new Rect(x, y, w, h);
                    var crToUse = RotateRect(r, Rotation * -1);
                    if (!_CropRect.Equals(crToUse))
                    {
                        _CropRect = crToUse;
                        // CallerMemberName makes this notification name "CropRectDisplay", not
                        // "CropRect".
                        OPC();
                    }
                }
            }
        }

        private bool IsApproximatelyEqual(double x, double y, double acceptableVariance)
        {
            return Math.Abs(x - y) < acceptableVariance;
        }

        public Rect CropRectUpright
        {
            get
            {
                return _CropRect;
            }
            set
            {
                if (!_CropRect.IsEqual(value))
                {
                    // Passes through the CropRect setter, which unrotates the value again, stores
                    // it upright and raises "CropRect".
                    CropRect = RotateRect(value, Rotation);
                }
            }
        }

        /// <summary>
        /// Uses _Width and _Height as the upright dimensions. Positive cases map upright to
        /// rotated, and the matching negative case maps back, taking right as left plus width. On a
        /// 100x50 page, (10, 5) sized 20x10 at 90 becomes (50 - 15, 10) sized 10x20; at -90 that
        /// gives (10, 50 - 45) = (10, 5) sized 20x10 again.
        /// </summary>
        Rect RotateRect(Rect srcR, int Rot)
        {

            Rect cr = null;
            switch (Rot)
            {
                case 90:
                    cr = new Rect(_Height - srcR.dBottom, srcR.dLeft,
                                     srcR.dHeight, srcR.dWidth);
                    break;
                case 180:
                    cr = new Rect(_Width - srcR.dRight, _Height - srcR.dBottom,
                                      srcR.dWidth, srcR.dHeight);
                    break;
                case 270:
                    cr = new Rect(srcR.dTop, _Width - srcR.dRight,
                                                  srcR.dHeight, srcR.dWidth);
                    break;
                case -90:
                    cr = new Rect(srcR.dTop, _Height - srcR.dRight,
                                                  srcR.dHeight, srcR.dWidth);
                    break;
                case -180:
                    cr = new Rect(_Width - srcR.dRight, _Height - srcR.dBottom,
                                                  srcR.dWidth, srcR.dHeight);
                    break;
                case -270:
                    cr = new Rect(_Width - srcR.dBottom, srcR.dLeft,
                                                  srcR.dHeight, srcR.dWidth);
                    break;
                case 0:
                default:
                    // Returns the same object rather than a copy, so at rotation 0 callers that
                    // change the result are changing the stored crop.
                    return srcR;
            }
            return cr;
        }

        /// <summary>
        /// Wraps into 0 to 359, then rounds down to a right angle: 450 becomes 90, -45 becomes 315
        /// and then 270, and 89 becomes 0.
        /// </summary>
        public static int NormalizedAngle(int Angle)
        {
            while (Angle >= 360)
                Angle -= 360;
            while (Angle < 0)
                Angle += 360;
            if (Angle >= 270)
                return 270;
            if (Angle >= 180)
                return 180;
            if (Angle >= 90)
                return 90;
            return 0;
        }

        public bool Inverted
        {
            get { return _Inverted; }
            set
            {
                if (_Inverted != value)
                {
                    _Inverted = value;
                    OPC();
                }
            }
        }

        public int Brightness
        {
            get { return _Brightness; }
            set
            {
                if (_Brightness != value)
                {
                    _Brightness = value;
                    OPC();
                }
            }
        }
        public int Contrast
        {
            get { return _Contrast; }
            set
            {
                if (_Contrast != value)
                {
                    _Contrast = value;
                    OPC();
                }
            }
        }

        public bool AutoExpose
        {
            get { return _AutoExpose; }
            set
            {
                _AutoExpose = value;
                OPC();
            }
        }
        public bool AutoOrient
        {
            get { return _AutoOrient; }
            set
            {
                _AutoOrient = value;
                OPC();
            }
        }
        public bool AutoDeskew
        {
            get { return _AutoDeskew; }
            set
            {
                _AutoDeskew = value;
                OPC();
            }
        }

        public int Midtone
        {
            get { return _Midtone; }
            set
            {
                if (_Midtone != value)
                {
                    _Midtone = value;
                    OPC();
                }
            }
        }
        public String OriginalFilename
        {
            get { return _OriginalFilename; }
            set { _OriginalFilename = value; }
        }

        public ViewableFile OriginalFile
        {
            get { return _OriginalFile; }
            set { _OriginalFile = value; }
        }

        #region display file
        public ImageRendering DisplayRendering
        {
            get { return _DisplayRendering; }
            set { _DisplayRendering = value; }
        }

        public ViewableFile DisplayFile
        {
            get
            {
                Logging.Write($"%%% DisplayFile Requested  {_DisplayRendering}");
                // Copies the chosen file into one shared ViewableFile, so bindings keep a single
                // object and every access logs the current rendering.
                switch (_DisplayRendering)
                {
                    case ImageRendering.Original:
                        _ActiveDisplayFile.Copy(_OriginalFile);
                        break;
                    case ImageRendering.Display:
                        _ActiveDisplayFile.Copy(_displayFile);
                        break;
                    case ImageRendering.Thumb:
                        _ActiveDisplayFile.Copy(_thumbFile);
                        break;

                }
                return _ActiveDisplayFile;
            }
        }

        public ViewableFile _DisplayFile
        {
            get
            {
                return _displayFile;
            }
            set
            {
                _displayFile = value;
            }
        }
        #endregion

        public ImageRendering ThumbnailRendering
        {
            get { return _ThumbnailRendering; }
            set { _ThumbnailRendering = value; }
        }

        public ViewableFile ThumbFile
        {
            get {
                // Any state other than Original, including Display and Blank, shows the thumbnail
                // file.
                switch (_ThumbnailRendering)
                {
                    case ImageRendering.Original:
                        _ActiveThumbFile.Copy(_OriginalFile);
                        break;
                    default:
                        _ActiveThumbFile.Copy(_thumbFile);
                        break;
                }
                return _ActiveThumbFile;
            }
        }

        public ViewableFile _ThumbFile
        {
            get
            {
                return _thumbFile;
            }
            set
            {
                _thumbFile = value;
            }
        }

        #region basename

        public String Basename
        {
            get { return _Basename; }
            set
            {
                _Basename = value;
                OPC();
            }
        }

        async Task RemoveFile(String filename)
        {
            try
            {
                // Empty names are skipped. All exceptions, including the one from a null name, are
                // swallowed without a log entry.
                if (filename.Length > 0)
                {
                    IFile rmFile = await FileSystem.Current.GetFileFromPathAsync(filename);
                    Logging.Write("Remove File {0}", filename);
                    if (rmFile != null)
                    {
                        await rmFile.DeleteAsync();
                    }
                }
            }
            catch { }
        }

        public async Task ClearOriginalFile()
        {
            await RemoveFile(_OriginalFilename);
            OriginalFilename = "";
        }

        public async Task ClearDisplayFile()
        {
            if (_displayFile == null) return;
            await RemoveFile(_displayFile.Filename);
            await RemoveFile(_DisplayBaseFilename);
            _displayXforms = new ViewableXforms();
            // After the files are removed, the display shows the original for default settings and
            // the thumbnail otherwise.
            _DisplayRendering = (PropertiesAreDefault) ? ImageRendering.Original : ImageRendering.Thumb;
        }

        public async Task ClearThumbFile()
        {
            if (_thumbFile == null) return;
            // Skipped when the thumbnail path is the original file, which is the case after
            // InitImageData falls back when no blank placeholder is set.
            if (_thumbFile.Filename != _OriginalFilename)
            {
                // The shared blank placeholder is never deleted, but the thumbnail base file still
                // is.
                if (_thumbFile.Filename != BlankFilename)
                    await RemoveFile(_thumbFile.Filename);
                await RemoveFile(_ThumbBaseFilename);
            }
        }

        #endregion
    }
}
