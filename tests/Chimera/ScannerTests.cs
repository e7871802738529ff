using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Chimera.Scan;
using PCLStorage;
using SixLabors.ImageSharp;
using Stubs.Printer;
using Xunit;

namespace Tests.Chimera
{
    /// <summary>
    /// Starts the stand-in printer on a free port for eSCL and LEDM and on 8289, the port the
    /// SOAP scanner always uses.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        public PrinterFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Printer = PrinterStandIn.Start(new[] { port, 8289 }, false);
            // The GUID makes the folder's name unique for each fixture.
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "chimera-scan-" + Guid.NewGuid())).FullName;
        }

        public PrinterStandIn Printer { get; }
        public string Folder { get; }

        public void Dispose()
        {
            Printer.Dispose();
            // Deleting recursively also removes the scanned files inside.
            Directory.Delete(Folder, true);
        }
    }

    public class ScannerTests : IClassFixture<PrinterFixture>
    {
        private readonly PrinterFixture _fixture;

        public ScannerTests(PrinterFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>A letter page (in 300ths of an inch) at 150 dpi: 1275 x 1650 pixels.</summary>
        private static ScannerParameters LetterAt150(InputSource source, AdfDuplexType mode = AdfDuplexType.simplex)
        {
            // Sizes are in 300ths of an inch: 2550 / 300 = 8.5 in and 3300 / 300 = 11 in, which at
            // 150 dpi gives 8.5 × 150 = 1275 by 11 × 150 = 1650 pixels.
            return new ScannerParameters
            {
                Resolution = new Res { x = 150, y = 150 },
                Width = 2550,
                Height = 3300,
                Source = source,
                AdfMode = mode,
                Format = DataFormat.JPG,
                Content = ContentType.Document
            };
        }

        private async Task<IFile> NewFile(string name)
        {
            var folder = await FileSystem.Current.GetFolderFromPathAsync(_fixture.Folder);
            // ReplaceExisting lets a test reuse a name within the shared folder.
            return await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
        }

        private async Task ScansOneLetterPage(IScanner scanner, string name)
        {
            Assert.Equal(ScanStatus.OK, await scanner.SetScannerParameters(LetterAt150(InputSource.Flatbed)));
            var file = await NewFile(name);

            // The second argument is the page number; a flatbed scan has only page 1.
            Assert.Equal(ScanStatus.OK, await scanner.Scan(file, 1));

            // The saved image's size and the scanner's reported size are both checked against the
            // same 1275 by 1650.
            var image = Image.Identify(file.Path);
            Assert.Equal(1275, image.Width);
            Assert.Equal(1650, image.Height);
            Assert.Equal(1275, scanner.ScannedWidth);
            Assert.Equal(1650, scanner.ScannedHeight);
        }

        [Fact]
        public async Task EsclScanner_ScansOnePageOfTheAskedSize()
        {
            // FromIPAddress returns the scanner with a status, and the status must be OK before
            // the scanner is used.
            var created = await EsclScanner.FromIPAddress(_fixture.Printer.Address);
            Assert.Equal(ScanStatus.OK, created.Item2);
            await ScansOneLetterPage(created.Item1, "escl.jpg");
        }

        [Fact]
        public async Task RESTScanner_ScansOnePageOfTheAskedSize()
        {
            var created = await RESTScanner.FromIPAddress(_fixture.Printer.Address);
            Assert.Equal(ScanStatus.OK, created.Item2);
            await ScansOneLetterPage(created.Item1, "ledm.jpg");
        }

        /// <summary>
        /// An older scanner in front of the stand-in: it refuses scan settings that name a gray
        /// rendering and passes every other request on.
        /// </summary>
        private static HttpListener OlderScanner(string target, out string address)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = PrinterStandIn.Host + ":" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + "/");
            listener.Start();
            // Requests are handled one at a time in a background loop; it ends when Close on the
            // listener makes GetContextAsync throw.
            _ = Task.Run(async () =>
            {
                using var client = new HttpClient();
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // Any body naming GrayRendering gets a 409 and is not forwarded.
                    if (body.Contains("GrayRendering"))
                    {
                        ctx.Response.StatusCode = 409;
                        ctx.Response.Close();
                        continue;
                    }
                    // Other requests go to the target with the same method and raw URL, and a body
                    // is sent on as text/xml only when there is one.
                    var forward = new HttpRequestMessage(new HttpMethod(ctx.Request.HttpMethod), "http://" + target + ctx.Request.RawUrl);
                    if (body.Length > 0)
                    {
                        forward.Content = new StringContent(body, Encoding.UTF8, "text/xml");
                    }
                    using var answer = await client.SendAsync(forward);
                    ctx.Response.StatusCode = (int)answer.StatusCode;
                    ctx.Response.ContentType = answer.Content.Headers.ContentType?.ToString();
                    // Status, content type and body are copied back to the client.
                    ctx.Response.Close(await answer.Content.ReadAsByteArrayAsync(), false);
                }
            });
            return listener;
        }

        [Fact]
        public async Task RESTScanner_GrayScanOnAScannerThatRefusesGrayRendering_IsSetWithoutIt()
        {
            var older = OlderScanner(_fixture.Printer.Address, out var address);
            try
            {
                var created = await RESTScanner.FromIPAddress(address);
                Assert.Equal(ScanStatus.OK, created.Item2);
                var gray = LetterAt150(InputSource.Flatbed);
                // Asking for gray would normally put gray rendering in the settings, and the proxy
                // refuses any such request, so an OK below means the settings that were accepted
                // went without it.
                gray.ColorGray = DataType.Gray;

                Assert.Equal(ScanStatus.OK, await created.Item1.SetScannerParameters(gray));
            }
            finally
            {
                // Closing in finally ends the forwarding loop even when an assert fails.
                older.Close();
            }
        }

        [Fact]
        public async Task LJSoapScanDevice_ScansOnePageOfTheAskedSize()
        {
            var scanner = new LJSoapScanDevice(PrinterStandIn.Host);
            Assert.True(await scanner.IsValid());
            await ScansOneLetterPage(scanner, "soap.jpg");
        }

        [Fact]
        public async Task EsclScanner_FeederScansOneSideUnlessDuplexIsAsked()
        {
            // One sheet is put in the feeder before each scanner is created.
            _fixture.Printer.AdfSheets = 1;
            var simplex = (await EsclScanner.FromIPAddress(_fixture.Printer.Address)).Item1;
            Assert.Equal(ScanStatus.OK, await simplex.SetScannerParameters(LetterAt150(InputSource.Adf)));
            Assert.Equal(ScanStatus.OK, await simplex.Scan(await NewFile("simplex.jpg"), 1));

            _fixture.Printer.AdfSheets = 1;
            var duplex = (await EsclScanner.FromIPAddress(_fixture.Printer.Address)).Item1;
            Assert.Equal(ScanStatus.OK, await duplex.SetScannerParameters(LetterAt150(InputSource.Adf, AdfDuplexType.duplexMechanical)));
            // In duplex mode one sheet gives two pages: page 1, the front, reports
            // MorePagesAvailable and page 2, the back, reports OK.
            Assert.Equal(ScanStatus.MorePagesAvailable, await duplex.Scan(await NewFile("front.jpg"), 1));
            Assert.Equal(ScanStatus.OK, await duplex.Scan(await NewFile("back.jpg"), 2));
        }

        [Fact]
        public async Task EsclScanner_RefusesAnUnreachableDevice()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The port was free a moment ago and nothing listens on it now, so connecting to it is
            // refused.
            int closed = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var created = await EsclScanner.FromIPAddress(PrinterStandIn.Host + ":" + closed);

            // An unreachable device gives no scanner and a status other than OK.
            Assert.Null(created.Item1);
            Assert.NotEqual(ScanStatus.OK, created.Item2);
        }
    }
}
