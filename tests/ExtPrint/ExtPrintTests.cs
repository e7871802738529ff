/*
 * Tests the PDF writer for scanned pages, saving shared documents into a picked folder, the scan
 * check for a remote printer, the duplex and media size lists of the print options, and an
 * installer command with long output. ScanAndDocTests makes a temporary folder for each test
 * instance and deletes it in Dispose, and its Jpeg helper writes solid-colour images into it.
 * Labels answers each resource id with the id itself, so expected texts can be written as ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.DocProviderVm;
using IXVEVO.ExtensionsVm.IppPrintVm;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.ExtensionsVm.ScanCapture.Utils;
using IXVEVO.ExtensionsVm.ScanCapture.ViewModels;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Stubs.Printer;
using UglyToad.PdfPig;
using Xunit;

namespace Tests.ExtPrint
{
    [Collection("ResourceModuleRegistry")]
    public sealed class ScanAndDocTests : IDisposable
    {
        /// <summary>
        /// Created when each test instance is built, under a fresh name, so tests do not share
        /// files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "extprint-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Writes a solid-colour JPEG of the given pixel size into the test folder and returns its
        /// path.
        /// </summary>
        private string Jpeg(string name, int width, int height)
        {
            string path = Path.Combine(_folder, name);
            using (var image = new Image<Rgba32>(width, height, new Rgba32(30, 90, 160)))
            {
                image.SaveAsJpeg(path);
            }
            return path;
        }

        [Fact]
        public async Task ScannedPagesAreWrittenIntoOnePdf()
        {
            var logger = new LogHelper(null);
            var pdf = new HPFile(Path.Combine(_folder, "scan.pdf"), logger);
            var writer = new PDFWriter(logger);
            await writer.StartFile(pdf);
            Assert.True(await writer.InsertImage(new HPFile(Jpeg("p1.jpg", 1200, 1600), logger)));
            Assert.True(await writer.InsertImageStream(File.OpenRead(Jpeg("p2.jpg", 1600, 1200))));
            await writer.EndFile();

            using (var document = PdfDocument.Open(pdf.Path))
            {
                // Without a resolution in the image, a page is taken as width / 8 dpi wide.
                Assert.Equal(2, document.NumberOfPages);
                // Page 1 is 1200 x 1600 pixels, so 1200 / 8 = 150 dpi, 8 in = 576 pt wide and 1600
                // / 150 = 10.67 in = 768 pt tall; page 2, 1600 x 1200 at 200 dpi, is 6 in = 432 pt
                // tall.
                Assert.Equal(576, document.GetPage(1).Width, 0);
                Assert.Equal(768, document.GetPage(1).Height, 0);
                Assert.Equal(432, document.GetPage(2).Height, 0);
                Assert.Single(document.GetPage(2).GetImages());
            }
        }

        [Fact]
        public async Task APageThatCannotBeAddedLeavesNoPartialPdf()
        {
            var logger = new LogHelper(null);
            var pdf = new HPFile(Path.Combine(_folder, "failed.pdf"), logger);
            var writer = new PDFWriter(logger);
            await writer.StartFile(pdf);
            // An empty stream holds no image, so the insert fails, and the file that StartFile
            // began must no longer exist.
            Assert.False(await writer.InsertImageStream(new MemoryStream()));
            Assert.False(File.Exists(pdf.Path));
        }

        [Fact]
        public async Task SharedDocumentsAreSavedIntoThePickedFolder()
        {
            var logger = new LogHelper(null);
            string scan = Jpeg("shared.jpg", 40, 30);
            var target = Directory.CreateDirectory(Path.Combine(_folder, "picked")).FullName;
            var docs = new List<IDoc>
            {
                new MemoryStreamDoc(new HPFile(scan, logger), "image/jpeg", "scan.jpg", (int)new FileInfo(scan).Length, logger),
                new FileDocUtility("recognized text", logger),
            };

            // Writes each document into the folder given by its token, the memory stream document
            // under its file name "scan.jpg".
            await new DocProviderFileService().SendFilesToDestination(new HPFolder(target).Token, docs);

            Assert.Equal(File.ReadAllBytes(scan), File.ReadAllBytes(Path.Combine(target, "scan.jpg")));
            // A document without a file name is saved under its id.
            Assert.Equal("recognized text", File.ReadAllText(Path.Combine(target, docs[1].Id)));
        }

        [Fact]
        public async Task ARemotePrinterThatCannotScan_ShowsThatScanIsNotAvailable()
        {
            using var standIn = PrinterStandIn.Start();
            ResourceModule.UnregisterAll();
            // Labels answers the error text with its resource id, which is what the assertion on
            // ErrorMsgHeaderBody compares.
            ResourceModule.Register(ResourceModuleId.ScanCapture, new IppPrintOptionTests.Labels());
            var printer = new DeviceDataContract { IsRemotePrinter = true };
            printer.Discovery.Network.IpAddress = standIn.IpAddress;
            printer.Discovery.Network.Address = standIn.Address;
            printer.Discovery.Network.IsOnline = true;
            var chooseSource = new ChooseSourceViewModel("1.0", null, new HPSystemUtilities());

            await chooseSource.InitDevice(printer, new ConnectionHelper(new TcpStreamClient(), new LogHelper(null)));

            Assert.False(chooseSource.ScanAvailable);
            Assert.True(chooseSource.ShowNotConnected);
            Assert.Equal("NoScanMessageDesc/Text", chooseSource.ErrorMsgHeaderBody);
            ResourceModule.Unregister(ResourceModuleId.ScanCapture);
        }
    }

    public class IppPrintOptionTests
    {
        /// <summary>Answers each id as its label.</summary>
        internal sealed class Labels : IResourceInstance
        {
            public string AssetsFolder { get; set; }
            public void Initialize(string module, Assembly moduleAssembly, string language = null) { }
            public void Initialize(Assembly assembly, string relativePath, object caller) { }
            public string GetString(string id) => id;
            public Uri GetImageUri(string imageName) => null;
        }

        [Fact]
        public void TwoSidedChoicesFollowThePrinterAndOneSidedIsTheFallback()
        {
            var offered = new ObservableCollection<IIppDuplexPrinting>();
            // The printer lists short-edge two-sided before one-sided, yet the collection must
            // come out with one-sided first.
            new DuplexPrintingMapping(new Labels()).CreateCollection(offered, new List<string> { "two-sided-short-edge", "one-sided" });
            Assert.Equal(new[] { "one-sided", "two-sided-short-edge" }, new[] { offered[0].IppIdentifier, offered[1].IppIdentifier });

            var none = new ObservableCollection<IIppDuplexPrinting>();
            // With no identifier it can map, the collection still gets one-sided alone.
            new DuplexPrintingMapping(new Labels()).CreateCollection(none, new List<string> { "two-sided-unknown" });
            Assert.Equal("one-sided", Assert.Single(none).IppIdentifier);
        }

        [Fact]
        public void SizeOfAnUnlistedMediaIsReadFromItsIppName()
        {
            var sizes = new SupportedMediaSizes(new Labels());

            // Sizes are in thousandths of an inch read from the name: 148 mm / 25.4 = 5.827 in
            // gives 5827, 210 mm gives 8268, and "4x6.5in" gives 4000 x 6500.
            var a5 = sizes.GetMediaSize("iso_a5_148x210mm");
            Assert.Equal(5827, a5.Width);
            Assert.Equal(8268, a5.Height);
            Assert.Equal(4000, sizes.GetMediaSize("oe_custom_4x6.5in").Width);
            Assert.Equal(6500, sizes.GetMediaSize("oe_custom_4x6.5in").Height);
            // A listed size keeps its catalogue value; no name at all is Letter.
            Assert.Equal(8270, sizes.GetMediaSize("iso_a4_210x297mm").Width);
            Assert.Equal(11000, sizes.GetMediaSize(null).Height);
        }
    }

    public class PrintOnTheGoTests
    {
        [Fact]
        public void InstallerToolWithLongOutputFinishes()
        {
            // More output than a pipe holds, as ipp2ppd gives for a PPD file.
            var run = Task.Run(() => new PrintOnTheGo.RoamInstaller().ExecuteCommand("/bin/sh", new[] { "-c", "head -c 200000 /dev/zero | tr '\\0' x" }));
            // Run on a worker and waited for at most 30 s, so a hang fails the test instead of
            // blocking the run; the output must come back whole, all 200000 characters.
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the installer hangs");
            Assert.Equal(200000, run.Result.Length);
        }
    }
}
