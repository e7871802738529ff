/*
 * Checks how JWebPluginManager orders page calls and page events. DocProvider calls made before
 * initialization is done are held, and an EventService publish still gets through. The publish's
 * handler marks initialization done, after which the held calls are answered in the order they
 * were made. A second test shows a selected printer reaching the page with its connectivity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class JWebPluginManagerTests
    {
        [Fact]
        public async Task PageCallsWaitUntilInitializationIsDoneThenRunInOrder_PageEventsGoThrough()
        {
            var host = new WebViewHost();
            var manager = new JWebPluginManager(null, null);
            var shown = new List<string>();
            // The handler records the payload and marks initialization done, which releases the
            // calls still waiting.
            manager.RegisterEventHandler("ShowHideCEC", host.Core, (wv, args) =>
            {
                shown.Add((string)args.Data["show"]);
                manager.IsJWebInitializationDone = true;
            });
            var first = DocSetManagerActive.Instance.CreateDocSet();
            var second = DocSetManagerActive.Instance.CreateDocSet();

            var firstAnswer = host.Call("DocProvider", "GetDocSet", new JObject { ["docSetId"] = first.Id });
            var secondAnswer = host.Call("DocProvider", "GetDocSet", new JObject { ["docSetId"] = second.Id });
            await Task.Delay(200);
            // Neither call is answered within 200 ms while initialization is pending.
            Assert.False(firstAnswer.IsCompleted || secondAnswer.IsCompleted);

            // The publish is answered even though the earlier calls are still waiting.
            var eventAnswer = await host.Call("EventService", "publish", new JObject { ["eventName"] = "ShowHideCEC", ["data"] = new JObject { ["show"] = "true" } });

            Assert.True((bool)eventAnswer["success"]);
            Assert.Equal(new[] { "true" }, shown);
            Assert.Equal(first.Id, (string)(await firstAnswer)["data"]["id"]);
            Assert.Equal(second.Id, (string)(await secondAnswer)["data"]["id"]);
            var answered = host.Sent.Where(m => m["data"]?["id"] != null).Select(m => (string)m["data"]["id"]).ToList();
            // Answers are sent to the page in the order the calls were made.
            Assert.True(answered.IndexOf(first.Id) < answered.IndexOf(second.Id));
        }

        [Fact]
        public async Task PrinterSelectedGoesToThePagesWithTheirConnectivity()
        {
            var host = new WebViewHost();
            var manager = new JWebPluginManager(null, null);
            manager.RegisterEventHandler("TestPrinterSelected", host.Core, (wv, args) =>
                manager.DispatchPrinterSelectedEvent(new DeviceDataContract { Uuid = "uuid-1", ModelName = "Model 1", IsRemotePrinter = true }, null));

            await host.Call("EventService", "publish", new JObject { ["eventName"] = "TestPrinterSelected" });

            var selected = host.Sent.Single(m => (string)m["eventName"] == "PrinterSelected");
            Assert.Equal("uuid-1", (string)selected["data"]["uuid"]);
            Assert.Equal("remote", (string)selected["data"]["connectivity"]);
        }
    }
}
