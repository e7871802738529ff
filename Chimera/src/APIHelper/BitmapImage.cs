using System;
using System.IO;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Chimera.APIHelper
{
    /// <summary>
    /// An image file read into, or written from, a buffer of 4 bytes per pixel (red, green, blue,
    /// alpha), rows of Width * 4 bytes.
    /// </summary>
    public interface IBitmapImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int Resolution { get; }
        byte[] Data { get; }

        /// <summary>Reads only the size and resolution of the file.</summary>
        Task GetBoundariesOnly();

        /// <summary>Reads the pixels, shrunk to fit the desired size when one was given.</summary>
        Task ToPixelArrayAsync();
    }

    /// <summary>
    /// Reads and writes JPEG (or PNG, by file extension) scan images. A desired width and height
    /// bound the pixels that are read or written by DownsampleImage; the aspect ratio is kept and
    /// an image is never enlarged.
    /// </summary>
    public class BitmapImage : IBitmapImage
    {
        private readonly string _filename;
        private readonly int _desiredWidth;
        private readonly int _desiredHeight;

        public static bool CanDownsample => true;
        public static bool CanDetermineSize => true;

        public BitmapImage(string filename, int desiredWidth, int desiredHeight)
        {
            _filename = filename;
            _desiredWidth = desiredWidth;
            _desiredHeight = desiredHeight;
        }

        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>Dots per inch; 0 when the file does not say.</summary>
        public int Resolution { get; set; }

        public byte[] Data { get; set; }

        /// <summary>JPEG quality, 1 to 100, for the files this writes; 0 writes at full quality.</summary>
        public int Compression { get; set; }

        public Task GetBoundariesOnly()
        {
            var info = Image.Identify(_filename);
            if (info == null)
            {
                throw new InvalidDataException("Not an image: " + _filename);
            }
            Width = info.Width;
            Height = info.Height;
            Resolution = Dpi(info.Metadata);
            return Task.CompletedTask;
        }

        public Task ToPixelArrayAsync()
        {
            using (var image = Image.Load<Rgba32>(_filename))
            {
                Resolution = Dpi(image.Metadata);
                FitDesiredSize(image);
                Width = image.Width;
                Height = image.Height;
                Data = new byte[Width * Height * 4];
                image.CopyPixelDataTo(Data);
            }
            return Task.CompletedTask;
        }

        public async Task SaveFile()
        {
            using (var image = Image.LoadPixelData<Rgba32>(Data, Width, Height))
            {
                await Save(image, _filename);
            }
        }

        /// <summary>
        /// Writes the file shrunk to fit the desired size to destFile; Width and Height then hold
        /// the size written.
        /// </summary>
        public async Task DownsampleImage(string destFile)
        {
            using (var image = Image.Load<Rgba32>(_filename))
            {
                Resolution = Dpi(image.Metadata);
                FitDesiredSize(image);
                Width = image.Width;
                Height = image.Height;
                await Save(image, destFile);
            }
        }

        public void Dispose()
        {
            Data = null;
        }

        private void FitDesiredSize(Image image)
        {
            if (_desiredWidth <= 0 || _desiredHeight <= 0 ||
                (image.Width <= _desiredWidth && image.Height <= _desiredHeight))
            {
                return;
            }
            double scale = Math.Min((double)_desiredWidth / image.Width, (double)_desiredHeight / image.Height);
            image.Mutate(x => x.Resize(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))));
        }

        private async Task Save(Image image, string filename)
        {
            if (Resolution > 0)
            {
                image.Metadata.ResolutionUnits = PixelResolutionUnit.PixelsPerInch;
                image.Metadata.HorizontalResolution = Resolution;
                image.Metadata.VerticalResolution = Resolution;
            }
            if (string.Equals(Path.GetExtension(filename), ".png", StringComparison.OrdinalIgnoreCase))
            {
                await image.SaveAsPngAsync(filename);
            }
            else
            {
                int quality = Compression > 0 ? Math.Min(Compression, 100) : 100;
                await image.SaveAsJpegAsync(filename, new JpegEncoder { Quality = quality });
            }
        }

        private static int Dpi(ImageMetadata metadata)
        {
            switch (metadata.ResolutionUnits)
            {
                case PixelResolutionUnit.PixelsPerInch:
                    return (int)Math.Round(metadata.HorizontalResolution);
                case PixelResolutionUnit.PixelsPerCentimeter:
                    return (int)Math.Round(metadata.HorizontalResolution * 2.54);
                case PixelResolutionUnit.PixelsPerMeter:
                    return (int)Math.Round(metadata.HorizontalResolution * 0.0254);
                default:
                    return 0;
            }
        }
    }
}
