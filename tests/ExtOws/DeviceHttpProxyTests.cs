using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.PrinterHomePageEwsVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;
using Stubs.Printer;
using Tests.ExtDev;
using Xunit;

namespace Tests.ExtOws
{
    /// <summary>
    /// A page's request to the printer through the DeviceHttpProxy plugin, as a web view's core
    /// finds the program's native plugins and runs the page's message.
    /// </summary>
    public class DeviceHttpProxyTests : IDisposable
    {
        readonly PrinterStandIn _printer = PrinterStandIn.Start();
        /// <summary>
        /// Every message the core sends back to the page, in order; each test expects exactly one.
        /// </summary>
        readonly List<JObject> _toPage = new List<JObject>();
        readonly JWebViewCore _webView;
        readonly DeviceDataContract _device;

        public DeviceHttpProxyTests()
        {
            var manager = PrinterServiceTests.ManagerOf(_printer);
            DeviceManagerActive.Register(manager);
            _device = manager.SelectedItem;
            // The callback parses each outgoing JSON string and completes at once, so the tests
            // can assert on _toPage right after HandleMessage.
            _webView = new JWebViewCore(null, json =>
            {
                _toPage.Add(JObject.Parse(json));
                return Task.CompletedTask;
            });
            // Registers the native plugins, among which the pluginId DeviceHttpProxy is looked up.
            _webView.AddNativePlugins();
        }

        public void Dispose()
        {
            DeviceManagerActive.Register(null);
            _printer.Dispose();
        }

        /// <summary>
        /// The callbackId 7 is echoed in the reply, which is how the page matches an answer to its
        /// request.
        /// </summary>
        Task PageSends(string sessionId, string path)
        {
            return _webView.HandleMessage(new JObject
            {
                ["pluginId"] = "DeviceHttpProxy",
                ["methodName"] = "sendRequest",
                ["callbackId"] = "7",
                ["options"] = new JObject { ["sessionId"] = sessionId, ["method"] = "GET", ["path"] = path },
            }.ToString());
        }

        [Fact]
        public async Task ThePagesRequestGoesToThePrinterAndItsAnswerBack()
        {
            await PageSends(_device.DeviceGuid.ToString(), "/DevMgmt/ProductConfigDyn.xml");

            var answer = Assert.Single(_toPage);
            Assert.Equal("7", (string)answer["callbackId"]);
            Assert.True((bool)answer["success"]);
            Assert.Equal(200, (int)answer["data"]["statusCode"]);
            Assert.Equal("/DevMgmt/ProductConfigDyn.xml", (string)answer["data"]["path"]);
            Assert.Contains(PrinterStandIn.SerialNumber, (string)answer["data"]["body"]["data"]);
        }

        [Fact]
        public async Task ARequestForAnUnknownSessionIsAnsweredNoDevice()
        {
            // A fresh guid matches no registered device, so the reply carries an InvalidArgument
            // error with reason NoDevice instead of a printer answer.
            await PageSends(Guid.NewGuid().ToString(), "/DevMgmt/ProductConfigDyn.xml");

            var data = Assert.Single(_toPage)["data"];
            Assert.Equal("InvalidArgument", (string)data["errorType"]);
            Assert.Equal("NoDevice", (string)data["reason"]);
        }

        [Fact]
        public async Task ACacheInvalidationForTheSelectedPrinterIsAnswered()
        {
            await _webView.HandleMessage(new JObject
            {
                ["pluginId"] = "DeviceHttpProxy",
                ["methodName"] = "invalidateCache",
                ["callbackId"] = "8",
                ["options"] = new JObject { ["sessionId"] = _device.DeviceGuid.ToString() },
            }.ToString());

            var answer = Assert.Single(_toPage);
            Assert.Equal("8", (string)answer["callbackId"]);
            Assert.True((bool)answer["success"]);
        }

        [Fact]
        public async Task ASettingPostedOnThePrinterPageInThreeReadsReachesThePrinterWhole()
        {
            // The body is 124 characters but 125 UTF-8 bytes, since ü takes two, and
            // Content-Length gives the byte count.
            var body = "<ProductConfigDyn><ProductSettings><DeviceLocation>Büro, zweiter Stock</DeviceLocation></ProductSettings></ProductConfigDyn>";
            var head = "POST /DevMgmt/ProductConfigDyn.xml HTTP/1.1\r\nContent-Type: text/xml\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n";
            // Three reads of head plus 40, then 40, then 44 characters; the ü falls in the second,
            // so the whole body only arrives once the proxy keeps reading until Content-Length
            // bytes are in.
            var reads = new Queue<string>(new[] { head + body.Substring(0, 40), body.Substring(40, 40), body.Substring(80) });
            var socket = new PageSocket();
            var proxy = new EwsProxyServer(_device, new LogHelper(null), null, new RedirectingHttpProvider("http://" + _printer.Address), socket);
            // Each call to RequestFunc yields the next read; once the queue is empty it yields an
            // empty string.
            proxy.RequestFunc = _ => Task.FromResult(reads.Count > 0 ? reads.Dequeue() : "");

            Assert.True(await proxy.ProcessRequest(socket));
            Assert.Equal(body, Assert.Single(_printer.SettingsReceived).Body);
        }

        /// <summary>The page's connection to the printer page proxy; it listens on no port.</summary>
        sealed class PageSocket : EwsProxyServer.ITcpListener, EwsProxyServer.ITcpClient
        {
            /// <summary>
            /// The proxy's writes to the page go into this stream; Start throws, so any attempt to
            /// listen fails the test.
            /// </summary>
            readonly MemoryStream _stream = new MemoryStream();
            public void Start() => throw new NotSupportedException();
            public void Stop() { }
            public Task<EwsProxyServer.ITcpClient> AcceptSocketAsync() => Task.FromResult<EwsProxyServer.ITcpClient>(null);
            public Stream GetStream() => _stream;
            public void Dispose() { }
        }
    }
}
