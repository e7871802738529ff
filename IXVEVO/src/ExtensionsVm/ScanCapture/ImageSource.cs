using AppKit;
using Foundation;
using System;
using System.IO;

namespace IXVEVO.ExtensionsVm.ScanCapture
{
    #region ImageSource

    /// <summary>
    /// Represents ImageSource class
    /// </summary>
    public class ImageSource
    {
        /// <summary>
        /// represents NSImage
        /// </summary>
        public NSImage _image { get; set; }

        /// <summary>
        /// NSData
        /// </summary>
        public NSData _fileData { get; set; }

        /// <summary>
        /// Constructor for ImageSource with file
        /// </summary>
        /// <param name="f"></param>
        public ImageSource(FileImageSource f)
        {
            // The NSData is kept in _fileData alongside the image, so both stay reachable for the
            // life of this instance.
            _fileData = NSData.FromFile(f.File);
            _image = new NSImage(_fileData);
            // Only the first representation is used; a file with no readable image makes this
            // index throw instead of returning an empty image.
            var rep = _image.Representations()[0];
            // NSImage reports size in points, so a 144-dpi scan of 1000x800 pixels would show as
            // 500x400; resetting Size to the pixel counts makes drawing use true pixels.
            _image.Size = new CoreGraphics.CGSize(rep.PixelsWide, rep.PixelsHigh);
        }

        /// <summary>
        /// Constructor for ImageSource with Stream
        /// </summary>
        /// <param name="strm"></param>
        private ImageSource(Stream strm)
            {
                _fileData = NSData.FromStream(strm);
                _image = new NSImage(_fileData);
                var rep = _image.Representations()[0];
                // Same pixel sizing as the file constructor: Size becomes PixelsWide by PixelsHigh
                // of the first representation.
                _image.Size = new CoreGraphics.CGSize(rep.PixelsWide, rep.PixelsHigh);       
             
        }

        /// <summary>
        /// Takes Input as System.IO.Stream function and  converts to ImageSource
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static ImageSource FromStream(Func<Stream> func)
        {

            // A null factory yields null rather than an image; the stream itself is not checked,
            // and it is not disposed here.
            if (func != null)
            {
                return new ImageSource(func());
            }
            else
            {
                return null;
            }
        }
    }

    #endregion ImageSource

    #region FileImageSource

    /// <summary>
    /// Represents FileImageSource class
    /// </summary>
    public class FileImageSource
    {
        /// <summary>
        /// File
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Takes input as FileImageSource and converts to ImageSource 
        /// </summary>
        /// <param name="f"></param>
        public static implicit operator ImageSource(FileImageSource f)
        {
            // Every implicit conversion reads and decodes the file anew; nothing is cached between
            // conversions.
            return new ImageSource(f);
        }
    }

    #endregion FileImageSource
}
