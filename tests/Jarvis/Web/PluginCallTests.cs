/*
 * Drives the web view core's plugin bridge through WebViewHost. The host posts a JSON message with
 * a plugin id, a method name, a callback id and options, then waits for the JSON answer that
 * carries the same callback id. A known method is expected to answer success with data. An unknown
 * plugin, an unknown method or a failing method is expected to answer success false with an error
 * message. An event dispatched to the page is expected to arrive as JSON with its name and data.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class PluginCallTests
    {
        [Fact]
        public async Task PluginCallFromScriptJsonReachesTheNativeMethodAndAnswersJson()
        {
            var host = new WebViewHost();
            // The doc set is created through the active manager's singleton so that GetDocSet,
            // called by id through the bridge, has one to find.
            var created = IXVEVO.Jarvis.DocProvider.DocSetManagerActive.Instance.CreateDocSet();

            var answer = await host.Call("DocProvider", "GetDocSet", new JObject { ["docSetId"] = created.Id });

            Assert.True((bool)answer["success"]);
            Assert.Equal(created.Id, (string)answer["data"]["id"]);
            // A freshly created doc set is expected to have an empty "docs" array.
            Assert.Empty((JArray)answer["data"]["docs"]);
        }

        [Fact]
        public async Task UnknownPluginOrMethodIsAnsweredWithAnError()
        {
            var host = new WebViewHost();

            var noPlugin = await host.Call("NoSuchPlugin", "Anything", new JObject());
            var noMethod = await host.Call("DocProvider", "NoSuchMethod", new JObject());

            Assert.False((bool)noPlugin["success"]);
            // Each error message is expected to name the plugin or method that could not be found.
            Assert.Contains("NoSuchPlugin", (string)noPlugin["error"]["message"]);
            Assert.False((bool)noMethod["success"]);
            Assert.Contains("NoSuchMethod", (string)noMethod["error"]["message"]);
        }

        [Fact]
        public async Task MethodThatFailsIsAnsweredWithItsError()
        {
            var host = new WebViewHost();

            // "data" that is no string cannot be read as the new doc's data.
            var answer = await host.Call("DocProvider", "AddDocToResultDocSet", new JObject { ["data"] = new JObject() });

            Assert.False((bool)answer["success"]);
            Assert.False(string.IsNullOrEmpty((string)answer["error"]["message"]));
        }

        [Fact]
        public void EventToThePageIsSentAsJson()
        {
            var host = new WebViewHost();

            // The event goes out through the send callback the host handed to the core, which
            // parses each message into Sent; the test expects it to be the first message of this
            // new host.
            host.Core.DispatchEventToWeb("CECShown", new IXVEVO.Jarvis.WebViewCore.JSObject().Put("shown", true));

            Assert.Equal("CECShown", (string)host.Sent[0]["eventName"]);
            Assert.True((bool)host.Sent[0]["data"]["shown"]);
        }
    }
}
