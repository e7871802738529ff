/*
 * Tests that the bootstrap view model, once joined to a service shown in a web view host, turns
 * events published on that host's EventService into calls to the callbacks it was built with. The
 * resource module is registered for each test instance, and the ResourceModuleRegistry collection
 * keeps these tests from running in parallel with others in that collection.
 */
using System.Collections.Generic;
using HPResourceInstance.Abstractions;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.Jarvis.DocProvider;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    [Collection("ResourceModuleRegistry")]
    public class BootstrapVmTests
    {
        public BootstrapVmTests()
        {
            ResourceModule.Register<JWebViewsResources.OSX.JWebViewsResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
        }

        [Fact]
        public async Task BootstrapPagesEventsReachTheSetupFlowOnceItsServiceIsJoined()
        {
            var host = new WebViewHost();
            // The service instance as the service manager's presentation gives it its web view.
            var service = new DocSourceService("TestBootstrap").Create();
            host.PresentService(service, null, null);
            var plugins = new JWebPluginManager(null, null);
            var noPlan = new List<bool>();
            var errors = new List<(string, JObject)>();
            var home = new List<string>();
            // The callbacks are passed by position: noPlan.Add gets a bool, the error callback
            // gets a code and its data, and home.Add gets a jump id.
            var vm = new HpBootstrapVm(null, null, null, null, null, null, noPlan.Add, (code, data) => errors.Add((code, data)), null, home.Add);

            Assert.True(await vm.InitService(service, null, null, null, null, plugins, false));
            // The events are published only after InitService has succeeded.
            await host.Call("EventService", "publish", new JObject { ["eventName"] = "ShowNoPlan", ["data"] = new JObject { ["noPlan"] = "true" } });
            await host.Call("EventService", "publish", new JObject { ["eventName"] = "ShowErrorModal", ["data"] = new JObject { ["reason"] = "EBS00P0010" } });
            await host.Call("EventService", "publish", new JObject { ["eventName"] = "GoHome", ["data"] = new JObject { ["jumpId"] = "done" } });

            Assert.True(plugins.IsJWebInitializationDone);
            // The string true in the ShowNoPlan data arrives as the bool true.
            Assert.Equal(new[] { true }, noPlan);
            var (code, data) = Assert.Single(errors);
            // The error code handed to the callback equals the reason in the event data.
            Assert.Equal(("EBS00P0010", "EBS00P0010"), (code, (string)data["reason"]));
            Assert.Equal(new[] { "done" }, home);
        }
    }
}
