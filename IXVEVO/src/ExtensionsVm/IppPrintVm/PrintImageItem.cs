using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using AppKit;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.Jarvis.Storage;
using CoreGraphics;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    /// <summary>
    /// Wrapper class for print item in mac platform
    /// </summary>
    public class PrintImageItem : BindableBase, IPrintImageItem, IDisposable
    {
        private IHPFile _storageFile;
        private NSImage _writeableImage;
        private RectSize _writeableImageSize;

        private uint _actualBmpWidth;
        private uint _actualBmpHeight;

        private string _imagePath = string.Empty;
        private string _displayName = string.Empty;

        private NSImage _imageSource;
        private RectSize _bmpImageSize;
        private RectSize _paperSize;

        private RectSize _margins;

        private readonly ILogHelper _logger;
        private IHPFile _file;

        ~PrintImageItem()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates a New PrintImageItem class
        /// </summary>
        /// <param name="file"></param>
        public PrintImageItem(IHPFile file, ILogHelper logger)
        {
            _file = file;
            _logger = logger;
            // file must not be null. Name and path are copied once here and do not follow later
            // changes to the file.
            DisplayName = file.Name;
            ImagePath = file.FullPath;
            _logger.LogInfo(LogLevel.Debug, ()=>
            {
                return "new PrintImageItem : Display Name : " + DisplayName;
            });
        }

        /// <summary>
        /// Display Name of the file
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        /// <summary>
        /// Image Path of the file on Holder
        /// </summary>
        public string ImagePath
        {
            get => _imagePath;
            set => SetProperty(ref _imagePath, value);
        }

        /// <summary>
        /// Print Image Color Mode
        /// </summary>
        public PrintColorMode ColorMode { get; set; }

        /// <summary>
        /// Checks if the Image is cropped image
        /// </summary>
        public bool IsCroppedImage { get; set; }

        /// <summary>
        /// Minimum Size of the image in BITMAP format
        /// </summary>
        public RectSize BitmapImageSize
        {
            get => _bmpImageSize;
            set => SetProperty(ref _bmpImageSize, value);
        }

        /// <summary>
        /// Paper Size for the current image
        /// </summary>
        public RectSize PaperSize
        {
            get => _paperSize;
            set => SetProperty(ref _paperSize, value);
        }

        /// <summary>
        /// Margins for the current image
        /// </summary>
        public RectSize Margins
        {
            get => _margins;
            set => SetProperty(ref _margins, value);
        }

        /// <summary>
        /// Access to the file for use in Tiff
        /// </summary>
        public IHPFile CurrentSelectedFile
        {
           get => _file;
        }

        /// <summary>
        /// Writable Image Holder
        /// </summary>
        public object WriteableImage
        {
           get => _writeableImage;
           // Any non-null value must be an NSImage or the cast throws. Null clears the image and
           // makes the next GenerateWritableImage rebuild it.
           set => SetProperty(ref _writeableImage, (NSImage)value);
        }

        /// <summary>
        /// Printable Image Holder
        /// </summary>
        public  object BmpImageSource
        {
            get => _imageSource;
            // Any non-null value must be an NSImage or the cast throws.
            set => SetProperty(ref _imageSource, (NSImage)value);
        }

        /// <summary>
        /// This is the pixel size of WriteableImage. The orientation and size checks in
        /// GenerateWritableImage rely on it describing the image currently held.
        /// </summary>
        public RectSize WriteableImagePixelSize
        {
            get => _writeableImageSize;
            set => SetProperty(ref _writeableImageSize, value);
        }

        /// <summary>
        /// Checks if the Image need to be rotated 90 degrees
        /// </summary>
        public bool ShouldRotate { get; set; }

        public async Task<bool> ValidateImage(RectSize suggestedSize, bool copyFile = false)
        {
            // This keeps the method async, so the exception is delivered through the returned Task
            // rather than thrown synchronously to the caller.
            await Task.Delay(0);

            throw new NotImplementedException("PrintImageItem::ValidateImage not implemented");
        }

        /// <summary>
        /// Generates a Writable Image for this Image This fucntion
        /// can be called only from background thread. UI thread is
        /// not allowed do any generation.
        /// </summary>
        public async Task GenerateWritableImage(RectSize limit, bool asLandscape, bool rotateWithHolder, bool bPreview = false, bool isCropped = false)
        {
            _logger.LogInfo(LogLevel.Debug, () =>
            {
                return "GenerateWritableImage RectSize - " + limit?.ToString() + " path = " + ImagePath;
            });

            // The existing writable image is reused only if all three checks below pass: it
            // exists, it has the same orientation, it is at least as large as limit in both
            // dimensions, and its crop state matches. Any failure rebuilds it.
            bool bCreateNew = false;
            //check if we have any existing writable image, reuse as much as posible
            if (WriteableImage != null)
            {
                //Check the orientation
                var isThisLandscape = ((WriteableImagePixelSize.Width > WriteableImagePixelSize.Height) ? true : false);
                // For example, an existing 1200x800 image is landscape, so a request with
                // asLandscape false rebuilds it.
                if (asLandscape != isThisLandscape)
                {
                    _logger.LogInfo(LogLevel.Debug, "GenerateWritableImage orientation changed, create new one");
                    bCreateNew = true;
                }
            }
            else
            {
                _logger.LogInfo(LogLevel.Debug, "GenerateWritableImage no previous image, create new one");
                bCreateNew = true;
            }

            if (!bCreateNew)
            {
                // A smaller limit reuses the larger image. For example, 1000x700 against an
                // existing 1200x800 is reused, while 1000x900 rebuilds it because 900 > 800. limit
                // must not be null here or in LoadBitmap, although the log calls tolerate a null
                // limit.
                if(limit.Width > WriteableImagePixelSize.Width || limit.Height > WriteableImagePixelSize.Height)
                {
                    _logger.LogInfo(LogLevel.Debug, "GenerateWritableImage RectSize changed to be > old one, create new one");
                    bCreateNew = true;
                }
            }

            // The requested crop state is compared with IsCroppedImage as set by the caller.
            if (!bCreateNew && (IsCroppedImage != isCropped))
            {
                _logger.LogInfo(LogLevel.Debug, "GenerateWritableImage cropped changed, create new one");
                bCreateNew = true;
            }

            if (bCreateNew)
            {
                _logger.LogInfo(LogLevel.Debug, () =>
                {
                    return "Create New WriteableImage RectSize - " + limit?.ToString() + " path = " + ImagePath;
                });
                await LoadBitmap(limit, asLandscape, rotateWithHolder, bPreview, isCropped);
                _logger.LogInfo(LogLevel.Debug, () =>
                {
                    return string.Format("LoadBitmap done WriteableImage RectSize - {0}x{1}",
                        WriteableImagePixelSize.Width, WriteableImagePixelSize.Height);
                });
            }
            else
            {
                _logger.LogInfo(LogLevel.Debug, () =>
                {
                    return "reuse WriteableImage RectSize - " + limit?.ToString() + " path = " + ImagePath;
                });
            }
        }

        /// <summary>
        /// Extension implementation of the Bitmap Processing. This 
        /// serves as both Handler for LoadBitmap functionality. By replacing 
        /// the below function the implementation of LoadBitmap starts working.
        /// </summary>
        /// <param name="limit">ImageArea</param>
        /// <param name="asLandscape">true if landscape</param>
        /// <param name="rotateWithHolder">To Preview the Image as printed on holder</param>
        /// <param name="isPreview">Is this calling for Preview</param>
        /// <returns></returns>
        async Task LoadBitmap(RectSize limit, bool asLandscape, bool rotateWithHolder, bool isPreview, bool isCropped)
        {
            await Task.Delay(0);

            _logger.LogEnter("LoadBitmap asLandscape = " + asLandscape);

            var limitWidth = limit.Width;
            var limitHeight = limit.Height;
        }

        /// <summary>
        /// Generates a Image to be used by UI of Preview and all
        /// </summary>
        /// <param name="limit">MaximumSize a Image can be</param>
        /// <param name="rotateWithHolder">To Preview the Image as printed on holder</param>
        /// <param name="isPreview">Checks if the GenerateImage is for Preview</param>
        /// <returns></returns>
        public async Task<bool> GenerateImage(RectSize limit, bool rotateWithHolder, bool isPreview = false, bool isCropped = false)
        {
            if(!string.IsNullOrEmpty(this.ImagePath))
            {
                _logger.LogInfo(LogLevel.Debug, "   PrintImageItem GenerateImage  : " + this.ImagePath);
            }
            else
            {
                _logger.LogInfo(LogLevel.Debug, "   PrintImageItem GenerateImage  : ImagePath is null or empty.");
            }
            // This returns true whether or not ImagePath is set.
            return true;
        }

        private static void Swap<T>(ref T v1, ref T v2)
        {
            var tmp = v1;
            v1 = v2;
            v2 = tmp;
        }

        /// <summary>
        /// Fields are cleared only on an explicit Dispose. The finalizer passes false and releases
        /// nothing itself.
        /// </summary>
        internal void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso)
            {
                _writeableImage = null;
                _storageFile = null;
                _imageSource = null;
                // Sizes are reset to 0x0 rather than null, so later reads of these properties
                // still return a value.
                _bmpImageSize = new RectSize(0, 0);
                _writeableImageSize = new RectSize(0, 0);
                _imagePath = string.Empty;
                _displayName = string.Empty;
                _actualBmpHeight = 0;
                _actualBmpWidth = 0;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After explicit disposal the finalizer is skipped, since nothing is left for it to
            // do.
            GC.SuppressFinalize(this);
        }
    }
}
