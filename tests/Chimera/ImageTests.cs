/*
 * Exercises the scan image code on JPEG files that it makes itself in a fresh temporary folder.
 * PDFWriter builds one- and two-page PDFs that PdfPig then opens. ImageTools reads a frame height
 * held only in a DNL segment. The image processing model renders a page with a crop and a quarter
 * turn.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Chimera.ImageProcessing;
using Chimera.Scan.DataModel;
using Common;
using PCLStorage;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UglyToad.PdfPig;
using Xunit;

namespace Tests.Chimera
{
    public sealed class ImageTests : IDisposable
    {
        /// <summary>
        /// A new folder with a fresh GUID in its name for each test instance, so tests never share
        /// files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "chimera-image-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            // A page's thumbnail is still made in the background and may be writing here.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Writes a single-colour JPEG of the given size into the folder and returns its path.
        /// </summary>
        private string Jpeg(string name, int width, int height)
        {
            string path = Path.Combine(_folder, name);
            using (var image = new Image<Rgba32>(width, height, new Rgba32(200, 120, 40)))
            {
                image.SaveAsJpeg(path);
            }
            return path;
        }

        [Fact]
        public async Task PDFWriter_WritesATwoPagePdfThatOpens()
        {
            var pdf = await (await FileSystem.Current.GetFolderFromPathAsync(_folder)).CreateFileAsync("scan.pdf", CreationCollisionOption.ReplaceExisting);
            var writer = new PDFWriter();
            await writer.StartFile(pdf);
            // At 150 dpi, 1275 by 1650 pixels is 8.5 by 11 inches, which is 612 by 792 points at
            // 72 per inch; the second image is the same page turned, so its width is 792.
            foreach (var page in new[] { Jpeg("p1.jpg", 1275, 1650), Jpeg("p2.jpg", 1650, 1275) })
            {
                var info = Image.Identify(page);
                var added = await writer.InsertImage(await FileSystem.Current.GetFileFromPathAsync(page),
                    new ImageParams { width = (uint)info.Width, height = (uint)info.Height, dpi = 150 });
                Assert.True(added);
            }
            await writer.EndFile();

            using (var document = PdfDocument.Open(pdf.Path))
            {
                Assert.Equal(2, document.NumberOfPages);
                Assert.Equal(612, document.GetPage(1).Width, 0);
                Assert.Equal(792, document.GetPage(1).Height, 0);
                Assert.Equal(792, document.GetPage(2).Width, 0);
                Assert.Single(document.GetPage(2).GetImages());
            }
        }

        [Fact]
        public async Task PDFWriter_WritesASecondPdfThatOpensWithItsOwnPage()
        {
            var folder = await FileSystem.Current.GetFolderFromPathAsync(_folder);
            var writer = new PDFWriter();
            // One writer starts, fills and ends two files in turn; only the second file is
            // inspected.
            foreach (var (name, page) in new[] { ("first.pdf", Jpeg("a.jpg", 1275, 1650)), ("second.pdf", Jpeg("b.jpg", 1275, 1650)) })
            {
                await writer.StartFile(await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting));
                Assert.True(await writer.InsertImage(await FileSystem.Current.GetFileFromPathAsync(page),
                    new ImageParams { width = 1275, height = 1650, dpi = 150 }));
                await writer.EndFile();
            }

            string path = Path.Combine(_folder, "second.pdf");
            using (var document = PdfDocument.Open(path))
            {
                Assert.Equal(1, document.NumberOfPages);
                Assert.Single(document.GetPage(1).GetImages());
            }

            // Each in-use xref entry gives the byte offset of its own object.
            string text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(path));
            // Takes the text from the last xref keyword on, split at carriage returns: element 1
            // is the subsection header, whose first number is the first object number, and each
            // element after it up to trailer is one entry.
            var lines = text.Substring(text.LastIndexOf("\rxref\r", StringComparison.Ordinal) + 1).Split('\r');
            int number = int.Parse(lines[1].Split(' ')[0]);
            for (int i = 2; lines[i] != "trailer"; i++, number++)
            {
                if (lines[i].EndsWith(" n "))
                {
                    // An in-use entry starts with a ten-digit byte offset; the text at that offset
                    // must open the object with the entry's number and generation 0.
                    Assert.StartsWith(number + " 0 obj", text.Substring(int.Parse(lines[i].Substring(0, 10))));
                }
            }
        }

        [Fact]
        public async Task PatchJpegHeader_TakesTheHeightFromTheDnlMarker()
        {
            // A scanner that streams its page writes 0 as the frame height and puts the real height
            // in a DNL marker near the end of the file.
            string path = Jpeg("dnl.jpg", 64, 48);
            var bytes = File.ReadAllBytes(path);
            int sof = ImageTools.FindFirstOccurrence(bytes, new byte[] { 0xFF, 0xC0, 0x00 }, new byte[] { 0x0B, 0x11 });
            // In the baseline frame header, the bytes five and six after the marker's start hold
            // the frame height, so zeroing them leaves only the DNL segment to give it.
            bytes[sof + 5] = 0;
            bytes[sof + 6] = 0;
            var withDnl = new byte[bytes.Length + 6];
            // All but the final two bytes, the end-of-image marker, are kept; the eight bytes
            // after them add a four-byte DNL segment whose height bytes are 0x0030, which is 48,
            // then the end marker again, so the file grows by 8 - 2 = 6 bytes.
            Array.Copy(bytes, withDnl, bytes.Length - 2);
            new byte[] { 0xFF, 0xDC, 0x00, 0x04, 0x00, 0x30, 0xFF, 0xD9 }.CopyTo(withDnl, bytes.Length - 2);
            File.WriteAllBytes(path, withDnl);

            int height = await ImageTools.PatchJpegHeader(await FileSystem.Current.GetFileFromPathAsync(path));

            Assert.Equal(48, height);
            var dims = await ImageTools.GetJpegWidthHeight(await FileSystem.Current.GetFileFromPathAsync(path));
            Assert.Equal(64, dims.Width);
            Assert.Equal(48, dims.Height);
        }

        [Fact]
        public async Task RenderOutputImage_AppliesRotationAndCrop()
        {
            CapturedImage.JobFolder = _folder;
            var page = new CapturedImage(Jpeg("page.jpg", 400, 300), 400, 300, 150);
            // The test expects the 400 by 300 page to be cut to 200 by 300 and then turned a
            // quarter, giving an output 300 wide and 200 high.
            page.CropRectUpright = new Rect(0, 0, 200, 300);
            page.Rotation = 90;
            string output = Path.Combine(_folder, "out.jpg");

            Assert.True(await ImageProcessingModel.Instance.RenderOutputImage(page, output));

            var info = Image.Identify(output);
            Assert.Equal(300, info.Width);
            Assert.Equal(200, info.Height);
        }
    }
}
