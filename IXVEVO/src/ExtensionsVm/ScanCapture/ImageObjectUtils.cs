/*
 * Handles images for scan capture on macOS. It opens storage files as streams and builds JPEG
 * thumbnails. It reads pixel size and a resolution value from image metadata. It rotates and crops
 * images into JPEG streams, turns raw pixel buffers and scan images into JPEGs, and adds passwords
 * to a PDF in place. It also drives OCR language installation and OCR jobs through the RalmeZo
 * types. Several methods share static state: the reused rotation view, the `oCrAsset` that callers
 * must assign before any language method runs, the asset stack set by `SetRalmeZoAssetStack`, and
 * the flag `LoadImage` polls. Most methods return null, false, 0 or empty on failure, while the
 * thumbnail methods rethrow as `InvalidDataException`.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ImageIO;
using ImageKit;
using MobileCoreServices;
using PdfKit;
using Foundation;
using AppKit;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using CoreGraphics;
using System.Threading;
using Pdsmq;

namespace IXVEVO.ExtensionsVm.ScanCapture
{
    /// <summary>
    /// Every member is static, so each field here is shared by all callers in the process.
    /// </summary>
    public class ImageObjectUtils
    {
        /// <summary>
        /// Created on first use by RotatedImage and then reused, so each rotation overwrites the
        /// image and angle left by the previous call.
        /// </summary>
        static IKImageView imageRotator;
        static RalmeZo.OCRConfig oCRConfig;
        /// <summary>
        /// Methods here use this without creating it, so it has to be assigned before
        /// IsLanguageAvailable, InstallDefaultLanguage, PerformOCR, CancelDownload or
        /// GetInstalledLanguages run.
        /// </summary>
        public static RalmeZo.OCRAsset oCrAsset;
        /// <summary>
        /// Assigned only by SetRalmeZoAssetStack and read by DownloadAndInstallLanguage.
        /// </summary>
        static RalmeZo.OCRAssetStack ralmeZoAssetStack;
        /// <summary>
        /// Set while LoadImage is opening a file; other LoadImage calls wait in one-second steps
        /// until it is cleared.
        /// </summary>
        static bool bInLoadImage = false;
        public static IXVEVO.Jarvis.Logger.ILogHelper _logger;

        /// <summary>
        /// Opens the file, reads it all into NSData, takes a thumbnail of image index 0 and
        /// re-encodes it as JPEG. The result is a new MemoryStream at position 0 that the caller
        /// owns, independent of the file stream disposed on return.
        /// </summary>
        public static async Task<Stream> GetThumbnailAsync(IXVEVO.Jarvis.Storage.IHPFile imgFile)
        {
            try
            {
                using (var stream = await imgFile.OpenAsync(IXVEVO.Jarvis.Storage.JStorageFileAccess.Read, CancellationToken.None))
                {
                    using (NSData data = NSData.FromStream(stream))
                    using (CGImageSource src = CGImageSource.FromData(data))
                    {
                        // Uses a thumbnail embedded in the file when one exists and builds one
                        // from the full image otherwise; the transform option applies the image's
                        // orientation so the thumbnail comes out upright.
                        var thumbOptions = new CGImageThumbnailOptions
                        {
                            CreateThumbnailFromImageAlways = false,
                            CreateThumbnailFromImageIfAbsent = true,
                            CreateThumbnailWithTransform = true
                        };
                        
                        using (var thumb = src.CreateThumbnail(thumbnailIndex: 0, options: thumbOptions))
                        {
                            using (var image = new NSBitmapImageRep(thumb))
                            using (var jpegData = image.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg))
                            {
                                // ToArray copies the JPEG bytes into a managed array, so the
                                // returned stream stays readable after jpegData is disposed by the
                                // using block.
                                var jpegStream = new MemoryStream(jpegData.ToArray());
                                jpegStream.Seek(0,SeekOrigin.Begin);
                                return jpegStream;
                            }
                        };
                    }
                }
            }catch(Exception ex)
            {
                // Any failure, including a failure to open the file, surfaces as
                // InvalidDataException carrying only the message; the original exception type and
                // stack trace are not kept.
                throw new InvalidDataException(ex.Message);
            }
        }

        /// <summary>
        /// Does no decoding: it returns the opened file stream as-is, which the caller must
        /// dispose. Open failures are rethrown as InvalidDataException.
        /// </summary>
        public static async Task<Stream> GetThumbnailAsyncForJson(IXVEVO.Jarvis.Storage.IHPFile imgFile)
        {
            try
            {
                var stream = await imgFile.OpenAsync(IXVEVO.Jarvis.Storage.JStorageFileAccess.Read, CancellationToken.None);
                return stream;
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(ex.Message);
            }
        }


        /// <summary>
        /// Turns the angle in degrees into radians with the direction reversed (360 − angle). For
        /// example, 90 gives 270°, which is 3π/2 ≈ 4.712 rad. Returns null if anything throws.
        /// </summary>
        public static NSImage RotatedImage(NSImage image, int _angle, bool fit)
        {
            try
            {
                nfloat angle = (nfloat)(((360 - _angle) * Math.PI) / 180.0);
                CGRect r1 = new CGRect(0, 0, image.Size.Width, image.Size.Height);

                if(imageRotator==null)
                {
                    imageRotator = new IKImageView();
                }
               
                
                // Loads the image into the shared view and then sets the angle; the view's Image
                // is read back as the rotated result. Passing CGSize.Empty makes the new NSImage
                // take its size from the CGImage.
                imageRotator?.SetImageimageProperties(image.CGImage, new NSDictionary());
                imageRotator.RotationAngle = angle;
            
                return new NSImage(imageRotator.Image, CGSize.Empty);
            }catch(Exception)
            {
                return null;
            }
            
        }

        /// <summary>
        /// Rewinds the stream and decodes it into an NSImage returned as object. A null stream or a
        /// decoding exception gives null.
        /// </summary>
        public static async Task<object> CreateImageResource(Stream imgStream, bool isImport = false)
        {
            if (imgStream != null)
            {
                try
                {
                    imgStream.Seek(0, SeekOrigin.Begin);

                    NSImage img = NSImage.FromStream(imgStream);
                    // Task.Delay(0) returns an already completed task, so this await finishes
                    // synchronously and the method effectively runs on the caller's thread.
                    await Task.Delay(0);
                    return img;
                }catch(Exception)
                {
                    return null;
                }
                
            }
            return null;
        }

        public static void FreeImageResource(object imgObject)
        {
        }

        /// <summary>
        /// Reads the metadata of image index 0 without decoding pixels and hands width, height and
        /// resolution to the callbacks, any of which may be null. Reading starts at the stream's
        /// current position, because this method does not rewind. On an exception it returns false
        /// and calls no callback.
        /// </summary>
        public static async Task<bool> GetImageProperties(Stream imgStream, Action<int> setWidth, Action<int> setHeight, Action<int> setResolution)
        {
            try
            {
                using (NSData data = NSData.FromStream(imgStream))
                {
                    using (CGImageSource src = CGImageSource.FromData(data))
                    {
                        using (var opt = new NSDictionary())
                        using (NSDictionary imgProps = src.CopyProperties(opt,0))
                        {
                            
                            // The value is converted through its string form; a missing key gives
                            // 0.
                            var pixelWidth = imgProps.ObjectForKey(CGImageProperties.PixelWidth) is NSObject pw ? Convert.ToInt32(pw.ToString()) : 0;
                            var pixelHeight = imgProps.ObjectForKey(CGImageProperties.PixelHeight) is NSObject ph ? Convert.ToInt32(ph.ToString()) : 0;

                            // Uses the EXIF focal-plane X resolution when present as a number, and
                            // otherwise pixel width divided by 8 with integer division. For
                            // example, a 2550-pixel-wide image without that EXIF key gives 318.
                            var resolution = (imgProps.ObjectForKey(CGImageProperties.ExifDictionary) as NSDictionary)?.ObjectForKey(CGImageProperties.ExifFocalPlaneXResolution) is NSNumber xRes ? xRes.Int32Value : (pixelWidth / 8);
                            setWidth?.Invoke(pixelWidth);
                            setHeight?.Invoke(pixelHeight);
                            setResolution?.Invoke(resolution);

                            return true;
                        }
                    }
                }
            }catch (Exception)
            {
                await Task.Delay(0); // to remove warning
                return false;
            }
        }


        /// <summary>
        /// Does the same computation as GetImageProperties but rewinds first and returns only the
        /// resolution. A null stream or any exception gives 0, which is the same value a zero-width
        /// image without EXIF resolution produces.
        /// </summary>
        public static async Task<int> TryGetImageDPI(Stream imgStream)
        {
            if(imgStream==null)
            {
                return 0;
            }
            try
            {
                imgStream.Seek(0, SeekOrigin.Begin);

                using (NSData data = NSData.FromStream(imgStream))
                {
                    using (CGImageSource src = CGImageSource.FromData(data))
                    {
                        using (var opt = new NSDictionary())
                        using (NSDictionary imgProps = src.CopyProperties(opt, 0))
                        {

                            var pixelWidth = imgProps.ObjectForKey(CGImageProperties.PixelWidth) is NSObject pw ? Convert.ToInt32(pw.ToString()) : 0;
                            var pixelHeight = imgProps.ObjectForKey(CGImageProperties.PixelHeight) is NSObject ph ? Convert.ToInt32(ph.ToString()) : 0;

                            var resolution = (imgProps.ObjectForKey(CGImageProperties.ExifDictionary) as NSDictionary)?.ObjectForKey(CGImageProperties.ExifFocalPlaneXResolution) is NSNumber xRes ? xRes.Int32Value : (pixelWidth / 8);
                            return resolution;
                        }
                    }
                }
            }
            catch (Exception)
            {
                await Task.Delay(0); // to remove warning
                return 0;
            }

            

        }

        /// <summary>
        /// Rewinds, decodes, rotates through RotatedImage, then crops to the bounds, which are
        /// measured on the rotated image, and encodes the result as JPEG. If RotatedImage returns
        /// null, reading its Size throws, and the exception handler returns null.
        /// </summary>
        public static async Task<Stream> CropOrRotateImage(Stream src, int angle, IXVEVO.ExtensionsVm.ScanCapture.DataClasses.Bounds bounds)
        {
            try
            {
                CGRect rect = new CGRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                src.Seek(0, SeekOrigin.Begin);
                using (NSImage image = NSImage.FromStream(src))
                {
                    using (NSImage rotatedImage = RotatedImage(image, angle, rect.IsEmpty))
                    {
                        // The rectangle starts at the origin and covers the rotated image's size,
                        // so the intersection clamps the bounds to the image. For example, a
                        // 1000×800 image with bounds (900,700,300,300) crops to (900,700,100,100).
                        var imgRect = new CGRect(CGPoint.Empty, rotatedImage.Size);

                        // Empty bounds, or bounds lying entirely outside the image, skip cropping
                        // and return the whole rotated image.
                        if (!rect.IsEmpty && rect.IntersectsWith(imgRect))
                        {
                            rect.Intersect(imgRect);

                            // The destination has the clamped size. The source sub-rectangle is
                            // drawn into it at the origin with Copy at full opacity. LockFocus and
                            // UnlockFocus bracket the draw so that it targets dest.
                            using (var dest = new NSImage(rect.Size))
                            {
                                var srcr = new CGRect(CGPoint.Empty, rect.Size);

                                dest.LockFocus();
                                rotatedImage.DrawInRect(srcr, rect, NSCompositingOperation.Copy, 1.0f);
                                dest.UnlockFocus();

                                return JpegStreamFromNSImage(dest);
                            }
                        }
                        else
                        {
                            return JpegStreamFromNSImage(rotatedImage);
                        }
                    }
                }
            }catch(Exception)
            {
                await Task.Delay(0);
                return null;
            }
            
        }

        /// <summary>
        /// Decodes the image and treats width × height of its size as the pixel count. Above
        /// 80,000,000, it marks the manager as a large file when one is given and returns false.
        /// For example, 10000×9000 = 90,000,000 counts as large. Seeking and decoding happen before
        /// the try, so their exceptions reach the caller.
        /// </summary>
        public static async Task<bool> TryGetImagePixels(Stream imgStream, DataClasses.ImageObjectManager imageObjectManager = null)
        {
            imgStream.Seek(0, SeekOrigin.Begin);
            using (NSImage srcImage = NSImage.FromStream(imgStream))
            {
                try
                {
                    var pixelSize = srcImage.Size.Width * srcImage.Size.Height;
                    if (pixelSize > 80000000)
                    {
                        if (imageObjectManager != null)
                        {
                            imageObjectManager.IsLargeFile = true;
                        }
                        return false;
                    }
                    return true;
                }catch(OutOfMemoryException outOfMemoryException)
                {
                    return false;
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
            }
        }

        public static async Task<Stream> AdjustBrightness(Stream src, double value, int resolution)
        {

            await Task.Delay(0);
            return null;


        }

        /// <summary>
        /// Goes through the TIFF form to get a bitmap representation, encodes that as JPEG and
        /// returns the bytes in a new MemoryStream at position 0 owned by the caller.
        /// </summary>
        public static Stream JpegStreamFromNSImage(NSImage image)
        {
            using (NSBitmapImageRep image_rep = new NSBitmapImageRep(image.AsTiff()))
            using (NSData data = image_rep.RepresentationUsingTypeProperties(AppKit.NSBitmapImageFileType.Jpeg))
            { 
                var stream = new MemoryStream(data.ToArray());
                stream.Seek(0, SeekOrigin.Begin);
                
                return stream;
            }
            
        }

        /// <summary>
        /// Reads the whole file at storagefile.Path into memory, gets NSData for it through
        /// ImageSource, wraps that in a ScanImage and runs BookDewarp on it. Returns the resulting
        /// NSObject array, or null if reading or dewarping throws.
        /// </summary>
        internal static async Task<NSObject[]> ProcessBookDewarpAsync(Jarvis.Storage.IHPFile storagefile)
        {
            NSObject[] outputImages = null;

            byte[] imageByteArray = null;
            NSData data = null;
            try
            {
                using (FileStream source = File.OpenRead(storagefile.Path))
                {
                    MemoryStream ms = new MemoryStream();
                    source.CopyTo(ms);
                    imageByteArray = ms.ToArray();
                    if (imageByteArray != null)
                    {
                        data = ImageSource.FromStream(() => new MemoryStream(imageByteArray))._fileData;
                        if (data != null)
                        {
                            RalmeZo.ScanImage inputimage = null;
                            inputimage = new RalmeZo.ScanImage(data, RalmeZo.ImageFileType.FILE_FORMAT_JFIF, RalmeZo.ImageSourceType.SRC_IMAGE_TYPE_FILE);



                            // Task.Run moves the dewarp off the calling thread; the closure stores
                            // the result in outputImages, which is read after the await completes.
                            await Task.Run(() =>
                            {
                                outputImages = RalmeZo.ImagingHelper.BookDewarp(inputimage);
                            });

                        }
                    }

                   
                }
            }
            catch (Exception ex)
            {
                return outputImages;

            }
            return outputImages;
        }

        /// <summary>
        /// Each entry of the installed-language list is an NSArray whose first element is taken as
        /// the language code. Exceptions are swallowed and the codes gathered so far are returned.
        /// When oCrAsset is null, the Length access throws, so the collection comes back empty.
        /// </summary>
        internal static async Task<ObservableCollection<string>> GetInstalledLanguages()
        {
            await Task.Delay(0);
            ObservableCollection<string> installedlang = new ObservableCollection<string>();
            try
            {

                var installedlanglist = oCrAsset?.GetInstalledLanguageList();
                for (int i = 0; i < installedlanglist.Length; i++)
                {
                    NSString[] installedcode = NSArray.FromArray<NSString>((NSArray)installedlanglist[i]);
                    installedlang.Add(installedcode[0]);

                }

            }

            catch (Exception ex)
            {

            }
            return installedlang;
        }


        /// <summary>
        /// Works in a fixed order: install the bundled languages, validate the arguments, build the
        /// config, add the images to a job, and pass the job to ocrHandler.DoOCR. If the language
        /// install reports false, nothing further happens. The method returns no OCR output itself.
        /// </summary>
        internal static async Task PerformOCR(string[] inputImages, Jarvis.Storage.IHPFile file, string extension, string languageCode, int resolution = 300, Jarvis.Storage.IHPFile ocrTempFilePath = null, RalmeZo.OCRHandler ocrHandler = null)
        {
            _logger?.LogEnter();
            await Task.Delay(0);
            if (await InstallDefaultLanguage())
            {
                try
                {
                    if (validateConfig(inputImages, file?.Path, extension, languageCode, ocrHandler, ocrTempFilePath))
                    {
                        _logger?.LogEnter("starts PerformOCR");
                        oCRConfig = new RalmeZo.OCRConfig();
                        oCRConfig.OcrLang = languageCode;
                        RalmeZo.OCRFormat format = RalmeZo.OCRFormat.OCR_FORMAT_NONE;
                        // Matching is exact and case-sensitive, so "PDF", or any extension not
                        // listed, leaves OCR_FORMAT_NONE.
                        if (extension == "pdf")
                            format = RalmeZo.OCRFormat.OCR_FORMAT_PDF;
                        else if (extension == "docx")
                            format = RalmeZo.OCRFormat.OCR_FORMAT_DOCX;
                        else if (extension == "txt")
                            format = RalmeZo.OCRFormat.OCR_FORMAT_TEXT;
                        else if (extension == "json")
                            format = RalmeZo.OCRFormat.OCR_FORMAT_JSON;

                        oCRConfig.OcrFormat = format;
                        oCRConfig.Resolution = resolution;
                        // ocrTempFilePath is non-null here because validateConfig has already
                        // rejected null; its path becomes the engine's save path.
                        oCRConfig.OcrSaveFilePath = ocrTempFilePath.Path;

                        RalmeZo.OCRJobBuilder jobBuilder = new RalmeZo.OCRJobBuilder(oCRConfig);
                        jobBuilder.AddFiles(inputImages);
                        var OCRJob = jobBuilder.Build();

                        ocrHandler.DoOCR(OCRJob);
                    }
                    else
                    {
                        _logger?.LogEnter(" failed to starts PerformOCR");
                    }

                }
                catch (Exception ex)
                {
                    // This handler calls _logger directly, unlike the null-conditional calls
                    // elsewhere in the method.
                    _logger.LogException("Exception in PerformOCR", ex);
                }

            }
        }

        /// <summary>
        /// Forwards the cancel request to the given handler.
        /// </summary>
        internal static void CancelOcr(RalmeZo.OCRHandler ocrHandler = null)
        {
            ocrHandler.CancelOCR();

        }
        /// <summary>
        /// Returns false at the first failed check and logs which one it was. Only null is rejected
        /// for languageCode and format, so empty strings pass.
        /// </summary>
        static bool validateConfig(string[] inputImages, string savePath, string format, string languageCode, RalmeZo.OCRHandler ocrHandler, Jarvis.Storage.IHPFile ocrTempFilePath)
        {
            if (inputImages == null
               || (inputImages != null && inputImages.Length == 0))
            {
                _logger?.LogEnter("validateConfig &&& inputImages = " + inputImages);
                return false;
            }
            if (languageCode == null)
            {
                _logger?.LogEnter("languageCode is null");
                return false;
            }

            if (format == null)
            {
                _logger?.LogEnter("format is null");
                return false;
            }

            if (ocrHandler == null)
            {
                _logger?.LogEnter("ocrHandler is null");
                return false;
            }

            if (ocrTempFilePath == null)
            {
                _logger?.LogEnter("ocrTempFilePath is null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks availability against the shared oCrAsset at its default version.
        /// </summary>
        internal static bool IsLanguageAvailable(string languageCode)
        {
            return oCrAsset.IsLanguageAvailable(languageCode, oCrAsset.DefaultVersion);
        }


        /// <summary>
        /// Scans Contents/Resources/OCRLanguage.bundle inside the app bundle. Each file's name up
        /// to its first dot is taken as a language code (for example "eng.dat" gives "eng"), and
        /// the file is installed only if that code is not already available. A missing folder gives
        /// true. Any failed install or exception gives false, and the loop keeps going after a
        /// failed install.
        /// </summary>
        public static async Task<bool> InstallDefaultLanguage()
        {
            _logger?.LogEnter();
            await Task.Delay(0);
            bool bResult = true;
            try
            {

                NSError err = new NSError();
                DirectoryInfo folder = new DirectoryInfo(System.IO.Path.Combine(NSBundle.MainBundle.BundlePath, "Contents/Resources/OCRLanguage.bundle"));
                if (folder.Exists)
                {
                    foreach (FileInfo file in folder.GetFiles())
                    {
                        String[] code = file.Name.Split('.');

                        if (!IsLanguageAvailable(code[0]))
                        {
                            var status = oCrAsset.InstallLanguage(code[0], oCrAsset.DefaultVersion, file.FullName);
                            if (status != RalmeZo.OCRAssetStatus.HP_OCR_ASSET_STATUS_PASS)
                            {
                                bResult = false;
                            }

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                bResult = false;
                _logger.LogException("Exception in InstallDefaultLanguage", ex);
            }
            return bResult;



        }


        /// <summary>
        /// Handles only langcodeList[index] on each call, and only when the token is non-empty, the
        /// list is non-empty and ocrAsset is given. Availability is checked against the shared
        /// oCrAsset while the download goes through the ocrAsset argument. A null list or an
        /// out-of-range index throws inside the try and is logged. The returned string stays empty
        /// on every path.
        /// </summary>
        internal static async Task<string> DownloadAndInstallLanguage(string token, List<string> langcodeList, RalmeZo.OCRAsset ocrAsset = null, int index = 0)
        {
            _logger?.LogEnter();
            await Task.Delay(0);
            string sSuccessCode = string.Empty;
            try
            {
                if (token != null && token.Length > 0 && langcodeList.Count > 0 && ocrAsset != null)
                {

                    _logger?.LogEnter("Starts DownloadAndInstallLanguage");

                    string langcode = langcodeList[index];
                    if (!IsLanguageAvailable(langcode))
                    {
                        // The download uses the stored asset stack set by SetRalmeZoAssetStack, not
                        // one passed in.
                        ocrAsset.DownloadAndInstallLanguage(langcode, ocrAsset.DefaultVersion, token, ralmeZoAssetStack);
                    }
                }

                else
                {

                    // Logs the token's length rather than the token itself, along with the list
                    // count and the asset.
                    _logger?.LogEnter("Fails to Starts DownloadAndInstallLanguage token :" + token?.Length + "langcodeList :" + langcodeList?.Count + "ocrAsset :" + ocrAsset);
                }

            }

            catch (Exception ex)
            {
                _logger.LogException("Exception in DownloadAndInstallLanguage", ex);
            }
            return sSuccessCode;
        }

        /// <summary>
        /// Cancels through the shared oCrAsset, not through an asset passed to
        /// DownloadAndInstallLanguage.
        /// </summary>
        internal static void CancelDownload()
        {
            oCrAsset.CancelLanguageDownload();
        }

        /// <summary>
        /// Checks against a newly created OCRAsset at that asset's DefaultVersion, not against the
        /// shared oCrAsset.
        /// </summary>
        internal static bool IsvalidLanguage(string langCode, string version)
        {
            var ocrAsset = new RalmeZo.OCRAsset();
            return ocrAsset.IsLanguageAvailable(langCode, ocrAsset.DefaultVersion);
        }

        /// <summary>
        /// Has to be called before DownloadAndInstallLanguage, which reads this stored stack.
        /// </summary>
        internal static void SetRalmeZoAssetStack(RalmeZo.OCRAssetStack assetStack)
        {
            ralmeZoAssetStack = assetStack;
        }

        /// <summary>
        /// Encodes the scan image's platform CGImage as JPEG and returns the bytes in a new
        /// MemoryStream at position 0.
        /// </summary>
        internal static async Task<Stream> ConvertScanImageToJpeg(RalmeZo.ScanImage image)
        {
            await Task.Delay(0);
            using (CGImage cimg = image.PlatformImage.CGImage)
            using (NSBitmapImageRep image_rep = new NSBitmapImageRep(cimg))
            using (NSData data = image_rep.RepresentationUsingTypeProperties(AppKit.NSBitmapImageFileType.Jpeg))
            {
                var stream = new MemoryStream(data.ToArray());
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
        }

        /// <summary>
        /// Waits while another call holds the flag, sets it, opens the file for reading, then
        /// clears the flag before returning, including when opening fails. Open failures are
        /// swallowed, so a null file or a failed open gives null. A stream that did open is rewound
        /// to position 0.
        /// </summary>
        static async Task<Stream> LoadImage(IXVEVO.Jarvis.Storage.IHPFile storageFile)
        {
            while (bInLoadImage)
            {
                await Task.Delay(1000);
            }
            if (!bInLoadImage)
            {
                bInLoadImage = true;
                Stream image = null;
                if (storageFile != null)
                {
                    try
                    {
                        image = await storageFile.OpenAsync(IXVEVO.Jarvis.Storage.JStorageFileAccess.Read, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                bInLoadImage = false;
                if(image != null)
                {
                    image.Seek(0, SeekOrigin.Begin);
                }
                return image;
            }
            return null;
        }

        /// <summary>
        /// Wraps PixelBytes as 8-bit premultiplied RGBA in big-endian byte order, using generic
        /// RGB, to build a CGImage. It encodes that as JPEG in memory, decodes it back, and adds it
        /// to a single-image JPEG destination at the file path, tagged with the resolution as both
        /// DPI values. Returns true once the image has been added, or false if anything throws.
        /// </summary>
        internal static async Task<bool> ConvertToImage(IXVEVO.PageLiftProxy.PageLift.Image image, string filename, int resolution = 0)
        {
            await Task.Delay(0);
            bool bResult = false;
            try
            {
                using (CGColorSpace cspaceRGB = CGColorSpace.CreateDeviceRGB())
                using (CGColorSpace cspace = CGColorSpace.CreateGenericRgb())
                using (CGBitmapContext bmc = new CGBitmapContext(image.PixelBytes, (nint)image.Width, (nint)image.Height, 8, (nint)image.BytesPerRow, cspace, CGBitmapFlags.PremultipliedLast | CGBitmapFlags.ByteOrder32Big))
                using (CGImage cgimage = bmc.ToImage())
                using (NSUrl url = new NSUrl(filename, false))
                using (CGImageDestination saveImage = CGImageDestination.Create(url, UTType.JPEG, 1))
                {
                    // With the default resolution of 0, both DPI properties are written as 0.
                    using (NSDictionary properties = new NSDictionary("DPIHeight", resolution, "DPIWidth", resolution))
                    using (NSBitmapImageRep bitmapRep = new NSBitmapImageRep(cgimage))
                    using (var attr = new NSDictionary(NSBitmapImageRep.CompressionFactor, 1.0f))
                    using (var imgData = bitmapRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg))
                    using (MemoryStream memory = new MemoryStream(imgData.ToArray()))
                    {
                        memory.Seek(0, SeekOrigin.Begin);
                        using (NSImage img = NSImage.FromStream(memory))
                        {
                            Console.WriteLine("Add image to destination");
                            saveImage.AddImage(img.CGImage, properties);
                            bResult = true;
                        }
                    }
                    
                    // Close finalizes the destination, which is when the file is written; an image
                    // only added would not reach disk.
                    saveImage.Close();
                }
                
            }catch(Exception ex)
            {
                _logger.LogException("Exception in ConvertToImage", ex);
            }
            return bResult;
        }

        /// <summary>
        /// Opens the PDF at savefile.Path and writes it back to that same path with the given
        /// password as both user and owner password. Returns true once Write returns without
        /// throwing, and false on an exception.
        /// </summary>
        internal static async Task<bool> ConvertToSecurePdf(string password, IXVEVO.Jarvis.Storage.IHPFile savefile)
        {
            await Task.Delay(0);
            bool bResult = false;
            try
            {
                PdfDocument doc = new PdfDocument(Foundation.NSUrl.FromFilename(savefile.Path));
                PdfDocumentWriteOptions options = new PdfDocumentWriteOptions();
                options.UserPassword = password;
                options.OwnerPassword = password;
                doc.Write(savefile.Path, options);
                bResult = true;
            }catch(Exception)
            {
                bResult = false;
            }
            return bResult;
        }
    }
}
