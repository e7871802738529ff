/*
 * Exercises data-collection filtering, valve-answer caching, printer registration and telemetry
 * batching, either through page calls to the DataCollection plugin or directly on the shared
 * DataCollectionService. Each test instance creates its own settings store, points its cloud base
 * URL at the local responder, makes it the global default and clears the shared cache. Valve rule
 * requests are then answered from the mutable _rules table. Dispose puts back the previous default
 * and configuration provider and deletes the store's folder. The xUnit collection attribute keeps
 * these tests from running in parallel with other classes that swap the same global.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.EventService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    /// <summary>
    /// The data valve and the data ingress are a responder; the program reaches them through the
    /// developer setting CloudServiceBaseUrl, and pages through the DataCollection plugin.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class DataCollectionTests : IDisposable
    {
        /// <summary>
        /// Data category names used both as keys of the rules table and as the tree GUN or resource
        /// URI of the submitted trees.
        /// </summary>
        const string Identity = "com.hp.cdm.service.system.version.1.resource.identity";
        const string Adapters = "com.hp.cdm.service.network.version.1.resource.adapters";
        const string ProductConfig = "/DevMgmt/ProductConfigDyn.xml";

        /// <summary>
        /// Handlers registered with Answer are keyed by request path and return a status and body;
        /// every request is recorded in Requests for later assertions.
        /// </summary>
        readonly CloudResponder _cloud = new CloudResponder();
        readonly DeveloperSettings _settings = new DeveloperSettings();
        /// <summary>
        /// Captured when the instance is built, before the constructor replaces the default, so
        /// Dispose can restore it.
        /// </summary>
        readonly IDeveloperSettings _previousSettings = DeveloperSettings.Default;
        /// <summary>
        /// Rules keyed by data category. The valve handler reads this table at request time, so a
        /// test that edits an entry changes every later valve answer. A category absent from the
        /// table gets no rule at all, which the plugin reports as FilterNotFound.
        /// </summary>
        readonly Dictionary<string, JObject> _rules = new Dictionary<string, JObject>
        {
            [Identity] = new JObject { ["allowed"] = true, ["fields"] = new JArray("serialNumber", "firmware/version") },
            [Adapters] = new JObject { ["allowed"] = false, ["reason"] = "noConsent" },
            [ProductConfig] = new JObject { ["allowed"] = true, ["fields"] = new JArray("ProductInformation/SerialNumber") },
            ["simpleUi"] = new JObject { ["allowed"] = true },
            ["printQueueInfo"] = new JObject { ["allowed"] = false }
        };
        readonly WebViewHost _page = new WebViewHost();

        public DataCollectionTests()
        {
            // A fresh folder name per instance keeps tests from sharing stored settings; Wait is
            // used because a constructor cannot await.
            _settings.Initialize("DataCollectionTests-" + Guid.NewGuid().ToString("N")).Wait();
            _settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, _cloud.BaseUrl).Wait();
            DeveloperSettings.Default = _settings;
            // Drops valve answers cached by earlier tests so the first call in each test reaches
            // the responder, which the ValveRequests counts rely on.
            DataCollectionService.Shared.InvalidateCache();
            _cloud.Answer("/datavalve/v1/controlleddata/rules", body =>
            {
                // Reads the requested categories from the request body, for example Identity and
                // Adapters.
                var asked = JObject.Parse(body)["dataCategories"].Select(c => (string)c);
                // Answers only the categories present in the table. Each rule is copied before
                // dataCategory is added, so the shared table entry stays unchanged.
                var rules = asked.Where(_rules.ContainsKey).Select(c => new JObject(_rules[c]) { ["dataCategory"] = c });
                return (200, new JObject { ["rules"] = new JArray(rules) }.ToString());
            });
        }

        public void Dispose()
        {
            // Removes the provider that the telemetry test installs on the shared service.
            DataCollectionService.Shared.ConfigurationProvider = null;
            DeveloperSettings.Default = _previousSettings;
            _cloud.Dispose();
            // Deletes the per-instance settings folder recursively.
            System.IO.Directory.Delete(_settings.GetLocalStorageFolder(), true);
        }

        static JObject Metadata => new JObject { ["assetUnit"] = "desktop", ["appInstanceId"] = "app-1", ["deviceId"] = "printer-1" };

        /// <summary>
        /// Counts only valve requests; ingress posts recorded by the same responder are excluded.
        /// </summary>
        int ValveRequests => _cloud.Requests.Count(r => r.Request.Contains("/datavalve/"));

        [Fact]
        public async Task PageFiltersCdmTreesByTheValveRules()
        {
            // The second tree GUN is padded with spaces. The results and the valve request list it
            // unpadded, so the plugin trims GUNs before asking and before reporting.
            var answer = await _page.Call("DataCollection", "filterCDMTrees", new JObject
            {
                ["cdmObjects"] = new JArray(
                    new JObject { ["treeGun"] = Identity, ["tree"] = "{\"serialNumber\":\"SN1\",\"firmware\":{\"version\":\"1.0\",\"date\":\"2020\"},\"owner\":\"me\"}" },
                    new JObject { ["treeGun"] = " " + Adapters + " ", ["tree"] = "{\"adapters\":[]}" }),
                ["filterMetadata"] = Metadata
            });

            Assert.True((bool)answer["success"]);
            var results = (JArray)answer["data"]["results"];
            Assert.Equal(Identity, (string)results[0]["treeGun"]);
            // The Identity rule allows serialNumber and firmware/version. owner is dropped, and
            // the slash path keeps firmware.version while removing its sibling date.
            Assert.Equal("{\"serialNumber\":\"SN1\",\"firmware\":{\"version\":\"1.0\"}}", (string)results[0]["tree"]);
            Assert.Equal("NotAllowed", (string)results[1]["errorType"]);
            Assert.Equal("noConsent", (string)results[1]["reason"]);
            Assert.Equal(Adapters, (string)results[1]["dataCategory"]);
            // Single shows that both trees were judged from one valve request carrying the
            // caller's metadata.
            var asked = JObject.Parse(_cloud.Requests.Single().Body);
            Assert.Equal("app-1", (string)asked["valveControllerMetadata"]["appInstanceId"]);
            Assert.Equal(new[] { Identity, Adapters }, asked["dataCategories"].Select(c => (string)c));
        }

        [Fact]
        public async Task LedmTreeKeepsOnlyTheListedElementsWhateverTheirNamespace()
        {
            // The rule lists ProductInformation/SerialNumber without prefixes, while the tree uses
            // p: and dd: prefixes, so matching must compare local names only.
            var tree = "<p:ProductConfigDyn xmlns:p=\"urn:p\" xmlns:dd=\"urn:dd\"><p:ProductInformation><dd:SerialNumber>SN1</dd:SerialNumber>"
                + "<dd:MakeAndModel>M</dd:MakeAndModel></p:ProductInformation><p:ProductSettings><dd:Name>N</dd:Name></p:ProductSettings></p:ProductConfigDyn>";

            var answer = await _page.Call("DataCollection", "filterLEDMTrees", new JObject
            {
                ["ledmObjects"] = new JArray(new JObject { ["resourceUri"] = ProductConfig, ["tree"] = tree }),
                ["filterMetadata"] = Metadata
            });

            var filtered = System.Xml.Linq.XDocument.Parse((string)answer["data"]["results"][0]["tree"]);
            // Only the root and the listed path survive; MakeAndModel and the whole
            // ProductSettings branch are removed.
            Assert.Equal(new[] { "ProductConfigDyn", "ProductInformation", "SerialNumber" }, filtered.Descendants().Select(e => e.Name.LocalName));
            // The root's combined text is just SN1, so no other element text remains.
            Assert.Equal("SN1", filtered.Root.Value);
        }

        [Fact]
        public async Task ValveAnswersAreKeptUntilTheCacheIsInvalidated()
        {
            var options = new JObject { ["dataCategory"] = "simpleUi", ["filterMetadata"] = Metadata };

            var first = await _page.Call("DataCollection", "isDataAllowed", options);
            // Any valve request from here on would answer false for simpleUi.
            _rules["simpleUi"]["allowed"] = false;
            var kept = await _page.Call("DataCollection", "isDataAllowed", options);
            // The second call still answered true, and there is a single valve request, so the
            // first answer was served from the cache.
            Assert.Equal(1, ValveRequests);

            // Invalidation through the page clears the cache, so the next call asks the valve
            // again and sees the edited rule.
            await _page.Call("DataCollection", "invalidateCache", new JObject());
            var fresh = await _page.Call("DataCollection", "isDataAllowed", options);

            Assert.True((bool)first["data"]["result"]);
            Assert.True((bool)kept["data"]["result"]);
            Assert.False((bool)fresh["data"]["result"]);
            Assert.Equal(2, ValveRequests);
        }

        [Fact]
        public async Task UnansweredCategoryOrFailingValveGivesAFilterErrorAndNoTree()
        {
            // unknownCategory is not in the table, so the valve answers with an empty rules list.
            var unknown = await _page.Call("DataCollection", "isDataAllowed", new JObject { ["dataCategory"] = "unknownCategory", ["filterMetadata"] = Metadata });
            // Replaces the rules handler so every later valve request fails with status 500.
            // Identity was never cached in this test, so the next call reaches this handler.
            _cloud.Answer("/datavalve/v1/controlleddata/rules", body => (500, ""));
            var failed = await _page.Call("DataCollection", "filterCDMTrees", new JObject
            {
                ["cdmObjects"] = new JArray(new JObject { ["treeGun"] = Identity, ["tree"] = "{\"serialNumber\":\"SN1\"}" }),
                ["filterMetadata"] = Metadata
            });

            // For isDataAllowed the error comes back as a JSON string in data.result, which has to
            // be parsed again.
            Assert.Equal("FilterNotFound", (string)JObject.Parse((string)unknown["data"]["result"])["errorType"]);
            var error = (JObject)failed["data"]["results"].Single();
            Assert.Equal("ServiceError", (string)error["errorType"]);
            // A failed entry carries the error type and no tree.
            Assert.Null(error["tree"]);
        }

        [Fact]
        public async Task RegisteredPrinterGetsTheFiltersTheValveMadeAndAnUnknownOneAFailure()
        {
            // Echoes the request body inside "registered" so the test can inspect exactly what the
            // service sent.
            _cloud.Answer("/datavalve/v1/printers", body => (201, "{\"registered\":" + body + "}"));
            // Filters are answered only for printer-1; the test expects printer-2's lookup to end
            // as a ServiceError failure.
            _cloud.Answer("/datavalve/v1/printers/printer-1/filters", body => (200, "{\"filters\":[\"identity\"]}"));
            // Each service call reports through a callback, and these locals capture the results.
            ResultType<object> registered = null, filters = null, unknown = null;

            await DataCollectionService.Shared.RegisterPrinter(
                new DataCollectionService.ControlledData.Printer("printer-1", "US", "P1", "1.0"), r => registered = r);
            await DataCollectionService.Shared.GetPrinterFilters("printer-1", r => filters = r);
            await DataCollectionService.Shared.GetPrinterFilters("printer-2", r => unknown = r);

            var sent = JObject.Parse((string)registered.GetSuccessValue())["registered"];
            Assert.Equal("printer-1", (string)sent["uuid"]);
            Assert.Equal("US", (string)sent["countryRegion"]);
            // The success value is the raw response body.
            Assert.Equal("{\"filters\":[\"identity\"]}", filters.GetSuccessValue());
            Assert.IsType<ResultType<object>.Failure>(unknown);
            Assert.Equal(DataCollectionService.ValveFilterErrorType.ServiceError, ((DataCollectionService.ValveFilterError)unknown.GetErrorValue()).ErrorType);
        }

        /// <summary>
        /// Supplies a dev configuration with queueing and batching switched on, plus a fixed
        /// account id. The account id appears as accountId in the ingress post.
        /// </summary>
        class Provider : IDataCollectionServiceConfigurationProvider
        {
            public Configuration DataCollectionServiceConfiguration { get; } =
                new Configuration(Configuration.Stack.Dev, Configuration.Stack.Dev, "ingress-client", "valve-client", null, null, 86400, 1000, 7200, 250u, 10u, 300u, 60u)
                {
                    AllowQueue = true,
                    AllowBatching = true
                };

            public string DataCollectionServiceAccountId() => "account-1";
        }

        [Fact]
        public async Task TelemetryIsBatchedAndOnlyWhatTheValveAllowsReachesTheIngress()
        {
            // Collects every notification body posted to the ingress, whatever status is returned.
            // Access is locked because the handler runs outside the test's flow.
            var ingress = new List<JObject>();
            // Read by the handler at each request, so the test can make deliveries fail or
            // succeed.
            var ingressStatus = 503;
            _cloud.Answer("/ingress/v1/notifications", body =>
            {
                lock (ingress)
                {
                    ingress.Add(JObject.Parse(body));
                }
                return (ingressStatus, "");
            });
            DataCollectionService.Shared.ConfigurationProvider = new Provider();
            // what runs of the program left in the shared queue goes first: the test reads only what its own job sends
            ingressStatus = 200;
            // Draining with status 200 empties the queue left by earlier runs before the test
            // starts counting posts.
            await DataCollectionService.Shared.FlushAccumulator();
            lock (ingress)
            {
                ingress.Clear();
            }
            // Makes the first delivery of this test's batch fail.
            ingressStatus = 503;
            var statuses = new List<EventInfo>();
            var subscriber = Subscriber.Create();
            // Records one status event per delivery attempt.
            subscriber.Subscribe(JarvisDataCollectionEventName.CdmEventStatus, "TelemetryTest", statuses.Add);
            var metadata = new DataCollectionService.ValveControllerMetaData("desktop", null, "app-1", null, "app", "account-1", null, null, null, null);

            // Publishes two events. simpleUi is allowed by the rules; printQueueInfo is not.
            Publisher.Create("TelemetryTest").Publish(JarvisDataCollectionEventName.CdmEvent, new EventData
            {
                ["valveControllerMetadata"] = metadata.ToDictionary(),
                ["events"] = new[]
                {
                    new DataCollectionService.DataValveCDMEvent(new Dictionary<object, object> { { "screenName", "Home" } }, "simpleUi", "schema.simpleUi").ToEventData(),
                    new DataCollectionService.DataValveCDMEvent(new Dictionary<object, object> { { "printQueueModelName", "M" } }, "printQueueInfo", "schema.printQueueInfo").ToEventData()
                }
            });
            // Nothing reaches the ingress within 300 ms, so published events are held for batching
            // rather than posted at once.
            await Task.Delay(300);
            Assert.Empty(ingress);

            // The first flush posts the batch, and the post fails with 503.
            await DataCollectionService.Shared.FlushAccumulator();
            ingressStatus = 200;
            // The second flush succeeds with 200, after resending the same batch.
            await DataCollectionService.Shared.FlushAccumulator();
            subscriber.Unsubscribe(JarvisDataCollectionEventName.CdmEventStatus, "TelemetryTest");

            // Two posts with identical bodies show that the failed batch was kept and retried
            // unchanged.
            Assert.Equal(2, ingress.Count);
            Assert.Equal(ingress[0].ToString(), ingress[1].ToString());
            Assert.Equal("ingress-client", (string)ingress[1]["clientId"]);
            Assert.Equal("account-1", (string)ingress[1]["accountId"]);
            // Only the allowed simpleUi event was sent; the printQueueInfo event was filtered out
            // before ingress.
            var sent = (JObject)ingress[1]["notifications"].Single();
            Assert.Equal("app-1", (string)sent["valveControllerMetadata"]["appInstanceId"]);
            Assert.Equal("Home", (string)sent["events"].Single()["eventDetail"]["screenName"]);
            // Statuses arrive in delivery order: the failed attempt, then the successful one.
            Assert.Equal(new[] { 503, 200 }, statuses.Select(s => (int)((JObject)s.eventData["data"])["statusCode"]));
        }
    }
}
