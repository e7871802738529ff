/*
 * Drives document sources and destinations through the service manager and calls the DocProvider
 * page plugin through a WebViewHost. Documents the page adds land in a source instance's result
 * doc set. They can be read back by id, or through the intercept address the host core resolves.
 * Other tests check what closing an instance does with its source doc set, the dismissal payload
 * and the instances stacked after it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.ServiceRouting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class DocProviderTests
    {
        /// <summary>
        /// Registers a source service under a fixed name and launches an instance bound to the
        /// given host. No call here passes options.
        /// </summary>
        static ServiceInstance LaunchDocSource(WebViewHost host, Dictionary<string, object> options = null)
        {
            var manager = ServiceManager.ServiceManagerActive.Instance;
            manager.RegisterService(new DocSourceService("TestDocSource"));
            return manager.LaunchServiceInstance("TestDocSource", options, null, null, host);
        }

        [Fact]
        public async Task DocAddedByThePageIsReadBackThroughTheDocProvider()
        {
            var host = new WebViewHost();
            var instance = (DocSourceServiceInstance)LaunchDocSource(host);
            // The plugin takes document data as base64, and GetDocData returns the same base64
            // string.
            var data = Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF-1.4 test"));

            var added = await host.Call("DocProvider", "AddDocToResultDocSet",
                new JObject { ["fileName"] = "a.pdf", ["mediaType"] = "application/pdf", ["data"] = data });
            Assert.True((bool)added["success"]);
            var docId = (string)added["data"]["id"];
            // The returned address sits under the intercept scheme and the result doc set's id.
            Assert.StartsWith("jweb-intercept://doc_provider/" + instance.ResultDocSet.Id + "/", (string)added["data"]["uri"]);

            var read = await host.Call("DocProvider", "GetDocData",
                new JObject { ["docSetId"] = instance.ResultDocSet.Id, ["docId"] = docId });

            Assert.True((bool)read["success"]);
            Assert.Equal(data, (string)read["data"]["data"]);
            Assert.Equal(docId, (string)read["data"]["docId"]);
        }

        [Fact]
        public async Task TheWebViewReadsADocThroughItsAddress()
        {
            var host = new WebViewHost();
            LaunchDocSource(host);
            var added = await host.Call("DocProvider", "AddDocToResultDocSet",
                new JObject { ["fileName"] = "a.txt", ["mediaType"] = "text/plain", ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("hello")) });

            // Resolves the address through the host core's intercept lookup, as the web view
            // would; the content type comes from the mediaType given when the doc was added.
            var source = host.Core.GetInterceptedData((string)added["data"]["uri"]);

            Assert.Equal("text/plain", source.ContentType);
            Assert.Equal("hello", new System.IO.StreamReader(source.DataStream).ReadToEnd());
        }

        [Fact]
        public async Task UnknownDocSetIsAnsweredWithAnError()
        {
            var host = new WebViewHost();

            var answer = await host.Call("DocProvider", "GetDocSet", new JObject { ["docSetId"] = "no-such-set" });

            // A missing set still counts as a successful call; the error travels in
            // data.errorType.
            Assert.True((bool)answer["success"]);
            Assert.Equal("docSetNotFound", (string)answer["data"]["errorType"]);
        }

        [Fact]
        public void SourceSetIsRemovedWhenTheUserDoesNotFinish()
        {
            var host = new WebViewHost();
            var instance = (DocSourceServiceInstance)LaunchDocSource(host);
            var setId = instance.SourceDocSet.Id;

            // Closing on an error removes the source set from the manager, dismisses the host with
            // a null payload and detaches the instance from the host core.
            instance.Close(ServiceClosedReason.ServiceError);

            Assert.Throws<DocSetNotFoundException>(() => DocSetManagerActive.Instance.GetDocSet(setId));
            Assert.Null(host.Dismissed[0]);
            Assert.Null(ServiceManager.ServiceManagerActive.Instance.GetServiceInstance(host.Core));
        }

        [Fact]
        public void SourceSetIsReportedWhenTheUserSucceeds()
        {
            var host = new WebViewHost();
            var instance = (DocSourceServiceInstance)LaunchDocSource(host);

            instance.Close(ServiceClosedReason.UserSuccess);

            // On success the dismissal payload names the source set, and that same set stays in
            // the manager.
            Assert.Equal(instance.SourceDocSet.Id, host.Dismissed[0]["jarvisDocSetId"]);
            Assert.Same(instance.SourceDocSet, DocSetManagerActive.Instance.GetDocSet(instance.SourceDocSet.Id));
        }

        [Fact]
        public void DestinationWithAnUnknownSetClosesWithoutBeingShown()
        {
            var host = new WebViewHost();
            var manager = ServiceManager.ServiceManagerActive.Instance;
            manager.RegisterService(new DocDestinationService("TestDocDestination"));

            // A destination launched with an unknown set closes at once, so it gets no web view
            // and the host is never dismissed.
            var instance = manager.LaunchServiceInstance("TestDocDestination",
                new Dictionary<string, object> { ["jarvisDocSetId"] = "no-such-set" }, null, null, host);

            Assert.Equal(ServiceInstanceState.Closed, instance.State);
            Assert.Null(instance.WebView);
            Assert.Empty(host.Dismissed);
        }

        [Fact]
        public void ClosingWithTheServiceStackClosesTheServicesLaunchedAfter()
        {
            var first = LaunchDocSource(new WebViewHost());
            var second = LaunchDocSource(new WebViewHost());

            // The second argument closes the instances launched after this one as well as the
            // instance itself.
            first.Close(ServiceClosedReason.clientClosed, true);

            Assert.Equal(ServiceInstanceState.Closed, second.State);
            Assert.Equal(ServiceInstanceState.Closed, first.State);
        }
    }
}
