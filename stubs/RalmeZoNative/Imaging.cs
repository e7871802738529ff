// Stand-in for the native imaging framework that RalmeZo binds: scan images, page clean-up
// and encoders, computed from the image with ImageSharp. Content is what is darker than near
// white; a book spread is cut at its middle into two pages. No dewarping model is here.
using System;
using System.IO;
using AppKit;
using Foundation;
using LibObjc;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace RalmeZoNative
{
    [ObjCClass("ScanImage")]
    internal class ScanImage
    {
        internal byte[] Bytes = Array.Empty<byte>();

        [ObjCSelector("initWithData:fileType:sourceType:")]
        private bool Init(NSData data, long fileType, long sourceType)
        {
            Bytes = data?.ToArray() ?? Array.Empty<byte>();
            return Bytes.Length > 0;
        }

        [ObjCSelector("platformImage")]
        private NSImage PlatformImage() => new NSImage(NSData.FromArray(Bytes));

        internal Image<Rgba32> Load() => Image.Load<Rgba32>(Bytes);

        internal static NSObject From(Image<Rgba32> image)
        {
            using (var ms = new MemoryStream())
            {
                image.SaveAsJpeg(ms, new JpegEncoder { Quality = 90 });
                return Runtime.Create<NSObject>(new ScanImage { Bytes = ms.ToArray() }, "ScanImage");
            }
        }
    }

    [ObjCClass("ImagingHelper")]
    internal static class ImagingHelper
    {
        private const byte White = 235;

        private static string _lastError = string.Empty;

        [ObjCSelector("getErrorMessageImaging")]
        private static NSString ErrorMessageImaging() => new NSString(_lastError);

        [ObjCSelector("BookDewarp:")]
        private static NSArray BookDewarp(NSObject scanImage) => BookDewarp(scanImage, null);

        /// <summary>The spread cropped to its content and, when wider than high, cut into its two pages.</summary>
        [ObjCSelector("BookDewarp:jsonConfiguration:")]
        private static NSArray BookDewarp(NSObject scanImage, NSString jsonConfig)
        {
            return Run(scanImage, image =>
            {
                var content = Crop(image);
                if (content.Width <= content.Height)
                    return new[] { content };
                var half = content.Width / 2;
                return new[]
                {
                    content.Clone(c => c.Crop(new Rectangle(0, 0, half, content.Height))),
                    content.Clone(c => c.Crop(new Rectangle(half, 0, content.Width - half, content.Height)))
                };
            });
        }

        [ObjCSelector("CropToContent:")]
        private static NSArray CropToContent(NSObject scanImage) => Run(scanImage, image => new[] { Crop(image) });

        [ObjCSelector("MultiImageCrop:")]
        private static NSArray MultiImageCrop(NSObject scanImage) => Run(scanImage, image => new[] { Crop(image) });

        [ObjCSelector("PageDewarp::")]
        private static NSArray PageDewarp(NSObject scanImage, NSString jsonConfig) => Run(scanImage, image => new[] { Crop(image) });

        [ObjCSelector("DetectBlankPage:")]
        private static bool DetectBlankPage(NSObject scanImage) => DetectBlankPage(scanImage, 10);

        /// <summary>Blank when no more than blankLevel tenths of a percent of the pixels are ink.</summary>
        [ObjCSelector("DetectBlankPage::")]
        private static bool DetectBlankPage(NSObject scanImage, int blankLevel)
        {
            var native = Runtime.GetNative<ScanImage>(scanImage.Handle);
            try
            {
                using (var image = native.Load())
                {
                    long ink = 0;
                    image.ProcessPixelRows(rows =>
                    {
                        for (var y = 0; y < rows.Height; y++)
                            foreach (var p in rows.GetRowSpan(y))
                                if (IsInk(p))
                                    ink++;
                    });
                    return ink * 1000.0 / ((long)image.Width * image.Height) <= blankLevel;
                }
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }

        private static bool IsInk(Rgba32 p) => p.R < White || p.G < White || p.B < White;

        /// <summary>The image cut to the smallest rectangle holding all its ink; the whole image when there is none.</summary>
        private static Image<Rgba32> Crop(Image<Rgba32> image)
        {
            int left = image.Width, top = image.Height, right = -1, bottom = -1;
            image.ProcessPixelRows(rows =>
            {
                for (var y = 0; y < rows.Height; y++)
                {
                    var row = rows.GetRowSpan(y);
                    for (var x = 0; x < row.Length; x++)
                    {
                        if (!IsInk(row[x]))
                            continue;
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }
                }
            });
            return right < 0 ? image.Clone() : image.Clone(c => c.Crop(new Rectangle(left, top, right - left + 1, bottom - top + 1)));
        }

        private static NSArray Run(NSObject scanImage, Func<Image<Rgba32>, Image<Rgba32>[]> work)
        {
            var native = scanImage == null ? null : Runtime.GetNative<ScanImage>(scanImage.Handle);
            try
            {
                using (var image = native.Load())
                {
                    var pages = work(image);
                    var result = new NSObject[pages.Length];
                    for (var i = 0; i < pages.Length; i++)
                        using (pages[i])
                            result[i] = ScanImage.From(pages[i]);
                    _lastError = string.Empty;
                    return NSArray.FromNSObjects(result);
                }
            }
            catch (Exception e)
            {
                _lastError = native == null ? "No scan image" : e.Message;
                return new NSArray();
            }
        }
    }

    /// <summary>Encodes a scan image; Encode: writes into an open file.</summary>
    internal abstract class Encoder
    {
        private ScanImage _image;
        private int _setting;

        [ObjCSelector("initWithScanImageAndProperties::")]
        private bool Init(NSObject image, int setting)
        {
            _image = image == null ? null : Runtime.GetNative<ScanImage>(image.Handle);
            _setting = setting;
            return _image != null;
        }

        [ObjCSelector("Encode")]
        private NSData Encode()
        {
            using (var image = _image.Load())
            using (var ms = new MemoryStream())
            {
                Save(image, ms, _setting);
                return NSData.FromArray(ms.ToArray());
            }
        }

        [ObjCSelector("Encode:")]
        private void Encode(NSFileHandle fileHandle) => fileHandle.WriteData(Encode());

        protected abstract void Save(Image<Rgba32> image, Stream stream, int setting);
    }

    [ObjCClass("JpegEncoder")]
    internal class JpegEncoderNative : Encoder
    {
        protected override void Save(Image<Rgba32> image, Stream stream, int quality) =>
            image.SaveAsJpeg(stream, new JpegEncoder { Quality = Math.Max(1, Math.Min(100, quality)) });
    }

    [ObjCClass("PngEncoder")]
    internal class PngEncoderNative : Encoder
    {
        protected override void Save(Image<Rgba32> image, Stream stream, int level) =>
            image.SaveAsPng(stream, new PngEncoder { CompressionLevel = (PngCompressionLevel)Math.Max(0, Math.Min(9, level)) });
    }
}
