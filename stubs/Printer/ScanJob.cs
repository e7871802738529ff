// Stand-in for a scanner's jobs (not a real device): the settings a scan protocol sent, and the
// pages the stand-in made from them with SkiaSharp, in the format, resolution and colour asked.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Stubs.Printer
{
    public enum ScanSource { Platen, Adf }
    public enum ScanColor { Color, Gray }
    public enum ScanFormat { Jpeg, Png, Pdf }
    public enum ScanJobState { Processing, Completed, Canceled }

    /// <summary>What a scan job asked for. Offsets and sizes are in 1/300 inch.</summary>
    public sealed class ScanSettings
    {
        public ScanSource Source { get; set; } = ScanSource.Platen;
        public bool Duplex { get; set; }
        public int XResolution { get; set; } = 300;
        public int YResolution { get; set; } = 300;
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Width { get; set; } = 2550;
        public int Height { get; set; } = 3300;
        public ScanColor Color { get; set; } = ScanColor.Color;
        public ScanFormat Format { get; set; } = ScanFormat.Jpeg;
        /// <summary>The body the program sent, as it came.</summary>
        public string Sent { get; set; }

        public int PixelWidth => Math.Max(1, Width * XResolution / 300);
        public int PixelHeight => Math.Max(1, Height * YResolution / 300);

        public string MimeType => Format == ScanFormat.Pdf ? "application/pdf" : Format == ScanFormat.Png ? "image/png" : "image/jpeg";
    }

    public sealed class ScannedPage
    {
        public int Number { get; set; }
        public byte[] Data { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public bool Delivered { get; set; }
    }

    public sealed class ScanJob
    {
        public int Number { get; set; }
        /// <summary>"eSCL", "LEDM" or "WS-Scan".</summary>
        public string Protocol { get; set; }
        public string Uuid { get; } = Guid.NewGuid().ToString();
        public ScanSettings Settings { get; set; }
        public ScanJobState State { get; set; } = ScanJobState.Processing;
        public List<ScannedPage> Pages { get; } = new List<ScannedPage>();
        public DateTime Created { get; } = DateTime.UtcNow;

        /// <summary>A job still processing keeps the scanner busy for a minute at most, as one the program left behind.</summary>
        public bool IsBusy => State == ScanJobState.Processing && DateTime.UtcNow - Created < TimeSpan.FromMinutes(1);

        public int PagesMade => Pages.Count;
        public int PagesDelivered => Pages.FindAll(p => p.Delivered).Count;
    }

    /// <summary>Makes a page as a scanner would hand it over: a drawn sheet at the asked size.</summary>
    internal static class PageMaker
    {
        /// <summary>
        /// Draws the page rather than imaging a sheet as a real scanner does: a white page with a
        /// bar, a circle, one small black square per page number, grey lines and a caption, at the
        /// pixel size the settings give, then encodes it as JPEG at quality 85, PNG, or a one-page
        /// PDF.
        /// </summary>
        public static ScannedPage Make(ScanSettings s, int number)
        {
            int w = s.PixelWidth, h = s.PixelHeight;
            var info = new SKImageInfo(w, h, s.Color == ScanColor.Gray ? SKColorType.Gray8 : SKColorType.Rgba8888, SKAlphaType.Opaque);
            using (var bitmap = new SKBitmap(info))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    Draw(canvas, w, h, s.XResolution, number);
                }
                byte[] data;
                switch (s.Format)
                {
                    case ScanFormat.Png:
                        data = Encode(bitmap, SKEncodedImageFormat.Png, 100);
                        break;
                    case ScanFormat.Pdf:
                        data = Pdf(bitmap, s);
                        break;
                    default:
                        data = Encode(bitmap, SKEncodedImageFormat.Jpeg, 85);
                        break;
                }
                return new ScannedPage { Number = number, Data = data, PixelWidth = w, PixelHeight = h };
            }
        }

        private static void Draw(SKCanvas canvas, int w, int h, int dpi, int number)
        {
            canvas.Clear(SKColors.White);
            float unit = Math.Max(1, dpi / 10f);
            using (var paint = new SKPaint { IsAntialias = true })
            {
                paint.Color = new SKColor(30, 60, 160);
                canvas.DrawRect(unit, unit, w - 2 * unit, unit * 2, paint);
                paint.Color = new SKColor(200, 40, 40);
                canvas.DrawCircle(w / 2f, h / 2f, Math.Min(w, h) / 5f, paint);
                paint.Color = SKColors.Black;
                for (int i = 0; i < number; i++)
                {
                    canvas.DrawRect(unit + i * unit * 2, h - unit * 3, unit, unit, paint);
                }
                paint.Color = new SKColor(90, 90, 90);
                for (float y = unit * 5; y < h - unit * 5; y += unit * 1.5f)
                {
                    canvas.DrawRect(unit * 2, y, (w - unit * 4) * (0.6f + 0.4f * (float)Math.Abs(Math.Sin(y))), unit / 3, paint);
                }
                using (var font = new SKFont(SKTypeface.Default, unit * 1.5f))
                {
                    paint.Color = SKColors.Black;
                    canvas.DrawText("Stand-in scan, page " + number, unit * 2, unit * 4.5f, font, paint);
                }
            }
        }

        private static byte[] Encode(SKBitmap bitmap, SKEncodedImageFormat format, int quality)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(format, quality))
            {
                return data.ToArray();
            }
        }

        private static byte[] Pdf(SKBitmap bitmap, ScanSettings s)
        {
            using (var ms = new MemoryStream())
            {
                using (var doc = SKDocument.CreatePdf(ms, new SKDocumentPdfMetadata { RasterDpi = s.XResolution, Producer = "Stand-in scanner" }))
                {
                    float pw = s.Width * 72f / 300, ph = s.Height * 72f / 300;
                    var page = doc.BeginPage(pw, ph);
                    using (var jpeg = SKImage.FromEncodedData(Encode(bitmap, SKEncodedImageFormat.Jpeg, 85)))
                    {
                        page.DrawImage(jpeg, new SKRect(0, 0, pw, ph));
                    }
                    doc.EndPage();
                    doc.Close();
                }
                return ms.ToArray();
            }
        }
    }
}
